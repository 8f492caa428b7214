using System;
using System.Windows;

using System.Windows.Media.Animation;

namespace ZennoTo.MonitoringManager.SplashScreen
{
    /// <summary>
    /// Holds a single splash window for the whole process.
    /// </summary>
    public static class Splasher
    {
        private static SplashWindow m_SplashWindow;

        public static SplashWindow Splash
        {
            get { return m_SplashWindow; }
        }

        public static void ShowSplash()
        {
            // A second call while a splash exists does nothing. The field is never reset after
            // closing, so the splash cannot be shown again.
            if (m_SplashWindow == null)
            {
                m_SplashWindow = new SplashWindow();
                m_SplashWindow.Show();
            }
        }

        public static void CloseSplash()
        {
            if (m_SplashWindow != null)
            {
                // Fades opacity from 1 to 0 over 1500 ms. The window is closed only in Completed,
                // so it stays open during the fade.
                DoubleAnimation hideAnimation = new DoubleAnimation();
                hideAnimation.From = 1.0;
                hideAnimation.To = 0.0;
                hideAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(1500));
                hideAnimation.Completed += new EventHandler(hideAnimation_Completed);

                // Make the Splash Window disappear.
                m_SplashWindow.BeginAnimation(UIElement.OpacityProperty, hideAnimation);
            }
        }

        /// <summary>
        /// Handles the Completed event of the hideAnimation control.
        /// Close the SplashWindow out once it's hidden to end the SplahScreen.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private static void hideAnimation_Completed(object sender, EventArgs e)
        {
            // Errors while closing are swallowed, so a failed close never reaches the caller.
            try
            {
                m_SplashWindow.Close();
                if (m_SplashWindow is IDisposable)
                    (m_SplashWindow as IDisposable).Dispose();
            }
            catch
            { }
        }

    }
}
