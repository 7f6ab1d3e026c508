using System;
using System.Diagnostics.Eventing.Reader;

namespace Intel.EVLEVIA.BackupRecover.Common
{
    /// <summary>
    /// Watches an event-log channel and calls the handler for each event written to it that the
    /// query selects (a null query: every event).
    /// </summary>
    public sealed class WindowsEventLogWatcher : IDisposable
    {
        private EventLogWatcher _watcher;

        public void StartWatchingForUpdates(string logName, string query, EventHandler<EventRecordWrittenEventArgs> handler)
        {
            _watcher = new EventLogWatcher(new EventLogQuery(logName, PathType.LogName, query));
            _watcher.EventRecordWritten += handler;
            _watcher.Enabled = true;
        }

        public void Dispose()
        {
            if (_watcher != null)
            {
                _watcher.Enabled = false;
                _watcher.Dispose();
                _watcher = null;
            }
        }
    }
}
