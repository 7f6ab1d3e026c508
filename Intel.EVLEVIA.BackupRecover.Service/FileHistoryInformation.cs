/*
 * Finds when File History last logged a matching event for a user by querying the File History
 * event log newest-first.
 */
using System;
using System.Diagnostics.Eventing.Reader;

namespace Intel.EVLEVIA.BackupRecover.Service
{
    internal class FileHistoryInformation
    {
        private const string LogSource = "Microsoft-Windows-FileHistory-Core/WHC";

        public static DateTime LastEventLogEntry(string sid)
        {
            // Filter query on UserId and 'Backup completed successfully'
            var query = "*[EventData/Data[@Name=\"hc_stateid\"]=\"767\"" + "and System/Security[@UserID=\"" + sid + "\"]]";
            var elQuery = new EventLogQuery(LogSource, PathType.LogName, query);

            // Get the last entry
            elQuery.ReverseDirection = true;
            EventLogReader elReader = new EventLogReader(elQuery);
            EventRecord element = elReader.ReadEvent();
            elReader.Dispose();

            if (element != null && element.TimeCreated != null)
            {
                return element.TimeCreated.Value;
            }
            // No matching event, or one without a timestamp, yields DateTime.MinValue.
            return DateTime.MinValue;
        }
    }
}
