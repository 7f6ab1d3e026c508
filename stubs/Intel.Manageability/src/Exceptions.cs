// Stands in for the Intel AMT High-Level API (Intel.Manageability), the SDK of a device: the AMT
// firmware. This machine has no AMT device: AMTInstanceFactory.CreateEX throws a
// ManageabilityException saying so, and nothing here acts like a device.
using System;

namespace Intel.Manageability.Exceptions
{
    /// <summary>
    /// A failed call to the device; callers read its message.
    /// </summary>
    public class ManageabilityException : Exception
    {
        public ManageabilityException(string message)
            : base(message)
        {
        }
    }

    public class ManageabilityFeatureNotSupportedException : ManageabilityException
    {
        public ManageabilityFeatureNotSupportedException(string message)
            : base(message)
        {
        }
    }

    public class ManageabilityIllegalInputException : ManageabilityException
    {
        public ManageabilityIllegalInputException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// A failed network setting, with the reason.
    /// </summary>
    public class NetworkAdminManageabilityException : ManageabilityException
    {
        public NetworkAdminManageabilityException(string message, NetworkAdminFailures failure)
            : base(message)
        {
            Failure = failure;
        }

        public NetworkAdminFailures Failure { get; private set; }
    }

    public enum NetworkAdminFailures
    {
        DhcpServerError,
        InvalidStaticIp,
        IntelAmtAlreadyDisabled
    }
}
