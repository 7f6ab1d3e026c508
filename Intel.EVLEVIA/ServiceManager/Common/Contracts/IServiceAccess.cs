using System.Security;

namespace Intel.EVLEVIA.ServiceManager.Common.Contracts
{
    /// <summary>
    /// The service's access checks and update state, as the WMI classes call them.
    /// </summary>
    public interface IServiceAccess
    {
        void ValidateAccess(SecureString servicePassword, bool passwordRequired, bool adminRequired, bool serviceConfiguredRequired);
        void ValidateIsvAccess(string applicationId, SecureString password);
        bool IsUpdateAvailable();
        bool CheckForAvailableUpdate(out bool updateAvailable);
        void ZeroLastUpdateDate();
    }
}
