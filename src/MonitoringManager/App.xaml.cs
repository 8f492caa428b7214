/*
 * Handles startup, shutdown and crash handling for the monitoring manager. If the first
 * command-line argument matches one of two fixed tokens, it starts or stops the watchdog service
 * through the shared ManagerMain and exits without opening any window. Otherwise it uses a named
 * global mutex so that only one instance runs. It then loads the log config from beside the
 * executable if present, logs the start and version, and starts monitoring. Unhandled exceptions
 * from the AppDomain or the dispatcher show a dialog, are logged, and shut the application down.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using ElneBex;
using ZennoTo.MonitoringManager.Global;
using System.Reflection;
using System.IO;

namespace ZennoTo.MonitoringManager
{
	/// <summary>
	/// App.xaml の相互作用ロジック
	/// </summary>
	public partial class App : Application
	{
		/// <summary>
		/// Process-wide logger; its settings are replaced by ReadConfig at startup only when the
		/// config file exists.
		/// </summary>
		public static Log g_log = new Log("Global\\{55AA62B2-8F2A-4370-8D3A-BD7B47C6F71E}");
		/// <summary>
		/// One shared instance serves both the service start/stop commands and normal monitoring.
		/// </summary>
		public static ManagerMain g_ManagerMain = new ManagerMain();

		// for mutex.
		public static System.Threading.Mutex g_mutex = null;

		// service start/stop command line option
		public static string SERVICE_START_ARGUMENT = "{89E50A3E-7E3F-45FD-BB80-01DD34D19213}";
		/// <summary>
		/// Both tokens are compared with e.Args[0] by exact string equality; a first argument
		/// matching neither still leads to exit without monitoring.
		/// </summary>
		public static string SERVICE_STOP_ARGUMENT = "{B72D24DB-5CBA-449F-A794-AF624AEF2E65}";

		private void Application_Startup(object sender, StartupEventArgs e)
		{
			// init unhandled exception handler
			AppDomain.CurrentDomain.UnhandledException += this.CurrentDomain_UnhandledException;

			// stop/start service by command line option
			if (e.Args.Length > 0)
			{
				// Exceptions from the service call are swallowed and finally exits with code 0, so
				// the exit code is the same whether the call worked or not.
				try
				{
					if (e.Args[0] == SERVICE_START_ARGUMENT)
					{
						// all operations are failed. ignored.
						g_ManagerMain.StartWatchdogService();
					}
					else if (e.Args[0] == SERVICE_STOP_ARGUMENT)
					{
						// all operations are failed. ignored.
						g_ManagerMain.StopWatchdogService();
					}
				}
				catch {}
				finally
				{
					// Environment.Exit ends the process here, so neither the return nor the mutex
					// and monitoring path runs when arguments are given.
					Environment.Exit(0);
				}
				return;
			}

			try
			{
				bool bOwnsMutex = false;

				// アプリケーションが起動しているかチェック
				g_mutex = new System.Threading.Mutex(false, "Global\\{12402E67-9BBC-4AC5-96C8-8E65435FFCFE}");

				// A timeout of 0 tests without blocking: true means this process now owns the
				// mutex, false means another instance holds it.
				bOwnsMutex = g_mutex.WaitOne(0, false);
				if (bOwnsMutex)
				{
					// 設定ファイルの読み込み
					string fileName = String.Empty;
					// The file is looked up next to the executing assembly rather than in the
					// working directory.
					fileName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "mmanager_log.conf");
					if (File.Exists(fileName)) g_log.ReadConfig(fileName);

					g_log.Write(LogLevel.ALWAYS, "ZennoTo:Manager application start.", "App::Application_Startup");
					g_log.WriteVersion();

					// 監視開始
					g_ManagerMain.StartMonitoringManager();
				}
				else
				{
					g_log.Write(LogLevel.ALWAYS, String.Format("Manager application is already running." , "App::Application_Startup"));

					MessageBox.Show(@"ZennoTo 監視マネージャーは既に起動しています。", "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Information);
					Environment.Exit(0);
				}
			}
			catch
			{
				// Any exception from mutex creation, config reading or starting monitoring ends
				// here, and the process exits with code 0.
				MessageBox.Show(@"ZennoTo 監視マネージャーが起動できませんでした。", "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Exclamation);
				Environment.Exit(0);
			}
		}

		private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			// ExceptionObject is not always an Exception; in that case the dialog and the log get
			// an empty message.
			Exception ex = e.ExceptionObject as Exception;
			string strMsg = String.Empty;
			if (ex != null) strMsg = ex.Message;

			MessageBox.Show(String.Format("{0}\r\n\r\n{1}", "プログラムを終了します。", strMsg), "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Exclamation);

			// write to trace file
			if (ex != null) strMsg = ex.ToString();
			// The log gets ex.ToString(), which includes the stack trace, while the dialog above
			// showed only Message.
			g_log.Write(LogLevel.ALWAYS, String.Format("<Error> Manager application forced exit.:{0}", strMsg) , "App::CurrentDomain_UnhandledException");

			Shutdown();
		}

		private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
		{
			// Unlike the AppDomain handler, both the dialog and the log get only the exception's
			// Message here.
			MessageBox.Show(String.Format("{0}\r\n\r\n{1}", "プログラムを終了します。", e.Exception.Message), "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Exclamation);

			// write to trace file
			g_log.Write(LogLevel.ALWAYS, String.Format("<Error> Manager application forced exit.:{0}", e.Exception.Message) , "App::Application_DispatcherUnhandledException");

			Shutdown();
		}

		private void Application_Exit(object sender, ExitEventArgs e)
		{
			g_log.Write(LogLevel.ALWAYS, String.Format("ZennoTo:Manager application exit.", "App:Application_Exit"));

			// The mutex is released only if one was created during startup.
			if (g_mutex != null) g_mutex.ReleaseMutex();
		}
	}
}
