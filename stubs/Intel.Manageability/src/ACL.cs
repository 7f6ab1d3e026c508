// Stands in for the Intel AMT High-Level API (Intel.Manageability), the SDK of a device: the AMT
// firmware. This machine has no AMT device: AMTInstanceFactory.CreateEX throws a
// ManageabilityException saying so, and nothing here acts like a device.
using System.Collections.Generic;
using System.Security;

namespace Intel.Manageability.ACL
{
    public interface IACL
    {
        void CreateOrUpdateDigestUser(DigestEntry entry);
    }

    /// <summary>
    /// A digest user of the device: name, password, the realms it may use and its permission.
    /// </summary>
    public class DigestEntry
    {
        public DigestEntry(string userName, SecureString password, List<Realm> realms, AccessPermission permission)
        {
        }
    }

    public enum Realm
    {
        PowerPackageController,
        AlarmClock,
        AuditLog,
        RemoteControlTransparentKVM,
        RemoteControlAgentXPresence,
        OemDefined,
        RemoteControlRemoteControlPresence
    }

    public enum AccessPermission
    {
        Admin
    }
}
