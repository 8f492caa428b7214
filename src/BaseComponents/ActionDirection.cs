namespace ZennoTo.BaseComponents
{
    /// <summary>
    /// Active: the watchdog service checks the server. Passive: the server reports to the service.
    /// </summary>
    public enum ActionDirection { Active, Passive }
}
