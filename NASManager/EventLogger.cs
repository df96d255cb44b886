/*
 * Writes the service's messages to a Windows event log on the local machine, where the log name
 * and the source are both Resources.ServiceName. Every Info, Warning and Error call goes through
 * Instance, which creates the EventLog the first time any of them is used. The overloads that take
 * args build the text with string.Format before writing it.
 */
using System.Diagnostics;
using NASManager.Properties;

namespace NASManager
{
    internal class EventLogger
    {
        static EventLog Log;
        static readonly object LogLock = new object();

        static void CreateEventLog()
        {
            // Registers the source, on a log of the same name, only when it is not registered yet,
            // so later starts reuse it.
            if (!EventLog.SourceExists(Resources.ServiceName))
                EventLog.CreateEventSource(Resources.ServiceName, Resources.ServiceName);
            Log = new EventLog(Resources.ServiceName, ".", Resources.ServiceName);
        }

        static EventLog Instance
        {
            get
            {
                // The check is locked, so two threads that log for the first time together do not
                // both create the event source.
                lock (LogLock)
                {
                    if (Log == null)
                        CreateEventLog();
                }

                return Log;
            }
        }

        public static void Info(string message)
        {
            Instance.WriteEntry(message, EventLogEntryType.Information);
        }

        public static void Info(string message, params object[] args)
        {
            // Placeholders such as {0} are filled from args, so a literal brace in message must be
            // doubled. A placeholder with no matching argument makes string.Format throw
            // FormatException.
            Instance.WriteEntry(string.Format(message, args), EventLogEntryType.Information);
        }

        public static void Warning(string message)
        {
            Instance.WriteEntry(message, EventLogEntryType.Warning);
        }
        
        public static void Warning(string message, params object[] args)
        {
            Instance.WriteEntry(string.Format(message, args), EventLogEntryType.Warning);
        }

        public static void Error(string message)
        {
            Instance.WriteEntry(message, EventLogEntryType.Error);
        }

        public static void Error(string message, params object[] args)
        {
            Instance.WriteEntry(string.Format(message, args), EventLogEntryType.Error);
        }
    }
}
