using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using ZennoTo.MonitoringManager.Actions;
using ZennoTo.MonitoringManager.Global;

namespace ZennoTo.MonitoringManager.Controls
{
	/// <summary>
	/// ResultRowControl.xaml の相互作用ロジック
	/// </summary>
	public partial class ResultRowControl : UserControl
	{
		public enum ImageType
		{
			ping,
			port,
			db,
		}

		public ImageType SelectionImage { get; set; }

		public ResultRowControl()
		{
			this.InitializeComponent();
		}

		/// 画像を設定
		public void SetImage(ImageType type)
		{
			// Status text is fixed per type and not taken from a check result. An undefined value
			// leaves image and text unchanged.
			switch (type)
			{
				case ImageType.ping:
					this.imageControl.Source = new BitmapImage(new Uri(@"/Images/Settings/ActionPing.png", UriKind.Relative));
					this.textStatus.Text = "正常";
					break;
				case ImageType.port:
					this.imageControl.Source = new BitmapImage(new Uri(@"/Images/Settings/ActionPort.png", UriKind.Relative));
					this.textStatus.Text = "稼働していません";
					break;
				case ImageType.db:
					this.imageControl.Source = new BitmapImage(new Uri(@"/Images/Settings/ActionDB.png", UriKind.Relative));
					this.textStatus.Text = "稼働していません";
					break;
			}
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			// Applied on Loaded so a SelectionImage set after construction takes effect. If it is
			// never set, the default is ping.
			SetImage(SelectionImage);
		}
	}
}
