/*
 * Runs the main window of a server-monitoring manager: target servers appear as 2D models on up to
 * three circles in a 3D scene around a sphere, with a side panel of per-server controls and a
 * notifier-settings overlay reached by zooming into the sphere. The constructor keeps the three
 * configuration objects. InitializeMainWindow builds the ModelControler, the 3D models, the side
 * panel and the mouse controller, so it must run before the model, panel and camera handlers that
 * use them. Edits from drag and drop, the toolbox and the context menu change
 * m_serverConfiguration.ServerInfo and the panel and show an apply/cancel bar; apply writes the
 * settings and cancel re-reads them. Monitoring results arrive through WatchDogResultChanged and
 * ResultFileChanged, which can marshal work onto the dispatcher, and drive the model, border and
 * text-flow animations. A first-run guide temporarily swaps the server list for an empty one and
 * restores it when the guide ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Documents;

using ZennoTo.BaseComponents;
using ZennoTo.Interop;
using ZennoTo.MonitoringManager.Works;
using ZennoTo.MonitoringManager.Configuration;
using ZennoTo.MonitoringManager.Global;
using ZennoTo.MonitoringManager.Actions;
using ZennoTo.MonitoringManager.Styles;
using ZennoTo.MonitoringManager.UserControls;
using ZennoTo.MonitoringManager.Works.Bots;

namespace ZennoTo.MonitoringManager
{
  /// <summary>
  /// MainWindow.xaml の相互作用ロジック
  /// </summary>
  public partial class MainWindow : Window
  {
    #region フィールド
    // 設定用xmlの格納領域
    private MMServerConfiguration m_serverConfiguration;
    /// <summary>
    /// Replaced by the settings control's SettingData in buttonWrite_Click when notifier settings
    /// change, and then written to disk.
    /// </summary>
    private MMNotifierConfiguration m_notifierConfiguration;
    /// <summary>
    /// Holds manager-level data such as servers per circle, animation option, background picture,
    /// window position and per-server picture entries; several handlers call WriteSettings on it
    /// directly.
    /// </summary>
    private ManagerConfiguration m_managerConfiguration;

    // サーバー情報の表示に使用するサーバー診断結果
    private WatchdogResultGeneral m_watchdogResultGeneral = null;

    // 画像モデルに関連する各クラス
    private ModelControler m_modelControler = null;
    /// <summary>
    /// Set by ScrollOnTargetServer and read by serverAnimation_Completed to find the panel control
    /// that should be opened and selected once the rotation ends.
    /// </summary>
    private _2DModelControl m_lastSelectedServerModel = null;
    /// <summary>
    /// Set on a right-click of a server model so the context-menu handler knows which server to
    /// delete; that handler clears it after the delete.
    /// </summary>
    private _2DModelControl m_deleteTargetServerModel = null;

    // カメラ関連
    private Point3D m_beforeMovingCameraPosition = new Point3D();
    /// <summary>
    /// Saved with the camera position before zooming into the sphere; storyboardEnd_Completed
    /// writes both back, so the zoom-out ends exactly where the zoom-in started.
    /// </summary>
    private Vector3D m_beforeMovingCameraLookDirection = new Vector3D();
    /// <summary>
    /// ScrollOnTargetServer sets it to 90 plus the server's polar angle, without the extra
    /// 360-degree turn, and subtracts it on the next scroll to get the relative change.
    /// </summary>
    private double m_lastRotateAngle = 0;           // アニメーション後の回転軸付近のy,x平面上の角度（絶対角）
    /// <summary>
    /// Kept modulo 360 by ScrollOnTargetServer; AddNewServer rotates a newly built model by this
    /// value so it lines up with the models that have already been turned.
    /// </summary>
    private double m_totalRotateAngle = 0;          // アニメーション後の回転軸付近のy,x平面上の角度（相対角）
    /// <summary>
    /// Target angle of the last scroll animation, including any added 360 degrees;
    /// serverAnimation_Completed hands it to the mouse controller as the new resting angle.
    /// </summary>
    private double m_setRotateAngle = 0;
    /// <summary>
    /// ScrollOnTargetServer ignores new requests while this is true; serverAnimation_Completed
    /// clears it and re-enables mouse rotation.
    /// </summary>
    private bool m_movingServer = false;                // サーバー情報へ移動中かどうか
    private bool m_isShowingServerSetting = false;

    // Stroyboard変数
    private Storyboard m_windowAlertAnimation = null;
    /// <summary>
    /// Resolved once in the constructor from the window's resources and restarted or stopped by the
    /// sphere animation helpers.
    /// </summary>
    private Storyboard m_sphereAroundAnimation = null;

    // 通知設定、マネージャー設定画面への切り替えに使用する変数
    private Grid m_gridCoverControl = new Grid() { Name = "tmpGrid", Background = new SolidColorBrush(Colors.Black), Opacity = 0.3 };
    /// <summary>
    /// Created once and reused: storyboard_Completed inserts it into gridAll when the zoom-in
    /// finishes, and buttonWrite_Click removes it together with the cover grid.
    /// </summary>
    private NotifierSetting m_notifierSettingControl = new NotifierSetting() { Name = "tmpNs", HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center, Opacity = 1 };

    // その他
    private bool m_isWindowLoaded = false;
    /// <summary>
    /// RotateAxisZ of the mouse controller at the last sync; when a camera move completes, the
    /// models are rotated by the difference, e.g. from 30 to 75 they turn by 45 degrees.
    /// </summary>
    private double m_lastCameraAngle = 0;
    /// <summary>
    /// The flag flips on every scroll, so a 360-degree turn is added on the first, third and fifth
    /// scroll and not on the second and fourth.
    /// </summary>
    private bool m_isRotationAddTurn = true;      // スクロール時、進行方向と逆側に移動する場合360°足して、移動するため　判定用フラグ
    /// <summary>
    /// buttonWrite_Click compares the saved value with the new one to decide whether the models and
    /// camera must be rebuilt.
    /// </summary>
    private int m_maxServerCountPerCircleBeforeEditValue = 0;     // 通知設定画面を開いた直後のm_ManagerConfiguration.ManagerData.ServersPerCircleを保存するための変数
    private int m_addingActionID = -1;        // サーバー情報画面表示後、スクロール終了後の処理のためにアクションを追加した場合に変数にID記憶、スクロールとアクションの追加（バージョン違いなど）の処理が終わったらフィールドに-1入れる
    /// <summary>
    /// Shared drag state: start point, drag scope, adorner, adorner layer and the dragging and
    /// left-scope flags used across the drag handlers.
    /// </summary>
    private DragDropData m_dragDropData = new DragDropData();

    private bool m_isShowingNotifierSettings = false;   // 通知設定に切り替え中継続中を表すフラグ、trueの時やフレーム以外のサーバーアイコンをクリックしてもサーバー情報には移動しない
    /// <summary>
    /// Set by DeleteTargetServer; cancel clears it and rebuilds the 3D models, and apply clears it
    /// and rebuilds only for this flag.
    /// </summary>
    private bool m_existDeletedServer = false;        // サーバーが削除されて、かつ、マネージャー設定まで行われていない場合にモデルがリセットされない不具合対策用フラグ
    /// <summary>
    /// Set by AddNewServer; apply only clears it because the models already include the server,
    /// while cancel rebuilds the models from the re-read list.
    /// </summary>
    private bool m_existAddedServer = false;          // サーバーが追加され、かつ、マネージャー設定まで行われていない場合にモデルがリセットされない不具合対策用フラグ

    /// <summary>
    /// Shown together with m_gridCoverControl by buttonHelp_Click; a click on it removes both
    /// again.
    /// </summary>
    private VersionInfoControl m_versionInfoControl = new VersionInfoControl() { HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center, Opacity = 1 };

    // ナビゲーション用
    private SortedList<string, MMTargetServer> m_navigationServerInfoList = null;
    private ViewPort3DMouseController m_viewPort3DMouseController = null;        // 3D画面マウス操作制御
    /// <summary>
    /// A new instance is created by each StartNavigation call and subscribed to; End or Break
    /// unsubscribes it and removes it from gridAll.
    /// </summary>
    private NavigationControl m_NavigationControl = null;
    /// <summary>
    /// Spans both columns during the guide; opacity 0 makes it invisible, but with a background
    /// brush it still takes mouse input over the content beneath it.
    /// </summary>
    private Grid m_gridCoverControlForNavi = new Grid() { Background = new SolidColorBrush(Colors.Black), Opacity = 0.0 };
    /// <summary>
    /// True from guide Step1 until End or Break; while it is set, saving notifier settings, picture
    /// changes and watchdog results are skipped.
    /// </summary>
    private bool m_NavigationTime = false;
    private bool m_NavigationPowerDisabled = false;
    /// <summary>
    /// The last step other than Break, so a Break can tell whether the user left while the notifier
    /// overlay was open (Steps 4 to 8).
    /// </summary>
    private NavigationControl.NavigateionStep m_NavigationStepBeforeBreak = NavigationControl.NavigateionStep.Step1;
    /// <summary>
    /// Set only when Step17 had to switch the power button on, so End or Break turns off only what
    /// the guide itself turned on.
    /// </summary>
    private bool m_NavigationPowerEnableByStep17 = false;
    #endregion フィールド

    #region コンストラクタ
    // デフォルトコンストラクタは使用しない
    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="server">運用時のデータが格納されているMMServerConfigurationオブジェクト</param>
    /// <param name="notifier">通知設定データが格納されているMMNotifierConfigurationオブジェクト</param>
    /// <param name="manager">MManagerDataが格納されているManagerConfigurationオブジェクト</param>
    public MainWindow(ref MMServerConfiguration server, ref MMNotifierConfiguration notifier, ref ManagerConfiguration manager)
    {
      // Must come first: it loads the XAML and its resources, which the TryFindResource calls
      // below look up.
      InitializeComponent();

      // Only the references are kept; reassigning these fields later does not reach the caller's
      // variables, but changes to the objects' members are seen by anyone sharing them.
      m_serverConfiguration = server;
      m_notifierConfiguration = notifier;
      m_managerConfiguration = manager;

      // The "as" cast yields null if a resource is missing or is not a Storyboard.
      m_windowAlertAnimation = TryFindResource("WindowAlertStoryBoard") as Storyboard;
      m_sphereAroundAnimation = TryFindResource("sphereAround") as Storyboard;

      // イベント
      m_notifierSettingControl.ServiceStatusChanged += new NotifierSetting.ServiceStatusChangedEventHandler(NotifierSettingControl_ServiceStatusChanged);
      m_notifierSettingControl.ServiceStatusBeforeChanging += new NotifierSetting.ServiceStatusChangedEventHandler(NotifierSettingControl_ServiceStatusBeforeChanging);

    }
    #endregion コンストラクタ

    /// <summary>
    /// ウィンドウ関連のコントールの初期設定
    /// </summary>
    private void InitializeWindowItems()
    {
      // 格納コントロールに関する設定
      Grid.SetColumnSpan(m_gridCoverControl, 2);
      // The cover and version overlays span both grid columns, while the notifier control spans
      // one and so occupies only the first column.
      Grid.SetColumnSpan(m_notifierSettingControl, 1);
      Grid.SetColumnSpan(m_versionInfoControl, 2);

      // グリッド
      gridMenu.Opacity = 0;
      // A tool column width of 0 keeps the server panel closed until the pin toggle animates it
      // open.
      gridAllColumnTool.Width = new GridLength(0);

      // サーバーの線を通常光の長さにセット
      foreach (MMTargetServer server in m_serverConfiguration.ServerInfo.Values)
      {
        // Both directions of each server's connection line are set to ConnectionMode.None, the
        // plain state that later alerts change.
        m_modelControler.StartConnectionColorAnimation(server.ServerID, ModelControler.ConnectionMode.None, ActionDirection.Active);
        m_modelControler.StartConnectionColorAnimation(server.ServerID, ModelControler.ConnectionMode.None, ActionDirection.Passive);
      }
    }

    /// <summary>
    /// ウィンドウがロードされた場合の処理
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      // Errors are only logged; the finally block fades the window in and closes the splash screen
      // even if loading fails.
      try
      {
        App.g_log.Write(2, "Start Window_Loaded.", "MainWindow:Window_Loaded");
        // ウィンドウタイトルにバージョンを入れる
        System.Version ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
        // The title carries all four assembly version parts, Major.Minor.Build.Revision, after the
        // fixed product text.
        this.Title = string.Format("ZennoTo 監視マネージャー Ver{0}.{1}.{2}.{3}", ver.Major, ver.Minor, ver.Build, ver.Revision);

        // サービスの起動、停止にかかわるフィールドの分岐
        System.ServiceProcess.ServiceControllerStatus status = App.g_ManagerMain.ServiceController.GetStatusWithReflesh();
        // The refreshed service status picks one of three texts: a stopped service gives
        // SERVICE_STOP with power disabled, watchdog control Off gives STOP, and anything else
        // gives NORMAL.
        App.g_log.Write(1, string.Format("Service status = {0}", status.ToString()), "MainWindow:Window_Loaded");
        if (status == System.ServiceProcess.ServiceControllerStatus.Stopped)
        {
          this.textFlowControl.SetTextFlowStatus(UserControls.TextFlowControl.TextFlowStatus.SERVICE_STOP, false);
          // The power button stays disabled until DrawServiceStatus sees the service running
          // again.
          this.buttonPower.IsEnabled = false;
          this.StopSphereAroundAnimation();

          App.g_ManagerMain.AnnounceWatchdogServiceStatusToTaskTray();     // サービスが動いて居なければ、TrayIconに赤×を表示する
        }
        else if(m_serverConfiguration.WatchdogService.Control == (int)MMWatchdogService.WatchdogControl.Off)
        {
          this.textFlowControl.SetTextFlowStatus(UserControls.TextFlowControl.TextFlowStatus.STOP, false);
        }
        else
        {
          this.textFlowControl.SetTextFlowStatus(UserControls.TextFlowControl.TextFlowStatus.NORMAL, false);
        }

        // Lets pending window messages be processed, so the status text update can be drawn before
        // the rest of loading runs.
        System.Windows.Forms.Application.DoEvents();

        // 右のツールボックスを必要なら表示する
        toggleButtonPin.IsChecked = m_managerConfiguration.ManagerData.ManagerPosition.ServerPropertyOption == 1;

        // 初回起動確認
        if (m_managerConfiguration.IsFirstTime)
        {
          // The guide is started only on the first run; otherwise it is reached through
          // buttonNavi_Click.
          StartNavigation(); // 初回起動時はナビゲーションを開始する
        }

        App.g_log.Write(2, "Exit Window_Loaded.", "MainWindow:Window_Loaded");
      }
      catch (Exception ex)
      {
        App.g_log.Write(1, ex.Message, "MainWindow:Window_Loaded");
      }
      finally
      {
        this.StartShowingWindowAnimation();
        SplashScreen.Splasher.CloseSplash();
      }

    }
    #region ナビゲーション

    /// <summary>
    /// ナビゲーションを開始する
    /// </summary>
    private void StartNavigation()
    {
      // Each call builds a fresh guide control and cover; the NavigationStepRequest handler
      // performs what each step shows and undoes it at End or Break.
      App.g_log.Write(1, "Navigation start.", "MainWindow:Window_Loaded");

      // カバー枠の設定
      Grid.SetColumnSpan(m_gridCoverControlForNavi, 2); // 通知マネージャーの残りの幅をすべて自身の方が覆うように
      // Subscribing here pairs with the unsubscribe in the End/Break case, so repeated guides do
      // not stack handlers.
      m_NavigationControl = new NavigationControl();
      m_NavigationControl.NavigationStepRequest += new NavigationControl.NavigationStepEventHandler(NavigationControl_NavigationStepRequest);

      // The guide runs in a fixed 940 by 600 normal window; End or Break restores resizing with a
      // grip but leaves the size as it is.
      this.ResizeMode = System.Windows.ResizeMode.NoResize;
      this.Height = 600;
      this.Width = 940;
      this.WindowState = System.Windows.WindowState.Normal;

      // The cover is added before the guide control, so the guide is drawn above the cover and
      // stays clickable.
      gridAll.Children.Add(m_gridCoverControlForNavi);
      gridAll.Children.Add(m_NavigationControl);
    }

    /// <summary>
    /// ナビゲーションコントロールのステップが変わったときの動作を管理する
    /// </summary>
    /// <param name="step"></param>
    private void NavigationControl_NavigationStepRequest(NavigationControl.NavigateionStep step)
    {
      // A failing step shows a message box and logs the step name, leaving the guide on screen.
      try
      {
        // Break is not recorded, so m_NavigationStepBeforeBreak still holds the step the user
        // skipped out of.
        if (step != NavigationControl.NavigateionStep.Break)
        {
          m_NavigationStepBeforeBreak = step;
        }

        switch (step)
        {
          case NavigationControl.NavigateionStep.Step1:
            // Step1 swaps the real server list for an empty one so the guide works on a blank
            // scene; End or Break puts the saved list back.
            m_NavigationTime = true;
            buttonToolBox.IsChecked = false;
            m_navigationServerInfoList = m_serverConfiguration.ServerInfo;
            m_serverConfiguration.ServerInfo = new SortedList<string, MMTargetServer>();
            ReloadModelsAndCameraPosition();
            // Resets the panel width to its minimum of 324 so the guide's layout matches what the
            // guide shows.
            m_managerConfiguration.ManagerData.ManagerPosition.ServerPropertyWidth = 324;
            // Stops the sphere animation and file checking while the guide runs; the End/Break
            // case restarts them with StartManagerMoving.
            StopManagerMoving();
            break;
          case NavigationControl.NavigateionStep.Step4:
            // Step4 zooms into the sphere and opens the notifier overlay; Steps 4 to 7 then check
            // the overlay's toggles one after another.
            ViewNotificationControl();
            m_notifierSettingControl.toggleNotifier.IsChecked = true;
            break;
          case NavigationControl.NavigateionStep.Step5:
            m_notifierSettingControl.toggleMail.IsChecked = true;
            break;
          case NavigationControl.NavigateionStep.Step6:
            m_notifierSettingControl.toggleService.IsChecked = true;
            break;
          case NavigationControl.NavigateionStep.Step7:
            m_notifierSettingControl.toggleManager.IsChecked = true;
            break;
          case NavigationControl.NavigateionStep.Step9:
            // During the guide buttonWrite_Click saves nothing; it only closes the overlay and
            // zooms back out.
            buttonWrite_Click(this, null);
            buttonToolBox.IsChecked = true;
            break;
          case NavigationControl.NavigateionStep.Step10:
            // Adds a server to the empty temporary list, so GetNewServerID returns 0 + 1 = 1;
            // Step13 relies on this by fetching model 1.
            AddNewServer();
            buttonToolBox.IsChecked = false;
            break;
          case NavigationControl.NavigateionStep.Step12:
            toggleButtonPin.IsChecked = false;
            buttonToolBox.IsChecked = true;
            break;
          case NavigationControl.NavigateionStep.Step13:
            buttonToolBox.IsChecked = false;
            // The model of server 1, created in Step10, gets a Ping action as the drag-and-drop
            // demonstration.
            _2DModelControl SelectedServerModel = m_modelControler.GetServerModel(1);
            AddNewAction(SelectedServerModel, "Ping");
            break;
          case NavigationControl.NavigateionStep.Step15:
            toggleButtonPin.IsChecked = false;
            break;
          case NavigationControl.NavigateionStep.Step16:
            // Hides the apply bar so the guide's temporary edits are not offered for saving.
            this.SetVisibilityApplyControl(System.Windows.Visibility.Collapsed);
            break;
          case NavigationControl.NavigateionStep.Step17:
            // Setting IsChecked from code does not raise Click, so PowerStateChanged is not called
            // and the stored watchdog control is not changed.
            if (buttonPower.IsChecked == false)
            {
              buttonPower.IsChecked = true;
              m_NavigationPowerEnableByStep17 = true;
            }
            break;
          // End and Break share the cleanup; Break adds the extra work of closing menus and any
          // open overlay.
          case NavigationControl.NavigateionStep.End:
          case NavigationControl.NavigateionStep.Break:

            // ステップ17で有効にした電源供給ボタンを無効に戻す
            if (m_NavigationPowerEnableByStep17)
            {
              buttonPower.IsChecked = false;
              m_NavigationPowerEnableByStep17 = false;
            }

            // スキップボタンの場合の処理
            if (step == NavigationControl.NavigateionStep.Break)
            {
              buttonToolBox.IsChecked = false;
              toggleButtonPin.IsChecked = false;

              // If the user skipped while the notifier overlay was open, buttonWrite_Click removes
              // it and runs the zoom-out animation.
              if (m_NavigationStepBeforeBreak == NavigationControl.NavigateionStep.Step4
                || m_NavigationStepBeforeBreak == NavigationControl.NavigateionStep.Step5
                || m_NavigationStepBeforeBreak == NavigationControl.NavigateionStep.Step6
                || m_NavigationStepBeforeBreak == NavigationControl.NavigateionStep.Step7
                || m_NavigationStepBeforeBreak == NavigationControl.NavigateionStep.Step8)
              {
                this.buttonWrite_Click(this, null);
              }

              this.SetVisibilityApplyControl(System.Windows.Visibility.Collapsed);
            }

            // A new delegate for the same target and method compares equal, so this removes the
            // handler added in StartNavigation.
            m_NavigationControl.NavigationStepRequest -= new NavigationControl.NavigationStepEventHandler(NavigationControl_NavigationStepRequest);

            gridAll.Children.Remove(m_gridCoverControlForNavi);
            gridAll.Children.Remove(m_NavigationControl);
            this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
            // The flag is true only if Step1 ran, so the server list is restored only when it was
            // actually swapped.
            if (m_NavigationTime)
            {
              StartManagerMoving();
              m_NavigationTime = false;

              // 書き換えたm_ServerConfiguration.ServerInfoをナビゲーション開始時の情報に戻して、ワークサーバーを消す（ナビゲーションで動かしたのを戻す）
              m_serverConfiguration.ServerInfo = m_navigationServerInfoList;
              m_navigationServerInfoList = null;

              // Rebuilds the 3D models, camera and panel for the restored list, then tells the
              // tray icon about it.
              ReloadModelsAndCameraPosition();
              this.ServerInfo_LoadServerInfo();
              App.g_ManagerMain.AnnounceTargetServerInformationToTaskTray();
            }

            break;
        }

      }
      catch (Exception ex)
      {
        MessageBox.Show("説明が途中で失敗しました。", "ZennoTo", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
        App.g_log.Write(1, ex.Message, "MainWindow:NavigationControl_NavigationStepRequest:" + step.ToString());
      }
    }
    #endregion


    #region ウィンドウアニメーション
    /// <summary>
    /// シーン表示時のアニメーションを開始する
    /// </summary>
    private void StartShowingWindowAnimation()
    {
      // Fades the window from fully transparent to opaque over 1.5 seconds.
      DoubleAnimation showAnimation = new DoubleAnimation();
      showAnimation.From = 0;
      showAnimation.To = 1;
      showAnimation.Duration = new System.Windows.Duration(TimeSpan.FromMilliseconds(1500));
      showAnimation.Completed += new EventHandler(showAnimation_Completed);

      this.BeginAnimation(Window.OpacityProperty, showAnimation);
    }

    private void showAnimation_Completed(object sender, EventArgs e)
    {
      Opacity = 1;   // 完了した時に確実に最後をあわせておく
    }
    #endregion ウィンドウアニメーション

    #region モデル関連の処理

    /// <summary>
    /// モデルを制御や管理をするModelControlerを初期化する
    /// </summary>
    public void InitializeMainWindow()
    {
      // m_isWindowLoaded is false during setup so the apply bar and pin handlers do nothing; the
      // finally sets it to true even when setup throws, and the exception still reaches the
      // caller.
      try
      {
        m_isWindowLoaded = false;

        // ModelControlerの初期化
        int countPerCircle = m_managerConfiguration.ManagerData.ServersPerCircle <= 0 ? 10 : m_managerConfiguration.ManagerData.ServersPerCircle;
        m_modelControler = new ModelControler(this, countPerCircle);

        // 通知マネージャーの初期設定
        m_notifierSettingControl.SettingData = m_notifierConfiguration;
        m_notifierSettingControl.WatchdogServiceData = m_serverConfiguration.WatchdogService;
        m_notifierSettingControl.ManagerData = m_managerConfiguration.ManagerData;

        // 通知マネージャーのイベント
        m_notifierSettingControl.buttonWrite.Click += new RoutedEventHandler(this.buttonWrite_Click);
        m_notifierSettingControl.buttonRead.Click += new RoutedEventHandler(this.buttonWrite_Click);

        // 情報画面のイベント
        m_versionInfoControl.MouseDown += new MouseButtonEventHandler(versionInfoControl_MouseDown);

        // Starts the sphere animation (subject to its own conditions) and builds the server,
        // connection and circle models.
        this.Initialize3DModeles();

        // サーバーモデル背景色をつける
        if (m_managerConfiguration.ManagerData.SpaceInfo.ServerBackgroundColorNumber != 0)
        {
          m_modelControler.UpdateAll2DModelBackColor(m_managerConfiguration.ManagerData.SpaceInfo.ServerBackgroundColorNumber);
        }

        // ウィンドウ表示のアイテムの初期化
        InitializeWindowItems();

        // 電源ボタンが切れていれば、運用させないようにする
        if (m_serverConfiguration.WatchdogService.Control == (int)MMWatchdogService.WatchdogControl.Off)
        {
          buttonPower.IsChecked = false;
          PowerStateChanged(false);
        }

        // Builds one collapsed panel control per server.
        ServerInfo_LoadServerInfo();

        // The default camera position depends on the circle count, so the mouse controller must be
        // created after the models exist.
        m_viewPort3DMouseController = new ViewPort3DMouseController(GetDefaultCameraPosition());
        m_viewPort3DMouseController.Attach(grid3DContents, camera, cameraAngleRotationZ, cameraAngleRotationX);
        m_viewPort3DMouseController.InitializeCameraAngle(GetNowCircleCount());
        // After each user camera move the models are rotated to match the new angle.
        m_viewPort3DMouseController.MoveCameraComplete += new ViewPort3DMouseController.MoveCameraCompletedEventHandler(m_viewPort3DMouseController_MoveCameraComplete);

        // 背景画像の設定
        SetBackgroundPicture(m_managerConfiguration.ManagerData.SpaceInfo.BackgroundPicture);
      }
      finally
      {
        m_isWindowLoaded = true;
      }
    }

    /// <summary>
    /// Moves the camera back 0.4 per extra circle: 1 circle gives (0, -1.2, 0.2), 3 circles give
    /// (0, -2.0, 0.15).
    /// </summary>
    private Point3D GetDefaultCameraPosition()
    {
      int countCircle = this.GetNowCircleCount();
      return new Point3D(0, -1.2 - (countCircle - 1) * 0.4, countCircle <= 2 ? 0.2 : 0.15);       // カメラの位置（3次元座標）
    }

    /// <summary>
    /// Ceiling division of the server count by the per-circle count, at least 1: 25 servers at 10
    /// per circle gives 2 + 1 = 3, 20 gives 2, and 0 gives 1.
    /// </summary>
    private int GetNowCircleCount()
    {
      int maxServerCountPerCircle = m_managerConfiguration.ManagerData.ServersPerCircle;
      int countCircle = (m_serverConfiguration.ServerInfo.Count / maxServerCountPerCircle) + (m_serverConfiguration.ServerInfo.Count % maxServerCountPerCircle == 0 ? 0 : 1);
      if (countCircle == 0)
      {
        countCircle = 1;
      }

      return countCircle;
    }

    /// <summary>
    /// 背景画像を表示する
    /// </summary>
    /// <param name="path">空の場合は、デフォルトの画像を表示する</param>
    private void SetBackgroundPicture(string path)
    {
      // An empty path uses the packaged default image, an existing file is loaded from its
      // absolute path, and anything else (including null, for which File.Exists returns false)
      // falls back to the default and is logged.
      try
      {
        if (path == string.Empty)
        {
          App.g_log.Write(1, "Start setting background image:Default", "MainWindow:SetBackgroundPicture");
          this.image3DBackGround.Source = new BitmapImage(new Uri("Images/G015.png", UriKind.Relative));
        }
        else if (File.Exists(path))
        {
          App.g_log.Write(1, string.Format("Start setting background image:{0}", path), "MainWindow:SetBackgroundPicture");
          this.image3DBackGround.Source = new BitmapImage(new Uri(path));
        }
        else
        {
          image3DBackGround.Source = new BitmapImage(new Uri("Images/G015.png", UriKind.Relative));
          App.g_log.Write(1, string.Format("Path for setting background image not exists.:{0}", path), "MainWindow:SetBackgroundPicture");
        }
      }
      catch (Exception ex)
      {
        // If loading throws, the user is told, the error is logged and the background is cleared
        // rather than left half set.
        MessageBox.Show("背景画像が表示できませんでした。", "ZennoTo", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
        App.g_log.Write(1, ex.Message, "MainWindow:SetBackgroundPicture(" + path + ")");
        image3DBackGround.Source = null;
      }

    }

    /// <summary>
    /// 各画像モデルが格納された親コントロールを回転させる
    /// </summary>
    /// <param name="changedAngle"></param>
    void m_viewPort3DMouseController_MoveCameraComplete(double changedAngle)
    {
      // Rotates the models by the change since the last sync; with a last angle of 30 and a new
      // angle of 75 they turn by 45 degrees.
      m_modelControler.RotateAll2DModel(m_viewPort3DMouseController.RotateAxisZ - m_lastCameraAngle);
      m_lastCameraAngle = m_viewPort3DMouseController.RotateAxisZ;

      //　選択状態の枠を外す
      foreach (TargetServerControl control in this.dockServerInfoContainer.Children)
      {
        control.SetServerControlSelectionStatus(TargetServerControl.ServerControlSelectionStatus.Normal);
      }
    }

    /// <summary>
    /// サーバー情報を設定ファイルから読み込んで、ディスプレイに表示する
    /// </summary>
    private void ServerInfo_LoadServerInfo()
    {
      // Rebuilds the panel from scratch; every control is created collapsed because
      // withOpenProperty is false.
      App.g_log.Write(2, "Start ServerInfo_LoadServerInfo", "MainWindow::ServerInfo_LoadServerInfo");
      this.dockServerInfoContainer.Children.Clear();
      foreach (MMTargetServer server in m_serverConfiguration.ServerInfo.Values)
      {
        this.ServerInfo_AddServerControl(server, false);
      }
    }

    /// <summary>
    /// サーバーインフォーメーションにあるサーバー情報を削除する
    /// </summary>
    /// <param name="serverID"></param>
    private void ServerInfo_DeleteServerInfo(int serverID)
    {
      // Removes the first panel control with the ID; break leaves the loop right after Remove, so
      // enumeration does not go on over a changed collection.
      App.g_log.Write(2, "Start ServerInfo_DeleteServerInfo", "MainWindow::ServerInfo_DeleteServerInfo");
      foreach (TargetServerControl control in this.dockServerInfoContainer.Children)
      {
        if (control.ServerID == serverID)
        {
          this.dockServerInfoContainer.Children.Remove(control);
          break;
        }
      }
    }

    /// <summary>
    /// サーバーインフォーメーションのサーバーにアクションを追加する
    /// </summary>
    /// <param name="serverInfo"></param>
    /// <param name="action"></param>
    private void ServerInfo_AddNewAction(MMTargetServer serverInfo, MMAction action)
    {
      // Adds the action to the first panel control whose server ID matches; no match changes
      // nothing.
      App.g_log.Write(2, string.Format("Start ServerInfo_AddNewAction. target={0} action={1}", serverInfo.Name, action.Name), "MainWindow::AddNewAction");
      foreach (TargetServerControl control in this.dockServerInfoContainer.Children)
      {
        if (control.ServerID == serverInfo.ServerID)
        {
          control.AddAction(serverInfo, action);
          break;
        }
      }
    }

    /// <summary>
    /// サーバーインフォーメーションにサーバー情報を追加する
    /// </summary>
    /// <param name="serverInfo"></param>
    private void ServerInfo_AddServerInfo(MMTargetServer serverInfo)
    {
      // The new control is appended last and opened, so scrolling to the bottom shows it, and the
      // apply bar appears because the server is not yet saved.
      App.g_log.Write(2, string.Format("Start ServerInfo_AddServerInfo. target:{0}", serverInfo.Name), "MainWindow::ServerInfo_AddServerInfo");
      this.ServerInfo_AddServerControl(serverInfo, true);

      this.scrollViewServerInfo.ScrollToBottom();
      this.SetVisibilityApplyControl(System.Windows.Visibility.Visible);
    }

    private void ServerInfo_AddServerControl(MMTargetServer serverInfo, bool withOpenProperty)
    {
      App.g_log.Write(2, string.Format("Start ServerInfo_AddServerControl. target:{0} with open:{1}", serverInfo.Name, withOpenProperty), "MainWindow::ServerInfo_AddServerControl");
      // The control gets the picture entry stored for its server ID; the six events below route
      // its requests back to this window.
      TargetServerControl control = new TargetServerControl(serverInfo, m_managerConfiguration.GetMManagerServerPicture(serverInfo.ServerID));
      // Docking at the top stacks the controls in the order they are added, matching the order of
      // ServerInfo.
      DockPanel.SetDock(control, Dock.Top);
      control.Margin = new Thickness(2);
      control.SettingChanged += new TargetServerControl.ServerSettingChangedEventHandler(serverControl_SettingChanged);
      control.ServerActionDeleteRequest += new TargetServerControl.ServerActionDeleteRequestEventHandler(serverControl_ServerActionDeleteRequest);
      control.ServerDeleteRequest += new TargetServerControl.ServerDeleteRequestEventHandler(serverControl_ServerDeleteRequest);
      control.ServerTypeActionAddingRequest += new TargetServerControl.ServerTypeActionAddingRequestEventHandler(serverControl_ServerTypeActionAddingRequest);
      control.CallMainWindowRequest += new TargetServerControl.CallMainWindowEventHandler(serverControl_CallMainWindowRequest);
      control.ServerPictureChanged += new TargetServerControl.ServerPictureChangedEventHandler(serverControl_ServerPictureChanged);

      this.dockServerInfoContainer.Children.Add(control);

      if (withOpenProperty)
      {
        control.OpenServerProperty();
      }
    }

    /// <summary>
    /// サーバー画像変更イベント
    /// </summary>
    /// <param name="serverPicture"></param>
    void serverControl_ServerPictureChanged(MManagerServerPicture serverPicture)
    {
      // Fills in the server name, updates or adds the picture entry, writes the manager settings
      // straight away (without waiting for Apply) and redraws the model.
      bool existSameTargetServer = false;
      App.g_log.Write(3, string.Format("Start serverControl_ServerPictureChanged. type:{0}", serverPicture.Type), "MainWindow::serverControl_ServerPictureChanged");
      try
      {
        // Skipped during the guide so the temporary servers leave no picture entries in the
        // manager settings.
        if (m_NavigationTime)
        {
          App.g_log.Write(2, "In navigation time, skip serverControl_ServerPictureChanged.", "MainWindow::serverControl_ServerPictureChanged");
          return;
        }

        // ServerPictureにTargetServerName情報をセットする
        foreach (MMTargetServer serverInfo in m_serverConfiguration.ServerInfo.Values)
        {
          if (serverInfo.ServerID == serverPicture.TargetServerID)
          {
            serverPicture.TargetServerName = serverInfo.Name;
            break;
          }
        }

        // ManagerDataのサーバー画像情報の書き換え
        foreach (MManagerServerPicture picture in m_managerConfiguration.ManagerData.ServerPictureList)
        {
          if (picture.TargetServerID == serverPicture.TargetServerID)
          {
            picture.Type = serverPicture.Type;
            picture.PictureNumber = serverPicture.PictureNumber;
            picture.PicturePath = serverPicture.PicturePath;

            existSameTargetServer = true;
            break;
          }
        }

        if (!existSameTargetServer)
        {
          m_managerConfiguration.ManagerData.ServerPictureList.Add(serverPicture);
        }

        m_managerConfiguration.WriteSettings();

        // 画面に反映
        m_modelControler.Update2DModelImage(serverPicture.TargetServerID, serverPicture);
        App.g_ManagerMain.AnnounceTargetServerInformationToTaskTray();
      }
      catch (Exception ex)
      {
        MessageBox.Show("サーバーの画像変更に失敗しました。\r\n" + ex.Message, "ZennoTo", System.Windows.MessageBoxButton.OK, MessageBoxImage.Exclamation);
        App.g_log.Write(1, ex.Message, "MainWindow::serverControl_ServerPictureChanged");
      }

    }

    /// <summary>
    /// サーバー削除イベント
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="serverID"></param>
    void serverControl_ServerDeleteRequest(object sender, int serverID)
    {
      App.g_log.Write(3, string.Format("Start serverControl_ServerDeleteRequest. id:{0}", serverID), "MainWindow::serverControl_ServerDeleteRequest");
      // A server ID with no model is ignored.
      _2DModelControl model = m_modelControler.GetServerModel(serverID);
      if (model != null)
      {
        this.DeleteTargetServer(model);
      }
    }

    /// <summary>
    /// 各コントローラーの設定変更イベント
    /// </summary>
    /// <param name="serverID"></param>
    void serverControl_SettingChanged(int serverID)
    {
      App.g_log.Write(3, string.Format("Start serverControl_SettingChanged. id:{0}", serverID), "MainWindow::serverControl_SettingChanged");
      // Marks the model as edited and shows the apply bar; nothing is written until Apply.
      m_modelControler.Update2DModelEditedStatus(serverID, true);

      this.SetVisibilityApplyControl(System.Windows.Visibility.Visible);
    }

    /// <summary>
    /// サーバーコントロールからメインウィンドウの処理の呼び出しイベント
    /// </summary>
    /// <param name="ServerID"></param>
    void serverControl_CallMainWindowRequest(int ServerID)
    {
      App.g_log.Write(3, string.Format("Start serverControl_CallMainWindowRequest. id:{0}", ServerID), "MainWindow::serverControl_CallMainWindowRequest");
      // Ignored while the notifier overlay is shown; that flag is cleared only when the zoom-out
      // animation completes.
      if (m_isShowingNotifierSettings)
      {
        //　通知設定表示中は無視
      }
      else
      {
        //　ServerIDに該当するサーバーを選択する
        this.SelectServerFromServerID(ServerID);
      }
    }

    /// <summary>
    /// アクション削除イベント
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="deleteAction"></param>
    void serverControl_ServerActionDeleteRequest(object sender, MMAction deleteAction)
    {
      App.g_log.Write(3, string.Format("Start serverControl_ServerActionDeleteRequest. action:{0}", deleteAction.Name), "MainWindow::serverControl_ServerActionDeleteRequest");
      // Finds the server by the control's ID and removes the first action with the same ActionID;
      // GetNewActionID keeps IDs unique within a server.
      TargetServerControl control = (TargetServerControl)sender;
      if (control == null)
      {
        return;
      }

      MMTargetServer targetServer = null;
      // ターゲットサーバーの取得
      foreach (MMTargetServer serverInfo in m_serverConfiguration.ServerInfo.Values)
      {
        if (serverInfo.ServerID == control.ServerID)
        {
          targetServer = serverInfo;
          break;
        }
      }

      // アクションの削除
      for (int j = 0; j < targetServer.ActionList.Count; j++)
      {
        if (((MMAction)targetServer.ActionList[j]).ActionID == deleteAction.ActionID)
        {
          targetServer.ActionList.RemoveAt(j);
          break;
        }
      }

      // The removal is not saved; the apply bar appears and the model drops the action's setting.
      this.SetVisibilityApplyControl(System.Windows.Visibility.Visible);
      m_modelControler.DeleteActionSettingOnTargetServer(targetServer.ServerID, deleteAction);
    }

    /// <summary>
    /// サーバーコントロールで、Webサーバー、DBサーバーを選んだときのアクションの追加処理
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="type"></param>
    void serverControl_ServerTypeActionAddingRequest(object sender, TargetServerType type)
    {
      TargetServerControl control = (TargetServerControl)sender;
      if (control == null)
      {
        return;
      }

      // Web adds Ping, Port and Web; Database adds Ping, Port and Database; WebDatabase adds all
      // four; any other type adds nothing. Each call takes the next free name, such as Ping1 when
      // no Ping action exists.
      MMTargetServer targetServer = control.GetTargetServerInfo();
			_2DModelControl SelectedServerModel = m_modelControler.GetServerModel(targetServer.ServerID);

      switch (type)
      {
        case TargetServerType.Web:

					this.AddNewAction(SelectedServerModel, "Ping");
					this.AddNewAction(SelectedServerModel, "Port");
					this.AddNewAction(SelectedServerModel, "Web");

          break;
        case TargetServerType.Database:
					this.AddNewAction(SelectedServerModel, "Ping");
					this.AddNewAction(SelectedServerModel, "Port");
					this.AddNewAction(SelectedServerModel, "Database");

          break;
        case TargetServerType.WebDatabase:
					this.AddNewAction(SelectedServerModel, "Ping");
					this.AddNewAction(SelectedServerModel, "Port");
					this.AddNewAction(SelectedServerModel, "Web");
					this.AddNewAction(SelectedServerModel, "Database");

          break;
      }
    }

    /// <summary>
    /// 3Dシーンで使用する3Dモデルを作る
    /// </summary>
    private void Initialize3DModeles()
    {
      // The sphere animation is started before the scene is filled with models.
      this.StartSphereAroundAnimation();
      this.LoadServerModelWithConnection();
    }

		/// <summary>
		/// サーバーの数が増えたときなどに円を描く3Dモデルを再読込する
		/// </summary>
		private void ReloadCircleModel()
    {
      // Replaces only the circle models; server images and connection lines stay in place.
      App.g_log.Write(2, "Start ReloadCircleModel.", "MainWindow::ReloadCircleModel");
      
      // 全Torus(円)コントロールを削除する
      for (int i = modelsCountainer.Children.Count - 1; i >= 0; i--)
      {
        if (modelsCountainer.Children[i] is _3DModelControl)
        {
          _3DModelControl control = modelsCountainer.Children[i] as _3DModelControl;

          // Torus(円)かどうか
          if (control.Name.EndsWith("torus1")
            || control.Name.EndsWith("torus2")
            || control.Name.EndsWith("torus3"))
          {
            //　削除
            modelsCountainer.Children.RemoveAt(i);
          }
        }
      }

      List<_3DModelControl> circleList = m_modelControler.GetCircleList();
      foreach (_3DModelControl control in circleList)
      {
        modelsCountainer.Children.Add(control);
      }
    }

    /// <summary>
    /// サーバーの2次元モデルと接続線、円の3次元モデルをシーン上に反映させる
    /// </summary>
    private void LoadServerModelWithConnection()
    {
      // Clears every server image, connection line and circle from the container, then adds them
      // back from a freshly built list; other children stay.
      App.g_log.Write(2, "Start LoadServerModelWithConnection.", "MainWindow::LoadServerModelWithConnection");

      try
      {
        // 全Viewport2DVisual3Dコントロール、全_3DModelControlを削除する
        for (int i = modelsCountainer.Children.Count - 1; i >= 0; i--)
        {
          if (modelsCountainer.Children[i] is Viewport2DVisual3D || modelsCountainer.Children[i] is _3DModelControl)
          {
            modelsCountainer.Children.RemoveAt(i);
          }
        }

        // With no servers nothing is added back, so the scene shows no circles either.
        if (m_serverConfiguration.ServerInfo.Count <= 0)
        {
          return;
        }

        // 2次元モデルと線情報のリストを作成する
        m_modelControler.CreateServerAndConnectionList(m_serverConfiguration.ServerInfo, m_managerConfiguration);

        // サーバーに関するViewport3DVisualを列挙して、シーンに加える
        // サーバーのイベント登録を行う
        List<_2DModelControl> serverList = m_modelControler.GetServerList();
        foreach (_2DModelControl control in serverList)
        {
          // Handlers are attached to the newly created models; the removed ones are no longer in
          // the scene.
          control.ModelClick += new _2DModelControl.ModelClickEventHandler(this.Model2DClick);
          control.ModelDoubleClick += new _2DModelControl.ModelDoubleClickEventHandler(this.Model2DDoubleClick);
          control.ActionSettingDropped += new _2DModelControl.SettindDropEventHandler(this.Model2DDropped);

          modelsCountainer.Children.Add(control.GetViewport2DVisual3D());
        }

        // リレーションを線で結ぶ情報の列挙して、シーンに加える
        List<_3DModelControl> ConnectionList = m_modelControler.GetConnectionList();
        foreach (_3DModelControl control in ConnectionList)
        {
          modelsCountainer.Children.Add(control);
        }

        // 円のモデルを表示させる
        List<_3DModelControl> circleList = m_modelControler.GetCircleList();
        foreach (_3DModelControl control in circleList)
        {
          modelsCountainer.Children.Add(control);
        }
      }
      catch(Exception ex)
      {
        MessageBox.Show("画面の描画に失敗しました。プログラムを再起動してください。\r\n" + ex.Message, "ZennoTo", System.Windows.MessageBoxButton.OK, MessageBoxImage.Exclamation);
        App.g_log.Write(1, "LoadServerModelWithConnection failed." + ex.Message, "MainWindow::LoadServerModelWithConnection");
      }
    }

    /// <summary>
    /// 球全体が動くアニメーションを開始する
    /// </summary>
    private void StartSphereAroundAnimation()
    {
      App.g_log.Write(2, "Start StartSphereAroundAnimation.", "MainWindow::StartSphereAroundAnimation");
      // Runs only when the animation option is Run and the watchdog is On; Stop before Begin
      // restarts the storyboard from its start.
      if (m_managerConfiguration.ManagerData.AnimationStopOption == (int)MManagerData.AnimationOption.Run
          && m_serverConfiguration.WatchdogService.Control == (int)MMWatchdogService.WatchdogControl.On)
      {
        m_sphereAroundAnimation.Stop();
        m_sphereAroundAnimation.Begin();
      }
    }

    /// <summary>
    /// 地球の動くアニメーションを止める
    /// </summary>
    private void StopSphereAroundAnimation()
    {
      App.g_log.Write(2, "Start StopSphereAroundAnimation.", "MainWindow::StopSphereAroundAnimation");
      m_sphereAroundAnimation.Stop();
    }

    /// <summary>
    /// ドロップ処理
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Model2DDropped(object sender, System.Windows.DragEventArgs e)
    {
      // The drop data is the type name string that StartDragInProcAdorner stored as text.
      _2DModelControl control = (_2DModelControl)sender;
      if (control == null)
      {
        return;
      }

      string actionTypeName = e.Data.GetData(typeof(string)).ToString();
      App.g_log.Write(1, string.Format("Adding action start. type={0}", actionTypeName), "MainWindow::Model2DDropped");

      this.AddNewAction(control, actionTypeName);
    }

    /// <summary>
    /// ドロップされた種類のアクションから、MMActionオブジェクトを作り、ターゲットサーバーに追加する
    /// </summary>
    /// <param name="model">アクションが追加されるサーバーの2次元モデル管理クラス</param>
    /// <param name="actionTypeName">アクションの種類のスタティック名</param>
    private void AddNewAction(_2DModelControl model, string actionTypeName)
    {
      // Creates the action, gives it a name and ID, adds it to the model, the server's list and
      // its panel control, marks the server edited, opens the panel and scrolls to the new action.
      App.g_log.Write(2, string.Format("Start AddNewAction. model={0}", model.Name), "MainWindow::AddNewAction");
      MMAction action = null;
      // A type name with no case here, such as "SysLog", leaves action null and the method returns
      // with nothing changed.
      switch (actionTypeName)
      {
        case "Ping":
          action = new MMActionPing();
          break;
        case "Port":
          action = new MMActionPort();
          break;
        case "Web":
          action = new MMActionWeb();
          break;
        case "Database":
          action = new MMActionDatabase();
          break;
        case "Hardware":
          action = new MMActionHardware();
          break;
        case "EventLog":
          action = new MMActionEventLog();
          break;
        case "Process":
          action = new MMActionProcess();
          break;
        case "Custom":
          action = new MMActionCustom();
          break;
      }

      if (action == null)
      {
        return;
      }

      // Name and ID must be set before the model gets the action, because later lookups use them.
      action.Name = GetNewActionName(actionTypeName);
      action.ActionID = GetNewActionID(model.ServerID);
      model.AddNewSetting(action);

      MMTargetServer targetServer = null;
      // ターゲットサーバーの取得
      foreach (MMTargetServer serverInfo in m_serverConfiguration.ServerInfo.Values)
      {
        if (serverInfo.ServerID == model.ServerID)
        {
          targetServer = serverInfo;
          break;
        }
      }

      if (targetServer == null)
      {
        MessageBox.Show("アクションの追加に失敗しました。更新対象のデータが見つかりません。", "ZennoTo", System.Windows.MessageBoxButton.OK, MessageBoxImage.Exclamation);
        return;
      }

      // The action goes into the in-memory list only; Apply writes it to disk.
      targetServer.ActionList.Add(action);
      this.ServerInfo_AddNewAction(targetServer, action);
      m_modelControler.Update2DModelEditedStatus(targetServer.ServerID, true);

      if (toggleButtonPin.IsChecked == false)
      {
        toggleButtonPin.IsChecked = true;
      }

      // serverAnimation_Completed reads this ID to scroll to the new action rather than to the
      // server, then resets it to -1.
      m_addingActionID = action.ActionID;
      ScrollOnTargetServer(model);

      this.SetVisibilityApplyControl(System.Windows.Visibility.Visible);
    }

    /// <summary>
    /// 現在のアクション名の一覧から「baseName＋数字」の形式で、アクションの名前を返す
    /// </summary>
    /// <returns></returns>
    private string GetNewActionName(string baseName)
    {
      // Scans every action of every server, case-insensitively, and returns the lowest free
      // number: with Ping1 and ping2 present, Ping gives Ping3.
      bool existName = false;
      string newActionName = string.Empty;

      for (int i = 1; ; i++)
      {
        existName = false;
        foreach (MMTargetServer targetServer in m_serverConfiguration.ServerInfo.Values)
        {
          foreach (MMAction action in targetServer.ActionList)
          {
            if (action.Name.ToUpper() == string.Format("{0}{1}", baseName, i.ToString()).ToUpper())
            {
              existName = true;
            }
          }
        }

        if (!existName)
        {
          newActionName = string.Format("{0}{1}", baseName, i.ToString());
          break;
        }
      }

      return newActionName;
    }

    /// <summary>
    /// 追加された新規サーバーに対して、サーバー内で被らないアクションIDを付加する
    /// </summary>
    /// <param name="ServerID"></param>
    /// <returns></returns>
    private int GetNewActionID(int ServerID)
    {
      // Returns the largest ActionID on the server plus 1: IDs 1 and 4 give 5, an empty list gives
      // 1, and an unknown server gives 1.
      int ActionID = 0;

      MMTargetServer targetSever = null;
      // targetServerの取得
      foreach (MMTargetServer serverInfo in m_serverConfiguration.ServerInfo.Values)
      {
        if (serverInfo.ServerID == ServerID)
        {
          targetSever = serverInfo;
          break;
        }
      }

      if (targetSever == null)
      {
        ActionID = 1;
      }
      else
      {
        foreach (MMAction action in targetSever.ActionList)
        {
          if (ActionID < action.ActionID)
          {
            ActionID = action.ActionID;
          }
        }
        ActionID++;
      }
      return ActionID;
    }


    /// <summary>
    /// 2Dモデルダブルクリック対応（未使用）
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Model2DDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
    }

    /// <summary>
    /// サーバーのモデルが選択されたときに、その情報がある場所にスクロール表示する
    /// </summary>
    /// <param name="serverID"></param>
    public void SelectServerFromServerID(int serverID)
    {
      // A negative ID or an ID with no model does nothing.
      if (serverID < 0)
      {
        return;
      }

      List<_2DModelControl> serverList = m_modelControler.GetServerList();
      foreach (_2DModelControl control in serverList)
      {
        if (control.ServerID == serverID)
        {
          this.ScrollOnTargetServer(control);
          break;
        }
      }
    }

    /// <summary>
    /// 3D画像のサーバーモデルのクリックイベント処理
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Model2DClick(object sender, MouseButtonEventArgs e)
    {
      // Left click scrolls to the server; right click opens a one-item context menu and remembers
      // the model for the delete handler.
      _2DModelControl control = (_2DModelControl)sender;
      if (control == null)
      {
        return;
      }

      if (e.ChangedButton == MouseButton.Left)
      {
        this.ScrollOnTargetServer(control);
      }
      else if (e.ChangedButton == MouseButton.Right)
      {
        ContextMenu menu = new ContextMenu();
        MenuItem item = new MenuItem() { Header = "このサーバーを削除する" };
        item.Click += new RoutedEventHandler(MenuDeleteServer_Click);
        menu.Items.Add(item);

        m_deleteTargetServerModel = control;
        menu.IsOpen = true;
      }

      // Marking the event handled stops ancestor elements, such as the 3D grid, from acting on the
      // same click.
      e.Handled = true;
    }

    /// <summary>
    /// 立体マップのサーバー上メニュー、サーバーの削除メニューを選択したときの処理
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void MenuDeleteServer_Click(object sender, RoutedEventArgs e)
    {
      // Does nothing if no model was remembered from a right click.
      if (m_deleteTargetServerModel == null)
      {
        return;
      }

      this.DeleteTargetServer(m_deleteTargetServerModel);
      m_deleteTargetServerModel = null;
    }

    /// <summary>
    /// サーバーを削除する
    /// </summary>
    /// <param name="deleteServerModel"></param>
    private void DeleteTargetServer(_2DModelControl deleteServerModel)
    {
      try
      {
        // Removes the server image and its connection lines from the scene, the server entry by
        // name, its picture info and its panel control; circles are rebuilt later by Apply or
        // Cancel through m_existDeletedServer.
        App.g_log.Write(1, string.Format("Start delete server. target:{0}", deleteServerModel.Name), "MainWindow::DeleteTargetServer");
        // サーバー画像の列挙からViewport3Dオブジェクトを含むリストを削除
        this.modelsCountainer.Children.Remove(deleteServerModel.GetViewport2DVisual3D());

        // 連携されている線の列挙から対象の線を削除
        List<_3DModelControl> controlList = m_modelControler.GetConnectionList();
        foreach (_3DModelControl control in controlList)
        {
          if (control.ServerID == deleteServerModel.ServerID)
          {
            this.modelsCountainer.Children.Remove(control);
          }
        }

        // サーバーインフォーメーションのリストからサーバー削除
        m_serverConfiguration.RemoveServerInfo(deleteServerModel.Name);
        m_existDeletedServer = true;

        // 設定ファイルから削除
        m_managerConfiguration.RemoveServerPcitureInfo(deleteServerModel.ServerID);

        this.ServerInfo_DeleteServerInfo(deleteServerModel.ServerID);

        App.g_ManagerMain.AnnounceTargetServerInformationToTaskTray();
        this.SetVisibilityApplyControl(System.Windows.Visibility.Visible);
      }
      catch (Exception ex)
      {
        MessageBox.Show("サーバーの削除に失敗しました。\r\n" + ex.Message, "ZennoTo", System.Windows.MessageBoxButton.OK, MessageBoxImage.Exclamation);
        App.g_log.Write(1, ex.Message, "MainWindow:DeleteTargetServer");
      }
    }

    /// <summary>
    /// ターゲットサーバーの画像モデルがクリックされたときにサーバー情報を出す
    /// </summary>
    /// <param name="model"></param>
    private void ScrollOnTargetServer(_2DModelControl model)
    {
      // Turns the scene so the clicked server faces the camera, pulls the camera out and back in,
      // and leaves panel selection to serverAnimation_Completed.
      App.g_log.Write(2, string.Format("Start ScrollOnTargetServer. target={0}", model.Name), "ModelController::ScrollOnTargetServer");

      // A second scroll while one runs, or while the user is dragging the camera, is dropped.
      if (m_movingServer)
      {
        App.g_log.Write(2, "Stop scroll. m_movingServer = true", "ModelController::ScrollOnTargetServer");
        return;
      }
      else if (m_viewPort3DMouseController.IsMoving)
      {
        App.g_log.Write(2, "Stop scroll. ViewPort3DMouseController.IsMoving = true", "ModelController::ScrollOnTargetServer");
        return;
      }

      m_lastSelectedServerModel = model;

      // Locks mouse rotation for the length of the animation; serverAnimation_Completed unlocks
      // it.
      m_movingServer = true;
      m_viewPort3DMouseController.IsMoveX = false;
      m_viewPort3DMouseController.IsMoveZ = false;

      try
      {
        // 全てのサーバーの選択状態表現の枠を除く
        foreach (TargetServerControl control in dockServerInfoContainer.Children)
        {
          control.SetServerControlSelectionStatus(TargetServerControl.ServerControlSelectionStatus.Normal);
        }

        double rotateBaseAngle = 90;            // 右、前、左、奥　の経路を通る角度（回転中心）
        // Polar angle of the model: at (0.5, 0.5) atan gives 45 degrees; at (-0.5, 0.5) it gives
        // -45, and X < 0 adds 180 for 135; at (0, 0) 0/0 is NaN and the angle becomes 0.
        double rotateAngle = Math.Atan(model.Point.Y / model.Point.X);       // 回転する角度
        if (rotateAngle.Equals(double.NaN))
        {
          rotateAngle = 0;
        }
        else
        {
          rotateAngle *= 180 / Math.PI;
          if (model.Point.X < 0)
          {
            rotateAngle += 180;
          }
        }

        // Adding 90 brings the server to the viewing position: 45 degrees becomes 135.
        double setingAngle = rotateBaseAngle + rotateAngle;
        double fullAngle = 360;

        // サーバー移動時のアニメーション
        // 交互に360度足して回転させることで、サーバー画面の切り替え時にサーバーとサーバーが重なることを防ぐ
        if (m_isRotationAddTurn)
        {
          // On alternating scrolls a full turn is added, so 135 becomes 495; a negative angle
          // would get -360 instead.
          setingAngle += setingAngle >= 0 ? fullAngle : -fullAngle;
        }
        m_isRotationAddTurn = !m_isRotationAddTurn;

        m_setRotateAngle = setingAngle;
        // Relative change kept modulo 360: from a last angle of 135 to a target of 495, the total
        // grows by 360, which leaves it unchanged modulo 360.
        m_totalRotateAngle += (setingAngle - m_lastRotateAngle);
        m_totalRotateAngle %= 360;
        // Stores the angle without the extra turn, so the next scroll measures from the server's
        // actual position.
        m_lastRotateAngle = 90 + rotateAngle;
        

        Console.WriteLine(setingAngle);
        // 回転のアニメーション
        DoubleAnimation angleAnimation = new DoubleAnimation();
        // With IsAdditive the animation's output is added to the property's base value rather than
        // replacing it.
        angleAnimation.IsAdditive = true;
        angleAnimation.IsCumulative = false;
        angleAnimation.Duration = new System.Windows.Duration(TimeSpan.FromMilliseconds(700));
        angleAnimation.To = setingAngle;

        Storyboard storyboard = new Storyboard();
        Storyboard.SetTargetName(angleAnimation, "cameraAngleRotationZ");
        Storyboard.SetTargetProperty(angleAnimation, new PropertyPath(AxisAngleRotation3D.AngleProperty));
        storyboard.Children.Add(angleAnimation);

        // カメラの移動のアニメーション
        Point3DAnimationUsingKeyFrames cameraAnimation = new Point3DAnimationUsingKeyFrames();

        // The camera pulls out to three times its X and Y by 300 ms, holds until 700 ms, when the
        // 700 ms rotation ends, and is back at its start by 900 ms.
        LinearPoint3DKeyFrame beforePoint3D1 = new LinearPoint3DKeyFrame();
        beforePoint3D1.Value = new Point3D(camera.Position.X * 3, camera.Position.Y * 3, camera.Position.Z);
        beforePoint3D1.KeyTime = TimeSpan.FromMilliseconds(300);

        LinearPoint3DKeyFrame beforePoint3D2 = new LinearPoint3DKeyFrame();
        beforePoint3D2.Value = new Point3D(camera.Position.X * 3, camera.Position.Y * 3, camera.Position.Z);
        beforePoint3D2.KeyTime = TimeSpan.FromMilliseconds(700);

        LinearPoint3DKeyFrame afterPoint3D = new LinearPoint3DKeyFrame();
        afterPoint3D.Value = new Point3D(camera.Position.X, camera.Position.Y, camera.Position.Z);
        afterPoint3D.KeyTime = TimeSpan.FromMilliseconds(900);

        cameraAnimation.KeyFrames.Add(beforePoint3D1);
        cameraAnimation.KeyFrames.Add(beforePoint3D2);
        cameraAnimation.KeyFrames.Add(afterPoint3D);

        Storyboard.SetTargetName(cameraAnimation, "camera");
        Storyboard.SetTargetProperty(cameraAnimation, new PropertyPath(ProjectionCamera.PositionProperty));
        storyboard.Children.Add(cameraAnimation);

        // With FillBehavior Stop the animated properties return to their base values at the end,
        // so serverAnimation_Completed sets the resting angle itself.
        storyboard.FillBehavior = System.Windows.Media.Animation.FillBehavior.Stop;

        storyboard.Completed += new EventHandler(serverAnimation_Completed);

        // Adding a key that already exists throws, so the previous storyboard is removed first.
        viewPort3D.Resources.Remove("story2");
        viewPort3D.Resources.Add("story2", storyboard);
        storyboard.Begin();

        // 配置されている全3Dモデルを回転させる（アニメーション通りにずれないようにする）
        m_modelControler.RotateAll2DModel(m_setRotateAngle - m_viewPort3DMouseController.RotateAxisZ );

        // Points the mouse controller at the circle the selected model sits on.
        m_viewPort3DMouseController.InitializeCameraAngle(this.GetNowCircleCount(), model.CircleNumber);

        App.g_log.Write(2, "Exit ScrollOnTargetServer.", "MainWindow::ScrollOnTargetServer");
      }
      catch (Exception ex)
      {
        App.g_log.Write(1, "<Error> ScrollOnTargetServer " + ex.Message, "MainWindow::ScrollOnTargetServer");
      }

    }

    /// <summary>
    /// 立体マップの画像モデルの回転角度が完了
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void serverAnimation_Completed(object sender, EventArgs e)
    {
      // Unlocks scrolling and mouse rotation before anything else, so an error below cannot leave
      // the view locked.
      m_movingServer = false;
      m_viewPort3DMouseController.IsMoveX = true;
      m_viewPort3DMouseController.IsMoveZ = true;

      try
      {
        // 移動して停止する角度の修正　内部処理用変数値
        m_viewPort3DMouseController.SetEditedAngle(m_setRotateAngle);
        // Keeps the model sync angle equal to the new resting angle, so the next camera move
        // rotates models only by the user's change.
        m_lastCameraAngle = m_setRotateAngle;

        // Only an unselected control is selected and scrolled to; if the control is already
        // selected nothing more happens.
        foreach (TargetServerControl serverControl in dockServerInfoContainer.Children)
        {
          if (serverControl.ServerID == m_lastSelectedServerModel.ServerID)
          {
            serverControl.OpenActionControls();

            // 選択状態でないなら、Scrollして選択状態にする
            if (serverControl.GetNowServerControlSelectionStatus() != TargetServerControl.ServerControlSelectionStatus.Select)
            {
              serverControl.SetServerControlSelectionStatus(TargetServerControl.ServerControlSelectionStatus.Select);

              if (m_addingActionID == -1)
              {
                //　アクション目当てスクロールで無ければ、サーバー目あてスクロール
                ScrollTargetServerInfo(serverControl);
              }
              else
              {
                //　アクション目当てスクロール
                foreach (ActionControl control in serverControl.dockActionContainer.Children)
                {
                  if (control.ActionID == m_addingActionID)
                  {
                    ScrollTargetServerInfo(control);
                    break;
                  }
                }
                m_addingActionID = -1;
              }

              break;
            }
          }
        }
      }
      catch (Exception ex)
      {
        App.g_log.Write(1, "<Error> ScrollOnTargetServer completed event : " + ex.Message, "MainWindow::serverAnimation_Completed");
      }
      finally
      {
        // Resetting here as well keeps a stale action ID from steering the next scroll, even after
        // an error.
        m_addingActionID = -1;
      }

    }

    /// <summary>
    /// サーバー情報表示のスクロール
    /// </summary>
    /// <param name="control"></param>
    private void ScrollTargetServerInfo(UserControl control)
    {
      // Measures the control's offset inside the scroll content and scrolls to it; a control whose
      // top is at 420 in the content is scrolled to 420, putting it at the top of the view.
      try
      {

        // offsetを取得
        var v = this.scrollViewServerInfo.Content as UIElement;
        if (v == null)
        {
          return;
        }
        GeneralTransform gt = control.TransformToVisual(v);
        Point p = gt.Transform(new Point());

        // 取得したオフセットにスクロール
        this.scrollViewServerInfo.ScrollToVerticalOffset(p.Y);
      }
      catch (Exception ex)
      {
        App.g_log.Write(1, ex.Message, "MainWindow:ScrollTargetServerInfo");
      }


    }

    /// <summary>
    /// 現在表示されているサーバー情報の値が変わった時に呼ばれる
    /// 変更を適応、キャンセルするコントロールの表示
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void TargetServerInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Any property change on the shown server reveals the apply bar.
      this.SetVisibilityApplyControl(System.Windows.Visibility.Visible);
    }

    /// <summary>
    /// 地球（本体）クリックは、NotifierControlを表示する
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void modelSphere_MouseDown(object sender, MouseButtonEventArgs e)
    {
      // Only the left button opens the notifier overlay.
      if (e.ChangedButton != MouseButton.Left)
        return;
      try
      {
        this.ViewNotificationControl();
      }
      catch (Exception ex)
      {
        MessageBox.Show("通知設定の表示に失敗しました。\r\n" + ex.Message, "ZennoTo", System.Windows.MessageBoxButton.OK, MessageBoxImage.Exclamation);
        App.g_log.Write(1, "<Error> ViewNotificationControl failed:" + ex.Message, "MainWindow:modelSphere_MouseDown");
      }
    }

    /// <summary>
    /// 時間かかるため別メソッドにした画像による通知管理画面を表示する
    /// </summary>
    private void ViewNotificationControl()
    {
      App.g_log.Write(2, "Start ViewNotificationControl.", "MainWindow:ViewNotificationControl");
      // Closes the toolbox, flags the overlay as showing, and returns early if the camera is
      // already at the close-up point.
      if (buttonToolBox.IsChecked == true)
      {
        buttonToolBox.IsChecked = false;
      }

      m_isShowingNotifierSettings = true;
      Point3D mainCameraPoint = new Point3D(0, 0, 0.3);
      if (this.camera.Position == mainCameraPoint)
      {
        return;
      }
      // Saves the camera and the per-circle count before zooming, so buttonWrite_Click can return
      // the camera and detect a changed count.
      m_beforeMovingCameraPosition = this.camera.Position;
      m_beforeMovingCameraLookDirection = this.camera.LookDirection;
      m_maxServerCountPerCircleBeforeEditValue = m_managerConfiguration.ManagerData.ServersPerCircle;

      Storyboard sphereZoomStoryBoard = m_modelControler.CreateStoryboardSphereCloseup(this.camera, mainCameraPoint);
      sphereZoomStoryBoard.Completed += new EventHandler(storyboard_Completed);
      sphereZoomStoryBoard.FillBehavior = System.Windows.Media.Animation.FillBehavior.Stop;

      // Widens the field of view for the close-up.
      camera.FieldOfView = 120;

      // Tells the settings control whether unsaved server edits exist, judged by the visible apply
      // bar.
      m_notifierSettingControl.EditingServerInfo = (gridServerInfoApply.Visibility == System.Windows.Visibility.Visible);
      this.BeginStoryboard(sphereZoomStoryBoard);
    }

    /// <summary>
    /// Notifierへの拡大アニメーションが完了した
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void storyboard_Completed(object sender, EventArgs e)
    {
      // The zoom storyboard uses FillBehavior Stop, so the close-up position is set here
      // explicitly or the camera would jump back.
      camera.Position = new Point3D(0, 0, 0.3);
      camera.LookDirection = new Vector3D(0, 0, -0.3);

      try
      {
        // Guards against adding the overlay twice if it is already present.
        if (!this.gridAll.Children.Contains(m_gridCoverControl))
        {
          m_notifierSettingControl.ServerCount = m_serverConfiguration.ServerInfo.Count;

          if (m_NavigationTime) //今はナビゲーション
          {
            m_notifierSettingControl.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            m_notifierSettingControl.Margin = new Thickness(0, 0, 120, 0);
            // During the guide the overlay is inserted below the last two children, the guide
            // cover and guide control, so the guide stays on top; it is also pushed right with a
            // 120 margin.
            gridAll.Children.Insert(gridAll.Children.Count - 2, m_gridCoverControl);
            gridAll.Children.Insert(gridAll.Children.Count - 2, m_notifierSettingControl);
          }
          else
          {
            m_notifierSettingControl.Margin = new Thickness(0, 0, 0, 0);
            m_notifierSettingControl.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            gridAll.Children.Add(m_gridCoverControl);
            gridAll.Children.Add(m_notifierSettingControl);
          }
        }
      }
      catch (Exception ex)
      {
        App.g_log.Write(1, "<Error> ViewNotificationControl failed:" + ex.Message, "MainWindow:storyboard_Completed");
      }
    }

    /// <summary>
    /// 設定の変更を実行する
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void buttonWrite_Click(object sender, RoutedEventArgs e)
    {
      // Saves changed settings unless the guide is running, removes the overlay, and in a separate
      // try always runs the zoom-out, so a save error does not leave the camera in the close-up.
      bool circleCountChanged = false;
      App.g_log.Write(1, "Start save settings.", "MainWindow::buttonWrite_Click");
      try
      {

        if (!m_NavigationTime) //ナビゲーション中でない場合のみ保存する
        {

          // Each of the three parts is copied back and written only if the control reports it as
          // changed.
          if (m_notifierSettingControl.HasChangedNotifierSetting)
          {
            App.g_log.Write(3, "NotifierSettingControl.HasChangedNotifierSetting = true ", "MainWindow::buttonWrite_Click");
            m_notifierConfiguration = m_notifierSettingControl.SettingData;
            m_notifierConfiguration.WriteSettings();
          }

          if (m_notifierSettingControl.HasChangedWatchdogService)
          {
            App.g_log.Write(3, "NotifierSettingControl.HasChangedWatchdogService = true ", "MainWindow::buttonWrite_Click");
            m_serverConfiguration.WatchdogService = m_notifierSettingControl.WatchdogServiceData;
            m_serverConfiguration.WriteSettings();
          }

          if (m_notifierSettingControl.HasChangedManagerData)
          {
            App.g_log.Write(3, "NotifierSettingControl.HasChangedManagerData = true ", "MainWindow::buttonWrite_Click");
            m_managerConfiguration.ManagerData = m_notifierSettingControl.ManagerData;

            // Compared with the value saved at zoom-in: a change from 10 to 15 servers per circle
            // triggers a model rebuild below.
            circleCountChanged = m_managerConfiguration.ManagerData.ServersPerCircle != m_maxServerCountPerCircleBeforeEditValue;

            m_managerConfiguration.WriteSettings();

            // アニメーション停止オプションの設定内容を適応
            if (m_managerConfiguration.ManagerData.AnimationStopOption == (int)MManagerData.AnimationOption.Run)
            {
              if (!this.textFlowControl.GetFlowAllowanceProperty())
              {
                this.textFlowControl.ResumeFlowText();
              }
              this.StartSphereAroundAnimation();
            }
            else
            {
              this.StopSphereAroundAnimation();
              this.textFlowControl.SuspendFlowText();
            }

            // 背景画像
            SetBackgroundPicture(m_managerConfiguration.ManagerData.SpaceInfo.BackgroundPicture);

            // サーバー背景色
            m_modelControler.UpdateAll2DModelBackColor(m_managerConfiguration.ManagerData.SpaceInfo.ServerBackgroundColorNumber);
          }
        }


        // The overlay is removed whether or not anything was saved.
        gridAll.Children.Remove(m_gridCoverControl);
        gridAll.Children.Remove(m_notifierSettingControl);
      }
      catch (Exception ex)
      {
        MessageBox.Show("設定の保存に失敗しました。" + Environment.NewLine + ex.Message, "ZennoTo", System.Windows.MessageBoxButton.OK, MessageBoxImage.Exclamation);
        App.g_log.Write(1, ex.Message, "MainWindow:buttonWrite_Click");
      }

      try
      {
        if (circleCountChanged)
        {
          App.g_log.Write(1, "Start reload. Circle count changed.", "MainWindow::buttonWrite_Click");
          // 1つの円に表示するサーバー数が変わったので、モデルとカメラ位置を読み込み直す
          m_modelControler.SetMaxServerCountPerCircle(m_managerConfiguration.ManagerData.ServersPerCircle);
          ReloadModelsAndCameraPosition();
          m_beforeMovingCameraPosition = camera.Position;
          m_beforeMovingCameraLookDirection = camera.LookDirection;
        }

        // Animates from the close-up back to the saved camera position and direction;
        // storyboardEnd_Completed fixes the final values.
        Storyboard sphereZoomStoryBoard = m_modelControler.CreateStoryboardSphereLongShot(this.camera, m_beforeMovingCameraPosition, m_beforeMovingCameraLookDirection);
        sphereZoomStoryBoard.Completed += new EventHandler(storyboardEnd_Completed);
        sphereZoomStoryBoard.FillBehavior = System.Windows.Media.Animation.FillBehavior.Stop;

        viewPort3D.Resources.Remove("story1");     // 初めての場合以外は削除することで回転描画の乱れ防いでいる
        viewPort3D.Resources.Add("story1", sphereZoomStoryBoard);
        sphereZoomStoryBoard.Begin();
      }
      catch (Exception ex)
      {
        App.g_log.Write(1, ex.Message, "MainWindow:buttonWrite_Click:circleCountChanged");
      }
    }

    private void storyboardEnd_Completed(object sender, EventArgs e)
    {
      // With FillBehavior Stop the final camera values are set here, and clearing the flag lets
      // server clicks move the view again.
      camera.Position = m_beforeMovingCameraPosition;
      camera.LookDirection = m_beforeMovingCameraLookDirection;
      m_isShowingNotifierSettings = false;
    }

    /// <summary>
    /// マウスカーソルを変更
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void modelSphere_MouseEnter(object sender, MouseEventArgs e)
    {
      Cursor = Cursors.Hand;
    }

    /// <summary>
    /// マウスカーソルを変更
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void modelSphere_MouseLeave(object sender, MouseEventArgs e)
    {
      Cursor = Cursors.Arrow;
    }

    #endregion モデル関連の処理

    #region ドラッグドロップ関連

    private void DragSource_PreviewMouseMove(object sender, MouseEventArgs e)
    {
      // Starts a drag only with the left button down and no drag already running; buttons inside
      // the toolbox are left to their own click handling.
      if (e.LeftButton == MouseButtonState.Pressed && !m_dragDropData.IsDragging)
      {
        try
        {
          if (e.Source.GetType() == typeof(Button))
            return;
          Image image = (Image)e.Source;
          Point point = e.GetPosition(null);

          // mouse has moved far enough to initiate a drag
          if (Math.Abs(point.X - m_dragDropData.StartPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
            Math.Abs(point.Y - m_dragDropData.StartPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
          {
            // オブジェクトの名前からドラッグアンドドロップデータをセットする
            this.StartDragInProcAdorner(image);
          }
        }
        catch (Exception ex)
        {
          App.g_log.Write(1, ex.Message, "MainWindow:DragSource_PreviewMouseMove");
        }
      }
    }

    private void DragSource_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // mouse button pressed
      m_dragDropData.StartPoint = e.GetPosition(null);
    }

    // ドラッグアンドドロップイベント
    private void DragSource_GiveFeedback(object sender, GiveFeedbackEventArgs e)
    {
      // if we're using a custom UIElement for drag visualization
      if (m_dragDropData.DragdropWindow != null || m_dragDropData.DragScope != null)
      {
        // While the custom adorner is shown, the default drag cursors are turned off.
        e.UseDefaultCursors = false;
        e.Handled = true;
      }
    }

    /// <summary>
    /// ドラッグアンドドロップを開始する
    /// </summary>
    /// <param name="imageControl">ドラッグしているイメージコントロール</param>
    private void StartDragInProcAdorner(Image imageControl)
    {
      // adding events can only be done once DragSource has been loaded
      m_dragDropData.DragScope = Application.Current.MainWindow.Content as FrameworkElement;

      // enable dragscope for drop even if the original element is DragSource is disabled
      bool dragScopeAllowDropOriginalValue = m_dragDropData.DragScope.AllowDrop;
      m_dragDropData.DragScope.AllowDrop = true;

      GiveFeedbackEventHandler feedbackhandler = new GiveFeedbackEventHandler(DragSource_GiveFeedback);
      // Each handler is kept in a local so the finally block can detach exactly the same instance.
      DragSource.GiveFeedback += feedbackhandler;
      DragEventHandler draghandler = new DragEventHandler(Window_DragOver);
      m_dragDropData.DragScope.PreviewDragOver += draghandler;

      // add handler for dragging over target
      DragEventHandler targethandler = new DragEventHandler(DragScope_DragLeave);
      m_dragDropData.DragScope.DragLeave += targethandler;

      QueryContinueDragEventHandler querycontinuehandler = new QueryContinueDragEventHandler(DragScope_QueryContinueDrag);
      m_dragDropData.DragScope.QueryContinueDrag += querycontinuehandler;

      // add the adorner
      m_dragDropData.Adorner = new DragDropAdorner(m_dragDropData.DragScope, imageControl, true, 0.5);
      m_dragDropData.Layer = AdornerLayer.GetAdornerLayer(m_dragDropData.DragScope);
      m_dragDropData.Layer.Add(m_dragDropData.Adorner);

      m_dragDropData.IsDragging = true;
      m_dragDropData.DragHasLeftScope = false;
      try
      {
        string typeName = GetActionTypeNameFromImageControlName(imageControl.Name);
        DataObject data = new DataObject(DataFormats.Text, typeName);
        // DoDragDrop blocks until the drop or cancel, so the finally block runs only once the drag
        // has ended.
        DragDrop.DoDragDrop(DragSource, data, DragDropEffects.Move);
      }
      catch
      {
        throw;
      }
      finally
      {
        // dragging is done.  remove the adorner
        m_dragDropData.DragScope.AllowDrop = dragScopeAllowDropOriginalValue;
        AdornerLayer.GetAdornerLayer(m_dragDropData.DragScope).Remove(m_dragDropData.Adorner);
        m_dragDropData.Adorner = null;

        DragSource.GiveFeedback -= feedbackhandler;
        m_dragDropData.DragScope.DragLeave -= targethandler;
        m_dragDropData.DragScope.QueryContinueDrag -= querycontinuehandler;
        m_dragDropData.DragScope.PreviewDragOver -= draghandler;
        m_dragDropData.IsDragging = false;
      }

    }

    private string GetActionTypeNameFromImageControlName(string controlName)
    {
      string actionTypeName = string.Empty;
      // Maps toolbox image names to action type names; any other name becomes "Custom".
      switch (controlName)
      {
        case "imagePing":
          actionTypeName = "Ping";
          break;
        case "imagePort":
          actionTypeName = "Port";
          break;
        case "imageWeb":
          actionTypeName = "Web";
          break;
        case "imageDatabase":
          actionTypeName = "Database";
          break;
        case "imageHardware":
          actionTypeName = "Hardware";
          break;
        case "imageEventLog":
          actionTypeName = "EventLog";
          break;
        case "imageSysLog":
          actionTypeName = "SysLog";
          break;
        case "imageProcess":
          actionTypeName = "Process";
          break;
        default:
          actionTypeName = "Custom"; //このメソッドへの引数の取得ミスを検出するには、ここを「string.Empty;」にする
          break;
      }
      return actionTypeName;
    }

    private void DragScope_QueryContinueDrag(Object sender, QueryContinueDragEventArgs e)
    {
      // Cancels the drag once DragScope_DragLeave has seen the pointer leave the scope.
      if (m_dragDropData.DragHasLeftScope)
      {
        e.Action = DragAction.Cancel;
        e.Handled = true;
      }
    }

    private void DragScope_DragLeave(object sender, DragEventArgs e)
    {
      // Counts as leaving only when the event comes from the scope itself and the point lies
      // outside its content bounds.
      if (e.OriginalSource == m_dragDropData.DragScope)
      {
        Point point = e.GetPosition(m_dragDropData.DragScope);

        if (!VisualTreeHelper.GetContentBounds(m_dragDropData.DragScope).Contains(point))
        {
          m_dragDropData.DragHasLeftScope = true;
          e.Handled = true;
        }
      }
    }

    private void Window_DragOver(object sender, DragEventArgs args)
    {
      // Keeps the adorner under the pointer, in scope coordinates.
      if (m_dragDropData.Adorner != null)
      {
        m_dragDropData.Adorner.LeftOffset = args.GetPosition(m_dragDropData.DragScope).X;
        m_dragDropData.Adorner.TopOffset = args.GetPosition(m_dragDropData.DragScope).Y;
      }
    }

    #endregion ドラッグドロップ関連

    #region 画面右側メニュー

    #region AddServer
    /// <summary>
    /// サーバー追加イベント処理
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void buttonAddServer_Click(object sender, RoutedEventArgs e)
    {
      // アニメーションがなくなって、即座にコントロールの初期化を行うので、カメラが動いている時に押されたら処理をしない
      if (m_viewPort3DMouseController.IsMoving)
      {
        return;
      }
      // Also called by guide Step10, which bypasses the camera-moving check.
      this.AddNewServer();
    }

    /// <summary>
    /// サーバー情報を新規で追加する
    /// サーバー情報内のデータ、線の数が変わるので、それもまとめて行う
    /// </summary>
    private void AddNewServer()
    {
      // Adds one server named "New ServerN"; a server that opens a new circle rebuilds the whole
      // scene, otherwise only its own model, lines and the circles are added.
      App.g_log.Write(1, string.Format("Start adding server. Server count per circle:{0} Server count:{1}", m_managerConfiguration.ManagerData.ServersPerCircle, m_serverConfiguration.ServerInfo.Count), "MainWindow::AddNewServer");
      try
      {
        // 新しい円ができるパターンなら、全体を読み込み直すフラグを立てる
        bool isNewCircle = false;
        // A new circle begins when the count is 0 or a multiple of the per-circle count: with 10
        // per circle and 20 servers, the next server starts the third circle.
        if (m_serverConfiguration.ServerInfo.Count <= 0)
        {
          isNewCircle = true;
        }
        else if (m_serverConfiguration.ServerInfo.Count % m_managerConfiguration.ManagerData.ServersPerCircle == 0)
        {
          isNewCircle = true;
        }
        else
        {
          isNewCircle = false;
        }

        // Hard limit of 90 servers, checked before the per-circle limit.
        if (m_serverConfiguration.ServerInfo.Count >= 90)
        {
          MessageBox.Show("サーバーはこれ以上追加できません。", "ZennoTo", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
          return;
        }

        // At most three circles: with 10 per circle, 30 servers refuses another.
        if ((m_managerConfiguration.ManagerData.ServersPerCircle * 3) <= m_serverConfiguration.ServerInfo.Count)
        {
          MessageBox.Show("サーバーが追加できません。\r\n不要なサーバーを削除するか、1つの円に表示するサーバー数を大きくしてください。", "ZennoTo", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
          return;
        }

        string name = GetNewServerName();
        // An empty name means New Server1 to New Server90 are all taken.
        if (name == string.Empty)
        {
          MessageBox.Show("追加したサーバーのプロパティを設定してから、サーバーを追加してください。", "ZennoTo", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
          return;
        }

        MMTargetServer newServer = new MMTargetServer();
        newServer.ServerID = this.GetNewServerID();
        newServer.Name = name;
        newServer.Type = TargetServerType.None;
        newServer.IPAddress = string.Empty;
        newServer.IPAddressType = 0;
        // Added in memory only; Apply writes it, and the flag lets Cancel rebuild the scene
        // without it.
        m_serverConfiguration.AddServerInfo(newServer);
        m_existAddedServer = true;

        //3Dモデルを置き直し
        if (isNewCircle)
        {
          // A rebuild creates fresh models, so the edited flags are saved first and set again
          // afterwards.
          List<int> editedList = m_modelControler.GetEditedServerIDList();

          this.ReloadModelsAndCameraPosition();

          // 保存していた編集状態を戻す
          foreach (int id in editedList)
          {
            m_modelControler.Update2DModelEditedStatus(id, true);
          }
        }
        else
        {
          // 2Dモデル（立体マップのサーバー画像 Viewport3Dコントロール）
          _2DModelControl newServerModelControl = null;
          // 立体マップのサーバー枠線モデル
          _3DModelControl activeConnectionControl = null;   // active線
          _3DModelControl passiveConnectionControl = null;   // passive線
          // newServer単品分のモデルを作る
          m_modelControler.AddNewServer(newServer, out newServerModelControl, out activeConnectionControl, out passiveConnectionControl);


          // 立体マップのサーバー画像イベント登録
          newServerModelControl.ModelClick += new _2DModelControl.ModelClickEventHandler(this.Model2DClick);
          newServerModelControl.ModelDoubleClick += new _2DModelControl.ModelDoubleClickEventHandler(this.Model2DDoubleClick);
          newServerModelControl.ActionSettingDropped += new _2DModelControl.SettindDropEventHandler(this.Model2DDropped);

          //　立体マップのサーバー画像、枠線を立体シーンに登録する
          modelsCountainer.Children.Add(newServerModelControl.GetViewport2DVisual3D());
          modelsCountainer.Children.Add(activeConnectionControl);
          modelsCountainer.Children.Add(passiveConnectionControl);

          // 円のモデルを表示させる
          this.ReloadCircleModel();

          // 全部の3Dモデルを回転させて、新しい3次元モデルにいるサーバーを定位置にもってくる
          m_modelControler.RotateAll2DModel(m_totalRotateAngle);
          m_viewPort3DMouseController.SetEditedAngle(m_totalRotateAngle);

          // モデルの背景色を変える（全てのモデルの背景色をそろえたいため）
          m_modelControler.Update2DModelBackColor(newServerModelControl.ServerID, m_managerConfiguration.ManagerData.SpaceInfo.ServerBackgroundColorNumber);
        }

        //　サーバー編集中のフラグ
        m_modelControler.Update2DModelEditedStatus(newServer.ServerID, true);

        //　新しいモデルに切り替え
        this.SelectServerFromServerID(newServer.ServerID);

        // サーバー情報窓にサーバー情報追加
        this.ServerInfo_AddServerInfo(newServer);

        // サーバー情報を表示する
        if (toggleButtonPin.IsChecked == false)
        {
          toggleButtonPin.IsChecked = true;
        }

        App.g_ManagerMain.AnnounceTargetServerInformationToTaskTray();
      }
      catch (Exception ex)
      {
        MessageBox.Show(string.Format("サーバーの追加に失敗しました。\r\n{0}", ex.Message), "ZennoTo", System.Windows.MessageBoxButton.OK, MessageBoxImage.Exclamation);
        App.g_log.Write(1, string.Format("<Error> adding server failed. {0}", ex.Message));
      }
    }

    private int GetNewServerID()
    {
      // Largest ID plus 1: IDs 1, 2 and 5 give 6, and an empty list gives 1.
      int serverID = 0;
      foreach (MMTargetServer server in m_serverConfiguration.ServerInfo.Values)
      {
        if (serverID <= server.ServerID)
        {
          serverID = server.ServerID;
        }
      }

      return serverID + 1;
    }

    private void ReloadModelsAndCameraPosition()
    {
      // Rebuilds the scene, reapplies a non-zero background colour and resets every rotation angle
      // and the camera to the defaults for the current circle count.
      App.g_log.Write(2, "Start ReloadModelsAndCameraPosition.", "MainWindow::ReloadModelsAndCameraPosition");
      this.LoadServerModelWithConnection();

      // サーバーモデル背景色をつける
      if (m_managerConfiguration.ManagerData.SpaceInfo.ServerBackgroundColorNumber != 0)
      {
        m_modelControler.UpdateAll2DModelBackColor(m_managerConfiguration.ManagerData.SpaceInfo.ServerBackgroundColorNumber);
      }

      m_lastCameraAngle = 0;
      m_viewPort3DMouseController.SetEditedAngle(0);
      m_viewPort3DMouseController.SetDefaultCameraPosition(GetDefaultCameraPosition());
      m_viewPort3DMouseController.InitializeCameraAngle(this.GetNowCircleCount());
    }

    private string GetNewServerName()
    {
      // Tries New Server1 to New Server90 case-insensitively and returns the first free one; if
      // all 90 are taken, an empty string is returned.
      string name = string.Empty;
      string newServerBaseName = "New Server{0}";
      for (int i = 1; i <= 90; i++)
      {
        bool existName = false;
        foreach (MMTargetServer server in m_serverConfiguration.ServerInfo.Values)
        {
          if (server.Name.ToUpper() == string.Format(newServerBaseName, i.ToString()).ToUpper())
          {
            existName = true;
            break;
          }
        }

        if (!existName)
        {
          name = string.Format(newServerBaseName, i.ToString());
          break;
        }
      }

      return name;
    }
    #endregion AddServer

    #endregion 画面右側メニュー

    #region サーバー設定画面下のボタン関連

    /// <summary>
    /// サーバー情報画面に表示されているサーバー情報を一時保持して、重複を確認する
    /// APply処理で、サーバーは情報を保持しているクラスのフィールドに保存する
    /// </summary>
    /// <returns></returns>
    private bool CheckAndStockServerInfo()
    {
      //重複サーバー名確認用リスト
      List<string> testServerNameList = new List<string>();
      //重複アクション名確認用リスト
      List<string> testActionNameList = new List<string>();

      // First pass checks for duplicates; only if it succeeds does the second pass replace
      // ServerInfo with the servers read from the panel, in panel order.
      foreach (TargetServerControl control in dockServerInfoContainer.Children)
      {
        MMTargetServer targetServer = control.GetTargetServerInfo();
        // A control returning null stops the check without a message.
        if (targetServer == null)
        {
          return false;
        }

        // サーバー名重複チェック
        if (testServerNameList.Contains(targetServer.Name.ToUpper()))
        {
          MessageBox.Show(string.Format("サーバー名{0}が重複しています。\r\n同じサーバー名は登録できません。", targetServer.Name), "ZennoTo", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
          return false;
        }
        testServerNameList.Add(targetServer.Name.ToUpper());

        // アクション名重複確認
        foreach (MMAction action in targetServer.ActionList)
        {
          // Action names must be unique across all servers, not just within one, matching the
          // global scan in GetNewActionName.
          if (testActionNameList.Contains(action.Name.ToUpper()))
          {
            MessageBox.Show(string.Format("[{0}]\r\nアクション名{1}が重複しています。\r\n同じアクション名は登録できません。", targetServer.Name, action.Name), "ZennoTo", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
            return false;
          }
          testActionNameList.Add(action.Name.ToUpper());
        }

      }

      // 画面上のサーバー情報を入れ直す
      this.m_serverConfiguration.ClearServerInfo();
      // The server list is rebuilt from the controls, so anything not shown in the panel is
      // dropped.
      foreach (TargetServerControl control in this.dockServerInfoContainer.Children)
      {
        MMTargetServer server = control.GetTargetServerInfo();
        m_serverConfiguration.AddServerInfo(server);
      }

      return true;
    }
    #endregion サーバー設定画面下のボタン関連

    #region Animation

    private void StartServerSettingGridAnimation(bool isShow)
    {
      m_isShowingServerSetting = isShow;
      int toWidth = isShow ? 320 : 0;
      GridLengthAnimation setttingGridAnimation = new GridLengthAnimation();
      setttingGridAnimation.FillBehavior = System.Windows.Media.Animation.FillBehavior.HoldEnd;
      setttingGridAnimation.To = toWidth;
      setttingGridAnimation.Duration = new System.Windows.Duration(TimeSpan.FromMilliseconds(300));
    }

    private void StartSettingMenuAnimation(bool isShow)
    {
      // Showing makes the menu visible before fading in over 200 ms; hiding fades out and
      // collapses it only when the fade ends.
      if (isShow)
      {
        gridMenu.Visibility = System.Windows.Visibility.Visible;
      }
      DoubleAnimation da = new DoubleAnimation();
      da.To = isShow ? 1 : 0;
      da.Duration = new System.Windows.Duration(TimeSpan.FromMilliseconds(200));
      if (!isShow)
      {
        da.Completed += new EventHandler(StartSettingMenuAnimation_Completed);
      }
      this.gridMenu.BeginAnimation(OpacityProperty, da);
    }

    private void StartSettingMenuAnimation_Completed(object sender, EventArgs e)
    {
      gridMenu.Visibility = System.Windows.Visibility.Collapsed;
    }

    private void ExitLabelAnimationCompleted(object sender, EventArgs e)
    {
      this.SetVisibilityApplyControl(System.Windows.Visibility.Collapsed);
    }

    /// <summary>
    /// サーバー情報変更の表示の有効、無効のアニメーション付きの切り替え
    /// </summary>
    /// <param name="visibility"></param>
    private void SetVisibilityApplyControl(System.Windows.Visibility visibility)
    {
      // Nothing happens while the window is still initialising.
      if (!m_isWindowLoaded)
      {
        return;
      }
      // Only a change of state starts an animation; asking for the current state does nothing.
      if (this.gridServerInfoApply.Visibility != visibility)
      {
        DoubleAnimation animation = new DoubleAnimation();
        // Showing makes the bar opaque at once and pulses its border from 0 to 1 and back every
        // 500 ms, without end.
        if (visibility == System.Windows.Visibility.Visible)
        {
          this.gridServerInfoApply.Opacity = 1;
          gridServerInfoApply.Visibility = System.Windows.Visibility.Visible;
          buttonServerInfoCancel.Visibility = System.Windows.Visibility.Visible;

          animation.From = 0;
          animation.To = 1;
          animation.AutoReverse = true;
          animation.Duration = new System.Windows.Duration(TimeSpan.FromMilliseconds(500));
          animation.RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever;
          this.borderServerInfoApply.BeginAnimation(OpacityProperty, animation);
        }
        else
        {
          // Hiding fades the bar and cancel button over 500 ms; FillBehavior Stop returns their
          // opacity to 1 afterwards, so the next show starts opaque.
          animation.From = 1;
          animation.To = 0;
          animation.AutoReverse = false;
          animation.Duration = new System.Windows.Duration(TimeSpan.FromMilliseconds(500));
          animation.Completed += new EventHandler(ApplyButtonAnimation_Completed);
          animation.FillBehavior = System.Windows.Media.Animation.FillBehavior.Stop;
          this.gridServerInfoApply.BeginAnimation(OpacityProperty, animation);
          this.buttonServerInfoCancel.BeginAnimation(OpacityProperty, animation);
        }
      }
    }

    private void ApplyButtonAnimation_Completed(object sender, EventArgs e)
    {
      // Collapsing after the fade removes both from layout.
      gridServerInfoApply.Visibility = System.Windows.Visibility.Collapsed;
      buttonServerInfoCancel.Visibility = System.Windows.Visibility.Collapsed;
    }

    private void StartApplyBorderAnimation()
    {
      DoubleAnimation applyButtonAnimation = new DoubleAnimation();
      applyButtonAnimation.From = 0;
      applyButtonAnimation.To = 1;
      applyButtonAnimation.Duration = new System.Windows.Duration(TimeSpan.FromMilliseconds(500));
      applyButtonAnimation.AutoReverse = true;
      applyButtonAnimation.RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever;
    }

    #endregion Animation

    #region 通知関連

    /// <summary>
    /// 診断結果総合を読み込んだ際、成功の場合、診断結果総合クラスから、診断結果の通知ファイルの各コントロールを読み込む
    /// </summary>
    /// <param name="result"></param>
    /// <param name="needInvoke"></param>
    public void WatchDogResultChanged(WatchdogResultGeneral result, bool needInvoke)
    {
      // Results stored and drawn only outside the guide; when called off the UI thread, needInvoke
      // makes Dispatcher.Invoke run the drawing synchronously on it.
      App.g_log.Write(3, string.Format("Start WatchDogResultChanged. needInvoke = {0}", needInvoke), "MainWindow::WatchDogResultChanged");
      if (result == null)
      {
        App.g_log.Write(1, "result reading failed.", "MainWindow::WatchDogResultChanged");
        return;
      }

      if (m_NavigationTime)
      {
        App.g_log.Write(2, "In navigation time, watchdog result skipped.", "MainWindow::WatchDogResultChanged");
        return;
      }

      m_watchdogResultGeneral = result;
      if (m_isWindowLoaded)
      {
        if (needInvoke)
        {
          // Watchdog status On counts as moving.
          this.Dispatcher.Invoke(new Action<bool>(DrawServiceStatus), result.Status == (int)MMWatchdogService.WatchdogControl.On);
        }
        else
        {
          this.DrawServiceStatus(result.Status == (int)MMWatchdogService.WatchdogControl.On);
        }
      }
    }

    /// <summary>
    /// 現在のサービスの状況によって、移動を止める
    /// </summary>
    /// <param name="isMoving">WatchDogServiceが監視を行っているか</param>
    private void DrawServiceStatus(bool isMoving)
    {
      App.g_log.Write(3, string.Format("Start DrawServiceStatus. Status:{0}", isMoving), "MainWindow::DrawServiceStatus");
      try
      {

        // A disabled power button means the service had stopped; it is enabled again only once the
        // service reports Running.
        if (this.buttonPower.IsEnabled == false)
        {
          if (App.g_ManagerMain.ServiceController.GetStatusWithReflesh() == System.ServiceProcess.ServiceControllerStatus.Running)
          {
            this.buttonPower.IsEnabled = true;

            // With the watchdog running, the sphere restarts and STOP, NO_ACTION or SERVICE_STOP
            // text changes to NORMAL.
            if (isMoving)
            {
              this.StartSphereAroundAnimation();

              UserControls.TextFlowControl.TextFlowStatus status = this.textFlowControl.GetTextFlowStatus();
              if (status == UserControls.TextFlowControl.TextFlowStatus.STOP
                || status == UserControls.TextFlowControl.TextFlowStatus.NO_ACTION
                || status == UserControls.TextFlowControl.TextFlowStatus.SERVICE_STOP)
              {
                this.textFlowControl.SetTextFlowStatus(UserControls.TextFlowControl.TextFlowStatus.NORMAL);
              }

              App.g_ManagerMain.AnnounceWatchdogServiceStatusToTaskTray();     // サービスが動いて居なければ、TrayIconに赤×を表示する
            }
          }
        }
        else
        {
          // OnからOnの状態でも、ステータスが停止状態になっていたら、電源スイッチがOn状態に戻してあげる
          // 如何なる状態でも、ステータスが動いていたら、電源スイッチがOn状態に戻してあげる
          if (isMoving)
          {
            if (this.buttonPower.IsChecked == false)
            {
              this.StartSphereAroundAnimation();

              UserControls.TextFlowControl.TextFlowStatus status = this.textFlowControl.GetTextFlowStatus();
              if (status == UserControls.TextFlowControl.TextFlowStatus.STOP
                || status == UserControls.TextFlowControl.TextFlowStatus.NO_ACTION)
              {
                this.textFlowControl.SetTextFlowStatus(UserControls.TextFlowControl.TextFlowStatus.NORMAL);
              }

              this.buttonPower.IsChecked = true;
              App.g_ManagerMain.AnnounceTargetServerInformationToTaskTray();
              App.g_log.Write(1, "<Check> Discovered watchdog service running.", "MainWindow::DrawServiceStatus");
            }
          }

          if (!isMoving)
          {
            // A stopped watchdog with the button on stops the sphere, border, model and line
            // animations, shows STOP and turns the button off.
            if (this.buttonPower.IsChecked == true)
            {
              // 地球の動きのアニメーションを止める
              this.StopSphereAroundAnimation();

              // 警告枠の線の色のアニメーションを止める
              m_windowAlertAnimation.Stop();

              // サーバー画像のアニメーションを止める
              this.m_modelControler.StopAll2DModelAnimation();

              // サーバー内線の色のアニメーションを普通にする
              this.m_modelControler.StopAllConnectionColorAnimation();

              // テキストフローコントロールを停止表示にする
              this.textFlowControl.SetTextFlowStatus(UserControls.TextFlowControl.TextFlowStatus.STOP);

              this.buttonPower.IsChecked = false;
              App.g_ManagerMain.AnnounceTargetServerInformationToTaskTray();
              App.g_log.Write(1, "<Check> Discovered watchdog service stopped.", "MainWindow::DrawServiceStatus");
            }
          }
        }
      }
      catch (Exception ex)
      {
        App.g_log.Write(1, ex.Message, "MainWindow::DrawServiceStatus");
      }

    }

    /// <summary>
    /// 各種検査の結果データが変わったときイベント
    /// 2Dモデルに更新イベント登録、フレームの点滅アニメーションの制御、テキストフローコントロールの文字制御を行う
    /// </summary>
    /// <param name="result"></param>
    /// <param name="needInvoke"></param>
    public void ResultFileChanged(ResultGeneral result, bool needInvoke)
    {
      // Updates the stored result on the calling thread under the list's lock, then the border
      // animation, the model and the panel, each through the dispatcher when needInvoke is set.
      App.g_log.Write(3, string.Format("Start ResultFileChanged. needInvoke = {0}", needInvoke), "MainWindow::ResultFileChanged");
      if (result == null)
      {
        App.g_log.Write(1, "reading result failed.", "MainWindow::ResultFileChanged");
        return;
      }

      // 各種検査の最後の値の更新
      UpdateResultData(result);

      // gridAllの枠を点滅させるか ストーリーボードの制御
      if (needInvoke)
      {
        this.Dispatcher.Invoke(new Action(ControlWindowBorderAnimation));
      }
      else
      {
        ControlWindowBorderAnimation();
      }

      // 2Dモデルに更新イベント登録
      if (m_serverConfiguration.ServerInfo.ContainsKey(result.ServerName))
      {
        if (needInvoke)
        {
          this.Dispatcher.Invoke(new Action<ArrayList, ResultGeneral, int>(this.UpdateServerModel), m_serverConfiguration.ServerInfo[result.ServerName].ActionResultList, result, m_serverConfiguration.ServerInfo[result.ServerName].ServerID);
        }
        else
        {
          UpdateServerModel(m_serverConfiguration.ServerInfo[result.ServerName].ActionResultList, result, m_serverConfiguration.ServerInfo[result.ServerName].ServerID);
        }
      }
      else
      {
        App.g_log.Write(1, "<ALERT> server of update was not found.", "MainWindow::ResultFileChanged");
      }

      // テキストフローコントロールの文字を更新する
      if (needInvoke)
      {
        this.Dispatcher.Invoke(new Action<ResultGeneral>(this.UpdateServerProperty), result);
      }
      else
      {
        UpdateServerProperty(result);
      }
    }

    /// <summary>
    /// 2Dモデルに更新する
    /// </summary>
    /// <param name="resultList"></param>
    /// <param name="result"></param>
    /// <param name="serverID"></param>
    private void UpdateServerModel(ArrayList resultList, ResultGeneral result, int serverID)
    {
      // Does nothing before the ModelControler exists.
      if (m_modelControler != null)
      {
        m_modelControler.UpdateServerModelStatus(resultList, result, serverID);
      }
    }

    private void UpdateServerProperty(ResultGeneral result)
    {
      // Updates the server's panel control; in an alert it opens the panel and the action list and
      // scrolls only if something had to be opened.
      App.g_log.Write(3, string.Format("Start UpdateServerProperty. action= {0}", result.ActionName), "MainWindow::UpdateServerProperty");
      if (!m_serverConfiguration.ServerInfo.ContainsKey(result.ServerName))
      {
        App.g_log.Write(1, "Target of update is not found.", "MainWindow::UpdateServerProperty");
        return;
      }

      MMTargetServer server = m_serverConfiguration.ServerInfo[result.ServerName];
      ManagerGlobal.AlertStatus alertStatus = ManagerGlobal.GetAlertStatus(server);

      foreach (TargetServerControl control in this.dockServerInfoContainer.Children)
      {
        if (control.ServerID == server.ServerID)
        {
          control.UpdateServerInfo(server);
          control.UpdateResult(result);

          if (alertStatus.AlertMode)
          {
            // サーバー情報を表示する
            bool needScroll = false;
            if (toggleButtonPin.IsChecked == false)
            {
              toggleButtonPin.IsChecked = true;
              needScroll = true;
            }

            // アクション情報を見えるようにスクロールさせるかの条件
            if (!control.IsOpenActionControl())
            {
              control.OpenActionControls();
              needScroll = true;
            }

            // Nothing had to be opened, so the user's current scroll position is kept.
            if (!needScroll)
            {
              break;
            }

            // サーバー情報画面をスクロールさせる
            this.ScrollTargetServerInfo(control);
          }

          break;
        }
      }

      // テキストフローコントロールの文字設定
      if (alertStatus.AlertMode)
      {
        if (this.textFlowControl.GetTextFlowStatus() != UserControls.TextFlowControl.TextFlowStatus.ALERT)
        {
          this.textFlowControl.CompleteFailureActionName = alertStatus.ActionName;
          this.textFlowControl.SetTextFlowStatus(UserControls.TextFlowControl.TextFlowStatus.ALERT);
        }
      }
      else
      {
        // Outside an alert, any status other than ALERT or NORMAL returns to NORMAL; ALERT clears
        // only when the result is from the recorded action or none is recorded, e.g. a Ping1 alert
        // survives an OK from Web1 but clears on an OK from Ping1.
        if (this.textFlowControl.GetTextFlowStatus() != UserControls.TextFlowControl.TextFlowStatus.ALERT
          && this.textFlowControl.GetTextFlowStatus() != UserControls.TextFlowControl.TextFlowStatus.NORMAL)
        {
          this.textFlowControl.SetTextFlowStatus(UserControls.TextFlowControl.TextFlowStatus.NORMAL);
          this.textFlowControl.CompleteFailureActionName = string.Empty;
        }
        else if (this.textFlowControl.GetTextFlowStatus() == UserControls.TextFlowControl.TextFlowStatus.ALERT)
        {
          if (result.ActionName == this.textFlowControl.CompleteFailureActionName
            || this.textFlowControl.CompleteFailureActionName == string.Empty)
          {
            this.textFlowControl.SetTextFlowStatus(UserControls.TextFlowControl.TextFlowStatus.NORMAL);
            this.textFlowControl.CompleteFailureActionName = string.Empty;
          }
        }
      }
    }

    /// <summary>
    /// サーバー情報に最新のデータを供給する
    /// </summary>
    /// <param name="result"></param>
    private void UpdateResultData(ResultGeneral result)
    {
      App.g_log.Write(3, string.Format("Start UpdateResultData. action= {0}", result.ActionName), "MainWindow::UpdateResultData");
      if (!m_serverConfiguration.ServerInfo.ContainsKey(result.ServerName))
      {
        App.g_log.Write(1, "Target of update is not found.", "MainWindow::UpdateResultData");
        return;
      }

      MMTargetServer server = m_serverConfiguration.ServerInfo[result.ServerName];
      bool existSameResult = false;
      try
      {
        // Takes the same SyncRoot as ClearAllActionResult, so a clear and an update never
        // interleave on one list.
        lock (server.ActionResultList.SyncRoot)
        {
          // Replaces the result with the same action name, compared case-insensitively, or appends
          // it: a new "PING1" result replaces "Ping1".
          for (int i = 0; i < server.ActionResultList.Count; i++)
          {
            // アクション名が被っていたら、更新、被っていなかったら追加
            if (((ResultGeneral)(server.ActionResultList[i])).ActionName.ToUpper() == result.ActionName.ToUpper())
            {
              server.ActionResultList[i] = result;
              existSameResult = true;
              break;
            }
          }

          if (!existSameResult)
          {
            server.ActionResultList.Add(result);
          }
        }
      }
      catch (Exception ex)
      {
        App.g_log.Write(1, ex.Message, "MainWindow::UpdateResultData");
      }
    }

    /// <summary>
    /// アクションのうちのひとつでも、ターゲットサーバー停止のエラーが出たらアニメーションをする
    /// </summary>
    private void ControlWindowBorderAnimation()
    {
      App.g_log.Write(3, "Start ControlWindowBorderAnimation.", "MainWindow::ControlWindowBorderAnimation");
      // Blinks the border if any server has every valid action reporting CompleteFailure; a
      // missing result or any other response for one valid action rules that server out.
      bool needStartAnimation = false;

      foreach (MMTargetServer server in m_serverConfiguration.ServerInfo.Values)
      {

        // Reset per server, so a server with no valid actions never starts the blinking: with A
        // having Ping1 failed and Web1 OK, and B having every valid action failed, B alone starts
        // it.
        needStartAnimation = false;
        foreach (MMAction action in server.ActionList)
        {
          // 有効な項目だけ診断
          if (action.Validity == ActionValidity.Valid)
          {
            // アクションごとの結果を取得
            ResultGeneral result = server.GetActionResult(action.Name);
            if (result == null)
            {
              needStartAnimation = false;
              break;
            }

            if (result.Response == ActionResultType.CompleteFailure)
            {
              App.g_log.Write(1, "Result has ActionResultType.CompleteFailure.", "MainWindow::ControlWindowBorderAnimation");
              needStartAnimation = true;
            }
            else
            {
              needStartAnimation = false;
              break;
            }
          }


        }

        if (needStartAnimation)
        {
          break;
        }
      }


      if (needStartAnimation)
      {
        App.g_log.Write(2, "Start window alert animation.", "MainWindow::ControlWindowBorderAnimation");
        // Begin restarts the storyboard each time a result arrives while the condition holds.
        m_windowAlertAnimation.Begin();
      }
      else
      {
        App.g_log.Write(2, "Stop window alert animation.", "MainWindow::ControlWindowBorderAnimation");
        m_windowAlertAnimation.Stop();
      }

    }

    void versionInfoControl_MouseDown(object sender, MouseButtonEventArgs e)
    {
      try
      {
        // Removes both overlays; removing a child that is absent does nothing.
        gridAll.Children.Remove(m_gridCoverControl);
        gridAll.Children.Remove(m_versionInfoControl);
      }
      catch { }
    }

    /// <summary>
    /// ヘルプボタンを押したときの処理
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void buttonHelp_Click(object sender, RoutedEventArgs e)
    {
      // The presence of the shared cover grid decides whether the version overlay is closed or
      // opened.
      if (gridAll.Children.Contains(m_gridCoverControl))
      {
        gridAll.Children.Remove(m_versionInfoControl);
        gridAll.Children.Remove(m_gridCoverControl);
      }
      else
      {
        gridAll.Children.Add(m_gridCoverControl);
        gridAll.Children.Add(m_versionInfoControl);
      }
    }
    #endregion 通知関連

    #region ウィンドウイベント

    /// <summary>
    /// ウィンドウをシステムから閉じようとしたとき、ウィンドウを表示しない状態にしてキャンセルする
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      try
      {
        // 画面は閉じない（非表示に設定で終了する）
        e.Cancel = true;
        Hide();
      }
      catch { }
    }

    /// <summary>
    /// 電源スイッチを押した時の処理
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void buttonPower_Click(object sender, RoutedEventArgs e)
    {

      // Click fires after the toggle, so an unchecked button means the user just switched it off.
      if (buttonPower.IsChecked == false)
      {
        // 電源状態をOnからOffにする時 - 動いているところを停止させる

        // 編集状態なら、動かさない、現在編集中の設定状況を無視することになるため
        if (gridServerInfoApply.Visibility == System.Windows.Visibility.Visible)
        {
          // Switching off is refused while edits are pending, and the button is put back on.
          MessageBox.Show("設定が変更されています。\r\n設定を保存またはキャンセルしてから、電源をオフにしてください。", "ZennoTo", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
          buttonPower.IsChecked = true;
          return;
        }

        // サーバー情報が存在する場合、メッセージボックスで確認する
        if (JudgeActionExists())
        {
          // Confirmation is asked only when at least one valid action exists; No puts the button
          // back on.
          if (MessageBox.Show("監視をすべて停止します。よろしいですか？", "ZennoTo", MessageBoxButton.YesNo, MessageBoxImage.Question)
            == MessageBoxResult.No)
          {
            buttonPower.IsChecked = true;
            return;
          }

          // ダイアログ消すために代入
          buttonPower.IsChecked = false;
        }

        this.PowerStateChanged(false);
      }
      else
      {
        this.PowerStateChanged(true);
      }
    }
    private void PowerStateChanged(bool powerOn)
    {
      try
      {
        // Writes the server settings only when the stored value differs: turning power on when
        // Control is already On writes nothing.
        if (m_serverConfiguration.WatchdogService.Control != (int)(powerOn ? MMWatchdogService.WatchdogControl.On : MMWatchdogService.WatchdogControl.Off))
        {
          m_serverConfiguration.WatchdogService.Control = (powerOn ? (int)MMWatchdogService.WatchdogControl.On : (int)MMWatchdogService.WatchdogControl.Off);
          m_serverConfiguration.WriteSettings();
        }

        if (powerOn)
        {
          App.g_log.Write(1, "Power supply status changed:ON", "MainWindow::PowerStateChanged");
          StartManagerMoving();
        }
        else
        {
          App.g_log.Write(1, "Power supply status changed:OFF", "MainWindow::PowerStateChanged");
          StopManagerMoving();
        }

        // The tray icon is updated after either change.
        App.g_ManagerMain.AnnounceTargetServerInformationToTaskTray();     // サービスが動いて居なければ、TrayIconに赤×を表示する
        App.g_log.Write(1, string.Format("The power supply was changed to {0}.", powerOn ? "On" : "Off"), "MainWindow::PowerStateChanged");
      }
      catch (Exception ex)
      {
        App.g_log.Write(1, string.Format("The power supply changing was failed. (To {0})", powerOn ? "On" : "Off"), "MainWindow::PowerStateChanged");
        App.g_log.Write(1, ex.Message);
      }
    }

    /// <summary>
    /// マネージャーの動きを再開させるための処理
    /// </summary>
    private void StartManagerMoving()
    {
      // Restarts the sphere (subject to its own conditions), resumes the file checker, shows
      // NORMAL and resumes the text flow only for the Run option.
      StartSphereAroundAnimation();
      App.g_ManagerMain.ResumeFileChecker();
      this.textFlowControl.SetTextFlowStatus(TextFlowControl.TextFlowStatus.NORMAL);
      if (m_managerConfiguration.ManagerData.AnimationStopOption == (int)MManagerData.AnimationOption.Run)
      {
        this.textFlowControl.ResumeFlowText();
      }
    }

    /// <summary>
    /// マネージャーの動きを完全に止めるための処理
    /// </summary>
    private void StopManagerMoving()
    {
      // 地球の動きのアニメーションを止める
      StopSphereAroundAnimation();

      // 接続線の色を通常に戻す
      foreach (MMTargetServer server in m_serverConfiguration.ServerInfo.Values)
      {
        // After the lines are reset, file checking stops and all results are cleared, so the
        // following border check finds no failures and stops the blinking.
        m_modelControler.StartConnectionColorAnimation(server.ServerID, ModelControler.ConnectionMode.None, ActionDirection.Active);
        m_modelControler.StartConnectionColorAnimation(server.ServerID, ModelControler.ConnectionMode.None, ActionDirection.Passive);
      }

      // ファイルのチェックを停止する
      App.g_ManagerMain.SuspendFileChecker();

      // サーバーのアクションＯＫ・ＮＧのデータを記録したファイルが更新できないため、クリアする
      ClearAllActionResult();

      // 枠のアニメーション止める
      this.ControlWindowBorderAnimation();

      // サーバー画像のアニメーションを止める
      this.m_modelControler.StopAll2DModelAnimation();

      // サーバーの中の線の色を変えたのでサーバー表示リフレッシュ
      this.ServerInfo_LoadServerInfo();

      // テキストフローコントロールを停止にして、各固有の表示状態にして、フローを止める
      if (App.g_ManagerMain.ServiceController.GetStatus() == System.ServiceProcess.ServiceControllerStatus.Running)
      {
        // A running service with the watchdog off shows STOP, a stopped service shows
        // SERVICE_STOP; both clear the failure name and suspend the flow.
        this.textFlowControl.SetTextFlowStatus(UserControls.TextFlowControl.TextFlowStatus.STOP);
        this.textFlowControl.CompleteFailureActionName = string.Empty;
        this.textFlowControl.SuspendFlowText();
      }
      else
      {
        this.textFlowControl.SetTextFlowStatus(UserControls.TextFlowControl.TextFlowStatus.SERVICE_STOP);
        this.textFlowControl.CompleteFailureActionName = string.Empty;
        this.textFlowControl.SuspendFlowText();
      }
    }

    /// <summary>
    /// サーバー情報内にアクションが存在するか
    /// </summary>
    /// <returns></returns>
    private bool JudgeActionExists()
    {
      // Returns true as soon as one valid action exists on any server.
      if (m_serverConfiguration.ServerInfo.Count <= 0)
      {
        return false;
      }

      foreach (MMTargetServer server in m_serverConfiguration.ServerInfo.Values)
      {
        foreach (MMAction action in server.ActionList)
        {
          // 有効な項目だけ診断
          if (action.Validity == ActionValidity.Valid)
          {
            return true;
          }
        }
      }

      return false;
    }

    /// <summary>
    /// すべてのサーバーのアクションの結果をすべて削除する
    /// </summary>
    private void ClearAllActionResult()
    {
      App.g_log.Write(2, "Start ClearAllActionResult", "MainWindow::ClearAllActionResult");
      // The server list's SyncRoot is held while all servers' result lists are cleared, each
      // under its own SyncRoot, the lock the result writers take.
      lock (((ICollection)m_serverConfiguration.ServerInfo).SyncRoot)
      {
        foreach (MMTargetServer server in m_serverConfiguration.ServerInfo.Values)
        {
          lock (server.ActionResultList.SyncRoot)
          {
            server.ActionResultList.Clear();
          }
        }
      }
    }
    #endregion ウィンドウイベント

    #region 固定版ピン切り替えイベント
    /// <summary>
    /// 切り替えボタンのアニメーション
    /// 仕様的にアニメーションしない場合がある
    /// </summary>
    /// <param name="isShow"></param>
    private void GridAllColumnToolsAnimation(bool isShow)
    {
      // Showing makes the panel visible first; hiding drops MinWidth to 0 first, since the column
      // could not otherwise shrink below its minimum.
      if (isShow)
      {
        this.gridServerInformation.Visibility = System.Windows.Visibility.Visible;
      }
      else
      {
        this.gridAllColumnTool.MinWidth = 0;
      }

      GridLengthAnimation Animation = new GridLengthAnimation();
      // Opens to the saved panel width or closes to 0 over 500 ms.
      Animation.To = isShow ? m_managerConfiguration.ManagerData.ManagerPosition.ServerPropertyWidth : 0;
      Animation.Duration = new System.Windows.Duration(TimeSpan.FromMilliseconds(500));
      Animation.FillBehavior = System.Windows.Media.Animation.FillBehavior.Stop;
      Animation.Completed += new EventHandler(gridLengthAnimation_Completed);
      this.gridAllColumnTool.BeginAnimation(ColumnDefinition.WidthProperty, Animation);
    }

    private void gridLengthAnimation_Completed(object sender, EventArgs e)
    {
      // FillBehavior Stop returns the width to its local value at the end, so the final width is
      // set here as a local value.
      if (toggleButtonPin.IsChecked == true)
      {
        // アニメーションの更新なし状態にするために：WidthおよびMinWidthをセットし直す
        gridAllColumnTool.Width = new GridLength(m_managerConfiguration.ManagerData.ManagerPosition.ServerPropertyWidth);
        gridAllSplitter.Visibility = System.Windows.Visibility.Visible;
        // A pinned panel keeps a minimum of 240 and the splitter, and the text flow follows the
        // animation option.
        gridAllColumnTool.MinWidth = 240;

        if (m_managerConfiguration.ManagerData.AnimationStopOption == (int)MManagerData.AnimationOption.Run)
        {
          this.textFlowControl.ResumeFlowText();
        }
        else
        {
          this.textFlowControl.SuspendFlowText();
        }
      }
      else
      {
        // アニメーションの更新なし状態にするために：WidthをセットしなおしてからMinWidth=0にすることでSizeをゼロにする
        gridAllColumnTool.Width = new GridLength(0);
        // A closed panel hides its content and splitter, and the text flow is suspended.
        gridServerInformation.Visibility = System.Windows.Visibility.Hidden;
        gridAllSplitter.Visibility = System.Windows.Visibility.Hidden;
        this.textFlowControl.SuspendFlowText();
      }
    }

    private void toggleButtonPin_Checked(object sender, RoutedEventArgs e)
    {
      // Ignored during initialisation, so a pin state set then shows no animation and keeps its
      // old tooltip.
      if (m_isWindowLoaded)
      {
        toggleButtonPin.ToolTip = "サーバー情報を閉じます。";
        GridAllColumnToolsAnimation(true);
      }
    }

    private void toggleButtonPin_Unchecked(object sender, RoutedEventArgs e)
    {
      if (m_isWindowLoaded)
      {
        toggleButtonPin.ToolTip = "サーバー情報を表示します。";
        GridAllColumnToolsAnimation(false);
      }
    }
    #endregion 固定版ピン切り替えイベント

    #region サーバー情報適応　
    /// <summary>
    /// サーバー情報のキャンセルボタンが押された
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void buttonServerInfoCancel_Click(object sender, RoutedEventArgs e)
    {
      this.CancelServerInfoEdit();
    }

    /// <summary>
    /// サーバー情報の編集をキャンセルし、保存済みのサーバー情報を表示し直す
    /// </summary>
    private void CancelServerInfoEdit()
    {
      // ウィンドウ内の適応、キャンセルボタンを非表示で初期化
      this.SetVisibilityApplyControl(System.Windows.Visibility.Collapsed);

      // 現在のサーバー画像情報を保存用の情報に反映する
      m_managerConfiguration.UpdateServerPictureToSaveInfo(m_serverConfiguration.ServerInfo);

      // 保存済みのサーバー情報を読み込み
      m_serverConfiguration.ReadSettings();
      // ReadSettings replaces the watchdog service settings, so the settings screen is handed the new
      // ones.
      m_notifierSettingControl.WatchdogServiceData = m_serverConfiguration.WatchdogService;

      // 読み込んだサーバー情報に合わせてサーバー画像情報のサーバーIDを更新する
      m_managerConfiguration.UpdateServerPictureServerID(m_serverConfiguration.ServerInfo);

      //2次元モデルを新規更新
      m_modelControler.UpdateAll2DModel(m_serverConfiguration.ServerInfo);

      // ２次元モデルの編集中フラグを、立っていたら消す。
      m_modelControler.UpdateAll2DModelEditedStatus(false);

      //サーバー情報をクリアして、再表示
      this.ServerInfo_LoadServerInfo();

      // An added or deleted server changes the circle layout, so both flags are cleared and the
      // scene is rebuilt from the re-read list.
      if (m_existDeletedServer || m_existAddedServer)
      {
        m_existAddedServer = false;
        m_existDeletedServer = false;
        // 追加、削除前の状態で３次元モデルを作り直す
        this.ReloadModelsAndCameraPosition();
      }
    }

    /// <summary>
    /// 追加サーバー情報を適応する
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void buttonServerInfoApply_Click(object sender, RoutedEventArgs e)
    {
      // 名前とアクション名の重複チェックをして、画面上のサーバー情報をストック
      if (!CheckAndStockServerInfo())
      {
        // Duplicate names keep the apply bar visible and nothing is written.
        return;
      }
      // ウィンドウ内の適応、キャンセルボタンを非表示で初期化
      this.SetVisibilityApplyControl(System.Windows.Visibility.Collapsed);

      // ファイルに書き込み
      m_serverConfiguration.WriteSettings();

      // The new server's models already exist, so only the flag is cleared; a deletion still needs
      // the rebuild below.
      m_existAddedServer = false;

      // 各アクションの結果をクリアする
      this.ClearAllActionResult();

      // サーバーの線を通常光に戻す
      foreach (MMTargetServer server in m_serverConfiguration.ServerInfo.Values)
      {
        // Saved settings make earlier results stale, so the lines return to the plain state after
        // the results were cleared.
        m_modelControler.StartConnectionColorAnimation(server.ServerID, ModelControler.ConnectionMode.None, ActionDirection.Active);
        m_modelControler.StartConnectionColorAnimation(server.ServerID, ModelControler.ConnectionMode.None, ActionDirection.Passive);
      }

      // ウィンドウフレームの点滅アニメーション停止、
      this.ControlWindowBorderAnimation();

      // 全てのサーバーモデルのアニメーション（点滅）を消す
      this.m_modelControler.StopAll2DModelAnimation();

      // ストックしたサーバー情報を元にマップを再表示
      m_modelControler.UpdateAll2DModel(m_serverConfiguration.ServerInfo);

      // 編集中のフラグを、立っていたら消す。
      m_modelControler.UpdateAll2DModelEditedStatus(false);

      this.ServerInfo_LoadServerInfo(); // 再表示ではなく、新規更新

      // タスクトレイにサーバー情報を通知する
      App.g_ManagerMain.AnnounceTargetServerInformationToTaskTray();

      // テキストフローコントロールの表示メッセージを更新する
      if (App.g_ManagerMain.ServiceController.GetStatus() != System.ServiceProcess.ServiceControllerStatus.Running)
      {
        // The text status follows the service and watchdog state, and any recorded failing action
        // is forgotten.
        this.textFlowControl.SetTextFlowStatus(UserControls.TextFlowControl.TextFlowStatus.SERVICE_STOP);
      }
      else if (m_serverConfiguration.WatchdogService.Control == (int)MMWatchdogService.WatchdogControl.Off)
      {
        this.textFlowControl.SetTextFlowStatus(UserControls.TextFlowControl.TextFlowStatus.STOP);
      }
      else
      {
        this.textFlowControl.SetTextFlowStatus(UserControls.TextFlowControl.TextFlowStatus.NORMAL);
      }
      this.textFlowControl.CompleteFailureActionName = string.Empty;

      // サーバーが削除されていたら３次元モデルを作り直す
      if (m_existDeletedServer)
      {
        m_existDeletedServer = false;
        // Rebuilds the circles and camera without the deleted server.
        this.ReloadModelsAndCameraPosition();
      }
    }
    #endregion サーバー情報適応　

    #region 画面表示処理

    /// <summary>
    /// マネージャーを初めて開いた時の状態の角度に戻す
    /// 地球動作アニメーションはＯＦＦにしない
    /// </summary>
    private void LoadDefault3DViewStatus()
    {
      //サーバーの線を通常光に戻す
      foreach (MMTargetServer server in m_serverConfiguration.ServerInfo.Values)
      {
        // Resets connection lines, camera angle, border blinking and model animations, while the
        // sphere animation keeps running.
        m_modelControler.StartConnectionColorAnimation(server.ServerID, ModelControler.ConnectionMode.None, ActionDirection.Active);
        m_modelControler.StartConnectionColorAnimation(server.ServerID, ModelControler.ConnectionMode.None, ActionDirection.Passive);
      }

      // カメラの角度を初めに戻す
      m_viewPort3DMouseController.InitializeCameraAngle(this.GetNowCircleCount());

      // ウィンドウフレームの点滅アニメーション停止、
      this.ControlWindowBorderAnimation();

      // 全てのサーバーモデルのアニメーション（点滅）を消す
      m_modelControler.StopAll2DModelAnimation();
    }
    #endregion 画面表示処理

    #region ツールボックスメニュー関連

    /// <summary>
    /// メニュー閉開
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void buttonToolBox_Checked(object sender, RoutedEventArgs e)
    {
      // The Custom icon appears only when at least one custom action library is loaded.
      if (App.g_ManagerMain.GetCustomDllList(ManagerMain.CutomDLLType.Action).Count > 0)
      {
        imageCustom.Visibility = System.Windows.Visibility.Visible;
      }
      else
      {
        imageCustom.Visibility = System.Windows.Visibility.Collapsed;
      }
      this.StartSettingMenuAnimation(true);
    }

    private void buttonToolBox_Unchecked(object sender, RoutedEventArgs e)
    {
      // Hiding fades the menu out and collapses it when the fade ends.
      this.StartSettingMenuAnimation(false);
    }

    private void toggleButtonServerPropertyClose_Click(object sender, RoutedEventArgs e)
    {
      // Collapses every server control in the panel.
      foreach (TargetServerControl control in dockServerInfoContainer.Children)
      {
        control.CloseControls();
      }
    }

    private void toggleButtonServerPropertyOpen_Click(object sender, RoutedEventArgs e)
    {
      // Opens the action list of every server control in the panel.
      foreach (TargetServerControl control in dockServerInfoContainer.Children)
      {
        control.OpenActionControls();
      }
    }
    #endregion

    #region ウィンドウ状態の保存

    public void SaveMainWindowProperty()
    {
      try
      {
        // サーバー画像情報を保存用の情報に反映する
        m_managerConfiguration.UpdateServerPictureToSaveInfo(m_serverConfiguration.ServerInfo);


        // A minimized window keeps the last saved position and size, but the settings are still
        // written.
        if (WindowState != WindowState.Minimized)
        {
          MManagerPosition mmp = new MManagerPosition();
          mmp.Height = this.Height;
          mmp.Width = this.Width;
          mmp.Top = this.Top;
          mmp.Left = this.Left;
          mmp.State = this.WindowState;
          // 1 marks a pinned panel, which Window_Loaded reopens on the next start.
          mmp.ServerPropertyOption = (toggleButtonPin.IsChecked == true ? 1 : 0);
          // The panel width is taken from the value the splitter handler keeps up to date.
          mmp.ServerPropertyWidth = m_managerConfiguration.ManagerData.ManagerPosition.ServerPropertyWidth;
          m_managerConfiguration.ManagerData.ManagerPosition = mmp;
        }

        m_managerConfiguration.WriteSettings();
      }
      catch (Exception ex)
      {
        App.g_log.Write(1, ex.Message, "MainWindow:SaveMainWindowProperty");
      }
    }

    #endregion
    /// <summary>
    /// 通知設定からサービスのスタートが押された時、監視の電源設定をOnにする
    /// </summary>
    /// <param name="isStart"></param>
    private void NotifierSettingControl_ServiceStatusBeforeChanging(bool isStart)
    {
      // A service start sets watchdog control On and writes it before the start takes effect; a
      // stop changes nothing here.
      if (isStart)
      {
        if (m_serverConfiguration.WatchdogService.Control == (int)MMWatchdogService.WatchdogControl.Off)
        {
          m_serverConfiguration.WatchdogService.Control = (int)MMWatchdogService.WatchdogControl.On;
          m_serverConfiguration.WriteSettings();
        }
      }
    }

    private void NotifierSettingControl_ServiceStatusChanged(bool isStart)
    {
      // Refreshes the cached service state first so later status reads see the change.
      App.g_ManagerMain.ServiceController.GetStatusWithReflesh(); // ステート状態リフレッシュ

      // サービスがストップされた場合、編集適応フレームが表示中はキャンセルしてからイベントの処理を行う
      if (!isStart)
      {
        // Pending edits are cancelled before the power state changes, so power-off stops on the
        // saved configuration.
        if (gridServerInfoApply.Visibility == System.Windows.Visibility.Visible)
        {
          // サーバー設定キャンセルイベント呼び出し
          this.CancelServerInfoEdit();
        }
      }

      // 電源ボタンの有効状態をセット
      this.buttonPower.IsChecked = isStart;
      // After a stop the button is disabled; DrawServiceStatus enables it again when the service
      // is found running.
      this.buttonPower.IsEnabled = isStart;

      // Unlike the watchdog handlers, this writes the control value and starts or stops manager
      // movement.
      this.PowerStateChanged(isStart);

      // タスクトレイにサービスの再開、停止を通知する
      App.g_ManagerMain.AnnounceWatchdogServiceStatusToTaskTray();
    }

    /// <summary>
    /// サーバー情報の幅を保存する
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void gridAllSplitter_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      // 保存
      if (gridServerInformation.ActualWidth > 324)
      {
        // Stores the panel width, but never less than 324: an actual width of 300 stores 324,
        // while 400 stores 400.
        m_managerConfiguration.ManagerData.ManagerPosition.ServerPropertyWidth = gridServerInformation.ActualWidth;
      }
      else
      {
        m_managerConfiguration.ManagerData.ManagerPosition.ServerPropertyWidth = 324;
      }
    }

    private void buttonNavi_Click(object sender, RoutedEventArgs e)
    {
      // The guide swaps out the server list at Step1, so it is refused while edits are pending.
      if (gridServerInfoApply.Visibility == System.Windows.Visibility.Visible)
      {
        MessageBox.Show("設定が変更されています。\r\n設定を保存またはキャンセルしてから実行してください。", "ZennoTo", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
      }
      else
      {
        buttonToolBox.IsChecked = false;
        toggleButtonPin.IsChecked = false;
        StartNavigation();
      }
    }
  }
}
