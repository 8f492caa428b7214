/*
 * Step-by-step guided tour overlay. SetStepNavigation records the current step and clears the
 * caption. It then rearranges the arrow images and end buttons and, for most steps, raises
 * NavigationStepRequest so the subscriber can prepare the screen. Finally it animates the
 * control's own margin and size to a new spot. When that storyboard completes, story_Completed
 * fills textNavi with the explanation for the step held in m_nowStep and clears the busy flag.
 * Left clicks then advance to the next enum value, but they are ignored while an animation runs
 * and before the tour is started.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using ElneBex;

namespace ZennoTo.MonitoringManager.UserControls
{
    /// <summary>
    /// NavigationControl.xaml の相互作用ロジック
    /// </summary>
    public partial class NavigationControl : UserControl
    {
        #region 型宣言
        /// <summary>
        /// Declaration order matters: clicks advance with m_nowStep + 1, so Step17 is followed by
        /// End, then Break. Step0 is the idle state before the tour starts.
        /// </summary>
        public enum NavigateionStep { Step0, Step1, Step2, Step3, Step4, Step5, Step6, Step7, Step8, Step9, Step10, Step11, Step12, Step13, Step14, Step15, Step16, Step17, End, Break };
        #endregion

        #region デリゲート
        /// <summary>
        /// The handler receives the step just entered. It is raised for every step except Step0,
        /// Step2, Step3, Step11 and Step14, which only move the overlay.
        /// </summary>
        public delegate void NavigationStepEventHandler(NavigateionStep step);
        public event NavigationStepEventHandler NavigationStepRequest;
        #endregion

        #region フィールド変数
        /// <summary>今のステップ</summary>
        private NavigateionStep m_nowStep;
        /// <summary>アニメーション中のフラグ</summary>
        private bool m_movingNavigation;
        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public NavigationControl()
        {
            InitializeComponent();

            // Step0 returns before touching layout or raising the event, so the control keeps its
            // designed look until buttonStart moves it to Step1.
            this.SetStepNavigation(NavigateionStep.Step0);
        }
        #endregion

        #region パブリックメソッド
        public void SetStepNavigation(NavigateionStep step)
        {
            this.m_nowStep = step;
            // The caption is cleared so the previous explanation is not shown while the overlay
            // moves. story_Completed writes the new one.
            if (step != NavigateionStep.Step0)
            {
                this.textNavi.Text = string.Empty;
            }

            App.g_log.Write(LogLevel.DEBUG, string.Format("Set step:{0}", step.ToString()),
                "NavigationControl:SetStepNavigation");

            switch (step)
            {
                case NavigateionStep.Step0:
                    return;

                // Step1 switches to tour mode by hiding the title and button grid and showing the
                // up arrow. It then moves the overlay to margin (10,60) with height 240 and width
                // 500.
                case NavigateionStep.Step1:
                    this.textNavi.FontSize = 24.0;
                    this.textTitle.Visibility = Visibility.Collapsed;
                    this.gridButtons.Visibility = Visibility.Collapsed;
                    this.imageUp.Visibility = Visibility.Visible;
                    this.buttonEndRight.Visibility = Visibility.Visible;
                    // The subscriber is notified before the animation starts, so it can change the
                    // screen while the overlay moves.
                    this.CallNavigationStepRequest(step);
                    // StartSizeAnimation takes left, top, height, width in that order: for
                    // example, Step9's (120, 110, 180, 540) means margin 120,110, height 180,
                    // width 540.
                    this.StartSizeAnimation(10.0, 60.0, 240.0, 500.0);
                    break;

                case NavigateionStep.Step2:
                    this.StartSizeAnimation(60.0, 60.0, 180.0, 500.0);
                    break;

                case NavigateionStep.Step3:
                    this.imageUp.HorizontalAlignment = HorizontalAlignment.Center;
                    this.StartSizeAnimation(200.0, 200.0, 180.0, 500.0);
                    break;

                // Step4 swaps the up arrow for the right arrow and moves the end button to the
                // left side. Steps 9 and 12 swap back, and Steps 11 and 14 repeat the switch.
                case NavigateionStep.Step4:
                    this.imageRight.Visibility = Visibility.Visible;
                    // Hidden, unlike Collapsed, keeps the image's layout space.
                    this.imageUp.Visibility = Visibility.Hidden;
                    this.buttonEndRight.Visibility = Visibility.Collapsed;
                    this.buttonEndLeft.Visibility = Visibility.Visible;
                    this.CallNavigationStepRequest(step);
                    this.StartSizeAnimation(40.0, 100.0, 300.0, 380.0);
                    break;

                case NavigateionStep.Step5:
                    this.CallNavigationStepRequest(step);
                    this.StartSizeAnimation(20.0, 60.0, 380.0, 380.0);
                    break;

                case NavigateionStep.Step6:
                    this.CallNavigationStepRequest(step);
                    this.StartSizeAnimation(40.0, 100.0, 360.0, 380.0);
                    break;

                case NavigateionStep.Step7:
                    this.CallNavigationStepRequest(step);
                    this.StartSizeAnimation(40.0, 170.0, 320.0, 380.0);
                    break;

                case NavigateionStep.Step8:
                    this.CallNavigationStepRequest(step);
                    this.StartSizeAnimation(40.0, 260.0, 200.0, 380.0);
                    break;

                case NavigateionStep.Step9:
                    this.imageUp.HorizontalAlignment = HorizontalAlignment.Left;
                    this.imageUp.Visibility = Visibility.Visible;
                    this.imageRight.Visibility = Visibility.Collapsed;
                    this.buttonEndRight.Visibility = Visibility.Visible;
                    this.buttonEndLeft.Visibility = Visibility.Collapsed;
                    this.CallNavigationStepRequest(step);
                    this.StartSizeAnimation(120.0, 110.0, 180.0, 540.0);
                    break;

                case NavigateionStep.Step10:
                    this.CallNavigationStepRequest(step);
                    this.StartSizeAnimation(20.0, 340.0, 180.0, 540.0);
                    // The alignment change comes after the storyboard starts, so it takes effect
                    // while the overlay is already moving.
                    this.imageUp.HorizontalAlignment = HorizontalAlignment.Center;
                    break;

                case NavigateionStep.Step11:
                    this.imageUp.Visibility = Visibility.Collapsed;
                    this.imageRight.Visibility = Visibility.Visible;
                    this.buttonEndRight.Visibility = Visibility.Collapsed;
                    this.buttonEndLeft.Visibility = Visibility.Visible;
                    this.StartSizeAnimation(60.0, 110.0, 360.0, 520.0);
                    break;

                case NavigateionStep.Step12:
                    this.imageRight.Visibility = Visibility.Collapsed;
                    this.imageUp.Visibility = Visibility.Visible;
                    this.buttonEndRight.Visibility = Visibility.Visible;
                    this.buttonEndLeft.Visibility = Visibility.Collapsed;
                    this.CallNavigationStepRequest(step);
                    this.StartSizeAnimation(120.0, 110.0, 180.0, 540.0);
                    break;

                case NavigateionStep.Step13:
                    this.CallNavigationStepRequest(step);
                    this.StartSizeAnimation(20.0, 380.0, 120.0, 540.0);
                    this.imageUp.HorizontalAlignment = HorizontalAlignment.Center;
                    break;

                case NavigateionStep.Step14:
                    this.imageUp.HorizontalAlignment = HorizontalAlignment.Left;
                    this.imageUp.Visibility = Visibility.Collapsed;
                    this.imageRight.Visibility = Visibility.Visible;
                    this.buttonEndRight.Visibility = Visibility.Collapsed;
                    this.buttonEndLeft.Visibility = Visibility.Visible;
                    this.StartSizeAnimation(60.0, 110.0, 360.0, 520.0);
                    break;

                case NavigateionStep.Step15:
                    this.imageUp.Visibility = Visibility.Visible;
                    this.imageRight.Visibility = Visibility.Collapsed;
                    this.buttonEndRight.Visibility = Visibility.Visible;
                    this.buttonEndLeft.Visibility = Visibility.Collapsed;
                    this.CallNavigationStepRequest(step);
                    this.StartSizeAnimation(60.0, 60.0, 180.0, 500.0);
                    break;

                case NavigateionStep.Step16:
                    this.CallNavigationStepRequest(step);
                    this.StartSizeAnimation(10.0, 60.0, 180.0, 500.0);
                    break;

                // The final explanation step hides both arrows and both end buttons and enlarges
                // the overlay to 400 by 640.
                case NavigateionStep.Step17:
                    this.imageUp.Visibility = Visibility.Collapsed;
                    this.imageRight.Visibility = Visibility.Collapsed;
                    this.buttonEndRight.Visibility = Visibility.Collapsed;
                    this.buttonEndLeft.Visibility = Visibility.Collapsed;
                    this.CallNavigationStepRequest(step);
                    this.StartSizeAnimation(100.0, 100.0, 400.0, 640.0);
                    break;

                // End and Break only notify the subscriber. No animation starts, so
                // story_Completed does not run, the caption stays empty and m_movingNavigation
                // keeps its previous value.
                case NavigateionStep.End:
                    this.CallNavigationStepRequest(step);
                    return;
                    
                case NavigateionStep.Break:
                    this.CallNavigationStepRequest(step);
                    break;

            }
        }
        #endregion

        #region イベント
        /// <summary>
        /// アニメーション終了通知
        /// </summary>
        private void story_Completed(object sender, EventArgs e)
        {
            // The empty default stays for Step0, End and Break, so completing on those steps
            // blanks the caption.
            string stepDesc = string.Empty;

            // The text is chosen from m_nowStep at completion time, not from the step that started
            // this storyboard.
            switch (this.m_nowStep)
            {
                // Each case holds the Japanese explanation for one step. The lines are joined with
                // Environment.NewLine, and a double newline makes a blank line.
                case NavigateionStep.Step1://電源ボタン
                    stepDesc = "まず、これが電源ボタンです。" + Environment.NewLine +
                        "監視動作のON/OFFを切り替えます。" + Environment.NewLine +
                        "まとめて設定の変更を行うなど、監視を一時停止したいときに使用します。";
                    break;
                case NavigateionStep.Step2:
                    stepDesc = "設定の表示を切り替えます。" + Environment.NewLine +
                        "サーバー追加、バージョン情報の表示、アクション設定の追加を行うときに開きます。";
                    break;
                case NavigateionStep.Step3:
                    stepDesc = "通知やWatchdogサービス、監視マネージャーの設定を表示します。" + Environment.NewLine +
                        "まずはじめにこの設定を表示しましょう。";
                    break;
                case NavigateionStep.Step4:
                    stepDesc = "[通知設定]" + Environment.NewLine +
                        "アラートが発生したときに実行する、通知の設定を行います。" + Environment.NewLine +
                        "バルーンは、アラートが発生したときに画面右下に小さなウィンドウを表示します。";
                    break;
                case NavigateionStep.Step5:
                    stepDesc = "[メール設定]" + Environment.NewLine +
                        "メール送信情報の設定を行います。" + Environment.NewLine +
                        "通知設定でメールを送る設定をしたときは、この情報を設定してください。";
                    break;
                case NavigateionStep.Step6:
                    stepDesc = "[Watchdogサービス設定]" + Environment.NewLine +
                        "監視を行うサービスの設定・制御を行います。" + Environment.NewLine +
                        "Watchdogサービスをインストールしたマシンのマシン名、IPアドレスを正しく登録してください。";
                    break;
                case NavigateionStep.Step7:
                    stepDesc = "[監視マネージャー設定]" + Environment.NewLine +
                        "画面表示に関する設定を行います。" + Environment.NewLine +
                        "特に、画面表示中のCPU使用率が高負荷になる場合は、画面のアニメーションを停止する設定をONにしてください。";
                    break;
                case NavigateionStep.Step8:
                    stepDesc = "設定の変更が完了したらOKボタンをクリックして、設定を保存します。";
                    break;
                case NavigateionStep.Step9:
                    stepDesc = "続いて監視するサーバーを追加してみましょう。" + Environment.NewLine +
                        "設定を表示して、サーバー追加ボタンをクリックします。";
                    break;
                case NavigateionStep.Step10:
                    stepDesc = "監視対象のサーバーが追加されました。" + Environment.NewLine +
                        "サーバーの上に表示されているチェックは、そのサーバーの設定が編集中であることを示します。";
                    break;
                case NavigateionStep.Step11:
                    stepDesc =
                        "また、この画面で監視するサーバーの設定を編集します。" + Environment.NewLine + Environment.NewLine +
                        "サーバーへの接続は、まずマシン名で名前解決を行います。見つからない場合はIPアドレスで接続を試みます。" + Environment.NewLine +
                        "サーバー種別を設定すると、種別に応じたアクションを追加することができます。";
                    break;
                case NavigateionStep.Step12:
                    stepDesc = "次にアクション設定を追加します。" + Environment.NewLine +
                        "監視の種類を選択して、監視するサーバー上にドラッグ＆ドロップします。";
                    break;
                case NavigateionStep.Step13:
                    stepDesc = "アクション設定が追加されました。";
                    break;
                case NavigateionStep.Step14:
                    stepDesc = "この画面でアクション設定の編集と、結果詳細を確認します。" + Environment.NewLine +
                        "アクションには、監視用PCにインストールするもの(アクティブ=青)、監視対象サーバーにインストールするもの(パッシブ=黄)、選べるもの(アクティブ/パッシブ=緑)があります。";
                    break;
                case NavigateionStep.Step15:
                    stepDesc = "編集が終わったら、このボタンをクリックして設定を保存します。";
                    break;
                case NavigateionStep.Step16:
                    stepDesc = "電源がOFFになっている場合は、ONにして監視をスタートします。";
                    break;
                case NavigateionStep.Step17:
                    stepDesc = "以上が監視を開始するまでの基本的な操作です。" + Environment.NewLine +
                        Environment.NewLine + "わからない点などありましたら、弊社ホームページをご参照ください。" + Environment.NewLine +
                        "弊社ホームページへは画面右下のリンクから飛ぶことができます。" + Environment.NewLine +
                        Environment.NewLine + "これで操作説明を終了します。";
                    break;
                case NavigateionStep.Step0:
                    break;
                case NavigateionStep.End:
                    break;
                case NavigateionStep.Break:
                    break;
            }

            this.textNavi.Text = stepDesc;
            // Clearing the flag here reopens clicks to advance. StartSizeAnimation is what sets
            // it.
            this.m_movingNavigation = false;
        }
       
        private void CallNavigationStepRequest(NavigateionStep step)
        {
            // The null check skips the call when nothing has subscribed.
            if (NavigationStepRequest != null)
            {
                NavigationStepRequest(step);
            }
        }

        /// <summary>
        /// マウスイベント
        /// </summary>
        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // While the overlay is animating, the click is marked handled and dropped, so one
            // click cannot skip a step's explanation.
            if (this.m_movingNavigation)
            {
                e.Handled = true;
                return;
            }

            // At Step0 clicks do nothing, so the tour can only begin through buttonStart.
            if (this.m_nowStep != NavigateionStep.Step0)
            {
                // Enum arithmetic advances to the next declared member, e.g. Step8 + 1 is Step9.
                this.SetStepNavigation(m_nowStep + 1);
            }
        }

        private void SetPosition()
        {
        }
        #endregion

        #region ボタンイベント
        private void buttonSkip_Click(object sender, RoutedEventArgs e)
        {
            string message = string.Empty;

            // The message asks to confirm skipping and points to the website for the
            // basic-operations guide.
            message = "説明をスキップしてよろしいですか？\r\n" +
                "基本操作の説明は弊社ホームページでもご覧になれます。";

            // Only a Yes answer ends the tour. Any other answer leaves the current step unchanged.
            if (MessageBox.Show(message, "ZennoTo", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                App.g_log.Write(LogLevel.INFO, "Skip navigation step.", "NavigationControl:buttonSkip_Click");
                // Skipping goes to End, while buttonEnd goes to Break, so the subscriber can tell
                // the two apart.
                this.SetStepNavigation(NavigateionStep.End);
            }
        }

        private void buttonStart_Click(object sender, RoutedEventArgs e)
        {
            // This is the only path out of Step0, since mouse clicks ignore that step.
            this.SetStepNavigation(NavigateionStep.Step1);
        }
        
        /// <summary>
        /// アニメーション開始
        /// </summary>
        private void StartSizeAnimation(double Left, double Top, double Height, double Width)
        {
            // The flag is raised before the storyboard is built, so clicks are blocked from the
            // start of the move.
            this.m_movingNavigation = true;
            try
            {
                // One storyboard runs the margin, height and width animations in parallel with the
                // same 500 ms duration. Its Completed event fires once, after all three finish.
                var story = new Storyboard();

                ThicknessAnimation marginAnimation = new ThicknessAnimation();
                //あに 移動先を指定。
                marginAnimation.To = new Thickness(Left, Top, 0, 0);
                marginAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(500));
                //あに ここで対象オブジェクトを指定
                Storyboard.SetTarget(marginAnimation, this);
                Storyboard.SetTargetProperty(marginAnimation, new PropertyPath(Control.MarginProperty));
                story.Children.Add(marginAnimation);

                DoubleAnimation HeightAnime = new DoubleAnimation();
                HeightAnime.Duration = new Duration(TimeSpan.FromMilliseconds(500));
                HeightAnime.To = Height;
                Storyboard.SetTarget(HeightAnime, this);
                Storyboard.SetTargetProperty(HeightAnime, new PropertyPath(Control.HeightProperty));
                story.Children.Add(HeightAnime);

                DoubleAnimation WidthAnime = new DoubleAnimation();
                WidthAnime.Duration = new Duration(TimeSpan.FromMilliseconds(500));
                WidthAnime.To = Width;
                Storyboard.SetTarget(WidthAnime, this);
                Storyboard.SetTargetProperty(WidthAnime, new PropertyPath(Control.WidthProperty));
                story.Children.Add(WidthAnime);

                // The Completed handler is attached before Begin, so the completion notice cannot
                // be missed.
                story.Completed += story_Completed;
                story.Begin();
            }
            catch (Exception ex)
            {
                // A failure while building or starting the storyboard is only logged at INFO with
                // the exception message, and the step stays as set.
                App.g_log.Write(LogLevel.INFO, "Skip navigation step." + ex.Message,
                    "NavigationControl:buttonSkip_Click");
            }
        }

        private void buttonEnd_Click(object sender, RoutedEventArgs e)
        {
            string message = string.Empty;

            // The message asks to confirm interrupting the tour and points to the website for the
            // basic-operations guide.
            message = "説明を中断してよろしいですか？\r\n" +
                "基本操作の説明は弊社ホームページでもご覧になれます。";

            if (MessageBox.Show(message, "ZennoTo", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                App.g_log.Write(LogLevel.INFO, "Break navigation step.", "NavigationControl:buttonEnd_Click");
                // Break, unlike End, is raised from the user's interruption. As with End, no
                // animation follows.
                this.SetStepNavigation(NavigateionStep.Break);
            }
        }
        #endregion

    }
}
