/*
 * Variant of the has-partition state that stays where it is on task updates instead of moving to
 * ConfiguredInTheOffice. An enabled Windows task keeps the Health Center task in step. A disabled
 * one is recreated as disabled and, unless the user selected the Health Center task, raises the
 * NoTimeMachineTargetDetected warning.
 */
using Intel.EVLEVIA.BackupRecover.Common;
using Intel.EVLEVIA.PCHealthCenter.Common;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.BackupRecover.Service
{
    internal class BackupRecoverStateConfiguredOutsideTheOffice : BackupRecoverStateHasPartition
    {
        public BackupRecoverStateConfiguredOutsideTheOffice(BackupRecoverContext context)
            : base(context)
        {
        }

        protected override void WindowsBackupRestoreTaskUpdate(string name)
        {
            if (Context.WindowsBackupRestoreTask.Enabled)
            {
                SetOrCheckHealthCenterTask();
            }
            else
            {
                // Watching is paused while the task is recreated and resumed afterwards.
                Context.WindowsBackupRestoreTask.StopWatchingForUpdates();
                Context.WindowsBackupRestoreTask.CreateAsDisabledIfTaskNotExist();
                var healthCenterTask = GetHealthCenterTask();

                if (healthCenterTask == null || !healthCenterTask.IsSelected)
                {
                    // Stored under EvleviaError, the key that IgnoreMessage can suppress and
                    // SetOrCheckHealthCenterTask resets to Info.
                    Context.SeverityStateBookkeeper.Set(MessagesId.EvleviaError.ToString(), SeverityLevel.Warning);
                    Context.Messages.AddMessage(BackupRecoverImpl.ApplicationId, MessagesId.Name, MessagesId.NoTimeMachineTargetDetected, SeverityLevel.Warning, Context.SeverityStateBookkeeper.State);  
                }

                Context.WindowsBackupRestoreTask.StartWatchingForUpdates();
            }
        }
    }
}
