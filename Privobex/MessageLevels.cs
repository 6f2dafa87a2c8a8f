namespace Privobex
{
    /// <summary>
    /// The levels of a traced or logged message, from the least to the most severe.
    /// </summary>
    public enum MessageLevels
    {
        /// <summary>
        /// Order matters: SystemDiagWrapper compares levels with &gt;=, so new levels must go in by
        /// severity.
        /// </summary>
        Debug,
        Information,
        Warning,
        Error,
        /// <summary>
        /// An error that is also written to the event log.
        /// </summary>
        EventLog
    }
}
