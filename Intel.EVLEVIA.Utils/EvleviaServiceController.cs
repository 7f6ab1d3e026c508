using System;

namespace Intel.EVLEVIA.Utils
{
    /// <summary>
    /// The front ends' hold on the product's Windows service: start it (and wait for it), and run
    /// a call to the service again after starting the service when the first try fails.
    /// </summary>
    public static class EvleviaServiceController
    {
        private const int RestartWaitMinutes = 1;

        public static string ServiceName
        {
            get { return LocalizedMessages.GetMessage(NonLocalizedMessagesId.ServiceEventLogName); }
        }

        /// <summary>
        /// Starts the service unless it runs and waits up to waitMinutes for it; false when it
        /// does not run in time or can't be started.
        /// </summary>
        public static bool Start(int waitMinutes)
        {
            return WindowsServiceAPIs.StartService(ServiceName, waitMinutes);
        }

        /// <summary>
        /// Runs the call; when it fails, starts the service and runs it once more (a second
        /// failure reaches the caller).
        /// </summary>
        public static T ServiceRestarter<T>(Func<T> call)
        {
            try
            {
                return call();
            }
            catch (Exception exception)
            {
                EvleviaLogger.Instance.Warning(exception);
                Start(RestartWaitMinutes);
                return call();
            }
        }

        /// <summary>
        /// The same for the GetInstances query of a WMI client class.
        /// </summary>
        public static T ServiceGetInstancesRestarter<T>(Func<T> getInstances)
        {
            return ServiceRestarter(getInstances);
        }
    }
}
