/*
 * Connects the host's service lifecycle to the imported IBackupRecover: Start and Restart both
 * call BackupRecoverStart, which builds and starts a new state object each time, and Stop calls
 * BackupRecoverStop.
 */
using System.ComponentModel.Composition;
using Intel.EVLEVIA.Common.Contracts;

namespace Intel.EVLEVIA.BackupRecover.Service
{
    [Export(typeof(ServicePiece))]
    internal class BackupRecoverServicePiece : ServicePiece
    {
        [Import]
        private IBackupRecover _backupRecover;

        public override void Restart()
        {
            _backupRecover.BackupRecoverStart(); 
        }

        public override void Start()
        {
            _backupRecover.BackupRecoverStart();
        }

        public override void Stop()
        {
            _backupRecover.BackupRecoverStop();
        }
    }
}
