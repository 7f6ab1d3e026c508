using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace Intel.EVLEVIA.BackupRecover.Common.WMI
{
    /// <summary>
    /// The client side of the service's WMI class EVLEVIA_BackupRecover: the Windows Backup task's
    /// state and schedule, and the backup tasks.
    /// </summary>
    public class BackupRecover
    {
        private const string ClassName = "EVLEVIA_BackupRecover";

        private BackupRecover(ManagementBaseObject instance)
        {
            ExternalBackupTarget = (string)instance["ExternalBackupTarget"];
            WindowsBackupTarget = (string)instance["WindowsBackupTarget"];
            LastTimeTaskRun = (DateTime)instance["LastTimeTaskRun"];
            NextTimeScheduled = (DateTime)instance["NextTimeScheduled"];
            State = Convert.ToInt32(instance["State"]);
            Status = Convert.ToInt32(instance["Status"]);
            ScheduledInterval = Convert.ToInt32(instance["ScheduledInterval"]);
            ScheduledDayOfWeek = Convert.ToInt32(instance["ScheduledDayOfWeek"]);
            ScheduledDayOfMonth = Convert.ToInt32(instance["ScheduledDayOfMonth"]);
            ScheduledTimeOfDay = Convert.ToInt32(instance["ScheduledTimeOfDay"]);
        }

        /// <summary>
        /// The namespace every call goes to; root\SynoLor until set.
        /// </summary>
        public static ManagementScope StaticScope { get; set; }

        public string ExternalBackupTarget { get; private set; }
        public string WindowsBackupTarget { get; private set; }
        public DateTime LastTimeTaskRun { get; private set; }
        public DateTime NextTimeScheduled { get; private set; }
        /// <summary>
        /// A BackupRecoverConfigurationState.
        /// </summary>
        public int State { get; private set; }
        /// <summary>
        /// The backup task's TaskStatus.
        /// </summary>
        public int Status { get; private set; }
        /// <summary>
        /// A TaskFrequency.
        /// </summary>
        public int ScheduledInterval { get; private set; }
        public int ScheduledDayOfWeek { get; private set; }
        public int ScheduledDayOfMonth { get; private set; }
        public int ScheduledTimeOfDay { get; private set; }

        public static BackupRecoverCollection GetInstances()
        {
            using (var backups = Class())
            {
                return new BackupRecoverCollection(backups.GetInstances().Cast<ManagementBaseObject>().Select(instance => new BackupRecover(instance)).ToList());
            }
        }

        /// <summary>
        /// Sets the backup up for the office; 0 on success, else the service's error code.
        /// </summary>
        public static int Configure()
        {
            using (var backups = Class())
            {
                return Convert.ToInt32(backups.InvokeMethod("Configure", new object[0]));
            }
        }

        /// <summary>
        /// '\0' stands for no letter.
        /// </summary>
        public static int GetBackupPartitionInfo(out char candidatePartitionDriveLetter, out char partitionDriveLetter, out long partitionSize)
        {
            var args = new object[3];
            int result;
            using (var backups = Class())
            {
                result = Convert.ToInt32(backups.InvokeMethod("GetBackupPartitionInfo", args));
            }
            candidatePartitionDriveLetter = Convert.ToChar(args[0]);
            partitionDriveLetter = Convert.ToChar(args[1]);
            partitionSize = Convert.ToInt64(args[2]);
            return result;
        }

        /// <summary>
        /// The last successful File History run of the user with this SID; DateTime.MinValue when
        /// none is logged.
        /// </summary>
        public static DateTime GetLastTimeFileHistoryRun(string sid)
        {
            using (var backups = Class())
            {
                return (DateTime)backups.InvokeMethod("GetLastTimeFileHistoryRun", new object[] { sid });
            }
        }

        /// <summary>
        /// Creates the backup partition with the service password; 0 on success, else the
        /// service's error code.
        /// </summary>
        public static int CreatePartition(char[] servicePassword)
        {
            using (var backups = Class())
            {
                return Convert.ToInt32(backups.InvokeMethod("CreatePartition", new object[] { servicePassword }));
            }
        }

        private static ManagementClass Class()
        {
            return new ManagementClass(StaticScope ?? new ManagementScope(@"root\SynoLor"), new ManagementPath(ClassName), null);
        }

        public class BackupRecoverCollection : IEnumerable<BackupRecover>
        {
            private readonly List<BackupRecover> _items;

            internal BackupRecoverCollection(List<BackupRecover> items)
            {
                _items = items;
            }

            public int Count => _items.Count;

            public IEnumerator<BackupRecover> GetEnumerator() => _items.GetEnumerator();

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }
}
