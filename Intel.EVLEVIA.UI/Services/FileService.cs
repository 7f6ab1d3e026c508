/*
 * Exports a file-open service through MEF: the caller's options go onto a new Microsoft.Win32
 * OpenFileDialog, shown modally, and the chosen paths return as a sequence, empty when nothing is
 * chosen.
 */
using Intel.EVLEVIA.Common.UI.Services;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Microsoft.Win32;

namespace Intel.EVLEVIA.UI.Services
{
    /// <summary>
    /// Exported under IFileService, so importers resolve it by the interface.
    /// </summary>
    [Export(typeof(IFileService))]
    class FileService : IFileService
    {
        /// <summary>
        /// Shows a modal open dialog and returns the chosen paths.
        /// </summary>
        public IEnumerable<string> ShowFileOpen(string defaultExt = null, string filter = null, bool addExtension = false, bool dereferenceLinks = true,
            string initialDirectory = null, bool multiselect = false)
        {
            // A fresh dialog per call keeps no state between calls.
            var dialog = new OpenFileDialog
            {
                DefaultExt = defaultExt,
                Filter = filter,
                AddExtension = addExtension,
                DereferenceLinks = dereferenceLinks,
                InitialDirectory = initialDirectory,
                Multiselect = multiselect
            };

            // A cancelled dialog chooses nothing.
            if (dialog.ShowDialog() != true)
                return new string[0];

            // Single-select wraps FileName in a one-item array.
            return multiselect ? dialog.FileNames : new[] { dialog.FileName };
        }
    }
}
