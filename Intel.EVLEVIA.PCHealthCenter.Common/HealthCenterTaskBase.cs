using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Intel.EVLEVIA.Utils;
using Microsoft.Win32;
using TaskScheduler;

namespace Intel.EVLEVIA.PCHealthCenter.Common
{
    public delegate void TaskUpdateEventHandler(string name);

    /// <summary>
    /// One task of the health center as the Task Scheduler keeps it: its state and run times as the
    /// scheduler reports them, a signature of the program it runs (a changed program is tampering),
    /// and a watch that raises TaskUpdateEvent when the scheduler's view of the task changes.
    /// </summary>
    public abstract class HealthCenterTaskBase : IDisposable
    {
        /// <summary>
        /// The signatures are kept by task name outside the task's data, so a task that is
        /// scheduled again keeps the signature recorded when it was created.
        /// </summary>
        private const string SignaturesKey = @"Software\Intel\EVLEVIA\HealthCenter\TaskSignatures";
        /// <summary>
        /// The scheduler raises no events here: the watch reads the task this often.
        /// </summary>
        private const int WatchIntervalMilliseconds = 2000;
        /// <summary>
        /// A run this late after its due time counts as missed.
        /// </summary>
        private static readonly TimeSpan MissedRunGrace = TimeSpan.FromMinutes(1);

        protected readonly ILogger Logger;
        private readonly object _watchLock = new object();
        private Timer _watchTimer;
        private bool _watchingUpdates;
        private bool _watchingDefinition;
        private string _runState;
        private string _definition;

        protected HealthCenterTaskBase(TaskData taskData, ILogger logger)
        {
            TaskData = taskData;
            Logger = logger;
        }

        public event TaskUpdateEventHandler TaskUpdateEvent;

        public TaskData TaskData { get; private set; }

        public string Name => TaskData.Name;

        public TaskType TaskType => TaskData.TaskType;

        public bool IsSelected => TaskData.IsSelected;

        public TimeSpan TimeOfDay => TaskData.TimeOfDay;

        public DateTime TaskSchedulingSettingDate
        {
            get { return TaskData.TaskSchedulingSettingDate; }
            set { TaskData.TaskSchedulingSettingDate = value; }
        }

        public bool IgnoreFailure
        {
            get { return TaskData.IgnoreFailure; }
            set { TaskData.IgnoreFailure = value; }
        }

        public bool IgnoreIncomplete
        {
            get { return TaskData.IgnoreIncomplete; }
            set { TaskData.IgnoreIncomplete = value; }
        }

        /// <summary>
        /// The values the health center last announced for this task.
        /// </summary>
        public DateTime ReportedNextTimeScheduled { get; set; }
        public DateTime ReportedLastTimeTaskRun { get; set; }
        public TaskStatus ReportedState { get; set; }

        /// <summary>
        /// The task's path in the scheduler.
        /// </summary>
        protected abstract string TaskPath { get; }

        /// <summary>
        /// Writes the task to the scheduler as its data says.
        /// </summary>
        public abstract void ScheduleTask();

        /// <summary>
        /// Puts a disabled task in the scheduler where it has none, so a repair can schedule it.
        /// </summary>
        public abstract void CreateAsDisabledIfTaskNotExist();

        /// <summary>
        /// The scheduler holds the task as its data says: enabled as wanted, on the wanted schedule
        /// and running the wanted program.
        /// </summary>
        public abstract bool IsConfigurationConsistent { get; }

        /// <summary>
        /// Days between the next run and the one after it; 0 without a next run.
        /// </summary>
        public abstract int NextScheduleInterval { get; }

        /// <summary>
        /// The latest run that the task's schedule called for at or before <paramref name="now"/>.
        /// </summary>
        protected abstract DateTime? LastDueRun(DateTime now);

        public bool IsConfigurationReallyConsistent => IsConfigurationConsistent && CheckTaskSignature();

        public bool Enabled => RegisteredTask?.Enabled ?? false;

        public bool Running => State == TaskStatus.Running;

        public DateTime LastTimeTaskRun => RunTime(RegisteredTask?.LastRunTime);

        public DateTime NextTimeScheduled => RunTime(RegisteredTask?.NextRunTime);

        /// <summary>
        /// CannotConfigure when the scheduler can't be read, NotConfigured when it has no such
        /// task, then Disabled, Running, Failure (the last run gave an error), Unsuccessful (a due
        /// run was missed since the last run and since the task was scheduled), Success (the last
        /// run went well) or Configured (not run yet).
        /// </summary>
        public TaskStatus State
        {
            get
            {
                IRegisteredTask task;
                try
                {
                    task = RegisteredTask;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    return TaskStatus.CannotConfigure;
                }
                if (task == null)
                {
                    return TaskStatus.NotConfigured;
                }
                if (!task.Enabled)
                {
                    return TaskStatus.Disabled;
                }
                if (task.State == _TASK_STATE.TASK_STATE_RUNNING)
                {
                    return TaskStatus.Running;
                }
                DateTime lastRun = RunTime(task.LastRunTime);
                if (lastRun != DateTime.MinValue && task.LastTaskResult != 0)
                {
                    return TaskStatus.Failure;
                }
                DateTime now = DateTime.Now;
                DateTime? due = LastDueRun(now - MissedRunGrace);
                if (due > lastRun && due > TaskSchedulingSettingDate)
                {
                    return TaskStatus.Unsuccessful;
                }
                return lastRun != DateTime.MinValue ? TaskStatus.Success : TaskStatus.Configured;
            }
        }

        public bool IsIncomplete => State == TaskStatus.Unsuccessful;

        public bool TaskFailed => State == TaskStatus.Failure;

        /// <summary>
        /// The task failed in a run after the last failure alert.
        /// </summary>
        public bool TaskFailedAgain => TaskFailed && LastTimeTaskRun > TaskData.LastUnsucesfullWarning;

        /// <summary>
        /// A failure is alerted once, and again after each new failed run.
        /// </summary>
        public bool LogErrorMessage => !TaskData.TaskFailedErrorMessageWasSent || TaskFailedAgain;

        /// <summary>
        /// Whole days since the last successful run, or "-" when it never succeeded.
        /// </summary>
        public object TimeFromLastSuccesfullRun => TaskData.LastKnownSuccesfullRun.Year > 1999
                                                       ? (object)(int)(DateTime.Now - TaskData.LastKnownSuccesfullRun).TotalDays
                                                       : "-";

        /// <summary>
        /// The scheduler's result of the last run (an HRESULT or the program's exit code).
        /// </summary>
        public object LastError => string.Format("0x{0:X8}", RegisteredTask?.LastTaskResult ?? 0);

        /// <summary>
        /// Starts the task now; false when the scheduler has no such task or refuses.
        /// </summary>
        public bool Run()
        {
            try
            {
                IRegisteredTask task = RegisteredTask;
                if (task == null)
                {
                    return false;
                }
                task.Run(null);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return false;
            }
        }

        public void SaveTaskSignDetails()
        {
            IRegisteredTask task = RegisteredTask;
            if (task == null)
            {
                return;
            }
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SignaturesKey))
            {
                key.SetValue(Name, Signature(task));
            }
        }

        /// <summary>
        /// False when the program the scheduler runs for the task is no longer the one recorded. A
        /// task with no recorded signature, or none in the scheduler, is not tampered.
        /// </summary>
        public bool CheckTaskSignature()
        {
            string recorded;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SignaturesKey))
            {
                recorded = key?.GetValue(Name) as string;
            }
            IRegisteredTask task = RegisteredTask;
            return recorded == null || task == null || recorded == Signature(task);
        }

        public void StartWatchingForUpdates()
        {
            lock (_watchLock)
            {
                _runState = Read(RunStateText);
                _watchingUpdates = true;
                StartTimer();
            }
        }

        public void StopWatchingForUpdates()
        {
            lock (_watchLock)
            {
                _watchingUpdates = false;
            }
        }

        /// <summary>
        /// Watches the task's definition in the scheduler (its file there): a change raises
        /// TaskUpdateEvent, and the health center checks the task again.
        /// </summary>
        public void StartFileSystemWatcher()
        {
            lock (_watchLock)
            {
                _definition = Read(DefinitionText);
                _watchingDefinition = true;
                StartTimer();
            }
        }

        public void Dispose()
        {
            lock (_watchLock)
            {
                _watchingUpdates = _watchingDefinition = false;
                _watchTimer?.Dispose();
                _watchTimer = null;
            }
        }

        /// <summary>
        /// The scheduler's task; null when it has none.
        /// </summary>
        protected IRegisteredTask RegisteredTask
        {
            get
            {
                try
                {
                    return Connect().GetFolder(@"\").GetTask(TaskPath);
                }
                catch (FileNotFoundException)
                {
                    return null;
                }
            }
        }

        protected static ITaskService Connect()
        {
            ITaskService service = new TaskScheduler.TaskScheduler();
            service.Connect(null, null, null, null);
            return service;
        }

        /// <summary>
        /// What a change of the definition shows in: the program and whether it is enabled.
        /// </summary>
        protected virtual string DefinitionText(IRegisteredTask task)
        {
            return Signature(task) + "|" + task.Enabled;
        }

        /// <summary>
        /// Hash of the programs and arguments the task runs. Its schedule is left out: scheduling
        /// it again is no tampering.
        /// </summary>
        protected static string Signature(IRegisteredTask task)
        {
            string actions = string.Join("\n", task.Definition.Actions.OfType<IExecAction>().Select(action => action.Path + "\t" + action.Arguments));
            using (var sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(actions)));
            }
        }

        /// <summary>
        /// The scheduler gives a date before 2000 for no run.
        /// </summary>
        private static DateTime RunTime(DateTime? time)
        {
            return time.HasValue && time.Value.Year > 1999 ? time.Value : DateTime.MinValue;
        }

        private static string RunStateText(IRegisteredTask task)
        {
            return string.Join("|", task.Enabled, task.State, task.LastRunTime.Ticks, task.LastTaskResult, task.NextRunTime.Ticks);
        }

        private string Read(Func<IRegisteredTask, string> text)
        {
            IRegisteredTask task = RegisteredTask;
            return task == null ? string.Empty : text(task);
        }

        private void StartTimer()
        {
            if (_watchTimer == null)
            {
                _watchTimer = new Timer(Watch, null, WatchIntervalMilliseconds, Timeout.Infinite);
            }
        }

        private void Watch(object state)
        {
            bool changed = false;
            try
            {
                lock (_watchLock)
                {
                    if (_watchingUpdates)
                    {
                        string runState = Read(RunStateText);
                        changed = runState != _runState;
                        _runState = runState;
                    }
                    if (_watchingDefinition)
                    {
                        string definition = Read(DefinitionText);
                        changed |= definition != _definition;
                        _definition = definition;
                    }
                }
                if (changed)
                {
                    TaskUpdateEvent?.Invoke(Name);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            // The next read is armed once this one is handled, so a slow handler never overlaps itself.
            lock (_watchLock)
            {
                _watchTimer?.Change(WatchIntervalMilliseconds, Timeout.Infinite);
            }
        }
    }
}
