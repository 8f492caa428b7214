namespace ZennoTo.BaseComponents
{
    /// <summary>
    /// Values of MMAction.Validity: 1 = valid, anything else invalid.
    /// </summary>
    public static class ActionValidity
    {
        public const int Valid = 1;
        public const int Invalid = 0;
    }
}
