using System;

namespace Intel.EVLEVIA.ServiceManager.Common
{
    /// <summary>
    /// One row of a notification filter: messages of the application below BlockedSeverityLevel
    /// are not sent to the destination.
    /// </summary>
    public class MessagesFilterSettings
    {
        public Guid ApplicationId { get; set; }

        /// <summary>
        /// Shown over WMI; the service does not fill it.
        /// </summary>
        public string ApplicationName { get; set; }

        public SeverityLevel BlockedSeverityLevel { get; set; }

        public MessageDestination DestinationId { get; set; }
    }

    /// <summary>
    /// Where a filtered message would go. Crosses WMI as int, checked with Enum.IsDefined.
    /// </summary>
    public enum MessageDestination
    {
        Email = 0,
        WindowsEventLog = 1
    }
}
