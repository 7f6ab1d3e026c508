using System;
using System.Collections.Generic;
using System.IO;
using Intel.EVLEVIA.PCHealthCenter.Common;

namespace Intel.EVLEVIA.PCHealthCenter.Service
{
    /// <summary>
    /// The tasks the health center recommends: the browser cleanup tool (next to the service) for
    /// temporary Internet files and for cookies, weekly.
    /// </summary>
    internal static class DefaultTasks
    {
        private const string CleanupTool = "HealthCenter.CleanupTool.exe";

        public static IEnumerable<TaskData> Get()
        {
            yield return Cleanup("Delete Temporary Internet Files", "T");
            yield return Cleanup("Delete Cookies", "C");
        }

        private static TaskData Cleanup(string name, string cleanupSwitch)
        {
            return new TaskData
            {
                Name = name,
                TaskType = TaskType.Default,
                TaskFrequency = TaskFrequency.Weekly,
                DayOfWeek = DayOfWeek.Friday,
                TimeOfDay = TimeSpan.FromHours(12),
                IsSelected = true,
                ExecutionCommand = Path.Combine(Path.GetDirectoryName(typeof(DefaultTasks).Assembly.Location), CleanupTool),
                ExecutionCommandArguments = cleanupSwitch
            };
        }
    }
}
