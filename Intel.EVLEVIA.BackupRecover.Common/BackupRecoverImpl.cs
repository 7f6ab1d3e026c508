using System;

namespace Intel.EVLEVIA.BackupRecover.Common
{
    /// <summary>
    /// Identity of backup and recover among the service's applications.
    /// </summary>
    public static class BackupRecoverImpl
    {
        /// <summary>
        /// Stored with its messages and application state: it must not change.
        /// </summary>
        public static readonly Guid ApplicationId = new Guid("3a42fd7a-7e4a-4b60-ad1e-51c51f269b0d");
    }
}
