// Stand-in for the maker's framework library (Agent.Core.Logging), which no registry serves.
using System;
using System.Diagnostics;

namespace Agent.Core.Logging
{
    /// <summary>
    /// Levels of a log entry.
    /// </summary>
    public enum MessageLevel
    {
        NETCOMM,
        ERROR,
        Error,
        Alert,
        Verbose,
        Debug,
        Exception
    }

    /// <summary>
    /// Source name under which communication data is logged.
    /// </summary>
    public static class BlackCommFilter
    {
        public const string Source = "BlackComm";
    }

    /// <summary>
    /// One entry of the log.
    /// </summary>
    public class LogEntry
    {
        public LogEntry(MessageLevel level, string source, string message)
        {
            Level = level;
            Source = source;
            Message = message;
            Time = DateTime.Now;
        }

        public MessageLevel Level { get; }
        public string Source { get; }
        public string Message { get; }
        public DateTime Time { get; }

        public override string ToString()
        {
            return $"{Time:yyyy/MM/dd HH:mm:ss.fff} [{Level}] {Source}: {Message}";
        }
    }

    /// <summary>
    /// The process-wide log; every entry is written to System.Diagnostics.Trace.
    /// </summary>
    public static class ApplicationLog
    {
        public static void UseGlobalLogger(LogEntry entry)
        {
            Trace.WriteLine(entry.ToString());
        }

        public static void UseGlobalLogger(MessageLevel level, string source, string message)
        {
            UseGlobalLogger(new LogEntry(level, source, message));
        }
    }
}
