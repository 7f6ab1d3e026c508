using System.Management;
using Intel.EVLEVIA.ServiceManager.Common;

namespace Intel.EVLEVIA.ServiceManager
{
    /// <summary>
    /// Whether the running service is configured, for setup: the WMI return code, or a general
    /// error when the service can't be reached.
    /// </summary>
    public static class ServiceConfiguration
    {
        public static Status IsServiceConfigured(out bool isConfigured)
        {
            isConfigured = false;
            try
            {
                isConfigured = new Common.ServiceManager().IsServiceConfigured();
                return Status.Success;
            }
            catch (CommunicationLayerException ex)
            {
                return ex.Status;
            }
            catch (ManagementException)
            {
                return Status.GeneralError;
            }
        }
    }
}
