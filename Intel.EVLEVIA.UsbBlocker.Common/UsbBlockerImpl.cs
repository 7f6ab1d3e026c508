using System;

namespace Intel.EVLEVIA.UsbBlocker.Common
{
    /// <summary>
    /// Identity of the USB blocker among the service's applications.
    /// </summary>
    public static class UsbBlockerImpl
    {
        /// <summary>
        /// Stored with its messages and application state: it must not change.
        /// </summary>
        public static readonly Guid ApplicationId = new Guid("8e8c1510-194e-44e8-b528-d2bb16fbe806");
    }
}
