/*
 * Exposes the backup-and-recover feature to the service host and Health Center, and runs a state
 * machine of BackupRecoverStateBase objects that react to the Windows backup scheduled task. All
 * dependencies go into one BackupRecoverContext that every state object shares, so the
 * scheduled-task wrapper, the persisted data and the severity bookkeeping survive state switches.
 * BackupRecoverStart builds the state that matches the persisted configuration state. When a state
 * changes the configuration it raises its event, and the handler here builds and starts the next
 * state. Commands such as ConfigureState, StartFileHistory and CreatePartition only request a
 * transition, and the read-only properties fall back to defaults when no task exists yet.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using Intel.EVLEVIA.BackupRecover.Common;
using Intel.EVLEVIA.Common;
using Intel.EVLEVIA.Common.Contracts;
using Intel.EVLEVIA.ConfigurationData;
using Intel.EVLEVIA.PCHealthCenter.Common;
using Intel.EVLEVIA.PCHealthCenter.Service;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.ServiceManager.Common.Contracts;
using Intel.EVLEVIA.Utils;
using TaskStatus = Intel.EVLEVIA.PCHealthCenter.Common.TaskStatus;

namespace Intel.EVLEVIA.BackupRecover.Service
{
    [Export(typeof(IWmiProvider))]
    [Export(typeof(IUnconfigure))]
    [Export(typeof(IBackupRecover))]
    [Export(typeof(IApplication))]
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Reviewed. Suppression is OK here.")]
    public class BackupRecover : WmiProviderBase, IApplication, IUnconfigure, IBackupRecover
    {
        /// <summary>
        /// Shared with every state object built from it; states create and read
        /// WindowsBackupRestoreTask through it and persist Data through ServiceData.
        /// </summary>
        private readonly BackupRecoverContext _context;

        /// <summary>
        /// Current state; stays null until BackupRecoverStart runs on a configured service, so
        /// members that call into it need that to have happened first.
        /// </summary>
        private BackupRecoverStateBase _backupRecoverState;

        [ImportingConstructor]
        public BackupRecover(BackupRecoverData data,
                             IMessages messages,
                             ILogger logger,
                             IServiceCredentials serviceCredentials,
                             IServiceData serviceData,
                             IHealthCenter healthCenter)
        {
            // WindowsBackupRestoreTask is left null here; the first state constructor creates it.
            _context = new BackupRecoverContext { Data = data, Messages = messages, Logger = logger, ServiceCredentials = serviceCredentials, ServiceData = serviceData, HealthCenter = healthCenter, SeverityStateBookkeeper = new SeverityStateBookkeeper<string>() };
        }

        public void BackupRecoverStart()
        {
            // An unconfigured service builds no state, so _backupRecoverState stays null and the
            // null check in BackupRecoverStop covers that case.
            if (!_context.ServiceCredentials.ServiceConfigured)
            {
                return;
            }

            BackupRecoverStateBackupRecoverStateChanged();
        }

        /// <summary>
        /// Serves both as the first start and as the handler for BackupRecoverStateChanged. The
        /// state raising the event has already saved the new configuration state, so the factory
        /// builds the matching class, which gets the same handler and is started. Example:
        /// BackupRecoverStateHasPartition sees the task enabled, saves ConfiguredInTheOffice and
        /// raises the event; this method then builds and starts
        /// BackupRecoverStateConfiguredInTheOffice.
        /// </summary>
        private void BackupRecoverStateBackupRecoverStateChanged()
        {
            _backupRecoverState = BackupRecoverStateFactory.GetBackupRecoverState(_context);
            _backupRecoverState.BackupRecoverStateChanged += BackupRecoverStateBackupRecoverStateChanged;
            _backupRecoverState.Start();
        }

        /// <summary>
        /// Reads and writes the persisted value directly; setting it neither saves nor switches the
        /// running state object.
        /// </summary>
        public BackupRecoverConfigurationState State
        {
            get
            {
                return _context.Data.BackupRecoverConfigurationState;
            }

            set
            {
                _context.Data.BackupRecoverConfigurationState = value;
            }
        }

        /// <summary>
        /// Returns the newest matching File History event time for the given user SID, or
        /// DateTime.MinValue when there is none.
        /// </summary>
        public DateTime GetLastTimeFileHistoryRun(string sid)
        {
            return FileHistoryInformation.LastEventLogEntry(sid);
        }

        public DateTime LastTimeTaskRun
        {
            get
            {
                // DateTime.MinValue means never run. It is returned when no task exists yet, or
                // when the last run is not later than the scheduling-setting date, so a run
                // recorded at exactly that date also counts as none.
                return _context.WindowsBackupRestoreTask == null || _context.WindowsBackupRestoreTask.LastTimeTaskRun.CompareTo(_context.WindowsBackupRestoreTask.TaskSchedulingSettingDate) <= 0 ? DateTime.MinValue : _context.WindowsBackupRestoreTask.LastTimeTaskRun;
            }
        }

        public TaskStatus Status
        {
            get
            {
                // A missing task object is reported as TaskDisabled rather than causing a null
                // dereference.
                return _context.WindowsBackupRestoreTask == null ? TaskStatus.TaskDisabled : _context.WindowsBackupRestoreTask.State;
            }
        }

        public DateTime NextTimeScheduled
        {
            get
            {
                return _context.WindowsBackupRestoreTask == null ? DateTime.MinValue : _context.WindowsBackupRestoreTask.NextTimeScheduled;
            }
        }

        public WindowsTaskSchedulerTask.ScheduledData ScheduledData
        {
            get
            {
                // Falls back to a default ScheduledData instance, not null, when no task exists.
                return _context.WindowsBackupRestoreTask == null ? new WindowsTaskSchedulerTask.ScheduledData() : _context.WindowsBackupRestoreTask.ScheduledTaskData;
            }
        }

        public string WindowsBackupTarget
        {
            get
            {
                // Any failure reading the settings is logged and turned into an empty string, so
                // callers never see the exception.
                try
                {
                    return WindowsBackupSettings.PresentableName;
                }
                catch (Exception e)
                {
                    _context.Logger.Error(e);
                }

                return string.Empty;
            }
        }

        public string ExternalBackupTarget
        {
            get
            {
                // Always null, unlike WindowsBackupTarget, which returns an empty string on
                // failure.
                return null;
            }
        }

        public BackupPartitionInfo BackupPartitionInfo
        {
            get
            {
                // Each read builds a new HardDiskInfo and rescans all drives.
                var diskInfo = new HardDiskInfo();

                // The size is a percentage of the summed size of ready fixed drives. Example: 500
                // GB total with a ratio of 10 gives 50 GB; if the largest free NTFS space is only
                // 40 GB, the size becomes 0.
                var partitionSize = (long)(diskInfo.TotalSize * BackupPartitionInfo.NewPartitionSizeRatio / 100);
                if (partitionSize > diskInfo.MaxFreeSpaceOnPartition)
                {
                    // We can not create the required size of partition.
                    partitionSize = 0;
                }

                // DriveLetter is the partition persisted by an earlier CreatePartition;
                // CandidateDriveLetter is the first unused letter found by this scan.
                return new BackupPartitionInfo
                {
                    DriveLetter = _context.Data.BackupPartition,
                    CandidateDriveLetter = diskInfo.NewPartitionDriveLetterCandidate,
                    Size = partitionSize
                };
            }
        }

        /// <summary>
        /// Needs a running state; the change is saved and the event rebuilds the state as
        /// ConfiguredInTheOffice.
        /// </summary>
        public void ConfigureState()
        {
            _backupRecoverState.BackupRecoverStateChange(BackupRecoverConfigurationState.ConfiguredInTheOffice);
        }

        /// <summary>
        /// Moves to the File History state through the same save-and-rebuild path.
        /// </summary>
        public void StartFileHistory()
        {
            _backupRecoverState.BackupRecoverStateChange(BackupRecoverConfigurationState.ConfiguredFileHistory);
        }

        public void CreatePartition()
        {
            // BackupPartitionInfo is read twice here, and each read rescans the disks. The
            // returned letter is stored before the state change, so the Save inside
            // BackupRecoverStateChange persists it.
            _context.Data.BackupPartition = new PartitionManager().CreatePartition(BackupPartitionInfo.Size, BackupPartitionInfo.NewPartitionLabelName);
            _backupRecoverState.BackupRecoverStateChange(BackupRecoverConfigurationState.HasPartition);
        }

        public void BackupRecoverStop()
        {
            _context.Logger.Verbose("BackupRecoverService Stopping");
            // Null when the service was never configured.
            if (_backupRecoverState != null)
            {
                _backupRecoverState.Stop();
            }

            _context.Logger.Verbose("BackupRecoverService Stopped");
        }

        public void Configure()
        {
            // May do nothing if the service is still unconfigured; Health Center is asked to
            // refresh either way.
            BackupRecoverStart();

            // refresh health center
            _context.Messages.AddMessage(HealthCenterImpl.ApplicationId, MessagesId.Refresh, MessagesId.None, MessagesId.None, SeverityLevel.None, _context.SeverityStateBookkeeper.State);
        }

        public void Unconfigure()
        {
            // Only a registered task needs its Health Center entry turned off.
            if (_context.Data.TaskRegistered)
            {
                _backupRecoverState.UnregisterHealthCenterTask();
            }

            // Detached first, so the move to NotConfigured below is saved without building and
            // starting a new state object.
            _backupRecoverState.BackupRecoverStateChanged -= BackupRecoverStateBackupRecoverStateChanged;

            _backupRecoverState.BackupRecoverStateChange(BackupRecoverConfigurationState.NotConfigured);

            _context.ServiceData.Save();
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Reviewed. Suppression is OK here.")]
        public void IgnoreMessage(string applicationId, string applicationName, int applicationSeverityLevel, int eventId, int eventSeverityLevel, string eventTitle, string message, string eventSubId, bool ignore)
        {
            // The string id must be a valid Guid or the Guid constructor throws; the integers are
            // cast to SeverityLevel without range checks.
            IgnoreMessage(new EvleviaMessage { ApplicationName = applicationName, ApplicationId = new Guid(applicationId), EventTitle = eventTitle,
                                           Message = string.Empty, EventId = eventId, EventSeverityLevel = (SeverityLevel)eventSeverityLevel,
                                           ApplicationSeverityLevel = (SeverityLevel)applicationSeverityLevel }, ignore);
        }

        public void Repair(MessagesId eventid, string eventSubId)
        {
        }

        public void UnregisterIsvApplication(string appGuidPass)
        {
        }

        public override string Name
        {
            get
            {
                return LocalizedMessages.GetMessage(MessagesId.Name);
            }
        }

        public SeverityLevel SeverityLevel
        {
            get
            {
                return _context.SeverityStateBookkeeper.State;
            }
        }

        /// <summary>
        /// Acts only on messages for this application with Critical or Warning severity whose event
        /// id maps to a bookkeeper key; all others are dropped silently.
        /// </summary>
        private void IgnoreMessage(EvleviaMessage evleviaMessage, bool ignore)
        {
            if (evleviaMessage.ApplicationId != BackupRecoverImpl.ApplicationId)
            {
                return;
            }

            if (evleviaMessage.EventSeverityLevel == SeverityLevel.Critical || evleviaMessage.EventSeverityLevel == SeverityLevel.Warning)
            {
                string key = null;

                switch ((MessagesId)evleviaMessage.EventId)
                {
                    // The warning posted by BackupRecoverStateConfiguredOutsideTheOffice is stored
                    // under the EvleviaError key, so this is the one event that can be ignored.
                    case MessagesId.NoTimeMachineTargetDetected:
                        key = MessagesId.EvleviaError.ToString();
                        break;
                }

                if (key != null)
                {
                    var severity = _context.SeverityStateBookkeeper.Get(key);
                    // The ignore flag is applied only if the stored severity still equals the
                    // event's severity, so ignoring an old warning cannot hide a key whose level
                    // has since changed; Health Center is refreshed either way.
                    if (severity == evleviaMessage.EventSeverityLevel)
                    {
                        _context.SeverityStateBookkeeper.Ignore(key, ignore);
                    }

                    _context.Messages.AddMessage(HealthCenterImpl.ApplicationId, MessagesId.Refresh, MessagesId.None, MessagesId.None, SeverityLevel.None, _context.SeverityStateBookkeeper.State);
                }
            }
        }

        /// <summary>
        /// The same id that IgnoreMessage compares incoming messages against.
        /// </summary>
        public Guid ApplicationId
        {
            get { return StaticApplicationId; }
        }

        public static Guid StaticApplicationId
        {
            get
            {
                return BackupRecoverImpl.ApplicationId;
            }
        }
    }
}
