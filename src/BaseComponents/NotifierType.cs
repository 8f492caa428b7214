namespace ZennoTo.BaseComponents
{
    /// <summary>
    /// How a notification is delivered.
    /// </summary>
    public enum NotifierType { Mail, Balloon, Popup }
}
