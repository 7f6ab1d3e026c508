/*
 * Sets up the page for restoring files. The constructor hides the restore-defaults and save
 * buttons, takes the title and subtitle from resources and attaches a new
 * RestoreFilesDetailsViewModel as the page's details.
 */
using Intel.EVLEVIA.Common.UI.ViewModels;
using System.Windows.Input;
using Intel.EVLEVIA.Common.UI;
using Intel.EVLEVIA.BackupRecover.UI.View;
using Intel.EVLEVIA.Common.UI.Properties;
using Microsoft.Win32;
namespace Intel.EVLEVIA.BackupRecover.UI.ViewModel
{
    class RestoreFilesViewModel : SetupViewModelBase<RestoreFilesDetailsViewModel>
    {
        public RestoreFilesViewModel()
        {
            RestoreDefaultsIsVisible = false;
            SaveIsVisible = false;
            
            SetupTitle = Resources.Data_Backup_and_Restore_App_Name;
            SetupSubTitle1 = Resources.RestoreFilesViewModel_RestoreFilesViewModel_RESTORE_FILES;            
            DetailsViewModel = new RestoreFilesDetailsViewModel();
        }

        /// <summary>
        /// Both command overrides return commands whose action does nothing, matching the buttons
        /// hidden in the constructor, and each read creates a new command.
        /// </summary>
        public override ICommand RestoreDefaultsCommand
        {
            get
            {
                return new RelayCommand(delegate(object param)
                                            {
                                            });
            }
        }

        public override ICommand SaveCommand
        {
            get
            {
                return new RelayCommand(delegate(object param)
                                            {
                                            });
            }
        }       
    }
}
