using System;

namespace Intel.EVLEVIA.EnergySaver.Common
{
    /// <summary>
    /// Identity of the energy saver among the service's applications.
    /// </summary>
    public static class EnergySaverImpl
    {
        /// <summary>
        /// Stored with its messages and application state: it must not change.
        /// </summary>
        public static readonly Guid ApplicationId = new Guid("2ad19030-c6ee-432c-8769-087be0d016c8");
    }
}
