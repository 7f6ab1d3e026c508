/*
 * State for a configured Windows backup. While the Windows task stays enabled it keeps the Health
 * Center task registered, and once the task is disabled it unregisters and drops back to
 * NotConfigured. Updates are ignored whenever the user has selected the Health Center task.
 */
using Intel.EVLEVIA.BackupRecover.Common;
using Intel.EVLEVIA.PCHealthCenter.Common;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.BackupRecover.Service
{
    internal class BackupRecoverStateConfiguredInTheOffice : BackupRecoverStateBase
    {
        public BackupRecoverStateConfiguredInTheOffice(BackupRecoverContext context)
            : base(context)
        {
        }

        protected override void WindowsBackupRestoreTaskUpdate(string name)
        {
            var whbrTask = GetHealthCenterTask();
            if (whbrTask != null && whbrTask.IsSelected)
            {
                return;
            }

            if (Context.WindowsBackupRestoreTask.Enabled)
            {
                // we are either in-headquarter network or the user has entered Health Center
                SetOrCheckHealthCenterTask();
            }
            else
            {
                // we left the headquarter
                UnregisterHealthCenterTask();   
                // Saves NotConfigured and triggers construction of that state.
                BackupRecoverStateChange(BackupRecoverConfigurationState.NotConfigured);
            }
        }
    }
}
