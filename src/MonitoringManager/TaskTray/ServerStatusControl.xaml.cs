/*
 * Displays one monitored server as a row in the task tray list, with its picture, name, status
 * text and last update time. LoadServerStatus gets an alert status from ManagerGlobal for the
 * target server and writes it into the text fields. It records AlertMode and LastUpdate for other
 * code to read, then passes the same status to AlertAnimationControl. That method recolours two
 * alert borders and starts or stops a single shared storyboard. The constructor builds that
 * storyboard, so it exists before any status is loaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using ZennoTo.MonitoringManager.Global;
using ZennoTo.MonitoringManager.Configuration;
using ZennoTo.MonitoringManager.TaskTray;

namespace ZennoTo.MonitoringManager.TaskTray
{
    /// <summary>
    /// ServerStatusControl.xaml の相互作用ロジック
    /// </summary>
    public partial class ServerStatusControl : UserControl
    {
        public int ServerID { get; set; }

        /// <summary>
        /// Holds the AlertMode from the most recent LoadServerStatus call, and is false until the
        /// first load.
        /// </summary>
        public bool AlertMode { get; private set; }

        /// <summary>
        /// Holds the last update text, or empty when the status shows the dashed placeholder, so an
        /// empty value means no time is known.
        /// </summary>
        public string LastUpdate = string.Empty;


        #region 警告点滅用

        /// <summary>
        /// Built once by InitializeAlertAnimation, then reused by every Begin and Stop call in
        /// AlertAnimationControl.
        /// </summary>
        private Storyboard m_alertStoryboard; 

        #endregion

        #region 初期化

        public ServerStatusControl()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because the animations target borderAroundAlert and
            // borderBackgroundAlert, which the XAML creates.
            InitializeAlertAnimation();
        }

        #endregion

        #region メソッド

        /// <summary>
        /// サーバの画像をタスクトレイリストに読み込む
        /// </summary>
        /// <param name="serverPicture">サーバ画像情報</param>
        public void LoadServerPicture(MManagerServerPicture serverPicture)
        {
            // 画像データを読み込む
            BitmapImage serverBitmapImage = App.g_ManagerMain.GetBitmapImageFromPictureInfo(serverPicture);
            // A null bitmap leaves the current image in place instead of clearing it.
            if (serverBitmapImage != null)
            {
                imageControl.Source = serverBitmapImage;
            }
        }

        /// <summary>
        /// タスクトレイリストにサーバ概要情報の読み込みと表示
        /// </summary>
        public void LoadServerStatus(MMTargetServer targetServer)
        {
            // Server名
            textServer.Text = targetServer.Name;

            ManagerGlobal.AlertStatus alertStatus = ManagerGlobal.GetAlertStatus(targetServer);

            // Only alert state turns the text red; recovery state keeps it black.
            textStatus.Foreground = new SolidColorBrush(alertStatus.AlertMode ? Colors.Red : Colors.Black);
            textStatus.Text = alertStatus.Status;
            textLastupdate.Text = alertStatus.LastUpdate;
            // An empty detail string sets no tooltip, instead of one that shows nothing.
            this.ToolTip = alertStatus.DetailStatus.Length > 0 ? alertStatus.DetailStatus : null;

            // For example, "----/--/-- --:--:--" is stored as "", while a real timestamp is copied
            // unchanged.
            LastUpdate = (alertStatus.LastUpdate == "----/--/-- --:--:--" ? "" : alertStatus.LastUpdate);

            // Collapsed rather than Hidden, so an empty status takes no layout space.
            textStatus.Visibility = alertStatus.Status == string.Empty ? Visibility.Collapsed : Visibility.Visible;

            // アラート状態を記憶
            AlertMode = alertStatus.AlertMode;

            // アラート・リカバリ中ならアニメーションを実施
            AlertAnimationControl(alertStatus);
        }

        /// <summary>
        /// アラート・リカバリ中なら点滅アニメーションを開始
        /// </summary>
        private void AlertAnimationControl(ManagerGlobal.AlertStatus alertStatus)
        {
            // Alert takes priority: if both flags are set, the red branch runs and recovery is
            // ignored.
            if (alertStatus.AlertMode)
            {
                // アラート中の場合は赤条件でアニメーションを実施
                borderAroundAlert.BorderBrush = new SolidColorBrush(Colors.Red);
                // The colours are set before Begin, so the blinking shows the colour for the
                // current state.
                borderBackgroundAlert.Background = new SolidColorBrush(Colors.Red);

                // 点滅開始
                m_alertStoryboard.Begin();
            }
            else
                if (alertStatus.RecoveryMode)
                {
                    // リカバリ中の場合は黄色条件でアニメーションを実施
                    borderAroundAlert.BorderBrush = new SolidColorBrush(Colors.Yellow);
                    borderBackgroundAlert.Background = new SolidColorBrush(Colors.Yellow);

                    // 点滅開始
                    m_alertStoryboard.Begin();

                }
                else
                {
                    // アラート・リカバリ中ではない場合

                    // 点滅終了
                    m_alertStoryboard.Stop();
                }
        }

        #endregion

        #region アラート時の点滅アニメ

        /// <summary>
        /// アラート時の点滅アニメの初期化
        /// </summary>
        private void InitializeAlertAnimation()
        {
            // 透明度0.0から1.0で繰り返す
            DoubleAnimation aroundAnimation = new DoubleAnimation();
            // Fades the outer border from invisible to fully opaque in 500 ms, and AutoReverse
            // brings it back, so each blink lasts 1 s and repeats until Stop.
            aroundAnimation.From = 0.0;
            aroundAnimation.To = 1.0;
            aroundAnimation.RepeatBehavior = RepeatBehavior.Forever;
            aroundAnimation.AutoReverse = true;
            aroundAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(500));

            // 透明度0.0から0.2で繰り返す
            DoubleAnimation backgroundAnimation = new DoubleAnimation();
            // The background pulses only up to 0.2 opacity, a faint tint, on the same 1 s cycle as
            // the border.
            backgroundAnimation.From = 0.0;
            backgroundAnimation.To = 0.2;
            backgroundAnimation.RepeatBehavior = RepeatBehavior.Forever;
            backgroundAnimation.AutoReverse = true;
            backgroundAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(500));


            // Storyboardにアニメーションを設定
            m_alertStoryboard = new Storyboard();

            // Border around 外の流動
            Storyboard.SetTarget(aroundAnimation, borderAroundAlert);
            // SetTarget points at the element instance directly, so the storyboard needs no name
            // lookup when Begin is called without arguments.
            Storyboard.SetTargetProperty(aroundAnimation, new PropertyPath(OpacityProperty));
            m_alertStoryboard.Children.Add(aroundAnimation);

            // Border background 背景の流動
            Storyboard.SetTarget(backgroundAnimation, borderBackgroundAlert);
            Storyboard.SetTargetProperty(backgroundAnimation, new PropertyPath(OpacityProperty));
            m_alertStoryboard.Children.Add(backgroundAnimation);
        }
        #endregion

    }
}
