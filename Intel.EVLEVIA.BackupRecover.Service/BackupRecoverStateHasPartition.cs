/*
 * State reached after CreatePartition. It waits for the Windows backup task to become enabled,
 * then registers or checks the Health Center task and switches to ConfiguredInTheOffice.
 */
using Intel.EVLEVIA.BackupRecover.Common;
using Intel.EVLEVIA.PCHealthCenter.Common;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.BackupRecover.Service
{
    internal class BackupRecoverStateHasPartition : BackupRecoverStateBase
    {
        public BackupRecoverStateHasPartition(BackupRecoverContext context)
            : base(context)
        {
        }

        public override void Start()
        {
            base.Start();
        }

        protected override void WindowsBackupRestoreTaskUpdate(string name)
        {
            if (Context.WindowsBackupRestoreTask.Enabled)
            {
                SetOrCheckHealthCenterTask();
                // Runs after the Health Center task is handled; the change unsubscribes this state
                // and builds the next one.
                BackupRecoverStateChange(BackupRecoverConfigurationState.ConfiguredInTheOffice);
            }
        }
    }
}
