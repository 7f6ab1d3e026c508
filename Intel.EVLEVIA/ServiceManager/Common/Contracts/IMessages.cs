/*
 * Declares the service manager's message store: adding messages, enumerating, saving and deleting
 * them, and managing per-message filters. The AddMessage overloads differ only in what travels
 * with the message. The application name comes either as text or as a MessagesId, and variants add
 * a message id, a sub-event string or a repair action, or drop the application id and name
 * entirely. Nearly every variant takes two severities, one for the event and one for the
 * application, and ends with params arguments.
 */
using System;
using System.Collections.Generic;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.ServiceManager.Common.Contracts
{
    /// <summary>
    /// The service's messages: alerts that are kept, shown, mailed and written to the event log.
    /// </summary>
    public interface IMessages
    {
        /// <summary>
        /// Takes a message already built; the overloads below take its parts instead.
        /// </summary>
        void AddMessage(EvleviaMessage message);
        void AddMessage(Guid applicationId, string applicationName, MessagesId eventId, MessagesId messagesId,
                        SeverityLevel eventSeverityLevel, SeverityLevel applicationSeverityLevel, params object[] args);
        void AddMessage(Guid applicationId, MessagesId applicationName, MessagesId eventId, MessagesId messagesId,
                        SeverityLevel eventSeverityLevel, SeverityLevel applicationSeverityLevel, params object[] args);
        void AddMessage(Guid applicationId, MessagesId applicationName, MessagesId eventId,
                        SeverityLevel eventSeverityLevel, SeverityLevel applicationSeverityLevel, params object[] args);
        void AddMessage(Guid applicationId, string applicationName, MessagesId eventId,
                        SeverityLevel eventSeverityLevel, SeverityLevel applicationSeverityLevel, params object[] args);
        void AddMessageWithSubEvent(Guid applicationId, MessagesId applicationName, MessagesId eventId, MessagesId messagesId,
                                    SeverityLevel eventSeverityLevel, SeverityLevel applicationSeverityLevel, string subEvent, params object[] args);
        void AddMessageWithSubEvent(Guid applicationId, string applicationName, MessagesId eventId, MessagesId messagesId,
                                    SeverityLevel eventSeverityLevel, SeverityLevel applicationSeverityLevel, string subEvent, params object[] args);
        void AddMessageWithRepairOption(Guid applicationId, MessagesId applicationName, MessagesId eventId, MessagesId messagesId,
                                        SeverityLevel eventSeverityLevel, SeverityLevel applicationSeverityLevel, string subEvent,
                                        MessagesId repairAction, params object[] args);
        void AddMessageWithRepairOption(Guid applicationId, string applicationName, MessagesId eventId, MessagesId messagesId,
                                        SeverityLevel eventSeverityLevel, SeverityLevel applicationSeverityLevel, string subEvent,
                                        MessagesId repairAction, params object[] args);
        void AddMessageWithProductNameAsTitle(MessagesId eventId, MessagesId messagesId,
                                              SeverityLevel eventSeverityLevel, SeverityLevel applicationSeverityLevel, params object[] args);
        /// <summary>
        /// The only variant with a single severity and no trailing arguments; it also has a
        /// counterpart that takes a built message.
        /// </summary>
        void AddMessageWithNoUiAlert(Guid guid, string applicationName, MessagesId eventId, SeverityLevel severityLevel);
        void AddMessageWithNoUiAlert(EvleviaMessage message);
        void Save();
        /// <summary>
        /// Messages and filter settings come back as separate sequences. SetMessageFilter writes a
        /// single filter back.
        /// </summary>
        IEnumerable<EvleviaMessage> EnumerateMessages();
        IEnumerable<MessagesFilterSettings> EnumerateMessagesFilters();
        void SaveMessage(EvleviaMessage message, bool ignore);
        /// <summary>
        /// For deletion a message is named by application id, event id and sub-event string, the
        /// same parts the WithSubEvent overloads supply.
        /// </summary>
        void DeleteMessage(Guid appId, MessagesId eventid, string eventSubId);
        void SetMessageFilter(MessagesFilterSettings filter);
        void Unconfigure();
    }
}
