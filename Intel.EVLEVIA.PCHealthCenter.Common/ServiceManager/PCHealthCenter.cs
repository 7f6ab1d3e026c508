using System;
using Intel.EVLEVIA.PCHealthCenter.Common;

namespace Intel.EVLEVIA.ServiceManager
{
    /// <summary>
    /// The PC health center's id as the UI names it.
    /// </summary>
    public static class PCHealthCenter
    {
        public static readonly Guid PCHealthId = HealthCenterImpl.ApplicationId;
    }
}
