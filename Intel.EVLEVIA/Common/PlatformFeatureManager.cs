using System;
using System.Configuration;

namespace Intel.EVLEVIA.Common
{
    /// <summary>
    /// The firmware platform of this machine, named by the appSettings key FirmwarePlatform in the
    /// program's configuration file; a missing or unknown name means Default (the real firmware).
    /// </summary>
    public class PlatformFeatureManager
    {
        private const string FirmwarePlatformKey = "FirmwarePlatform";

        private static readonly PlatformFeatureManager _instance = new PlatformFeatureManager();

        private PlatformFeatureManager()
        {
            MyPlatform = ReadPlatform(ConfigurationManager.AppSettings[FirmwarePlatformKey]);
        }

        public static PlatformFeatureManager Instance
        {
            get { return _instance; }
        }

        public Platform MyPlatform { get; private set; }

        /// <summary>
        /// Accepts a Platform name in any case; numbers and other text give Default.
        /// </summary>
        private static Platform ReadPlatform(string setting)
        {
            if (setting != null)
            {
                var name = setting.Trim();
                foreach (Platform platform in Enum.GetValues(typeof(Platform)))
                {
                    if (string.Equals(platform.ToString(), name, StringComparison.OrdinalIgnoreCase))
                    {
                        return platform;
                    }
                }
            }

            return Platform.Default;
        }
    }
}
