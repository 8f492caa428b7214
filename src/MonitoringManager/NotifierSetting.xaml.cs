/*
 * A WPF panel that edits three groups of settings (notifier and mail, the watchdog service
 * endpoint, and manager display options) and can start or stop a local Windows service. The owner
 * must set SettingData, WatchdogServiceData, ManagerData and ServerCount before the Loaded event,
 * because UserControl_Loaded copies those objects into the controls. The OK click validates the
 * input with CheckInputValue, then StockSettingData writes changed values back into those same
 * objects and sets one HasChanged flag per group for the owner to read. Four toggle buttons act as
 * mutually exclusive expanders, each animating the height of one grid row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.ServiceProcess;
using ZennoTo.MonitoringManager.Configuration;
using ZennoTo.MonitoringManager.Works;
using ZennoTo.Interop;
using ElneBex;

namespace ZennoTo.MonitoringManager
{
    /// <summary>
    /// NotifierSetting.xaml の相互作用ロジック
    /// </summary>
    public partial class NotifierSetting : UserControl
    {
        /// <summary>
        /// Marker text kept in the preview image's ToolTip to mean "use the built-in background";
        /// StockSettingData turns it back into an empty path.
        /// </summary>
        private const string INITIALIZED_BACKGROUND_PATH = "初期状態";

        /// <summary>
        /// These objects are edited in place by StockSettingData, so the owner sees the new values
        /// through the same references it passed in.
        /// </summary>
        public MMWatchdogService WatchdogServiceData { get; set; }
        public MManagerData ManagerData { get; set; }
        /// <summary>
        /// Used only by CheckInputValue to set the lowest allowed number of servers per circle.
        /// </summary>
        public int ServerCount { get; set; }

        /// <summary>
        /// Set by the owner; when true, the stop-service confirmation warns that pending server
        /// edits will be discarded.
        /// </summary>
        public bool EditingServerInfo { get; set; }

        private MMNotifierConfiguration m_noticeSettingData;
        public MMNotifierConfiguration SettingData
        {
            get
            {
                return m_noticeSettingData;
            }
            set
            {
                // The setter also rebuilds m_mailAddressList from the comma-separated
                // MailToAddress, so assign this before Loaded fires; a null address list leaves
                // the previous list untouched.
                m_noticeSettingData = value;

                if (m_noticeSettingData.NotifierMail.MailToAddress != null)
                {
                    // For example "a@x,b@y" gives two entries; an empty string gives one empty
                    // entry, so one blank address box is shown.
                    m_mailAddressList = m_noticeSettingData.NotifierMail.MailToAddress.Split(',').ToList<String>();
                }

            }
        }
        /// <summary>
        /// One entry per address box; its Count also sizes the notifier row in
        /// CallNotifierAnimation, at 34 pixels per entry.
        /// </summary>
        private List<string> m_mailAddressList = new List<string>();

        /// <summary>
        /// isStart is true for a start request and false for a stop request; both events are raised
        /// only from the service buttons.
        /// </summary>
        public delegate void ServiceStatusChangedEventHandler(bool isStart);
        /// <summary>
        /// Raised before the service control call, so listeners can prepare for the service going
        /// up or down.
        /// </summary>
        public event ServiceStatusChangedEventHandler ServiceStatusBeforeChanging;
        public event ServiceStatusChangedEventHandler ServiceStatusChanged;

        /// <summary>
        /// Each HasChanged flag is recomputed by StockSettingData, reset by LoadNotifierSetting and
        /// by the cancel button, and read by the owner after OK.
        /// </summary>
        public bool HasChangedWatchdogService 
        { 
            get; 
            private set; 
        }
        public bool HasChangedManagerData
        {
            get;
            private set;
        }
        public bool HasChangedNotifierSetting
        {
            get;
            private set;
        }

        public NotifierSetting()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Unchecking each toggle fires its Unchecked handler, which animates that row closed, so
        /// this collapses every panel.
        /// </summary>
        private void HideSettings()
        {
            toggleMail.IsChecked = false;
            toggleNotifier.IsChecked = false;
            toggleService.IsChecked = false;
            toggleManager.IsChecked = false;
        }

        /// <summary>
        /// Sets local heights to zero so every panel starts closed; later changes go through the
        /// animations in StartSettingRowAnimation.
        /// </summary>
        private void InitializeRowHeight()
        {
            // Notifier
            gridRowNotifier.Height = new GridLength(0);
            // Mail
            gridRowMail.Height = new GridLength(0);
            // Service
            gridRowService.Height = new GridLength(0);
            // Manager
            gridRowManager.Height = new GridLength(0);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            App.g_log.Write(LogLevel.DEBUG, "Start NotifierSetting loaded event.", "NotifierSetting::UserControl_Loaded");

            // Closes the panels and empties the address container first, because
            // LoadNotifierSetting adds address boxes rather than replacing them.
            InitializeRowHeight();
            CrearMailAddressTextBox();
            LoadNotifierSetting();
            LoadServiceStatus();

            App.g_log.Write(LogLevel.DEBUG,"Exit NotifierSetting loaded event.", "NotifierSetting::UserControl_Loaded");
        }

        /// <summary>
        /// Reads the service state and sets the status text and the enabled state of the start and
        /// stop buttons, so that only the action valid for the current state can be clicked.
        /// </summary>
        private void LoadServiceStatus()
        {
            try
            {
                App.g_log.Write(LogLevel.DEBUG, "Start LoadServiceStatus.", "NotifierSetting::LoadServiceStatus");

                // When the service is not installed on this machine, both buttons are disabled in
                // the else branch.
                if ( App.g_ManagerMain.ServiceController.ExistServiceOnThisTerminal )
                {
                    // Running enables only Stop and Stopped enables only Start; any pending state
                    // disables both and asks the user to refresh.
                    ServiceControllerStatus status = App.g_ManagerMain.ServiceController.GetStatusWithReflesh();

                    if (status == ServiceControllerStatus.Running)
                    {
                        this.textServiceStatus.Text = "実行中です。";
                        this.buttonServiceStop.IsEnabled = true;
                        this.buttonServiceStart.IsEnabled = false;
                    }
                    else if (status == ServiceControllerStatus.Stopped)
                    {
                        this.textServiceStatus.Text = "停止中です。";
                        this.buttonServiceStop.IsEnabled = false;
                        this.buttonServiceStart.IsEnabled = true;
                    }
                    else
                    {
                        this.textServiceStatus.Text = "表示を更新してください。";
                        this.buttonServiceStop.IsEnabled = false;
                        this.buttonServiceStart.IsEnabled = false;
                    }

                    App.g_log.Write(LogLevel.DEBUG, "Service status:" + status.ToString(), "NotifierSetting::LoadServiceStatus");
                }
                else
                {
                    this.textServiceStatus.Text = "サービスが見つかりません。";
                    this.buttonServiceStop.IsEnabled = false;
                    this.buttonServiceStart.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                // Any failure while querying also disables both buttons, so no start or stop is
                // tried against a service that cannot be controlled.
                this.textServiceStatus.Text = "サービスが制御できません。";
                this.buttonServiceStop.IsEnabled = false;
                this.buttonServiceStart.IsEnabled = false;
                App.g_log.Write(LogLevel.DEBUG, "<Error> Getting service status failed." + ex.Message, "NotifierSetting::LoadServiceStatus"); 
            }
        }

        /// <summary>
        /// Copies the three data objects into the controls; it dereferences SettingData,
        /// WatchdogServiceData and ManagerData without null checks.
        /// </summary>
        private void LoadNotifierSetting()
        {
            App.g_log.Write(LogLevel.DEBUG, "Start LoadNotifierSetting.", "NotifierSetting::LoadNotifierSetting"); 

            // Cleared so that flags from an earlier OK don't survive a reload.
            HasChangedWatchdogService = false;
            HasChangedManagerData = false;
            HasChangedNotifierSetting = false;

            // 通知条件
            comboNotifierLevel.SelectedIndex = m_noticeSettingData.NotifierSetting.Level;

            // バルーン通知
            checkBalloon.IsChecked = (m_noticeSettingData.NotifierSetting.BalloonEnabled == 1);

            // メール通知
            checkMail.IsChecked = (m_noticeSettingData.NotifierSetting.MailEnabled == 1);

            //
            // メール通知
            //

            // メールアドレステキストボックスを追加
            for (int i = 0; i < m_mailAddressList.Count; i++)
            {
                // Boxes are numbered from 1, so the first address becomes box 1.
                AddMailAddressTextBox(i + 1, m_mailAddressList[i]);
            }

            // The stored SMTP and POP passwords are passed through DecryptString before display;
            // StockSettingData compares against the same decrypted form.
            Cryptography cryptMail = new Cryptography(ref App.g_log);

            // 送信元
            textMailFrom.Text = SettingData.NotifierMail.MailFromAddress;

            // SMTPサーバー
            textSMTPServer.Text = SettingData.NotifierMail.SMTPServer;

            // SMTPポート
            textSMTPPort.textBox.Text = SettingData.NotifierMail.SMTPPort.ToString();

            // SMTP認証
            comboSMTPAuthentication.SelectedIndex = SettingData.NotifierMail.SMTPAuth;

            // SMTPユーザー名
            textSMTPUser.Text = SettingData.NotifierMail.SMTPAuthUser;

            // SMTPパスワード
            passwordSMTP.Password = cryptMail.DecryptString(SettingData.NotifierMail.SMTPAuthPassword);

            // POPサーバー
            textPOPServer.Text = SettingData.NotifierMail.POPServer;

            // POPポート
            textPOPPort.textBox.Text = SettingData.NotifierMail.POPPort.ToString();

            // POPユーザ−名
            textPOPUser.Text = SettingData.NotifierMail.POPUser;

            // POPパスワード
            passwordPOP.Password = cryptMail.DecryptString(SettingData.NotifierMail.POPPassword);

            //
            // Watchdogサービス
            //

            textName.Text = WatchdogServiceData.Name;

            // The address type is kept as 0 or 1; any other stored value leaves both radio buttons
            // unchecked.
            textIPAddress.Text = WatchdogServiceData.IPAddress;

            // The polling interval is stored in milliseconds and shown in seconds by integer
            // division, so 5000 shows "5" and 1500 shows "1".
            radioServiceIPv4.IsChecked = (WatchdogServiceData.IPAddressType == 0);
            radioServiceIPv6.IsChecked = (WatchdogServiceData.IPAddressType == 1);

            // 設定ファイル監視間隔
            textServiceInterval.textBox.Text = (WatchdogServiceData.PollingInterval / 1000).ToString();

            // ポート番号
            textServicePort.textBox.Text = WatchdogServiceData.Port.ToString();

            //
            // 監視マネージャー
            //

            // 動作設定 自動起動
            checkStartBehavior.IsChecked = (ManagerData.StartupOption == 1);

            // 自身停止時の球体
            checkSphereBehavior.IsChecked = (ManagerData.AnimationStopOption == 1);

            // 表示設定 円あたりのサーバー数
            textCircleNumber.textBox.Text = ManagerData.ServersPerCircle.ToString();

            // 表示設定 背景画像
                imageBackGroundPreview.ToolTip =
                (ManagerData.SpaceInfo.BackgroundPicture.Length <= 0
                    ? INITIALIZED_BACKGROUND_PATH
                    : ManagerData.SpaceInfo.BackgroundPicture);

            // 表示設定 サーバー表示背景色
            comboBoxColor.SelectedIndex = ManagerData.SpaceInfo.ServerBackgroundColorNumber;

            // プレビュー画面に画像表示
            try
            {
                // PreviewBackgroundImage handles its own errors; this empty catch also swallows
                // anything else, so a bad background never stops the load.
                PreviewBackgroundImage(ManagerData.SpaceInfo.BackgroundPicture);
            }
            catch
            {
            }
        }

        /// <summary>
        /// プレビュー画面に背景画像を表示する
        /// </summary>
        /// <param name="path">画像ファイルのパス。指定なしの場合は、デフォルト画像を表示します。</param>
        private void PreviewBackgroundImage(string path)
        {
            // Empty path shows the bundled default image, an existing file is shown as it is, and
            // a path that does not exist clears the preview.
            try
            {
                if (path.Length <= 0)
                {
                    this.imageBackGroundPreview.Source = new BitmapImage(new Uri("../Images/G015.png", UriKind.Relative));
                }
                else if (System.IO.File.Exists(path))
                {
                    // Uri(string) needs an absolute path; a relative or malformed one throws here
                    // and lands in the catch below.
                    this.imageBackGroundPreview.Source = new BitmapImage(new Uri(path));
                }
                else
                {
                    this.imageBackGroundPreview.Source = null;
                }
            }
            catch (Exception ex)
            {
                // An unreadable image shows a warning and clears the preview; the ToolTip still
                // holds the chosen path, so StockSettingData would save it.
                MessageBox.Show("背景画像が正しくありません。" + Environment.NewLine + ex.Message,          "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                this.imageBackGroundPreview.Source = null;
            }
        }

        // TextBoxを削除
        private void CrearMailAddressTextBox()
        {
            this.dockMailAddressContainer.Children.Clear();
        }

        /// <summary>
        /// Builds one address editor, fills its MailAddressData before calling Load, and only then
        /// appends it to the container.
        /// </summary>
        private void AddMailAddressTextBox(int index, string mailAddress)
        {
            try
            {
                NotifierMailAddressControl newTextBox = new NotifierMailAddressControl();

                // Index 2 gives the name "textMail2".
                newTextBox.Name = string.Format("{0}{1}", "textMail", index.ToString());
                MailAddressData data = new MailAddressData();
                data.Address = mailAddress;
                data.AddressNumber = index;
                newTextBox.MailAddressInfo = data;
                newTextBox.Load();

                this.dockMailAddressContainer.Children.Add(newTextBox);
            }
            catch (Exception ex)
            {
                MessageBox.Show("メールアドレスの追加に失敗しました。\r\n" + ex.Message, "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                App.g_log.Write(LogLevel.DEBUG, "<Error> Start watchdog service failed." + ex.Message, "NotifierSetting:AddMailAddressTextBox"); 
            }
        }




        
        /// <summary>
        /// メールアドレス追加
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonAddMail_Click(object sender, RoutedEventArgs e)
        {
            // テキストボックスに値が入っているかチェック
            foreach (NotifierMailAddressControl txtBox in dockMailAddressContainer.Children)
            {
                // Adding is refused while any existing box is blank, so at most one empty box
                // exists at a time.
                if (txtBox.MailAddressInfo.Address.Trim().Length <= 0)
                {
                    App.g_log.Write(LogLevel.DEBUG, "Blank address was found. Adding mail textbox canceled.", "NotifierSetting::buttonAddMail_Click");
                    return;
                }
            }

            // The empty entry keeps the list count in step with the box count, which
            // CallNotifierAnimation uses to make the row taller.
            m_mailAddressList.Add(string.Empty);
            AddMailAddressTextBox(m_mailAddressList.Count, string.Empty);
            CallNotifierAnimation();
        }

        /// <summary>
        /// The animation has no From value, so it starts at the row's current height; when isShow
        /// is false the height argument is ignored and the row goes to 0.
        /// </summary>
        private void StartSettingRowAnimation(bool isShow, RowDefinition row, int height)
        {
            int nextHeight = isShow ? height : 0;
            GridLengthAnimation ani = new GridLengthAnimation();
            // HoldEnd keeps the final height after the 300 ms run; without it the row would snap
            // back to its local value.
            ani.FillBehavior = FillBehavior.HoldEnd;
            ani.To = nextHeight;
            ani.Duration = new Duration(TimeSpan.FromMilliseconds(300));
            row.BeginAnimation(RowDefinition.HeightProperty, ani);
        }

        private void toggleMail_Checked(object sender, RoutedEventArgs e)
        {
            // メール
            toggleNotifier.IsChecked = false;
            toggleService.IsChecked = false;
            toggleManager.IsChecked = false;
            
            // Checking one toggle unchecks the other three, whose Unchecked handlers close their
            // rows, so only one panel is open at a time.
            StartSettingRowAnimation(true, this.gridRowMail, 340);
            
        }

        private void toggleMail_Unchecked(object sender, RoutedEventArgs e)
        {
            // メール
            StartSettingRowAnimation(false, this.gridRowMail, 0);
        }

        private void toggleNotifier_Checked(object sender, RoutedEventArgs e)
        {
            // 通知
            toggleMail.IsChecked = false;
            toggleService.IsChecked = false;
            toggleManager.IsChecked = false;
 
            CallNotifierAnimation();
        }

        private void CallNotifierAnimation()
        {
            // The row grows with the address count: 3 addresses give 138 + 34 × 3 = 240 pixels.
            int defaultNoticeSettingHeight = 138;
            int addingHeight = 34;

            int notifierSettingHeight = defaultNoticeSettingHeight + addingHeight * m_mailAddressList.Count;
            StartSettingRowAnimation(true, this.gridRowNotifier, notifierSettingHeight);
        }

        private void toggleNotifier_Unchecked(object sender, RoutedEventArgs e)
        {
            // 通知
            StartSettingRowAnimation(false, this.gridRowNotifier, 0);
        }

        private void toggleService_Checked(object sender, RoutedEventArgs e)
        {
            // サービス情報
            toggleMail.IsChecked = false;
            toggleNotifier.IsChecked = false;
            toggleManager.IsChecked = false;
 
            // Opens the service panel to 140 + 30 + 64 + 50 = 284 pixels.
            StartSettingRowAnimation(true, this.gridRowService, 140 + 30 + 64 + 50);
        }

        private void toggleService_Unchecked(object sender, RoutedEventArgs e)
        {
            // サービス情報
            StartSettingRowAnimation(false, this.gridRowService, 0);
        }

        private void toggleManager_Checked(object sender, RoutedEventArgs e)
        {
            // 監視マネージャー表示設定
            toggleMail.IsChecked = false;
            toggleNotifier.IsChecked = false;
            toggleService.IsChecked = false;
 
            // Opens the manager panel to 64 + 82 + 58 + 36 + 10 = 250 pixels.
            StartSettingRowAnimation(true, this.gridRowManager, 64 + 82 + 58 + 36 + 10);
        }

        private void toggleManager_Unchecked(object sender, RoutedEventArgs e)
        {
            // 監視マネージャー表示設定
            StartSettingRowAnimation(false, this.gridRowManager, 0);
        }

        #region [ボタンイベント]

        /// <summary>
        /// OKボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonWrite_Click(object sender, RoutedEventArgs e)
        {
            // 入力値をチェック
            if (CheckInputValue() == false)
            {
                // Marks the routed Click event as handled, so handlers higher in the tree that
                // respect Handled don't act on a failed OK.
                e.Handled = true;
                return;
            }

            // Validation must pass first, because StockSettingData calls int.Parse on the numeric
            // boxes.
            StockSettingData();
            HideSettings();
        }

        /// <summary>
        /// Each field is written only when the control differs from the stored value, and
        /// hasChanged is reset before each of the three groups so each flag reflects its own group.
        /// </summary>
        private void StockSettingData()
        {
            bool hasChanged = false;
            Cryptography crypt = new Cryptography(ref App.g_log);

            //
            // 通知マネージャー
            //

            if (comboNotifierLevel.SelectedIndex != m_noticeSettingData.NotifierSetting.Level)
            {
                m_noticeSettingData.NotifierSetting.Level = comboNotifierLevel.SelectedIndex;
                hasChanged = true;
            }

            // IsChecked is a nullable bool; a null state never equals true or false, so it counts
            // as a change and is stored as 0.
            if (checkBalloon.IsChecked != (m_noticeSettingData.NotifierSetting.BalloonEnabled == 1))
            {
                m_noticeSettingData.NotifierSetting.BalloonEnabled = (checkBalloon.IsChecked == true) ? 1 : 0;
                hasChanged = true;
            }

            if (checkMail.IsChecked != (m_noticeSettingData.NotifierSetting.MailEnabled == 1))
            {
                m_noticeSettingData.NotifierSetting.MailEnabled = (checkMail.IsChecked == true) ? 1 : 0;
                hasChanged = true;
            }
            string mailto = string.Empty;
            // Joins the non-blank boxes with commas in container order, dropping blanks: "a@x",
            // "", "b@y" give "a@x,b@y".
            foreach (NotifierMailAddressControl txt in dockMailAddressContainer.Children)
            {
                if (txt.MailAddressInfo.Address.Trim().Length > 0)
                {
                    mailto += (mailto.Length <= 0) ? txt.MailAddressInfo.Address : string.Format(",{0}", txt.MailAddressInfo.Address);
                }
            }

            if (m_noticeSettingData.NotifierMail.MailToAddress != mailto)
            {
                m_noticeSettingData.NotifierMail.MailToAddress = mailto;
                // メールアドレスリストを更新
                m_mailAddressList = mailto.Split(',').ToList<string>();
                hasChanged = true;
            }
            
            // 送信元
            if (textMailFrom.Text != m_noticeSettingData.NotifierMail.MailFromAddress)
            {
                m_noticeSettingData.NotifierMail.MailFromAddress = textMailFrom.Text;
                hasChanged = true;
            }

            // SMTPサーバー
            if (textSMTPServer.Text != m_noticeSettingData.NotifierMail.SMTPServer)
            {
                m_noticeSettingData.NotifierMail.SMTPServer = textSMTPServer.Text;
                hasChanged = true;
            }

            // SMTPポート
            if (textSMTPPort.textBox.Text != m_noticeSettingData.NotifierMail.SMTPPort.ToString())
            {
                // CheckInputValue lets the box be empty; an empty port is the protocol default,
                // as notifier.config's reading gives for a port it can't take.
                m_noticeSettingData.NotifierMail.SMTPPort = textSMTPPort.textBox.Text.Length <= 0 ? 25 : int.Parse(textSMTPPort.textBox.Text);
                // With an empty box the SMTP port falls back to 25; the POP port below falls back
                // to 110.
                hasChanged = true;
            }

            // SMTP認証
            if (comboSMTPAuthentication.SelectedIndex != m_noticeSettingData.NotifierMail.SMTPAuth)
            {
                m_noticeSettingData.NotifierMail.SMTPAuth = comboSMTPAuthentication.SelectedIndex;
                hasChanged = true;
            }

            // SMTPユーザー名
            if (textSMTPUser.Text != m_noticeSettingData.NotifierMail.SMTPAuthUser)
            {
                m_noticeSettingData.NotifierMail.SMTPAuthUser = textSMTPUser.Text;
                hasChanged = true;
            }

            // SMTPパスワード
            if (passwordSMTP.Password != crypt.DecryptString(m_noticeSettingData.NotifierMail.SMTPAuthPassword))
            {
                // The comparison is made on plaintext, so the password is re-encrypted only when
                // the user actually changed it.
                m_noticeSettingData.NotifierMail.SMTPAuthPassword = crypt.EncryptString(passwordSMTP.Password);
                hasChanged = true;
            }

            // POPサーバー
            if (textPOPServer.Text != m_noticeSettingData.NotifierMail.POPServer)
            {
                m_noticeSettingData.NotifierMail.POPServer = textPOPServer.Text;
                hasChanged = true;
            }

            // POPポート
            if (textPOPPort.textBox.Text != m_noticeSettingData.NotifierMail.POPPort.ToString()) 
            {
                m_noticeSettingData.NotifierMail.POPPort= textPOPPort.textBox.Text.Length <= 0 ? 110 : int.Parse(textPOPPort.textBox.Text);
                hasChanged = true;
            }

            // POPユーザ−名
            if (textPOPUser.Text != m_noticeSettingData.NotifierMail.POPUser)
            {
                m_noticeSettingData.NotifierMail.POPUser = textPOPUser.Text;
                hasChanged = true;
            }

            // POPパスワード
            if (passwordPOP.Password != crypt.DecryptString(m_noticeSettingData.NotifierMail.POPPassword))
            {
                m_noticeSettingData.NotifierMail.POPPassword = crypt.EncryptString(passwordPOP.Password);
                hasChanged = true;
            }

            // Flags only the notifier and mail group; the flag is false when no control in that
            // group changed.
            HasChangedNotifierSetting = hasChanged;

            //
            // Watchdogサービス
            //

            hasChanged = false;

            if (textName.Text != WatchdogServiceData.Name.ToString())
            {
                WatchdogServiceData.Name = textName.Text;
                hasChanged = true;
            }

            // Stores 0 when IPv4 is checked and 1 otherwise.
            if(radioServiceIPv4.IsChecked != (WatchdogServiceData.IPAddressType == 0))
            {
                WatchdogServiceData.IPAddressType = (radioServiceIPv4.IsChecked == true) ? 0 : 1;
                hasChanged = true;
            }

            if (textIPAddress.Text != WatchdogServiceData.IPAddress)
            {
                WatchdogServiceData.IPAddress = textIPAddress.Text;
                hasChanged = true;
            }

            if (textServiceInterval.textBox.Text != (WatchdogServiceData.PollingInterval / 1000).ToString())
            {
                // The text is seconds and the stored value is milliseconds: "5" becomes 5000.
                // Because the comparison above is on the shown text, a stored 1500 that still
                // shows "1" is not rewritten.
                WatchdogServiceData.PollingInterval = int.Parse(textServiceInterval.textBox.Text) * 1000;
                hasChanged = true;
            }

            if (textServicePort.textBox.Text != WatchdogServiceData.Port.ToString())
            {
                WatchdogServiceData.Port = int.Parse(textServicePort.textBox.Text);
                hasChanged = true;
            }

            // The owner can use this flag to decide whether the service settings need to be sent
            // out again.
            HasChangedWatchdogService = hasChanged;

            //
            // 監視マネージャー
            //

            hasChanged = false;

            if (checkStartBehavior.IsChecked != (ManagerData.StartupOption == 1))
            {
                ManagerData.StartupOption = (checkStartBehavior.IsChecked == true) ? 1 : 0;
                hasChanged = true;
            }

            if (checkSphereBehavior.IsChecked != (ManagerData.AnimationStopOption == 1))
            {
                ManagerData.AnimationStopOption = (checkSphereBehavior.IsChecked == true) ? 1 : 0;
                hasChanged = true;
            }

            if (textCircleNumber.textBox.Text != ManagerData.ServersPerCircle.ToString())
            {
                ManagerData.ServersPerCircle = int.Parse(textCircleNumber.textBox.Text);
                hasChanged = true;
            }

            // Turns the marker back into an empty path, which the preview treats as the default
            // image.
            string backgroundPath = (imageBackGroundPreview.ToolTip.ToString() == INITIALIZED_BACKGROUND_PATH
                                     ? string.Empty
                                     : imageBackGroundPreview.ToolTip.ToString());
            if (backgroundPath != ManagerData.SpaceInfo.BackgroundPicture)
            {
                ManagerData.SpaceInfo.BackgroundPicture = backgroundPath;
                hasChanged = true;
            }

            if (comboBoxColor.SelectedIndex != ManagerData.SpaceInfo.ServerBackgroundColorNumber)
            {
                ManagerData.SpaceInfo.ServerBackgroundColorNumber = comboBoxColor.SelectedIndex;
                hasChanged = true;
            }

            // Covers only the startup, animation, circle size and background fields.
            HasChangedManagerData = hasChanged;
        }

        /// <summary>
        /// キャンセルボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonRead_Click(object sender, RoutedEventArgs e)
        {
            // Cancel writes nothing to the data objects; it only clears the flags and closes the
            // panels, leaving the edited text in the controls.
            HasChangedWatchdogService = false;
            HasChangedManagerData = false;
            HasChangedNotifierSetting = false;

            HideSettings();

        }

        #endregion

        private void comboSMTPAuthentication_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 disables both credential groups, index 5 enables both, and every other index
            // enables only the SMTP credentials.
            if (this.comboSMTPAuthentication.SelectedIndex == 0)
            {
                ChangeIsEnablePropertyOfSMTP(false);
                ChangeIsEnablePropertyOfPOP(false);
            }
            else if (this.comboSMTPAuthentication.SelectedIndex == 5)
            {
                ChangeIsEnablePropertyOfSMTP(true);
                ChangeIsEnablePropertyOfPOP(true);
            }
            else
            {
                ChangeIsEnablePropertyOfSMTP(true);
                ChangeIsEnablePropertyOfPOP(false);
            }
        }

        /// <summary>
        /// SMTPのIsEnableプロパティの状態切り替え
        /// </summary>
        /// <param name="isEnabled">状態</param>
        private void ChangeIsEnablePropertyOfSMTP(bool isEnabled)
        {
            // Only the user name and password are toggled; the SMTP server and port stay editable
            // in every case.
            this.textSMTPUser.IsEnabled = isEnabled;
            this.passwordSMTP.IsEnabled = isEnabled;
        }

        /// <summary>
        /// POPのIsEnableプロパティの状態切り替え
        /// </summary>
        /// <param name="isEnabled">状態</param>
        private void ChangeIsEnablePropertyOfPOP(bool isEnabled)
        {
            // Disables the POP server, port and credentials together.
            this.textPOPPort.IsEnabled = isEnabled;
            this.textPOPServer.IsEnabled = isEnabled;
            this.textPOPUser.IsEnabled = isEnabled;
            this.passwordPOP.IsEnabled = isEnabled;
        }

        private void buttonBackgroundChange_Click(object sender, RoutedEventArgs e)
        {
            // A WinForms dialog is used from WPF; the finally block disposes it whether the dialog
            // succeeds or throws.
            System.Windows.Forms.OpenFileDialog open = new System.Windows.Forms.OpenFileDialog();
            try
            {
                open.Title = "背景画像の選択";
                // Starts at the desktop, and RestoreDirectory puts the process working directory
                // back after the dialog closes.
                open.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                open.FileName = "";
                open.Filter = "イメージ ファイル|*.bmp;*.jpg;*.png;*.gif;";
                open.RestoreDirectory = true;
                if (open.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The chosen path is kept in the ToolTip because StockSettingData reads the
                    // background path from there on OK.
                    imageBackGroundPreview.ToolTip = open.FileName;
                    PreviewBackgroundImage(open.FileName);
                }
            }
            catch (Exception ex)
            {
                App.g_log.Write(LogLevel.DEBUG, string.Format("NotifierSetting Error : {0}", ex.ToString()), "NotifierSetting::buttonBackgroundChange_Click");
            }
            finally
            {
                open.Dispose();
            }
        }

        private void buttonBackgroundInitialize_Click(object sender, RoutedEventArgs e)
        {
            // Puts back the marker and shows the bundled default image; nothing is saved until OK.
            imageBackGroundPreview.ToolTip = INITIALIZED_BACKGROUND_PATH;
            PreviewBackgroundImage(string.Empty);
        }

        private void comboBoxColor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 0 is transparent, 1 white, 2 black; any other index, including -1 with no selection,
            // falls back to transparent.
            switch (comboBoxColor.SelectedIndex)
            {
                case 0: this.borderServerBackground.Background = new SolidColorBrush(Colors.Transparent); break;
                case 1: this.borderServerBackground.Background = new SolidColorBrush(Colors.White); break;
                case 2: this.borderServerBackground.Background = new SolidColorBrush(Colors.Black); break;
                default: this.borderServerBackground.Background = new SolidColorBrush(Colors.Transparent); break;
            }
        }

        /// <summary>
        /// Order: notify listeners, ask for an elevated start, refresh the buttons, then confirm
        /// the new state before raising ServiceStatusChanged.
        /// </summary>
        private void buttonServiceStart_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                App.g_log.Write(LogLevel.DEBUG, "Start watchdog service.", "NotifierSetting::buttonServiceStart_Click"); 

                if (ServiceStatusBeforeChanging != null)
                {
                    // Raised even if the start later fails, so listeners should not assume the
                    // service is running.
                    ServiceStatusBeforeChanging(true);
                }

                // Whatever this call throws is caught below and shown as a start failure.
                App.g_ManagerMain.ServiceController.ControlServiceWithAdmin(true);
                this.LoadServiceStatus();

                // 自身が起動しているかチェック
                if (App.g_ManagerMain.ServiceController.GetStatus() == ServiceControllerStatus.Running)
                {
                    // Raised only when the status read right after the call is Running; otherwise
                    // the user is warned.
                    if (ServiceStatusChanged != null)
                    {
                        ServiceStatusChanged(true);
                    }
                }
                else
                {
                    MessageBox.Show("サービスを開始できませんでした。", "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    App.g_log.Write(LogLevel.DEBUG, "<Warning> Service's status is not runnning.", "NotifierSetting::buttonServiceStart_Click"); 
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("サービスを開始できませんでした。\r\n" + ex.Message, "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                App.g_log.Write(LogLevel.DEBUG, "<Error> Start watchdog service failed." + ex.Message, "NotifierSetting::buttonServiceStart_Click"); 
            }
        }

        /// <summary>
        /// Mirrors the start flow, but first asks for confirmation; answering No leaves the service
        /// untouched and raises no events.
        /// </summary>
        private void buttonServiceStop_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                String message = String.Empty;

                // A stricter warning is used when the owner reports pending server edits.
                if (this.EditingServerInfo == true)
                {
                    message = "サーバーの設定が変更されています。\r\n"
                            + "Watchdogサービスの停止を行うと、変更がキャンセルされます。\r\n"
                            + "よろしいですか？";
                }
                else
                {
                    message = "Watchdogサービスを停止します。\r\nよろしいですか？";
                }

                if (MessageBox.Show(message, "ZennoTo", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    return;
                }

                App.g_log.Write(LogLevel.DEBUG, "Stop watchdog service.", "NotifierSetting::buttonServiceStop_Click"); 

                if ( ServiceStatusBeforeChanging != null )
                {
                    ServiceStatusBeforeChanging( false );
                }

                // Started only after confirmation and after ServiceStatusBeforeChanging(false) has
                // been raised.
                App.g_ManagerMain.ServiceController.ControlServiceWithAdmin(false);
                this.LoadServiceStatus();

                // 自身が停止しているかチェック
                if (App.g_ManagerMain.ServiceController.GetStatus() == ServiceControllerStatus.Stopped)
                {
                    // ServiceStatusChanged(false) fires only when the service reports Stopped
                    // right after the call.
                    if( ServiceStatusChanged != null )
                    {
                        ServiceStatusChanged( false );
                    }
                }
                else
                {
                    MessageBox.Show("サービスを停止できませんでした。", "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    App.g_log.Write(LogLevel.DEBUG, "<Warning> Service's status is not stopped.", "NotifierSetting::buttonServiceStop_Click"); 
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("サービスを停止できませんでした。\r\n" + ex.Message, "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                App.g_log.Write(LogLevel.DEBUG, "<Error> Stop watchdog service failed." + ex.Message, "NotifierSetting::buttonServiceStop_Click"); 
            }
            
        }

        /// <summary>
        /// A failed image load only triggers a service status refresh.
        /// </summary>
        private void Image_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            this.LoadServiceStatus();
        }

        /// <summary>
        /// Checks the fields in screen order and stops at the first failure, showing one message
        /// and returning false; it returns true only when every check passes.
        /// </summary>
        private bool CheckInputValue()
        {
            InputChecker checker = new InputChecker();

            //
            // 通知設定
            //
            foreach (NotifierMailAddressControl txt in dockMailAddressContainer.Children)
            {
                if (txt.MailAddressInfo.Address.Trim().Length > 0)
                {
                    // Blank address boxes are skipped here and dropped by StockSettingData.
                    if (checker.CheckMailAddress(txt.MailAddressInfo.Address, true) == false)
                    {
                        MessageBox.Show("[通知設定]\r\nメールアドレスが正しくありません。", "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    }
                }
            }            
            
            //
            // メール設定
            //
            if (checker.CheckMailAddress(textMailFrom.Text, true) == false)
            {
                MessageBox.Show("[メール設定]\r\n送信先メールアドレスが正しくありません。", "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            // These parse checks must pass before the int.Parse calls in StockSettingData.
            if (checker.CheckNumeric(textSMTPPort.textBox.Text, true) == false)
            {
                MessageBox.Show("[メール設定]\r\nSMTPポート番号が正しくありません。", "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            if (checker.CheckNumeric(textPOPPort.textBox.Text, true) == false)
            {
                MessageBox.Show("[メール設定]\r\nPOPポート番号が正しくありません。", "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }

            //
            // Watchdogサービス設定
            //

            if (checker.CheckServerName(textName.Text, false) == false)
            {
                // A name that fails the check gets one of two messages: one asking for a name when
                // the box is empty, another saying the name is invalid.
                if (textName.Text.Length <= 0)
                {
                    MessageBox.Show("[Watchdogサービス設定]\r\nWatchdogサービスがインストールされているサーバー名を入力してください。", "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    MessageBox.Show("[Watchdogサービス設定]\r\nサーバー名が正しくありません。", "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                return false;
            }
            
            if (checker.CheckIPAddress(textIPAddress.Text, true) == false)
            {
                MessageBox.Show("[Watchdogサービス設定]\r\nIPアドレスが正しくありません。", "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }

            if (checker.CheckNumeric(textServiceInterval.textBox.Text, false) == false)
            {
                MessageBox.Show("[Watchdogサービス設定]\r\n設定ファイル監視間隔が正しくありません。", "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            // Parsing is safe here because CheckNumeric passed; the value is in seconds, so the
            // 1–999 range means 1000 to 999000 ms once saved.
            int polling = int.Parse(textServiceInterval.textBox.Text);
            if (polling <= 0 || 999 < polling)
            {
                MessageBox.Show("[Watchdogサービス設定]\r\n設定ファイル監視間隔は1～999で指定してください。", "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            
            if (checker.CheckNumeric(textServicePort.textBox.Text, false) == false)
            {
                MessageBox.Show("[Watchdogサービス設定]\r\nポート番号が正しくありません。", "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }

            // A changed port needs a Yes; No puts back the stored port and aborts the save, so a
            // second OK goes through with the other edits.
            if (textServicePort.textBox.Text != WatchdogServiceData.Port.ToString()
                &&
                MessageBox.Show("[Watchdogサービス設定]\r\nポート番号の変更には、Watchdogサービスの再起動が必要です。\r\n変更してよろしいですか？\r\n\r\n"
                + "変更する場合、Watchdogサービスがインストールされている端末で\r\n"
                + "OSまたはWatchdogサービスの再起動を行ってください。", "ZennoTo", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                textServicePort.textBox.Text = WatchdogServiceData.Port.ToString();
                return false;
            }
            
            //
            // 監視マネージャー
            //
            if (checker.CheckNumeric(textCircleNumber.textBox.Text, false) == false)
            {
                MessageBox.Show("[監視マネージャー設定]\r\nひとつの円に表示するサーバーの最大数が正しくありません。", "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            int maxCircle = int.Parse(textCircleNumber.textBox.Text);
            if (maxCircle <= 0 || 30 < maxCircle)
            {
                MessageBox.Show("[監視マネージャー設定]\r\nひとつの円に表示するサーバーの最大数は1～30で指定してください。", "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            // Rounds ServerCount / 3 up: 10 servers give 3 + 1 = 4, so a value of 3 is rejected
            // and 4 is accepted; 9 servers give exactly 3.
            int maxCircleByServerCount = ServerCount / 3 + ((ServerCount % 3) == 0 ? 0 : 1);
            if (maxCircle < maxCircleByServerCount)
            {
                MessageBox.Show(string.Format("[監視マネージャー設定]\r\nひとつの円に表示するサーバーの最大数が\r\nサーバー数{0}に対して小さすぎます。{1}以上を指定してください。", 
                    ServerCount, maxCircleByServerCount), 
                    "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }


            return true;
        }

        private void buttonServiceReflesh_Click(object sender, RoutedEventArgs e)
        {
            LoadServiceStatus();
        }

        /// <summary>
        /// Sets the numeric box's maximum to 30, the same upper bound that CheckInputValue
        /// enforces.
        /// </summary>
        private void textCircleNumber_Loaded(object sender, RoutedEventArgs e)
        {
            textCircleNumber.MaxValue = 30;
        }
    }
}
