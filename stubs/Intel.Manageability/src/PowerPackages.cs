// Stands in for the Intel AMT High-Level API (Intel.Manageability), the SDK of a device: the AMT
// firmware. This machine has no AMT device: AMTInstanceFactory.CreateEX throws a
// ManageabilityException saying so, and nothing here acts like a device.
namespace Intel.Manageability.PowerPackages
{
    public interface IPowerPackages
    {
        PowerPackageState GetPowerPackage();

        void SetPowerPackage(PowerPackageDetails powerPackageDetails);
    }

    /// <summary>
    /// The power package the device reports.
    /// </summary>
    public class PowerPackageState
    {
        public SupportedGetPowerPackages PowerPackage { get; private set; }
    }

    /// <summary>
    /// The power package to set and its idle timeout.
    /// </summary>
    public class PowerPackageDetails
    {
        public PowerPackageDetails(uint idleTimeout, SupportedSetPowerPackage powerPackage)
        {
        }
    }

    public enum SupportedGetPowerPackages
    {
        Sx
    }

    public enum SupportedSetPowerPackage
    {
        S0
    }
}
