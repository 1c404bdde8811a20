/*
 * Writes the site's entries to the Windows "Application" event log through one shared
 * EventLogWriter. Every WriteException overload narrows to the full one, which joins the message
 * with the exception's text. That one and WriteMessage both end in Write, which registers the
 * source the first time it is seen and then writes the entry. WriteException defaults to the Error
 * entry type.
 */
using System;
using System.Diagnostics;

namespace VellevanX.Core.Logger
{
    /// <summary>Writes the site's entries to the "Application" event log, under the source the caller names.</summary>
    public static class Logger
    {
        /// <summary>
        /// The source that WriteException(Exception) logs under.
        /// </summary>
        public const string DefaultSource = "Vellevan Server, Version 0.1.0";

        private static readonly EventLogWriter systemEventLog = new EventLogWriter();

        public static EventLogWriter SystemEventLog { get { return systemEventLog; } }
    }

    public class EventLogWriter
    {
        public void WriteException(Exception ex)
        {
            WriteException(Logger.DefaultSource, ex.Message, ex);
        }

        public void WriteException(string source, Exception ex)
        {
            WriteException(source, ex.Message, ex);
        }

        public void WriteException(string source, string message, Exception ex, int eventID = 0, short category = 0)
        {
            WriteException(source, message, ex, EventLogEntryType.Error, eventID, category);
        }

        public void WriteException(string source, string message, Exception ex, EventLogEntryType type, int eventID, short category)
        {
            // The exception's ToString (its type, message and stack trace) goes on the line after
            // the message.
            Write(source, message + Environment.NewLine + ex, type, eventID, category);
        }

        public void WriteMessage(string source, string message, EventLogEntryType type, int eventID = 0)
        {
            Write(source, message, type, eventID, 0);
        }

        internal void Write(string source, string text, EventLogEntryType type, int eventID, short category)
        {
            // WriteEntry needs the source registered first, so an unknown source is added to the
            // Application log.
            if (!EventLog.SourceExists(source))
                EventLog.CreateEventSource(source, "Application");
            EventLog.WriteEntry(source, text, type, eventID, category);
        }
    }
}
