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

        public static void ResetData()
        {
            _productName = null;
        }
    }
}
