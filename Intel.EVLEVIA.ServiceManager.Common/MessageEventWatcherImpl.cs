/*
 * Wraps a ManagementEventWatcher on EVLEVIA_MessageEvent. The constructor builds the WQL query,
 * optionally filtered to one ApplicationId, and Start and Stop drive the watcher. Each arriving
 * event is copied field by field into an EvleviaMessage and raised through EventArrived. Dispose
 * unhooks the handler and then releases the watcher.
 */
using System;
using System.Management;

namespace Intel.EVLEVIA.ServiceManager.Common
{
    /// <summary>
    /// Receives the service's message events (root\SynoLor EVLEVIA_MessageEvent), all of them or
    /// those of one application, as EvleviaMessages.
    /// </summary>
    public sealed class MessageEventWatcherImpl : IDisposable
    {
        private readonly ManagementEventWatcher _watcher;

        public MessageEventWatcherImpl() : this(null)
        {
        }

        public MessageEventWatcherImpl(string applicationIdFilter)
        {
            // A null filter watches all message events. Any other value, even an empty string,
            // adds the condition ApplicationId = '<value>' to the query.
            var query = applicationIdFilter == null
                ? new WqlEventQuery("EVLEVIA_MessageEvent", null)
                : new WqlEventQuery("EVLEVIA_MessageEvent", string.Format("ApplicationId = '{0}'", applicationIdFilter));
            _watcher = new ManagementEventWatcher(new ManagementScope(@"root\SynoLor"), query);
            _watcher.EventArrived += OnEventArrived;
        }

        public event Action<EvleviaMessage> EventArrived;

        public void Start()
        {
            _watcher.Start();
        }

        public void Stop()
        {
            _watcher.Stop();
        }

        public void Dispose()
        {
            // The handler is unhooked before disposal, so no event is forwarded once disposal has
            // begun.
            _watcher.EventArrived -= OnEventArrived;
            _watcher.Dispose();
        }

        private void OnEventArrived(object sender, EventArrivedEventArgs e)
        {
            // The handler is copied to a local so a subscriber removed in the meantime cannot
            // leave the call with null. With no subscriber, the event is dropped.
            var handler = EventArrived;
            if (handler == null)
                return;
            var alert = e.NewEvent;
            handler(new EvleviaMessage
            {
                ApplicationName = (string)alert["ApplicationName"],
                ApplicationId = new Guid((string)alert["ApplicationId"]),
                EventId = (int)alert["EventId"],
                EventTitle = (string)alert["EventTitle"],
                Message = (string)alert["Message"],
                EventSeverityLevel = (SeverityLevel)(int)alert["EventSeverityLevel"],
                ApplicationSeverityLevel = (SeverityLevel)(int)alert["ApplicationSeverityLevel"],
                Timestamp = (DateTime)alert["Timestamp"]
            });
        }
    }
}
