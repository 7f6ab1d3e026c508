using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Intel.EVLEVIA.ServiceManager.Common
{
    /// <summary>
    /// The "MessagesConfigurationData" section of ServiceData: the last severity each application
    /// reported, and the filters of mail and event log notifications.
    /// </summary>
    public class MessagesConfigurationData
    {
        private readonly ConcurrentDictionary<string, SeverityLevel> _applicationsState =
            new ConcurrentDictionary<string, SeverityLevel>(StringComparer.OrdinalIgnoreCase);

        public MessagesConfigurationData()
        {
            EmailNotificationFilter = new NotificationMessagesFilter();
            WindowsEventLogNotificationFilter = new NotificationMessagesFilter();
        }

        /// <summary>
        /// Application severity by application id (a GUID string); safe to write from several
        /// threads. Persisted through ApplicationsStateEntries.
        /// </summary>
        [XmlIgnore]
        public IDictionary<string, SeverityLevel> ApplicationsState
        {
            get { return _applicationsState; }
        }

        /// <summary>
        /// The XML form of ApplicationsState: a snapshot on read, a replacement on write. An
        /// array, because XmlSerializer assigns arrays through the setter.
        /// </summary>
        [XmlArray("ApplicationsState")]
        [XmlArrayItem("Application")]
        public ApplicationStateEntry[] ApplicationsStateEntries
        {
            get
            {
                return _applicationsState
                    .Select(state => new ApplicationStateEntry { ApplicationId = state.Key, SeverityLevel = state.Value })
                    .ToArray();
            }

            set
            {
                _applicationsState.Clear();
                if (value == null)
                {
                    return;
                }

                foreach (var entry in value.Where(e => e != null && e.ApplicationId != null))
                {
                    _applicationsState[entry.ApplicationId] = entry.SeverityLevel;
                }
            }
        }

        /// <summary>
        /// Decides which messages are mailed.
        /// </summary>
        public NotificationMessagesFilter EmailNotificationFilter { get; set; }

        /// <summary>
        /// Decides which messages are written to the event log.
        /// </summary>
        public NotificationMessagesFilter WindowsEventLogNotificationFilter { get; set; }
    }

    /// <summary>
    /// One application's severity, as stored in the XML.
    /// </summary>
    public class ApplicationStateEntry
    {
        [XmlAttribute]
        public string ApplicationId { get; set; }

        [XmlAttribute]
        public SeverityLevel SeverityLevel { get; set; }
    }
}
