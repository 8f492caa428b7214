/*
 * Event handlers for a window style's template: each casts the sender's TemplatedParent to the
 * styled Window and closes, drags, maximizes or minimizes it. A toggle button's Checked and
 * Unchecked handlers swap its image between the normalize and maximize icons. Two link handlers
 * open web pages.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace ZennoTo.MonitoringManager.Styles
{
    public partial class OrreryWindowStyle : ResourceDictionary
    {
        // 閉じる
        private void OnClose(object sender, RoutedEventArgs e)
        {
            // The sender must sit inside the Window's control template, or the cast throws.
            Window window = (Window)((FrameworkElement)sender).TemplatedParent;
            window.Close();
        }

        // 移動
        private void OnMove(object sender, MouseButtonEventArgs e)
        {
            Window window = (Window)((FrameworkElement)sender).TemplatedParent;
            // DragMove throws InvalidOperationException unless the left mouse button is pressed.
            window.DragMove();
        }

        // 最大化
        private void OnMaximam(object sender, RoutedEventArgs e)
        {
            Window window = (Window)((FrameworkElement)sender).TemplatedParent;
            // Windows that cannot be resized are never maximized, matching the icon handlers
            // below.
            if (window.ResizeMode == ResizeMode.NoResize) return;

            // Maximized goes back to Normal; any other state becomes Maximized.
            window.WindowState = (window.WindowState == WindowState.Maximized) ? WindowState.Normal : WindowState.Maximized;
        }

        // 最小化
        private void OnMinimam(object sender, RoutedEventArgs e)
        {
            Window window = (Window)((FrameworkElement)sender).TemplatedParent;
            // Minimized goes back to Normal; any other state becomes Minimized.
            window.WindowState = (window.WindowState == WindowState.Minimized) ? WindowState.Normal : WindowState.Minimized;
        }

        private void WindowButtonControl_Checked(object sender, RoutedEventArgs e)
        {
            Window window = (Window)((FrameworkElement)sender).TemplatedParent;
            // A null TemplatedParent casts to null and skips this check.
            if ((null != window) && (window.ResizeMode == ResizeMode.NoResize))
            {
                // 最大化指定できない
                return;
            }
            WindowButtonControl button = sender as WindowButtonControl;
            if (null != button)
            {
                // The relative URI is resolved against the application; the normalize icon is
                // shown while the button is checked.
                BitmapImage bitmapImage = new BitmapImage(new Uri("/Images/Buttons/Normalize.png", UriKind.Relative));
                // Content must be an Image or null; other content makes the cast throw.
                Image image = (Image)button.Content;
                if (null != image)
                {
                    image.Source = bitmapImage;
                }
            }
        }

        private void WindowButtonControl_Unchecked(object sender, RoutedEventArgs e)
        {
            Window window = (Window)((FrameworkElement)sender).TemplatedParent;
            if ((null != window) && (window.ResizeMode == ResizeMode.NoResize))
            {
                // 最大化指定できない
                return;
            }
            WindowButtonControl button = sender as WindowButtonControl;
            if (null != button)
            {
                // The maximize icon returns when the button is unchecked.
                BitmapImage bitmapImage = new BitmapImage(new Uri("/Images/Buttons/Maximize.png", UriKind.Relative));
                Image image = (Image)button.Content;
                if (null != image)
                {
                    image.Source = bitmapImage;
                }
            }
        }

		private void linkCrea_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The shell opens the URL; the empty catch drops any failure, so the click then
				// does nothing.
				Process.Start("http://www.vendor.example/");
			}
			catch{}
		}
		private void linkVelneTro_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Process.Start("http://www.partner.example/");
			}
			catch{}
		}

    }
}
