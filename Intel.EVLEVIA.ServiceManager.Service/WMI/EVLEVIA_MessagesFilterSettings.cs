/*
 * Lists the message filters over WMI, one instance per filter, each giving its destination,
 * application name and id, and the severity level it blocks. Enumerate reads the filters from the
 * imported message store and numbers them from 0 in the order returned; that number is the
 * FilterId key. The destination and blocked level travel as ints and are checked against
 * MessageDestination and SeverityLevel whenever they are set.
 */
using System;
using System.Management.Instrumentation;
using Intel.EVLEVIA.Common.Contracts;

namespace Intel.EVLEVIA.ServiceManager.Service.WMI
{
    [ManagementEntity(Name = "EVLEVIA_MessagesFilterSettings", Singleton = false)]
    class EVLEVIA_MessagesFilterSettings : WmiImportedBase<EnrollmentWmiImports>
    {
        [ManagementBind]
        public EVLEVIA_MessagesFilterSettings([ManagementName("FilterId")] int filterId)
        {
            this.FilterId = filterId;
        }

        public EVLEVIA_MessagesFilterSettings()
        {

        }

        [ManagementKey]
        public int FilterId
        {
            get;
            set;
        }

        /// <summary>
        /// Backs DestinationId. The setter stores a MessageDestination and throws ArgumentException
        /// for an int with no matching member.
        /// </summary>
        private Intel.EVLEVIA.ServiceManager.Common.MessageDestination _messageDestination;

        [ManagementProbe]
        public int DestinationId
        {
            get
            {
                return (int)_messageDestination;
            }

            set
            {
                if (!System.Enum.IsDefined(typeof(Intel.EVLEVIA.ServiceManager.Common.MessageDestination),
                                           (Intel.EVLEVIA.ServiceManager.Common.MessageDestination)value))
                {
                    throw new System.ArgumentException();
                }

                _messageDestination = (Intel.EVLEVIA.ServiceManager.Common.MessageDestination)value;
            }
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

        /// <summary>
        /// Backs BlockedSeverityLevel; its setter accepts only defined SeverityLevel members.
        /// </summary>
        Intel.EVLEVIA.ServiceManager.Common.SeverityLevel _blockedSeverityLevel;

        [ManagementProbe]
        public int BlockedSeverityLevel
        {
            get
            {
                return (int)_blockedSeverityLevel;
            }

            set
            {
                if (!System.Enum.IsDefined(typeof(Intel.EVLEVIA.ServiceManager.Common.SeverityLevel),
                                           (Intel.EVLEVIA.ServiceManager.Common.SeverityLevel)value))
                {
                    throw new System.ArgumentException();
                }

                _blockedSeverityLevel = (Intel.EVLEVIA.ServiceManager.Common.SeverityLevel)value;
            }
        }

        [ManagementEnumerator]
        public static System.Collections.Generic.IEnumerable<EVLEVIA_MessagesFilterSettings> Enumerate()
        {
            // FilterId comes from this counter, so the second filter read gets 1. The numbering
            // restarts with each enumeration and is not stored with the filter.
            var index = 0;

            foreach (var MessagesFilter in Imports.Messages.EnumerateMessagesFilters())
            {
                // Initializers run in the order written, so an undefined BlockedSeverityLevel
                // throws before DestinationId and FilterId are set. With no try here, the
                // exception reaches the WMI caller during iteration.
                yield return new EVLEVIA_MessagesFilterSettings()
                {
                    BlockedSeverityLevel = (int)MessagesFilter.BlockedSeverityLevel,
                    DestinationId = (int)MessagesFilter.DestinationId,
                    FilterId = index++,
                    ApplicationName = MessagesFilter.ApplicationName,
                    ApplicationId = MessagesFilter.ApplicationId.ToString()
                };
            }
        }
    }
}
