// Stands in for the Intel AMT High-Level API (Intel.Manageability), the SDK of a device: the AMT
// firmware. This machine has no AMT device: AMTInstanceFactory.CreateEX throws a
// ManageabilityException saying so, and nothing here acts like a device.
namespace Intel.Manageability.NetworkAdmin
{
    /// <summary>
    /// The device's own (out-of-band) network access.
    /// </summary>
    public interface INetworkAdmin
    {
        void DisableNetwork();

        void SetIPv6State(NetworkInterface networkInterface, bool enabled);
    }

    public enum NetworkInterface
    {
        Wired,
        Wireless
    }
}
