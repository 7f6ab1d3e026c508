using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;

namespace Intel.EVLEVIA.SoftwareMonitor.Common
{
    /// <summary>
    /// Turns what the system reports of a monitored service or process into a SoftwareState.
    /// </summary>
    public static class SoftwareMonitorUtils
    {
        /// <summary>
        /// SoftwareState 1 to 7 are the service status codes, so the status casts directly.
        /// </summary>
        public static SoftwareState ConvertServiceStatusToSoftwareToMonitorState(ServiceControllerStatus status)
        {
            return (SoftwareState)(int)status;
        }

        /// <summary>
        /// Kill when the process is gone, NoThreads when it has no thread, Suspended when every
        /// thread waits suspended and PartiallyRunning when some do; else Running. Mono on Unix
        /// lists the threads without their states (null entries): such a thread counts as running.
        /// </summary>
        public static SoftwareState AnalyzeProcessStateAccordingToItsThreads(Process process)
        {
            ProcessThread[] threads;
            try
            {
                if (process == null || process.HasExited)
                {
                    return SoftwareState.Kill;
                }

                threads = process.Threads.Cast<ProcessThread>().ToArray();
            }
            catch (InvalidOperationException)
            {
                // The process ended while it was read.
                return SoftwareState.Kill;
            }

            if (threads.Length == 0)
            {
                return SoftwareState.NoThreads;
            }

            var suspended = threads.Count(thread => thread != null && thread.ThreadState == ThreadState.Wait && thread.WaitReason == ThreadWaitReason.Suspended);
            if (suspended == 0)
            {
                return SoftwareState.Running;
            }

            return suspended == threads.Length ? SoftwareState.Suspended : SoftwareState.PartiallyRunning;
        }
    }
}
