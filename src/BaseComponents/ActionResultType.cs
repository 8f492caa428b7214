namespace ZennoTo.BaseComponents
{
    /// <summary>
    /// The response of one action result, element "response" of a result file.
    /// </summary>
    public enum ActionResultType { None, Success, Failure, CompleteFailure, NotificationOnly, Recovery, RecoveryFailure, RecoveryCompletion, DontDo }
}
