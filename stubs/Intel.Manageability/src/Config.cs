// Stands in for the Intel AMT High-Level API (Intel.Manageability), the SDK of a device: the AMT
// firmware. This machine has no AMT device: AMTInstanceFactory.CreateEX throws a
// ManageabilityException saying so, and nothing here acts like a device.
using Intel.Manageability.ACL;
using Intel.Manageability.NetworkAdmin;

namespace Intel.Manageability
{
    /// <summary>
    /// Provisioning, access control and network settings of the device.
    /// </summary>
    public interface IConfig
    {
        /// <summary>
        /// Host-based provisioning: sets the device's admin password.
        /// </summary>
        void Setup(string adminPassword);

        IACL ACL { get; }

        INetworkAdmin NetworkAdmin { get; }
    }
}
