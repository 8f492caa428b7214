/*
 * Edits one database-monitoring action in a WPF panel. The constructor copies an MMActionDatabase
 * into the controls, decrypting its password, and then subscribes ValueChanged to each control so
 * that later edits raise SettingChanged. Changes inside the embedded recovery control are
 * forwarded through the same event. HasFailedInput checks the entries and reports the first bad
 * one, HasChangedSetting compares some of them with the stored action, and GetSetting writes every
 * control back into the action, encrypting the password again. The DSN button fills a pop-up menu
 * with the ODBC data source names found in the local machine registry.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ZennoTo.BaseComponents;
using ZennoTo.Interop;
using ZennoTo.MonitoringManager.Actions;
using ZennoTo.MonitoringManager.Global;
using ZennoTo.MonitoringManager.Works;

namespace ZennoTo.MonitoringManager
{
    /// <summary>
    /// SetDB.xaml の相互作用ロジック
    /// </summary>
    public partial class SetDB : UserControl, IActionSettingControl
    {
        /// <summary>
        /// Raised with no arguments whenever a control on this panel or in recoveryControl changes.
        /// </summary>
        public event ManagerGlobal.ActionSettingChangedEventHandler SettingChanged;

        /// <summary>
        /// The action being edited. GetSetting replaces it with the object held by recoveryControl
        /// and then writes into it. The validation messages show its stored Name, not the text box.
        /// </summary>
        private MMActionDatabase m_actionDatabase;

        /// <summary>
        /// SetDB.xamlの相互作用ロジック
        /// </summary>
        public SetDB(MMActionDatabase actionDatabase)
        {
            InitializeComponent();

            // Stored passwords are encrypted, so the value is decrypted here before it goes into
            // the PasswordBox. GetSetting encrypts it again.
            Cryptography clsCrypt = new Cryptography(ref App.g_log);

            m_actionDatabase = actionDatabase;
            // The recovery part of the same action is loaded by recoveryControl itself.
            recoveryControl.ActionSetting = actionDatabase;
            recoveryControl.LoadSetting();
            checkValidity.IsChecked = (actionDatabase.Validity == ActionValidity.Valid) ? true : false;
            // CheckInterval is held in milliseconds and shown in whole seconds. Integer division
            // drops the remainder, so 60000 shows as 60 and 1500 shows as 1.
            textTerm.textBox.Text = (actionDatabase.CheckInterval / 1000).ToString();
            textRetry.textBox.Text = actionDatabase.ThresholdCount.ToString();
            textName.Text = actionDatabase.Name;
            textDSN.Text = actionDatabase.DSN;
            textUser.Text = actionDatabase.User;
            textPassword.Password = clsCrypt.DecryptString(actionDatabase.Password);
            // The two radio buttons are set as a pair: a ConnectionOnly of Valid checks
            // connection-only, and any other value checks table access.
            radioConnectionOnly.IsChecked = (actionDatabase.ConnectionOnly == ActionValidity.Valid) ? true : false;
            radioTableAccess.IsChecked = (actionDatabase.ConnectionOnly == ActionValidity.Valid) ? false : true;
            textTable.Text = actionDatabase.Table;            
            // Only Passive selects the passive button; every other Direction value shows as
            // active.
            radioButtonActive.IsChecked = (actionDatabase.Direction == ActionDirection.Passive) ? false : true;
            radioButtonPassive.IsChecked = (actionDatabase.Direction == ActionDirection.Passive) ? true : false;

            // Handlers are attached after all values are filled in, so loading the action does not
            // raise SettingChanged. Both Checked and Unchecked are watched, so toggling either way
            // counts as an edit.
            checkValidity.Checked += new RoutedEventHandler(ValueChanged);
            checkValidity.Unchecked += new RoutedEventHandler(ValueChanged);
            textTerm.textBox.TextChanged += new TextChangedEventHandler(ValueChanged);
            textRetry.textBox.TextChanged += new TextChangedEventHandler(ValueChanged);
            textName.TextChanged += new TextChangedEventHandler(ValueChanged);
            textDSN.TextChanged += new TextChangedEventHandler(ValueChanged);
            textUser.TextChanged += new TextChangedEventHandler(ValueChanged);
            textPassword.PasswordChanged += new RoutedEventHandler(ValueChanged);
            textTable.TextChanged += new TextChangedEventHandler(ValueChanged);            
            radioConnectionOnly.Checked += new RoutedEventHandler(ValueChanged);
            radioConnectionOnly.Unchecked += new RoutedEventHandler(ValueChanged);
            radioTableAccess.Checked += new RoutedEventHandler(ValueChanged);
            radioTableAccess.Unchecked += new RoutedEventHandler(ValueChanged);
            radioButtonActive.Checked += new RoutedEventHandler(ValueChanged);
            radioButtonActive.Unchecked += new RoutedEventHandler(ValueChanged);
            radioButtonPassive.Checked += new RoutedEventHandler(ValueChanged);
            radioButtonPassive.Unchecked += new RoutedEventHandler(ValueChanged);

            this.recoveryControl.SettingChanged += new ManagerGlobal.ActionSettingChangedEventHandler(this.recoveryControl_SettingChanged);
        }

        /// <summary>
        /// Forwards edits made in the recovery control to this panel's subscribers.
        /// </summary>
        void recoveryControl_SettingChanged()
        {
            if (SettingChanged != null)
                SettingChanged();
        }

        private void ValueChanged(object sender, EventArgs e)
        {
            if (SettingChanged != null)
                SettingChanged();
        }

        /// <summary>
        /// DSN名の一覧をボタンのメニューに表示し、選択されたDSN名をtextDSNにセットする。
        /// </summary>
        private void buttonDSN_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A new menu is built on each click, and any failure (e.g. no ODBC key) is only logged.
                ContextMenu contextMenu = new ContextMenu();
                foreach (string dsn in GetDSNList())
                {
                    MenuItem menuItem = new MenuItem();
                    menuItem.Header = dsn;
                    // Each foreach iteration has its own dsn, so each menu item writes its own
                    // name into textDSN. That text change in turn raises SettingChanged.
                    menuItem.Click += (s, x) => textDSN.Text = dsn;
                    contextMenu.Items.Add(menuItem);
                }
                // The menu is opened from code, placed at the button, rather than attached to it.
                contextMenu.PlacementTarget = buttonDSN;
                contextMenu.IsOpen = true;
            }
            catch (Exception ex)
            {
                App.g_log.Write(ElneBex.LogLevel.ERROR, ex.Message, "SetDB::buttonDSN_Click");
            }
        }

        /// <summary>
        /// DSN名のリストを取得します。
        /// </summary>
        private String[] GetDSNList()
        {
            // The trailing backslash leaves an empty last segment, which the loop skips.
            string regkeyName = "SOFTWARE\\ODBC\\ODBC.INI\\ODBC Data Sources\\";
            string[] dsnList = null;

            int pos1 = 0;
            int pos2 = 0;
            Microsoft.Win32.RegistryKey regkey = Microsoft.Win32.Registry.LocalMachine;

            try
            {
                // Walks down from HKEY_LOCAL_MACHINE one path segment at a time: SOFTWARE, ODBC,
                // ODBC.INI, then ODBC Data Sources. After the last backslash, pos2 is -1 and the
                // remaining empty text ends the loop without opening anything.
                do
                {
                    pos2 = regkeyName.IndexOf("\\", pos1);
                    string regkeyLocation = "";
                    if (pos2 != -1)
                    {
                        regkeyLocation = regkeyName.Substring(pos1, pos2 - pos1);
                        pos1 = pos2 + 1;
                    }
                    else
                    {
                        regkeyLocation = regkeyName.Substring(pos1);
                    }

                    // Each key is opened read-only.
                    if (!regkeyLocation.Equals(string.Empty))
                        regkey = regkey.OpenSubKey(regkeyLocation, false);

                } while (pos2 != -1);

                // Under ODBC Data Sources each value name is a DSN, so only the names are returned
                // and the values are not read.
                dsnList = regkey.GetValueNames();
            }
            finally
            {
                // Closes the key reached last. An exception thrown while walking the path still
                // reaches the caller after this runs.
                regkey.Close();
            }
            return dsnList;

        }

        /// <summary>
        /// コントロール内の値を返す。
        /// </summary>
        /// <returns>値が変更されていたら更新した値を、変更されていなければそのままの値を返す。</returns>
        public MMAction GetSetting()
        {
            Cryptography clsCrypt = new Cryptography(ref App.g_log);

            // StockSetting runs first so that recoveryControl stores its fields into its
            // ActionSetting. That object then becomes m_actionDatabase, and the fields below are
            // written over it.
            recoveryControl.StockSetting();
            m_actionDatabase = (MMActionDatabase)recoveryControl.ActionSetting;

            m_actionDatabase.Validity = (checkValidity.IsChecked == true) ? ActionValidity.Valid : ActionValidity.Invalid;
            // Converts seconds back to milliseconds, e.g. 60 becomes 60000. int.Parse throws on
            // text that is not an integer, and nothing here catches it.
            m_actionDatabase.CheckInterval = int.Parse(textTerm.textBox.Text) * 1000;
            m_actionDatabase.ThresholdCount = int.Parse(textRetry.textBox.Text);
            m_actionDatabase.Direction = (radioButtonPassive.IsChecked == true) ? ActionDirection.Passive : ActionDirection.Active;
            // Text fields are trimmed before storing; the password is stored encrypted and
            // untrimmed.
            m_actionDatabase.Name = textName.Text.Trim();
            m_actionDatabase.DSN = textDSN.Text.Trim();
            m_actionDatabase.User = textUser.Text.Trim();
            m_actionDatabase.Password = clsCrypt.EncryptString(textPassword.Password);
            m_actionDatabase.ConnectionOnly = (radioConnectionOnly.IsChecked == true) ? ActionValidity.Valid : ActionValidity.Invalid;
            m_actionDatabase.Table = textTable.Text.Trim();
            // Stamps the action with the time of this call, whether or not anything changed.
            m_actionDatabase.LastUpdate = DateTime.Now;

            return m_actionDatabase;
        }

        /// <summary>
        /// Compares validity, interval, retry count and trimmed name against the stored action. The
        /// interval text is turned back into milliseconds first, so "60" matches 60000.
        /// </summary>
        public bool HasChangedSetting()
        {
            bool retBool = false;

            if (m_actionDatabase.Validity != ((checkValidity.IsChecked == true) ? ActionValidity.Valid : ActionValidity.Invalid)) retBool = true;
            if (m_actionDatabase.CheckInterval != (int.Parse(textTerm.textBox.Text) * 1000)) retBool = true;
            if (m_actionDatabase.ThresholdCount != int.Parse(textRetry.textBox.Text)) retBool = true;
            if (m_actionDatabase.Name != textName.Text.Trim()) retBool = true;

            return retBool;
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, which is shown in a message
        /// box headed with the stored setting name. A return of true means an entry failed.
        /// </summary>
        public bool HasFailedInput()
        {
            InputChecker checker = new InputChecker();

            if (!checker.CheckServerName(textName.Text, false))
            {
                MessageBox.Show("[" + m_actionDatabase.Name + "]\r\n設定名が正しくありません。以下の文字は使用できません。\r\n" + checker.INVALID_STRING_SERVER, "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return true;
            }

            if(!checker.CheckNumeric(textTerm.textBox.Text, false))
            {
                MessageBox.Show("[" + m_actionDatabase.Name + "]\r\nチェック間隔が正しくありません。", "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return true;
            }

            if (!checker.CheckNumeric(textRetry.textBox.Text, false))
            {
                MessageBox.Show("[" + m_actionDatabase.Name + "]\r\nリトライ回数が正しくありません。", "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return true;
            }

            // A DSN made only of spaces counts as empty.
            if (textDSN.Text.Trim().Length <= 0)
            {
                MessageBox.Show("[" + m_actionDatabase.Name + "]\r\nDSN名を入力してください。", "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return true;
            }

            // A table name is required only when table access is selected; in connection-only mode
            // textTable is ignored.
            if (radioTableAccess.IsChecked == true)
            {
                if (textTable.Text.Trim().Length <= 0)
                {
                    MessageBox.Show("[" + m_actionDatabase.Name + "]\r\nテーブル名を入力してください。", "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return true;
                }
            }

            // The recovery control runs its own checks, with its own messages, last.
            if (recoveryControl.HasFailedInput())
                return true;

            return false;
        }
    }
}
