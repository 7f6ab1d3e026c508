using Intel.EVLEVIA.BackupRecover.Common;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.BackupRecover.Service
{
    internal class BackupRecoverStateNotConfigured : BackupRecoverStateBase
    {
        public BackupRecoverStateNotConfigured(BackupRecoverContext context)
            : base(context)
        {
        }

        public override void Start()
        {
            // The task is checked once after subscribing, so a task enabled before start is
            // picked up without waiting for an update, and a state change it causes unsubscribes
            // this state.
            base.Start();
            WindowsBackupRestoreTaskUpdate(null);
        }

        protected override void WindowsBackupRestoreTaskUpdate(string name)
        {
            // An enabled Windows backup task registers with the health center and moves to
            // ConfiguredInTheOffice.
            if (Context.WindowsBackupRestoreTask.Enabled)
            {
                SetOrCheckHealthCenterTask();
                BackupRecoverStateChange(BackupRecoverConfigurationState.ConfiguredInTheOffice);
            }
        }
    }
}
