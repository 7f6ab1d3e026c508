/*
 * Defines a dialog view model whose details part is an empty view model; the constructor sets the
 * dialog title from resources and creates that details object.
 */
using Intel.EVLEVIA.Common.UI;
using Intel.EVLEVIA.Common.UI.Properties;
using Intel.EVLEVIA.Common.UI.ViewModels;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.BackupRecover.UI.ViewModel
{
    class BackupAndRestoreSelectionHelpDetailsViewModel : ViewModelBase
    {
        
    }

    class BackupAndRestoreSelectionHelpViewModel : DialogViewViewModel<BackupAndRestoreSelectionHelpDetailsViewModel>
    {
        public BackupAndRestoreSelectionHelpViewModel()
        {
            Title = Resources.ScenarioSelectionView_OutsideTheOffice;
            DetailsViewModel = new BackupAndRestoreSelectionHelpDetailsViewModel();
        }
    }
}
