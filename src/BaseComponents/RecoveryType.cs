namespace ZennoTo.BaseComponents
{
    /// <summary>
    /// The recovery run after an alert. The names are stored in MMAction.Recovery, so they persist.
    /// </summary>
    public enum RecoveryType { None, ProcessStart, ServiceRestart, Reboot, Custom, SQLServerMirroringFailover }
}
