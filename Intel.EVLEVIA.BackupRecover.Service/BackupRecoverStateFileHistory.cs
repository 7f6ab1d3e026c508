/*
 * State for File History configuration. Its Start replaces the base Start, so it neither
 * subscribes to Windows task updates nor posts a Start message, and its task-update and entry
 * handlers do nothing.
 */
using System.Diagnostics;
using Intel.EVLEVIA.BackupRecover.Common;

namespace Intel.EVLEVIA.BackupRecover.Service
{
    internal class BackupRecoverStateFileHistory : BackupRecoverStateBase
    {
        public BackupRecoverStateFileHistory(BackupRecoverContext context)
            : base(context)
        {
        }

        public override void Start()
        {
            var log = new EventLog();
            log.Log = "MyCustomLog";
            log.EntryWritten += MyOnEntryWritten;
            log.EnableRaisingEvents = true;
        }

        public static void MyOnEntryWritten(object source, EntryWrittenEventArgs e)
        {
        }

        protected override void WindowsBackupRestoreTaskUpdate(string name)
        {
        }
    }
}
