/*
 * Editor panel for a ping action setting. The constructor copies the MMActionPing into the
 * controls, showing the interval in seconds while it is stored in milliseconds. It hands the same
 * object to recoveryControl, then subscribes handlers so that every edit, recovery edits included,
 * raises SettingChanged. HasFailedInput should pass before GetSetting or HasChangedSetting is
 * called, because both parse the text fields with int.Parse, which throws on non-numeric text.
 * GetSetting has recoveryControl store its part first, then writes the panel's fields onto the
 * object and stamps LastUpdate.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ZennoTo.BaseComponents;
using ZennoTo.MonitoringManager.Actions;
using ZennoTo.MonitoringManager.Global;
using ZennoTo.MonitoringManager.Works;

namespace ZennoTo.MonitoringManager
{
	/// <summary>
	/// SetPing.xaml の相互作用ロジック
	/// </summary>
	public partial class SetPing : UserControl, IActionSettingControl
	{
		public event ManagerGlobal.ActionSettingChangedEventHandler SettingChanged;

		private MMActionPing m_actionPing = null;

		public SetPing(MMActionPing pingSetting)
		{
			this.InitializeComponent();

			m_actionPing = pingSetting;

			checkValidity.IsChecked = (pingSetting.Validity == ActionValidity.Valid);

			// Integer division from milliseconds to seconds: 1500 ms shows as 1.
			textTerm.textBox.Text = (pingSetting.CheckInterval / 1000).ToString();
			textRetry.textBox.Text = pingSetting.ThresholdCount.ToString();

			recoveryControl.ActionSetting = pingSetting;
			recoveryControl.LoadSetting();

			textName.Text = pingSetting.Name;

			// Handlers are attached only after the controls are filled, so the initial load raises
			// no SettingChanged.
			this.checkValidity.Checked         += new RoutedEventHandler(ValueChanged);
			this.checkValidity.Unchecked       += new RoutedEventHandler(ValueChanged);
			this.textTerm.textBox.TextChanged  += new TextChangedEventHandler(ValueChanged);
			this.textRetry.textBox.TextChanged += new TextChangedEventHandler(ValueChanged);
			this.textName.TextChanged          += new TextChangedEventHandler(ValueChanged);
			this.recoveryControl.SettingChanged += new ManagerGlobal.ActionSettingChangedEventHandler(recoveryControl_SettingChanged);
		}

		private void recoveryControl_SettingChanged()
		{
			if (this.SettingChanged != null) this.SettingChanged();
		}

		private void ValueChanged(object sender, EventArgs e)
		{
			if (this.SettingChanged != null) this.SettingChanged();
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
		}

		public ZennoTo.BaseComponents.MMAction GetSetting()
		{
			// StockSetting must run first so recoveryControl writes its fields into ActionSetting;
			// the cast below assumes that object is still an MMActionPing.
			recoveryControl.StockSetting();
			m_actionPing = (MMActionPing)recoveryControl.ActionSetting;

			// setting contents
			m_actionPing.Validity       = (checkValidity.IsChecked == true) ? ActionValidity.Valid : ActionValidity.Invalid;
			// Seconds back to milliseconds: "5" becomes 5000, so a stored 1500 comes back as 1000
			// after editing.
			m_actionPing.CheckInterval  = int.Parse(textTerm.textBox.Text) * 1000;
			m_actionPing.ThresholdCount = int.Parse(textRetry.textBox.Text);
			m_actionPing.Name           = textName.Text.Trim();

			// set last update date
			m_actionPing.LastUpdate     = DateTime.Now;
			
			return m_actionPing;
		}

		public bool HasChangedSetting()
		{
			// check changed.
			bool result = false;
			// Only these four fields are compared, and recovery changes are not checked here. Name
			// is compared after Trim, so added trailing spaces alone do not count as a change.
			if (m_actionPing.Validity != ((checkValidity.IsChecked == true) ? ActionValidity.Valid : ActionValidity.Invalid)) result = true;
			if (m_actionPing.CheckInterval != (int.Parse(textTerm.textBox.Text) * 1000)) result = true;
			if (m_actionPing.ThresholdCount != int.Parse(textRetry.textBox.Text)) result = true;
			if (m_actionPing.Name != textName.Text.Trim()) result = true;

			return result;
		}

		// default input check
		public bool HasFailedInput()
		{
			// Checks run in order, and the first failure shows a message and returns true.
			InputChecker checker = new InputChecker();

			// 入力チェック
			if (!checker.CheckServerName(textName.Text, false))
			{
				// The message shows the stored name from m_actionPing, not the text being edited.
				MessageBox.Show(String.Format("[{0}]\r\n設定名が正しくありません。以下の文字は使用できません。\r\n{1}", m_actionPing.Name, checker.INVALID_STRING_SERVER), "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Information);
				return true;
			}
			if (!checker.CheckNumeric(textTerm.textBox.Text, false))
			{
				MessageBox.Show(String.Format("[{0}]\r\n送信間隔が正しくありません。", m_actionPing.Name), "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Information);
				return true;
			}
			if (!checker.CheckNumeric(textRetry.textBox.Text, false))
			{
				MessageBox.Show(String.Format("[{0}]\r\nリトライ回数が正しくありません。", m_actionPing.Name), "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Information);
				return true;
			}

			// リカバリ設定のチェック
			if (recoveryControl.HasFailedInput()) return true;

			return false;
		}
	}
}
