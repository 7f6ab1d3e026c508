/*
 * Holds the dependencies and shared mutable values that BackupRecover passes to every state
 * object. Because the same instance moves from one state to the next, the scheduled-task wrapper
 * created by the first state and the severity bookkeeper outlive state switches, and Data changes
 * persist once ServiceData.Save is called.
 */
using System.Diagnostics.CodeAnalysis;
using Intel.EVLEVIA.BackupRecover.Common;
using Intel.EVLEVIA.ConfigurationData;
using Intel.EVLEVIA.PCHealthCenter.Common;
using Intel.EVLEVIA.PCHealthCenter.Service;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.ServiceManager.Common.Contracts;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.BackupRecover.Service
{
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Reviewed. Suppression is OK here.")]
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Reviewed. Suppression is OK here.")]
    internal class BackupRecoverContext
    {
        public IMessages Messages { get; set; }

        public ILogger Logger { get; set; }

        public IServiceCredentials ServiceCredentials { get; set; }

        public IServiceData ServiceData { get; set; }

        public IHealthCenter HealthCenter { get; set; }

        public BackupRecoverData Data { get; set; }

        public SeverityStateBookkeeper<string> SeverityStateBookkeeper { get; set; }

        /// <summary>
        /// Null until the first BackupRecoverStateBase constructor creates it; later states reuse
        /// it instead of creating another.
        /// </summary>
        public WindowsBackupRestoreTask WindowsBackupRestoreTask { get; set; }
    }
}
