/*
 * Shows an image inside a border and signals a status by the border's color and a blinking opacity
 * animation. SetSettingImageStatus picks the color and the number of repeats for each status,
 * while NotificationOnly shows the question image and does not animate. StopBorderAnimation
 * removes the blink and hides the question image. The Source property keeps its own copy of the
 * image source alongside the displayed image element.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ZennoTo.MonitoringManager.Controls
{
    /// <summary>
    /// SettingImageControl.xaml の相互作用ロジック
    /// </summary>
    public partial class SettingImageControl : UserControl
    {
        private ImageSource m_source = null;

        /// <summary>
        /// Values are Update = 0, Alert = 1, Recovery = 2 and NotificationOnly = 3.
        /// </summary>
        public enum SettingImageStatusType
        {
            Update = 0,
            Alert,
            Recovery,
            NotificationOnly,
        }

        public string ActionName { get; set; }

        public int ActionID { get; set; }

        public ImageSource Source
        {
            get
            {
                return m_source;
            }
            set
            {
                m_source = value;

                // Pushing the value to the image element keeps the getter and what is displayed in
                // step.
                imageSetting.Source = value;
            }
        }

        public SettingImageControl()
        {
            InitializeComponent();
        }

        public void SetSettingImageStatus(SettingImageStatusType type)
        {
            // 継続メッセージの場合はアニメーションしない
            if (type == SettingImageStatusType.NotificationOnly)
            {
                // Returning here skips BeginAnimation, so a blink and border color set by an
                // earlier call are left running as they were.
                this.imageQuestion.Visibility = Visibility.Visible;
                return;
            }
            else
            {
                this.imageQuestion.Visibility = Visibility.Collapsed;
            }
            // The animation fades opacity from 0 to 1 over 500 ms, and AutoReverse fades it back,
            // so one iteration lasts one second.
            DoubleAnimation animation = new DoubleAnimation();

            animation.From = 0.0;
            animation.To = 1.0;
            animation.Duration = new Duration(TimeSpan.FromMilliseconds(500));
            animation.AutoReverse = true;
            if (type == SettingImageStatusType.Alert)
            {
                this.borderAround.BorderBrush = new SolidColorBrush(Colors.Red);
                animation.RepeatBehavior = RepeatBehavior.Forever;
            }
            else if (type == SettingImageStatusType.Recovery)
            {
                this.borderAround.BorderBrush = new SolidColorBrush(Colors.Yellow);
                animation.RepeatBehavior = RepeatBehavior.Forever;
            }
            else // SettingImageStatusType.Update
            {
                this.borderAround.BorderBrush = new SolidColorBrush(Colors.Aqua);
                // Three iterations with AutoReverse make Update blink for about three seconds and
                // then stop, while Alert and Recovery blink until stopped.
                animation.RepeatBehavior = new RepeatBehavior(3.0);
            }

            // SnapshotAndReplace replaces any opacity animation already running, so a new status
            // takes over at once.
            this.borderAround.BeginAnimation(Border.OpacityProperty, animation, HandoffBehavior.SnapshotAndReplace);
        }

        public void StopBorderAnimation()
        {
            // Passing a null animation removes the running opacity animation from the border.
            this.borderAround.BeginAnimation(Border.OpacityProperty, null, HandoffBehavior.SnapshotAndReplace);
            this.imageQuestion.Visibility = Visibility.Collapsed;
        }
    }
}
