/*
 * Version-info user control that only builds its XAML layout; its Loaded handler is empty and it
 * holds no state.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZennoTo.MonitoringManager.UserControls
{
    /// <summary>
    /// VersionInfoControl.xaml の相互作用ロジック
    /// </summary>
    public partial class VersionInfoControl : UserControl
    {
        public VersionInfoControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
