using System;
using System.Runtime.Serialization;

namespace Intel.EVLEVIA.ServiceManager.Common
{
    /// <summary>
    /// Return codes of the service's WMI methods.
    /// </summary>
    public enum Status
    {
        Success = 0,
        Okay = Success,
        GeneralError = -2146893823,
        InvalidArgument = -2146893822,
        ServiceNotConfigured = -2146893819,
        PlatformNotSupported = -2146893818,
        GeneralException = -2146893817,
        AccessDenied = -2146893816,
        AuthenticationFailureDueToBadPwd = AccessDenied,
        ServiceIsLocked = -2146893812,
        AuthenticationFailureDueToFlagOn = ServiceIsLocked,
        ServiceLockedForMoreTime = -2146893811,
        RemediationLocked = -2146893810,
        RemediationLockedForMoreTime = -2146893809,
        ProvisioningModeError = -2146893808
    }

    /// <summary>
    /// The return codes the applets tell apart when a setting is refused: a missing administrator
    /// right (the service's access denied), a service that must be configured again, and a
    /// system that can't suspend (the service answers it with its general error code).
    /// </summary>
    public enum CommunicationLayerStatus
    {
        InsufficientPrivileges = Status.AccessDenied,
        InsufficientPrivilegesReconfigure = Status.ServiceNotConfigured,
        SuspendNotSupported = Status.GeneralError
    }

    /// <summary>
    /// A WMI method of the service answered with a return code other than success.
    /// </summary>
    [Serializable]
    public class CommunicationLayerException : Exception
    {
        public CommunicationLayerException(Status status)
            : base("The service answered " + status + " (" + (int)status + ").")
        {
            Status = status;
        }

        protected CommunicationLayerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            Status = (Status)info.GetInt32("Status");
        }

        public Status Status { get; private set; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Status", (int)Status);
        }
    }
}
