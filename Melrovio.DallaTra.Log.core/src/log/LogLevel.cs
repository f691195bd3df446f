namespace Melrovio.DallaTra.Log.core.log
{
    /// <summary>
    /// The enum order does not follow severity, so do not compare levels numerically.
    /// </summary>
    public enum LogLevel
    {
        WARNING,
        ERROR,
        FATAL,
        DEBUG,
        INFO,
        // Other spellings the callers use, each sharing the value of its level.
        Warning = WARNING,
        WARN = WARNING,
        Error = ERROR,
        Emergency = FATAL,
        Debug = DEBUG,
        Info = INFO,
        Information = INFO,
        INFORMATION = INFO
    }
}
