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
        /// Windows 6.1 is Windows7, 6.2 Windows8, 6.3 Windows81, anything older EarlierVersion. A
        /// newer Windows gives the newest value the enum holds. Any other operating system reads as
        /// Windows8: it has none of File History's service and log that Windows 8.1 brings.
        /// </summary>
        public static Version Version
        {
            get
            {
                var newest = Enum.GetValues(typeof(Version)).Cast<Version>().Max();
                var os = Environment.OSVersion;
                if (os.Platform != PlatformID.Win32NT)
                {
                    return Version.Windows8;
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
