/*
 * Contract for a settings control that produces an MMAction and reports whether its setting
 * changed or its input failed.
 */
namespace ZennoTo.MonitoringManager
{
    using System.Windows.Controls;
    using ZennoTo.BaseComponents;

    public interface IActionSettingControl
    {
        MMAction GetSetting();
        bool HasChangedSetting();
        bool HasFailedInput();
    }
}
