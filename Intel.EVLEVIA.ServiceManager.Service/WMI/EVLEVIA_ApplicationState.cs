/*
 * Publishes each application's current severity level over WMI, one instance per application,
 * keyed by application id. The enumerator reads id-to-severity pairs from the imported service
 * manager and builds one instance for each pair. The bind constructor lets WMI address a single
 * instance by its id. Severity crosses the WMI boundary as an int and is checked against
 * SeverityLevel on every set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Management.Instrumentation;
using Intel.EVLEVIA.Common.Contracts;
using Intel.EVLEVIA.ServiceManager.Common;

namespace Intel.EVLEVIA.ServiceManager.Service.WMI
{
    [ManagementEntity(Name = "EVLEVIA_ApplicationState", Singleton = false)]
    public class EVLEVIA_ApplicationState : WmiImportedBase<EnrollmentWmiImports>
    {
        [ManagementBind]
        public EVLEVIA_ApplicationState([ManagementName("ApplicationId")] string applicationId)
        {
            this.ApplicationId = applicationId;
        }

        public EVLEVIA_ApplicationState()
        {

        }

        [ManagementKey]
        public string ApplicationId
        {
            get;
            set;
        }

        private SeverityLevel _applicationSeverityLevel;

        [ManagementProbe]
        public int ApplicationSeverityLevel
        {
            get
            {
                return (int)_applicationSeverityLevel;
            }

            set
            {
                // Casting the int first lets Enum.IsDefined test it against the named
                // SeverityLevel members; any other number throws ArgumentException and leaves the
                // stored value unchanged.
                if (!System.Enum.IsDefined(typeof(SeverityLevel),
                                           (SeverityLevel)value))
                {
                    throw new System.ArgumentException();
                }

                _applicationSeverityLevel = (SeverityLevel)value;
            }
        }

        [ManagementEnumerator]
        public static IEnumerable<EVLEVIA_ApplicationState> Enumerate()
        {
            // Select is lazy and there is no try here, so a failure from the import or from the
            // severity setter reaches the WMI caller during iteration.
            return
                Imports.ServiceManager.ApplicationState().Select(
                    app => new EVLEVIA_ApplicationState { ApplicationId = app.Key.ToString(), ApplicationSeverityLevel = (int)app.Value });
        }
    }
}
