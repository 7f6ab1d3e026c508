using System;
using System.Linq;

namespace Intel.EVLEVIA.Utils
{
    /// <summary>
    /// The version of the operating system the program runs on.
    /// </summary>
    public static class WindowsVersion
    {
        /// <summary>
        /// Windows 6.1 is Windows7, 6.2 Windows8, 6.3 Windows81, anything older EarlierVersion. A newer Windows,
        /// and any other operating system, gives the newest value the enum holds.
        /// </summary>
        public static Version Version
        {
            get
            {
                var newest = Enum.GetValues(typeof(Version)).Cast<Version>().Max();
                var os = Environment.OSVersion;
                if (os.Platform != PlatformID.Win32NT)
                {
                    return newest;
                }

                var number = os.Version.Major * 10 + os.Version.Minor;
                if (number < 61)
                {
                    return Version.EarlierVersion;
                }

                if (number == 61)
                {
                    return Version.Windows7;
                }

                return number == 62 ? Version.Windows8 : newest;
            }
        }
    }
}
