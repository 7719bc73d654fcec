/*
 * Turns a name into an ILogger that writes through a System.Diagnostics TraceSource. The three
 * levels differ only in the TraceEventType passed to a shared writer, which locks the source and
 * flushes it after each event.
 */
using System.Diagnostics;
using TestdocViewer.Contracts;

namespace TestdocViewer.Logging
{
    public static class LoggerFactory
    {
        /// <summary>
        /// A logger writing to the TraceSource of that name; App.config gives its listeners.
        /// </summary>
        public static ILogger CreateTraceLogger(string name)
        {
            // Each call builds a new TraceSource, so two loggers with the same name hold separate
            // objects and separate locks.
            return new TraceLogger(new TraceSource(name));
        }

        private class TraceLogger : ILogger
        {
            public TraceLogger(TraceSource source)
            {
                Source = source;
            }

            private TraceSource Source { get; set; }

            public void AddInformation(string message)
            {
                Write(TraceEventType.Information, message);
            }

            public void AddWarning(string message)
            {
                Write(TraceEventType.Warning, message);
            }

            public void AddCritical(string message)
            {
                Write(TraceEventType.Critical, message);
            }

            private void Write(TraceEventType type, string message)
            {
                // Calls from several threads are serialized, so each event is written and flushed
                // before the next one starts.
                lock (Source)
                {
                    // Event id 0 is used for every message; only the type and the text vary.
                    Source.TraceEvent(type, 0, message);
                    // Flushing after every event pushes each record to the listeners at once, so
                    // no record waits in a buffer.
                    Source.Flush();
                }
            }
        }
    }
}
