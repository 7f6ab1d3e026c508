using Intel.EVLEVIA.Common.UI;
using System.Windows.Input;


namespace Intel.EVLEVIA.BackupRecover.UI.ViewModel
{
    /// <summary>
    /// Both commands take the owning Window as their parameter, and both currently do nothing when
    /// run.
    /// </summary>
    class RestoreFilesDetailsViewModel : ViewModelBase
    {
        public ICommand RestoreFilesCommand
        {
            get
            {
                return new RelayCommand<System.Windows.Window>(p =>
                {                    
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
