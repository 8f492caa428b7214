/*
 * Shows the monitoring manager in the Windows notification area through a WinForms NotifyIcon. A
 * context menu lets the user open the main window or exit. ChangeTaskTrayStatus swaps the icon
 * image and tooltip text for each status. The constructor picks the first status from the Watchdog
 * service state and its control setting, creates the TaskTrayWindow and keeps the server and
 * manager configurations. Left clicks either raise CallingMainWindow or toggle the TaskTrayWindow.
 * The window's contents are reloaded from those configurations before every show. Other threads
 * reach that refresh through the window's dispatcher.
 */
using System;
using System.Windows.Forms;
using System.Windows;
using System.Drawing;
using System.IO;
using System.ServiceProcess;

using ZennoTo.MonitoringManager;
using ZennoTo.MonitoringManager.TaskTray;
using ZennoTo.BaseComponents;
using ZennoTo.MonitoringManager.Configuration;
using ElneBex;

namespace ZennoTo
{
    /// <summary>
    /// タスクトレイのアイコン。ステータスによってアイコンの画像を変更する。
    /// </summary>
    public class TaskTrayIcon : IDisposable
    {
        /// <summary>
        /// メインウィンドウ呼び出しのイベント
        /// </summary>
        /// <param name="serverID"></param>
        public delegate void CallingMainWindowEventHandler(int serverID);

        /// <summary>
        /// タスクトレイの右クリック時に表示される文字列
        /// </summary>
        const string STATUS_WATCHING = "監視中です。";
        /// <summary>
        /// These strings become the icon's tooltip through NotifyIcon.Text, which throws on text
        /// over its length limit, so replacements must stay short.
        /// </summary>
        const string STATUS_ALERT = "アラートが発生しています。";
        const string STATUS_STOP = "監視停止中です。";
        const string STATUS_SERVICE_STOP = "Watchdogサービスが停止中です。";

        /// <summary>
        /// タスクトレイのステータス
        /// </summary>
        public enum TaskTrayStatus {
            /// <summary>
            /// 監視開始直後
            /// </summary>
            NONE,
            /// <summary>
            /// 通常
            /// </summary>
            NORMAL,
            /// <summary>
            /// アラート発生
            /// </summary>
            ALERT,
            /// <summary>
            /// 監視停止
            /// </summary>
            STOP,
            /// <summary>
            /// WatchDogサービス停止
            /// </summary>
            SERVICE_STOP,
            /// <summary>
            /// WatchDogサービス起動中、監視オフ
            /// </summary>
            INITIALIZING
        };
        /// <summary>
        /// タスクトレイのステータスフィールド
        /// </summary>
        private TaskTrayStatus m_TaskTrayStatus;
        /// <summary>
        /// Raised with a server ID relayed from the TaskTrayWindow. It is raised with -1 from the
        /// menu item, or from a left click when no servers are configured. Nothing happens when no
        /// handler is attached.
        /// </summary>
        public event CallingMainWindowEventHandler CallingMainWindow;

        /// <summary>
        /// メインウィンドウ
        /// </summary>
        private MonitoringManager.MainWindow m_MainWindow;

        /// <summary>
        /// タスクトレイウィンドウ
        /// </summary>
        private TaskTrayWindow m_TaskTrayWindow;

        /// <summary>
        /// サーバ設定
        /// </summary>
        private MMServerConfiguration m_serverConfiguration;

        /// <summary>
        /// マネージャー設定
        /// </summary>
        private ManagerConfiguration m_managerConfiguration;

        /// <summary>
        /// システムトレイに表示するアイコンのテキスト
        /// <value>テキスト</value>
        /// </summary>
        public String Text
        {
            // Passes straight through to the NotifyIcon, so ChangeTaskTrayStatus overwrites any
            // value set here on the next status change.
            get { return this.m_notifyIcon.Text; }
            set { this.m_notifyIcon.Text = value; }
        }
        /// <summary>
        /// バルーン表示において表示する文字列
        /// バルーン表示を利用する場合はBalloonTipText属性など必要最低限の属性を定義し、
        /// ShowBalloon メソッドを呼び出す
        /// </summary>
        public String BalloonTipTitle
        {
            get { return this.m_notifyIcon.BalloonTipTitle; }
            set { this.m_notifyIcon.BalloonTipTitle = value; }
        }

        /// <summary>
        /// バルーン表示において表示する文字列
        /// バルーン表示を利用する場合はBalloonTipText属性など必要最低限の属性を定義し、
        /// ShowBalloon メソッドを呼び出す
        /// </summary>
        public String BalloonTipText
        {
            get { return this.m_notifyIcon.BalloonTipText; }
            set { this.m_notifyIcon.BalloonTipText = value; }
        }

        /// <summary>
        /// バルーン表示を行う時間 ms
        /// </summary>
        public int BalloonTipTimeout
        {
            // Stays 0 until set. ShowBalloon passes it unchanged to NotifyIcon.ShowBalloonTip.
            get;
            set;
        }

        /// <summary>
        /// タスクトレイアイコンを格納したオブジェクト
        /// </summary>
        private NotifyIcon m_notifyIcon = new NotifyIcon();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="target"></param>
        /// <param name="server"></param>
        /// <param name="manager"></param>
        public TaskTrayIcon(MonitoringManager.MainWindow target, ref MMServerConfiguration server, ref ManagerConfiguration manager)
        {
            // 初期化
            this.InitializeTaskTrayIcon();
            // The initial status follows from two checks. When the service is not running, the
            // status is SERVICE_STOP whatever the control setting is. When it is running, the
            // status is NORMAL if the control is On and STOP otherwise. ChangeTaskTrayStatus only
            // touches the NotifyIcon, so it can run before the fields below are set.
            if (App.g_ManagerMain.ServiceController.GetStatus() == ServiceControllerStatus.Running)
            {
                if (server.WatchdogService.Control == (int)MMWatchdogService.WatchdogControl.On)
                {
                    this.ChangeTaskTrayStatus(TaskTrayStatus.NORMAL);
                }
                else
                {
                    this.ChangeTaskTrayStatus(TaskTrayStatus.STOP);
                }
            }
            else
            {
                this.ChangeTaskTrayStatus(TaskTrayStatus.SERVICE_STOP);
            }
            this.m_MainWindow = target;
            // The window must exist before the icon becomes visible, because the left-click
            // handler reads its Visibility and Opacity whenever servers are configured.
            this.m_TaskTrayWindow = new TaskTrayWindow();
            // Relays a server ID chosen in the TaskTrayWindow to this class's CallingMainWindow
            // event.
            m_TaskTrayWindow.CallMainWindow += new TaskTrayWindow.CallMainWindowEventHandler(CallMainWindowEventHandler);
            this.m_notifyIcon.Visible = true;
            // Both configurations are read later by the left-click handler and by
            // TryShowTaskTrayWindow to fill the TaskTrayWindow.
            m_serverConfiguration = server;
            m_managerConfiguration = manager;
        }
        /// <summary>
        /// メインウィンドウを呼ぶ
        /// </summary>
        /// <param name="serverID"></param>
        private void CallMainWindowEventHandler(int serverID)
        {
            if (this.CallingMainWindow != null)
            {
                this.CallingMainWindow(serverID);
            }
        }
        /// <summary>
        /// メインウィンドウを呼ぶ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CallMainWindow(object sender, RoutedEventArgs e)
        {
            // -1 asks for the main window without naming a server.
            if (this.CallingMainWindow != null)
            {
                // メインウィンドウを呼び出す
                this.CallingMainWindow(-1);
            }
        }

        /// <summary>
        /// タスクトレイアイコンを初期化する
        /// </summary>
        private void InitializeTaskTrayIcon()
        {
            // コンテキストメニューを作成
            ContextMenuStrip contextMenu = new ContextMenuStrip();
            ToolStripMenuItem openItem = new ToolStripMenuItem();         // 「監視マネージャー画面を開く」を押した場合の動作
            openItem.Text = "監視マネージャー画面を開く";
            openItem.TextAlign = ContentAlignment.MiddleLeft;
            // The image comes from the WPF application's compiled resources through a pack URI. A
            // missing resource makes GetResourceStream fail here, inside the constructor.
            openItem.Image = new System.Drawing.Bitmap(System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/Images/Icons/earth.ico")).Stream);
            openItem.ImageAlign = ContentAlignment.MiddleLeft;
            contextMenu.Items.Add(openItem);
            openItem.Click += new EventHandler(openItem_Click);

            ToolStripMenuItem exitItem = new ToolStripMenuItem();         // 「終了」を選択した場合の動作
            exitItem.Text = "終了する";
            exitItem.TextAlign = ContentAlignment.MiddleLeft;
            exitItem.Image = new System.Drawing.Bitmap(System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/Images/Icons/exit.png")).Stream);
            exitItem.ImageAlign = ContentAlignment.MiddleLeft;
            contextMenu.Items.Add(exitItem);
            exitItem.Click += new EventHandler(exitItem_Click);
            // コンテキストメニューを割り当て
            this.m_notifyIcon.ContextMenuStrip = contextMenu;
            
            // バルーン表示通知対象のメッセージ種別（情報、警告、エラー）
            this.m_notifyIcon.BalloonTipIcon = ToolTipIcon.Info;
            
            // イベントのセット
            this.m_notifyIcon.MouseClick += new MouseEventHandler(notifyIcon_MouseClick);
            // A balloon click opens the TaskTrayWindow directly, without the no-server check that
            // a left click makes.
            this.m_notifyIcon.BalloonTipClicked += new EventHandler(notifyIcon_BalloonTipClicked);
        }

        /// <summary>
        /// 「監視マネージャー画面を開く」選択時にMainWindowを起動する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void openItem_Click(object sender, EventArgs e)
        {
            // メインウィンドウを呼び出す
            this.CallMainWindow(sender, null);
        }

        /// <summary>
        /// 「終了する」選択時にアプリケーションを終了する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void exitItem_Click(object sender, EventArgs e)
        {
            // 本アプリケーションの終了
            try
            {
                App.g_log.Write(LogLevel.ERROR, string.Format("Exit menu clicked.", "TaskTrayIcon:exitItem_Click"));
                // タスクトレイウィンドウを閉じる
                if (m_TaskTrayWindow != null)
                {
                    // Closing and nulling the window first makes later calls to
                    // TryShowTaskTrayWindow and TryShowTaskTrayWindowFromOtherThread do nothing.
                    m_TaskTrayWindow.Close();
                    m_TaskTrayWindow = null;
                }

                App.g_ManagerMain.ExitApplication();
            }
            catch (Exception ex)
            {
                App.g_log.Write(LogLevel.ERROR, ex.Message, "TaskTrayIcon:exitItem_Click");
                // The exit is still requested after a failure, so a failure while logging or
                // closing the window does not keep the application running. If ExitApplication
                // itself threw, it is called a second time here.
                App.g_ManagerMain.ExitApplication();
            }
        }

        /// <summary>
        /// タスクトレイアイコンのステータスを変更する
        /// </summary>
        /// <param name="status"></param>
        public void ChangeTaskTrayStatus(TaskTrayStatus status)
        {
            App.g_log.Write(LogLevel.DEBUG, "[TaskTray] Start ChangeTaskTrayStatus. status:" + status.ToString(), "TaskTrayIcon::ChangeTaskTrayStatus");
            // ステータス変更をフィールドに反映する
            this.m_TaskTrayStatus = status;
            // 画像のストリーム
            Stream img = null;

            // ステータスに対応する文字列を取得する
            string strMessage = string.Empty;
            // NONE and NORMAL share the watching text and earth icon. STOP and SERVICE_STOP share
            // the stop icon but differ in text. INITIALIZING falls to the default case.
            switch (this.m_TaskTrayStatus) {
                case TaskTrayStatus.NONE: {
                    strMessage = STATUS_WATCHING;
                    // 画像取得
                    img = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/Images/Icons/earth.ico")).Stream;
                    break;
                }
                case TaskTrayStatus.NORMAL:
                {
                    strMessage = STATUS_WATCHING;
                    // 画像取得
                    img = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/Images/Icons/earth.ico")).Stream;
                    break;
                }
                case TaskTrayStatus.ALERT:
                {
                    strMessage = STATUS_ALERT;
                    // 画像取得
                    img = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/Images/Icons/earth_warning.ico")).Stream;
                    break;
                }
                case TaskTrayStatus.STOP:
                {
                    strMessage = STATUS_STOP;
                    // 画像取得
                    img = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/Images/Icons/earth_stop.ico")).Stream;
                    break;
                }
                case TaskTrayStatus.SERVICE_STOP:
                {
                    strMessage = STATUS_SERVICE_STOP;
                    // 画像取得
                    img = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/Images/Icons/earth_stop.ico")).Stream;
                    break;
                }
                // strMessage stays empty in this case, so INITIALIZING shows the earth icon with a
                // blank tooltip.
                default:
                {
                    // 画像取得
                    img = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/Images/Icons/earth.ico")).Stream;
                    break;
                }
            }

            // ストリームが取得できていた場合はアイコンを設定する
            if (img != null) {
                // NotifyIconにさっきのアイコンを貼る
                // The Icon keeps its own copy of the data, so the stream and the icon it replaces
                // are released.
                Icon previous = this.m_notifyIcon.Icon;
                using (img) this.m_notifyIcon.Icon = new Icon(img);
                // The old icon is disposed only after the new one is assigned, so the NotifyIcon
                // never holds a disposed icon.
                if (previous != null) previous.Dispose();
            }

            // タスクトレイアイコンの右クリックで表示される説明文字列
            this.m_notifyIcon.Text = strMessage;
        }

        /// <summary>
        /// バルーン表示
        /// </summary>
        public void ShowBalloon()
        {
            // バルーン通知
            this.m_notifyIcon.ShowBalloonTip(this.BalloonTipTimeout);
        }

        /// <summary>
        /// 本オブジェクトのプロパティを破棄する
        /// </summary>
        public void Dispose()
        {
            // m_MainWindow is cleared first, so a second Dispose does nothing. When the
            // constructor got a null target, the NotifyIcon is left as it is.
            if (this.m_MainWindow != null) {
                this.m_MainWindow = null;
                // Hiding first removes the icon from the notification area before the NotifyIcon
                // is released.
                this.m_notifyIcon.Visible = false;
                this.m_notifyIcon.Dispose();
            }
        }

        /// <summary>
        /// NotifyIconをクリックしたときに発生するイベントハンドラメソッド
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void notifyIcon_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // 左クリック時
            if (e.Button == MouseButtons.Left) {
                // Left-click rules: with no servers configured, the main window is requested with
                // -1. A window that is visible at full opacity is hidden. Any other state, such as
                // a fade still at opacity 0.5 or a collapsed window, leads to a show attempt.
                // Right clicks are left to the NotifyIcon's context menu.
                if (m_serverConfiguration.ServerInfo.Count <= 0)
                {
                    if (this.CallingMainWindow != null) this.CallingMainWindow(-1);
                }
                else if ((m_TaskTrayWindow.Visibility == Visibility.Visible) && (m_TaskTrayWindow.Opacity == 1.0))
                {
                    m_TaskTrayWindow.ForcedHideTaskTrayWindow();
                }
                else
                {
                    this.TryShowTaskTrayWindow();
                }
            }
        }

        /// <summary>
        /// TaskTrayWindowを開く
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShowTaskTrayWindow(object sender, RoutedEventArgs e)
        {
            this.TryShowTaskTrayWindow();
        }

        /// <summary>
        /// 別スレッドからTaskTrayWindowのスレッドを呼ぶ。
        /// </summary>
        public void TryShowTaskTrayWindowFromOtherThread(bool needShow)
        {
            // ディスパッチャ経由でTaskTrayWindowを表示する
            if (m_TaskTrayWindow == null) return;

            // Dispatcher.Invoke blocks this thread until the UI thread has run the refresh.
            // TryShowTaskTrayWindow catches its own errors, so this catch receives failures of the
            // dispatch itself.
            try
            {
                m_TaskTrayWindow.Dispatcher.Invoke(new Action(() => 
                {
                    this.TryShowTaskTrayWindow(needShow);
                }));
            }
            catch (Exception ex)
            {
                App.g_log.Write(LogLevel.ERROR, ex.ToString(), "TaskTrayIcon::TryShowTaskTrayWindowFromOtherThread");
            }
        }


        /// <summary>
        /// TaskTrayWindowを開く
        /// </summary>
        public void TryShowTaskTrayWindow()
        {
            // Defaults to showing the window, as the left click, the balloon click and the menu
            // paths expect.
            TryShowTaskTrayWindow(true);
        }

        /// <summary>
        /// TaskTrayWindowを表示する。
        /// needShow=falseの場合は表示せず、サーバ情報の読み込みのみ行う。
        /// </summary>
        /// <param name="needShow"></param>
        public void TryShowTaskTrayWindow(bool needShow)
        {
            try
            {
                App.g_log.Write(LogLevel.DEBUG, "[TaskTray] Start showing tasktray's window.", "TaskTrayIcon::TryShowTaskTrayWindow");
                // The service state, power setting and server list are reloaded even when needShow
                // is false. A background caller can refresh the window's data this way without
                // making it appear.
                if (this.m_TaskTrayWindow != null){
                    // サービス起動状態
                    this.m_TaskTrayWindow.ServiceRunning = App.g_ManagerMain.ServiceController.GetStatus() == ServiceControllerStatus.Running;
                    // サービス起動可否状態
                    this.m_TaskTrayWindow.PowerOn = m_serverConfiguration.WatchdogService.Control == (int)MMWatchdogService.WatchdogControl.On;
                    // サーバ一覧
                    this.m_TaskTrayWindow.ServerInfo = m_serverConfiguration.ServerInfo;
                    // サーバ一覧読み込み
                    this.m_TaskTrayWindow.LoadServerInfo(m_serverConfiguration.ServerInfo, m_managerConfiguration);

                    // Show runs only while the window has never been loaded. A loaded but hidden
                    // window is brought back by the fade-in below instead.
                    if(!this.m_TaskTrayWindow.IsLoaded)
                    {
                        // Showを二度呼ばないようにする
                        if (needShow)
                        {
                            this.m_TaskTrayWindow.Show();
                        }
                    }

                    // This check also runs right after the first Show. A newly shown window whose
                    // opacity is not 1 therefore fades in at once.
                    if ((this.m_TaskTrayWindow.Opacity != 1.0) || (m_TaskTrayWindow.Visibility == Visibility.Collapsed))
                    {
                        // Showを二度呼ばないようにする
                        if (needShow)
                        {
                            this.m_TaskTrayWindow.StartFadeInStoryboard();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, so callers cannot tell whether the window was
                // refreshed or shown.
                App.g_log.Write(LogLevel.ERROR, ex.ToString(), "TaskTrayIcon::TryShowTaskTrayWindow");
            }
        }
        
        /// <summary>
        /// アプリケーション終了時の処理（処理なし）
        /// </summary>
        private void ApplicationExit(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// notifyIconのBalloonクリックイベント
        /// </summary>
        private void notifyIcon_BalloonTipClicked(object sender, EventArgs e)
        {
            this.TryShowTaskTrayWindow();
        }

    }
}
