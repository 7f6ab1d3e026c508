using System;
using System.IO;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.Common.Configuration
{
    /// <summary>
    /// Folders and names shared by the service and the applications.
    /// </summary>
    public static class GlobalApplicationInfo
    {
        /// <summary>
        /// The service's data folder under the common application data, with a trailing separator.
        /// </summary>
        public static string ApplicationDataPath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                    LocalizedMessages.GetMessage(NonLocalizedMessagesId.ProgramDataFolderName)) + Path.DirectorySeparatorChar;
            }
        }

        /// <summary>
        /// The folder of the data that the applications share.
        /// </summary>
        public static string ApplicationGuiDataPath
        {
            get { return Path.Combine(ApplicationDataPath, LocalizedMessages.GetMessage(NonLocalizedMessagesId.GuiData)); }
        }

        private static string _productName;

        /// <summary>
        /// The id under which the main application's messages are kept.
        /// </summary>
        public static readonly Guid EvleviaUiGuid = new Guid("5d0d37c4-43b6-4c5b-9d36-6f0e8f1a2c11");

        /// <summary>
        /// The energy saver's id: the service's EnergySaverImpl.ApplicationId.
        /// </summary>
        public static readonly Guid EnergySaverGuid = new Guid("2ad19030-c6ee-432c-8769-087be0d016c8");

        /// <summary>
        /// The backup and recover applet's id: the service's BackupRecoverImpl.ApplicationId.
        /// </summary>
        public static readonly Guid BackupRecoverGuid = new Guid("3a42fd7a-7e4a-4b60-ad1e-51c51f269b0d");

        /// <summary>
        /// The product name in the current culture; ResetData reads it anew after a culture change.
        /// </summary>
        public static string ProductName
        {
            get { return _productName ?? (_productName = LocalizedMessages.GetMessage(MessagesId.ProductName)); }
        }

        /// <summary>
        /// The health center's name in the current culture.
        /// </summary>
        public static string PcHealthAppName
        {
            get { return LocalizedMessages.GetMessage(MessagesId.PcHealthApplicationName); }
        }

        public static string NonLocalizedProductName
        {
            get { return LocalizedMessages.GetUnlocalizedMessage(MessagesId.ProductName); }
        }

        /// <summary>
        /// The wireless display applet's id.
        /// </summary>
        public static readonly Guid WirelessDisplayGuid = new Guid("0b7d4c5e-2f3a-4e61-9a8c-5d1e7f20b934");

        /// <summary>
        /// Whether the last update check of this process found an update.
        /// </summary>
        public static bool UpdateAvailable { get; set; }

        /// <summary>
        /// Set by a front end when its start failed beyond repair; it then composes nothing more.
        /// </summary>
        public static bool UnRecoverableErrorFound { get; set; }

        /// <summary>
        /// The OEM branding a front end reads from its settings (UiSettingsData): the logos are
        /// the UI's image objects (BitmapImage), typed object so that this assembly holds no UI
        /// types; the desktop icon is the icon file's path.
        /// </summary>
        public static object CustomLogoLeft { get; set; }

        public static object CustomLogoRight { get; set; }

        public static bool LeftLogoExists
        {
            get { return CustomLogoLeft != null; }
        }

        public static string DesktopIconOriginalString { get; set; }

        /// <summary>
        /// The background the OEM chose for the front ends (UiSettingsData).
        /// </summary>
        public static BackgroundColorTheme BackgroundColor { get; set; }

        public static void ResetData()
        {
            _productName = null;
        }
    }
}
