/*
 * Watches one folder for *.result files being created or written and turns each such file-system
 * event into a FileChanged event that carries the file's full path. The constructor stores the
 * folder, creates it when it is absent and wires the watcher, but events flow only after
 * StartWatching sets EnableRaisingEvents; StopWatching turns them off again. The shared handler
 * drops other change types, throttles repeated events for watchdog.result, logs, and raises
 * FileChanged, catching and logging any exception so none leaves the watcher callback.
 */
using System;
using System.IO;
using System.Reflection;

namespace ZennoTo
{
    /// <summary>
    /// トリガーファイル変更イベント定義
    /// </summary>
    public class FileCheckerEventArgs
    {
        /// <summary>
        /// Set from FileSystemEventArgs.FullPath, so it holds the watched folder joined with the
        /// file name.
        /// </summary>
        public string ChangedFilePath;
    }

    /// <summary>
    /// 監視ファイルに変更があった場合に発生するイベント
    /// </summary>
    public class FileChecker
    {
        /// <summary>
        /// 監視ファイル変更イベントハンドラ定義
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void FileCheckerEventHandler(object sender, FileCheckerEventArgs e);

        /// <summary>
        /// Time of the last accepted watchdog.result event. It starts at construction time, so such
        /// an event arriving within 100 ms of creating the object is dropped as well.
        /// </summary>
        private DateTime m_prevtime = DateTime.Now;

        /// <summary>
        /// 監視ファイル変更イベント
        /// </summary>
        public event FileCheckerEventHandler FileChanged;
        /// <summary>
        /// 監視中のファイルシステムオブジェクト
        /// </summary>
        private FileSystemWatcher m_fsWatcher;
        /// <summary>
        /// 監視対象フォルダパス
        /// </summary>
        private string m_targetFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="folderPath">監視対象フォルダパス</param>
        public FileChecker(string folderPath)
        {
            // Overwrites the field initializer's default before InitializeFileChecker reads it, so
            // this assignment must come first.
            this.m_targetFolder = folderPath;
            this.InitializeFileChecker();
            MonitoringManager.App.g_log.Write(1,
                                 string.Format("Initialized FileChecker. target:{0}", folderPath),
                                 "FileChecker::FileChecker");
        }

        /// <summary>
        /// FileCheckerEventHandlerイベント発生
        /// </summary>
        /// <param name="e"></param>
        private void RaiseCheckerEvent(FileCheckerEventArgs e)
        {
            // Subscribers run synchronously on the thread that delivered the watcher event.
            this.FileChanged(this, e);
        }

        /// <summary>
        /// ファイルシステム監視オブジェクト初期化処理
        /// </summary>
        private void InitializeFileChecker()
        {
            // 監視オブジェクトのインスタンス化
            this.m_fsWatcher = new FileSystemWatcher();
            // 監視フォルダが存在しない場合は、新規作成
            if (!Directory.Exists(this.m_targetFolder))
            {
                // The folder must exist before Path is assigned, because the
                // FileSystemWatcher.Path setter rejects a directory that does not exist.
                Directory.CreateDirectory(this.m_targetFolder);
            }
            // 監視フォルダパス設定
            this.m_fsWatcher.Path = this.m_targetFolder;
            // 監視対象拡張子設定
            this.m_fsWatcher.Filter = "*.result";
            // mtime監視設定
            this.m_fsWatcher.NotifyFilter = NotifyFilters.LastWrite;
            // 修正時のハンドラ定義
            this.m_fsWatcher.Changed += new FileSystemEventHandler(fswatcher_Changed);
            // 作成時のハンドラ定義
            this.m_fsWatcher.Created += new FileSystemEventHandler(fswatcher_Changed);
        }

        /// <summary>
        /// 監視開始
        /// </summary>
        public void StartWatching()
        {

            // Returns early when there is no watcher or it is already enabled, so a second call
            // changes nothing.
            if (this.m_fsWatcher == null)
            {
                return;
            }

            if (this.m_fsWatcher.EnableRaisingEvents)
            {
                return;
            }

            this.m_fsWatcher.EnableRaisingEvents = true;

            return;
        }

        /// <summary>
        /// 監視終了
        /// </summary>
        public void StopWatching()
        {

            if (this.m_fsWatcher == null)
            {
                return;
            }
            // Mirrors StartWatching and returns early when events are already off.
            if (!this.m_fsWatcher.EnableRaisingEvents)
            {
                return;
            }

            this.m_fsWatcher.EnableRaisingEvents = false;

            return;
        }

        /// <summary>
        /// 修正あるいは作成された時の処理を行う。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void fswatcher_Changed(object sender, FileSystemEventArgs e)
        {
            try
            {
                // Both Changed and Created are routed to this handler, and any other change type
                // is ignored.
                if (e.ChangeType != WatcherChangeTypes.Changed &&
                    e.ChangeType != WatcherChangeTypes.Created)
                {
                    return;
                }

                DateTime now = DateTime.Now;
                // Only watchdog.result is throttled, and it is matched case-insensitively through
                // ToLower; other .result files raise an event every time. m_prevtime moves only
                // when an event is accepted. If the last accepted event is long past, events at 0,
                // 60 and 120 ms give this result: 0 is accepted, 60 is dropped because 60 < 100,
                // and 120 is accepted because 120 ≥ 100 since the accepted one.
                if (e.Name.ToLower() == "watchdog.result")
                {
                    if ((now - m_prevtime) < TimeSpan.FromMilliseconds(100.0))
                    {
                        // 100ms以内のwatchdogChangeEventは無視する
                        MonitoringManager.App.g_log.Write(2, "Path ChangedEvent of watchdog.result(in 100ms).", "FileChecker::fswatcher_Changed");
                        return;
                    }
                    else
                    {
                        m_prevtime = now;
                    }
                }

                MonitoringManager.App.g_log.Write(3, "fswatcher_Changed.", "FileChecker::fswatcher_Changed");

                FileCheckerEventArgs fce = new FileCheckerEventArgs();
                fce.ChangedFilePath = e.FullPath;

                //Raising ファイル変更通知Event
                this.RaiseCheckerEvent(fce);
            }
            catch (Exception ex)
            {
                // Any failure, including one thrown by a subscriber, is logged at level 1 with its
                // message and not rethrown.
                MonitoringManager.App.g_log.Write(1,
                                     string.Format("<Error> Raising checker event failed.{0}", ex.Message),
                                     "FileChecker::fswatcher_Changed");
            }
        }
    }
}
