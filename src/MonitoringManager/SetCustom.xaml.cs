/*
 * Settings panel for a custom action, which is defined by a DLL and a class name. The constructor
 * copies an MMActionCustom into the controls and hands the same object to the embedded recovery
 * control. It then subscribes every control, so any edit raises SettingChanged. HasFailedInput
 * validates the text that GetSetting and HasChangedSetting later parse without checks. GetSetting
 * first lets the recovery control write its part, then copies the control values back into that
 * object.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using ZennoTo.MonitoringManager.Actions;
using ZennoTo.MonitoringManager.Works;
using ZennoTo.BaseComponents;
using ZennoTo.MonitoringManager.Global;

namespace ZennoTo.MonitoringManager
{
    /// <summary>
    /// SetCustom.xaml の相互作用ロジック
    /// </summary>
    public partial class SetCustom : UserControl, IActionSettingControl
    {
        /// <summary>
        /// サーバー設定の変更イベント
        /// </summary>
        public event ManagerGlobal.ActionSettingChangedEventHandler SettingChanged;

        //==========================================================================================

        MMActionCustom m_actionCustom;

        //==========================================================================================

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SetCustom()
        {
            // Only builds the XAML tree; the overload taking an action chains here first, so all
            // named controls exist before values are assigned.
            InitializeComponent();
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SetCustom(MMActionCustom actionCustom)
            :this()
        {
            m_actionCustom = actionCustom;

            this.checkValidity.IsChecked = (actionCustom.Validity == ActionValidity.Valid);
            // CheckInterval is held in milliseconds but shown in seconds; integer division drops
            // any remainder, so 90500 displays as "90".
            this.textTerm.textBox.Text = (actionCustom.CheckInterval / 1000).ToString();
            this.textRetry.textBox.Text = actionCustom.ThresholdCount.ToString();
            this.textName.Text = actionCustom.Name;
            // The combo lists the action-type DLL paths the global manager returns; Items are
            // cleared first so the list holds only these.
            List<string> dllPathList = App.g_ManagerMain.GetCustomDllList(ManagerMain.CutomDLLType.Action);
            this.comboCustomDll.Items.Clear();
            foreach (string dllPath in dllPathList)
            {
                this.comboCustomDll.Items.Add(dllPath);
            }
            // Text is set after the items, so a stored DLL that is not among the listed paths
            // still appears in the editable box.
            this.comboCustomDll.Text = actionCustom.DLL;
            this.textCustomClass.Text = actionCustom.ClassName;
            // Any direction other than Passive is shown as Active, so exactly one radio button
            // starts checked.
            this.radioButtonActive.IsChecked = (actionCustom.Direction != ActionDirection.Passive);
            this.radioButtonPassive.IsChecked = (actionCustom.Direction == ActionDirection.Passive);

            // 回復処理
            recoveryControl.ActionSetting = m_actionCustom;
            // LoadSetting runs after ActionSetting is assigned, since it reads from that object.
            recoveryControl.LoadSetting();

            // ステータス変更イベント
            this.checkValidity.Checked      += new RoutedEventHandler(ValueChanged);
            // Handlers are attached only after every control is filled, so loading the stored
            // values raises no SettingChanged.
            this.checkValidity.Unchecked    += new RoutedEventHandler(ValueChanged);
            this.textTerm.textBox.TextChanged += new TextChangedEventHandler(ValueChanged);
            this.textRetry.textBox.TextChanged += new TextChangedEventHandler(ValueChanged);
            this.textName.TextChanged += new TextChangedEventHandler(ValueChanged);
            this.comboCustomDll.SelectionChanged += new SelectionChangedEventHandler(ValueChanged);
            // SelectionChanged covers picks from the list, and TextInput covers typing into the
            // editable box. The inner text box marks TextInput handled, so handled events are asked for.
            this.comboCustomDll.AddHandler(UIElement.TextInputEvent, new TextCompositionEventHandler(ValueChanged), true);
            this.textCustomClass.TextChanged += new TextChangedEventHandler(ValueChanged);
            this.radioButtonActive.Checked    += new RoutedEventHandler(ValueChanged);
            this.radioButtonActive.Unchecked += new RoutedEventHandler(ValueChanged);
            this.radioButtonPassive.Checked    += new RoutedEventHandler(ValueChanged);
            this.radioButtonPassive.Unchecked += new RoutedEventHandler(ValueChanged);

            // 回復処理
            this.recoveryControl.SettingChanged += new ManagerGlobal.ActionSettingChangedEventHandler(recoveryControl_SettingChanged);
        }

        /// <summary>
        /// Forwards changes made inside the recovery control through this control's own
        /// SettingChanged event.
        /// </summary>
        private void recoveryControl_SettingChanged()
        {
            this.SettingChanged();
        }

        /// <summary>
        /// ステータスの変更を親ウインドウに通知する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ValueChanged(Object sender, EventArgs e)
        {
            // Shared by every input control; sender and arguments are ignored because the parent
            // only needs to know that something changed.
            this.SettingChanged();
        }

        /// <summary>
        /// 設定情報の取得
        /// </summary>
        /// <returns></returns>
        public MMAction GetSetting()
        {
            // 回復処理
            recoveryControl.StockSetting();
            // StockSetting writes the recovery fields into the object first; the reference is then
            // taken back and cast, and the fields below are set on that same instance.
            m_actionCustom = (MMActionCustom)(recoveryControl.ActionSetting);

            m_actionCustom.Validity = (bool)this.checkValidity.IsChecked ? ActionValidity.Valid : ActionValidity.Invalid;
            m_actionCustom.Name = this.textName.Text.Trim();
            // Seconds are converted back to milliseconds, e.g. "90" becomes 90000; Int32.Parse
            // throws on non-numeric or out-of-range text, which HasFailedInput checks beforehand.
            m_actionCustom.CheckInterval = Int32.Parse(this.textTerm.textBox.Text) * 1000;
            m_actionCustom.ThresholdCount = Int32.Parse(this.textRetry.textBox.Text);
            // A null combo text is stored as an empty string rather than null.
            m_actionCustom.DLL = (this.comboCustomDll.Text == null) ? string.Empty : this.comboCustomDll.Text.Trim();
            m_actionCustom.ClassName = this.textCustomClass.Text.Trim();
            // Passive only when its radio button is checked; every other state is saved as Active.
            m_actionCustom.Direction = ((bool)this.radioButtonPassive.IsChecked) ? ActionDirection.Passive : ActionDirection.Active;

            // The timestamp is renewed on every call, whether or not any value differs.
            m_actionCustom.LastUpdate = DateTime.Now;

            return m_actionCustom;
        }

        /// <summary>
        /// 設定値に変更がないか
        /// </summary>
        /// <returns></returns>
        public bool HasChangedSetting()
        {
            // Compares the held object with the controls for validity, interval, retry count and
            // name; DLL, class name, direction and recovery settings are not part of this
            // comparison.
            bool hasChanged = false;

            if (m_actionCustom.Validity != ((bool)this.checkValidity.IsChecked ? ActionValidity.Valid : ActionValidity.Invalid))
            {
                hasChanged = true;
            }
            // A stored interval of 60500 with the box showing "60" gives 60000 here, so it counts
            // as changed even without an edit.
            if (m_actionCustom.CheckInterval != Int32.Parse(this.textTerm.textBox.Text) * 1000)
            {
                hasChanged = true;
            }
            if (m_actionCustom.ThresholdCount != Int32.Parse(this.textRetry.textBox.Text))
            {
                hasChanged = true;
            }
            if (m_actionCustom.Name != this.textName.Text.Trim())
            {
                hasChanged = true;
            }

            return hasChanged;
        }

        /// <summary>
        /// 入力チェック
        /// </summary>
        /// <returns>入力エラー時：TRUE</returns>
        public bool HasFailedInput()
        {
            // Checks run in a fixed order; the first failure shows its message and returns true,
            // so at most one message appears per call.
            InputChecker checkProc = new InputChecker();

            if (checkProc.CheckServerName(this.textName.Text, false) == false)
            {
                // Messages are prefixed with the stored action name, not the text currently typed
                // in the name box.
                MessageBox.Show(String.Format("[{0}]\r\n設定名が正しくありません。以下の文字は使用できません。\r\n{1}", m_actionCustom.Name, checkProc.INVALID_STRING_SERVER), "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return true;
            }
            if (checkProc.CheckNumeric(this.textTerm.textBox.Text, false) == false)
            {
                MessageBox.Show(String.Format("[{0}]\r\n送信間隔が正しくありません。", m_actionCustom.Name), "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return true;
            }
            if (checkProc.CheckNumeric(this.textRetry.textBox.Text, false) == false)
            {
                MessageBox.Show(String.Format("[{0}]\r\nリトライ回数が正しくありません。", m_actionCustom.Name), "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return true;
            }
            // Null and blank DLL text are rejected separately, with the same message, before the
            // file-name check can run on it.
            if (this.comboCustomDll.Text == null)
            {
                MessageBox.Show(String.Format("[{0}]\r\nDLL名を入力してください。", m_actionCustom.Name), "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return true;
            }
            if (this.comboCustomDll.Text.Trim().Length <= 0)
            {
                MessageBox.Show(String.Format("[{0}]\r\nDLL名を入力してください。", m_actionCustom.Name), "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return true;
            }
            // The character check runs on the untrimmed text, while GetSetting stores the trimmed
            // value.
            if (checkProc.CheckFileName(this.comboCustomDll.Text, false) == false)
            {
                MessageBox.Show(String.Format("[{0}]\r\nDLL名が正しくありません。以下の文字は使用できません。\r\n{1}", m_actionCustom.Name, checkProc.INVALID_STRING_FILE), "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return true;
            }
            if (this.textCustomClass.Text.Trim().Length <= 0)
            {
                MessageBox.Show(String.Format("[{0}]\r\n名前空間とクラス名を入力してください。", m_actionCustom.Name), "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return true;
            }

            // 回復処理
            if (recoveryControl.HasFailedInput())
            {
                // The recovery control is validated only after all of this panel's own fields
                // pass.
                return true;
            }

            // False means every field passed and GetSetting can parse the numbers.
            return false;
        }
    }
}
