/*
 * Edits one hardware-monitoring action whose CPU, RAM and drive usage thresholds are percentages.
 * The constructor copies the MMActionHardware into the controls and hands the same object to
 * recoveryControl. Only then does it attach ValueChanged, so that edits and changes inside
 * recoveryControl raise SettingChanged. HasFailedInput checks the entries and reports the first
 * bad one, HasChangedSetting compares them with the stored action, and GetSetting writes them back
 * into the object held by recoveryControl. Each threshold control gets a maximum of 100 when it
 * loads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ZennoTo.Interop;
using ZennoTo.BaseComponents;
using ZennoTo.MonitoringManager.Actions;
using ZennoTo.MonitoringManager.Global;
using ZennoTo.MonitoringManager.Works;

namespace ZennoTo.MonitoringManager
{
    /// <summary>
    /// SetHardware.xaml の相互作用ロジック
    /// </summary>
    public partial class SetHardware : UserControl, IActionSettingControl
    {
        /// <summary>
        /// Raised with no arguments when a control on this panel or in recoveryControl changes.
        /// </summary>
        public event ManagerGlobal.ActionSettingChangedEventHandler SettingChanged;

        /// <summary>
        /// The action being edited. GetSetting replaces it with recoveryControl's object, and its
        /// stored Name heads every validation message.
        /// </summary>
        private MMActionHardware m_actionHardware;

        /// <summary>
        /// SetHardware.xamlの相互作用ロジック
        /// </summary>
        /// <param name="actionHardware">バインドするIActionSettingオブジェクト</param>
        public SetHardware(MMActionHardware actionHardware)
        {
            InitializeComponent();
            m_actionHardware = actionHardware;
            checkValidity.IsChecked = (actionHardware.Validity == ActionValidity.Valid) ? true : false;
            // Milliseconds are shown as whole seconds, e.g. 30000 as 30; any remainder is dropped.
            textTerm.textBox.Text = (actionHardware.CheckInterval / 1000).ToString();
            textRetry.textBox.Text = actionHardware.ThresholdCount.ToString();
            recoveryControl.ActionSetting = actionHardware;
            recoveryControl.LoadSetting();
            textName.Text = actionHardware.Name;
            // Thresholds are shown as plain integers and read back with int.Parse.
            numericUpDownCPU.textBox.Text = actionHardware.CPUThreshold.ToString();
            numericUpDownRAM.textBox.Text = actionHardware.RAMThreshold.ToString();
            numericUpDownHDD.textBox.Text = actionHardware.HDDThreshold.ToString();

            // Attached after the values are filled in, so loading the action raises no
            // SettingChanged.
            checkValidity.Checked += new RoutedEventHandler(ValueChanged);
            checkValidity.Unchecked += new RoutedEventHandler(ValueChanged);
            textTerm.textBox.TextChanged += new TextChangedEventHandler(ValueChanged);
            textRetry.textBox.TextChanged += new TextChangedEventHandler(ValueChanged);
            textName.TextChanged += new TextChangedEventHandler(ValueChanged);
            numericUpDownCPU.textBox.TextChanged += new TextChangedEventHandler(ValueChanged);
            numericUpDownRAM.textBox.TextChanged += new TextChangedEventHandler(ValueChanged);
            numericUpDownHDD.textBox.TextChanged += new TextChangedEventHandler(ValueChanged);

            this.recoveryControl.SettingChanged += new ManagerGlobal.ActionSettingChangedEventHandler(this.recoveryControl_SettingChanged);
        }

        /// <summary>
        /// Passes recovery control edits on to this panel's subscribers.
        /// </summary>
        void recoveryControl_SettingChanged()
        {
            SettingChanged();
        }

        /// <summary>
        /// Every watched control reports its edits through this one handler and the same event.
        /// </summary>
        void ValueChanged(object sender, EventArgs e)
        {
            SettingChanged ();
        }

        /// <summary>
        /// コントロール内の値を返す。
        /// </summary>
        /// <returns>値が変更されていたら更新した値を、変更されていなければそのままの値を返す。</returns>
        public MMAction GetSetting()
        {
            // recoveryControl stores its own fields first. Its ActionSetting then becomes
            // m_actionHardware, and the lines below overwrite the remaining fields.
            recoveryControl.StockSetting();
            m_actionHardware = (MMActionHardware)recoveryControl.ActionSetting;
            m_actionHardware.Validity = (checkValidity.IsChecked == true) ? ActionValidity.Valid : ActionValidity.Invalid;
            // Converts seconds to milliseconds, e.g. 30 becomes 30000. int.Parse here and below
            // throws on non-integer text, so this relies on HasFailedInput's numeric checks having
            // passed.
            m_actionHardware.CheckInterval = int.Parse(textTerm.textBox.Text) * 1000;
            m_actionHardware.ThresholdCount = int.Parse(textRetry.textBox.Text);
            m_actionHardware.Name = textName.Text.Trim();
            m_actionHardware.CPUThreshold = int.Parse(numericUpDownCPU.textBox.Text);
            m_actionHardware.RAMThreshold = int.Parse(numericUpDownRAM.textBox.Text);
            m_actionHardware.HDDThreshold = int.Parse(numericUpDownHDD.textBox.Text);
            // Set on every call, even when nothing changed.
            m_actionHardware.LastUpdate = DateTime.Now;

            return m_actionHardware;
        }

        /// <summary>
        /// Compares validity, interval, retry count, trimmed name and all three thresholds with the
        /// stored action; recoveryControl's fields are not part of the comparison. The text is
        /// parsed again here, so non-integer text throws.
        /// </summary>
        public bool HasChangedSetting()
        {
            bool retBool = false;

            if (m_actionHardware.Validity != ((checkValidity.IsChecked == true) ? ActionValidity.Valid : ActionValidity.Invalid)) retBool = true;
            if (m_actionHardware.CheckInterval != (int.Parse(textTerm.textBox.Text) * 1000)) retBool = true;
            if (m_actionHardware.ThresholdCount != int.Parse(textRetry.textBox.Text)) retBool = true;
            if (m_actionHardware.Name != textName.Text.Trim()) retBool = true;
            if (m_actionHardware.CPUThreshold != int.Parse(numericUpDownCPU.textBox.Text)) retBool = true;
            if (m_actionHardware.RAMThreshold != int.Parse(numericUpDownRAM.textBox.Text)) retBool = true;
            if (m_actionHardware.HDDThreshold != int.Parse(numericUpDownHDD.textBox.Text)) retBool = true;

            return retBool;
        }

        /// <summary>
        /// Checks run in control order and stop at the first failure, showing one message box for
        /// it.
        /// </summary>
        public bool HasFailedInput()
        {
            InputChecker checker = new InputChecker();

            if (!checker.CheckServerName(textName.Text, false))
            {
                MessageBox.Show("[" + m_actionHardware.Name + "]\r\n設定名が正しくありません。以下の文字は使用できません。\r\n" + checker.INVALID_STRING_SERVER, "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return true;
            }

            if (!checker.CheckNumeric(textTerm.textBox.Text, false))
            {
                MessageBox.Show("[" + m_actionHardware.Name + "]\r\nチェック間隔が正しくありません。", "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return true;
            }

            if (!checker.CheckNumeric(textRetry.textBox.Text, false))
            {
                MessageBox.Show("[" + m_actionHardware.Name + "]\r\nリトライ回数が正しくありません。", "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return true;
            }

            if (!checker.CheckNumeric(numericUpDownCPU.textBox.Text, false))
            {
                MessageBox.Show("[" + m_actionHardware.Name + "]\r\nCPU使用率の閾値が正しくありません。", "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return true;
            }
            else
            {
                // Reached only after CheckNumeric accepted the text. The range is 1 to 100
                // inclusive, so 0 and 101 fail while 100 passes.
                int input = int.Parse(numericUpDownCPU.textBox.Text);
                if (input <= 0 || input > 100)
                {
                    MessageBox.Show("[" + m_actionHardware.Name + "]\r\nCPU使用率の閾値は1～100を指定してください。", "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return true;
                }
            }

            if (!checker.CheckNumeric(numericUpDownRAM.textBox.Text, false))
            {
                MessageBox.Show("[" + m_actionHardware.Name + "]\r\nメモリ使用率の閾値が正しくありません。", "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return true;
            }
            else
            {
                // Uses the same 1 to 100 range as the CPU threshold.
                int input = int.Parse(numericUpDownRAM.textBox.Text);
                if (input <= 0 || input > 100)
                {
                    MessageBox.Show("[" + m_actionHardware.Name + "]\r\nメモリ使用率の閾値は1～100を指定してください。", "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return true;
                }
            }

            if (!checker.CheckNumeric(numericUpDownHDD.textBox.Text, false))
            {
                MessageBox.Show("[" + m_actionHardware.Name + "]\r\nドライブ使用率の閾値が正しくありません。", "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return true;
            }
            else
            {
                // Uses the same 1 to 100 range for drive usage.
                int input = int.Parse(numericUpDownHDD.textBox.Text);
                if (input <= 0 || input > 100)
                {
                    MessageBox.Show("[" + m_actionHardware.Name + "]\r\nドライブ使用率の閾値は1～100を指定してください。", "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return true;
                }
            }

            // Recovery settings are checked last, with their own messages.
            if (recoveryControl.HasFailedInput())
                return true;

            return false;
        }

        /// <summary>
        /// Caps the CPU up-down control at 100, the same upper bound HasFailedInput checks. Any
        /// exception while setting it is discarded.
        /// </summary>
        private void numericUpDownCPU_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                numericUpDownCPU.MaxValue = 100;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Caps the RAM control at 100 in the same way, discarding any exception.
        /// </summary>
        private void numericUpDownRAM_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                numericUpDownRAM.MaxValue = 100;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Caps the drive control at 100 in the same way, discarding any exception.
        /// </summary>
        private void numericUpDownHDD_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                numericUpDownHDD.MaxValue = 100;
            }
            catch
            {
            }
        }
    }
}
