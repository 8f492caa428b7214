/*
 * Edits one MMActionProcess, which covers validity, check interval, name, process name and process
 * count. The constructor copies the object's values into the controls, hands the same object to
 * recoveryControl, and then hooks every edit so that SettingChanged is raised. The expected order
 * is HasFailedInput first and GetSetting after it, because GetSetting and HasChangedSetting use
 * int.Parse, which throws on text that is not a number. GetSetting writes the edits back into the
 * shared object and returns that object.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using ZennoTo.BaseComponents;
using ZennoTo.MonitoringManager.Actions;
using ZennoTo.MonitoringManager.Global;
using ZennoTo.MonitoringManager.Works;

namespace ZennoTo.MonitoringManager
{
    /// <summary>
    /// SetProcess.xaml の相互作用ロジック
    /// </summary>
    public partial class SetProcess : UserControl, IActionSettingControl
    {
        /// <summary>
        /// The object being edited. It is shared with recoveryControl and is updated in place by
        /// GetSetting.
        /// </summary>
        private MMActionProcess m_actionProcess = null;

        /// <summary>
        /// Raised for every edit made in this control or in recoveryControl.
        /// </summary>
        public event ManagerGlobal.ActionSettingChangedEventHandler SettingChanged;

        public SetProcess(MMActionProcess actionProcess)
        {
            this.InitializeComponent();

            m_actionProcess = actionProcess;

            checkValidity.IsChecked = m_actionProcess.Validity == ActionValidity.Valid ? true : false;
            // The stored interval is in milliseconds and is shown in seconds. Integer division
            // drops the remainder, so 2500 ms is shown as "2".
            textTerm.textBox.Text = (m_actionProcess.CheckInterval / 1000).ToString();
            // recoveryControl must receive the object before LoadSetting so that it has something
            // to load from.
            recoveryControl.ActionSetting = m_actionProcess;
            recoveryControl.LoadSetting();
            textName.Text = m_actionProcess.Name;
            textProcess.Text = m_actionProcess.Process;
            numProcessNumber.textBox.Text = m_actionProcess.Number.ToString();

            // Handlers are attached only after the fields are filled, so loading the values does
            // not raise SettingChanged.
            checkValidity.Checked += ValueChanged;
            checkValidity.Unchecked += ValueChanged;
            textTerm.textBox.TextChanged += ValueChanged;
            textName.TextChanged += ValueChanged;
            textProcess.TextChanged += ValueChanged;
            numProcessNumber.textBox.TextChanged += ValueChanged;
            recoveryControl.SettingChanged += recoveryControl_SettingChanged;
        }

        private void recoveryControl_SettingChanged()
        {
            SettingChanged(); // 呼び出し元に通知する
        }

        private void ValueChanged(object sender, EventArgs e)
        {
            SettingChanged(); // 呼び出し元に通知する
        }

        /// <summary>
        /// 現在の編集した内容を返す
        /// </summary>
        /// <returns></returns>
        public MMAction GetSetting()
        {
            // 回復処理設定
            recoveryControl.StockSetting();
            // StockSetting runs first so that the recovery values are written into the object
            // before the monitoring fields are set on it.
            m_actionProcess = (MMActionProcess)recoveryControl.ActionSetting;
            // 監視設定
            m_actionProcess.Validity = (bool)checkValidity.IsChecked ? ActionValidity.Valid : ActionValidity.Invalid;
            // Seconds are converted back to milliseconds, so "30" becomes 30000.
            m_actionProcess.CheckInterval = int.Parse(textTerm.textBox.Text) * 1000;
            m_actionProcess.Name = textName.Text.Trim();
            m_actionProcess.Process = textProcess.Text.Trim();
            m_actionProcess.Number = int.Parse(numProcessNumber.textBox.Text);
            // LastUpdate is stamped on every call, even when nothing was edited.
            m_actionProcess.LastUpdate = DateTime.Now;

            return m_actionProcess;
        }

        /// <summary>
        /// 現在の編集した内容がデフォルトから変化しているか
        /// </summary>
        /// <returns></returns>
        public bool HasChangedSetting()
        {
            bool flgChanged = false;

            // Every field is compared, even after a difference is found. Each field goes through
            // the same conversion that GetSetting uses.
            if (m_actionProcess.Validity != ((bool)checkValidity.IsChecked ? ActionValidity.Valid : ActionValidity.Invalid))
            {
                flgChanged = true;
            }

            // An untouched "2" loaded from 2500 ms parses to 2000, which is not equal to 2500, so
            // it counts as changed.
            if (m_actionProcess.CheckInterval != (int.Parse(textTerm.textBox.Text) * 1000))
            {
                flgChanged = true;
            }

            if (m_actionProcess.Name != textName.Text.Trim())
            {
                flgChanged = true;
            }

            if (m_actionProcess.Process != textProcess.Text.Trim())
            {
                flgChanged = true;
            }

            if (m_actionProcess.Number != int.Parse(numProcessNumber.textBox.Text))
            {
                flgChanged = true;
            }

            // 回復設定は子コントロールで実装しているので、親( このオブジェクト )からは変更出来ない

            return flgChanged;
        }

        /// <summary>
        /// Checks name, interval, process name, process count and then the recovery settings, in
        /// that order. It shows a message box for the first failure only and returns true.
        /// </summary>
        public bool HasFailedInput()
        {
            InputChecker checker = new InputChecker();

            if (!checker.CheckServerName(textName.Text, false))
            {
                // The label in brackets is the stored name, not the text typed into the name box.
                MessageBox.Show(string.Format("[{0}]\r\n設定名が正しくありません。以下の文字は使用できません。\r\n{1}",
                    m_actionProcess.Name, checker.INVALID_STRING_SERVER)
                    , "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return true;
            }

            if (!checker.CheckNumeric(textTerm.textBox.Text, false))
            {
                MessageBox.Show(string.Format("[{0}]\r\nチェック間隔が正しくありません。",
                    m_actionProcess.Name)
                    , "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return true;
            }

            if (!checker.CheckFileName(textProcess.Text, false))
            {
                MessageBox.Show(string.Format("[{0}]\r\nプロセス名が正しくありません。以下の文字は使用できません。\r\n{1}",
                    m_actionProcess.Name, checker.INVALID_STRING_FILE)
                    , "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return true;
            }

            if (!checker.CheckNumeric(numProcessNumber.textBox.Text, false))
            {
                MessageBox.Show(string.Format("[{0}]\r\nプロセス数が正しくありません。",
                    m_actionProcess.Name)
                    , "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return true;
            }

            if (recoveryControl.HasFailedInput())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Browse button: only the file name is kept, so choosing C:\Tools\app.exe puts "app.exe"
        /// in the box. Exceptions are logged and are not rethrown.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog())
            {
                try
                {
                    //ダイアログのタイトルを指定する
                    ofd.Title = "プロセスの選択";
                    //ダイアログの初期ディレクトリを指定する
                    ofd.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    //デフォルトのファイル名を指定する
                    ofd.FileName = "";
                    //ファイルの種類を設定する
                    ofd.Filter = "実行 ファイル|*.exe|すべてのファイル|*.*";
                    //ダイアログボックスを閉じる前に現在のディレクトリを復元するようにする
                    ofd.RestoreDirectory = true;
                    //ダイアログを表示する
                    if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        textProcess.Text = System.IO.Path.GetFileName(ofd.FileName);
                    }
                }
                catch (Exception ex)
                {
                    App.g_log.Write(ElneBex.LogLevel.ERROR, string.Format("SetProcess : Error : {0}", ex.ToString())
                        , "Recovery::Button_Click");
                }
            }
        }
    }
}
