/*
 * Enumerates the two kinds of monitored software: processes and services.
 */
namespace Intel.EVLEVIA.SoftwareMonitor.Common
{
    public enum SoftwareType
    {
        Process = 0,
        Service = 1
    }
}
