using System;

namespace Intel.EVLEVIA.SoftwareMonitor.Common
{
    /// <summary>
    /// Identity of the software monitor among the service's applications.
    /// </summary>
    public static class SoftwareMonitorImpl
    {
        /// <summary>
        /// Stored with its messages and application state: it must not change.
        /// </summary>
        public static readonly Guid ApplicationId = new Guid("c160a7bc-c6b4-4e1b-8af0-2476450db9b4");
    }
}
