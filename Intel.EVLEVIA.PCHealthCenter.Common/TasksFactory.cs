using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.PCHealthCenter.Common
{
    /// <summary>
    /// Builds the task object for a task's data.
    /// </summary>
    public static class TasksFactory
    {
        /// <summary>
        /// The Windows Backup task is Windows' own; every other type is a task of the product's
        /// scheduler folder that runs the data's command.
        /// </summary>
        public static HealthCenterTaskBase GetTask(TaskData taskData, ILogger logger)
        {
            return taskData.TaskType == TaskType.WindowsBackupRestore
                       ? new WindowsBackupRestoreTask(taskData, logger)
                       : new WindowsTaskSchedulerTask(taskData, logger);
        }
    }
}
