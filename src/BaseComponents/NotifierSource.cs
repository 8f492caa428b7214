namespace ZennoTo.BaseComponents
{
    /// <summary>
    /// Where a notification comes from.
    /// </summary>
    public enum NotifierSource { Watchdog, Manager }
}
