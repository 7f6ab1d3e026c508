using System;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.ServiceManager.Common.Contracts
{
    /// <summary>
    /// A feature of the service that has a state, is configured with the service and handles its
    /// own messages' ignore and repair.
    /// </summary>
    public interface IApplication
    {
        Guid ApplicationId { get; }
        SeverityLevel SeverityLevel { get; }
        void Configure();
        void IgnoreMessage(string applicationId, string applicationName, int applicationSeverityLevel, int eventId,
                           int eventSeverityLevel, string eventTitle, string message, string eventSubId, bool ignore);
        void Repair(MessagesId eventid, string eventSubId);
    }

    /// <summary>
    /// A feature that takes part in third-party (ISV) application registrations.
    /// </summary>
    public interface IIsvApplication
    {
        void RegisterIsvApplication(Guid guid);
        void UpdateIsvRegistration(string appGuid);
        void UnregisterIsvApplication(string appGuidPass);
    }

    /// <summary>
    /// A feature that clears its configuration when the service is unconfigured.
    /// </summary>
    public interface IUnconfigure
    {
        void Unconfigure();
    }

    /// <summary>
    /// A feature that re-arms its timers when the system time changes.
    /// </summary>
    public interface IOnTimeChange
    {
        void OnTimeChange(object sender, EventArgs e);
    }
}
