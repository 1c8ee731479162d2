using System.Diagnostics;

namespace TorleTor
{
    /// <summary>
    /// Logger that use for log
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// True for enable log file
        /// </summary>
        public static bool Enable
        {
            get;
            set;
        }

        /// <summary>
        /// Log the specified category, severity, priority and message.
        /// </summary>
        /// <param name="category">Category.</param>
        /// <param name="severity">Severity.</param>
        /// <param name="priority">Priority.</param>
        /// <param name="message">Message.</param>
        public static void Log(string category, TraceEventType severity, int priority, string message)
        {
            if (Enable)
            {
                return;
            }
        }
    }
}
