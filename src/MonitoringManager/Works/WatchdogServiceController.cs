/*
 * Finds the installed service named WatchdogService when constructed and keeps its controller for
 * starting, stopping and status queries. Start, Stop and RefleshServiceController use the stored
 * controller directly, so they require the service to have been found. ControlServiceWithAdmin
 * instead relaunches the running executable with elevation. Both status methods report Running
 * when the service is absent.
 */
using System.ServiceProcess;
using System.Reflection;
using System.Diagnostics;

namespace ZennoTo.MonitoringManager.Works
{
    /// <summary>
    /// WatchdogServiceを操作するためのクラス
    /// </summary>
    public class WatchdogServiceController
    {
        /// <summary>
        /// WatchdogServiceを操作するためのServiceControllerクラスのオブジェクト
        /// </summary>
        private ServiceController m_ServiceController = null;

        /// <summary>
        /// この端末にWatchdogServiceが存在するかどうか
        /// </summary>
        public bool ExistServiceOnThisTerminal
        {
            get;
            set;
        }

        /// <summary>
        /// [コンストラクタ] 既定のコンストラクタ
        /// </summary>
        public WatchdogServiceController()
        {
            // GetServices lists the services on the local machine.
            ServiceController[] scs = ServiceController.GetServices();

            foreach (ServiceController sc in scs)
            {
                // The comparison is exact and case-sensitive, and the first match is kept.
                if (sc.ServiceName != "WatchdogService") continue;
                this.m_ServiceController = sc;
                break;
            }
            // The flag is set only here, but its public setter lets callers change it afterwards.
            ExistServiceOnThisTerminal = (this.m_ServiceController != null);
        }

        /// <summary>
        /// Watchdogサービスを開始する
        /// </summary>
        public void Start()
        {
                // Only a Stopped service is started; other states, such as StartPending, are left
                // alone. WaitForStatus has no timeout, so this blocks until the service reaches
                // Running.
                if (this.m_ServiceController.Status == ServiceControllerStatus.Stopped)
                {
                    this.m_ServiceController.Start();
                    this.m_ServiceController.WaitForStatus(ServiceControllerStatus.Running);
                }
        }

        /// <summary>
        /// The "runas" verb with shell execute asks Windows to run the same executable elevated,
        /// passing a start or stop argument. The call then blocks until that process exits.
        /// </summary>
        public void ControlServiceWithAdmin(bool isStart)
        {
            ProcessStartInfo info = new ProcessStartInfo();
            info.FileName = Assembly.GetExecutingAssembly().Location;
            info.UseShellExecute = true;
            info.Verb = "runas";
            info.Arguments = isStart ? App.SERVICE_START_ARGUMENT : App.SERVICE_STOP_ARGUMENT;
            Process ps = Process.Start(info);
            ps.WaitForExit();
        }

        public void RefleshServiceController()
        {
            // ServiceController caches Status, and Refresh reloads it.
            this.m_ServiceController.Refresh();
        }

        /// <summary>
        /// Watchdogサービスを停止する
        /// </summary>
        public void Stop()
        {
            // When CanStop is false nothing happens; otherwise this blocks until the service
            // reports Stopped.
            if(this.m_ServiceController.CanStop)
            {
                this.m_ServiceController.Stop();
                this.m_ServiceController.WaitForStatus(ServiceControllerStatus.Stopped);
            }
        }

        /// <summary>
        /// Refreshes before reading, so it returns the live state, whereas GetStatus returns the
        /// cached value.
        /// </summary>
        public ServiceControllerStatus GetStatusWithReflesh()
        {
            if (ExistServiceOnThisTerminal)
            {
                if (this.m_ServiceController == null)
                {
                    this.m_ServiceController = new ServiceController();
                }
                else
                {
                    this.m_ServiceController.Refresh();
                }
                return this.m_ServiceController.Status;
            }
            else
            {
                // An absent service is reported as Running rather than raising an error.
                return ServiceControllerStatus.Running;
            }
        }

        public ServiceControllerStatus GetStatus()
        {
            if (ExistServiceOnThisTerminal)
            {
                if (this.m_ServiceController == null)
                {
                    this.m_ServiceController = new ServiceController();
                }
                return this.m_ServiceController.Status;
            }
            else
            {
                return ServiceControllerStatus.Running;
            }
        }
    }
}
