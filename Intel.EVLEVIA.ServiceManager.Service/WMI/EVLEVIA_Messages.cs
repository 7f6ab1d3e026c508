/*
 * Lists the service's stored messages over WMI, one instance per message, with its event id,
 * title, text, application, timestamp, repair flags and two severity levels. Enumerate walks the
 * imported message collection and numbers the messages 0, 1, 2 and so on as it goes. That running
 * number, not anything stored in the message, becomes the MessageId key. The iterator is lazy, so
 * messages are read only while the WMI caller iterates, and the numbering follows the order in
 * which the import returns them.
 */
using System.Collections.Generic;
using System.Management.Instrumentation;
using Intel.EVLEVIA.Common.Contracts;
using Intel.EVLEVIA.ServiceManager.Common;

namespace Intel.EVLEVIA.ServiceManager.Service.WMI
{
    [ManagementEntity(Name = "EVLEVIA_Messages", Singleton = false)]
    public class EVLEVIA_Messages : WmiImportedBase<EnrollmentWmiImports>
    {
        [ManagementKey]
        public int MessageId
        {
            get;
            set;
        }

        [ManagementProbe]
        public System.DateTime Timestamp
        {
            get;
            set;
        }

        [ManagementProbe]
        public string ApplicationName
        {
            get;
            set;
        }

        [ManagementProbe]
        public string ApplicationId
        {
            get;
            set;
        }

        [ManagementProbe]
        public int EventId
        {
            get;
            set;
        }

        [ManagementProbe]
        public string EventTitle
        {
            get;
            set;
        }

        [ManagementProbe]
        public string Message
        {
            get;
            set;
        }

        [ManagementProbe]
        public string EventSubId
        {
            get;
            set;
        }

        [ManagementProbe]
        public bool Ignore
        {
            get;
            set;
        }

        [ManagementProbe]
        public bool NeedRepair
        {
            get;
            set;
        }

        [ManagementProbe]
        public string RepairAction
        {
            get;
            set;
        }

        /// <summary>
        /// Backing field for EventSeverityLevel; its setter admits only defined SeverityLevel
        /// members.
        /// </summary>
        private Intel.EVLEVIA.ServiceManager.Common.SeverityLevel _eventSeverityLevel;

        [ManagementProbe]
        public int EventSeverityLevel
        {
            get
            {
                return (int)_eventSeverityLevel;
            }

            set
            {
                // Both severity setters reject an int that names no SeverityLevel member by
                // throwing ArgumentException, and keep the value already held.
                if (!System.Enum.IsDefined(typeof(Intel.EVLEVIA.ServiceManager.Common.SeverityLevel),
                                           (Intel.EVLEVIA.ServiceManager.Common.SeverityLevel)value))
                {
                    throw new System.ArgumentException();
                }

                _eventSeverityLevel = (Intel.EVLEVIA.ServiceManager.Common.SeverityLevel)value;
            }
        }

        private Intel.EVLEVIA.ServiceManager.Common.SeverityLevel _applicationSeverityLevel;

        [ManagementProbe]
        public int ApplicationSeverityLevel
        {
            get
            {
                return (int)_applicationSeverityLevel;
            }

            set
            {
                if (!System.Enum.IsDefined(typeof(Intel.EVLEVIA.ServiceManager.Common.SeverityLevel),
                                           (Intel.EVLEVIA.ServiceManager.Common.SeverityLevel)value))
                {
                    throw new System.ArgumentException();
                }

                _applicationSeverityLevel = (Intel.EVLEVIA.ServiceManager.Common.SeverityLevel)value;
            }
        }

        [ManagementBind]
        public EVLEVIA_Messages([ManagementName("MessageId")] int messageId)
        {
            this.MessageId = messageId;
        }

        /// <summary>
        /// Leaves MessageId at 0 and both severity fields at zero.
        /// </summary>
        public EVLEVIA_Messages()
        {
        }

        [ManagementEnumerator]
        public static System.Collections.Generic.IEnumerable<EVLEVIA_Messages> Enumerate()
        {
            // Running counter for the key: the first message gets MessageId 0 and the third gets
            // 2. The counter restarts at 0 on every enumeration, so an id names a position, not a
            // fixed message.
            var index = 0;

            foreach (EvleviaMessage message in Imports.Messages.EnumerateMessages())
            {
                // Each severity goes through its validating setter, so a message whose level is
                // not a defined SeverityLevel throws ArgumentException out of the iteration.
                // ApplicationId is stored as its ToString text.
                yield return new EVLEVIA_Messages(index++)
                {
                    EventId = message.EventId,
                    EventSeverityLevel = (int)message.EventSeverityLevel,
                    EventTitle = message.EventTitle,
                    Message = message.Message,
                    ApplicationName = message.ApplicationName,
                    ApplicationId = message.ApplicationId.ToString(),
                    Timestamp = message.Timestamp,
                    EventSubId = message.EventSubId,
                    Ignore = message.Ignore,
                    ApplicationSeverityLevel = (int)message.ApplicationSeverityLevel,
                    NeedRepair = message.NeedRepair,
                    RepairAction = message.RepairAction
                };
            }
        }
    }
}
