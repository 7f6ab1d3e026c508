using System;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Threading;

namespace Intel.EVLEVIA.Utils
{
    /// <summary>
    /// Windows shell folders, the current user and its rights.
    /// </summary>
    public static class WindowsUtils
    {
        /// <summary>
        /// Stock icon ids of the shell (SHGetStockIconInfo).
        /// </summary>
        public enum SHSTOCKICONID : uint
        {
            SIID_SHIELD = 77
        }

        [Flags]
        public enum SHGSI : uint
        {
            SHGSI_SMALLICON = 0x1,
            SHGSI_ICON = 0x100
        }

        public static string GetPublicDesktopDirectory()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory);
        }

        public static string GetPublicStartDirectory()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu);
        }

        /// <summary>
        /// Opens the address in the default browser.
        /// </summary>
        public static bool NavigateToUrl(Uri uri)
        {
            try
            {
                Process.Start(uri.AbsoluteUri);
                return true;
            }
            catch (Exception ex)
            {
                EvleviaLogger.Instance.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// The user on whose behalf the code runs, as DOMAIN\name.
        /// </summary>
        public static string GetCurrentLoggedInUser()
        {
            return WindowsIdentity.GetCurrent().Name;
        }

        /// <summary>
        /// Whether the calling user is an administrator: the caller's principal where the call
        /// carries one (a WMI call runs as its caller), else the current Windows identity.
        /// </summary>
        public static bool IsUserAdmin()
        {
            var principal = Thread.CurrentPrincipal as WindowsPrincipal ?? new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// The root of the drive Windows is installed on, e.g. "C:\".
        /// </summary>
        public static string GetCurrentWindowsInstalledDrive()
        {
            return Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.Windows));
        }
    }
}
