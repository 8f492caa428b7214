/*
 * Runs the monitoring manager's tray application. At startup it loads the manager, server and
 * notifier settings, builds a hidden main window and a tray icon that share those settings by ref,
 * starts a FileChecker on the result folder and shows any watchdog result already there. Each
 * change event reaches ResultFileChanged, which reads either watchdog.result or an action result
 * with retries and drops repeats by the file's own update stamp. Action results are then checked
 * against the server settings, given a type and direction, drawn, and used to update the tray. The
 * remaining members control the watchdog service, map its state to a tray status, list custom
 * DLLs, pick server images and end the process.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.ServiceProcess;

using ZennoTo.MonitoringManager.Works;
using ZennoTo.MonitoringManager.Global;
using ZennoTo.MonitoringManager.Configuration;
using ZennoTo.MonitoringManager.SplashScreen;

using ElneBex;
using ZennoTo.BaseComponents;
using ZennoTo.Interop;

namespace ZennoTo.MonitoringManager
{
    public class ManagerMain
    {
        /// <summary>
        /// CustomDLLリストを取得する区分
        /// </summary>
        public enum CutomDLLType
        {
            /// <summary>
            /// GetCustomDllList maps Action to the action subfolder and every other value,
            /// including Recovery, to the recovery subfolder.
            /// </summary>
            Action = 0,
            Recovery,
        }

        /// <summary>
        /// サービスコントロールクラスの初期化
        /// </summary>
        public ZennoTo.MonitoringManager.Works.WatchdogServiceController ServiceController = new ZennoTo.MonitoringManager.Works.WatchdogServiceController();
        /// <summary>
        /// The three configuration objects are created by the Load methods and passed by ref to the
        /// main window and tray icon; after a failed read each field is replaced with a freshly
        /// constructed instance, so it is set whenever its Load method returns normally.
        /// </summary>
        private ZennoTo.MonitoringManager.Configuration.MMServerConfiguration m_serverConfiguration;
        private ZennoTo.MonitoringManager.Configuration.MMNotifierConfiguration m_notifierConfiguration;
        private ManagerConfiguration m_managerConfiguration;
        private MainWindow m_MainWindow;
        private TaskTrayIcon m_TaskTrayIcon;
        private FileChecker m_fileChecker;
        /// <summary>
        /// The folder StartFileChecker watches, where watchdog.result is read at startup too.
        /// </summary>
        private string m_resultFolder;
        /// <summary>
        /// Update stamps and path of the most recently processed result files, which
        /// ResultFileChanged uses to drop repeated change events; both stamps start at the time
        /// this object is constructed.
        /// </summary>
        private DateTime m_lastReadedWatchdogResultLastupdate = DateTime.Now;
        private DateTime m_lastReadedActionResultLastUpdate = DateTime.Now;
        private string m_lastReadedActionResultFilePath = String.Empty;


        /// <summary>
        /// When false, ResultFileChanged ignores action result files but still handles
        /// watchdog.result; SuspendFileChecker and ResumeFileChecker toggle it and StartFileChecker
        /// sets it back to true.
        /// </summary>
        private bool m_watchActionResult = true;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ManagerMain()
        {
        }

        /// <summary>
        /// モニタリングマネージャーの開始
        /// </summary>
        public void StartMonitoringManager()
        {
            // Order matters: the manager settings load first because the server and notifier
            // loaders and StartFileChecker take their folders from its SpaceInfo, and
            // StartFileChecker must run before the startup read below because it sets
            // m_resultFolder.
            App.g_log.Write(LogLevel.INFO, "Start initializing manager.", "ManagerMain::StartMonitoringManager");

            // manager.dfn(提督から現在のサーバー情報)の読み込み
            LoadManagerInformation();

            // servers.dfnの読み込み
            LoadServerInformation();

            // notifier.dfnの読み込み
            LoadNotifierInformation();

            // サーバー情報内のPicture番号すべてをリフレッシュする
            m_managerConfiguration.UpdateServerPictureServerID(m_serverConfiguration.ServerInfo);

            // gui作成
            m_MainWindow = new MainWindow(ref m_serverConfiguration, ref m_notifierConfiguration, ref m_managerConfiguration);
            // The window is not initialized here; ShowMainWindow initializes and positions it the
            // first time it is displayed.
            m_MainWindow.Visibility = Visibility.Hidden;// ウィンドウ非表示スタートアップ

            // タスクトレイアイコン作成
            m_TaskTrayIcon = new TaskTrayIcon(m_MainWindow, ref m_serverConfiguration, ref m_managerConfiguration);
            // The tray icon raises this event with a server ID, which ShowMainWindow uses to
            // select that server.
            m_TaskTrayIcon.CallingMainWindow += new TaskTrayIcon.CallingMainWindowEventHandler(ShowMainWindow);

            // 監視スタート
            this.StartFileChecker();

            // スタートアップオプションがメイン画面表示の場合は、表示する。
            if (m_managerConfiguration.ManagerData.StartupOption == StartupOption.NormalWindow
                || m_managerConfiguration.IsFirstTime == true)
            {
                // -1 selects no server, because ShowMainWindow only selects one when the ID is
                // greater than zero.
                this.ShowMainWindow(-1);
            }

            // WatchdogResultを読み込んでみる
            WatchdogResult watchResult = new WatchdogResult();
            // Reads from the folder the file checker watches, so a result written before startup
            // is displayed without waiting for a change event.
            watchResult.FolderPath = m_resultFolder;
            WatchdogResultGeneral watchResultGeneral = watchResult.ReadResult();
            if (watchResultGeneral == null)
            {
                App.g_log.Write(LogLevel.INFO, "WatchdogResult was not found.", "ManagerMain::StartMonitoringManager");
                // With no result the method ends here, so the exit log entry below is written only
                // when a result was read.
                return;
            }
            else
            {
                App.g_log.Write(LogLevel.INFO, "WatchdogResult was found. Status:" + watchResultGeneral.Status, "ManagerMain::StartMonitoringManager");
                // Passes false here, unlike the true used for live change events in
                // ResultFileChanged.
                m_MainWindow.WatchDogResultChanged(watchResultGeneral, false);
            }


            App.g_log.Write(LogLevel.INFO, "Exit initializing manager.", "ManagerMain::StartMonitoringManager");
        }

        /// <summary>
        /// メイン画面の表示
        /// </summary>
        private void ShowMainWindow(Int32 serverID)
        {
            // Three paths: a loaded and visible window is restored or activated; a window that was
            // never loaded is initialized, sized and then shown; a loaded but hidden window is
            // shown again with its current size.
            App.g_log.Write(LogLevel.INFO, "The demand to display the window was received. Loaded:" + m_MainWindow.IsLoaded + " Visible:" + m_MainWindow.IsVisible, "ManagerMain::ShowMainWindow");

            try
            {
                if (m_MainWindow.IsLoaded == true && m_MainWindow.IsVisible == true)
                {
                    // まだ最小化状態
                    m_MainWindow.ShowInTaskbar = true;
                    // A minimized window is restored to Normal; a window in any other state is
                    // brought to the front instead.
                    if (m_MainWindow.WindowState == WindowState.Minimized)
                    {
                        m_MainWindow.WindowState = WindowState.Normal;
                    }
                    else
                    {
                        m_MainWindow.Activate();
                    }
                }
                else
                {
                    // First display only: IsLoaded guards InitializeMainWindow so it runs once,
                    // and the saved layout is applied before Show.
                    if (m_MainWindow.IsLoaded == false)
                    {
                        // スプラッシュの表示
                        Splasher.ShowSplash();

                        m_MainWindow.Opacity = 0;// ひとまず透明にして、レイアウトが崩れた状態を隠しておく
                        m_MainWindow.InitializeMainWindow();


                        // A value of -1 in any of the four saved fields means no layout was
                        // stored, so the window is centered.
                        Boolean isNeedToSetCenter = false;
                        //メインウィンドウサイズを前回表示したレイアウトにする
                        if (m_managerConfiguration.ManagerData.ManagerPosition.Height == -1 ||
                            m_managerConfiguration.ManagerData.ManagerPosition.Width == -1 ||
                            m_managerConfiguration.ManagerData.ManagerPosition.Top == -1 ||
                            m_managerConfiguration.ManagerData.ManagerPosition.Left == -1)
                        {
                            isNeedToSetCenter = true;
                        }
                        else
                        {
                            // Adds up the working-area width and height of every screen. Two
                            // 1920x1040 screens give 3840 by 2080; a saved Left of 3000 with Width
                            // 1000 reaches 4000, which exceeds 3840, so the window is centered
                            // instead of restored.
                            Int32 width = 0;
                            Int32 height = 0;
                            foreach (System.Windows.Forms.Screen screen in System.Windows.Forms.Screen.AllScreens)
                            {
                                App.g_log.Write(LogLevel.INFO, "Window :: device:" + screen.DeviceName + " width:" + width + " height:" + height, "ManagerMain::ShowMainWindow");
                                width += screen.WorkingArea.Width;
                                height += screen.WorkingArea.Height;
                            }
                            if (m_managerConfiguration.ManagerData.ManagerPosition.Height + m_managerConfiguration.ManagerData.ManagerPosition.Top > height ||
                                m_managerConfiguration.ManagerData.ManagerPosition.Width + m_managerConfiguration.ManagerData.ManagerPosition.Left > width)
                            {
                                isNeedToSetCenter = true;
                            }
                        }
                        if (isNeedToSetCenter == true)
                        {
                            // デフォルトの場合
                            App.g_log.Write(LogLevel.INFO, "main window startup = WindowStartupLocation.CenterScreen.", "ManagerMain::StartMonitoringManager");
                            m_MainWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                        else
                        {
                            // 変更されて実寸サイズが保存されている場合
                            App.g_log.Write(LogLevel.DEBUG, "main window startup = WindowStartupLocation.Manual.", "ManagerMain::StartMonitoringManager");
                            // WPF's default WindowStartupLocation is Manual, so the saved Top and
                            // Left applied here take effect.
                            m_MainWindow.Height = m_managerConfiguration.ManagerData.ManagerPosition.Height;
                            m_MainWindow.Width = m_managerConfiguration.ManagerData.ManagerPosition.Width;
                            m_MainWindow.Top = m_managerConfiguration.ManagerData.ManagerPosition.Top;
                            m_MainWindow.Left = m_managerConfiguration.ManagerData.ManagerPosition.Left;
                        }
                    }
                    // Also used to show again a window that is already loaded but hidden.
                    m_MainWindow.Show();
                }

                // Selection runs after every display path, so a request for a server works whether
                // the window was new, hidden or already visible.
                if (serverID > 0)
                {
                    //引数でサーバー名を指定していたら、表示時にそのサーバーを先頭に持ってくる
                    m_MainWindow.SelectServerFromServerID(serverID);
                }
            }
            catch(Exception ex)
            {
                // Any failure while displaying is reported to the user and logged rather than
                // thrown back to startup or to the tray icon's event.
                MessageBox.Show("メイン画面が表示できません。\r\n" + ex.Message, "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                App.g_log.Write(LogLevel.INFO, "<Error> ShowMainWindow failed." + ex.Message, "ManagerMain::ShowMainWindow");
            }
        }
        /// <summary>
        /// ファイルチェッカーのスタートアップ
        /// </summary>
        public void StartFileChecker()
        {
            // Picks the result folder: the default under the common application data folder,
            // replaced by the result subfolder of the server configuration folder when that folder
            // exists. If the configured folder is D:\cfg and exists, D:\cfg\result is watched.
            App.g_log.Write(LogLevel.INFO, "Initialize watching result-file.", "ManagerMain::StartFileChecker");

            try
            {
                // GlobalApplicationDataパスの作成
                String globalResultDir = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), @"Vendor\ZennoTo\result");

                // サーバー設定フォルダパス取得
                if (Directory.Exists(m_managerConfiguration.ManagerData.SpaceInfo.ServerConfigurationFolder))
                {
                    globalResultDir = Path.Combine(m_managerConfiguration.ManagerData.SpaceInfo.ServerConfigurationFolder, "result");
                    App.g_log.Write(LogLevel.INFO, "folder:" + globalResultDir, "ManagerMain::StartFileChecker");

                }
                // Stored before the checker is built, so the startup read in
                // StartMonitoringManager uses this folder even if creating or starting the checker
                // throws.
                m_resultFolder = globalResultDir;
                m_fileChecker = new FileChecker(globalResultDir);
                // Each change event from the checker is handled by ResultFileChanged.
                m_fileChecker.FileChanged +=new FileChecker.FileCheckerEventHandler(this.ResultFileChanged);

                // Starting also clears any earlier suspension of action results.
                m_watchActionResult = true;
                m_fileChecker.StartWatching();
                App.g_log.Write(LogLevel.INFO, "Start watching result-file.", "ManagerMain::StartFileChecker");

            }
            catch (Exception ex)
            {
                MessageBox.Show("結果ファイルの監視が開始できませんでした。\r\n監視マネージャーを再起動してください。", "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                App.g_log.Write(LogLevel.INFO, "<Error> watching result-file was failed." + ex.Message, "ManagerMain::StartFileChecker");
            }
        }

        /// <summary>
        /// ファイルチェッカーの一時停止
        /// </summary>
        public void SuspendFileChecker()
        {
            App.g_log.Write(LogLevel.INFO, "Suspend watching result-file.", "ManagerMain::SuspendFileChecker");
            // Only the flag changes; the checker keeps running and events still arrive, but action
            // results are dropped while watchdog.result is still handled.
            m_watchActionResult = false;
        }

        /// <summary>
        /// ファイルチェッカーの再開
        /// </summary>
        public void ResumeFileChecker()
        {
            App.g_log.Write(LogLevel.INFO, "Resume watching result-file.", "ManagerMain::ResumeFileChecker");
            // Results whose events arrived while suspended are not replayed; a file is only read
            // again when a later change event arrives for it.
            m_watchActionResult = true;
        }

        /// <summary>
        /// 提督情報を読込む
        /// </summary>
        private void LoadManagerInformation()
        {
            // The constructor sits outside the try, so only a failing ReadSettings leads to the
            // message and a fresh default instance.
            m_managerConfiguration = new ManagerConfiguration(ref App.g_log);
            try
            {
                m_managerConfiguration.ReadSettings();
            }
            catch (Exception ex)
            {
                App.g_log.Write(LogLevel.INFO, "<Error> ManagerConfiguration failed loading." + ex.Message, "ManagerMain::LoadManagerInformation");
                MessageBox.Show("管理マネージャー情報の取得に失敗しました。初期状態で起動します。", "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                m_managerConfiguration = new ManagerConfiguration(ref App.g_log);
            }
        }

        /// <summary>
        /// 艦船情報を読込む
        /// </summary>
        private void LoadServerInformation()
        {
            m_serverConfiguration = new MMServerConfiguration(ref App.g_log);
            try
            {
                // The folder is only replaced when it exists; otherwise MMServerConfiguration
                // reads from whatever FolderPath it starts with.
                if (Directory.Exists(m_managerConfiguration.ManagerData.SpaceInfo.ServerConfigurationFolder))
                {
                    m_serverConfiguration.FolderPath = m_managerConfiguration.ManagerData.SpaceInfo.ServerConfigurationFolder;
                    App.g_log.Write(LogLevel.INFO, "Server information folder:" + m_serverConfiguration.FolderPath, "ManagerMain::LoadServerInformation");
                }

                m_serverConfiguration.ReadSettings();
            }
            catch (Exception ex)
            {
                App.g_log.Write(LogLevel.INFO, "<Error> MMServerConfiguration failed loading." + ex.Message, "ManagerMain::LoadServerInformation");
                MessageBox.Show("サーバー情報の取得に失敗しました。初期状態で起動します。", "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                m_serverConfiguration = new MMServerConfiguration(ref App.g_log);
            }
        }

        /// <summary>
        /// 伝達先情報を読込む
        /// </summary>
        private void LoadNotifierInformation()
        {
            m_notifierConfiguration = new MMNotifierConfiguration(ref App.g_log);
            try
            {
                // As with the server settings, a missing notifier folder leaves the initial
                // FolderPath in place.
                if (Directory.Exists(m_managerConfiguration.ManagerData.SpaceInfo.NotifierConfigurationFolder))
                {
                    m_notifierConfiguration.FolderPath = m_managerConfiguration.ManagerData.SpaceInfo.NotifierConfigurationFolder;
                }

                m_notifierConfiguration.ReadSettings();

            }
            catch (Exception ex)
            {
                App.g_log.Write(LogLevel.INFO, "<Error> MMNotifierConfiguration failed loading." + ex.Message, "ManagerMain::LoadNotifierInformation");
                MessageBox.Show("通知設定の取得に失敗しました。初期状態で起動します。", "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                m_notifierConfiguration = new MMNotifierConfiguration(ref App.g_log);
            }
        }

        /// <summary>
        /// ファイルチェンジ時のハンドリングメソッド
        /// </summary>

        private void ResultFileChanged(Object sender, FileCheckerEventArgs e)
        {
            // Handles one change event. watchdog.result updates the watchdog view; any other file
            // is treated as an action result, filtered for repeats, validated against the server
            // settings, given a type and direction, drawn, and then used to update the tray.
            App.g_log.Write(LogLevel.DEBUG, String.Format("Start analyzing result:{0}", e.ChangedFilePath), "ManagerMain::ResultFileChanged");

            // 異なるThreadでFileSystemWatcherがFileChangedを検知する瞬間に、使用者が書き込みを行っている場合がある。
            // そのためファイルをオープンしようとしても失敗する。何度かファイルを開くことを試みる。
            System.Threading.Thread.Sleep(50);
            WatchdogResultGeneral watchResultGeneral = null;
            ResultGeneral actionResultGeneral = null;


            // The file name is lowercased before comparing, so WATCHDOG.RESULT also matches; the
            // directory is not checked.
            if (Path.GetFileName(e.ChangedFilePath).ToLower() == "watchdog.result")
            {   // Watchdogの結果ファイルの場合

                // resultファイルの読出し。
                watchResultGeneral = ReadWatchdogResultFile(e.ChangedFilePath);
                // A read is tried up to four times. With the initial 50 ms wait and 20 ms before
                // each retry, the handler waits about 110 ms in all before giving up; a null from
                // ReadWatchdogResultFile means either an exception or no result.
                if (watchResultGeneral == null)
                {
                    System.Threading.Thread.Sleep(20);
                    App.g_log.Write(LogLevel.INFO, "retry watchdog result reading (1)", "ManagerMain::ResultFileChanged");
                    watchResultGeneral = ReadWatchdogResultFile(e.ChangedFilePath);
                }
                if (watchResultGeneral == null)
                {
                    System.Threading.Thread.Sleep(20);
                    App.g_log.Write(LogLevel.INFO, "retry watchdog result reading (2)", "ManagerMain::ResultFileChanged");
                    watchResultGeneral = ReadWatchdogResultFile(e.ChangedFilePath);
                }
                if (watchResultGeneral == null)
                {
                    System.Threading.Thread.Sleep(20);
                    App.g_log.Write(LogLevel.INFO, "retry watchdog result reading (3)", "ManagerMain::ResultFileChanged");
                    watchResultGeneral = ReadWatchdogResultFile(e.ChangedFilePath);
                }
                if (watchResultGeneral == null)
                {
                    App.g_log.Write(LogLevel.INFO, String.Format("watchdog result reading failed.({0})", e.ChangedFilePath), "ManagerMain::ResultFileChanged");
                    return;
                }
                // resultファイルを読まれたかどうか
                if (watchResultGeneral.LastUpdate == m_lastReadedWatchdogResultLastupdate)
                {
                    App.g_log.Write(LogLevel.DEBUG, "Skip watch result reading. Same file, same update time.", "ManagerMain::ResultFileChanged");
                    return;
                }
                // Recorded only after a successful read, so a failed read does not block the next
                // event. The stamp inside the file decides whether a change is new, so several
                // events for one write are drawn once.
                m_lastReadedWatchdogResultLastupdate = watchResultGeneral.LastUpdate;
                // watchdogresult 画面への反映処理
                m_MainWindow.WatchDogResultChanged(watchResultGeneral, true);
            }
            else
            {   // Watchdog結果以外のファイルの場合

                // resultファイルの読出し。
                if (m_watchActionResult == false)
                {
                    // Dropped before reading, so the last-read stamp and path stay unchanged.
                    return;
                }

                Console.WriteLine(e.ChangedFilePath);
                actionResultGeneral = ReadResultFile(e.ChangedFilePath);
                // Same four-try read as for watchdog.result.
                if (actionResultGeneral == null)
                {
                    System.Threading.Thread.Sleep(20);
                    App.g_log.Write(LogLevel.INFO, "retry result reading (1)", "ManagerMain::ResultFileChanged");
                    actionResultGeneral = ReadResultFile(e.ChangedFilePath);
                }
                if (actionResultGeneral == null)
                {
                    System.Threading.Thread.Sleep(20);
                    App.g_log.Write(LogLevel.INFO, "retry result reading (2)", "ManagerMain::ResultFileChanged");
                    actionResultGeneral = ReadResultFile(e.ChangedFilePath);
                }
                if (actionResultGeneral == null)
                {
                    System.Threading.Thread.Sleep(20);
                    App.g_log.Write(LogLevel.INFO, "retry result reading (3)", "ManagerMain::ResultFileChanged");
                    actionResultGeneral = ReadResultFile(e.ChangedFilePath);
                }
                if (actionResultGeneral == null)
                {
                    App.g_log.Write(LogLevel.INFO, "result reading failed.", "ManagerMain::ResultFileChanged");
                    return;
                }
                // 同じファイルで最終更新が昔の場合
                if (m_lastReadedActionResultLastUpdate == actionResultGeneral.LastUpdate &&
                    m_lastReadedActionResultFilePath == e.ChangedFilePath)
                {   // && 以降 監視todir対策
                    // Skipped only when both the stamp and the path match the last processed file;
                    // another file with the same stamp is still processed.
                    App.g_log.Write(LogLevel.DEBUG, String.Format("Skip action result reading. Same file, same update time. name:{0} result:{1} lastupdate:{2}",
                        actionResultGeneral.ActionName, actionResultGeneral.Response.ToString(), actionResultGeneral.LastUpdate.ToString("yyyy/MM/dd HH:mm:ss.fff")), "ManagerMain::ResultFileChanged");
                    return;
                }
                // 結果ファイルの更新時間を記録
                m_lastReadedActionResultLastUpdate = actionResultGeneral.LastUpdate;
                // resultファイルのパスを記録
                m_lastReadedActionResultFilePath = e.ChangedFilePath;


                // result.validateチェック無効ならば、表示しない
                if (CheckResultValidation(actionResultGeneral) == false)
                {
                    // Returns when the server or action is unknown or the action is Invalid; the
                    // stamp and path were already recorded, so a repeat event for this file is
                    // skipped too.
                    return;
                }
                // Below, type and direction are filled in before the window draws the result. That
                // step runs after CheckResultValidation, which may have replaced ServerName with
                // the matching dictionary key, so its case-sensitive ContainsKey lookup finds the
                // server.
                App.g_log.Write(LogLevel.INFO, String.Format("Start action result drawing. name:{0} result:{1} lastupdate:{2}",
                    actionResultGeneral.ActionName, actionResultGeneral.Response.ToString(), actionResultGeneral.LastUpdate.ToString("yyyy/MM/dd HH:mm:ss.fff")), "ManagerMain::ResultFileChanged");

                // resultにアクションタイプを設定する
                this.GetActionTypeAndDirectionFromResult(ref actionResultGeneral);


                // 結果画面表示処理
                m_MainWindow.ResultFileChanged(actionResultGeneral, true);

                // Notification depends on the notifier settings and this response, while the alert
                // flag looks at every configured server, not just the one in this result.
                Boolean notifyNeedFromResponseResult = JudgeNotifiedNeeds(actionResultGeneral);
                Boolean isAlertResult = JudgeAlertResult(actionResultGeneral);

                // タスクトレイを表示して、監視状態の表示を変更
                // アラート中の場合は、アラートの表示とする
                m_TaskTrayIcon.TryShowTaskTrayWindowFromOtherThread(notifyNeedFromResponseResult);
                // Set after every drawn action result: ALERT while any server is in alert mode,
                // NORMAL otherwise, replacing the status shown before.
                m_TaskTrayIcon.ChangeTaskTrayStatus(isAlertResult == true ? TaskTrayIcon.TaskTrayStatus.ALERT : TaskTrayIcon.TaskTrayStatus.NORMAL);

            }

            // Reached only when no earlier return was taken.
            App.g_log.Write(LogLevel.DEBUG, "Exit analyzing.", "ManagerMain::ResultFileChanged");
        }
        /// <summary>
        /// ResultFileChangedイベント内で行うwatchdog.resultの読み込みと整形
        /// </summary>
        private WatchdogResultGeneral ReadWatchdogResultFile(String filePath)
        {
            // WatchdogResult reads by folder, so the directory of the changed path is used;
            // exceptions become null so the caller can retry.
            WatchdogResult watchResult = new WatchdogResult();
            try
            {
                watchResult.FolderPath = Path.GetDirectoryName(filePath);
                return watchResult.ReadResult();
            }
            catch (Exception ex)
            {
                App.g_log.Write(LogLevel.INFO, String.Format("<Error> {0}", ex.Message), "ManagerMain::ReadWatchdogResultFile");
                return null;
            }
        }

        /// <summary>
        /// ResultFileChangedイベント内で行う結果ファイルの読み込みと整形
        /// </summary>
        private ResultGeneral ReadResultFile(String filePath)
        {
            // Exceptions are logged and turned into null, which the caller counts as a failed
            // attempt and retries.
            ActionResult result = new ActionResult();
            try
            {
                return result.ReadResult(filePath);
            }
            catch (Exception ex)
            {
                App.g_log.Write(LogLevel.INFO, String.Format("<Error> {0}", ex.Message), "ManagerMain::ReadResultFile");
                return null;
            }
        }

        /// <summary>
        /// アクションのValidity状態を読む。
        /// </summary>
        private Boolean CheckResultValidation(ResultGeneral result)
        {
            // Returns true only when the server is configured and an action with exactly the same
            // name exists and is not Invalid; an unknown server, an unknown action or any
            // exception gives false.
            try
            {
                //result.ServerNameが半角小文字の場合、大文字の物と同じものにするようにする。
                foreach (String key in m_serverConfiguration.ServerInfo.Keys)
                {
                    // Case-insensitive match; on a hit ServerName on the passed result is
                    // overwritten with the stored key, so web01 becomes WEB01, and the first
                    // matching key wins.
                    if (key.ToUpper() == result.ServerName.ToUpper())
                    {
                        result.ServerName = key;
                        break;
                    }
                }
                // After that step this exact-key test fails only when no key matched, ignoring
                // case.
                if (m_serverConfiguration.ServerInfo.Keys.Contains(result.ServerName) == false)
                {
                    return false;
                }

                MMTargetServer server = m_serverConfiguration.ServerInfo[result.ServerName];


                // Locks the list's SyncRoot while iterating, the same object
                // GetActionTypeAndDirectionFromResult locks.
                lock (server.ActionList.SyncRoot)
                {
                    foreach (MMAction action in server.ActionList)
                    {
                        // アクション名を大文字小文字、スペルが同じだったらValidityを返す。
                        if (action.Name == result.ActionName)
                        {
                            // Action names are compared with ==, which is case-sensitive, unlike
                            // the lookup in GetActionTypeAndDirectionFromResult; the first equal
                            // name decides the result.
                            if (action.Validity == ActionValidity.Invalid)
                            {
                                return false;
                            }
                            return true;
                        }
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                App.g_log.Write(LogLevel.INFO, String.Format("<Error> result validation failed. Return:False {0}", ex.Message), "MainWindow::CheckResultValidation");
                return false;
            }
        }
        /// <summary>
        /// アクションの種別を取得
        /// </summary>
        private void GetActionTypeAndDirectionFromResult(ref ResultGeneral result)
        {
            // If the server or action is not found, ActionType and ActionDirection keep the values
            // the reader set; otherwise the first action whose name matches, ignoring case,
            // supplies both.
            if (m_serverConfiguration.ServerInfo.ContainsKey(result.ServerName) == true)
            {
                lock (m_serverConfiguration.ServerInfo[result.ServerName].ActionList.SyncRoot)
                {
                    foreach (MMAction action in m_serverConfiguration.ServerInfo[result.ServerName].ActionList)
                    {
                        if (action.Name.ToUpper() == result.ActionName.ToUpper())
                        {
                            result.ActionType = action.Type;
                            result.ActionDirection = action.Direction;
                            break;
                        }
                    }
                }
            }
            App.g_log.Write(LogLevel.DEBUG, "Received type of result is " + result.ActionType.ToString() + ".", "ManagerMain::GetActionTypeFromResult");
        }

        /// <summary>
        /// 通知判定
        /// </summary>
        private Boolean JudgeNotifiedNeeds(ResultGeneral result)
        {
            Boolean notifyNeedFromResponseResult = false;
            // Checks run in order and the first match decides. Balloons off gives false for every
            // response. Otherwise CompleteFailure, Recovery, RecoveryFailure and NotificationOnly
            // notify at any level, Failure notifies at level 1, and level 2 notifies for every
            // response. Level 0 with Failure gives false; level 1 with Failure gives true.
            if (m_notifierConfiguration.NotifierSetting.BalloonEnabled == MMBalloonStatus.NO)
            {// バルーン機能が利用不能ならば
                notifyNeedFromResponseResult = false;
            }
            else if (result.Response == ActionResultType.CompleteFailure ||
                    result.Response == ActionResultType.Recovery ||
                    result.Response == ActionResultType.RecoveryFailure ||
                     result.Response == ActionResultType.NotificationOnly)
            {// 回復系ならば。
                notifyNeedFromResponseResult = true;
            }
            else if (m_notifierConfiguration.NotifierSetting.Level == 1 &&
                     result.Response == ActionResultType.Failure)
            {// 障害通知レベル、障害を通知に、対象result振り分けたならば。
                notifyNeedFromResponseResult = true;
            }
            else if (m_notifierConfiguration.NotifierSetting.Level == 2)
            {// すべての通知レベル
                notifyNeedFromResponseResult = true;
            }
            return notifyNeedFromResponseResult;
        }
        /// <summary>
        /// アラート判定
        /// </summary>
        private Boolean JudgeAlertResult(ResultGeneral result)
        {
            Boolean isAlertResult = false;

            // Locks the ServerInfo dictionary itself and reports an alert as soon as any server's
            // alert status has AlertMode set; an empty dictionary gives false.
            lock (m_serverConfiguration.ServerInfo)
            {
                foreach (MMTargetServer server in m_serverConfiguration.ServerInfo.Values)
                {
                    if (ManagerGlobal.GetAlertStatus(server).AlertMode == true)
                    {
                        isAlertResult = true;
                        break;
                    }
                }
            }
            return isAlertResult;
        }

        /// <summary>
        /// 監視サービスの状態をタスクトレイに表示する
        /// </summary>
        public void AnnounceWatchdogServiceStatusToTaskTray()
        {
            // Three outcomes: a running service with watchdog control On shows NORMAL, a running
            // service otherwise shows INITIALIZING, and any other service state shows
            // SERVICE_STOP.
            if (App.g_ManagerMain.ServiceController.GetStatus() == ServiceControllerStatus.Running)
            {
                m_TaskTrayIcon.ChangeTaskTrayStatus(m_serverConfiguration.WatchdogService.Control == (int)MMWatchdogService.WatchdogControl.On ?
                    TaskTrayIcon.TaskTrayStatus.NORMAL : TaskTrayIcon.TaskTrayStatus.INITIALIZING);
            }
            else
            {// そもそも監視サービスが動いていない
                m_TaskTrayIcon.ChangeTaskTrayStatus(TaskTrayIcon.TaskTrayStatus.SERVICE_STOP);
            }
        }

        /// <summary>
        /// 監視対象の状態をタスクトレイに表示する
        /// </summary>
        public void AnnounceTargetServerInformationToTaskTray()
        {
            //ターゲットサーバーかサービス状態が変わったときは、バルーン出さないようにする
            m_TaskTrayIcon.TryShowTaskTrayWindow(false);

            // Same mapping as AnnounceWatchdogServiceStatusToTaskTray, applied after the tray
            // window call with false.
            TaskTrayIcon.TaskTrayStatus statusForInformingMonitoring =
                (App.g_ManagerMain.ServiceController.GetStatus() == ServiceControllerStatus.Running ?
                   m_serverConfiguration.WatchdogService.Control == (int)MMWatchdogService.WatchdogControl.On ?
                       TaskTrayIcon.TaskTrayStatus.NORMAL : TaskTrayIcon.TaskTrayStatus.INITIALIZING
                   : TaskTrayIcon.TaskTrayStatus.SERVICE_STOP);
            m_TaskTrayIcon.ChangeTaskTrayStatus(statusForInformingMonitoring);
        }


        /// <summary>
        /// サーバーフォルダの下に存在するCustomDLLリストを取得する
        /// サブフォルダ名はactionとする。
        /// </summary>
        public List<String> GetCustomDllList(CutomDLLType type)
        {
            // Returns bare file names of .dll files in the action or recovery subfolder. The base
            // is the server configuration folder when it exists, otherwise the default under
            // common application data; type Recovery with an existing D:\cfg lists D:\cfg\recovery
            // and returns names such as x.dll.
            App.g_log.Write(LogLevel.DEBUG, "Start GetCustomDllList. type=" + type.ToString(), "ManagerMain::GetCustomDllList");

            List<String> dllList = new List<string>();

            try
            {
                // 文字列だけ作成
                String dirPath = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), @"Vendor\ZennoTo");

                // サーバー構成情報が無いか、パスがExistsしなければ、読み込み失敗している
                if (Directory.Exists(m_managerConfiguration.ManagerData.SpaceInfo.ServerConfigurationFolder))
                {
                    dirPath = m_managerConfiguration.ManagerData.SpaceInfo.ServerConfigurationFolder;
                }

                App.g_log.Write(LogLevel.DEBUG, "Dir:" + dirPath, "ManagerMain::GetCustomDllList");

                if (type == CutomDLLType.Action)
                {
                    dirPath = Path.Combine(dirPath, "action");
                }
                else
                {
                    dirPath = Path.Combine(dirPath, "recovery");
                }

                // A missing subfolder or any exception leaves the list empty rather than null.
                if (Directory.Exists(dirPath) == true)
                {
                    String[] dlls = Directory.GetFiles(dirPath, "*.dll");
                    foreach (String dll in dlls)
                    {
                        dllList.Add(Path.GetFileName(dll));
                        App.g_log.Write(LogLevel.DEBUG, "Dll : " + Path.GetFileName(dll), "ManagerMain::GetCustomDllList");
                    }
                }
            }
            catch (Exception ex)
            {
                App.g_log.Write(LogLevel.INFO, String.Format("<Error> Searching dll failed. type:{0} {1}", type.ToString(), ex.Message), "ManagerMain:GetCustomDllList");
            }
            return dllList;
        }
        public void ExitApplication()
        {
            //落ちても終了できるtry設定
            try
            {
                App.g_log.Write(LogLevel.INFO, String.Format("Exit application start."), "ManagerMain:ExitApplication");

                // Window properties are saved before the window is closed, and each reference is
                // cleared once it has been released.
                if (m_MainWindow != null)
                {
                    m_MainWindow.SaveMainWindowProperty();
                    m_MainWindow.Close();
                    m_MainWindow = null;
                }
                if (m_TaskTrayIcon != null)
                {
                    m_TaskTrayIcon.Dispose();
                    m_TaskTrayIcon = null;
                }
                // ReleaseMutex throws when the calling thread does not own the mutex; the catch
                // below still ends the process.
                if (App.g_mutex != null)
                {
                    App.g_mutex.ReleaseMutex();
                }

                App.g_log.Write(LogLevel.INFO, String.Format("ZennoTo:Manager application exit."), "App:Application_Exit");

                // Exit(0) runs on both the normal and the failure path, so the process ends even
                // when cleanup throws.
                Environment.Exit(0);
            }
            catch
            {
                Environment.Exit(0);
            }
        }


        /// <summary>
        /// 管理マネージャーサーバー情報の画像を取得する
        /// </summary>
        public BitmapImage GetBitmapImageFromPictureInfo(MManagerServerPicture serverPicture)
        {
            BitmapImage resultPicture = null;

            // Selection pictures come from the built-in set by number; any other type loads from
            // PicturePath and gives null when that file does not exist, so callers have to accept
            // null.
            if (serverPicture.Type == MManagerServerPicture.PictureType.Selection)
            {
                resultPicture = GetBitmapImageFromPictureNumber(serverPicture.PictureNumber);
            }
            else
            {
                if (File.Exists(serverPicture.PicturePath) == true)
                {
                    resultPicture = new BitmapImage(new Uri(serverPicture.PicturePath));
                }
            }
            return resultPicture;
        }

        /// <summary>
        /// // ServerPictureNumberに対して画像を変更取得する
        /// </summary>
        public BitmapImage GetBitmapImageFromPictureNumber(Int32 pictureNumber)
        {
            try
            {
                // Unknown numbers and any exception while creating the image fall back to
                // server1.png, so this method never hands back null.
                switch (pictureNumber)
                {
                    case (int)MManagerServerPicture.MManagerPictureList.SERVER1:
                        return new BitmapImage(new Uri("/Images/Servers/server1.png", UriKind.Relative));
                    case (int)MManagerServerPicture.MManagerPictureList.SERVER_WEB:
                        return new BitmapImage(new Uri("/Images/Servers/server_web.png", UriKind.Relative));
                    case (int)MManagerServerPicture.MManagerPictureList.SERVER_DB:
                        return new BitmapImage(new Uri("/Images/Servers/server_db.png", UriKind.Relative));
                    case (int)MManagerServerPicture.MManagerPictureList.SERVER_WEB_DB:
                        return new BitmapImage(new Uri("/Images/Servers/server_webdb.png", UriKind.Relative));
                    case (int)MManagerServerPicture.MManagerPictureList.MAIL_SERVER:
                        return new BitmapImage(new Uri("/Images/Servers/mail_server.png", UriKind.Relative));
                    case (int)MManagerServerPicture.MManagerPictureList.SERVER_DOCUMENT:
                        return new BitmapImage(new Uri("/Images/Servers/server_document.png", UriKind.Relative));
                    case (int)MManagerServerPicture.MManagerPictureList.PRINTER_NETWORK:
                        return new BitmapImage(new Uri("/Images/Servers/printer_network.png", UriKind.Relative));
                    case (int)MManagerServerPicture.MManagerPictureList.WORKSTATION:
                        return new BitmapImage(new Uri("/Images/Servers/workstation.png", UriKind.Relative));
                    case (int)MManagerServerPicture.MManagerPictureList.WORKSTATION2:
                        return new BitmapImage(new Uri("/Images/Servers/workstation2.png", UriKind.Relative));
                    case (int)MManagerServerPicture.MManagerPictureList.LAPTOP:
                        return new BitmapImage(new Uri("/Images/Servers/laptop.png", UriKind.Relative));
                    case (int)MManagerServerPicture.MManagerPictureList.LAPTOP2:
                        return new BitmapImage(new Uri("/Images/Servers/laptop2.png", UriKind.Relative));
                    default:
                        return new BitmapImage(new Uri("/Images/Servers/server1.png", UriKind.Relative));
                }
            }
            catch
            {
                return new BitmapImage(new Uri("/Images/Servers/server1.png", UriKind.Relative));
            }
        }
        
        /// <summary>
        /// サービスを起動。
        /// </summary>
        public void StartWatchdogService()
        {
            try
            {
                // A new controller is created for each call instead of using the public
                // ServiceController field. A failure is logged; the caller reads the service's
                // status afterwards.
                WatchdogServiceController ctrl = new WatchdogServiceController();
                ctrl.Start();
            }
            catch (Exception ex)
            {
                App.g_log.Write(LogLevel.ALWAYS, "<Error> Starting the watchdog service failed. " + ex.Message, "ManagerMain::StartWatchdogService");
            }
        }

        /// <summary>
        /// サービスを停止
        /// </summary>
        public void StopWatchdogService()
        {
            try
            {
                // As with start, a failure is logged.
                WatchdogServiceController ctrl = new WatchdogServiceController();
                ctrl.Stop();
            }
            catch (Exception ex)
            {
                App.g_log.Write(LogLevel.ALWAYS, "<Error> Stopping the watchdog service failed. " + ex.Message, "ManagerMain::StopWatchdogService");
            }
        }
    }
}
