/*
 * Supplies the import settings description by filling the product name into a resource format
 * string for the import and export view.
 */
using System.Windows;
using Intel.EVLEVIA.Common.Configuration;
using Intel.EVLEVIA.Common.UI;
using Intel.EVLEVIA.Common.UI.Controls;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.UI.ViewModels
{
    /// <summary>
    /// ImportExportSettingsViewModel
    /// </summary>
    class ImportExportSettingsViewModel : ViewModelBase
    {
        public string ImportSettingsDescription
        {
            get { return string.Format(Common.UI.Properties.Resources.ImportExportSettingsViewModel_importSettingsDescription_, ProductName); }
        }
    }
}
