/*
 * Shows a pop-up window near the task tray with one status control per monitored server and a
 * summary line, and fades the window in and out. The storyboards come from the window's resources,
 * and their Completed handlers keep Opacity and Visibility in step. The pin toggle, read through
 * buttonPin.IsChecked, decides whether the window fades out on its own. LoadServerInfo rebuilds
 * the server list, resizes and repositions the window, and picks the summary text. Clicking a
 * server control raises CallMainWindow with that server's ID.
 */
namespace ZennoTo.MonitoringManager.TaskTray
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Forms;
	using System.Windows.Input;
	using System.Windows.Media;
	using System.Windows.Media.Animation;
	using System.Windows.Media.Imaging;
	using ZennoTo.MonitoringManager.Configuration;

	/// <summary>
	/// TaskTrayWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class TaskTrayWindow : Window
	{
		#region メンバ
		/// <summary>
		/// メインウインドウ表示イベントハンドラ
		/// </summary>
		/// <param name="ServerID">サーバーID</param>
		public delegate void CallMainWindowEventHandler(int ServerID);
		/// <summary>
		/// メインウインドウ表示イベント
		/// </summary>
		public event CallMainWindowEventHandler CallMainWindow;

		/// <summary>
		/// フェードインストーリーボード
		/// </summary>
		private Storyboard m_fadeInStoryBoard = null;
		/// <summary>
		/// フェードアウトストーリーボード
		/// </summary>
		private Storyboard m_fadeOutStoryBoard = null;

		/// <summary>
		/// サーバー情報リスト
		/// </summary>
		private SortedList<string, MMTargetServer> m_serverInfo;

		/// <summary>
		/// サーバー情報リスト
		/// </summary>
		public SortedList<string, MMTargetServer> ServerInfo
		{
			get { return m_serverInfo; }
			set { m_serverInfo = value; }
		}

		/// <summary>
		/// 電源状態
		/// </summary>
		public bool PowerOn
		{
			// Read by LoadServerInfo to choose the summary text, so set it before that call.
			get;
			set;
		}

		/// <summary>
		/// サービス状態
		/// </summary>
		public bool ServiceRunning
		{
			// Checked before PowerOn in LoadServerInfo, so a stopped service hides every other
			// status.
			get;
			set;
		}
		#endregion

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public TaskTrayWindow()
		{
			InitializeComponent();
			InitializeStoryboard();
			// The window starts fully transparent and collapsed, and StartFadeInStoryboard is what
			// makes it visible.
			this.Opacity = 0;
			this.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// ストーリーボードの初期化
		/// </summary>
		private void InitializeStoryboard()
		{
			// FillBehavior.Stop drops the animated value when a storyboard ends, so Opacity falls
			// back to its base value. Because of this, both Completed handlers set Opacity
			// themselves.
			this.m_fadeOutStoryBoard = (Storyboard)this.TryFindResource("FadeOutStoryboard");
			this.m_fadeOutStoryBoard.Completed += new EventHandler(FadeOutStoryBoard_Completed);
			this.m_fadeOutStoryBoard.FillBehavior = FillBehavior.Stop;

			this.m_fadeInStoryBoard = (Storyboard)this.TryFindResource("FadeInStoryboard");
			// When the fade-in finishes, its handler starts the fade-out unless the window is
			// pinned, so an unpinned pop-up appears and then fades away.
			this.m_fadeInStoryBoard.Completed += new EventHandler(FadeInStoryBoard_Completed);
			this.m_fadeInStoryBoard.FillBehavior = FillBehavior.Stop;
		}

		/// <summary>
		/// フェードアウトストーリーボード完了時の処理
		/// </summary>
		/// <param name="sender">イベント発生元オブジェクト</param>
		/// <param name="e">イベント</param>
		private void FadeOutStoryBoard_Completed(object sender, EventArgs e)
		{
			// Pending Windows Forms messages are processed first. Then the end state of the
			// fade-out is fixed in place, because the animated value has already been dropped.
			System.Windows.Forms.Application.DoEvents();
			this.Opacity = 0;
			this.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// フェードインストーリーボード完了時の処理
		/// </summary>
		/// <param name="sender">イベント発生元オブジェクト</param>
		/// <param name="e">イベント</param>
		private void FadeInStoryBoard_Completed(object sender, EventArgs e)
		{
			this.Opacity = 1;
			// IsChecked is a bool?, and a null value is not equal to false, so an indeterminate
			// pin state also keeps the window up.
			if (this.buttonPin.IsChecked == false)
			{
				this.m_fadeOutStoryBoard.Begin();
			}
		}

		/// <summary>
		/// ウインドウを画面右下に移動
		/// </summary>
		private void SetWindowToBottomRightOfScreen()
		{
			// The window keeps a 10-pixel gap from the right edge and sits on the bottom of the
			// work area, which leaves out the taskbar. For example, a work area 1920 wide and a
			// window 300 wide give Left = 1610.
			this.Left = SystemParameters.WorkArea.Width - this.Width - 10;
			this.Top = SystemParameters.WorkArea.Height - this.Height;
		}

		/// <summary>
		/// マウスダウン時の処理
		/// </summary>
		/// <param name="sender">イベント発生元オブジェクト</param>
		/// <param name="e">イベント</param>
		private void ServerMouseDownEventHandler(Object sender, System.Windows.Input.MouseEventArgs e)
		{
			// The handler is attached only to ServerStatusControl instances in LoadServerInfo.
			// Nothing is raised when there are no subscribers.
			var serverControl = (ServerStatusControl)sender;
			if (serverControl != null && this.CallMainWindow != null)
			{
				this.CallMainWindow(serverControl.ServerID);
			}
		}

		/// <summary>
		/// 監視サーバーの一覧を初期化
		/// </summary>
		/// <param name="serverList">対象サーバーリスト</param>
		/// <param name="managerConfiguration">管理対象サーバー設定</param>
		public void LoadServerInfo(SortedList<string, MMTargetServer> serverList, ManagerConfiguration managerConfiguration)
		{
			// alertCount counts the servers whose control is in alert mode. monitorCount counts
			// the servers that have at least one valid action.
			int alertCount = 0, monitorCount = 0;

			App.g_log.Write(2, "[TaskTray] Start LoadServerInfo.", "TaskTrayWindow::LoadServerInfo");

			var serverControls = new List<ServerStatusControl>();
			foreach (var target in serverList.Values)
			{
				var serverControl = new ServerStatusControl();
				// Each rebuild creates new controls and handlers. The old controls are removed
				// from the panel when its children are cleared below.
				serverControl.MouseLeftButtonDown += new MouseButtonEventHandler(ServerMouseDownEventHandler);
				serverControl.SetValue(DockPanel.DockProperty, Dock.Top);
				serverControl.Margin = new Thickness(2);
				serverControl.ServerID = target.ServerID;
				serverControl.LoadServerStatus(target);
				serverControl.LoadServerPicture(managerConfiguration.GetMManagerServerPicture(target.ServerID));

				if (serverControl.AlertMode)
				{
					alertCount++;
				}
				serverControls.Add(serverControl);

				// The break stops the scan at the first valid action, so each server adds at most
				// one to monitorCount.
				foreach (BaseComponents.MMAction action in target.ActionList)
				{
					if (action.Validity == BaseComponents.ActionValidity.Valid)
					{
						monitorCount++;
						break;
					}
				}
			}

			// The controls are shown with the most recent LastUpdate first.
			var sortedControls = serverControls.OrderByDescending(x => x.LastUpdate);
			this.serverContainerPanel.Children.Clear();
			foreach (var ctrl in sortedControls)
			{
				this.serverContainerPanel.Children.Add(ctrl);
			}

			// The height is 116 pixels plus 64 per server, capped at MaxHeight. For example, 3
			// servers give 308. The window is moved again because its bottom-right anchor depends
			// on Height.
			var height = 116 + 64 * serverList.Values.Count;
			this.Height = height > this.MaxHeight ? this.MaxHeight : height;
			this.SetWindowToBottomRightOfScreen();

			string allStatusText = string.Empty;
			var allStatusColor = Colors.Black;

			// The summary uses the first matching case in this order: service stopped, monitoring
			// off, alerts, monitored count, no servers. With the service running, power on, 2
			// alerts and 5 monitored servers, the red alert message for 2 servers is shown.
			if (this.ServiceRunning == false)
			{
				allStatusText = "Watchdogサービスが停止中です。";
				allStatusColor = Colors.DarkGray;
			}
			else if (this.PowerOn == false)
			{
				allStatusText = "監視停止中です。";
				allStatusColor = Colors.DarkGray;
			}
			else if (alertCount > 0)
			{
				allStatusText = string.Format("{0}台でアラートが発生しています。", alertCount);
				allStatusColor = Colors.Red;
			}
			else if (monitorCount > 0)
			{
				allStatusText = string.Format("{0}台を監視しています。", monitorCount);
			}
			else
			{
				allStatusText = "監視中のサーバーがありません。";
			}

			this.labelAllStatus.Content = allStatusText;
			this.labelAllStatus.Foreground = new SolidColorBrush(allStatusColor);

			App.g_log.Write(2, "[TaskTray] Exit LoadServerInfo.", "TaskTrayWindow::LoadServerInfo");
		}

		/// <summary>
		/// 指定したサーバー情報を表示させるようスクロールする
		/// </summary>
		/// <param name="serverControl">対象サーバーコントロール</param>
		private void ScrollTargetServerInfo(ServerStatusControl serverControl)
		{
			try
			{
				var uiParent = this.scrollServerContainer.Content as UIElement;

				if (uiParent == null)
				{ return; }

				// This finds the control's top-left corner relative to the scroll content, and
				// that Y value becomes the vertical scroll offset. Any failure is logged at level
				// 1 instead of being thrown.
				var transform = serverControl.TransformToVisual(uiParent);
				Point p = transform.Transform(new Point());
				this.scrollServerContainer.ScrollToVerticalOffset(p.Y);
			}
			catch (Exception ex)
			{
				App.g_log.Write(1, ex.Message, "TaskTrayWindow::ScrollTargetServerInfo");
			}
		}

		/// <summary>
		/// マウスカーソルがタスクトレイウインドウに入ってきた場合の処理
		/// </summary>
		/// <param name="sender">送信元オブジェクト</param>
		/// <param name="e">イベント</param>
		private void taskTrayWindow_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			// Both storyboards are stopped so that a hover cancels any fade in progress. Opacity
			// is then set directly, because stopping falls back to the base value.
			this.m_fadeInStoryBoard.Stop();
			this.m_fadeOutStoryBoard.Stop();
			Console.WriteLine("taskTrayWindow_MouseEnter");
			this.Opacity = 1;
		}

		/// <summary>
		/// マウスカーソルがタスクトレイウインドウから出ていった場合の処理
		/// </summary>
		/// <param name="sender">送信元オブジェクト</param>
		/// <param name="e">イベント</param>
		private void taskTrayWindow_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (this.buttonPin.IsChecked == true)
			{
				return;
			}
			Console.WriteLine("taskTrayWindow_MouseLeave");
			this.m_fadeInStoryBoard.Stop();

			// Stopping the fade-in leaves Opacity at its last base value. Only a fully shown
			// window fades out; otherwise, for example when the fade-in is interrupted while
			// starting from 0, the window is hidden at once.
			if (this.Opacity == 1)
			{
				this.m_fadeOutStoryBoard.Begin();
			}
			else
			{
				this.Opacity = 0;
				this.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// フェードイン開始
		/// </summary>
		public void StartFadeInStoryboard()
		{
			Console.WriteLine("StartFadeInStoryboard");
			// The fade restarts from a clean state. The base Opacity is set to 0 and pending
			// messages are processed before the window becomes visible, so the fade-in always
			// starts from transparent.
			this.m_fadeInStoryBoard.Stop();
			this.m_fadeOutStoryBoard.Stop();
			this.Opacity = 0;
			System.Windows.Forms.Application.DoEvents();

			this.Visibility = Visibility.Visible;
			this.m_fadeInStoryBoard.Begin();
		}

		/// <summary>
		/// フェードアウト開始
		/// </summary>
		public void StartFadeOutStoryboard()
		{
			// This does nothing when the window is pinned or the pin state is null.
			if (this.buttonPin.IsChecked == false)
			{
				Console.WriteLine("StartFadeOutStoryboard");
				this.m_fadeOutStoryBoard.Begin();
			}
		}

		/// <summary>
		/// タスクトレイウインドウを強制的に隠す
		/// </summary>
		public void ForcedHideTaskTrayWindow()
		{
			Console.WriteLine("ForcedHideTaskTrayWindow");
			try
			{
				// Errors from stopping the storyboard or pumping messages are ignored, and the
				// finally block hides the window in every case.
				this.m_fadeOutStoryBoard.Stop();
				System.Windows.Forms.Application.DoEvents();
			}
			catch
			{ }
			finally
			{
				this.Opacity = 0;
				this.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// フォーカスが離れても表示状態を維持する画像に変更
		/// </summary>
		/// <param name="sender">送信元オブジェクト</param>
		/// <param name="e">イベント</param>
		private void buttonPin_Click(object sender, RoutedEventArgs e)
		{
			// Only the icon changes here. The fade methods and mouse handlers read the pin state
			// directly from buttonPin.
			if (this.buttonPin.IsChecked == true)
			{
				this.imagePin.Source = new BitmapImage(new Uri("/Images/Buttons/Pinned.png", UriKind.Relative));
			}
			else
			{
				this.imagePin.Source = new BitmapImage(new Uri("/Images/Buttons/UnPinned.png", UriKind.Relative));
			}
		}

		/// <summary>
		/// 閉じるボタンを押した際の処理
		/// </summary>
		/// <param name="sender">送信元オブジェクト</param>
		/// <param name="e">イベント</param>
		private void buttonClose_Click(object sender, RoutedEventArgs e)
		{
			// Closing hides the window even when it is pinned.
			this.ForcedHideTaskTrayWindow();
		}

		/// <summary>
		/// サーバーの画像アイコンを更新
		/// </summary>
		/// <param name="serverPicture">取得した画像</param>
		public void UpdateServerPicture(MManagerServerPicture serverPicture)
		{
			App.g_log.Write(2, "[TaskTray] Start UpdateServerPicture.", "TaskTrayWindow::UpdateServerPicture");

			// Only the first control with a matching ServerID is updated. If no control matches,
			// nothing changes.
			foreach (ServerStatusControl target in this.serverContainerPanel.Children)
			{
				if (target.ServerID == serverPicture.TargetServerID)
				{
					target.LoadServerPicture(serverPicture);
					break;
				}
			}
		}
	}
}
