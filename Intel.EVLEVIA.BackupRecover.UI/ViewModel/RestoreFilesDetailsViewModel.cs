using Intel.EVLEVIA.Common.UI;
using System.Windows.Input;


namespace Intel.EVLEVIA.BackupRecover.UI.ViewModel
{
    /// <summary>
    /// Both commands take the owning Window as their parameter. Restore files opens File History's
    /// restore; the Windows restore command does nothing when run.
    /// </summary>
    class RestoreFilesDetailsViewModel : ViewModelBase
    {
        public IBackupRecover Service { get; set; }

        public ICommand RestoreFilesCommand
        {
            get
            {
                return new RelayCommand<System.Windows.Window>(p =>
                {
                    Service.BrowseRestoredFiles();
                });
            }
        }

        public ICommand LaunchWindowsRestoreCommand
        {
            get
            {
                return new RelayCommand<System.Windows.Window>(p =>
                {
                });
            }
        }
    }
}
