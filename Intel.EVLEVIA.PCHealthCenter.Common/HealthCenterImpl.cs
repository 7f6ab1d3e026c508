using System;

namespace Intel.EVLEVIA.PCHealthCenter.Common
{
    /// <summary>
    /// Identity of the PC health center among the service's applications.
    /// </summary>
    public static class HealthCenterImpl
    {
        /// <summary>
        /// Stored with its messages and application state: it must not change.
        /// </summary>
        public static readonly Guid ApplicationId = new Guid("c24357f1-6923-4202-944b-a76055e9365b");
    }
}
