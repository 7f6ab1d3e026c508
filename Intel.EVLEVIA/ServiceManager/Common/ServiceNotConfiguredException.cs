using System;

namespace Intel.EVLEVIA.ServiceManager.Common
{
    /// <summary>
    /// Thrown when a call needs the service to be configured first.
    /// </summary>
    [Serializable]
    public class ServiceNotConfiguredException : Exception
    {
    }
}
