using System;
using System.ComponentModel.Composition.Hosting;
using System.Security;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.ServiceManager.Common.Contracts;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.Common.Contracts
{
    /// <summary>
    /// Holds the service's running composition, which the bootstrapper publishes here.
    /// </summary>
    public abstract class WmiImportedBase
    {
        public static ExportProvider Container { get; set; }
    }

    /// <summary>
    /// Base of the WMI classes: hands the imported service parts (T, an exported imports class)
    /// to their static members, and runs a WMI task behind the service's access check, turning
    /// its exceptions into the documented return codes.
    /// </summary>
    public abstract class WmiImportedBase<T> : WmiImportedBase
    {
        public static T Imports
        {
            get { return Container.GetExportedValue<T>(); }
        }

        public static ILogger Logger
        {
            get { return Container.GetExportedValue<ILogger>(); }
        }

        protected static IServiceAccess ServiceManager
        {
            get { return Container.GetExportedValue<IServiceAccess>(); }
        }

        public static int SafeRunWmiTask(Action task, SecureString password, bool passwordRequired,
                                         bool adminRequired = true, bool serviceConfiguredRequired = true)
        {
            try
            {
                ServiceManager.ValidateAccess(password, passwordRequired, adminRequired, serviceConfiguredRequired);
                task();
                return 0;
            }
            catch (Exception ex)
            {
                return ToReturnCode(ex);
            }
        }

        public static int SafeRunWmiTask<TR>(Func<TR> task, out TR result)
        {
            result = default(TR);
            try
            {
                result = task();
                return 0;
            }
            catch (Exception ex)
            {
                return ToReturnCode(ex);
            }
        }

        private static int ToReturnCode(Exception ex)
        {
            Logger.Error(ex);
            if (ex is UnauthorizedAccessException)
                return -2146893816; // Access Denied
            if (ex is ServiceNotConfiguredException)
                return -2146893819; // Service not yet Installed
            if (ex is ArgumentException)
                return -2146893822; // Invalid Argument
            var locked = ex as EVLEVIASessionLockedException;
            if (locked != null && locked.EventId == MessagesId.LockSession)
                return -2146893812; // Exceeded authentication failure limit
            if (locked != null && locked.EventId == MessagesId.ClearLockedSessionRequest)
                return -2146893811; // Cleared locked EVLEVIA session request
            return -2146893823; // General Exception
        }
    }
}
