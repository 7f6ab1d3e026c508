/*
 * Exported view model that receives the IBackupRecover service through its importing constructor
 * and exposes it as Service for binding.
 */
using System.ComponentModel.Composition;
using Intel.EVLEVIA.Common.UI;

namespace Intel.EVLEVIA.BackupRecover.UI.ViewModel
{
    [Export]
    class BackupAndRestoreTasksViewModel : ViewModelBase
    {
        [ImportingConstructor]
        public BackupAndRestoreTasksViewModel(IBackupRecover service)
        {
            Service = service;
        }

        public IBackupRecover Service { get; set; }
    }
}
