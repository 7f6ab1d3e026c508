/*
 * Base of the backup-and-recover state machine; each subclass decides in
 * WindowsBackupRestoreTaskUpdate how to react when the Windows backup scheduled task changes. The
 * constructor makes sure the shared task wrapper exists. Start subscribes to the wrapper's
 * updates, watches the File History log on Windows 8.1 and later, and posts a Start message. A
 * subclass moves to another state through BackupRecoverStateChange, which saves the new state,
 * unsubscribes and raises BackupRecoverStateChanged so BackupRecover can build the next object.
 * The helpers keep the matching Health Center task in step with the Windows task and record its
 * registration in the persisted data.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using Intel.EVLEVIA.BackupRecover.Common;
using Intel.EVLEVIA.PCHealthCenter.Common;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.BackupRecover.Service
{
    internal abstract class BackupRecoverStateBase : IDisposable
    {
        /// <summary>
        /// Static, so one lock is shared by every state instance; it guards creation and disposal
        /// of the event-log watcher.
        /// </summary>
        private static readonly object Locker = new object();

        private const string FileHistoryLogSource = "Microsoft-Windows-FileHistory-Core/WHC";

        /// <summary>
        /// Template for the Health Center task: weekly and unselected until SetHealthCenterTaskData
        /// copies the real schedule into it.
        /// </summary>
        private readonly TaskData _taskData = new TaskData { Name = LocalizedMessages.GetMessage(MessagesId.WindowsBackupSchedulingTitle), TaskType = TaskType.WindowsBackupRestore, TaskFrequency = TaskFrequency.Weekly , IsSelected = false };

        private BackupRecoverStateChanged _backupRecoverStateChanged;

        private WindowsEventLogWatcher _windowsEventLogWatcher;

        protected abstract void WindowsBackupRestoreTaskUpdate(string name);
        private bool _disposed;

        protected BackupRecoverStateBase(BackupRecoverContext context)
        {
            Context = context;

            if (Context.WindowsBackupRestoreTask == null)
            {
                // Created only when missing, so a later state reuses this wrapper instead of
                // creating a second one.
                Context.WindowsBackupRestoreTask = new WindowsBackupRestoreTask(_taskData, Context.Logger);
                Context.WindowsBackupRestoreTask.CreateAsDisabledIfTaskNotExist();
            }
        }

        ~BackupRecoverStateBase()
        {
            Dispose(false);
        }

        public virtual void Start()
        {
            Context.WindowsBackupRestoreTask.TaskUpdateEvent += WindowsBackupRestoreTaskUpdate;
            Context.WindowsBackupRestoreTask.StartWatchingForUpdates();

            // The File History watch is set up only on Windows 8.1 or later.
            if (WindowsVersion.Version >= Utils.Version.Windows81)
            {
                StartWatchingForFileHistoryUpdates();
            }

            // Posted on every start, so listeners receive the current severity state.
            Context.Messages.AddMessage(BackupRecoverImpl.ApplicationId, MessagesId.Start, MessagesId.None, SeverityLevel.Info, Context.SeverityStateBookkeeper.State);
        }

        public virtual void Stop()
        {
            Context.WindowsBackupRestoreTask.TaskUpdateEvent -= WindowsBackupRestoreTaskUpdate;
            Context.WindowsBackupRestoreTask.Dispose();
        }

        public event BackupRecoverStateChanged BackupRecoverStateChanged
        {
            // Lock-free add: the handler is combined with the current delegate and published with
            // CompareExchange, and the loop retries if another thread replaced the delegate
            // between the read and the exchange.
            add
            {
                BackupRecoverStateChanged initialHandler;
                BackupRecoverStateChanged currentHandler = _backupRecoverStateChanged;

                do
                {
                    initialHandler = currentHandler;
                    var newHandler = (BackupRecoverStateChanged)Delegate.Combine(initialHandler, value);
                    currentHandler = Interlocked.CompareExchange(ref _backupRecoverStateChanged, newHandler, initialHandler);
                }
                while (currentHandler != initialHandler);
            }

            // The same retry loop handles removal; removing a handler that was never added leaves
            // the delegate unchanged.
            remove
            {
                BackupRecoverStateChanged initialHandler;
                BackupRecoverStateChanged currentHandler = _backupRecoverStateChanged;

                do
                {
                    initialHandler = currentHandler;
                    var newHandler = (BackupRecoverStateChanged)Delegate.Remove(initialHandler, value); 
                    currentHandler = Interlocked.CompareExchange(ref _backupRecoverStateChanged, newHandler, initialHandler);
                }
                while (currentHandler != initialHandler);
            }
        }

        public virtual void BackupRecoverStateChange(BackupRecoverConfigurationState state)
        {
            // Saved before the event fires, because the handler builds the next state from
            // Data.BackupRecoverConfigurationState.
            Context.Data.BackupRecoverConfigurationState = state;
            Context.ServiceData.Save();
            // Unsubscribes this object so it stops reacting to task updates once a new state has
            // taken over.
            Context.WindowsBackupRestoreTask.TaskUpdateEvent -= WindowsBackupRestoreTaskUpdate;

            // Copied to a local, so a concurrent removal cannot null the field between the check
            // and the call.
            var handler = _backupRecoverStateChanged;
            if (handler != null)
            {
                handler();
            }
        }

        /// <summary>
        /// Turns the Health Center entry off only if the user has not selected it, and in every
        /// case marks the task unregistered and saves.
        /// </summary>
        public void UnregisterHealthCenterTask()
        {
            var whbrTask = GetHealthCenterTask();
            if (whbrTask != null && !whbrTask.IsSelected)
            {
                // The current user hasn't selected the task. Update the task to be off and notify the user if he enters Health Center.
                var td = GetHealthCenterTask().TaskData;
                td.TaskFrequency = TaskFrequency.Disable;
                Context.HealthCenter.ScheduleTask(td);
            }

            Context.Data.TaskRegistered = false;
            Context.ServiceData.Save();
        }

        /// <summary>
        /// Only an explicit Dispose releases the watcher; the finalizer path just marks the object
        /// disposed, and repeat calls do nothing.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            lock (Locker)
            {
                if (!_disposed)
                {
                    if (disposing)
                    {
                        if (_windowsEventLogWatcher != null)
                        {
                            _windowsEventLogWatcher.Dispose();
                            _windowsEventLogWatcher = null;
                        }
                    }

                    _disposed = true;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected BackupRecoverContext Context { get; private set; }

        /// <summary>
        /// With no Health Center task yet, one is registered from the Windows task unless it is
        /// already marked registered. With an existing task whose configuration is inconsistent, an
        /// unselected task is overwritten from the Windows schedule and a selected one is
        /// rescheduled as it stands. Only the existing-task branch marks the task registered,
        /// resets the EvleviaError severity to Info (clearing the warning set outside the office)
        /// and posts a Start message.
        /// </summary>
        protected void SetOrCheckHealthCenterTask()
        {
            var whbrTask = GetHealthCenterTask();

            if (whbrTask == null)
            {
                if (!Context.Data.TaskRegistered)
                {
                    SetHealthCenterTaskData();
                }
            }
            else
            {
                if (!whbrTask.IsConfigurationReallyConsistent)
                {
                    // Updating that it the tasks wasn't initialized yet
                    TasksFactory.GetTask(_taskData, Context.Logger);

                    if (!whbrTask.IsSelected)
                    {
                        // The current user hasn't selected the task. Update the task to be off and notify the user if he enters Health Center.
                        SetHealthCenterTaskData();
                    }
                    else
                    {
                        Context.HealthCenter.ScheduleTask(whbrTask.TaskData);
                    }
                }

                Context.Data.TaskRegistered = true;
                Context.ServiceData.Save();

                Context.SeverityStateBookkeeper.Set(MessagesId.EvleviaError.ToString(), SeverityLevel.Info);
                Context.Messages.AddMessage(BackupRecoverImpl.ApplicationId, MessagesId.Start, MessagesId.None, SeverityLevel.Info, Context.SeverityStateBookkeeper.State);
            }
        }

        /// <summary>
        /// Registers nothing while the Windows task is disabled, and leaves TaskRegistered
        /// unchanged.
        /// </summary>
        private void SetHealthCenterTaskData()
        {
            var tempTask = (WindowsBackupRestoreTask)TasksFactory.GetTask(_taskData, Context.Logger);
            
            if (tempTask.Enabled)
            {
                // The schedule task was changed: Currently It has no UI in Health Center because we don't have UI after the user selects the HealthCenter
                _taskData.TimeOfDay = TimeSpan.FromHours(tempTask.ScheduledTaskData.ScheduledTimeOfDay);
                _taskData.DayOfWeek = tempTask.ScheduledTaskData.ScheduledDayOfWeek;
                _taskData.TaskFrequency = tempTask.ScheduledTaskData.ScheduledInterval;

                Context.HealthCenter.ScheduleTask(_taskData);
                Context.Data.TaskRegistered = true;
                Context.ServiceData.Save();
            }
        }
        
        protected WindowsBackupRestoreTask GetHealthCenterTask()
        {
            // Returns null when no Health Center task has the WindowsBackupRestore type or the
            // match is not a WindowsBackupRestoreTask.
            return Context.HealthCenter.EnumerateTasks().Find(task => task.TaskType == TaskType.WindowsBackupRestore) as WindowsBackupRestoreTask;
        }

        /// <summary>
        /// Creates the watcher at most once per state object; each event the watcher reports posts
        /// a Start message with the current severity state.
        /// </summary>
        public void StartWatchingForFileHistoryUpdates()
        {
            lock (Locker)
            {
                if (_windowsEventLogWatcher == null)
                {
                    _windowsEventLogWatcher = new WindowsEventLogWatcher();
                    _windowsEventLogWatcher.StartWatchingForUpdates(FileHistoryLogSource, null, (sender, args) =>
                        {
                            Context.Messages.AddMessage(BackupRecoverImpl.ApplicationId, MessagesId.Start, MessagesId.None, SeverityLevel.Info, Context.SeverityStateBookkeeper.State);
                        });
                }
            }
        }
    }
}
