using System;
using System.ServiceProcess;

namespace Intel.EVLEVIA.Utils
{
    /// <summary>
    /// Starts Windows services the program depends on.
    /// </summary>
    public static class WindowsServiceAPIs
    {
        public const string EventLogServiceName = "EventLog";
        public const string TaskSchedulerServiceName = "Schedule";

        /// <summary>
        /// Starts the service unless it runs already and waits up to <paramref name="timeoutMinutes"/>
        /// for it to run. False when the service is missing, can't be started in time, or there is
        /// no service control manager (Mono's ServiceController throws NotImplementedException).
        /// </summary>
        public static bool StartService(string serviceName, int timeoutMinutes)
        {
            try
            {
                using (var controller = new ServiceController(serviceName))
                {
                    if (controller.Status == ServiceControllerStatus.Running)
                    {
                        return true;
                    }

                    if (controller.Status != ServiceControllerStatus.StartPending)
                    {
                        controller.Start();
                    }

                    controller.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMinutes(timeoutMinutes));
                    return true;
                }
            }
            catch (InvalidOperationException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (System.ServiceProcess.TimeoutException)
            {
                return false;
            }
            catch (NotImplementedException)
            {
                return false;
            }
        }
    }
}
