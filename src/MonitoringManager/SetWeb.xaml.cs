/*
 * Edits one web-monitoring action in a WPF panel. The constructor copies the action's values into
 * the controls, and GetSetting copies them back onto the action together with the embedded
 * recovery control's part. HasFailedInput validates the entered text, and HasChangedSetting
 * compares it with the stored action; both read the same controls. Every edit, including edits
 * inside the recovery control, is reported through the single SettingChanged event.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using ZennoTo.MonitoringManager.Global;
using ZennoTo.MonitoringManager.Works;
using ZennoTo.MonitoringManager.Actions;
using ZennoTo.BaseComponents;

namespace ZennoTo.MonitoringManager
{
	/// <summary>
	/// SetWeb.xaml の相互作用ロジック
	/// </summary>
	public partial class SetWeb : System.Windows.Controls.UserControl, IActionSettingControl
	{
        /// <summary>
        /// The action being edited; GetSetting replaces it with the object held by the recovery
        /// control.
        /// </summary>
        private MMActionWeb m_actionWeb;
        public event ManagerGlobal.ActionSettingChangedEventHandler SettingChanged;

        public SetWeb(MMActionWeb actionWeb)
        {
            this.InitializeComponent();
            m_actionWeb = actionWeb;

            // Values are loaded before the handlers below are attached, so filling the controls
            // does not raise SettingChanged.
            checkValidity.IsChecked = (actionWeb.Validity == ActionValidity.Valid);
            // The interval is stored in milliseconds but shown in seconds; integer division drops
            // any remainder, e.g. 1500 shows as 1 and is saved back as 1000.
            textTerm.textBox.Text = (actionWeb.CheckInterval / 1000).ToString();
            textRetry.textBox.Text = actionWeb.ThresholdCount.ToString();
            textName.Text = actionWeb.Name;
            textURL.Text = actionWeb.URL;
            // Any direction other than Passive selects the Active button.
            radioButtonActive.IsChecked = (actionWeb.Direction != ActionDirection.Passive);
            radioButtonPassive.IsChecked = (actionWeb.Direction == ActionDirection.Passive);
            recoveryControl.ActionSetting = m_actionWeb;
            recoveryControl.LoadSetting();

            checkValidity.Checked += new RoutedEventHandler(ValueChanged);
            checkValidity.Unchecked += new RoutedEventHandler(ValueChanged);
            textTerm.textBox.TextChanged += new TextChangedEventHandler(ValueChanged);
            textRetry.textBox.TextChanged += new TextChangedEventHandler(ValueChanged);
            textName.TextChanged += new TextChangedEventHandler(ValueChanged);
            textURL.TextChanged += new TextChangedEventHandler(ValueChanged);
            radioButtonActive.Checked += new RoutedEventHandler(ValueChanged);
            radioButtonActive.Unchecked += new RoutedEventHandler(ValueChanged);
            radioButtonPassive.Checked += new RoutedEventHandler(ValueChanged);
            radioButtonPassive.Unchecked += new RoutedEventHandler(ValueChanged);

            recoveryControl.SettingChanged += new ManagerGlobal.ActionSettingChangedEventHandler(recoveryControl_SettingChanged);
        }

        private void recoveryControl_SettingChanged()
        {
            // Invoke is called without a null check, so a handler must be attached to
            // SettingChanged before any value can change.
            SettingChanged.Invoke(); 
        }

        private void ValueChanged(object sender, EventArgs e)
        {
            SettingChanged.Invoke();
        }

        #region IActionSettingControl メンバ

        public ZennoTo.BaseComponents.MMAction GetSetting()
        {
            // The recovery control stores its part into its action first. The fields below are
            // then written onto that same object, so they override anything it set for them.
            recoveryControl.StockSetting();
            m_actionWeb = (MMActionWeb)recoveryControl.ActionSetting;
            m_actionWeb.Validity = ((checkValidity.IsChecked == true) ? (ActionValidity.Valid) : (ActionValidity.Invalid));
            m_actionWeb.CheckInterval = int.Parse(textTerm.textBox.Text) * 1000;
            m_actionWeb.ThresholdCount = int.Parse(textRetry.textBox.Text);
            // Only a checked Passive button gives Passive; anything else gives Active.
            m_actionWeb.Direction = ((radioButtonPassive.IsChecked == true) ? (ActionDirection.Passive) : (ActionDirection.Active));
            m_actionWeb.Name = textName.Text.Trim();
            m_actionWeb.URL = textURL.Text.Trim();
            // Stamped with local time on every call, even when nothing changed.
            m_actionWeb.LastUpdate = System.DateTime.Now;

            return m_actionWeb;
        }

        /// <summary>
        /// Returns true when any of this control's fields differs from the stored action, using the
        /// same conversions as GetSetting. int.Parse throws on non-numeric text, so the input
        /// should pass HasFailedInput first.
        /// </summary>
        public bool HasChangedSetting()
        {
            bool isDifferent = false;
            if(m_actionWeb.Validity != ((checkValidity.IsChecked == true)?(ActionValidity.Valid):(ActionValidity.Invalid))) {isDifferent = true;}
            if(m_actionWeb.CheckInterval != int.Parse(textTerm.textBox.Text) * 1000){isDifferent = true;}
            if(m_actionWeb.ThresholdCount != int.Parse(textRetry.textBox.Text)){isDifferent = true;}
            if(m_actionWeb.Name != textName.Text.Trim()){isDifferent = true;}
            if(m_actionWeb.URL != textURL.Text.Trim()){isDifferent = true;}
            if(m_actionWeb.Direction != ((radioButtonPassive.IsChecked == true) ? (ActionDirection.Passive) : (ActionDirection.Active))){isDifferent = true;}
            return isDifferent;
        }

        public bool HasFailedInput()
        {
            // Checks run in order and stop at the first failure, showing one message that names
            // the action by its stored Name rather than the edited text; the recovery control is
            // checked last.
            InputChecker checker = new InputChecker();

            if (false == checker.CheckServerName(textName.Text, false))
            {
                System.Windows.MessageBox.Show(string.Format("[{0}]\r\n設定名が正しくありません。以下の文字は使用できません。\r\n{1}", m_actionWeb.Name, checker.INVALID_STRING_SERVER), "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return true;
            }

            if (false == checker.CheckNumeric(textTerm.textBox.Text, false))
            {
                System.Windows.MessageBox.Show(string.Format("[{0}]\r\n送信間隔が正しくありません。", m_actionWeb.Name), "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return true;
            }

            if (false == checker.CheckNumeric(textRetry.textBox.Text, false))
            {
                System.Windows.MessageBox.Show(string.Format("[{0}]\r\nリトライ回数が正しくありません。", m_actionWeb.Name), "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return true;
            }

            // A URL passes if it has any non-blank character.
            if (textURL.Text.Trim().Length <= 0)
            {
                System.Windows.MessageBox.Show(string.Format("[{0}]\r\nURLを入力してください。", m_actionWeb.Name), "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return true;
            }

            if (recoveryControl.HasFailedInput())
            {
                return true;
            }

            return false;
        }

        #endregion
    }
}
