using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.PCHealthCenter.Common
{
    /// <summary>
    /// Windows Backup's own scheduled task: whether the user enabled it, its schedule and its runs.
    /// </summary>
    public class WindowsBackupRestoreTask : WindowsTaskSchedulerTask
    {
        public WindowsBackupRestoreTask(TaskData taskData, ILogger logger) : base(taskData, logger)
        {
        }

        protected override string TaskPath => @"\Microsoft\Windows\WindowsBackup\AutomaticBackup";

        protected override string Command => @"%windir%\system32\sdclt.exe";

        protected override string Arguments => "/KICKOFF";

        /// <summary>
        /// The task belongs to Windows Backup: an Off or Disable frequency only stops the health
        /// center from following it and leaves the task as the user set it.
        /// </summary>
        public override void ScheduleTask()
        {
            if (WantedEnabled)
            {
                base.ScheduleTask();
            }
        }
    }
}
