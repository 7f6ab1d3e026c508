/*
 * Drives the backup piece through its configuration states by switching the scheduled backup task
 * on and off from the test, as something outside the piece would. For its whole lifetime each test
 * holds the service folder exclusively, and it deletes any backup task before and after. Start
 * builds the piece in this process: it sets up a Thursday 22:00 backup, sets the task's enabled
 * flag and the starting state, and then starts the piece with recording proxies and the
 * HealthCenter below. The piece reacts on its own, so the assertions poll with WaitFor until the
 * expected state, message or task appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.ServiceProcess;
using Intel.EVLEVIA.BackupRecover.Common;
using Intel.EVLEVIA.ConfigurationData;
using Intel.EVLEVIA.PCHealthCenter.Common;
using Intel.EVLEVIA.PCHealthCenter.Service;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.ServiceManager.Common.Contracts;
using Intel.EVLEVIA.Tests;
using Intel.EVLEVIA.Utils;
using Xunit;
using static Intel.EVLEVIA.BackupRecover.Tests.BackupRecoverTests;
using static Intel.EVLEVIA.ServiceManager.Tests.Service;
using Piece = Intel.EVLEVIA.BackupRecover.Service.BackupRecover;
using State = Intel.EVLEVIA.BackupRecover.Common.BackupRecoverConfigurationState;

namespace Intel.EVLEVIA.BackupRecover.Tests
{
    /// <summary>
    /// How each configuration state answers the Windows Backup task being turned on or off outside,
    /// on the piece built in this process with the stand-in scheduler of the service's folder (held
    /// exclusively) and a health center that keeps what it is given.
    /// </summary>
    public sealed class StateMachineTests : IDisposable
    {
        /// <summary>
        /// This is a field initializer, so the exclusive hold exists before the constructor deletes
        /// the task. Dispose releases it last.
        /// </summary>
        private readonly IDisposable _exclusive = RunningService.Exclusive();
        private readonly BackupRecoverData _data = new BackupRecoverData();
        private readonly Recorder<IMessages> _messages = new Recorder<IMessages>();
        private readonly HealthCenter _healthCenter = new HealthCenter();
        /// <summary>
        /// Only Start sets this, so it stays null in a test that never calls Start, which is why
        /// Dispose uses ?.
        /// </summary>
        private Piece _piece;

        public StateMachineTests()
        {
            DeleteBackupTask();
        }

        public void Dispose()
        {
            // The piece is stopped before its task is deleted, and the exclusive hold is released
            // only after both.
            _piece?.BackupRecoverStop();
            DeleteBackupTask();
            _exclusive.Dispose();
        }

        private void Start(State state, bool backupOn)
        {
            SetUpWindowsBackup(DayOfWeek.Thursday, 22);
            BackupTask().Enabled = backupOn;
            _data.BackupRecoverConfigurationState = state;
            // Only the ServiceConfigured getter answers true. Every other credentials call gets
            // null, or the default value when Invoke sees a value return type.
            var credentials = new Recorder<IServiceCredentials>(call => call.MethodName == "get_ServiceConfigured" ? (object)true : null);
            _piece = new Piece(_data, _messages.Proxy, new Recorder<ILogger>().Proxy, credentials.Proxy, new Recorder<IServiceData>().Proxy, _healthCenter);
            _piece.BackupRecoverStart();
        }

        /// <summary>
        /// Flips the task's enabled flag, then polls the piece's state until it equals expected. It
        /// returns what WaitFor yields, and the caller compares that with expected again.
        /// </summary>
        private State TurnBackup(bool on, State expected)
        {
            BackupTask().Enabled = on;
            return WaitFor(() => _piece.State, state => state == expected);
        }

        [Fact]
        public void NotConfiguredAndHasPartitionGoToTheOfficeWhenBackupIsOnAndBackFromThereWhenItIsOff()
        {
            // Starting NotConfigured with the task already enabled moves straight to
            // ConfiguredInTheOffice and hands the health center one weekly task.
            Start(State.NotConfigured, true);
            Assert.Equal(State.ConfiguredInTheOffice, _piece.State);
            Assert.Equal(TaskFrequency.Weekly, _healthCenter.Scheduled.Single().TaskFrequency);
            Assert.True(_data.TaskRegistered);

            // Turning the task off sends a Disable TaskData, and the recording health center
            // answers it by emptying its task list.
            Assert.Equal(State.NotConfigured, TurnBackup(false, State.NotConfigured));
            Assert.Equal(TaskFrequency.Disable, _healthCenter.Scheduled.Last().TaskFrequency);
            Assert.Empty(_healthCenter.EnumerateTasks());
            Assert.False(_data.TaskRegistered);

            // The piece is restarted from HasPartition to show that this state also moves to the
            // office when backup comes on.
            _piece.BackupRecoverStop();
            _data.BackupRecoverConfigurationState = State.HasPartition;
            _piece.BackupRecoverStart();
            Assert.Equal(State.ConfiguredInTheOffice, TurnBackup(true, State.ConfiguredInTheOffice));
        }

        [Fact]
        public void OutsideTheOfficeBackupTurnedOffIsAWarningAndTheStateStays()
        {
            Start(State.ConfiguredOutsideTheOffice, true);
            // Outside the office, disabling the task leaves the state unchanged. Instead the piece
            // posts a message that has NoTimeMachineTargetDetected among its arguments, and the
            // test polls for it because the piece reacts asynchronously.
            BackupTask().Enabled = false;
            var warning = WaitFor(() => _messages.Calls.FirstOrDefault(call => call.Args.Contains(MessagesId.NoTimeMachineTargetDetected)), call => call != null);
            // In the IMessages call the first argument is the application id and the fourth is the
            // severity.
            Assert.Equal(BackupRecoverImpl.ApplicationId, warning.Args[0]);
            Assert.Equal(SeverityLevel.Warning, warning.Args[3]);
            Assert.Equal(SeverityLevel.Warning, _piece.SeverityLevel);

            // Turned on again it becomes the health center's task; the state stays.
            BackupTask().Enabled = true;
            Assert.NotNull(WaitFor(() => _healthCenter.EnumerateTasks().FirstOrDefault(), task => task != null));
            Assert.Equal(State.ConfiguredOutsideTheOffice, _piece.State);
        }

        [Fact]
        public void FileHistoryIgnoresTheBackupTask()
        {
            Start(State.ConfiguredFileHistory, false);
            BackupTask().Enabled = true;
            // A fixed pause is used instead of WaitFor, because the expected outcome is that
            // nothing changes.
            System.Threading.Thread.Sleep(4500);
            Assert.Equal(State.ConfiguredFileHistory, _piece.State);
            Assert.Empty(_healthCenter.Scheduled);
        }

        /// <summary>
        /// A health center that keeps the last task it was given, and drops it when given Disable.
        /// </summary>
        private sealed class HealthCenter : IHealthCenter
        {
            /// <summary>
            /// Every TaskData received, in order and including the Disable ones, so tests can read
            /// the first or the last.
            /// </summary>
            public readonly List<TaskData> Scheduled = new List<TaskData>();
            /// <summary>
            /// Holds at most one task, built from the latest non-Disable TaskData. It is also the
            /// lock object for both lists.
            /// </summary>
            private readonly List<HealthCenterTaskBase> _tasks = new List<HealthCenterTaskBase>();

            public void ScheduleTask(TaskData taskData)
            {
                lock (_tasks)
                {
                    Scheduled.Add(taskData);
                    // Cleared on every call, so a Disable call leaves the list empty and any other
                    // call replaces the previous task.
                    _tasks.Clear();
                    if (taskData.TaskFrequency != TaskFrequency.Disable)
                        _tasks.Add(TasksFactory.GetTask(taskData, EvleviaLogger.Instance));
                }
            }

            public List<HealthCenterTaskBase> EnumerateTasks()
            {
                // Returns a copy taken under the lock, so callers can enumerate it while the piece
                // schedules from another thread.
                lock (_tasks)
                    return _tasks.ToList();
            }

            /// <summary>
            /// These members throw, so any call to them fails the test loudly.
            /// </summary>
            public void HealthCenterStart() => throw new NotSupportedException();
            public void HealthCenterStop() => throw new NotSupportedException();
            public bool IsTaskEnabled(TaskData taskData) => throw new NotSupportedException();
            public TaskStatus ConfigurationStatus => throw new NotSupportedException();
            public bool OnPowerEvent(PowerBroadcastStatus? powerStatus) => throw new NotSupportedException();
        }

        /// <summary>
        /// Records the calls made on an interface; answers them with the given function or with
        /// the return type's default.
        /// </summary>
        private sealed class Recorder<T> : RealProxy
        {
            /// <summary>
            /// Guarded by its own lock because the piece may call the proxy from other threads.
            /// Calls hands out a copy.
            /// </summary>
            private readonly List<IMethodCallMessage> _calls = new List<IMethodCallMessage>();
            private readonly Func<IMethodCallMessage, object> _answer;

            public Recorder(Func<IMethodCallMessage, object> answer = null) : base(typeof(T))
            {
                _answer = answer;
            }

            public T Proxy => (T)GetTransparentProxy();

            public List<IMethodCallMessage> Calls
            {
                get
                {
                    lock (_calls)
                        return _calls.ToList();
                }
            }

            public override IMessage Invoke(IMessage message)
            {
                // Every call made on the transparent proxy arrives here as a method-call message.
                var call = (IMethodCallMessage)message;
                lock (_calls)
                    _calls.Add(call);
                var returnType = ((MethodInfo)call.MethodBase).ReturnType;
                var result = _answer?.Invoke(call);
                // A null answer for a value return type becomes its default, e.g. false for bool
                // or 0 for int, because null cannot be unboxed into a value type. Void and
                // reference returns stay null.
                if (result == null && returnType.IsValueType && returnType != typeof(void))
                    result = Activator.CreateInstance(returnType);
                // No out arguments are set (null array, count 0), and the call context is passed
                // back with the result.
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
