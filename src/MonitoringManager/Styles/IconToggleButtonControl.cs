/*
 * A toggle button that carries a separate image for each state: off, on, pressed and disabled.
 */
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace ZennoTo.MonitoringManager.Styles
{
    /// <summary>
    /// [クラス] Configurationのタブで使われているアイコンを設定したトグルボタン
    /// </summary>
    public class IconToggleButtonControl : ToggleButton
    {
        /// <summary>
        /// These are plain properties, not dependency properties, so bindings get no change
        /// notification from them.
        /// </summary>
        public ImageSource Source_Off { get; set; }
        public ImageSource Source_On { get; set; }
        public ImageSource Source_On_Pressed { get; set; }
        public ImageSource Source_Off_Pressed { get; set; }
        public ImageSource Source_Disabled { get; set; }
    }
}
