namespace GalraNo.Core.Logging
{
    /// <summary>Severity of a log line, lowest first.</summary>
    public enum LogLevel
    {
        Trace,
        Info,
        Warning,
        Error,
        Critical,
        Fatal
    }
}
