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

        public static string ProductName
        {
            get { return LocalizedMessages.GetMessage(MessagesId.ProductName); }
        }
    }
}
