using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Intel.EVLEVIA.ServiceManager.Common
{
    /// <summary>
    /// Severity thresholds per message source (application id) and per event id. A message passes
    /// when its severity is not below the threshold of its source nor that of its event; without a
    /// threshold everything passes. foreach yields the source thresholds as
    /// KeyValuePair&lt;Guid, SeverityLevel&gt;. GetEnumerator is deliberately not IEnumerable:
    /// XmlSerializer would then treat the filter as a list of KeyValuePairs and lose them.
    /// Thread-safe; persisted through the SourceFilters and EventFilters arrays.
    /// </summary>
    public class NotificationMessagesFilter
    {
        private readonly object _sync = new object();
        private readonly Dictionary<Guid, SeverityLevel> _sourceFilters = new Dictionary<Guid, SeverityLevel>();
        private readonly Dictionary<int, SeverityLevel> _eventFilters = new Dictionary<int, SeverityLevel>();

        public NotificationMessagesFilter()
        {
        }

        /// <summary>
        /// Blocks the source's messages whose severity is below the given one.
        /// </summary>
        public void SetSourceFilter(Guid applicationId, SeverityLevel blockedSeverityLevel)
        {
            lock (_sync)
            {
                _sourceFilters[applicationId] = blockedSeverityLevel;
            }
        }

        /// <summary>
        /// Blocks the event's messages whose severity is below the given one, whatever their source.
        /// </summary>
        public void SetEventFilter(int eventId, SeverityLevel blockedSeverityLevel)
        {
            lock (_sync)
            {
                _eventFilters[eventId] = blockedSeverityLevel;
            }
        }

        /// <summary>
        /// True when neither the source's nor the event's threshold is above the severity.
        /// </summary>
        public bool DoesMessagePassFilter(Guid applicationId, int eventId, SeverityLevel severityLevel)
        {
            lock (_sync)
            {
                SeverityLevel threshold;
                if (_sourceFilters.TryGetValue(applicationId, out threshold) && severityLevel < threshold)
                {
                    return false;
                }

                if (_eventFilters.TryGetValue(eventId, out threshold) && severityLevel < threshold)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// The source thresholds, a snapshot taken when enumeration starts.
        /// </summary>
        public IEnumerator<KeyValuePair<Guid, SeverityLevel>> GetEnumerator()
        {
            lock (_sync)
            {
                return _sourceFilters.ToList().GetEnumerator();
            }
        }

        /// <summary>
        /// The XML form of the source thresholds: a snapshot on read, a replacement on write.
        /// </summary>
        [XmlArray("SourceFilters")]
        [XmlArrayItem("Source")]
        public SourceFilterEntry[] SourceFilters
        {
            get
            {
                lock (_sync)
                {
                    return _sourceFilters
                        .Select(f => new SourceFilterEntry { ApplicationId = f.Key, BlockedSeverityLevel = f.Value })
                        .ToArray();
                }
            }

            set
            {
                lock (_sync)
                {
                    _sourceFilters.Clear();
                    foreach (var entry in (value ?? new SourceFilterEntry[0]).Where(e => e != null))
                    {
                        _sourceFilters[entry.ApplicationId] = entry.BlockedSeverityLevel;
                    }
                }
            }
        }

        /// <summary>
        /// The XML form of the event thresholds: a snapshot on read, a replacement on write.
        /// </summary>
        [XmlArray("EventFilters")]
        [XmlArrayItem("Event")]
        public EventFilterEntry[] EventFilters
        {
            get
            {
                lock (_sync)
                {
                    return _eventFilters
                        .Select(f => new EventFilterEntry { EventId = f.Key, BlockedSeverityLevel = f.Value })
                        .ToArray();
                }
            }

            set
            {
                lock (_sync)
                {
                    _eventFilters.Clear();
                    foreach (var entry in (value ?? new EventFilterEntry[0]).Where(e => e != null))
                    {
                        _eventFilters[entry.EventId] = entry.BlockedSeverityLevel;
                    }
                }
            }
        }
    }

    /// <summary>
    /// One source threshold, as stored in the XML.
    /// </summary>
    public class SourceFilterEntry
    {
        [XmlAttribute]
        public Guid ApplicationId { get; set; }

        [XmlAttribute]
        public SeverityLevel BlockedSeverityLevel { get; set; }
    }

    /// <summary>
    /// One event threshold, as stored in the XML.
    /// </summary>
    public class EventFilterEntry
    {
        [XmlAttribute]
        public int EventId { get; set; }

        [XmlAttribute]
        public SeverityLevel BlockedSeverityLevel { get; set; }
    }
}
