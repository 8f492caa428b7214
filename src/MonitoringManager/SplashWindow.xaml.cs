/*
 * Startup splash window that builds its XAML layout and, once loaded, writes a trace line.
 */
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;

namespace ZennoTo.MonitoringManager
{
    /// <summary>
    /// SplashWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SplashWindow : Window
    {
        public SplashWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Debug.Print is compiled in only when DEBUG is defined, so release builds do nothing
            // here.
            Debug.Print("SplashWindow Loaded!");
        }
    }
}
