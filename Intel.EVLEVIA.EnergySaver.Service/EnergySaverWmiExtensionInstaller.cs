/*
 * Declares an empty public class that takes all its behavior from its base class.
 */
namespace Intel.EVLEVIA.EnergySaver.Service
{
    public class EnergySaverWmiExtensionInstaller : Intel.EVLEVIA.Common.WmiExtensionInstallerBase
    {
    }
}
