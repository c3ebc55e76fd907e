/*
 * Immutable pair of a severity level and a message text for log events.
 */
using System.Diagnostics.CodeAnalysis;

namespace LanvaTro.Common.CommHub.Client.Models
{
    [ExcludeFromCodeCoverage]
    public class LogEventArgs
    {
        public LogEventArgs(LogLevel level, string msg)
        {
            Level = level;
            Message = msg;               
        }

        public LogLevel Level { get; private set; }
        public string Message { get; private set; }

        /// <summary>
        /// This nested enum is separate from the logging library's LogLevel; its values rise from
        /// Debug (0) to Error (3).
        /// </summary>
        public enum LogLevel
        {
            Debug,
            Info,
            Warning,
            Error
        }
    }
}
