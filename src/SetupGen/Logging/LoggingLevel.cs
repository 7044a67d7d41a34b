namespace torneTec.SetupGen.Logging
{
    /// <summary>
    /// The minimum level a log target writes, from nothing (Off) to everything (Trace).
    /// </summary>
    public enum LoggingLevel
    {
        Off,
        Trace,
        Debug,
        Info,
        Warning,
        Error,
        Fatal
    }
}
