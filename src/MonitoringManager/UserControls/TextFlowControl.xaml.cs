/*
 * Shows a status message that scrolls leftward in a loop by animating two grid column widths.
 * gridColumnLeft acts as a spacer before the text and gridColumnContent holds it. One pass narrows
 * the spacer from the control's width to zero, then narrows the text column to zero, then queues
 * the next pass. SetTextFlowStatus picks the text and colour; NORMAL and ALERT may scroll, and
 * other statuses show the text still. Scrolling also needs m_isExecuteFlow, which only
 * ResumeFlowText sets and SuspendFlowText clears.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using ZennoTo.MonitoringManager.Works;

namespace ZennoTo.MonitoringManager.UserControls
{
    /// <summary>
    /// テキストを左に流し、見せるためのコントロールです。
    /// </summary>
    public partial class TextFlowControl : UserControl
    {
        /// <summary>
        /// 状態。
        /// </summary>
        public enum TextFlowStatus
        {
            /// <summary>
            /// NONE and NO_ACTION reach the default branch of SetTextFlowStatus, which stops the
            /// scroll without changing the text.
            /// </summary>
            NONE, NORMAL, ALERT, STOP, SERVICE_STOP, NO_ACTION
        }

        /// <summary>
        /// Narrows the spacer column. Both storyboards are created in the same StartFlowText
        /// callback, so they are either both null or both set.
        /// </summary>
        private Storyboard m_storyboardLeft;

        private Storyboard m_storyboardContent;

        private TextFlowStatus m_TextFlowStatus;

        /// <summary>
        /// Starts false, so nothing scrolls until ResumeFlowText; ChangeFlowBehavior shows the text
        /// still in that case.
        /// </summary>
        private Boolean m_isExecuteFlow;

        private const String STATUS_WATCHING = "監視中です。";
        private const String STATUS_ALERT = "アラートが発生しています。";
        private const String STATUS_STOP = "監視停止中です。";
        private const String STATUS_SERVICE_STOP = "Watchdogサービスが停止中です。";

        public String CompleteFailureActionName { get; set; }

        public TextFlowControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The spacer starts at the full control width, which is where each pass of the scroll
            // begins.
            gridColumnLeft.Width = new GridLength(this.ActualWidth);
        }

        #region ヘルパメソッド
        
        /// <summary>
        /// Sets a fixed column width and then pumps pending messages with DoEvents.
        /// </summary>
        private void SetGridColumnWidth(ColumnDefinition column, Double width)
        {
            App.g_log.Write(2, String.Format("Start SetGridColumnWidth. column:{0} width:{1}", column.Name, width), "MainWindow::SuspendFlowText");
            column.Width = new GridLength(width);
            System.Windows.Forms.Application.DoEvents();
        }

        /// <summary>
        /// Animates the column from fromValue down to 0. FillBehavior.Stop returns the width to its
        /// base value when the animation ends, which is why the Completed handlers then set 0
        /// themselves.
        /// </summary>
        private Storyboard CreateGridLengthStoryboard(ColumnDefinition column, Double seconds, Double fromValue)
        {
            Storyboard storyboard = new Storyboard();

            GridLengthAnimation widthAnimation = new GridLengthAnimation();
            widthAnimation.To = 0;
            widthAnimation.From = fromValue;
            widthAnimation.FillBehavior = FillBehavior.Stop;
            widthAnimation.Duration = new Duration(TimeSpan.FromSeconds(seconds));

            Storyboard.SetTarget(widthAnimation, column);
            Storyboard.SetTargetProperty(widthAnimation, new PropertyPath(ColumnDefinition.WidthProperty));

            storyboard.Children.Add(widthAnimation);
            storyboard.FillBehavior = FillBehavior.Stop;

            return storyboard;
        }

        #endregion

        #region パブリックメソッド

        public TextFlowStatus GetTextFlowStatus()
        {
            return m_TextFlowStatus;
        }

        public Boolean GetFlowAllowanceProperty()
        {
            return m_isExecuteFlow;
        }

        /// <summary>
        /// Same as passing changeBehavior as true.
        /// </summary>
        public void SetTextFlowStatus(TextFlowStatus status)
        {
            SetTextFlowStatus(status, true);
        }

        /// <summary>
        /// With changeBehavior false, NORMAL and ALERT change only the text and colour and leave
        /// any running animation alone; STOP and SERVICE_STOP always stop the scroll.
        /// </summary>
        public void SetTextFlowStatus(TextFlowStatus status, Boolean changeBehavior)
        {
            App.g_log.Write(2, String.Format("Start SetTextFlowStatus. TextFlowStatus:{0}", status.ToString()), "MainWindow::SetTextFlowStatus");

            m_TextFlowStatus = status;

            switch (status)
            {
                case TextFlowStatus.NORMAL:
                    SetFlowText(STATUS_WATCHING, Colors.Black);
                    if (changeBehavior) ChangeFlowBehavior();
                    break;
                case TextFlowStatus.ALERT:
                    SetFlowText(STATUS_ALERT, Colors.Red);
                    if (changeBehavior) ChangeFlowBehavior();
                    break;
                case TextFlowStatus.STOP:
                    SetFlowText(STATUS_STOP, Colors.Gray);
                    StopFlowText();
                    break;
                case TextFlowStatus.SERVICE_STOP:
                    SetFlowText(STATUS_SERVICE_STOP, Colors.Gray);
                    StopFlowText();
                    break;
                default:
                    StopFlowText();
                    break;
            }
        }

        private void ChangeFlowBehavior()
        {
            // A running scroll is restarted from the beginning, so the next pass measures the
            // width of the new text.
            if (m_isExecuteFlow)
            {
                StopAnimation();
                StartFlowText();
            }
            else
            {
                StopFlowText();
            }
        }

        private void StartFlowText()
        {
            if (!m_isExecuteFlow) return;
            Int32 allSeconds = 5;
            Double leftWidth = 0;
            Double contentWidth = 0;

            // Queued at ApplicationIdle, below the layout priority, so the ActualWidth values read
            // inside reflect the text just set.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // A suspend or a STOP status may have come while this waited in the queue.
                if (!m_isExecuteFlow || (m_TextFlowStatus != TextFlowStatus.ALERT && m_TextFlowStatus != TextFlowStatus.NORMAL)) return;
                leftWidth = this.ActualWidth;
                contentWidth = textFlowCharactors.ActualWidth;
                SetGridColumnWidth(gridColumnLeft, leftWidth);
                SetGridColumnWidth(gridColumnContent, contentWidth);
                // The 5 seconds are split in proportion to the widths, so both phases scroll at
                // the same speed. For example, a leftWidth of 300 and a contentWidth of 100 give
                // 3.75 s for the left column and 1.25 s for the text.
                m_storyboardLeft = CreateGridLengthStoryboard(gridColumnLeft, allSeconds * leftWidth / (leftWidth + contentWidth), leftWidth);
                m_storyboardLeft.Completed += (sender, e) => { SetGridColumnWidth(gridColumnLeft, 0); m_storyboardContent.Begin(); };
                m_storyboardContent = CreateGridLengthStoryboard(gridColumnContent, allSeconds * contentWidth / (leftWidth + contentWidth), contentWidth);
                m_storyboardContent.Completed += (sender, e) => { SetGridColumnWidth(gridColumnContent, 0); StartFlowText(); };
                m_storyboardLeft.Begin();
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle, null);
        }

        private void SetFlowText(String message, Color color)
        {
            textFlowCharactors.Foreground = new SolidColorBrush(color);
            textFlowCharactors.Text = message;
            System.Windows.Forms.Application.DoEvents();
        }

        private void StopFlowText()
        {
            StopAnimation();
            SetGridColumnWidth(gridColumnLeft, 0);
            // Still display: the spacer is collapsed and the text column is made 10 wider than the
            // text.
            SetGridColumnWidth(gridColumnContent, textFlowCharactors.ActualWidth + 10);
        }

        private void StopAnimation()
        {
            // Nothing is stopped before the first pass has created both storyboards.
            if (m_storyboardLeft != null && m_storyboardContent != null)
            {
                m_storyboardLeft.SkipToFill();
                m_storyboardLeft.Stop();
                m_storyboardContent.SkipToFill();
                m_storyboardContent.Stop();
            }
        }

        public void ResumeFlowText()
        {
            App.g_log.Write(2, "Start ResumeFlowText.", "MainWindow::ResumeFlowText");
            // For any other status the call does nothing, and the flag is left as it was.
            if (m_TextFlowStatus == TextFlowStatus.ALERT || m_TextFlowStatus == TextFlowStatus.NORMAL)
            {
                m_isExecuteFlow = true;
                StartFlowText();
            }
        }

        public void SuspendFlowText()
        {
            App.g_log.Write(2, "Start SuspendFlowText.", "MainWindow::SuspendFlowText");
            // Clearing the flag first also makes any StartFlowText callback still in the queue
            // return without starting.
            m_isExecuteFlow = false;
            StopFlowText();
        }

        #endregion
    }
}
