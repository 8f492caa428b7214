namespace ZennoTo.MonitoringManager.UserControls.Actions
{
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// SetEventLogConditionControl.xaml の相互作用ロジック
	/// </summary>
	public partial class SetEventLogConditionControl : UserControl
	{
		/// <summary>
		/// ソース
		/// </summary>
		public string Source { get; set; }
		/// <summary>
		/// ログメッセージ
		/// </summary>
		public string LogString { get; set; }
		/// <summary>
		/// 先頭かどうか
		/// </summary>
		public bool IsFirst { get; set; }

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public SetEventLogConditionControl()
		{
			// InitializeComponent must run first so that textSource, textLogString and gridRowOr
			// exist before anything uses them.
			this.InitializeComponent();
		}
	}
}
