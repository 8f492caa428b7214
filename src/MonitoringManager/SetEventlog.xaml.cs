/*
 * Edits one event-log monitoring action in a form. The constructor copies an MMActionEventLog into
 * the controls, decrypting the password and splitting the recovery trigger. It then gives the same
 * object to recoveryControl and subscribes every input to a handler that raises SettingChanged.
 * HasFailedInput shows a message for the first bad input it finds. GetSetting lets recoveryControl
 * store its part first, then writes the event-log fields onto the object it returns and keeps that
 * object as the baseline for HasChangedSetting. GetSetting and HasChangedSetting parse the
 * interval with int.Parse, which throws on text that HasFailedInput would reject.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

using ZennoTo.BaseComponents;
using ZennoTo.Interop;
using ZennoTo.MonitoringManager.Actions;
using ZennoTo.MonitoringManager.Global;
using ZennoTo.MonitoringManager.Works;

namespace ZennoTo.MonitoringManager
{
  /// <summary>
  /// SetEventLog.xaml の相互作用ロジック
  /// </summary>
  public partial class SetEventLog : UserControl, IActionSettingControl
  {
    /// <summary>
    /// The action being edited. GetSetting replaces it with the object recoveryControl returns, so
    /// later HasChangedSetting calls compare against the last saved values.
    /// </summary>
    MMActionEventLog m_actionEventlog;

    // サーバ設定変更時のイベント発行先デリゲート
    public event ManagerGlobal.ActionSettingChangedEventHandler SettingChanged;
    /// <summary>
    /// Passes a change reported by recoveryControl on to this control's own SettingChanged
    /// subscribers.
    /// </summary>
    void recoveryControl_SettingChanged()
    {
      // 変更を通知する。
      SettingChanged();
    }

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="actionEventlog">
    /// 初期化に使用する アクションオブジェクト
    /// </param>
    public SetEventLog(MMActionEventLog actionEventlog)
    {
      InitializeComponent();

      // 文字列暗号モジュール
      Cryptography cryptography = new Cryptography(ref App.g_log);

      this.m_actionEventlog = actionEventlog;

      // 設定内容を画面に転記する。
      this.checkValidity.IsChecked = (actionEventlog.Validity == ActionValidity.Valid);
      // CheckInterval is held in milliseconds but shown in seconds, and integer division
      // truncates: 60000 shows as 60, and 1500 shows as 1.
      this.textTerm.textBox.Text = (actionEventlog.CheckInterval / 1000).ToString();
      this.textName.Text = actionEventlog.Name;
      // The log and event flags are stored as ints; only the value 1 ticks a box, and any other
      // value leaves it unticked.
      this.checkLogApplication.IsChecked = (actionEventlog.LogApplication == 1);
      this.checkLogSecurity.IsChecked = (actionEventlog.LogSecurity == 1);
      this.checkLogSystem.IsChecked = (actionEventlog.LogSystem == 1);
      this.checkEventError.IsChecked = (actionEventlog.EventError == 1);
      this.checkEventAlert.IsChecked = (actionEventlog.EventWarning == 1);
      this.checkEventInformation.IsChecked = (actionEventlog.EventInformation == 1);
      // A non-empty DSN is the only thing that ticks checkTransfer here; a null or empty DSN
      // leaves the box as the XAML set it.
      if (actionEventlog.DSN != null && actionEventlog.DSN.Length > 0)
        this.checkTransfer.IsChecked = true;
      this.textDSN.Text = actionEventlog.DSN;
      this.textUser.Text = actionEventlog.User;
      // The password is stored encrypted and is decrypted only to fill the password box.
      this.textPassword.Password = cryptography.DecryptString(actionEventlog.Password);
      this.numInitialTimeSpan.textBox.Text = actionEventlog.InitialTimeSpan.ToString();

      string[] recInfo;
      if (actionEventlog.RecoveryTriggerInformation != null)
      {
        // The expected form is "source|text", which is what GetSetting writes.
        recInfo = actionEventlog.RecoveryTriggerInformation.Split('|');
        // Any other number of parts, including a source or text that itself held '|', leaves
        // both boxes empty and the alert box unticked. That is why HasFailedInput rejects '|' in
        // both.
        if (recInfo.Length == 2)
        {
          this.textSource.Text = recInfo[0];
          this.textLogString.Text = recInfo[1];
          this.checkAlert.IsChecked = true;
        }
      }
      // Recovery用のアクションをセットする。
      recoveryControl.ActionSetting = actionEventlog;
      // recoveryControl receives the same action object and loads its own part of the settings
      // from it.
      recoveryControl.LoadSetting();


      // Handlers are attached only after every control has been filled, so loading the values
      // above does not raise SettingChanged.
      this.checkValidity.Checked += new RoutedEventHandler(ValueChanged);
      this.checkValidity.Unchecked += new RoutedEventHandler(ValueChanged);
      this.checkLogApplication.Checked += new RoutedEventHandler(ValueChanged);
      this.checkLogApplication.Unchecked += new RoutedEventHandler(ValueChanged);
      this.checkLogSecurity.Checked += new RoutedEventHandler(ValueChanged);
      this.checkLogSecurity.Unchecked += new RoutedEventHandler(ValueChanged);
      this.checkLogSystem.Checked += new RoutedEventHandler(ValueChanged);
      this.checkLogSystem.Unchecked += new RoutedEventHandler(ValueChanged);
      this.checkEventError.Checked += new RoutedEventHandler(ValueChanged);
      this.checkEventError.Unchecked += new RoutedEventHandler(ValueChanged);
      this.checkEventAlert.Checked += new RoutedEventHandler(ValueChanged);
      this.checkEventAlert.Unchecked += new RoutedEventHandler(ValueChanged);
      this.checkEventInformation.Checked += new RoutedEventHandler(ValueChanged);
      this.checkEventInformation.Unchecked += new RoutedEventHandler(ValueChanged);
      this.textTerm.textBox.TextChanged += new TextChangedEventHandler(ValueChanged);
      this.textName.TextChanged += new TextChangedEventHandler(ValueChanged);
      this.checkAlert.Checked += new RoutedEventHandler(ValueChanged);
      this.checkAlert.Unchecked += new RoutedEventHandler(ValueChanged);
      this.textSource.TextChanged += new TextChangedEventHandler(ValueChanged);
      this.textLogString.TextChanged += new TextChangedEventHandler(ValueChanged);
      this.checkTransfer.Checked += new RoutedEventHandler(ValueChanged);
      this.checkTransfer.Unchecked += new RoutedEventHandler(ValueChanged);
      this.textDSN.TextChanged += new TextChangedEventHandler(ValueChanged);
      this.textUser.TextChanged += new TextChangedEventHandler(ValueChanged);
      this.textPassword.PasswordChanged += new RoutedEventHandler(ValueChanged);
      this.numInitialTimeSpan.textBox.TextChanged += new TextChangedEventHandler(ValueChanged);
      recoveryControl.SettingChanged += new ManagerGlobal.ActionSettingChangedEventHandler(recoveryControl_SettingChanged);
    }

    // チェックボックスやテキストボックスの値が変更された場合

    void ValueChanged(object sender, EventArgs e)
    {
      // One handler serves every checkbox, text box and password box; the sender and the event
      // arguments are ignored.
      SettingChanged();
    }


    /// <summary>
    /// 現在入力されているアクションの情報をオブジェクトに格納して返す。
    /// アクションは振る舞いのみを返す。。
    /// </summary>
    /// <returns>
    /// 現在入力されているアクションのオブジェクト
    /// </returns>
    public MMAction GetSetting()
    {
      // 文字列暗号モジュール
      Cryptography cryptography = new Cryptography(ref App.g_log);

      // レカバリの設定を反映する。(これによりm_actionEventlogは、Recoveryの設定値を引き継いだオブジェクトになっている。)
      this.recoveryControl.StockSetting();
      // The cast relies on ActionSetting still holding the MMActionEventLog given in the
      // constructor. From here on, the returned object is also the baseline for HasChangedSetting.
      m_actionEventlog = (MMActionEventLog)recoveryControl.ActionSetting;

      // 入力された値を格納
      m_actionEventlog.Validity = (bool)checkValidity.IsChecked ? ActionValidity.Valid : ActionValidity.Invalid;
      // Converts seconds back to milliseconds, so "60" becomes 60000. int.Parse throws on
      // non-numeric text, which HasFailedInput rejects first for this box.
      m_actionEventlog.CheckInterval = int.Parse(textTerm.textBox.Text) * 1000;
      m_actionEventlog.Name = textName.Text.Trim();
      m_actionEventlog.LogApplication = (bool)checkLogApplication.IsChecked ? 1 : 0;
      m_actionEventlog.LogSecurity = (bool)checkLogSecurity.IsChecked ? 1 : 0;
      m_actionEventlog.LogSystem = (bool)checkLogSystem.IsChecked ? 1 : 0;
      m_actionEventlog.EventError = (bool)checkEventError.IsChecked ? 1 : 0;
      m_actionEventlog.EventWarning = (bool)checkEventAlert.IsChecked ? 1 : 0;
      m_actionEventlog.EventInformation = (bool)checkEventInformation.IsChecked ? 1 : 0;
      // Stored as typed, with no scaling; int.Parse throws if the text is not a whole number.
      m_actionEventlog.InitialTimeSpan = int.Parse(numInitialTimeSpan.textBox.Text);
      // With transfer off, the DSN, user and password are all cleared, so the next load leaves
      // checkTransfer unticked.
      if ((bool)checkTransfer.IsChecked)
      {
        m_actionEventlog.DSN = textDSN.Text.Trim();
        m_actionEventlog.User = textUser.Text.Trim();
        // Encrypted again before storing, which mirrors the decrypt in the constructor.
        m_actionEventlog.Password = cryptography.EncryptString(textPassword.Password);
      }
      else
      {
        m_actionEventlog.DSN = String.Empty;
        m_actionEventlog.User = String.Empty;
        m_actionEventlog.Password = String.Empty;
      }

      // Source "App" and text "disk full" give "App|disk full", which the constructor splits back
      // into two parts. When unchecked, the empty string splits into one part, so a reload leaves
      // the alert box unticked.
      if ((bool)checkAlert.IsChecked)
        m_actionEventlog.RecoveryTriggerInformation = String.Format("{0}|{1}", textSource.Text.Trim(), textLogString.Text.Trim());
      else
        m_actionEventlog.RecoveryTriggerInformation = String.Empty;

      // 最終更新時間は現在時刻。
      m_actionEventlog.LastUpdate = DateTime.Now;

      return m_actionEventlog;
    }

    /// <summary>
    /// 入力されている設定が、格納されている設定から変更されているかどうかを示す。
    /// </summary>
    /// <returns>変更されているかどうか</returns>
    public bool HasChangedSetting()
    {
      // Only validity, interval, name and the six log and event flags are compared; the transfer,
      // alert and recovery inputs are not consulted here.
      bool hasChanged = false;
      // 格納した情報が実際に変更されているかどうかを判定
      if (this.m_actionEventlog.Validity != ((bool)checkValidity.IsChecked ? ActionValidity.Valid : ActionValidity.Invalid))
        hasChanged = true;
      // The comparison is in milliseconds, as stored; non-numeric interval text makes int.Parse
      // throw.
      if (this.m_actionEventlog.CheckInterval != (int.Parse(textTerm.textBox.Text) * 1000))
        hasChanged = true;
      if (this.m_actionEventlog.Name != textName.Text.Trim())
        hasChanged = true;
      if (this.m_actionEventlog.LogApplication != ((bool)checkLogApplication.IsChecked ? 1 : 0))
        hasChanged = true;
      if (this.m_actionEventlog.LogSecurity != ((bool)checkLogSecurity.IsChecked ? 1 : 0))
        hasChanged = true;
      if (this.m_actionEventlog.LogSystem != ((bool)checkLogSystem.IsChecked ? 1 : 0))
        hasChanged = true;
      if (this.m_actionEventlog.EventError != ((bool)checkEventError.IsChecked ? 1 : 0))
        hasChanged = true;
      if (this.m_actionEventlog.EventWarning != ((bool)checkEventAlert.IsChecked ? 1 : 0))
        hasChanged = true;
      if (this.m_actionEventlog.EventInformation != ((bool)checkEventInformation.IsChecked ? 1 : 0))
        hasChanged = true;

      return hasChanged;
    }

    /// <summary>
    /// Returns true after showing a message for the first failing check. The order is name,
    /// interval, log kinds, event kinds, alert text and source, DSN, and finally recoveryControl.
    /// Returns false only when all of them pass. Messages are prefixed with the stored action name,
    /// not the name currently typed.
    /// </summary>
    public Boolean HasFailedInput()
    {
      // 入力値の妥当性をチェックする。
      InputChecker chk = new InputChecker();

      if (!chk.CheckServerName(textName.Text, false))
      {
        MessageBox.Show(String.Format("[{0}]\r\n設定名が正しくありません。以下の文字は使用できません。\r\n{1}", m_actionEventlog.Name, chk.INVALID_STRING_SERVER),
                                          "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        return true;
      }
      if (!chk.CheckNumeric(textTerm.textBox.Text, false))
      {
        MessageBox.Show(String.Format("[{0}]\r\n監視間隔が正しくありません。", m_actionEventlog.Name), "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        return true;
      }
      // At least one of the three logs must be ticked, and below that at least one event kind.
      if ((bool)checkLogApplication.IsChecked == false &&
          (bool)checkLogSecurity.IsChecked == false &&
          (bool)checkLogSystem.IsChecked == false)
      {
          MessageBox.Show(String.Format("[{0}]\r\n監視するログの種類が選択されていません。", m_actionEventlog.Name), "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
          return true;
      }
      if ((bool)checkEventAlert.IsChecked == false &&
          (bool)checkEventError.IsChecked == false &&
          (bool)checkEventInformation.IsChecked == false)
      {
          MessageBox.Show(String.Format("[{0}]\r\n監視するイベントの種類が選択されていません。", m_actionEventlog.Name), "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
          return true;
      }
      // When the alert is on, the text must be non-blank after trimming, while the source may be
      // empty; neither may contain '|', the separator in RecoveryTriggerInformation.
      if ((bool)checkAlert.IsChecked)
      {
        if (textLogString.Text.Trim().Length <= 0)
        {
          MessageBox.Show(String.Format("[{0}]\r\nアラートとする文字列を入力してください。", m_actionEventlog.Name), "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
          return true;
        }
        if (textLogString.Text.Contains("|"))
        {
          MessageBox.Show(String.Format("[{0}]\r\nアラートとする文字列に | は使用できません。", m_actionEventlog.Name), "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
          return true;
        }
        if (textSource.Text.Contains("|"))
        {
          MessageBox.Show(String.Format("[{0}]\r\nソースに | は使用できません。", m_actionEventlog.Name), "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
          return true;
        }
      }
      // Only the DSN is required for transfer; the user and password may be left empty.
      if ((bool)checkTransfer.IsChecked)
      {
        if (textDSN.Text.Trim().Length <= 0)
        {
          MessageBox.Show(String.Format("[{0}]\r\nDSN名を入力してください。", m_actionEventlog.Name), "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
          return true;
        }
      }
      // The recovery settings are checked last and show their own messages.
      if (recoveryControl.HasFailedInput())
        return true;

      return false;
    }

    /// <summary>
    /// Gives the initial time span a minimum of 0, applied when that numeric box raises Loaded.
    /// </summary>
    private void numInitialTimeSpan_Loaded(object sender, RoutedEventArgs e)
    {
      numInitialTimeSpan.MinValue = 0;
    }
  }
}
