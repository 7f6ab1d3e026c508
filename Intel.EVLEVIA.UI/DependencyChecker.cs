using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.UI
{
    /// <summary>
    /// The operating system the main application needs: Windows 7 or later.
    /// </summary>
    internal static class DependencyChecker
    {
        public static bool IsPlatformSupported
        {
            get { return WindowsVersion.Version != Version.EarlierVersion; }
        }
    }
}
