using Intel.EVLEVIA.Common;
using Intel.EVLEVIA.Common.Contracts;
using Intel.EVLEVIA.EnergySaver.Common;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.ServiceManager.Common.Contracts;
using Intel.EVLEVIA.ServiceManager.Service;
using Intel.EVLEVIA.Utils;
using SynoLor;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Security;

namespace Intel.EVLEVIA.EnergySaver.Service
{
    /// <summary>
    /// One instance is exported under several contracts, and all of them share the same timers,
    /// data and lock.
    /// </summary>
    [Export(typeof(IUnconfigure))]
    [Export(typeof(IApplication))]
    [Export(typeof(IEnergySaver))]
    [Export(typeof(IOnTimeChange))]
    [Export(typeof(IWmiProvider))]
    internal class EnergySaver : WmiProviderBase, IApplication, IUnconfigure, IEnergySaver, IOnTimeChange
    {
        /// <summary>
        /// Selects which time of day GetDateTimeForNearestEnergySaverSetting reads from each day's
        /// entry.
        /// </summary>
        private enum EnergySaverSettingType
        {
            Wake,
            Sleep,
        }

        private static readonly IEvleviaFwManager EvleviaFwManager = EvleviaFwManagerFactory.Instance;
        /// <summary>
        /// 900 seconds (15 minutes) is the grace period passed to Suspend, and it is also the
        /// window in ScheduleTask for forcing a power scheme revert.
        /// </summary>
        private const ulong SecondsToSleepAfterOnPluggedIn = 900UL;

        /// <summary>
        /// Firmware alarm slot owned by Energy Saver; every create, disable and lookup uses this
        /// id, so other alarm clocks are never touched.
        /// </summary>
        public readonly int EnergySaverAlarmClockID = 2;

        private readonly EnergySaverData _data;
        private readonly ILogger _logger;
        private readonly IMessages _messages;
        private readonly IServiceCredentials _serviceCredentials;
        private readonly IPowerManagement _powerManagement;
        private readonly System.Threading.Timer _sleepTimer;
        private readonly System.Threading.Timer _wakeTimer;
        /// <summary>
        /// Maps a UI submission id to the time it last succeeded, so that a resubmission within 5
        /// seconds does not show a second success message.
        /// </summary>
        private readonly Dictionary<string, DateTime> _successfulSubmissionsDict = new Dictionary<string, DateTime>();
        private readonly ConfigurationData.IServiceData _serviceData;
        /// <summary>
        /// Guards TasksData during edits and reads, and the timers armed from it; the timer
        /// callbacks take it too.
        /// </summary>
        private readonly object _syncObject = new object();


        [ImportingConstructor]
        public EnergySaver(
            EnergySaverData data,
            IMessages messages,
            ILogger logger,
            IServiceCredentials serviceCredentials,
            IPowerManagement powerManagement,
            ConfigurationData.IServiceData serviceData)
        {
            _data = data;
            _messages = messages;
            _logger = logger;
            _serviceCredentials = serviceCredentials;
            _powerManagement = powerManagement;
            _serviceData = serviceData;
            // Both timers start disarmed and are armed only by KeepAllTimersCurrent.
            _wakeTimer = CreateWakeTimer();
            _logger.Log(LoggingLevel.Verbose, "Instantiated the wake timer.");
            _sleepTimer = CreateSleepTimer();
            _logger.Log(LoggingLevel.Verbose, "Instantiated the sleep timer.");
        }

        /// <summary>   Unconfigures the state of the current object. </summary>

        public void Unconfigure()
        {
            // Local state is cleared and the timers disarmed before the firmware calls, so they
            // are reset even if disabling the alarm fails.
            lock (_syncObject)
            {
                _data.ConfigurationStatus = ConfigurationStatus.NotConfigured;
                _data.TasksData.Clear();
                _wakeTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                _sleepTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            }

            var fwUserPassword = _serviceCredentials.Credentials.FwUserPassword;

            List<AlarmClockSettings> allAlarmClocks;
            Status status = EvleviaFwManager.GetAllAlarmClockSettings(fwUserPassword, out allAlarmClocks);
            if (status != Status.Success)
            {
                _logger.Log(LoggingLevel.Error, "Failed to disable Energy Saver alarm clock: Failed to get all alarm clocks: {0}", status);
                return;
            }
            // The alarm is disabled only when slot 2 exists; a missing slot counts as already
            // disabled.
            if (allAlarmClocks.Exists((alarmClockSettings => alarmClockSettings.Id == EnergySaverAlarmClockID)))
            {
                status = EvleviaFwManager.DisableAlarmClockSettings(fwUserPassword, EnergySaverAlarmClockID);
                if (status != Status.Success)
                {
                    _logger.Log(LoggingLevel.Error, "Failed to disable Energy Saver alarm clock: Failed to get all alarm clocks: {0}", status);
                    return;
                }
            }
        }

        /// <summary>   Configures this object. </summary>

        public void Configure()
        {
        }

        /// <summary>   Gets the name. </summary>
        /// <value> The name. </value>

        public override string Name { get { return "EnergySaver"; } }

        /// <summary>   Gets the identifier of the application. </summary>
        /// <value> The identifier of the application. </value>

        public Guid ApplicationId { get { return EnergySaverImpl.ApplicationId; } }
        

        /// <summary>   Gets the severity level. </summary>
        /// <value> The severity level. </value>

        public SeverityLevel SeverityLevel
        {
            get { return default(SeverityLevel); }
        }
        
        /// <summary>   Ignore message if received ignore command. </summary>
        /// <param name="applicationId">            Identifier for the application. </param>
        /// <param name="applicationName">          Name of the application. </param>
        /// <param name="applicationSeverityLevel"> The application severity level. </param>
        /// <param name="eventId">                  Identifier for the event. </param>
        /// <param name="eventSeverityLevel">       The event severity level. </param>
        /// <param name="eventTitle">               The event title. </param>
        /// <param name="message">                  The message. </param>
        /// <param name="eventSubId">               Identifier for the event sub. </param>
        /// <param name="ignore">                   true to ignore. </param>

        public void IgnoreMessage(string applicationId, string applicationName, int applicationSeverityLevel, int eventId, int eventSeverityLevel, string eventTitle, string message, string eventSubId, bool ignore)
        {
            // Throws if applicationId is not a valid GUID string.
            if (new Guid(applicationId) == EnergySaverImpl.ApplicationId)
            {
                if(eventSeverityLevel == (int)SeverityLevel.Error || eventSeverityLevel == (int)SeverityLevel.Warning)
                {
                    var messagesId = (MessagesId)eventId;
                    switch (messagesId)
                    {
                        case MessagesId.SleepTimeReached:
                            // Ignoring the sleep warning lowers the status to Good; otherwise it
                            // is restored to Warning.
                            SeverityLevel severityLevel = ignore ? SeverityLevel.Good : SeverityLevel.Warning;
                            _messages.AddMessage(EnergySaverImpl.ApplicationId, MessagesId.GeneralError, default(MessagesId), default(SeverityLevel), severityLevel);
                            break;

                        default:
                            break;
                    }
                }
            }
        }
        
        /// <summary>   Repairs. </summary>
        /// <param name="eventid">  The Messages id. </param>
        /// <param name="eventSubId">   Identifier for the event sub. </param>

        public void Repair(MessagesId eventid, string eventSubId)
        {

        }
        
        public void UnregisterIsvApplication(string appGuidPass)
        {
        }

        public List<EnergySaverDataItem> EnumerateTasks()
        {
            lock(_syncObject)
            {
                // Returns a copy, so the caller can enumerate it while days are edited.
                return _data.TasksData.ToList();
            }
        }

        public ConfigurationStatus ConfigurationStatus
        {
            get { return _data.ConfigurationStatus; }
        }

        public void ServiceStart()
        {
            // Without configured credentials the firmware calls cannot authenticate, so nothing is
            // armed.
            if (!_serviceCredentials.ServiceConfigured)
            {
                return;
            }

            _logger.Log(LoggingLevel.Verbose, "Energy Saver Configuration Status: " + _data.ConfigurationStatus);
            try
            {
                // Failures are only logged, so one bad firmware call does not stop the service
                // from starting.
                KeepAllTimersCurrent();
            }
            catch (Exception ex)
            {
                _logger.Verbose(ex);
            }
        }

        private void KeepAllTimersCurrent()
        {
            // Wake goes first: it updates the firmware alarm and can throw, in which case the
            // sleep timer stays at its previous value.
            DateTime? nextWake = GetDateTimeForNearestEnergySaverSetting(EnergySaverSettingType.Wake);
            KeepWakeTimerCurrent(nextWake);
            DateTime? nextSleep = GetDateTimeForNearestEnergySaverSetting(EnergySaverSettingType.Sleep);
            KeepSleepTimerCurrent(nextSleep);
        }

        public void ServiceStop()
        {
            _logger.Verbose("EnergySaverService Stopping");
            Dispose();
            _logger.Verbose("EnergySaverService Stopped");
        }

        public bool OnPowerEvent(System.ServiceProcess.PowerBroadcastStatus powerStatus = System.ServiceProcess.PowerBroadcastStatus.ResumeAutomatic)
        {
            _logger.Verbose("OnPowerEvent: " + (int)powerStatus);
            switch (powerStatus)
            {
                case System.ServiceProcess.PowerBroadcastStatus.ResumeSuspend:
                case System.ServiceProcess.PowerBroadcastStatus.ResumeCritical:
                case System.ServiceProcess.PowerBroadcastStatus.ResumeAutomatic:
                    // After any resume the general status goes back to Good, replacing the sleep
                    // warning raised before the suspend.
                    _messages.AddMessage(EnergySaverImpl.ApplicationId, MessagesId.GeneralError, default(MessagesId), default(SeverityLevel), SeverityLevel.Good);
                    break;

                default:
                    break;
            }
            return true;
        }

        /// <summary>   Saves a new task settings. </summary>
        /// <param name="taskData">         Information describing the task. </param>
        /// <param name="submissionID"></param>

        public void ScheduleTask(TaskData taskData, string submissionID)
        {
            try
            {
                // Checked before the lock; if suspend is unavailable, nothing is stored and the
                // error is reported as SuspendNotSupported.
                if (!WindowsPowerManagement.SuspendEnabled())
                {
                    _logger.SupportInfo(SupportInfo.SuspendNotSupported);
                    throw new ServiceManager.Common.SuspendNotSupportedException();
                }

                lock(_syncObject)
                {
                    // Captured before the edit so a sleep that is pushed later can be detected
                    // below.
                    var dateTimeBeforeUpdate = GetDateTimeForNearestEnergySaverSetting(EnergySaverSettingType.Sleep);

                    var taskDataItem = new EnergySaverDataItem
                    {
                        DayOfWeek = taskData.DayOfWeek,
                        IsSelected = taskData.IsSelected,
                        SleepTimeOfDayInMinutes = taskData.SleepTimeOfDayInMinutes,
                        WakeTimeOfDayInMinutes = taskData.WakeTimeOfDayInMinutes
                    };

                    // search for the selected day to update
                    var dayOfWeekIndex = _data.TasksData.FindIndex((EnergySaverDataItem i) => i.DayOfWeek == taskDataItem.DayOfWeek);
                    // There is one entry per weekday; an unchanged resubmission skips the timer
                    // refresh but still saves and reports success.
                    var needsUpdateCurrentTasks = false;
                    // replace with new data if the day is found
                    if (dayOfWeekIndex >= 0)
                    {
                        var currentDayItem = _data.TasksData[dayOfWeekIndex];
                        if (currentDayItem.IsSelected != taskDataItem.IsSelected ||
                            currentDayItem.SleepTimeOfDayInMinutes != taskDataItem.SleepTimeOfDayInMinutes ||
                            currentDayItem.WakeTimeOfDayInMinutes != taskDataItem.WakeTimeOfDayInMinutes)
                        {
                            _data.TasksData[dayOfWeekIndex] = taskDataItem;
                            needsUpdateCurrentTasks = true;
                        }
                    }
                    // otherwise append to list
                    else
                    {
                        _data.TasksData.Add(taskDataItem);
                        needsUpdateCurrentTasks = true;
                    }

                    if (needsUpdateCurrentTasks)
                    {
                        var dateTimeAfterUpdate = GetDateTimeForNearestEnergySaverSetting(EnergySaverSettingType.Sleep);

                        // A lifted null compare: if the new schedule has no sleep at all, the
                        // result is false and no revert happens.
                        if (dateTimeBeforeUpdate != null && dateTimeAfterUpdate > dateTimeBeforeUpdate)
                        {
                            // Check to see if we should force a revert on the power scheme settings on the assumption that our callee will sleep the system.
                            var secondsUntilSleep = (dateTimeBeforeUpdate.Value - DateTime.Now).TotalSeconds;

                            // Only applies if the old sleep was under 15 minutes away, meaning its
                            // warning had probably already fired.
                            if (secondsUntilSleep > 0 && secondsUntilSleep < SecondsToSleepAfterOnPluggedIn)
                            {
                                 /* This call will compensate for the fact that we may revert power settings too early due to the Windows infrastructure:
                                    When the system goes to sleep, it writes the current Power Scheme and the setting for the system to
                                    go to sleep in the future in the system registry.
                                    When something causes the service to want to Suspend, we revert the setting to what was written upon sleep.
                                    The call to forceRevertPowerSchemeSettings guarantees that we'll go into the proper sleep mode.
                                    The call is here (instead of the service callee) to ensure proper timing.
                                */
                                _powerManagement.ForceRevertPowerSchemeSettings();
                            }
                        }
                        KeepAllTimersCurrent();
                    }

                    // Marked active and saved even when nothing changed.
                    _data.ConfigurationStatus = ConfigurationStatus.Active;
                    // save the settings into persisted file
                    _serviceData.Save();
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                _messages.AddMessage(EnergySaverImpl.ApplicationId, MessagesId.GeneralError,
                    exception is ServiceManager.Common.SuspendNotSupportedException
                    ? MessagesId.SuspendNotSupported
                    : MessagesId.FailedToScheduleTask,
                    SeverityLevel.Error, SeverityLevel.Good);
                // The exception is rethrown after the UI has been notified, so the duplicate
                // tracking below runs only on success.
                throw;
            }

            // Remove all timestamps that are more than 5 seconds apart
            foreach (var outdatedKey in _successfulSubmissionsDict.Where(kvp => DateTime.Now - kvp.Value > TimeSpan.FromSeconds(5)).Select(key => key.Key).ToArray())
            {
                _successfulSubmissionsDict.Remove(outdatedKey);
            }

            // If due to some reason the submission ID is empty, show the success message anyway (This should never happen)
            if (string.IsNullOrEmpty(submissionID))
            {
                _messages.AddMessage(EnergySaverImpl.ApplicationId, MessagesId.GeneralError, MessagesId.TaskScheduled, SeverityLevel.Good, SeverityLevel.Good);
                return;
            }

            // An UI submission was already successfully executed, update the timestamp and do not show the success message again (duplicate)
            if (_successfulSubmissionsDict.ContainsKey(submissionID))
            {
                _successfulSubmissionsDict[submissionID] = DateTime.Now;
                return;
            }

            // Add a new duplicate submission with its successful timestamp and show the success message
            _successfulSubmissionsDict[submissionID] = DateTime.Now;
            _messages.AddMessage(EnergySaverImpl.ApplicationId, MessagesId.GeneralError, MessagesId.TaskScheduled, SeverityLevel.Good, SeverityLevel.Good);
        }

        /// <summary>
        /// A time already in the past yields 0, so the timer fires at once instead of throwing on a
        /// negative due time. Convert.ToInt32 overflows past about 24.8 days, but the search below
        /// looks ahead at most 8 days.
        /// </summary>
        private static int ConvertDateTimeToNonNegativeMilliseconds(DateTime dateTime)
        {
            var delta = dateTime - DateTime.Now;
            if (delta < new TimeSpan())
            {
                delta = new TimeSpan();
            }
            return Convert.ToInt32(delta.TotalMilliseconds);
        }

        private void WakeTimerExpirationHandler(object state)
        {
            _logger.Log(LoggingLevel.Verbose, "Wake timer is due.");

            // Keeps the machine from dropping straight back to sleep after the firmware wake.
            _powerManagement.DeferUnattendedIdleTimer();
            _messages.AddMessage(EnergySaverImpl.ApplicationId, MessagesId.GeneralError, default(MessagesId), default(SeverityLevel), SeverityLevel.Good);

            // We want the system to remain awake for a while after the wake timer is due to allow the user time to log on.
            System.Threading.Thread.Sleep(60000); // 60 seconds

            lock (_syncObject)
            {
                DateTime? nextWake = GetDateTimeForNearestEnergySaverSetting(EnergySaverSettingType.Wake);
                if (nextWake == null)
                {
                    return;
                }

                try
                {
                    DateTime nextWakeDateTime = nextWake.Value;
                    EnsureAlarmClockIsSet(nextWakeDateTime);

                    _logger.Log(LoggingLevel.Verbose, "Updating wake timer with expiration: {0} {1}.", nextWakeDateTime.ToShortDateString(), nextWakeDateTime.ToShortTimeString());
                    _wakeTimer.Change(ConvertDateTimeToNonNegativeMilliseconds(nextWake.Value), System.Threading.Timeout.Infinite);
                }
                catch (Exception ex)
                {
                    _logger.Log(LoggingLevel.Verbose, ex);
                }
            }
        }

        private void SleepTimerExpirationHandler(object state)
        {
            if (WindowsPowerManagement.SuspendEnabled())
            {
                _logger.Log(LoggingLevel.Verbose, "Sleep timer is due.");
                _messages.AddMessage(EnergySaverImpl.ApplicationId, MessagesId.GeneralError, MessagesId.SleepTimeReached, SeverityLevel.Warning, SeverityLevel.Warning);
                _powerManagement.Suspend(SecondsToSleepAfterOnPluggedIn, true);
            }

            // The timer fires 15 minutes before the sleep time, so it is armed again for the first
            // sleep after that one.
            lock (_syncObject)
            {
                KeepSleepTimerCurrent(GetDateTimeForNearestEnergySaverSetting(EnergySaverSettingType.Sleep, DateTime.Now.AddSeconds(SecondsToSleepAfterOnPluggedIn)));
            }
        }

        /// <summary>
        /// Created with an infinite due time and period, so the timer never fires until Change arms
        /// it.
        /// </summary>
        private System.Threading.Timer CreateWakeTimer()
        {
            var timerCallback = new System.Threading.TimerCallback(WakeTimerExpirationHandler);
            var wakeTimer = new System.Threading.Timer(timerCallback, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            GC.KeepAlive(wakeTimer);
            return wakeTimer;
        }

        private System.Threading.Timer CreateSleepTimer()
        {
            var timerCallback = new System.Threading.TimerCallback(SleepTimerExpirationHandler);
            var sleepTimer = new System.Threading.Timer(timerCallback, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            GC.KeepAlive(sleepTimer);
            return sleepTimer;
        }

        private void KeepSleepTimerCurrent(DateTime? dateTimeForNearestSleepSetting)
        {
            // The timer fires 15 minutes before the sleep time. For a sleep at 22:00 it fires at
            // 21:45, and Suspend then waits the 900-second grace period.
            const double warningPeriodInSeconds = 900d; // 15 minutes

            if (dateTimeForNearestSleepSetting == null)
            {
                _logger.Log(LoggingLevel.Verbose, "No sleeps defined, disabling sleep timer.");
                _sleepTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                return;
            }

            var dateTimeForSleepTimer = dateTimeForNearestSleepSetting.Value;
            dateTimeForSleepTimer = dateTimeForSleepTimer.AddSeconds(-1 * warningPeriodInSeconds);
            _logger.Log(LoggingLevel.Verbose, "Setting sleep timer expiration (minus warning time of {0} seconds): {1}, {2} {3}.", SecondsToSleepAfterOnPluggedIn.ToString(), dateTimeForSleepTimer.DayOfWeek.ToString(), dateTimeForSleepTimer.ToShortDateString(), dateTimeForSleepTimer.ToShortTimeString());
            _sleepTimer.Change(ConvertDateTimeToNonNegativeMilliseconds(dateTimeForSleepTimer), System.Threading.Timeout.Infinite);
        }

        private void KeepWakeTimerCurrent(DateTime? dateTimeForNearestWakeSetting)
        {
            if (dateTimeForNearestWakeSetting == null)
            {
                _logger.Log(LoggingLevel.Verbose, "No wakes defined, disabling Energy Saver alarm clock and wake timer.");
                var fwUserPassword = _serviceCredentials.Credentials.FwUserPassword;
                List<AlarmClockSettings> allAlarmClocks;
                // The returned status is ignored here; if the call fails and leaves the list null,
                // Exists throws and the caller catches it.
                EvleviaFwManager.GetAllAlarmClockSettings(fwUserPassword, out allAlarmClocks);
                if (allAlarmClocks.Exists((alarmClockSettings => alarmClockSettings.Id == EnergySaverAlarmClockID)))
                {
                    EvleviaFwManager.DisableAlarmClockSettings(fwUserPassword, EnergySaverAlarmClockID);
                }
                _wakeTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);

                return;
            }

            var dateTimeForWakeTimer = dateTimeForNearestWakeSetting.Value;
            EnsureAlarmClockIsSet(dateTimeForWakeTimer);
            _logger.Log(LoggingLevel.Verbose, "Setting wake timer expiration: {0}, {1} {2}.", dateTimeForWakeTimer.DayOfWeek.ToString(), dateTimeForWakeTimer.ToShortDateString(), dateTimeForWakeTimer.ToShortTimeString());
            _wakeTimer.Change(ConvertDateTimeToNonNegativeMilliseconds(dateTimeForWakeTimer), System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// Make the firmware alarm clock with id=EnergySaverAlarmClockID synchronized (in UTC) with localDateTime.
        /// </summary>
        private void EnsureAlarmClockIsSet(DateTime localDateTime)
        {
            // Drops the cached zone rules so that conversions after a time zone or daylight saving
            // change use the current offset.
            TimeZoneInfo.ClearCachedData();

            bool shouldSetAlarm = true;
            var energySaverAlarm = GetEnergySaverAlarmFromFirmware();
            if (energySaverAlarm != null)
            {
                var scheduledLocalTime = TimeZoneInfo.ConvertTimeFromUtc(energySaverAlarm.NextAlarmTime, TimeZoneInfo.Local);
                // The firmware stores UTC; comparing in local time avoids rewriting an alarm that
                // already matches.
                shouldSetAlarm = localDateTime != scheduledLocalTime;
            }

            if (shouldSetAlarm)
            {
                _logger.Log(LoggingLevel.Verbose, "Setting Energy Saver alarm clock: {0}, {1} {2}",
                    localDateTime.DayOfWeek.ToString(), localDateTime.ToShortDateString(),
                    localDateTime.ToShortTimeString());
                SecureString fwUserPassword = _serviceCredentials.Credentials.FwUserPassword;
                // An interval of all zeros sets a single alarm; each wake handler reprograms it
                // for the next one.
                EvleviaFwManager.CreateOrUpdateAlarmClockSettings(fwUserPassword, new AlarmClockSettings(TimeZoneInfo.ConvertTimeToUtc(localDateTime, TimeZoneInfo.Local), new AlarmInterval(0, 0, 0), EnergySaverAlarmClockID));
            }
            else
            {
                _logger.Log(LoggingLevel.Verbose, "Energy Saver alarm clock is already set to {0}, {1} {2}, no action required.", localDateTime.DayOfWeek.ToString(), localDateTime.ToShortDateString(), localDateTime.ToShortTimeString());
            }
        }

        private DateTime? GetDateTimeForNearestEnergySaverSetting(EnergySaverSettingType settingType, DateTime? after = null)
        {
            DateTime? dateTime = null;

            var currentDateTime = after ?? DateTime.Now;
            var thisMorning = currentDateTime.Date;

            // Days 0 through 7 inclusive, so today's weekday is also checked again one week later
            // once its time has passed today.
            for (var i = 0; i <= 7; i++)
            {
                double minutesToAdd;
                var dateTimeToCompare = thisMorning.AddDays(i);
                EnergySaverDataItem taskDataItem;
                switch (settingType)
                {
                    case EnergySaverSettingType.Wake:
                        taskDataItem =
                            _data.TasksData.Where(
                                item =>
                                item.DayOfWeek == dateTimeToCompare.DayOfWeek && item.IsSelected &&
                                item.WakeTimeOfDayInMinutes >= 0).FirstOrDefault();

                        if (taskDataItem == null)
                        {
                            continue;
                        }

                        minutesToAdd = taskDataItem.WakeTimeOfDayInMinutes;
                        break;

                    case EnergySaverSettingType.Sleep:
                        taskDataItem =
                            _data.TasksData.Where(
                                item =>
                                item.DayOfWeek == dateTimeToCompare.DayOfWeek && item.IsSelected &&
                                item.SleepTimeOfDayInMinutes >= 0).FirstOrDefault();

                        if (taskDataItem == null)
                        {
                            continue;
                        }

                        minutesToAdd = taskDataItem.SleepTimeOfDayInMinutes;
                        break;

                    default:
                        throw new ArgumentOutOfRangeException("No such setting type: " + settingType);
                }
                
                // Strictly later than now (or than the time given); an equal time moves on to the
                // next match. Example: a wake at 480 minutes on Monday, checked at Monday 09:00, gives
                // next Monday at 08:00.
                if (currentDateTime < dateTimeToCompare.AddMinutes(minutesToAdd))
                {
                    dateTime = dateTimeToCompare.AddMinutes(minutesToAdd);
                    break;
                }
            }
            return dateTime;
        }


        private AlarmClockSettings GetEnergySaverAlarmFromFirmware()
        {
            List<AlarmClockSettings> allAlarmClocks = null;
            var fwUserPassword = _serviceCredentials.Credentials.FwUserPassword;
            var status = EvleviaFwManager.GetAllAlarmClockSettings(fwUserPassword, out allAlarmClocks);
            // Any failure throws, so callers never compare against a stale or missing alarm list.
            if (status != Status.Success || allAlarmClocks == null)
            {
                _logger.Error(String.Format(SupportInfo.GetAlarmClockSettingsWithError, status, status));
                _messages.AddMessage(EnergySaverImpl.ApplicationId, MessagesId.GeneralError,
                    MessagesId.FailedToScheduleAlarmClock, SeverityLevel.Error, SeverityLevel.Good);
                throw new EVLEVIAException(MessagesId.FirmwareError, status);
            }
            return allAlarmClocks.Where(a => a.Id == EnergySaverAlarmClockID).FirstOrDefault();
        }

        /// <summary>   Executes the time change action. </summary>
        /// <param name="sender">   Source of the event. </param>
        /// <param name="e">        Event information. </param>

        public void OnTimeChange(object sender, EventArgs e)
        {
            // Clock changes shift every target time, so both timers and the firmware alarm are
            // recomputed.
            if (!_serviceCredentials.ServiceConfigured)
            {
                return;
            }

            try
            {
                KeepAllTimersCurrent();
            }
            catch (Exception ex)
            {
                _logger.Verbose(ex);
            }
        }

        /// <summary>   Releases the wake and sleep timers. </summary>

        public void Dispose()
        {
            // After this the timers cannot be rearmed; a later Change call would throw
            // ObjectDisposedException.
            _wakeTimer.Dispose();
            _sleepTimer.Dispose();
        }
    }
}
