/*
 * Exposes the Isv software-monitor entries to WMI, one instance per executable name, with its
 * executable type, owning application name and Guid. Enumeration maps each record from the
 * imported service manager into an instance. The type travels as an int that the Type setter
 * validates against ExcecutableType.
 */
using System.Linq;
using System.Management.Instrumentation;
using Intel.EVLEVIA.Common.Contracts;
using Intel.EVLEVIA.IsvSdk.Common;

namespace Intel.EVLEVIA.ServiceManager.Service.WMI
{
    [ManagementEntity(Name = "EVLEVIA_IsvSoftwareMonitorTasks", Singleton = false)]
    public class EVLEVIA_IsvSoftwareMonitorTasks : WmiImportedBase<EnrollmentWmiImports>
    {
        [ManagementKey]
        public string ExecutableName
        {
            get;
            set;
        }

        private Intel.EVLEVIA.IsvSdk.Common.ExcecutableType _type;

        [ManagementProbe]
        public int Type
        {
            get
            {
                return (int)_type;
            }

            set
            {
                // An int that names no ExcecutableType member throws ArgumentException. During
                // Enumerate that throw happens inside the try, so it ends the whole listing with a
                // logged error and a null result.
                if (!System.Enum.IsDefined(typeof(Intel.EVLEVIA.IsvSdk.Common.ExcecutableType),
                                           (Intel.EVLEVIA.IsvSdk.Common.ExcecutableType)value))
                {
                    throw new System.ArgumentException();
                }

                _type = (Intel.EVLEVIA.IsvSdk.Common.ExcecutableType)value;
            }
        }

        [ManagementProbe]
        public string ApplicationName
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

        [ManagementEnumerator]
        public static System.Collections.Generic.IEnumerable<EVLEVIA_IsvSoftwareMonitorTasks> Enumerate()
        {
            try
            {
                var applications = Imports.ServiceManager.EnumerateIsvSwApplications();

                // The record's ExcecutableType is cast to int and passed back through the
                // validating setter; ToList forces all of this to run inside the try.
                return applications.Select(task => new EVLEVIA_IsvSoftwareMonitorTasks(task.ExecutableName)
                {
                    Type = (int)task.ExcecutableType,
                    ApplicationName = task.ApplicationName,
                    Guid = task.Guid
                }).ToList();
            }
            catch (System.Exception exc)
            {
                Imports.Logger.Error(exc);
            }

            return null;
        }

        [ManagementBind]
        public EVLEVIA_IsvSoftwareMonitorTasks([ManagementName("ExecutableName")] string executableName)
        {
            // An exception from setting the key is logged through Logger instead of escaping the
            // bind constructor.
            try
            {
                this.ExecutableName = executableName;
            }
            catch (System.Exception exc)
            {
                Logger.Error(exc);
            }
        }
    }
}
