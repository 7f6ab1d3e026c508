/*
 * Keeps a list of scheduled tasks, rebuilt from persisted TaskData, together with up to two
 * firmware alarm clocks set five minutes before the tasks are due, and reports task health as
 * severity-tagged messages. HealthCenterStart loads and checks the tasks. ScheduleTask adds,
 * replaces or removes one, saves the data and reprograms the alarms. Each task's TaskUpdateEvent
 * runs TasksUpdateEvent and then CheckTask, which set per-key severities and post or delete
 * messages. OnPowerEvent decides on resume whether an alarm woke the machine and which tasks must
 * finish before TasksUpdateEvent suspends it again. Shared task state is guarded by _syncObject.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Intel.EVLEVIA.Common.Configuration;
using Intel.EVLEVIA.Utils;
using Intel.EVLEVIA.PCHealthCenter.Common;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.ServiceManager.Common.Contracts;
using Intel.EVLEVIA.Common.Contracts;
using Intel.EVLEVIA.Common;
using SynoLor;
using TaskScheduler;
using Intel.EVLEVIA.ConfigurationData;
using Intel.EVLEVIA.IsvSdk.Common;
using System.Linq;
using Task = Intel.EVLEVIA.PCHealthCenter.Common.HealthCenterTaskBase;
using System.ServiceProcess;
using System.Diagnostics.CodeAnalysis;

namespace Intel.EVLEVIA.PCHealthCenter.Service
{
    /// <summary>
    /// Registered with MEF under six contracts, so importers of any of them receive this component.
    /// The importing constructor below supplies its dependencies, and loading waits for
    /// HealthCenterStart.
    /// </summary>
    [Export(typeof(IHealthCenter))]
    [Export(typeof(IWmiProvider))]
    [Export(typeof(IUnconfigure))]
    [Export(typeof(IIsvApplication))]
    [Export(typeof(IOnTimeChange))]
    [Export(typeof(IApplication))]
    internal class HealthCenter : WmiProviderBase, IApplication, IUnconfigure, IHealthCenter,
                                   IOnTimeChange, IIsvApplication
    {
        /// <summary>
        /// Compares a computed alarm (x) with a firmware alarm (y). They match when the interval
        /// day counts agree and x's next time equals y's or lies exactly one interval after it; Id
        /// is not compared. Example: with both on 1-day intervals, y at 23:55 on the 3rd and x at
        /// 23:55 on the 4th gives true, but swapping them gives false, so argument order matters.
        /// </summary>
        private class AlarmClockSettingsComparer : IEqualityComparer<AlarmClockSettings>
        {
            public bool Equals(AlarmClockSettings x, AlarmClockSettings y)
            {
                if (ReferenceEquals(x, y))
                {
                    return true;
                }

                if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
                {
                    return false;
                }

                // Only the whole days of the interval are compared; its hours and minutes are
                // ignored.
                if (x.AlarmInterval.Days == y.AlarmInterval.Days)
                {
                    return x.NextAlarmTime.Equals(y.NextAlarmTime) ||
                           x.NextAlarmTime.Equals(y.NextAlarmTime.AddDays(y.AlarmInterval.Days));
                }

                return false;
            }

            public int GetHashCode(AlarmClockSettings settings)
            {
                return ReferenceEquals(settings, null)
                         ? 0
                         : settings.AlarmInterval.Days ^ settings.NextAlarmTime.GetHashCode();
            }
        }

        /// <summary>
        /// Highest alarm clock id in use. Ids 0 and 1 are kept, so at most two alarm clocks are
        /// programmed or read back, and tasks beyond the second time-of-day group get no alarm.
        /// </summary>
        private const int MaxAlarmClockID = 1;
        /// <summary>
        /// Passed as the first argument of IPowerManagement.Suspend when the machine is put back to
        /// sleep after an alarm wake.
        /// </summary>
        private const ulong SecondsToSleepAfterOnPluggedIn = 120;
        /// <summary>
        /// Lead time used in three places. Alarms are set this long before a task, a wake this soon
        /// after an alarm counts as an alarm wake, and tasks due within it must finish before the
        /// machine is suspended again.
        /// </summary>
        private static readonly TimeSpan MinutesToWakeMachineBeforeFirstTask = TimeSpan.FromMinutes(5);
        private readonly IPowerManagement _powerManagement;
        private readonly IMessages _messages;
        private readonly ILogger _logger;
        private readonly IServiceCredentials _serviceCredentials;
        private readonly List<Task> _tasks = new List<Task>();
        private readonly HealthCenterData _data;
        private readonly IServiceData _serviceData;
        private readonly IsvHealthCenterData _isvHealthCenterData;
        /// <summary>
        /// Static so that the static UnconfigureWhenMachineUnprovisioned can query the firmware
        /// without an instance.
        /// </summary>
        private static readonly IEvleviaFwManager EvleviaFwManager = EvleviaFwManagerFactory.Instance;
        /// <summary>
        /// Set only by HealthCenterStop and never cleared. Once it is set, ScheduleTask and
        /// CheckTask return early.
        /// </summary>
        private bool _stopping;
        private const int FwNumOfRetries = 5;
        /// <summary>
        /// Set to true when OnPowerEvent finds an alarm wake. TasksUpdateEvent suspends the machine
        /// once _runningTasks is empty and then clears this flag.
        /// </summary>
        private bool _needToGoToSleep;
        /// <summary>
        /// Per-key severity levels with ignore flags. A key is a task name plus a suffix such as
        /// UnsuccesfullTask, or a global key. Its State is sent with every status message, restored
        /// from _data in HealthCenterStart and written back in HealthCenterStop.
        /// </summary>
        private readonly SeverityStateBookkeeper<string> _severityStateBookkeeper = new SeverityStateBookkeeper<string>();
        /// <summary>
        /// Forces the next AlarmClockSettings read to query the firmware instead of returning
        /// _alarmClockSettings. It is cleared only after a successful read.
        /// </summary>
        private bool _refreshAlarmClockSettings;
        /// <summary>
        /// Last list read from the firmware, filtered to ids up to MaxAlarmClockID. It is null
        /// until a read succeeds, and SafeGetAlarmClockSettings returns it when a later read fails.
        /// </summary>
        private List<AlarmClockSettings> _alarmClockSettings;
        /// <summary>
        /// Tasks that must finish before the machine is put back to sleep after an alarm wake. The
        /// field is reassigned, so it is read and written under _syncObject.
        /// </summary>
        IEnumerable<Task> _runningTasks = new List<Task>();
        /// <summary>
        /// Guards _tasks and _data.TasksData, along with the scheduling and alarm clock programming
        /// that depend on them, and _runningTasks and _needToGoToSleep.
        /// </summary>
        private object _syncObject = new object();
        private readonly TimeSpan _fwRetryTimeout = TimeSpan.FromSeconds(20);
        private PowerBroadcastStatus? _wakePowerStatus = null;

        #region IApplication Members
        /// <summary>
        /// Schedules the recommended tasks that the health center does not have yet (by name). A
        /// task that fails is reported by ScheduleTask and does not fail the configuration.
        /// </summary>
        public void Configure()
        {
            // The name test here is exact and case-sensitive, whereas ScheduleTask matches Default
            // and ISV tasks ignoring case.
            foreach (var taskData in DefaultTasks.Get().Where(task => !_data.TasksData.Exists(known => known.Name == task.Name)))
            {
                try
                {
                    ScheduleTask(taskData);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
            }
        }

        public override string Name => LocalizedMessages.GetMessage(MessagesId.AppName);

        #endregion

        /// <summary>
        /// Only stores the imported dependencies. No task is loaded and no firmware call is made
        /// until HealthCenterStart.
        /// </summary>
        [ImportingConstructor]
        public HealthCenter(HealthCenterData data, IMessages messages, ILogger logger,
            IServiceCredentials serviceCredentials, IPowerManagement powerManagement, IServiceData serviceData, IsvHealthCenterData isvHealthCenterData)
        {
            _data = data;
            _messages = messages;
            _logger = logger;
            _serviceCredentials = serviceCredentials;
            _powerManagement = powerManagement;
            _serviceData = serviceData;
            _isvHealthCenterData = isvHealthCenterData;
        }

        /// <summary>
        /// Persisted status. It is Unsupported after Unconfigure, Success after a successful
        /// SetAlarmClock, and Success or NotConfigured after the alarm check in HealthCenterStart.
        /// </summary>
        public TaskStatus ConfigurationStatus => _data.ConfigurationStatus;

        #region IHealthCenter Members

        /// <summary>
        /// Does nothing until the service credentials report a configured service. Otherwise it
        /// restores severities, rebuilds _tasks from the persisted TaskData and treats the start
        /// like a resume so an alarm wake is detected. It then checks and subscribes every task and
        /// sets ConfigurationStatus from the alarm comparison, all under _syncObject.
        /// </summary>
        public void HealthCenterStart()
        {
            if (!_serviceCredentials.ServiceConfigured)
            {
                return;
            }

            // Restores the severity and ignore state that HealthCenterStop copied into _data, so
            // alerts and ignored alerts survive a service restart.
            foreach (var dataItem in _data.SeverityStateBookkeeper)
            {
                _severityStateBookkeeper.Set(dataItem.Key, dataItem.Value.SeverityLevel, dataItem.Value.Ignore);
            }

            lock (_syncObject)
            {
                // Cleared before rebuilding so that a second start does not add each task twice.
                _tasks.Clear();

                Task task;
                foreach (var taskData in _data.TasksData)
                {
                    task = TasksFactory.GetTask(taskData, _logger);
                    _tasks.Add(task);
                }

                // A null status takes the ResumeAutomatic path, so a service start shortly after
                // an alarm wake still sets _needToGoToSleep. OnPowerEvent locks _syncObject again,
                // but C# locks are re-entrant on the same thread, so this call does not block.
                OnPowerEvent(null);

                foreach (var item in _tasks)
                {
                    CheckTask(item.TaskData, item);
                    item.TaskUpdateEvent += TasksUpdateEvent;
                    item.StartFileSystemWatcher();
                    item.StartWatchingForUpdates();
                }

                // Unsupported, which Unconfigure sets, is left as it is. Otherwise a firmware
                // alarm list that differs from the computed one yields NotConfigured, and the next
                // successful SetAlarmClock turns it back to Success.
                if (_data.ConfigurationStatus != TaskStatus.Unsupported)
                {
                    _data.ConfigurationStatus = VerifyAlarmClockSettings() ? TaskStatus.Success : TaskStatus.NotConfigured;
                }
            }

            // One Info message carries the aggregate severity after the restore, even when no
            // single state changed.
            _messages.AddMessage(HealthCenterImpl.ApplicationId, GlobalApplicationInfo.PcHealthAppName,
                MessagesId.Info, MessagesId.Info, SeverityLevel.Off, _severityStateBookkeeper.State);
        }

        /// <summary>
        /// Builds a throwaway task object from the data only to read its state; _tasks is neither
        /// read nor changed.
        /// </summary>
        public bool IsTaskEnabled(TaskData taskData)
        {
            var task = TasksFactory.GetTask(taskData, _logger);
            return task.State != TaskStatus.Disabled;
        }

        /// <summary>
        /// Public entry point. It keeps a replaced task's setting date, so rescheduling an existing
        /// task does not reset that date.
        /// </summary>
        public void ScheduleTask(TaskData taskData)
        {
            ScheduleTask(taskData, true);
        }

        /// <summary>
        /// Creates, replaces or removes a task. When keepOldTaskSettingDate is true, a replaced
        /// task keeps its original setting date. A disabled frequency removes the task and clears
        /// its alerts.
        /// </summary>
        private void ScheduleTask(TaskData taskData, bool keepOldTaskSettingDate)
        {
            _logger.Info("Scheduling: " + taskData.Name + ", " + taskData.TaskType + ", "
                + taskData.TaskFrequency + ", " + taskData.TimeOfDay + ", " + taskData.DayOfWeek);

            // While the service is stopping, requests are logged and dropped without an exception,
            // so callers see no failure.
            if (_stopping)
            {
                _logger.Info("Service is stopping, cannot schedule a new task " + taskData.Name);
                return;
            }

            Task alreadyScheduledTask = null;

            try
            {
                lock (_syncObject)
                {
                    // The new task object is built and scheduled before the old one is looked up.
                    // If ScheduleTask throws, _tasks and TasksData stay untouched and the catch
                    // below reports the failure.
                    var task = TasksFactory.GetTask(taskData, _logger);
                    task.ScheduleTask();
                    // Default and ISV tasks are matched by name, ignoring case, so several of them
                    // can coexist. Every other type is matched by type alone, so a new task of
                    // that type replaces the existing one whatever its name. An unlisted type
                    // throws ArgumentOutOfRangeException, which the catch reports and rethrows.
                    alreadyScheduledTask = _tasks.Find(obj =>
                    {
                        switch (taskData.TaskType)
                        {
                            case TaskType.Default:
                            case TaskType.ISV:
                                return obj.Name.Equals(taskData.Name, StringComparison.InvariantCultureIgnoreCase);
                            case TaskType.Einstein:
                            case TaskType.HeartBeat:
                            case TaskType.IntelVersion:
                            case TaskType.PrivacyMode:
                            case TaskType.WindowsBackupRestore:
                                return obj.TaskType.Equals(taskData.TaskType);
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    });

                    var newTaskSettingDate = DateTime.Now;

                    if (alreadyScheduledTask != null)
                    {
                        if (keepOldTaskSettingDate)
                        {
                            newTaskSettingDate = alreadyScheduledTask.TaskSchedulingSettingDate;
                        }
                        // The old object and its data entry both leave the lists here. The data
                        // entry is found by the old task's exact name; if none matches,
                        // Remove(null) just returns false.
                        _tasks.Remove(alreadyScheduledTask);
                        var removed = _data.TasksData.Remove(
                                    _data.TasksData.Find(obj => obj.Name.Equals(alreadyScheduledTask.Name)));
                    }
                    else
                    {
                        // Signature details are saved only when no existing task was replaced.
                        task.SaveTaskSignDetails();
                    }
                    if (taskData.TaskFrequency != TaskFrequency.Disable)
                    {
                        // Task and data carry the same setting date, so a later reschedule can
                        // read it back from the entry in _tasks.
                        taskData.TaskSchedulingSettingDate = newTaskSettingDate;
                        task.TaskSchedulingSettingDate = newTaskSettingDate;
                        _tasks.Add(task);
                        _data.TasksData.Add(taskData);
                        // The handler is attached only after the task is in _tasks, because
                        // TasksUpdateEvent looks tasks up there by name and ignores names it
                        // cannot find.
                        task.TaskUpdateEvent += TasksUpdateEvent;
                        task.StartWatchingForUpdates();
                        task.StartFileSystemWatcher();
                    }
                    else
                    {
                        _severityStateBookkeeper.Set(taskData.Name + "UnsuccesfullTaskPeriodAlert",
                            SeverityLevel.Info);
                        _severityStateBookkeeper.Set(taskData.Name + "UnsuccesfullTask", SeverityLevel.Info);
                        _messages.DeleteMessage(HealthCenterImpl.ApplicationId, MessagesId.TaskError, taskData.Name);
                        _messages.DeleteMessage(HealthCenterImpl.ApplicationId, MessagesId.Warning, taskData.Name);
                        _messages.DeleteMessage(HealthCenterImpl.ApplicationId, MessagesId.IncompleteWarning,
                            taskData.Name);
                    }

                    // The data is saved and the alarms reprogrammed while the lock is still held,
                    // so the alarms reflect the list just changed. If SetAlarmClock throws, the
                    // saved data stays changed and the catch below still posts CannotScheduleTask.
                    _serviceData.Save();
                    SetAlarmClock();
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);

                // While the service is stopping, a failure is logged and swallowed instead of
                // raising an alert.
                if (_stopping)
                {
                    _logger.Info("Service is stopping, cannot schedule a new task " + taskData.Name);
                    return;
                }

                _messages.AddMessageWithSubEvent(HealthCenterImpl.ApplicationId, GlobalApplicationInfo.PcHealthAppName,
                    MessagesId.CannotScheduleTask, MessagesId.Error,
                    SeverityLevel.Critical, _severityStateBookkeeper.State, taskData.Name, taskData.Name,
                    GlobalApplicationInfo.PcHealthAppName);
                // The exception is rethrown after the alert, so Configure, Repair,
                // SetIsvTasksToRun and UnregisterIsvApplication each catch it and log it.
                throw;
            }
            finally
            {
                // The replaced object is disposed on success and on failure alike. It is null when
                // the failure happened before the lookup.
                alreadyScheduledTask?.Dispose();
            }

            // Reached only on success. The task's not-configured, cannot-schedule and tampered
            // keys drop back to Info before the protection message is posted.
            _severityStateBookkeeper.Set(taskData.Name + MessagesId.Warning, SeverityLevel.Info);
            _severityStateBookkeeper.Set(taskData.Name + MessagesId.CannotScheduleTask, SeverityLevel.Info);
            _severityStateBookkeeper.Set(taskData.Name + MessagesId.TamperedTaskError, SeverityLevel.Info);

            _messages.AddMessageWithSubEvent(HealthCenterImpl.ApplicationId, GlobalApplicationInfo.PcHealthAppName,
                MessagesId.ProtectionChanged, MessagesId.TaskProtected,
                SeverityLevel.Info, _severityStateBookkeeper.State, taskData.Name, taskData.Name);


            if (taskData.TaskType == TaskType.Einstein && taskData.IsSelected)
            {
                _messages.AddMessage(HealthCenterImpl.ApplicationId, GlobalApplicationInfo.PcHealthAppName,
                                   MessagesId.RebootRecommended,
                                   SeverityLevel.Info, _severityStateBookkeeper.State, taskData.Name);
            }
        }

        /// <summary>
        /// Returns a copy made under the lock, so callers can iterate while tasks are added or
        /// removed. The task objects themselves are shared with _tasks.
        /// </summary>
        public List<Task> EnumerateTasks()
        {
            List<Task> res;
            lock (_syncObject)
            {
                res = _tasks.ToList();
            }
            return res;
        }

        /// <summary>
        /// Runs after a system time change. Each task is checked and the alarms are rewritten,
        /// because alarm times come from a local-to-UTC conversion of each task's next run. It does
        /// nothing until the service is configured, and errors are logged rather than thrown back
        /// to the event source.
        /// </summary>
        public void OnTimeChange(object sender, EventArgs e)
        {
            try
            {
                if (!_serviceCredentials.ServiceConfigured)
                {
                    return;
                }
                _logger.Verbose("OnTimeChange");
                lock (_syncObject)
                {
                    foreach (var task in _tasks)
                    {
                        CheckTask(task.TaskData, task);
                    }
                    SetAlarmClock();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        #endregion

        /// <summary>
        /// Returns true when the firmware alarms match the alarms computed from the tasks, and true
        /// when there are no tasks; firmware alarms that cannot be read count as none. On a mismatch
        /// it raises a stale-alarm warning and logs both lists.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Needed for logic")]
        private bool VerifyAlarmClockSettings()
        {
            // With no tasks there is nothing to compare. With tasks but none consistent, the
            // computed list is empty and matches only an empty firmware list.
            if (_tasks.Count == 0)
                return true;
           var alarmClockSettingsForTasks = GetTasksWakeSettings();
            // SequenceEqual compares position by position and requires equal counts, so the
            // firmware list must hold matching alarms in the same order. An unreadable firmware
            // list with nothing cached counts as empty. Example: one computed alarm against an
            // empty list gives false.
            bool settingsAreSequentialEqual = 
                alarmClockSettingsForTasks.ToList().SequenceEqual(SafeGetAlarmClockSettings ?? new List<AlarmClockSettings>(), new AlarmClockSettingsComparer());
            if (!settingsAreSequentialEqual)
            {
                _severityStateBookkeeper.Set(string.Format(LocalizedMessages.GetMessage(MessagesId.AlarmClockStaleWarning),
                    GlobalApplicationInfo.PcHealthAppName), SeverityLevel.Warning);
                _messages.AddMessage(HealthCenterImpl.ApplicationId, GlobalApplicationInfo.PcHealthAppName,
                    MessagesId.StaleAlarmClockWarning, MessagesId.AlarmClockStaleWarning,
                    SeverityLevel.Warning, _severityStateBookkeeper.State, new object[] { GlobalApplicationInfo.PcHealthAppName });

                _logger.Verbose(@"Service Alarm Clock Settings = [");
                foreach (var alarmClockSettings in alarmClockSettingsForTasks.ToList())
                {
                    if (alarmClockSettings == null)
                    {
                        _logger.Verbose(@"Alarm clock is null");
                    }
                    else
                    {
                        _logger.Verbose(@"Alarm clock id " + alarmClockSettings.Id + @" Next alarm time: " +
                                        alarmClockSettings.NextAlarmTime +
                                        @" interval " + alarmClockSettings.AlarmInterval);
                    }
                }
                _logger.Verbose(@"]");
                _logger.Verbose(@"Alarm Clock Settings = [");
                // The first SafeGetAlarmClockSettings read cleared the refresh flag if it
                // succeeded, so this second read normally comes from the cache and logs the same
                // list that was compared.
                foreach (var alarmClockSettings in (SafeGetAlarmClockSettings ?? new List<AlarmClockSettings>()))
                {
                    if (alarmClockSettings == null)
                    {
                        _logger.Verbose(@"Alarm clock is null");
                    }
                    else
                    {
                        _logger.Verbose(@"Alarm clock id " + alarmClockSettings.Id + @" Next alarm time: " +
                                        alarmClockSettings.NextAlarmTime +
                                        @" interval " + alarmClockSettings.AlarmInterval);
                    }
                }
                _logger.Verbose(@"]");
                return false;
            }
            _severityStateBookkeeper.Set(string.Format(LocalizedMessages.GetMessage(MessagesId.AlarmClockStaleWarning),
                    GlobalApplicationInfo.PcHealthAppName), SeverityLevel.Off);
            return true;
        }

        /// <summary>
        /// Reprograms the firmware alarm clocks from the current tasks. It first disables ids the
        /// tasks no longer produce, then creates or updates each computed alarm. Any failure sets
        /// PowerSchedulerInstallFailure to Critical, posts a message and rethrows. Success clears
        /// that key and the stale-alarm key and sets ConfigurationStatus to Success. Every caller
        /// in this class holds _syncObject.
        /// </summary>
        private void 
             SetAlarmClock()
        {
            try
            {
                // Drops the cached time zone data so that the local-to-UTC conversions below use
                // the current zone rules, for example after a time zone change.
                TimeZoneInfo.ClearCachedData();
                var fwUserPassword = _serviceCredentials.Credentials.FwUserPassword;
                // Makes the AlarmClockSettings read below go to the firmware instead of the cache.
                // With an empty firmware password the getter skips the read and returns the cache.
                // If that cache is still null, Select throws and the failure path below runs.
                _refreshAlarmClockSettings = true;

                // remove alarm clocks that are no longer needed by the tasks
                var alarmClocksToRemove = AlarmClockSettings.Select(settings => settings.Id)
                        .Except(GetTasksWakeSettings().Select(settings => settings.Id)).ToList();

                // Example: the firmware holds ids 0 and 1, and the tasks now yield only id 0, so
                // id 1 is disabled. Ids the firmware does not hold are skipped inside
                // DisableAlarmClockSettings.
                DisableAlarmClockSettings(alarmClocksToRemove);

                foreach (var alarmClockSettings in GetTasksWakeSettings())
                {
                    _logger.Log(LoggingLevel.Debug, "CreateOrUpdateAlarmClockSettings {0}: {1} {2}",
                        alarmClockSettings.Id, alarmClockSettings.NextAlarmTime, alarmClockSettings.AlarmInterval);

                    // The first non-success status throws, so any later alarms in this loop are
                    // not written.
                    var status = EvleviaFwManager.CreateOrUpdateAlarmClockSettings(fwUserPassword, alarmClockSettings);
                    if (status != Status.Success)
                    {
                        throw new EVLEVIAException(MessagesId.AlarmClockGetFailure, status);
                    }
                }
                _severityStateBookkeeper.Set(MessagesId.PowerSchedulerInstallFailure.ToString(), SeverityLevel.Info);
                _severityStateBookkeeper.Set(string.Format(LocalizedMessages.GetMessage(MessagesId.AlarmClockStaleWarning),
                    GlobalApplicationInfo.PcHealthAppName), SeverityLevel.Off);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                _severityStateBookkeeper.Set(MessagesId.PowerSchedulerInstallFailure.ToString(), SeverityLevel.Critical);
                _messages.AddMessage(HealthCenterImpl.ApplicationId, GlobalApplicationInfo.PcHealthAppName,
                    MessagesId.PowerSchedulerInstallFailure, MessagesId.Info, SeverityLevel.Critical,
                    _severityStateBookkeeper.State);
                throw;
            }

            _data.ConfigurationStatus = TaskStatus.Success;
        }

        /// <summary>
        /// Builds at most two alarms from the tasks. Consistent tasks are grouped by time of day.
        /// Each group gives one alarm at its earliest adjusted run time, with the day interval of
        /// the task that owns that time. Ids run from 0 in the order of each group's first task in
        /// _tasks. Example: tasks at 02:00, 02:00, 03:00 and 04:00 give ids 0, 1 and 2, and id 2 is
        /// dropped.
        /// </summary>
        private IEnumerable<AlarmClockSettings> GetTasksWakeSettings()
        {
            //take all tasks consider them to true WakeRequired
            var grouped = _tasks.Where(task => task.IsConfigurationConsistent)
                .GroupBy(task => task.TimeOfDay);

            // The counter is captured by the lazy Select. The ToList at the end enumerates it
            // exactly once, so ids come out as 0, 1, 2 with no gaps.
            int alarmClockId = 0;
            // Cleared here as well, because this method is also called outside SetAlarmClock, from
            // VerifyAlarmClockSettings and Unconfigure.
            TimeZoneInfo.ClearCachedData();
            var influencedTasksBasedOnTime = grouped.Select(group =>
            {
                //find min next schedule
                DateTime minimalNextSchedule = group.Min(t => NextScheduleToNextAlarmClock(t));
                // On a tie, the task earliest in _tasks wins, and its NextScheduleInterval becomes
                // the alarm's repeat interval.
                var firstTask = group.First(task => NextScheduleToNextAlarmClock(task) == minimalNextSchedule);
                //generate AlarmInterval with next shcedule as day
                var alarmInterval = new AlarmInterval(firstTask.NextScheduleInterval, 0, 0);
                //generate nextSchedule with firstTask
                var nextAlarmTime = NextScheduleToNextAlarmClock(firstTask);
                return new AlarmClockSettings(nextAlarmTime, alarmInterval, alarmClockId++);
            });

            //keep only first N items
            return influencedTasksBasedOnTime.Where(setting => setting.Id <= MaxAlarmClockID).ToList();
        }

        /// <summary>
        /// Converts the task's next local run time to UTC and moves it five minutes earlier. If
        /// that moment is not in the future, one interval of days is added, once only. Example: a
        /// next run of 02:00 local at UTC+2 gives 23:55 UTC the day before; if it is already 23:58
        /// UTC, the result is 23:55 UTC one interval later.
        /// </summary>
        private static DateTime NextScheduleToNextAlarmClock(Task t)
        {
            //convert next schedueled to utc
            DateTime date =
                TimeZoneInfo.ConvertTimeToUtc(t.NextTimeScheduled, TimeZoneInfo.Local).Subtract(MinutesToWakeMachineBeforeFirstTask);
            return date <= DateTime.UtcNow ? date.AddDays(t.NextScheduleInterval) : date;
        }

        [SuppressMessage("Microsoft.Reliability", "CA2002:DoNotLockOnObjectsWithWeakIdentity", Justification = "Use the same lock as other methods.")]
        private void TasksUpdateEvent(string name)
        {
            try
            {
                new RevertToSelfContext();
                bool isChanged = false;

                // This lock covers _tasks, _runningTasks and _needToGoToSleep, as in OnPowerEvent.
                lock (_syncObject)
                {

                    // The name match is exact, and a name no longer in _tasks ends the handler.
                    var task = _tasks.Find(obj => obj.Name.Equals(name));
                    if (task == null)
                    {
                        return;
                    }

                    // The state is read once, so the same value drives isChanged, SetIgnore and
                    // the CannotConfigure check. ReportedState is later set from a fresh read of
                    // task.State.
                    var state = task.State;
                    isChanged = task.NextTimeScheduled != task.ReportedNextTimeScheduled ||
                                task.LastTimeTaskRun != task.ReportedLastTimeTaskRun ||
                                state != task.ReportedState;

                    if (state != TaskStatus.CannotConfigure && task.ReportedState == TaskStatus.CannotConfigure)
                    {
                        SetAlarmClock();
                    }

                    // SetIgnore compares against ReportedState, so it must run before
                    // ReportedState is overwritten just below.
                    SetIgnore(state, task);

                    _logger.Verbose("TasksUpdateEvent: " + name + " _needToGoToSleep: " + _needToGoToSleep);
                    task.ReportedNextTimeScheduled = task.NextTimeScheduled;
                    task.ReportedLastTimeTaskRun = task.LastTimeTaskRun;
                    task.ReportedState = task.State;

                    if (_needToGoToSleep)
                    {
                        _logger.Verbose("TasksUpdateEvent: " + name + " checking if there are more tasks");

                        _logger.Verbose("Task should run at: " + task.NextTimeScheduled);
                        _logger.Verbose("Time before task will run: " + task.NextTimeScheduled.Subtract(DateTime.Now));

                        // A task leaves _runningTasks once it is not running and its next run is
                        // more than five minutes away. Example: a daily 02:00 task that finishes
                        // at 02:10 shows a next run about 23h50m ahead and is removed.
                        if (task.NextTimeScheduled.Subtract(DateTime.Now) > MinutesToWakeMachineBeforeFirstTask && !task.Running)
                        {
                            _logger.Verbose("TasksUpdateEvent: " + name + " still pending or running");

                            // Filtering by name builds a new list. If the task was never in
                            // _runningTasks, the contents stay the same.
                            _runningTasks = _runningTasks.Where(t => !t.Name.Equals(task.Name)).ToList();
                        }

                        _logger.Verbose(_runningTasks.Count() + " tasks still run:");
                        _runningTasks.ToList().ForEach((t) => _logger.Verbose(t.Name));

                        // When nothing is left, the machine is suspended and the system-required
                        // request is released. If no task was due at the wake, _runningTasks is
                        // already empty, so the first update from any task triggers this step.
                        if (_runningTasks.Count() == 0)
                        {
                            _logger.Verbose("Suspend + ClearAwayMode!");
                            //make suspend
                            _powerManagement.Suspend(SecondsToSleepAfterOnPluggedIn, forceCritical: false);
                            // after suspending lets lt windows to deal with SystemAwarenessMode
                            _powerManagement.SetSystemRequiredMode(ApplicationId, false);

                            // Cleared so that later update events do not suspend the machine again
                            // until the next alarm wake.
                            _needToGoToSleep = false;
                        }
                    }

                }

                // CheckTask(name) looks the task up again, so a task removed between the two locks
                // is skipped.
                lock (_syncObject)
                {
                    CheckTask(name);
                }

                if (isChanged)
                {
                    _messages.AddMessage(HealthCenterImpl.ApplicationId, GlobalApplicationInfo.PcHealthAppName,
                        MessagesId.Info, MessagesId.Info, SeverityLevel.Off, _severityStateBookkeeper.State);
                }
            }
            catch (Exception ex)
            {
                _logger.Critical(ex, string.Format(SupportInfo.UpdatePcHealthTaskFails, name));
            }
        }

        /// <summary>
        /// Clears ignore flags by comparing the previous reported state with the current one.
        /// Example: reported Failure and now Success clears IgnoreFailure. Reported Incomplete with
        /// a consistent configuration clears IgnoreMisconfiguration, and a move to anything other
        /// than Incomplete or Failure also clears IgnoreFailure. Any other previous state changes
        /// nothing.
        /// </summary>
        private static void SetIgnore(TaskStatus state, Task task)
        {
            if (task.ReportedState == TaskStatus.Failure)
            {
                if (state != TaskStatus.Incomplete && state != TaskStatus.Failure)
                {
                    task.TaskData.IgnoreFailure = false;
                }
            }
            else if (task.ReportedState == TaskStatus.Incomplete)
            {
                if (task.IsConfigurationConsistent)
                {
                    task.TaskData.IgnoreMisconfiguration = false;
                }
                if (state != TaskStatus.Incomplete && state != TaskStatus.Failure)
                {
                    task.TaskData.IgnoreFailure = false;
                }
            }
            else if (task.ReportedState == TaskStatus.NotConfigured)
            {
                if (task.IsConfigurationConsistent)
                {
                    task.TaskData.IgnoreMisconfiguration = false;
                }
            }
        }

        /// <summary>
        /// Sets _stopping first, so ScheduleTask and CheckTask calls made during shutdown return
        /// early. It then replaces the persisted severity list with the current states, which
        /// HealthCenterStart restores, and disposes every task.
        /// </summary>
        public void HealthCenterStop()
        {
            _logger.Verbose("HealthCenterService Stopping");
            _stopping = true;
            _data.SeverityStateBookkeeper.Clear();
            foreach (var kvp in _severityStateBookkeeper.States)
            {
                _data.SeverityStateBookkeeper.Add(new DataItem(kvp.Key, kvp.Value));
            }

            Dispose();

            _logger.Verbose("HealthCenterService Stopped");
        }

        /// <summary>
        /// Tracks power events and always returns true. On null or ResumeAutomatic it sets
        /// system-required mode and uses MachineWokeFromAlarmClock to decide whether an alarm
        /// caused the wake. If so, it collects the tasks that are due within five minutes or
        /// running into _runningTasks. The request is released at once unless there is work to wait
        /// for. Errors are only logged.
        /// </summary>
        public bool OnPowerEvent(PowerBroadcastStatus? powerStatus)
        {
            // Set for every event, so the next alarm read after a power change goes to the
            // firmware.
            _refreshAlarmClockSettings = true;
            try
            {
                switch (powerStatus)
                {
                    // Suspend and ResumeSuspend only record the status; neither branch touches the
                    // tasks or the sleep flag.
                    case PowerBroadcastStatus.Suspend:
                        _wakePowerStatus = null;
                        break;
                    case PowerBroadcastStatus.ResumeSuspend:
                        _wakePowerStatus = powerStatus;
                        break;
                    case null:
                    case PowerBroadcastStatus.ResumeAutomatic:
                        lock (_syncObject)
                        {
                            if (_wakePowerStatus == null)
                            {
                                _wakePowerStatus = powerStatus;
                            }

                            // prevent system from toggling aways mode while we are trying to check the time and then resuspend
                            _powerManagement.SetSystemRequiredMode(ApplicationId, true);

                            // Re-entering a lock this thread already holds succeeds immediately.
                            lock (_syncObject)
                            {
                                _needToGoToSleep = MachineWokeFromAlarmClock;
                                _logger.Verbose("_needToGoToSleep: " + _needToGoToSleep);
                                if (_needToGoToSleep)
                                {
                                    _logger.Verbose("These tasks are scheduled:");
                                    _tasks?.ForEach((t) => _logger.Verbose(t.Name + ": Next time the task will run: "
                                       + t.NextTimeScheduled));

                                    // A negative span, which means an overdue task, also counts as
                                    // due. Example: woken at 01:55, a 02:00 task is 5 minutes away
                                    // and is kept, while a 03:00 task is 65 minutes away and is
                                    // left out unless it is running.
                                    _runningTasks = _tasks
                                          .Where(t => t.NextTimeScheduled.Subtract(DateTime.Now) <= MinutesToWakeMachineBeforeFirstTask || t.Running).ToList();

                                    _logger.Verbose("These tasks should run:");
                                    _runningTasks.ToList().ForEach(t => _logger.Verbose(t.Name + ": Next time the task will run: "
                                         + t.NextTimeScheduled));

                                }

                                // _needToGoToSleep stays true even when no task is kept, so
                                // TasksUpdateEvent still suspends the machine on the next update.
                                if (!_needToGoToSleep || _runningTasks == null || _runningTasks.Count() == 0)
                                {
                                    _powerManagement.SetSystemRequiredMode(ApplicationId, false);
                                }
                            }
                        }
                        break;
                };
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }

            return true;
        }

        /// <summary>
        /// Works like AlarmClockSettings but never throws. On any failure it returns the last
        /// cached list, which may be stale or null. The refresh flag stays set after a failed read,
        /// so the next call tries the firmware again.
        /// </summary>
        private List<AlarmClockSettings> SafeGetAlarmClockSettings
        {
            get
            {
                try
                {
                    return AlarmClockSettings;
                }
                catch (Exception)
                {
                    return _alarmClockSettings;
                }
            }
        }

        /// <summary>
        /// Reads the firmware alarms only when a refresh is requested or nothing is cached, and
        /// only with a non-empty firmware password. Otherwise it returns the cache as it is,
        /// possibly null. A failed or null read raises the AlarmClockApiFailure warning and throws.
        /// </summary>
        private List<AlarmClockSettings> AlarmClockSettings
        {
            get
            {
                if (_refreshAlarmClockSettings || _alarmClockSettings == null)
                {
                    if ((_serviceCredentials.Credentials.FwUserPassword != null)
                     && (_serviceCredentials.Credentials.FwUserPassword.Length > 0))
                    {
                        List<AlarmClockSettings> allAlarmClockSettings = null;
                        var fwUserPassword = _serviceCredentials.Credentials.FwUserPassword;

                        var status = EvleviaFwManager.GetAllAlarmClockSettings(fwUserPassword, out allAlarmClockSettings);

                        if ((status != Status.Success) || (allAlarmClockSettings == null))
                        {
                            _logger.Error(string.Format(SupportInfo.GetAlarmClockSettingsWithError, status, status));

                            _severityStateBookkeeper.Set(MessagesId.AlarmClockApiFailure.ToString(), SeverityLevel.Warning);
                            _messages.AddMessage(HealthCenterImpl.ApplicationId, GlobalApplicationInfo.PcHealthAppName,
                                MessagesId.AlarmClockApiMissingWarning, MessagesId.AlarmClockApiFailure,
                                SeverityLevel.Warning, _severityStateBookkeeper.State);

                            throw new EVLEVIAException(MessagesId.AlarmClockGetFailure, status);
                        }

                        _severityStateBookkeeper.Set(MessagesId.AlarmClockApiFailure.ToString(), SeverityLevel.Off);

                        // Only ids up to MaxAlarmClockID are kept, the same range
                        // GetTasksWakeSettings produces, so both lists compared in
                        // VerifyAlarmClockSettings share one id range.
                        _alarmClockSettings = allAlarmClockSettings.Where(setting => setting.Id <= MaxAlarmClockID).ToList();

                        _refreshAlarmClockSettings = false;
                    }
                }
                return _alarmClockSettings;
            }
        }

        #region Machine Wake

        /// <summary>
        /// True when the current UTC time lies strictly between 0 and 300 seconds after an alarm
        /// time. Both each alarm's stored next time and that time one interval earlier are tested.
        /// Example: an alarm stored for 23:55 on the 5th with a 1-day interval also gives 23:55 on
        /// the 4th, so at 23:57 on the 4th the gap is 120 seconds and the result is true. An
        /// unreadable list with nothing cached gives false.
        /// </summary>
        private bool MachineWokeFromAlarmClock
        {
            get
            {
                if (SafeGetAlarmClockSettings == null)
                {
                    return false;
                }

                var customSettings = SafeGetAlarmClockSettings;
                var utcNow = DateTime.Now.ToUniversalTime();

                var datesToRun =
                    customSettings.SelectMany(
                        s => new[] { s.NextAlarmTime, s.NextAlarmTime.AddDays(-s.AlarmInterval.Days) })
                        .Select(s => utcNow.Subtract(s).TotalSeconds)
                        .Where(s => s > 0 && s < MinutesToWakeMachineBeforeFirstTask.TotalSeconds);

                return datesToRun.Count() > 0;
            }
        }

        /// <summary>
        /// Runs the full check only when the exact name is found in both _tasks and
        /// _data.TasksData. Its caller holds _syncObject.
        /// </summary>
        private void CheckTask(string name)
        {
            if (_stopping)
            {
                return;
            }

            var task = _tasks.Find(obj => obj.Name.Equals(name));
            var taskData = _data.TasksData.Find(obj => obj.Name.Equals(name));
            if (task != null && taskData != null)
            {
                CheckTask(taskData, task);
            }
        }
        #endregion

        /// <summary>
        /// Updates the task's alert keys and messages from its current state. A signature failure
        /// alerts once and ends the check. Otherwise the configuration warning and the success,
        /// unsuccessful, incomplete and failure alerts are set or cleared, in that order. The
        /// aggregate Info message is posted only when the overall severity changed, and every
        /// exception is logged rather than thrown.
        /// </summary>
        private void CheckTask(TaskData taskData, Task task)
        {
            try
            {
                if (task == null || taskData == null || _stopping)
                {
                    return;
                }

                // Captured first so the end of the method can tell whether any key change moved
                // the aggregate severity.
                SeverityLevel oldState = _severityStateBookkeeper.State;

                TaskStatus state = task.State;

                if (!task.CheckTaskSignature() && !_stopping)
                {
                    // Alerts only the first time: while the key is already Warning, repeated
                    // checks of a tampered task do nothing more. If SetAlarmClock throws, the
                    // message and key are skipped and the next check tries again.
                    if (_severityStateBookkeeper.Get(taskData.Name + MessagesId.TamperedTaskError) != SeverityLevel.Warning)
                    {
                        //a task might be fixed if its get tamper to True value
                        SetAlarmClock();
                        _messages.AddMessageWithSubEvent(HealthCenterImpl.ApplicationId, GlobalApplicationInfo.PcHealthAppName,
                            MessagesId.TamperedTaskError, MessagesId.Info, SeverityLevel.Warning,
                            _severityStateBookkeeper.State, taskData.Name, taskData.Name);
                        _severityStateBookkeeper.Set(taskData.Name + MessagesId.TamperedTaskError, SeverityLevel.Warning);
                    }
                    // Returns before the remaining checks, so the status alerts of a tampered task
                    // are not updated.
                    return;
                }
                else
                {
                    _severityStateBookkeeper.Set(taskData.Name + MessagesId.TamperedTaskError, SeverityLevel.Info);
                }
                // An inconsistent configuration recreates the task as disabled if it is missing,
                // with update watching stopped around that call. The critical warning with a
                // repair option is raised only once while the key stays Critical.
                if (task.IsConfigurationConsistent || _stopping)
                {
                    _severityStateBookkeeper.Set(taskData.Name + MessagesId.Warning, SeverityLevel.Info);
                    _messages.DeleteMessage(HealthCenterImpl.ApplicationId, MessagesId.Warning,
                        taskData.Name);
                }
                else
                {
                    task.StopWatchingForUpdates();
                    task.CreateAsDisabledIfTaskNotExist();
                    task.StartWatchingForUpdates();

                    if (_severityStateBookkeeper.Get(taskData.Name + MessagesId.Warning) != SeverityLevel.Critical)
                    {
                        _severityStateBookkeeper.Set(taskData.Name + MessagesId.Warning, SeverityLevel.Critical);
                        _messages.AddMessageWithRepairOption(HealthCenterImpl.ApplicationId, GlobalApplicationInfo.PcHealthAppName,
                           MessagesId.Warning, MessagesId.Error, SeverityLevel.Critical,
                           _severityStateBookkeeper.State, taskData.Name, MessagesId.RepairMissingTask, taskData.Name,
                           GlobalApplicationInfo.PcHealthAppName);
                    }
                }

                // check if the tasks succeeded
                if (state == TaskStatus.Success)
                {
                    // LastKnownSuccesfullRun only moves forward; an older run time leaves it
                    // unchanged.
                    if (task.LastTimeTaskRun > taskData.LastKnownSuccesfullRun)
                        taskData.LastKnownSuccesfullRun = task.LastTimeTaskRun;

                    _messages.DeleteMessage(HealthCenterImpl.ApplicationId, MessagesId.TaskError,
                        taskData.Name);
                    // A success resets the unsuccessful-warning time, the error-sent flag and all
                    // three ignore flags.
                    taskData.LastUnsucesfullWarning = DateTime.MinValue;
                    taskData.TaskFailedErrorMessageWasSent = false;
                    task.IgnoreFailure = false;
                    task.IgnoreIncomplete = false;
                    task.TaskData.IgnoreMisconfiguration = false;
                }

                // The incomplete warning is posted when the key is below Warning, or again when
                // the data's IgnoreIncomplete is set and TaskFailedAgain is true. IgnoreIncomplete
                // is then cleared.
                if (state == TaskStatus.Unsuccessful)
                {
                    if (_severityStateBookkeeper.Get(taskData.Name + "UnsuccesfullTask") < SeverityLevel.Warning
                        || (taskData.IgnoreIncomplete && task.TaskFailedAgain))
                    {
                        _severityStateBookkeeper.Set(taskData.Name + "UnsuccesfullTask", SeverityLevel.Warning);
                        _messages.AddMessageWithRepairOption(HealthCenterImpl.ApplicationId, GlobalApplicationInfo.PcHealthAppName,
                            MessagesId.IncompleteWarning, MessagesId.Info, SeverityLevel.Warning,
                            _severityStateBookkeeper.State, taskData.Name, MessagesId.RepairFailedTask,
                            taskData.Name);
                        task.IgnoreIncomplete = false;
                    }
                }

                // Any state that is not incomplete deletes that warning and resets its key to
                // Info.
                if (!task.IsIncomplete)
                {
                    _messages.DeleteMessage(HealthCenterImpl.ApplicationId, MessagesId.IncompleteWarning,
                             taskData.Name);
                    task.IgnoreIncomplete = false;

                    _severityStateBookkeeper.Set(taskData.Name + "UnsuccesfullTask", SeverityLevel.Info);
                }

                // send error message in case that the tasks did not succeed
                if ((task.TaskFailed) && !_stopping)
                {
                    _logger.Verbose($"Last time {task.Name} ran successfully: {taskData.LastKnownSuccesfullRun}.");
                    // LogErrorMessage decides whether this failure is reported now. When it is,
                    // the alert carries the time since the last success and the last error. The
                    // sent flag and a warning time one second in the future are then stored on the
                    // data.
                    if (task.LogErrorMessage)
                    {
                        _severityStateBookkeeper.Set(taskData.Name + "UnsuccesfullTaskPeriodAlert", SeverityLevel.Critical);
                        task.TaskData.IgnoreIncomplete = false;
                        task.TaskData.IgnoreFailure = false;
                        _messages.AddMessageWithRepairOption(HealthCenterImpl.ApplicationId, GlobalApplicationInfo.PcHealthAppName,
                            MessagesId.TaskError, MessagesId.UnsuccesfullTaskAlert, SeverityLevel.Critical,
                            _severityStateBookkeeper.State, taskData.Name, MessagesId.RepairFailedTask,
                            taskData.Name, task.TimeFromLastSuccesfullRun, task.LastError);
                        taskData.TaskFailedErrorMessageWasSent = true;
                        taskData.LastUnsucesfullWarning = DateTime.Now.AddSeconds(1);
                    }
                }
                else
                {
                    // When the task has not failed, or the service is stopping, the failure period
                    // alert drops to Info without deleting its message.
                    _severityStateBookkeeper.Set(taskData.Name + "UnsuccesfullTaskPeriodAlert", SeverityLevel.Info);
                }

                // A completed check clears any earlier cannot-schedule alert for the task.
                _severityStateBookkeeper.Set(taskData.Name + MessagesId.CannotScheduleTask, SeverityLevel.Info);

                if (oldState != _severityStateBookkeeper.State)
                {
                    _messages.AddMessage(HealthCenterImpl.ApplicationId, GlobalApplicationInfo.PcHealthAppName, MessagesId.Info,
                        MessagesId.Info, SeverityLevel.Off, _severityStateBookkeeper.State);
                }
            }

            catch (Exception e)
            {
                if (_stopping)
                {
                    _logger.Info("Exception while stopping -- ignore");
                }

                _logger.Error(e);
            }
        }

        #region IUnconfigure Members

        /// <summary>
        /// Disables every task and its alarms and removes the persisted data. It then reverts the
        /// power scheme, saves, and deletes the task folder. The status becomes Unsupported, which
        /// HealthCenterStart leaves in place.
        /// </summary>
        public void Unconfigure()
        {
            _data.ConfigurationStatus = TaskStatus.Unsupported;
            if (_tasks.Count > 0)
            {
                // Alarm ids are computed before the tasks are cleared, because
                // GetTasksWakeSettings reads _tasks. It returns a list, so the ids are still
                // available after the clear.
                var alarmClocksToDisable = GetTasksWakeSettings().Select(settings => settings.Id);
                foreach (var task in _tasks)
                {
                    task.TaskData.TaskFrequency = TaskFrequency.Disable;
                    task.ScheduleTask();
                    task.Dispose();
                }
                _tasks.Clear();
                DisableAlarmClockSettings(alarmClocksToDisable);
            }
            _data.TasksData.Clear();

            _powerManagement.ForceRevertPowerSchemeSettings();
 
            _serviceData.Save();
            RemoveTasksFolder(_logger);
        }

        /// <summary>
        /// Static check that runs without an instance. It returns false when the firmware status
        /// cannot be read or an exception occurs, and true when the firmware is configured.
        /// Otherwise it returns the result of removing the task folder.
        /// </summary>
        public static bool UnconfigureWhenMachineUnprovisioned()
        {
            EvleviaLogger _logger = EvleviaLogger.Instance;
            try
            {
                _logger.Init("SynoLorInstaller");
                _logger.Info("in UnconfigureWhenMachineUnprovisioned in PC health");
                // This initial value is overwritten through the out argument, and it is not looked
                // at when the status fails.
                bool FwConfigured = true;

                Status status = EvleviaFwManager.IsFwConfigured(out FwConfigured);
                if (status != Status.Success)
                    return false;

                if (FwConfigured == false)
                {
                    _logger.Info("in UnconfigureWhenMachineUnprovisioned in PC health  - FW is not configured ");
                    // remove all tasks.
                    // if it will not remove delete the folders
                    return RemoveTasksFolder(_logger);
                }
                return true;
            }
            catch (Exception ex)
            {
                _logger.Info("exception in UnconfigureWhenMachineUnprovisioned in PC Health r -ex = " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Connects to the Task Scheduler on the local machine with the current account. It deletes
        /// each task in a fixed folder and then the folder itself. A failing task delete is logged
        /// and skipped; any other failure is logged and returns false.
        /// </summary>
        static bool RemoveTasksFolder(ILogger logger)
        {
            logger.Info("RemoveTasksFolder removing tasks and folder ");
            try
            {
                ITaskService service = new TaskScheduler.TaskScheduler();
                service.Connect(null, null, null, null);
                ITaskFolder folder = service.GetFolder(@"\Intel(R) Small Business Advantage");

                foreach (IRegisteredTask task in folder.GetTasks(1))
                {
                    try
                    {
                        folder.DeleteTask(task.Name, 0);
                    }
                    catch (Exception ex)
                    {
                        logger.Info("exception in UnconfigureWhenMachineUnprovisioned in PC Health r -ex = " + ex.ToString());
                    }
                }
                ITaskFolder rootFolder = service.GetFolder(@"\");
                rootFolder.DeleteFolder("Intel(R) Small Business Advantage", 0);
            }
            catch (Exception ex)
            {
                logger.Info("exception in UnconfigureWhenMachineUnprovisioned in PC Health r -ex = " + ex.ToString());
                return false;
            }
            return true;
        }
        #endregion

        #region private methods

        /// <summary>
        /// Reads the full firmware alarm list directly, bypassing the cache, and disables only the
        /// requested ids that exist in it. Failures are logged, never thrown: a failed read
        /// disables nothing, and a failed disable moves on to the next id.
        /// </summary>
        private void DisableAlarmClockSettings(IEnumerable<int> alarmClocksToDisable)
        {
            var fwUserPassword = _serviceCredentials.Credentials.FwUserPassword;

            List<AlarmClockSettings> allAlarmClockSettings = null;
            var status = EvleviaFwManager.GetAllAlarmClockSettings(fwUserPassword, out allAlarmClockSettings);
            if (status != Status.Success)
            {
                _logger.Log(LoggingLevel.Error,
                    "Failed to disable alarm clocks: Failed to get all alarm clocks: {0}", status);
                return;
            }

            // only disable the ones that were previously set
            foreach (var alarmId in alarmClocksToDisable.Where(i1 => allAlarmClockSettings.Exists(alarmClockSettings => alarmClockSettings.Id == i1)))
            {
                status = EvleviaFwManager.DisableAlarmClockSettings(fwUserPassword, alarmId);
                if (status != Status.Success)
                {
                    _logger.Log(LoggingLevel.Error,
                        "Failed to disable alarm clock setting {0}: {1}", alarmId, status);
                }
            }
        }
        #endregion

        public SeverityLevel SeverityLevel => _severityStateBookkeeper.State;

        /// <summary>
        /// Builds a message from the raw fields with empty text and passes it on. applicationId
        /// must parse as a Guid, or the Guid constructor throws FormatException.
        /// </summary>
        public void IgnoreMessage(string applicationId, string applicationName, int applicationSeverityLevel, int eventId,
            int eventSeverityLevel, string eventTitle, string message, string eventSubId, bool ignore)
        {
            var msg = new EvleviaMessage
            {
                ApplicationName = applicationName,
                ApplicationId = new Guid(applicationId),
                EventTitle = eventTitle,
                Message = string.Empty,
                EventId = eventId,
                EventSeverityLevel = (SeverityLevel)eventSeverityLevel,
                ApplicationSeverityLevel = (SeverityLevel)applicationSeverityLevel,
                EventSubId = eventSubId
            };
            IgnoreMessage(msg, ignore);
        }

        /// <summary>
        /// Acts only on this application's Critical or Warning events. The event id maps to the
        /// same bookkeeper key that raised the alert. The ignore flag is set only when that key
        /// still holds the event's severity, so a request for an alert whose level has since
        /// changed leaves the key alone. Example: a Critical TaskError for a task named Backup maps
        /// to BackupUnsuccesfullTaskPeriodAlert, which CheckTask set to Critical, so that key is
        /// ignored.
        /// </summary>
        private void IgnoreMessage(EvleviaMessage evleviaMessage, bool ignore)
        {
            if (evleviaMessage.ApplicationId == ApplicationId)
            {
                SeverityLevel state = SeverityLevel.Off;
                if (evleviaMessage.EventSeverityLevel == SeverityLevel.Critical || evleviaMessage.EventSeverityLevel == SeverityLevel.Warning)
                {
                    string key = null;
                    switch ((MessagesId)evleviaMessage.EventId)
                    {
                        // TaskError, Warning and IncompleteWarning also set the matching per-task
                        // ignore flag before the key is chosen.
                        case MessagesId.TaskError:
                            IgnoreTaskState(evleviaMessage.EventSubId, ignore, TaskStatus.Failure);
                            key = evleviaMessage.EventSubId + "UnsuccesfullTaskPeriodAlert";
                            break;
                        case MessagesId.PowerSchedulerInstallFailure:
                            key = MessagesId.PowerSchedulerInstallFailure.ToString();
                            break;
                        case MessagesId.TamperedTaskError:
                            key = evleviaMessage.EventSubId + MessagesId.TamperedTaskError;
                            break;
                        case MessagesId.CannotScheduleTask:
                            key = evleviaMessage.EventSubId + MessagesId.CannotScheduleTask;
                            break;
                        case MessagesId.Warning:
                            IgnoreTaskState(evleviaMessage.EventSubId, ignore, TaskStatus.NotConfigured);
                            key = evleviaMessage.EventSubId + MessagesId.Warning;
                            break;
                        case MessagesId.IncompleteWarning:
                            IgnoreTaskState(evleviaMessage.EventSubId, ignore, TaskStatus.Unsuccessful);
                            key = evleviaMessage.EventSubId + "UnsuccesfullTask";
                            break;
                        case MessagesId.AlarmClockApiFailure:
                        case MessagesId.AlarmClockApiMissingWarning:
                            key = MessagesId.AlarmClockApiFailure.ToString();
                            break;
                        case MessagesId.StaleAlarmClockWarning:
                            key = string.Format(LocalizedMessages.GetMessage(MessagesId.AlarmClockStaleWarning),
                                    GlobalApplicationInfo.PcHealthAppName);
                            break;
                    }
                    // An unlisted event id leaves key null, so nothing changes and no message is
                    // posted.
                    if (key != null)
                    {
                        state = _severityStateBookkeeper.Get(key);
                        if (state == evleviaMessage.EventSeverityLevel)
                        {
                            _severityStateBookkeeper.Ignore(key, ignore);
                        }
                        _messages.AddMessage(HealthCenterImpl.ApplicationId, GlobalApplicationInfo.PcHealthAppName, MessagesId.Info,
                            MessagesId.Info, SeverityLevel.Off, _severityStateBookkeeper.State);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the task's ignore flag for the given status. Service data is saved even when no
        /// task has that name.
        /// </summary>
        private void IgnoreTaskState(string taskName, bool ignore, TaskStatus status)
        {
            var task = _tasks.FirstOrDefault(task1 => task1.Name == taskName);
            if (task != null)
            {
                if (status == TaskStatus.NotConfigured)
                {
                    task.TaskData.IgnoreMisconfiguration = ignore;
                }
                if (status == TaskStatus.Failure)
                {
                    task.IgnoreFailure = ignore;
                }
                if (status == TaskStatus.Unsuccessful)
                {
                    task.IgnoreIncomplete = ignore;
                }
            }
            _serviceData.Save();
        }

        /// <summary>
        /// Handles the repair option of the three task alerts under a RevertToSelfContext; other
        /// event ids do nothing. A task found by name is rescheduled from its own data only if its
        /// configuration is inconsistent. A failure there posts a warning and the repair continues.
        /// For TaskError and IncompleteWarning the task is also run again.
        /// </summary>
        public void Repair(MessagesId eventid, string eventSubId)
        {
            Task task;
            using (var context = new RevertToSelfContext())
            {
                _logger.Verbose("Repairing task...");
                switch (eventid)
                {
                    case MessagesId.Warning:
                    case MessagesId.TaskError:
                    case MessagesId.IncompleteWarning:
                        task = _tasks.FirstOrDefault(task1 => task1.Name == eventSubId);
                        if (task == null)
                        {
                            return;
                        }
                        try
                        {
                            if (!task.IsConfigurationConsistent)
                            {
                                ScheduleTask(task.TaskData);
                            }
                        }
                        catch (Exception e)
                        {
                            _logger.Error("Failed to reschedule task");
                            _logger.Error(e);
                            _messages.AddMessage(HealthCenterImpl.ApplicationId,
                                GlobalApplicationInfo.PcHealthAppName,
                                MessagesId.RepairTaskFailed, MessagesId.PCHRepairRescheduleFailure,
                                SeverityLevel.Warning,
                                _severityStateBookkeeper.State, eventSubId);
                        }

                        if (eventid == MessagesId.TaskError || eventid == MessagesId.IncompleteWarning)
                        {
                            _logger.Verbose(string.Format("Rerunning task {0}", task.Name));
                            if (!task.Run())
                            {
                                _messages.AddMessage(HealthCenterImpl.ApplicationId, GlobalApplicationInfo.PcHealthAppName,
                                   MessagesId.RepairTaskFailed, MessagesId.RepairTaskFailed_Run, SeverityLevel.Warning,
                                   _severityStateBookkeeper.State, eventSubId);
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Disables every task whose data Guid equals the given string exactly; ScheduleTask with a
        /// Disable frequency removes each one. The first failure ends the loop and is logged, and
        /// the Info message is then skipped.
        /// </summary>
        public void UnregisterIsvApplication(string appGuidPass)
        {
            try
            {
                // ToList takes a copy first, because ScheduleTask with Disable removes entries
                // from _tasks during the loop.
                foreach (var taskData in _tasks.Where(tmpTask => tmpTask.TaskData.Guid == appGuidPass)
                    .Select(task => task.TaskData).ToList())
                {
                    taskData.TaskFrequency = TaskFrequency.Disable;
                    ScheduleTask(taskData);
                }

                _messages.AddMessage(HealthCenterImpl.ApplicationId, GlobalApplicationInfo.PcHealthAppName,
                   MessagesId.Info, MessagesId.Info, SeverityLevel.Off, _severityStateBookkeeper.State);
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to unregister isv health center task");
                _logger.Error(ex);
            }
        }
        public void RegisterIsvApplication(Guid guid)
        {
            SetIsvTasksToRun(guid);
            _messages.AddMessage(HealthCenterImpl.ApplicationId, GlobalApplicationInfo.PcHealthAppName,
                    MessagesId.Info, MessagesId.Info, SeverityLevel.Off, _severityStateBookkeeper.State);
        }


        /// <summary>
        /// Replaces a registration by removing the app's tasks and scheduling them again from
        /// _isvHealthCenterData. An appGuid that is not a valid Guid throws only after the removal.
        /// </summary>
        public void UpdateIsvRegistration(string appGuid)
        {
            UnregisterIsvApplication(appGuid);
            RegisterIsvApplication(new Guid(appGuid));
        }

        /// <summary>
        /// Creates one task for each ISV entry with this Guid, using DayOfWeek Monday and the hour
        /// of the first selected task, and schedules each task under the lock. If no task is
        /// selected, nothing is scheduled. The first failing task stops the rest and is logged.
        /// </summary>
        private void SetIsvTasksToRun(Guid guid)
        {
            IEnumerable<TaskData> tasksData = null;

            lock (_syncObject)
            {
                try
                {
                    var timeOfDay = GetScheduleTimeOfDay();
                    if (timeOfDay == -1)
                    {
                        return;
                    }
                    // The query is lazy and runs once, in the foreach below. Each ScheduleTask
                    // call re-enters the lock already held here.
                    tasksData = _isvHealthCenterData.TasksData
                                .Where(task => task.Guid == guid.ToString())
                                .Select(task => new TaskData
                                {
                                    Guid = guid.ToString(),
                                    Name = task.Name,
                                    TaskType = TaskType.ISV,
                                    TaskFrequency = (TaskFrequency)task.TaskFrequency,
                                    IsSelected = true,
                                    ExecutionCommandArguments = task.ExecutionCommandArguments,
                                    ExecutionCommand = task.ExecutionCommandPath,
                                    DayOfWeek = DayOfWeek.Monday,
                                    TimeOfDay = TimeSpan.FromHours(timeOfDay)
                                });

                    foreach (var taskData in tasksData)
                    {
                        ScheduleTask(taskData);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error("an error occur while trying to set isv tasks to run.");
                    _logger.Error(ex);
                }
            }
        }
        /// <summary>
        /// Returns the whole hour of the first selected task's time of day, or -1 when no task is
        /// selected. Example: 02:30 gives 2, so ISV tasks are set for 02:00.
        /// </summary>
        private int GetScheduleTimeOfDay()
        {
            var task = _tasks.Where(t => t.IsSelected).FirstOrDefault();
            if (task == null)
            {
                return -1;
            }
            return task.TimeOfDay.Hours;
        }

        public Guid ApplicationId => HealthCenterImpl.ApplicationId;
        #region IDisposable Members

        /// <summary>
        /// Disposes every task object but leaves them in _tasks.
        /// </summary>
        public void Dispose()
        {
            foreach (var task in _tasks)
            {
                task.Dispose();
            }
        }

        #endregion
    }
}
