/*
 * Forwards LandaLin's logging calls to the VellevanX event-log writer, turning LandaLin's
 * ErrorCategory values into the short category numbers that writer takes. Logger holds one
 * EventLogWriter for the whole process. The writer keeps no state and fetches VellevanX's
 * SystemEventLog on each call, so entries from both layers end up in the same log.
 */
using System;
using System.Diagnostics;

namespace LandaLin.Core
{
    /// <summary>
    /// Inside LandaLin.Core.Logger, the name ErrorCategory resolves to this enum rather than the
    /// one in LandaLin.Core.DataAccessServices.
    /// </summary>
    public enum ErrorCategory { ServiceIO = 2 }
}

namespace LandaLin.Core.Logger
{
    /// <summary>The LandaLin face of VellevanX.Core.Logger.Logger: the same event log, with LandaLin's error categories.</summary>
    public static class Logger
    {
        private static readonly EventLogWriter systemEventLog = new EventLogWriter();

        public static EventLogWriter SystemEventLog { get { return systemEventLog; } }
    }

    public class EventLogWriter
    {
        /// <summary>
        /// Read on every call rather than cached, so this always writes to whatever writer
        /// VellevanX exposes at that moment.
        /// </summary>
        private static VellevanX.Core.Logger.EventLogWriter Log { get { return VellevanX.Core.Logger.Logger.SystemEventLog; } }

        public void WriteException(Exception ex)
        {
            Log.WriteException(ex);
        }

        public void WriteException(string source, string message, Exception ex, ErrorCategory category, int eventID)
        {
            // The enum is cast to short and passed after eventID, which is the argument order
            // VellevanX's writer uses.
            Log.WriteException(source, message, ex, eventID, (short)category);
        }

        /// <summary>
        /// Passes the entry type and a raw category number straight through, without any
        /// ErrorCategory mapping.
        /// </summary>
        public void WriteException(string source, string message, Exception ex, EventLogEntryType type, int eventID, short category)
        {
            Log.WriteException(source, message, ex, type, eventID, category);
        }

        public void WriteMessage(string source, string message, EventLogEntryType type, ErrorCategory category, int eventID)
        {
            Log.Write(source, message, type, eventID, (short)category);
        }
    }
}
