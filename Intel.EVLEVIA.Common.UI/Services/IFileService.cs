using System.Collections.Generic;

namespace Intel.EVLEVIA.Common.UI.Services
{
    /// <summary>
    /// Asks the user for files to open (implemented and exported by the main UI).
    /// </summary>
    public interface IFileService
    {
        /// <summary>
        /// The paths the user chose.
        /// </summary>
        IEnumerable<string> ShowFileOpen(string defaultExt = null, string filter = null, bool addExtension = false,
            bool dereferenceLinks = true, string initialDirectory = null, bool multiselect = false);
    }
}
