/*
 * Edits one port-check action in a form. The constructor copies the action's values into the
 * fields and hooks each field and the embedded recovery control, so any edit raises
 * SettingChanged. The interval is shown in seconds but stored in milliseconds. HasFailedInput
 * checks the texts and shows a message box on the first bad one. GetSetting writes the texts back
 * onto the action, and HasChangedSetting compares them with it. Both of those parse the texts with
 * int.Parse, which throws on non-numeric text, so they depend on HasFailedInput having passed
 * first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ZennoTo.MonitoringManager.Global;
using ZennoTo.BaseComponents;
using ZennoTo.MonitoringManager.Actions;
using ZennoTo.MonitoringManager.Works;

namespace ZennoTo.MonitoringManager
{
    /// <summary>
    /// SetPort.xaml の相互作用ロジック
    /// </summary>
    public partial class SetPort : UserControl, IActionSettingControl
    {
        private MMActionPort m_actionPort;

        public event ManagerGlobal.ActionSettingChangedEventHandler SettingChanged;

        public SetPort(MMActionPort actionPort)
        {
            InitializeComponent();

            m_actionPort = actionPort;

            recoveryControl.ActionSetting = actionPort;
            recoveryControl.LoadSetting();

            checkValidity.IsChecked = (actionPort.Validity == ActionValidity.Valid);
            // Integer division, so a stored 1500 ms shows as "1" and only whole seconds survive.
            textTerm.textBox.Text = (actionPort.CheckInterval / 1000).ToString();
            textRetry.textBox.Text = actionPort.ThresholdCount.ToString();
            textName.Text = actionPort.Name;
            textPort.textBox.Text = actionPort.PortNumber.ToString();

            // 値が変更された場合に変更を通知する
            checkValidity.Checked += new RoutedEventHandler(ValueChanged);
            // Both Checked and Unchecked are hooked, so a toggle in either direction notifies.
            checkValidity.Unchecked += new RoutedEventHandler(ValueChanged);
            textTerm.textBox.TextChanged += new TextChangedEventHandler(ValueChanged);
            textRetry.textBox.TextChanged += new TextChangedEventHandler(ValueChanged);
            textName.TextChanged += new TextChangedEventHandler(ValueChanged);
            textPort.textBox.TextChanged += new TextChangedEventHandler(ValueChanged);
            recoveryControl.SettingChanged += new ManagerGlobal.ActionSettingChangedEventHandler(recoveryControl_SettingChanged);
        }

        void recoveryControl_SettingChanged()
        {
            // SettingChanged is raised without a null check, so an owner must subscribe before the
            // user edits anything.
            SettingChanged();
        }

        /// <summary>
        /// 値が変更された（変更を通知する）
        /// </summary>
        private void ValueChanged(object sender, EventArgs e)
        {
            SettingChanged();
        }

        public MMAction GetSetting()
        {
            // StockSetting runs first so the recovery control writes its part into its
            // ActionSetting. That object is then read back and cast, and the port fields below are
            // set on that same instance.
            recoveryControl.StockSetting();
            m_actionPort = (MMActionPort)recoveryControl.ActionSetting;

            m_actionPort.Validity = checkValidity.IsChecked == true ? ActionValidity.Valid : ActionValidity.Invalid;
            // Seconds typed by the user become milliseconds, so "5" is stored as 5000.
            m_actionPort.CheckInterval = int.Parse(textTerm.textBox.Text) * 1000;
            m_actionPort.ThresholdCount = int.Parse(textRetry.textBox.Text);
            m_actionPort.Name = textName.Text.Trim();
            m_actionPort.PortNumber = int.Parse(textPort.textBox.Text.Trim());
            m_actionPort.LastUpdate = DateTime.Now;

            return m_actionPort;
        }

        /// <summary>
        /// Uses the same conversions as GetSetting, so it reports a change only where GetSetting
        /// would store a different value. The recovery control's settings are not compared here.
        /// </summary>
        public bool HasChangedSetting()
        {
            bool bFlag = false;

            // An indeterminate (null) check state counts as Invalid, matching GetSetting.
            if (m_actionPort.Validity != (checkValidity.IsChecked == true ? ActionValidity.Valid : ActionValidity.Invalid))
            {
                bFlag = true;
            }
            if (m_actionPort.CheckInterval != int.Parse(textTerm.textBox.Text) * 1000)
            {
                bFlag = true;
            }
            if (m_actionPort.ThresholdCount != int.Parse(textRetry.textBox.Text))
            {
                bFlag = true;
            }
            if (m_actionPort.Name != textName.Text.Trim())
            {
                bFlag = true;
            }
            if (m_actionPort.PortNumber != int.Parse(textPort.textBox.Text.Trim()))
            {
                bFlag = true;
            }

            return bFlag;
        }

        public bool HasFailedInput()
        {
            InputChecker mIC = new InputChecker();

            // 設定名チェック
            if (mIC.CheckServerName(textName.Text, false) == false)
            {
                // The message names the action by its stored name, not by the text currently being
                // edited.
                MessageBox.Show(
                    string.Format("[{0}]\r\n設定名が正しくありません。以下の文字は使用できません。\r\n{1}", m_actionPort.Name, mIC.INVALID_STRING_SERVER),
                    "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return true;
            }

            // 設定間隔入力チェック
            if (mIC.CheckNumeric(textTerm.textBox.Text, false) == false)
            {
                MessageBox.Show(
                    string.Format("[{0}]\r\n送信間隔が正しくありません。", m_actionPort.Name),
                    "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return true;
            }
            
            // 設定リトライチェック
            if (mIC.CheckNumeric(textRetry.textBox.Text, false) == false)
            {
                MessageBox.Show(
                    string.Format("[{0}]\r\nリトライ回数が正しくありません。", m_actionPort.Name),
                    "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return true;
            }
            // ポート
            if (mIC.CheckNumeric(textPort.textBox.Text, false) == false)
            {
                MessageBox.Show(
                    string.Format("[{0}]\r\nポート番号が正しくありません。", m_actionPort.Name),
                    "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return true;
            }

            // Reached only after CheckNumeric has accepted the text. A value such as 0 or 70000 is
            // then rejected by the range check.
            int nPort = int.Parse(textPort.textBox.Text);
            // ポート範囲チェック
            if (nPort < 1 || nPort > 65535)
            {
                MessageBox.Show(
                    string.Format("[{0}]\r\nポート番号が正しくありません。\r\n1～65535の数字を入力してください。", m_actionPort.Name),
                    "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return true;
            }

            // The recovery control's checks run last, only after every port field has passed.
            if (recoveryControl.HasFailedInput())
            {
                return true;
            }
            return false;
        }
    }
}
