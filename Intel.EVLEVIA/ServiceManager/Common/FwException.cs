using System;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.ServiceManager.Common
{
    /// <summary>
    /// A firmware call failed; Status is the firmware manager's status code.
    /// </summary>
    [Serializable]
    public class FwException : Exception
    {
        public FwException(uint status)
            : base(string.Format("Firmware status 0x{0:X}", status))
        {
            Status = status;
        }

        public uint Status { get; private set; }
    }

    /// <summary>
    /// The firmware is in a provisioning mode the product does not support.
    /// </summary>
    [Serializable]
    public class ProvisioningModeException : EVLEVIAException
    {
        public ProvisioningModeException(MessagesId messageId)
            : base(messageId)
        {
        }
    }
}
