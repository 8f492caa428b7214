namespace ZennoTo.BaseComponents
{
    /// <summary>
    /// The kind of check an action runs. Unknown is first, so an unset value reads as Unknown.
    /// </summary>
    public enum ActionType { Unknown, Ping, Web, Database, Port, Process, Hardware, EventLog, Custom }
}
