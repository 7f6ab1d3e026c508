// Stands in for the .NET Framework's event-log reader (System.Diagnostics.Eventing.Reader, part of
// System.Core on Windows), which Mono does not have. It reads Mono's own event log
// (System.Diagnostics.EventLog, kept where MONO_EVENTLOG_TYPE says): a channel is the log of that
// name. Windows keeps each event as XML (<Event><System>...</System><EventData>...</EventData>);
// Mono keeps plain entries, so an entry whose data bytes hold that XML (UTF-8) is that event, and
// any other entry is rendered from its source, id and text. Queries are the XPath filters Windows
// takes ("*[System/EventID=1]"), matched against the event XML without namespaces.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace System.Diagnostics.Eventing.Reader
{
    public enum PathType
    {
        LogName = 1,
        FilePath = 2
    }

    public class EventLogQuery
    {
        public EventLogQuery(string path, PathType pathType, string query)
        {
            Path = path;
            Query = query;
        }

        public bool ReverseDirection { get; set; }

        internal string Path { get; }

        internal string Query { get; }

        /// <summary>
        /// The events of the log that the query selects, oldest first.
        /// </summary>
        internal IEnumerable<EventRecord> Select(IEnumerable<EventLogEntry> entries)
        {
            return entries.Select(entry => new EventRecord(entry)).Where(Matches);
        }

        internal bool Matches(EventRecord record)
        {
            return string.IsNullOrEmpty(Query) || Query.Trim() == "*" || record.Xml.XPathSelectElements(Query).Any();
        }
    }

    public class EventRecord
    {
        internal EventRecord(EventLogEntry entry)
        {
            TimeCreated = entry.TimeGenerated;
            Xml = Parse(entry.Data) ?? new XDocument(
                new XElement("Event",
                    new XElement("System",
                        new XElement("Provider", new XAttribute("Name", entry.Source ?? string.Empty)),
                        new XElement("EventID", entry.InstanceId & 0xFFFF),
                        new XElement("TimeCreated", new XAttribute("SystemTime", entry.TimeGenerated.ToUniversalTime().ToString("o")))),
                    new XElement("EventData", (entry.ReplacementStrings ?? new string[0]).Select(text => new XElement("Data", text)))));
        }

        public DateTime? TimeCreated { get; }

        internal XDocument Xml { get; }

        public string ToXml()
        {
            return Xml.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// The event XML the entry's data holds, names without their namespace; null when the data
        /// is no event XML.
        /// </summary>
        private static XDocument Parse(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return null;
            }
            try
            {
                var xml = XDocument.Parse(Encoding.UTF8.GetString(data));
                foreach (var element in xml.Descendants())
                {
                    element.Name = element.Name.LocalName;
                    element.Attributes().Where(attribute => attribute.IsNamespaceDeclaration).Remove();
                }
                return xml.Root != null && xml.Root.Name == "Event" ? xml : null;
            }
            catch (XmlException)
            {
                return null;
            }
        }
    }

    public class EventLogReader : IDisposable
    {
        private readonly IEnumerator<EventRecord> _records;

        public EventLogReader(EventLogQuery eventQuery)
        {
            List<EventRecord> records;
            using (var log = new EventLog(eventQuery.Path))
            {
                records = eventQuery.Select(log.Entries.Cast<EventLogEntry>()).ToList();
            }
            if (eventQuery.ReverseDirection)
            {
                records.Reverse();
            }
            _records = records.GetEnumerator();
        }

        /// <summary>
        /// The next event; null after the last.
        /// </summary>
        public EventRecord ReadEvent()
        {
            return _records.MoveNext() ? _records.Current : null;
        }

        public void Dispose()
        {
            _records.Dispose();
        }
    }

    public sealed class EventRecordWrittenEventArgs : EventArgs
    {
        internal EventRecordWrittenEventArgs(EventRecord record)
        {
            EventRecord = record;
        }

        public EventRecord EventRecord { get; }

        public Exception EventException => null;
    }

    /// <summary>
    /// Raises EventRecordWritten for each event the query selects that is written to the log while
    /// enabled.
    /// </summary>
    public class EventLogWatcher : IDisposable
    {
        private readonly EventLogQuery _query;
        private readonly EventLog _log;

        public EventLogWatcher(EventLogQuery eventQuery)
        {
            _query = eventQuery;
            _log = new EventLog(eventQuery.Path);
            _log.EntryWritten += OnEntryWritten;
        }

        public event EventHandler<EventRecordWrittenEventArgs> EventRecordWritten;

        public bool Enabled
        {
            get { return _log.EnableRaisingEvents; }
            set { _log.EnableRaisingEvents = value; }
        }

        public void Dispose()
        {
            // Mono's log must stop watching its folder before it is released.
            _log.EnableRaisingEvents = false;
            _log.Dispose();
        }

        private void OnEntryWritten(object sender, EntryWrittenEventArgs e)
        {
            var record = new EventRecord(e.Entry);
            if (_query.Matches(record))
            {
                EventRecordWritten?.Invoke(this, new EventRecordWrittenEventArgs(record));
            }
        }
    }
}
