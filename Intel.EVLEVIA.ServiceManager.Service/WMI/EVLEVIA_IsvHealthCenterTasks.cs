/*
 * Exposes the Isv health tasks to WMI, one instance per task, keyed by its name and carrying its
 * command, arguments, Guid and run frequency. Enumeration copies each task record from the
 * imported service manager into an instance. If anything throws, it logs the error and returns
 * null.
 */
using System.Linq;
using System.Management.Instrumentation;
using Intel.EVLEVIA.Common.Contracts;
using Intel.EVLEVIA.IsvSdk.Common;

namespace Intel.EVLEVIA.ServiceManager.Service.WMI
{
    [ManagementEntity(Name = "EVLEVIA_IsvHealthCenterTasks", Singleton = false)]
    public class EVLEVIA_IsvHealthCenterTasks : WmiImportedBase<EnrollmentWmiImports>
    {
        [ManagementKey]
        public string Name
        {
            get;
            set;
        }

        [ManagementProbe]
        public string ExecutionCommand
        {
            get;
            set;
        }

        [ManagementProbe]
        public string Guid
        {
            get;
            set;
        }

        [ManagementProbe]
        public string ExecutionCommandArguments
        {
            get;
            set;
        }

        [ManagementProbe]
        public int TaskFrequency
        {
            get;
            set;
        }

        [ManagementBind]
        public EVLEVIA_IsvHealthCenterTasks([ManagementName("Name")] string name)
        {
            this.Name = name;
        }

        [ManagementEnumerator]
        public static System.Collections.Generic.IEnumerable<EVLEVIA_IsvHealthCenterTasks> Enumerate()
        {
            try
            {
                var tasks = Imports.ServiceManager.EnumerateIsvHealthTasks();

                // The record's ExecutionCommandPath becomes ExecutionCommand, and TaskFrequency is
                // cast to int with no range check. ToList keeps every read inside the try.
                return tasks.Select(task => new EVLEVIA_IsvHealthCenterTasks(task.Name)
                {
                    ExecutionCommand = task.ExecutionCommandPath,
                    TaskFrequency = (int)task.TaskFrequency,
                    ExecutionCommandArguments = task.ExecutionCommandArguments,
                    Guid = task.Guid
                }).ToList();
            }
            catch (System.Exception exc)
            {
                // The error is logged and null is returned in place of the list.
                Imports.Logger.Error(exc);
            }

            return null;
        }
    }

}
