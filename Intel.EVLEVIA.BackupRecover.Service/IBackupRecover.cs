using System;
using System.ComponentModel.Composition;
using Intel.EVLEVIA.BackupRecover.Common;
using Intel.EVLEVIA.ConfigurationData;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.Utils;
using Microsoft.Win32;
using Intel.EVLEVIA.PCHealthCenter.Common;
using System.Security;

namespace Intel.EVLEVIA.BackupRecover.Service
{
    /// <summary>
    /// State change event for the BackupRecover feature
    /// </summary>
    internal delegate void BackupRecoverStateChanged();
    /// <summary>
    /// Backup and recovery operations exposed through WMI by EVLEVIA_BackupRecover; the implementation
    /// is supplied by MEF import.
    /// </summary>
    public interface IBackupRecover
    {
        /// <summary>
        /// Stops the backup recover.
        /// </summary>
        void BackupRecoverStop();
        /// <summary>
        /// Starts the backup recover.
        /// </summary>
        void BackupRecoverStart();
        /// <summary>
        /// Gets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        TaskStatus Status { get; }

        /// <summary>
        /// Gets the last time file history run.
        /// </summary>
        /// <param name="sid">The sid.</param>
        /// <returns></returns>
        DateTime GetLastTimeFileHistoryRun(string sid);

        /// <summary>
        /// Gets the state.
        /// </summary>
        /// <value>
        /// The state.
        /// </value>
        BackupRecoverConfigurationState State { get; }   

        /// <summary>
        /// Gets the last time the task run.
        /// </summary>
        /// <value>
        /// The last time task run.
        /// </value>
        DateTime LastTimeTaskRun { get; }

        /// <summary>
        /// Gets the next time scheduled.
        /// </summary>
        /// <value>
        /// The next time scheduled.
        /// </value>
        DateTime NextTimeScheduled { get; }
        
        /// <summary>
        /// Gets the scheduled data.
        /// </summary>
        /// <value>
        /// The scheduled data.
        /// </value>
        WindowsTaskSchedulerTask.ScheduledData ScheduledData { get; }

        /// <summary>
        /// Gets the name of the windows backup target.
        /// </summary>
        /// <value>
        /// The name of the windows backup target.
        /// </value>
        string WindowsBackupTarget { get; }

        /// <summary>
        /// Gets the name of the external backup target.
        /// </summary>
        /// <value>
        /// The name of the external backup target.
        /// </value>
        string ExternalBackupTarget { get; }

        /// <summary>
        /// Gets the backup partition info.
        /// </summary>
        /// <value>
        /// The backup partition info.
        /// </value>
        BackupPartitionInfo BackupPartitionInfo { get; }

        /// <summary>
        /// Configures the state.
        /// </summary>
        void ConfigureState();

        /// <summary>
        /// Starts the file history.
        /// </summary>
        void StartFileHistory();

        /// <summary>
        /// Creates the backup partition.
        /// </summary>
        void CreatePartition();
    }

}
