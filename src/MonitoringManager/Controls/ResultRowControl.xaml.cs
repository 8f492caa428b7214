/*
 * User control for one result row that shows an icon for the kind of check. The owner sets
 * SelectionImage before the control loads, and the Loaded handler passes it to SetImage. SetImage
 * maps each ImageType member to a relative image path. SetImage is public, so the icon can also be
 * changed later.
 */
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
		/// <summary>
		/// Each member has its own case in SetImage; a member without a case leaves the current
		/// image unchanged.
		/// </summary>
		public enum ImageType
		{
			/// <summary>
			/// ping is value 0, so a row whose SelectionImage was never set shows the ping icon.
			/// </summary>
			ping,
			port,
			db,
			web,
			hardware,
			eventLog,
			process,
			custom,
		}

		/// <summary>
		/// Read only when the control is loaded; changing it afterwards does nothing unless
		/// SetImage is called.
		/// </summary>
		public ImageType SelectionImage { get; set; }

		public ResultRowControl()
		{
			this.InitializeComponent();
		}

		/// 画像を設定
		public void SetImage(ImageType type)
		{
			// Only the image is set here; the owner sets textStatus and textLastupdate from the
			// check result. An undefined value leaves the image unchanged.
			switch (type)
			{
				case ImageType.ping:
					// The relative URI resolves against the application's resources, and each call
					// builds a new BitmapImage.
					this.imageControl.Source = new BitmapImage(new Uri(@"/Images/Settings/ActionPing.png", UriKind.Relative));
					break;
				case ImageType.port:
					this.imageControl.Source = new BitmapImage(new Uri(@"/Images/Settings/ActionPort.png", UriKind.Relative));
					break;
				case ImageType.db:
					this.imageControl.Source = new BitmapImage(new Uri(@"/Images/Settings/ActionDB.png", UriKind.Relative));
					break;
				case ImageType.web:
					this.imageControl.Source = new BitmapImage(new Uri(@"/Images/Settings/ActionWeb.png", UriKind.Relative));
					break;
				case ImageType.hardware:
					this.imageControl.Source = new BitmapImage(new Uri(@"/Images/Settings/ActionHardware.png", UriKind.Relative));
					break;
				case ImageType.eventLog:
					this.imageControl.Source = new BitmapImage(new Uri(@"/Images/Settings/ActionEventLog.png", UriKind.Relative));
					break;
				case ImageType.process:
					this.imageControl.Source = new BitmapImage(new Uri(@"/Images/Settings/ActionProcess.png", UriKind.Relative));
					break;
				case ImageType.custom:
					this.imageControl.Source = new BitmapImage(new Uri(@"/Images/Settings/ActionCustom.png", UriKind.Relative));
					break;
			}
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			SetImage(SelectionImage);
		}
	}
}
