/*
 * Wraps the Windows calls SetSuspendState and SetThreadExecutionState for the other service
 * pieces. A sleep request is a one-shot timer, and only the latest request stays pending. Keeping
 * the system awake is tracked per application guid, so the system stays required while any
 * application still wants it. One lock guards both the timer and the set. Every native call goes
 * through PowerCall, which turns a missing DLL or entry point into a logged warning.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Runtime.InteropServices;
using System.Threading;
using Intel.EVLEVIA.ServiceManager.Common.Contracts;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.ServiceManager.Service
{
    /// <summary>
    /// Windows power control for the service pieces: a delayed sleep, and keeping the system awake
    /// while an application needs it. Where Windows' power calls are missing, the call is logged
    /// and nothing changes.
    /// </summary>
    [Export(typeof(IPowerManagement))]
    internal sealed class PowerManagement : IPowerManagement
    {
        /// <summary>
        /// These are the Windows execution-state flags. With EsContinuous the state set stays in
        /// force until the next continuous call. EsSystemRequired alone only resets the system idle
        /// timer once.
        /// </summary>
        private const uint EsContinuous = 0x80000000;
        private const uint EsSystemRequired = 0x00000001;

        private readonly ILogger _logger;
        /// <summary>
        /// Holds the applications that currently need the system awake. Its instance also serves as
        /// the lock for the suspend timer.
        /// </summary>
        private readonly HashSet<Guid> _systemRequiredBy = new HashSet<Guid>();
        private Timer _suspendTimer;

        [ImportingConstructor]
        public PowerManagement(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Replaces any pending request: the earlier timer is disposed, so two calls 30 and 60
        /// seconds apart result in a single suspend 60 seconds after the second call.
        /// </summary>
        public void Suspend(ulong secondsToSleepAfter, bool forceCritical)
        {
            lock (_systemRequiredBy)
            {
                if (_suspendTimer != null)
                    _suspendTimer.Dispose();
                // The period is infinite, so the timer fires exactly once. hibernate=false asks
                // for sleep rather than hibernation, and disableWakeEvent=false leaves wake events
                // enabled.
                _suspendTimer = new Timer(state => PowerCall(() =>
                {
                    if (!NativeMethods.SetSuspendState(false, forceCritical, false))
                        _logger.Warning("SetSuspendState failed: " + Marshal.GetLastWin32Error());
                }), null, TimeSpan.FromSeconds(secondsToSleepAfter), Timeout.InfiniteTimeSpan);
            }
        }

        /// <summary>
        /// Uses the flag without EsContinuous, so it only postpones the idle timeout once and
        /// leaves the continuous state unchanged.
        /// </summary>
        public void DeferUnattendedIdleTimer()
        {
            PowerCall(() => NativeMethods.SetThreadExecutionState(EsSystemRequired));
        }

        /// <summary>
        /// Adding a guid twice or removing one that is absent changes nothing, because the set
        /// keeps one entry per guid. The execution state is reapplied after every call either way.
        /// </summary>
        public void SetSystemRequiredMode(Guid app, bool required)
        {
            lock (_systemRequiredBy)
            {
                if (required)
                    _systemRequiredBy.Add(app);
                else
                    _systemRequiredBy.Remove(app);
                ApplyExecutionState();
            }
        }

        public void ForceRevertPowerSchemeSettings()
        {
            lock (_systemRequiredBy)
            {
                // Drops every application's request at once, which puts the continuous state back
                // to EsContinuous alone.
                _systemRequiredBy.Clear();
                ApplyExecutionState();
            }
        }

        private void ApplyExecutionState()
        {
            // For example, with two apps registered the state is continuous plus system-required.
            // Once the last one is removed it becomes continuous only, which lets the system sleep
            // again.
            var state = _systemRequiredBy.Count > 0 ? EsContinuous | EsSystemRequired : EsContinuous;
            PowerCall(() => NativeMethods.SetThreadExecutionState(state));
        }

        /// <summary>
        /// Only DllNotFoundException and EntryPointNotFoundException are caught and logged. Any
        /// other exception from the call still propagates.
        /// </summary>
        private void PowerCall(Action call)
        {
            try
            {
                call();
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                _logger.Warning("Windows power management is not available: " + ex.Message);
            }
        }

        private static class NativeMethods
        {
            [DllImport("kernel32.dll", SetLastError = true)]
            internal static extern uint SetThreadExecutionState(uint flags);

            [DllImport("powrprof.dll", SetLastError = true)]
            internal static extern bool SetSuspendState(bool hibernate, bool forceCritical, bool disableWakeEvent);
        }
    }
}
