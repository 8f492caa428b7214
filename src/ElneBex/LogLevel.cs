namespace ElneBex
{
    #region LogLevel
    /// <summary>
    /// Levels for Log.Write, on the scale Log.ReadConfig documents. A message is written when the
    /// configured level is at least the message's level.
    /// </summary>
    public static class LogLevel
    {
        public const int NONE = 0;
        public const int FATAL = 1;
        public const int ERROR = 2;
        public const int WARN = 3;
        public const int INFO = 4;
        public const int DEBUG = 5;

        /// <summary> Written at every configured level but NONE. </summary>
        public const int ALWAYS = FATAL;
    }
    #endregion
}
