/*
 * Maps the persisted configuration state to the state class that handles it. BackupRecover calls
 * it on start and after every state change, passing the shared context into each new object, so
 * objects share data only through that context.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Intel.EVLEVIA.BackupRecover.Common;

namespace Intel.EVLEVIA.BackupRecover.Service
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Reviewed. Suppression is OK here."),
     SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Reviewed. Suppression is OK here.")]
    internal class BackupRecoverStateFactory
    {
        public static BackupRecoverStateBase GetBackupRecoverState(BackupRecoverContext context)
        {
            switch (context.Data.BackupRecoverConfigurationState)
            {
                case BackupRecoverConfigurationState.NotConfigured:
                    return new BackupRecoverStateNotConfigured(context);

                case BackupRecoverConfigurationState.HasPartition:
                    return new BackupRecoverStateHasPartition(context);

                case BackupRecoverConfigurationState.ConfiguredInTheOffice:
                     return new BackupRecoverStateConfiguredInTheOffice(context);

                case BackupRecoverConfigurationState.ConfiguredOutsideTheOffice:
                     return new BackupRecoverStateConfiguredOutsideTheOffice(context);

                case BackupRecoverConfigurationState.ConfiguredFileHistory:
                     return new BackupRecoverStateFileHistory(context);

                // An unknown value throws ArgumentOutOfRangeException, which escapes through
                // BackupRecoverStart or the state-change handler to whoever triggered it.
                default:
                    throw new ArgumentOutOfRangeException("context.Data.BackupRecoverConfigurationState");
            }
        }
    }
}
