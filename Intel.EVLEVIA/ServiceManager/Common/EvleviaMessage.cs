using System;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.ServiceManager.Common
{
    /// <summary>
    /// The logging class got from the logging block is used on both service and evlevia_app so
    /// it is not serializable. We needed a class that is passed between service and app.
    /// </summary>
    public class EvleviaMessage
    {
        public DateTime Timestamp { get; set; }
        public Guid ApplicationId { get; set; }
        public String ApplicationName { get; set; }
        public int EventId { get; set; }
        //used for events that share the same event id but have different sub event id
        public String EventSubId { get; set; }
        public bool Ignore { get; set; }
        public String EventTitle { get; set; }
        public String Message { get; set; }
        public SeverityLevel EventSeverityLevel { get; set; }
        public SeverityLevel ApplicationSeverityLevel { get; set; }
        public SendMailFrequency SendMailState { get; set; }
        /// <summary>
        /// The English texts of the message, for the event log and the support log.
        /// </summary>
        public String UnlocalizedMessage { get; set; }
        public String UnlocalizedEventTitle { get; set; }
        public String UnlocloalizedApplicationName { get; set; }
        /// <summary>
        /// Whether the message offers a repair, and the (localized) name of that repair.
        /// </summary>
        public bool NeedRepair { get; set; }
        public String RepairAction { get; set; }

        /// <summary>
        /// EventSubId, ApplicationId and Ignore are left out of this text, so messages that differ
        /// only in those print the same.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                "ApplicationName: {0}\nTimestamp: {1}\nEventId: {2}\nEventTitle: {3}\nMessage: {4}\nEventSeverityLevel: {5}\nApplicationSeverityLevel: {6}\nSendMailState: {7}",
                ApplicationName, Timestamp, EventId, EventTitle, Message, EventSeverityLevel, ApplicationSeverityLevel, SendMailState);
        }

        /// <summary>
        /// The same as ToString, with the English texts.
        /// </summary>
        public string ToUnlocalizedString()
        {
            return string.Format(
                "ApplicationName: {0}\nTimestamp: {1}\nEventId: {2}\nEventTitle: {3}\nMessage: {4}\nEventSeverityLevel: {5}\nApplicationSeverityLevel: {6}\nSendMailState: {7}",
                UnlocloalizedApplicationName, Timestamp, EventId, UnlocalizedEventTitle, UnlocalizedMessage, EventSeverityLevel, ApplicationSeverityLevel, SendMailState);
        }

        /// <summary>
        /// Exact type check means a subclass instance never equals an EvleviaMessage, even with
        /// matching keys.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != typeof (EvleviaMessage)) return false;
            return Equals((EvleviaMessage) obj);
        }

        /// <summary>
        /// Identity is ApplicationId, EventId and EventSubId only; timestamp, text and severity are
        /// ignored. Two null EventSubId values count as equal.
        /// </summary>
        private bool Equals(EvleviaMessage other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return other.ApplicationId.Equals(ApplicationId) && other.EventId == EventId && Equals(other.EventSubId, EventSubId);
        }

        /// <summary>
        /// Follows Equals, so that hashed collections (Distinct) find equal messages.
        /// </summary>
        public override int GetHashCode()
        {
            return ApplicationId.GetHashCode() ^ EventId ^ (EventSubId == null ? 0 : EventSubId.GetHashCode());
        }
    }

    /// <summary>
    /// None is the default value, so a message whose SendMailState is never set asks for no mail.
    /// </summary>
    public enum SendMailFrequency
    {
        None,
        Immediately,
        OnceAday
    }
}
