using System;
using System.Configuration;
using System.Runtime.InteropServices;

namespace Intel.EVLEVIA.Utils
{
    /// <summary>
    /// Checks for, downloads and installs a product update through the maker's update-service
    /// client UpdateServiceCProxy.dll. Every method returns an UpdateCommandStatus value: 0 is OK.
    /// </summary>
    public class UpdateUtils
    {
        private const string UpdateServiceProxy = "UpdateServiceCProxy.dll";

        /// <summary>
        /// The appSettings key of the folder the update client answers from.
        /// </summary>
        private const string UpdateFolderSetting = "UpdateFolder";

        /// <summary>
        /// The environment variable through which the folder reaches the update client.
        /// </summary>
        private const string UpdateFolderVariable = "EVLEVIA_UPDATE_FOLDER";

        /// <summary>
        /// Called during a download: event 2 = progress (info points to a DownloadProgressInfo),
        /// event 1 = done; any other event is an error.
        /// </summary>
        public delegate int SetEventCallback(int eventCode, IntPtr info, uint dwFiles, IntPtr userData);

        public UpdateUtils()
        {
        }

        /// <summary>
        /// Opens an update session; release it with Cleanup.
        /// </summary>
        public int InitUpdate(out IntPtr session)
        {
            PassUpdateFolder();
            return NativeMethods.EvleviaClientUpdateUtilsInit(out session);
        }

        /// <summary>
        /// Whether an update is available (UpdateAvailable) or not (NoUpdateAvaliable).
        /// </summary>
        public int GetUpdateStatus(IntPtr session, out EvleviaUpdateStatus status)
        {
            return NativeMethods.EvleviaClientUpdateUtilsGetStatus(session, out status);
        }

        /// <summary>
        /// Opens a session and downloads the update into it, reporting through the callback; the
        /// status then says what was downloaded (NotNeeded when there is no update).
        /// </summary>
        public int DownloadUpdate(out IntPtr session, out EvleviaUpdateStatus status, SetEventCallback callback)
        {
            PassUpdateFolder();
            return NativeMethods.EvleviaClientUpdateUtilsDownload(out session, out status, callback, IntPtr.Zero);
        }

        /// <summary>
        /// Installs the update the session downloaded.
        /// </summary>
        public int InstallUpdate(IntPtr session)
        {
            return NativeMethods.EvleviaClientUpdateUtilsInstall(session);
        }

        /// <summary>
        /// Releases the session and what it downloaded; a zero session is ignored.
        /// </summary>
        public void Cleanup(IntPtr session)
        {
            if (session != IntPtr.Zero)
            {
                NativeMethods.EvleviaClientUpdateUtilsCleanup(session);
            }
        }

        /// <summary>
        /// Hands the configured update folder to the update client; without the setting the
        /// client finds no update.
        /// </summary>
        private static void PassUpdateFolder()
        {
            var folder = ConfigurationManager.AppSettings[UpdateFolderSetting];
            Environment.SetEnvironmentVariable(UpdateFolderVariable, string.IsNullOrEmpty(folder) ? null : folder);
        }

        private static class NativeMethods
        {
            [DllImport(UpdateServiceProxy)]
            public static extern int EvleviaClientUpdateUtilsInit(out IntPtr session);

            [DllImport(UpdateServiceProxy)]
            public static extern int EvleviaClientUpdateUtilsGetStatus(IntPtr session, out EvleviaUpdateStatus status);

            [DllImport(UpdateServiceProxy)]
            public static extern int EvleviaClientUpdateUtilsDownload(out IntPtr session, out EvleviaUpdateStatus status,
                                                                      SetEventCallback callback, IntPtr userData);

            [DllImport(UpdateServiceProxy)]
            public static extern int EvleviaClientUpdateUtilsInstall(IntPtr session);

            [DllImport(UpdateServiceProxy)]
            public static extern void EvleviaClientUpdateUtilsCleanup(IntPtr session);
        }
    }

    /// <summary>
    /// Result codes of UpdateUtils.
    /// </summary>
    public static class UpdateUtilsConstants
    {
        public const int EvleviaClientUpdateUtilsErrorOk = (int)UpdateCommandStatus.OK;
    }

    /// <summary>
    /// What a progress event (2) of UpdateUtils.SetEventCallback points to.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class DownloadProgressInfo
    {
        public ulong currentBytes;
        public ulong totalByes;
    }
}
