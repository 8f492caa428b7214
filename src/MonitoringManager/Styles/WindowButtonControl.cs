/*
 * Extends ToggleButton with two string properties that are plain CLR properties, not dependency
 * properties.
 */
using System.Windows.Controls.Primitives;

namespace ZennoTo.MonitoringManager.Styles
{
    public class WindowButtonControl : ToggleButton
    {
        public string CornerRadius { get; set; }
        public string HighlightBackground { get; set; }


    }
}
