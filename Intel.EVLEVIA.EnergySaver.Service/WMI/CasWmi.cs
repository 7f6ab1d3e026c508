using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Instrumentation;
using System.Security;
using Intel.EVLEVIA.Common.Contracts;
using Intel.EVLEVIA.EnergySaver.Common;

namespace Intel.EVLEVIA.EnergySaver.Service.WMI
{
    /// <summary>
    /// Exposed to WMI consumers as EVLEVIA_EnergySaver; Version is its only key, so every query sees
    /// the same single instance.
    /// </summary>
    [ManagementEntity(Name = "EVLEVIA_EnergySaver", Singleton = false)]
    public class EVLEVIA_EnergySaver : WmiImportedBase<EnergySaverWmiImports>
    {
        private const string ComponentVersion = "1.0.0";

        /// <summary>
        /// Gets the version
        /// </summary>
        [ManagementKey]
        public string Version
        {
            get
            {
                return ComponentVersion;
            }
        }

        [ManagementProbe]
        public int ConfigurationStatus
        {
            get;
            set;
        }

        /// <summary>
        /// The bound version is ignored; the instance reports the current configuration status.
        /// </summary>
        [ManagementBind]
        public EVLEVIA_EnergySaver([ManagementName("Version")]string version)
        {
            ConfigurationStatus = (int)Imports.EnergySaver.ConfigurationStatus;
        }

        [ManagementEnumerator]
        public static IEnumerable<EVLEVIA_EnergySaver> Enumerate()
        {

            EVLEVIA_EnergySaver mif = null;

            try
            {
                // If reading the status throws, the error is logged and passed on to the consumer.
                mif = new EVLEVIA_EnergySaver(ComponentVersion);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }

            yield return mif;
        }

        /// <summary>
        /// Launch schedule task
        /// </summary>
        [ManagementTask]
        public static int ScheduleTask(
                    bool IsSelected,
                    int DayOfWeek,
                    double WakeTimeOfDayInMinutes,
                    double SleepTimeOfDayInMinutes,
                    string SubmissionID
            )
        {

            // DayOfWeek is cast without a range check, so values outside 0 to 6 reach ScheduleTask
            // unchanged.
            var taskData = new TaskData
            {
                DayOfWeek = (System.DayOfWeek)DayOfWeek,
                IsSelected = IsSelected,
                SleepTimeOfDayInMinutes = SleepTimeOfDayInMinutes,
                WakeTimeOfDayInMinutes = WakeTimeOfDayInMinutes,
            };

            // The scheduling call runs through SafeRunWmiTask, whose int result is returned to the
            // WMI caller.
            return SafeRunWmiTask(() => Imports.EnergySaver.ScheduleTask(taskData, SubmissionID), (SecureString)null, false, true, false);
        }
    }

    [ManagementEntity(Name = "EVLEVIA_EnergySaverTasks", Singleton = false)]
    public class EVLEVIA_EnergySaverTasks : WmiImportedBase<EnergySaverWmiImports>
    {
        [ManagementKey]
        public int DayOfWeek
        {
            get;
            set;
        }

        [ManagementProbe]
        public bool IsSelected
        {
            get;
            set;
        }

        [ManagementProbe]
        public double WakeTimeOfDayInMinutes
        {
            get;
            set;
        }

        [ManagementProbe]
        public double SleepTimeOfDayInMinutes
        {
            get;
            set;
        }
        [ManagementProbe]
        public string SubmissionID { get; set; }

        /// <summary>
        /// Binding by DayOfWeek reads that day's stored schedule; a day not stored keeps the
        /// defaults.
        /// </summary>
        [ManagementBind]
        public EVLEVIA_EnergySaverTasks([ManagementName("DayOfWeek")] int dayOfWeek)
        {
            DayOfWeek = dayOfWeek;
            var task = Imports.EnergySaver.EnumerateTasks().FirstOrDefault(item => (int)item.DayOfWeek == dayOfWeek);
            if (task != null)
            {
                IsSelected = task.IsSelected;
                SleepTimeOfDayInMinutes = task.SleepTimeOfDayInMinutes;
                WakeTimeOfDayInMinutes = task.WakeTimeOfDayInMinutes;
            }
        }
        /// <summary>
        /// The enumerate methods are call on the initial request from a WMI consumer.
        ///
        /// Returns one instance for each scheduled energy saver task.
        /// </summary>
        [ManagementEnumerator]
        public static IEnumerable<EVLEVIA_EnergySaverTasks> Enumerate()
        {
            try
            {
                // SubmissionID is never filled here, so enumerated tasks report it as null.
                return Imports.EnergySaver.EnumerateTasks()
                        .Select(task => new EVLEVIA_EnergySaverTasks((int)task.DayOfWeek))
                        .ToList();

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }

        }
    }
}
