/*
 * Exposes the backup and recovery service to WMI as the EVLEVIA_BackupRecover class.
 * BackupRecoverWmiImports is exported through MEF and holds the IBackupRecover implementation that
 * MEF supplies to its constructor. The entity reaches that service through Imports.BackupRecover,
 * provided by WmiImportedBase. Enumerate copies the service's current state into one instance. The
 * tasks forward to service methods, mostly through SafeRunWmiTask, and return its int result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Management.Instrumentation;
using Intel.EVLEVIA.Common.Contracts;
using Intel.EVLEVIA.BackupRecover.Common;
using Intel.EVLEVIA.Utils;
using System.Security;
using Intel.EVLEVIA.PCHealthCenter.Common;

namespace Intel.EVLEVIA.BackupRecover.Service.WMI
{
    [Export]
    public sealed class BackupRecoverWmiImports
    {
        public IBackupRecover BackupRecover { get; private set; }

        /// <summary>
        /// MEF calls this constructor and passes the IBackupRecover export, so no parameterless
        /// constructor is needed.
        /// </summary>
        [ImportingConstructor]
        public BackupRecoverWmiImports(IBackupRecover backupRecover)
        {
            BackupRecover = backupRecover;
        }
    }

    /// <summary>
    /// Singleton is false, so instances are told apart by the Version key rather than there being
    /// one fixed object.
    /// </summary>
    [ManagementEntity(Name = "EVLEVIA_BackupRecover", Singleton = false)]
    public class EVLEVIA_BackupRecover : WmiImportedBase<BackupRecoverWmiImports>
    {
        /// <summary>
        /// A version string for the management entry.
        /// This versioning string allows different versions of this management entry to coexist.
        /// The string should be updated if any changes are made to the probes/tasks in this entry.  
        /// </summary>
        private const string ComponentVersion = "1.0.0";

        #region Public/Protected Properties

        [ManagementKey]
        public string Version
        {
            // Every instance reports the same constant, so all instances share one key value.
            get { return ComponentVersion; }
        }

        [ManagementProbe]
        public DateTime LastTimeTaskRun { get; set; }

        [ManagementProbe]
        public DateTime NextTimeScheduled { get; set; }

        [ManagementProbe]
        public int State { get; set; }

        [ManagementProbe]
        public int Status { get; set; }

        [ManagementProbe]
        public string WindowsBackupTarget { get; set; }

        [ManagementProbe]
        public string ExternalBackupTarget { get; set; }

        [ManagementProbe]
        public int ScheduledInterval { get; set; }

        [ManagementProbe]
        public int ScheduledTimeOfDay { get; set; }

        [ManagementProbe]
        public int ScheduledDayOfWeek { get; set; }

        [ManagementProbe]
        public int ScheduledDayOfMonth { get; set; }


        #endregion

        #region Public Methods

        /// <summary>
        /// The version argument is accepted for binding but not stored, because Version always
        /// returns ComponentVersion.
        /// </summary>
        [ManagementBind]
        public EVLEVIA_BackupRecover([ManagementName("Version")] string version)
        {
        }

        /// <summary>
        /// Enumerate the information of the current status.
        /// </summary>
        /// <returns>EVLEVIA_BackupRecover entries</returns>
        [ManagementEnumerator]
        public static IEnumerable<EVLEVIA_BackupRecover> Enumerate()
        {
            // Stays null if any service read throws; clients then get no entry.
            EVLEVIA_BackupRecover entry = null;
            try
            {
                // ScheduledData is read once into a local so the four schedule fields below all
                // come from the same snapshot.
                var scheduled = Imports.BackupRecover.ScheduledData;
                // Enum values such as Status, State, ScheduledInterval and ScheduledDayOfWeek are
                // cast to int because the probes are declared as int.
                entry = new EVLEVIA_BackupRecover(ComponentVersion)
                {
                    ExternalBackupTarget = Imports.BackupRecover.ExternalBackupTarget,
                    LastTimeTaskRun = Imports.BackupRecover.LastTimeTaskRun,
                    WindowsBackupTarget = Imports.BackupRecover.WindowsBackupTarget,
                    NextTimeScheduled = Imports.BackupRecover.NextTimeScheduled,
                    Status = (int)Imports.BackupRecover.Status,
                    State = (int)Imports.BackupRecover.State,
                    ScheduledInterval = (int)scheduled.ScheduledInterval,
                    ScheduledDayOfMonth = scheduled.ScheduledDayOfMonth,
                    ScheduledDayOfWeek = (int)scheduled.ScheduledDayOfWeek,
                    ScheduledTimeOfDay = scheduled.ScheduledTimeOfDay
                };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            
            // Enumeration yields at most one instance: none if a read above threw, otherwise
            // exactly one.
            if (null != entry) yield return entry;
        }

        /// <summary>
        /// Configure the device to deault state ready for backup.
        /// </summary>
        /// <returns></returns>
        [ManagementTask]
        public static int Configure()
        {
            // No password is passed here and the flag is false, unlike CreatePartition and
            // StartFileHistory, which pass a password and true.
            return SafeRunWmiTask(
                () =>
                    {
                        Imports.BackupRecover.ConfigureState();
                    },
                null,
                false);
        }

        [ManagementTask]
        public static DateTime GetLastTimeFileHistoryRun(string sid)
        {
            // Unlike the other tasks, this call is not wrapped in SafeRunWmiTask, so the service's
            // DateTime is returned directly and any exception from it leaves this method.
            return Imports.BackupRecover.GetLastTimeFileHistoryRun(sid);
        }

        /// <summary>
        /// Gets the backup partition info.
        /// </summary>
        /// <param name="candidatePartitionDriveLetter">The candidate partition drive letter.</param>
        /// <param name="partitionDriveLetter">The partition drive letter.</param>
        /// <param name="partitionSize">Size of the partition.</param>
        /// <returns></returns>
        [ManagementTask]
        public static int GetBackupPartitionInfo(out char candidatePartitionDriveLetter, out char partitionDriveLetter, out long partitionSize)
        {
            BackupPartitionInfo pInfo;
            // The partition info arrives through the out parameter, and the task's result code is
            // kept for return.
            int returnValue = SafeRunWmiTask<BackupPartitionInfo>(() => Imports.BackupRecover.BackupPartitionInfo, out pInfo);

            // A drive letter with no value comes back as '\0', because the out parameter is a
            // plain char.
            partitionDriveLetter = pInfo.DriveLetter != null ? pInfo.DriveLetter.Value : '\0';
            candidatePartitionDriveLetter = pInfo.CandidateDriveLetter != null ?  pInfo.CandidateDriveLetter.Value : '\0';
            partitionSize = pInfo.Size;
            return returnValue;
        }

        /// <summary>
        /// Start the file history service.
        /// </summary>
        /// <returns></returns>
        [ManagementTask]
        public static int CreatePartition(char[] servicePassword)
        {
            // The caller's char array is handed by ref to ConvertToSecureString, which turns it
            // into a SecureString for SafeRunWmiTask, together with true.
            return SafeRunWmiTask(() => Imports.BackupRecover.CreatePartition(),
                                  SecurityUtils.ConvertToSecureString(ref servicePassword), true);
        }

        [ManagementTask]
        public static int StartFileHistory(char[] servicePassword)
        {
            return SafeRunWmiTask(() =>
                                    {
                                        Imports.BackupRecover.StartFileHistory();
                                    }, 
                                    SecurityUtils.ConvertToSecureString(ref servicePassword),
                                    true);
        }

        #endregion
    }
}
