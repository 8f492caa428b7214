namespace ZennoTo.BaseComponents
{
    /// <summary>
    /// The operating system of a target server.
    /// </summary>
    public enum TargetServerOSType { Windows, Other }
}
