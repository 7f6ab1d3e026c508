using System;

namespace Intel.EVLEVIA.ServiceManager.Common
{
    /// <summary>
    /// Thrown when a setting needs the system to suspend and this machine can't.
    /// </summary>
    [Serializable]
    public class SuspendNotSupportedException : Exception
    {
    }
}
