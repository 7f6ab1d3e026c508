using System.Security.Principal;

namespace Intel.EVLEVIA.Utils
{
    /// <summary>
    /// What the current process runs as.
    /// </summary>
    public static class ProcessUtils
    {
        /// <summary>
        /// Names of the environment variables through which the UI hands its values to a helper
        /// process; each name is used through ToString().
        /// </summary>
        public enum LaunchedProcEnvVariable
        {
            InitRemediationAnswer,
            InitRemediationQuestion,
            InitPswrd,
            InitEvleviaExeFile,
            InitEvleviaStartMenuDirName,
            InitEvleviaStartMenuFileName,
            InitEvleviaDesktopLnkFile,
            InitEvleviaTitleAppName,
            InitEvleviaProductTitle,
            IsvEvleviaInitWorker,
        }

        /// <summary>
        /// True when the process runs with administrator rights (under Mono: as root).
        /// </summary>
        public static bool IsProcessElevated
        {
            get
            {
                using (var identity = WindowsIdentity.GetCurrent())
                {
                    return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
                }
            }
        }

        /// <summary>
        /// True when the process runs under the guest account.
        /// </summary>
        public static bool IsGuest
        {
            get
            {
                using (var identity = WindowsIdentity.GetCurrent())
                {
                    return identity.IsGuest;
                }
            }
        }
    }
}
