/*
 * Builds EvleviaMessage records from localized message ids and routes them: every message is fired
 * as an event, and relevant ones are stored in a message list persisted to a file, then mailed and
 * written to the Windows event log when the per-destination filters let them through. The many
 * AddMessage* overloads resolve application names, titles and texts through LocalizedMessages and
 * all end in AddMessage(EvleviaMessage). MsgLock guards every read and write of the stored list
 * and its file save. A timer started in the constructor purges old entries once a day, while
 * SaveMessage and DeleteMessage change flags on stored entries in place and save the file.
 */
using Intel.EVLEVIA.Common;
using Intel.EVLEVIA.Common.Configuration;
using Intel.EVLEVIA.Common.Contracts;
using Intel.EVLEVIA.ConfigurationData;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.ServiceManager.Common.Contracts;
using Intel.EVLEVIA.ServiceManager.MessageEvent;
using Intel.EVLEVIA.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;

namespace Intel.EVLEVIA.ServiceManager.Service
{
  /// <summary>
  /// Exported under both contracts, so the same instance serves message callers and the service
  /// piece host that calls Start.
  /// </summary>
  [Export(typeof(IMessages)), Export((typeof(ServicePiece)))]
  internal sealed class Messages : ServicePiece, IMessages, IDisposable
  {
    private readonly ILogger _logger;
    /// <summary>
    /// The field itself is a MEF export, so importers of IMailClient receive the client this
    /// constructor creates, which is built around this instance.
    /// </summary>
    [Export(typeof(IMailClient))]
    private IMailClient _mailClient;
    /// <summary>
    /// The in-memory message list plus its file backing; in this class every access to it happens
    /// inside MsgLock.
    /// </summary>
    private readonly EvleviaMessagesData _evleviaMessagesData;
    private readonly IServiceData _serviceData;
    /// <summary>
    /// Not readonly because Unconfigure swaps in a fresh object; it holds the per-application state
    /// map and both notification filters.
    /// </summary>
    private MessagesConfigurationData _messagesConfigurationData;
    private readonly Timer _timer;
    /// <summary>
    /// Single lock shared by add, save, enumerate, ignore, repair-clear and the timer purge.
    /// </summary>
    private readonly object MsgLock = new object();
    [ImportingConstructor]
    public Messages(MessagesConfigurationData messagesConfigurationData, 
                    ILogger logger,
                    IServiceData serviceData, 
                    SmtpData smtpData,
                    MailConfigData mailConfigData)
    {
      _messagesConfigurationData = messagesConfigurationData;
      _logger = logger;
      _serviceData = serviceData;
      // Loaded once here; its FileLoadStatus is checked later in Start to report a missing or
      // corrupted file.
      _evleviaMessagesData = EvleviaMessagesData.Load(logger);
      _mailClient = new MailClient(smtpData, logger, this, mailConfigData, serviceData);
      // The timer callback runs on a thread-pool thread, which is why the purge takes MsgLock.
      _timer = new Timer(ClearObsoleteMessages);
      // Due time 0 runs the first purge at once, then every 86,400,000 ms, which is 24 hours.
      _timer.Change(0, 86400000);
    }

    /// <summary>
    /// The finalizer only reaches Dispose, which stops the purge timer.
    /// </summary>
    ~Messages()
    {
      Dispose();
    }

    /// <summary>
    /// Resolves the application-name id into its localized and unlocalized strings and passes both
    /// to the private string overload.
    /// </summary>
    public void AddMessageWithSubEvent(Guid applicationId, 
                                       MessagesId applicationName, MessagesId eventId, MessagesId messagesId,
                                       SeverityLevel eventSeverityLevel, SeverityLevel applicationSeverityLevel,
                                       string subEvent, params object[] args)
    {
      AddMessageWithSubEvent(applicationId, LocalizedMessages.GetMessage(applicationName), 
                             LocalizedMessages.GetUnlocalizedMessage(applicationName), eventId, messagesId,
                             eventSeverityLevel, applicationSeverityLevel, subEvent, args);
    }
    /// <summary>
    /// Same id resolution as above, but routes to the private repair overload, which always formats
    /// Message from messagesId.
    /// </summary>
    public void AddMessageWithRepairOption(Guid applicationId,
                                           MessagesId applicationName, MessagesId eventId, MessagesId messagesId,
                                           SeverityLevel eventSeverityLevel, SeverityLevel applicationSeverityLevel,
                                           string subEvent, MessagesId repairAction, params object[] args)
    {
      AddMessageWithRepairOption(applicationId, LocalizedMessages.GetMessage(applicationName),
                             LocalizedMessages.GetUnlocalizedMessage(applicationName), eventId, messagesId,
                             eventSeverityLevel, applicationSeverityLevel, subEvent, repairAction, args);
    }

    /// <summary>
    /// The single applicationName string fills both the localized and unlocalized application name
    /// fields.
    /// </summary>
    public void AddMessageWithRepairOption(Guid applicationId,
                                            string applicationName, MessagesId eventId, MessagesId messagesId,
                                            SeverityLevel eventSeverityLevel, SeverityLevel applicationSeverityLevel,
                                            string subEvent, MessagesId repairAction, params object[] args)
     {
       // When messagesId is EvleviaNotDefined, args format the event title and the message text
       // is empty. Otherwise the title is used as it stands and args go into the message text.
       string localizedEventString = messagesId == MessagesId.EvleviaNotDefined
                                         ? string.Format(LocalizedMessages.GetMessage(eventId), args)
                                         : LocalizedMessages.GetMessage(eventId);

       // The unlocalized title follows the same rule, so both titles and both texts stay in step.
       string unlocalizedEventString = messagesId == MessagesId.EvleviaNotDefined
                                         ? string.Format(LocalizedMessages.GetUnlocalizedMessage(eventId), args)
                                         : LocalizedMessages.GetUnlocalizedMessage(eventId);

       // RepairAction is looked up even when repairAction is EvleviaNotDefined; NeedRepair alone
       // tells whether a repair is offered.
       AddMessage(new EvleviaMessage
                      {
                        ApplicationName = applicationName,
                        ApplicationId = applicationId,
                        EventTitle = localizedEventString,
                        Message = messagesId == MessagesId.EvleviaNotDefined ? 
                            string.Empty : string.Format(LocalizedMessages.GetMessage(messagesId), args),
                        EventId = (int)eventId,
                        ApplicationSeverityLevel = applicationSeverityLevel,
                        EventSeverityLevel = eventSeverityLevel,
                        EventSubId = subEvent,
                        Timestamp = DateTime.Now,
                        UnlocalizedMessage = messagesId == MessagesId.EvleviaNotDefined ?
                            string.Empty : string.Format(LocalizedMessages.GetUnlocalizedMessage(messagesId), args),
                        UnlocalizedEventTitle = unlocalizedEventString,
                        UnlocloalizedApplicationName = applicationName,
                        NeedRepair = repairAction != MessagesId.EvleviaNotDefined,
                        RepairAction = LocalizedMessages.GetMessage(repairAction)
                      });
     }

    /// <summary>
    /// With a plain string name there is no unlocalized form, so the same string is passed for
    /// both.
    /// </summary>
    public void AddMessageWithSubEvent(Guid applicationId,
                                     string applicationName, MessagesId eventId, MessagesId messagesId,
                                     SeverityLevel eventSeverityLevel, SeverityLevel applicationSeverityLevel,
                                     string subEvent, params object[] args)
    {
      AddMessageWithSubEvent(applicationId, applicationName, applicationName, eventId, messagesId,
                             eventSeverityLevel, applicationSeverityLevel, subEvent, args);
    }

    /// <summary>
    /// When messagesId is EvleviaNotDefined the args are applied to both the title and the message
    /// text.
    /// </summary>
    private void AddMessageWithSubEvent(Guid applicationId, 
                                       string applicationName, string unlocalizedApplicationName, MessagesId eventId, MessagesId messagesId,
                                       SeverityLevel eventSeverityLevel, SeverityLevel applicationSeverityLevel,
                                       string subEvent, params object[] args)
    {
      string localizedEventString = messagesId == MessagesId.EvleviaNotDefined
                                         ? string.Format(LocalizedMessages.GetMessage(eventId), args)
                                         : LocalizedMessages.GetMessage(eventId);

      string unlocalizedEventString = messagesId == MessagesId.EvleviaNotDefined
                                         ? string.Format(LocalizedMessages.GetUnlocalizedMessage(eventId), args)
                                         : LocalizedMessages.GetUnlocalizedMessage(eventId);

      // Unlike the public repair overload, Message is formatted from messagesId even when it is
      // EvleviaNotDefined.
      AddMessage(new EvleviaMessage
        {
          ApplicationName = applicationName,
          ApplicationId = applicationId,
          EventTitle = localizedEventString,
          Message = string.Format(LocalizedMessages.GetMessage(messagesId), args),
          EventId = (int)eventId,
          ApplicationSeverityLevel = applicationSeverityLevel,
          EventSeverityLevel = eventSeverityLevel,
          EventSubId = subEvent,
          Timestamp = DateTime.Now,
          UnlocalizedMessage = string.Format(LocalizedMessages.GetUnlocalizedMessage(messagesId), args),
          UnlocalizedEventTitle = unlocalizedEventString,
          UnlocloalizedApplicationName = unlocalizedApplicationName
        });
    }

    /// <summary>
    /// Reached from the MessagesId-name repair overload; it keeps separate localized and
    /// unlocalized application names.
    /// </summary>
    private void AddMessageWithRepairOption(Guid applicationId,
                                     string applicationName, string unlocalizedApplicationName, MessagesId eventId, MessagesId messagesId,
                                     SeverityLevel eventSeverityLevel, SeverityLevel applicationSeverityLevel,
                                     string subEvent, MessagesId repairAction, params object[] args)
    {
      // Same title rule as the other sub-event overloads: args go into the title only when
      // messagesId is EvleviaNotDefined.
      string localizedEventString = messagesId == MessagesId.EvleviaNotDefined
                                         ? string.Format(LocalizedMessages.GetMessage(eventId), args)
                                         : LocalizedMessages.GetMessage(eventId);

      string unlocalizedEventString = messagesId == MessagesId.EvleviaNotDefined
                                         ? string.Format(LocalizedMessages.GetUnlocalizedMessage(eventId), args)
                                         : LocalizedMessages.GetUnlocalizedMessage(eventId);

      AddMessage(new EvleviaMessage
      {
        ApplicationName = applicationName,
        ApplicationId = applicationId,
        EventTitle = localizedEventString,
        Message = string.Format(LocalizedMessages.GetMessage(messagesId), args),
        EventId = (int)eventId,
        ApplicationSeverityLevel = applicationSeverityLevel,
        EventSeverityLevel = eventSeverityLevel,
        EventSubId = subEvent,
        Timestamp = DateTime.Now,
        UnlocalizedMessage = string.Format(LocalizedMessages.GetUnlocalizedMessage(messagesId), args),
        UnlocalizedEventTitle = unlocalizedEventString,
        UnlocloalizedApplicationName = unlocalizedApplicationName,
        NeedRepair = repairAction != MessagesId.EvleviaNotDefined,
        RepairAction = LocalizedMessages.GetMessage(repairAction)
      });
    }
    /// <summary>
    /// Adds message with an explicit application name
    /// </summary>
    public void AddMessage(Guid applicationId,
                           string applicationName, MessagesId eventId, MessagesId messagesId,
      SeverityLevel eventSeverityLevel, SeverityLevel applicationSeverityLevel,
      params object[] args)
    {

      // The title is taken as it stands and args fill only the message text; EventSubId is left
      // unset.
      AddMessage(new EvleviaMessage
      {
        ApplicationName = applicationName,
        ApplicationId = applicationId,
        EventTitle = LocalizedMessages.GetMessage(eventId),
        Message = string.Format(LocalizedMessages.GetMessage(messagesId), args),
        EventId = (int)eventId,
        ApplicationSeverityLevel = applicationSeverityLevel,
        EventSeverityLevel = eventSeverityLevel,
        Timestamp = DateTime.Now,
        UnlocalizedMessage = string.Format(LocalizedMessages.GetUnlocalizedMessage(messagesId), args),
        UnlocalizedEventTitle = LocalizedMessages.GetUnlocalizedMessage(eventId),
        UnlocloalizedApplicationName = applicationName
      });
    }

    /// <summary>
    /// Adds message with a pre-given application name
    /// </summary>
    public void AddMessage(Guid applicationId,
                           MessagesId applicationName, MessagesId eventId, MessagesId messagesId,
                           SeverityLevel eventSeverityLevel, SeverityLevel applicationSeverityLevel,
                           params object[] args)
    {
      // All three ids are resolved, and the application name gets its unlocalized form from the
      // same id.
      AddMessage(new EvleviaMessage
      {
        ApplicationName = LocalizedMessages.GetMessage(applicationName),
        ApplicationId = applicationId,
        EventTitle = LocalizedMessages.GetMessage(eventId),
        Message = string.Format(LocalizedMessages.GetMessage(messagesId), args),
        EventId = (int)eventId,
        ApplicationSeverityLevel = applicationSeverityLevel,
        EventSeverityLevel = eventSeverityLevel,
        Timestamp = DateTime.Now,
        UnlocalizedMessage = string.Format(LocalizedMessages.GetUnlocalizedMessage(messagesId), args),
        UnlocalizedEventTitle = LocalizedMessages.GetUnlocalizedMessage(eventId),
        UnlocloalizedApplicationName = LocalizedMessages.GetUnlocalizedMessage(applicationName)
      });
    }


    /// <summary>
    /// Title-only form: args format the event title and both texts are empty, so if eventId is 0
    /// AddMessage(EvleviaMessage) treats the result as irrelevant and does not store it.
    /// </summary>
    private void AddMessage(Guid applicationId,
                               string applicationName, string unlocalizedApplicationName, MessagesId eventId,
                               SeverityLevel eventSeverityLevel, SeverityLevel applicationSeverityLevel,
                               params object[] args)
   {
      AddMessage(new EvleviaMessage
      {
        ApplicationName = applicationName,
        ApplicationId = applicationId,
        EventTitle = string.Format(LocalizedMessages.GetMessage(eventId), args),
        Message = string.Empty,
        EventId = (int)eventId,
        ApplicationSeverityLevel = applicationSeverityLevel,
        EventSeverityLevel = eventSeverityLevel,
        Timestamp = DateTime.Now,
        UnlocalizedMessage = string.Empty,
        UnlocalizedEventTitle = string.Format(LocalizedMessages.GetUnlocalizedMessage(eventId), args),
        UnlocloalizedApplicationName = unlocalizedApplicationName
      });
    }

    /// <summary>
    /// Adds message with an automatically-given application name
    /// </summary>
    public void AddMessage(Guid applicationId,
      MessagesId applicationName, MessagesId eventId, 
      SeverityLevel eventSeverityLevel, SeverityLevel applicationSeverityLevel,
      params object[] args)
    {
      // Resolves the application-name id into both name forms before delegating to the title-only
      // private overload.
      AddMessage(applicationId, LocalizedMessages.GetMessage(applicationName), 
          LocalizedMessages.GetUnlocalizedMessage(applicationName), eventId, 
          eventSeverityLevel, applicationSeverityLevel, args);
    }

    /// <summary>
    /// Adds message with an explicit application name and no message text
    /// </summary>
    public void AddMessage(Guid applicationId,
      string applicationName, MessagesId eventId,
      SeverityLevel eventSeverityLevel, SeverityLevel applicationSeverityLevel,
      params object[] args)
    {
      // No unlocalized name exists for a string, so it is passed twice.
      AddMessage(applicationId, applicationName,
          applicationName, eventId,
          eventSeverityLevel, applicationSeverityLevel, args);
    }
    /// <summary>
    /// Adds message with Product Name as application name
    /// </summary>
    public void AddMessageWithProductNameAsTitle(MessagesId eventId, MessagesId messagesId,
      SeverityLevel eventSeverityLevel, SeverityLevel applicationSeverityLevel,
      params object[] args)
    {

      // Uses the product name and the service manager's own application id rather than
      // caller-supplied ones.
      AddMessage(new EvleviaMessage
      {
        ApplicationName = GlobalApplicationInfo.ProductName,
        ApplicationId = Common.ServiceManager.ApplicationId,
        EventTitle = LocalizedMessages.GetMessage(eventId),
        Message = string.Format(LocalizedMessages.GetMessage(messagesId), args),
        EventId = (int)eventId,
        ApplicationSeverityLevel = applicationSeverityLevel,
        EventSeverityLevel = eventSeverityLevel,
        Timestamp = DateTime.Now,
        UnlocalizedMessage = string.Format(LocalizedMessages.GetUnlocalizedMessage(messagesId), args),
        UnlocalizedEventTitle = LocalizedMessages.GetUnlocalizedMessage(eventId),
        UnlocloalizedApplicationName = GlobalApplicationInfo.NonLocalizedProductName
      });
    }

    /// <summary>
    /// Adds a message to the messages DB.
    /// </summary>
    /// <param name="message">Message to add.</param>
    public void AddMessage(EvleviaMessage message)
    {
      // A message with EventId 0 and no text is irrelevant: it is still fired and written to the
      // support log, but not stored, mailed or event-logged.
      bool irrelevant = message.EventId.Equals(0) && string.IsNullOrEmpty(message.Message);
      // Fired before any filtering, so subscribers see every message, including irrelevant ones
      // and the two feed-update ids below.
      EVLEVIA_MessageEvent.Fire(message);
      // These two event ids leave after firing, which skips storage, mail, event log and the
      // support-log line at the end.
      if ((message.EventId == (int)MessagesId.BoingoFeedUpdateSuccess) || (message.EventId == (int)MessagesId.BoingoFeedUpdateFail))
      {
          return;
      }
      if (!irrelevant)
      {
          // We are going to store the message in the messages file
          _messagesConfigurationData.ApplicationsState[message.ApplicationId.ToString()] = message.ApplicationSeverityLevel;
          // The lock covers only the add; Save takes it again, so another thread can act between
          // the add and the write.
          lock (MsgLock)
          {
              _evleviaMessagesData.EvleviaMessages.Add(message);
          }
          // Save logs and swallows write errors, so a failed write does not stop the notifications
          // that follow.
          Save();

          // The filter decides by application id, event id and event severity whether this message
          // goes out by mail.
          if (_messagesConfigurationData.EmailNotificationFilter.DoesMessagePassFilter(message.ApplicationId, message.EventId, message.EventSeverityLevel))
          {
              // Send message in mail
              if (_mailClient != null)
              {
                  _mailClient.SendMail(message);
              }
              else
              {
                  // With no mail client the message is not mailed and only an error is logged.
                  _logger.Error(SupportInfo.GetMailSettingsFails);
              }
          }
          if (_messagesConfigurationData.WindowsEventLogNotificationFilter.DoesMessagePassFilter(message.ApplicationId, message.EventId, message.EventSeverityLevel))
          {
              // Builds "Title: Message" for the event log. Example: title "Update", text "Done"
              // gives "Update: Done"; a blank title gives just "Done".
              string eventLogString = string.Empty;
              // Titles that are whitespace only are treated as absent, so no leading ": " appears.
              if (!StringUtils.IsTrimmedStringNullOrEmpty(message.EventTitle))
              {
                  eventLogString = message.EventTitle;
              }
              if (!StringUtils.IsTrimmedStringNullOrEmpty(message.Message))
              {
                  // separating event title from my message by ': ' if we have title/subject
                  if (!StringUtils.IsNullOrEmpty(eventLogString))
                  {
                      eventLogString += ": ";
                  }
                  eventLogString += message.Message;
              }
              // The event log entry keeps the message's own event id and severity.
              _logger.LogStringEventLog(message.EventId, eventLogString, message.EventSeverityLevel);
          }
      }
      // Runs for relevant and irrelevant messages alike, using the unlocalized text.
      _logger.SupportInfo(message.ToUnlocalizedString());
    }

    /// <summary>
    /// Saves data into the messages file
    /// </summary>
    public void Save()
    {
      // Errors are logged and not rethrown, so callers cannot tell whether the file was written.
      try
      {
        lock (MsgLock)
          _evleviaMessagesData.Save();
      }
      catch (Exception e)
      {
        _logger.Error(e);
      }
    }

    /// <summary>
    /// Enumerates all messages from DB.
    /// </summary>
    /// <returns>Enumeration of messages.</returns>
    public IEnumerable<EvleviaMessage> EnumerateMessages()
    {
      // The lock is taken on the first MoveNext and held until enumeration ends or the enumerator
      // is disposed, so writers and the timer purge wait meanwhile; an enumerator left undisposed
      // mid-way keeps holding it.
      lock (MsgLock)
        foreach (EvleviaMessage message in _evleviaMessagesData.EvleviaMessages)
          yield return message;
    }

    /// <summary>
    /// Enumerates all messages filters.
    /// </summary>
    /// <returns>Enumeration of messages filters.</returns>
    public IEnumerable<MessagesFilterSettings> EnumerateMessagesFilters()
    {
      // Yields all email filter entries first, then all event log entries, each tagged with its
      // destination; no lock is taken here.
      foreach (KeyValuePair<Guid, SeverityLevel> kvp in _messagesConfigurationData.EmailNotificationFilter)
      {
        yield return new MessagesFilterSettings
        {
          ApplicationId = kvp.Key,
          BlockedSeverityLevel = kvp.Value,
          DestinationId = MessageDestination.Email
        };
      }
      foreach (KeyValuePair<Guid, SeverityLevel> kvp in _messagesConfigurationData.WindowsEventLogNotificationFilter)
      {
        yield return new MessagesFilterSettings
        {
          ApplicationId = kvp.Key,
          BlockedSeverityLevel = kvp.Value,
          DestinationId = MessageDestination.WindowsEventLog
        };
      }
    }

    /// <summary>
    /// Sets ignore state of specified message to given value.
    /// </summary>
    /// <param name="message">Message to update.</param>
    /// <param name="ignore">Value to set for Ignore property of message.</param>
    public void SaveMessage(EvleviaMessage message, bool ignore)
    {
        // A null message returns at once, with no change and no save.
        if(message == null)
            return;

      lock (MsgLock)
      {
        // Every stored item equal to the given message gets the new Ignore value, so duplicates
        // are all updated.
        _evleviaMessagesData.EvleviaMessages.ForEach(item => { if (message.Equals(item)) item.Ignore = ignore; });
        // Ignoring sends a follow-up mail built from the NextMailTitle and NextMailText templates
        // with the original text, and it is sent while MsgLock is still held.
        if (ignore)
        {
          if (_mailClient != null)
          {
            // The follow-up mail carries the original event severity as its application severity
            // and is itself marked informational.
            EvleviaMessage newmessage = new EvleviaMessage()
            {
              ApplicationId = message.ApplicationId,
              EventSeverityLevel = SeverityLevel.EvleviaInformation,
              ApplicationName = message.ApplicationName,
              ApplicationSeverityLevel = message.EventSeverityLevel,
              EventTitle = LocalizedMessages.GetMessage(MessagesId.NextMailTitle),
              Timestamp = DateTime.Now,
              Message = string.Format(LocalizedMessages.GetMessage(MessagesId.NextMailText),
              message.Message)
            };

            _mailClient.SendMail(newmessage);
          }
          else
          {
            _logger.Error(SupportInfo.GetMailSettingsFails);
          }
        }
        // Saves the file directly rather than through Save, inside the same lock as the update.
        _evleviaMessagesData.Save();
      }
    }
    /// <summary>
    /// Clears the repair flag of the specified message in the messages DB
    /// </summary>
    public void DeleteMessage(Guid appId, MessagesId eventid, string eventSubId)
    {
        // Entries are not removed; only NeedRepair is cleared on those that match.
        lock (MsgLock)
        {
            // A match needs application id, event id and sub-event id all equal; a null sub-event
            // id matches only entries whose sub-event id is null.
            _evleviaMessagesData.EvleviaMessages.Where(message => message.ApplicationId == appId &&
                    (int)eventid == message.EventId && message.EventSubId == eventSubId)
                    .ToList().ForEach(message => message.NeedRepair = false);
            // The file is saved even when no entry matched.
            _evleviaMessagesData.Save();
        }
    }
    public void SetMessageFilter(MessagesFilterSettings filter)
    {
      // The destination picks which filter gets the per-application blocked severity.
      switch (filter.DestinationId)
      {
        case MessageDestination.Email:
          _messagesConfigurationData.EmailNotificationFilter.SetSourceFilter(filter.ApplicationId, filter.BlockedSeverityLevel);
          break;
        case MessageDestination.WindowsEventLog:
          _messagesConfigurationData.WindowsEventLogNotificationFilter.SetSourceFilter(filter.ApplicationId, filter.BlockedSeverityLevel);
          break;
        default:
          // An unknown destination throws before anything is saved.
          throw new ArgumentException();
      }
      // Filter changes are persisted through the service data, not the messages file.
      _serviceData.Save();
    }
    public void Unconfigure()
    {
      // Drops the per-application state map and both filters; later AddMessage calls use the new
      // object's filters.
      _messagesConfigurationData = new MessagesConfigurationData();
    }
    /// <summary>
    /// The added message will be loged in the service log but no ui will be shown to user.
    /// </summary>
    /// <param name="guid">GUID of the program where the this message was generated</param>
    /// <param name="applicationName">The name of the application</param>
    /// <param name="eventId">Event id</param>
    /// <param name="severityLevel">the severity level that was sent to the user in the popup</param>
    public void AddMessageWithNoUiAlert(Guid guid,string applicationName, MessagesId eventId,
                                 SeverityLevel severityLevel)
    {
        // Only timestamp, id, name, event id and application severity are set; no title or text.
        EvleviaMessage message = new EvleviaMessage();
        message.Timestamp = DateTime.Now;
        message.ApplicationId = guid;
        message.ApplicationName = applicationName;
        message.EventId = (int)eventId;
        message.ApplicationSeverityLevel = severityLevel;
        AddMessageWithNoUiAlert(message);
    }
    /// <summary>
    /// The added message will be loged in the service log but no ui will be shown to user.
    /// </summary>
    /// <param name="message">the message to be loged in the service log.</param>
    public void AddMessageWithNoUiAlert(EvleviaMessage message)
    {
        // Only fires the event: the message is not stored, mailed, event-logged or written to the
        // support log.
        EVLEVIA_MessageEvent.Fire(message);
    }

    // Sends the messages file loading status message to the service log as well as starts the service.
    public override void Start()
    {
      // A missing or corrupted messages file is reported as an Info message under the product
      // name, with EvleviaNotDefined as its text id and no args.
      if ((_evleviaMessagesData.FileLoadStatus == ConfigurationFileLoadStatus.CorruptedFile)
          || (_evleviaMessagesData.FileLoadStatus == ConfigurationFileLoadStatus.NoFile))
          AddMessageWithProductNameAsTitle(MessagesId.Info, MessagesId.EvleviaNotDefined, SeverityLevel.EvleviaInformation, SeverityLevel.EvleviaOk);

      // The report above is added before base.Start runs.
      base.Start();
    }

    private void ClearObsoleteMessages(object arg)
    {
      // Example: DateTime.Today is midnight, so the cutoff is midnight 120 days back; an entry
      // from that day at 10:00 is kept, one from the evening before is removed.
      const int vanishTimeSpan = 120; //In days.
      DateTime today = DateTime.Today;
      DateTime vanishingDate = today.AddDays(-vanishTimeSpan);
      lock (MsgLock)
      {
        // The removal and the save run in the same lock, so no add or save can come between them.
        _evleviaMessagesData.EvleviaMessages.RemoveAll(msg => msg.Timestamp < vanishingDate);
        // The file is written on every run, even when nothing was removed.
        _evleviaMessagesData.Save();
      }
    }
    public void Dispose()
    {
        // Also reached from the finalizer; disposing the timer stops further purges.
        if (_timer != null)
            _timer.Dispose();
        // After an explicit Dispose the finalizer is not run, so Dispose is not repeated.
        GC.SuppressFinalize(this);
    }
  }
}
