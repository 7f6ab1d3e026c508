namespace SynoLor
{
    using Microsoft.Win32;
    using System.Security;

    /// <summary>
    /// Values are distinct powers of two, so they can be tested as bits. The enum is not marked
    /// [Flags].
    /// </summary>
    public enum AgentState
    {
        NotStarted = 1,
        Stopped = 2,
        Running = 4,
        Expired = 8,
        Suspended = 0x10
    }

    /// <summary>
    /// Implicit values are S0 = 0, S0ix = 1 and Sx = 2. Reordering the members changes them.
    /// </summary>
    public enum PowerPackage
    {
        S0,         // 'Display On' --> The platform is fully operational including display.
        S0ix,       // 'Display Off' --> The main CPU is OFF and in its LowestPower state 
                    // while alarm clock and/or 3rd party applications can be run, 
                    // fully or partially utilizing the rest of platform HW.
        Sx,         // Presence S3, S4, S5 --> power state the FW will try to get the platform to 
                    // when no applications are run.
    }

    public enum ProvisioningMode
    {
        None,
        ClientControlMode,
        AdminControlMode,
        /// <summary>
        /// Consumer firmware, which the product does not support; the managers here never report it.
        /// </summary>
        ProvisioningModeConsumer,
    }

    /// <summary>
    /// Codes are grouped by source: 0x3xxx general and machine state, 0x4xxx the MEI DLL layer,
    /// 0x5xxx WS-Management. FwOperationRetryer decides per code whether a retry is attempted, so a
    /// new member is retried unless it is added to its no-retry list.
    /// </summary>
    public enum Status
    {
        /// <summary>
        /// Zero is the only success value; every other code is a failure.
        /// </summary>
        Success = 0x0, // Success
        InternalError = 0x1, // Internal error

        /// <summary>
        /// Possibly the user which run the code, does not have enough priveleges to do the operation.
        /// Try to run the code as an elevated user.
        /// </summary>
        UnAuthorizedSystemUser = 0x3001,

        MachineDoesNotSupportEvlevia = 0x3002, // "Machine does not support EVLEVIA"
        MachineIsAlreadyConfigured = 0x3003, // "Machine is already configured"
        MachineIsAlreadyUnconfigured = 0x3004, // "Machine is already unconfigured"

        /// <summary>
        /// The FW User does not have enough priveleges to do the operation.
        /// Possibliy, that the wrong password was given in operation invocation.
        /// </summary>
        UnAuthorizedEvleviaFwUser = 0x3005,

        /// <summary>
        /// Number of operations exceedes the permitted number for a particular provisioning mode.
        /// </summary>
        MaxLimitReached = 0x3006,
        
        Expired = 0x3007, // "Expired"
        /// <summary>
        /// Values 0x3008 and 0x3009 are not defined here.
        /// </summary>
        IsEvleviaInternalError = 0x300A, // "IsEvlevia internal error"
        LmsIsNotInstalled = 0x300B, // "LMS does not installed"
        InputDataNotExistInFw = 0x300C, // "Input does not exist in the FW"
        MeiDllInternalError = 0x4001, // "MEI DLL internal error"
        MeiDllBadFormat = 0x4002, // "Evlevia API bad format"
        MeiDllNotFound = 0x4003, // "Evlevia API not found"
        MeiDllFunctionNotFound = 0x4004, // "Evlevia API function not found"
        MeiDllInvalidParameter = 0x4005,
        MeiDllMemoryAllocationError = 0x4006,
        MeiDllFwConnectionError = 0x4007, // "Connection with FW failed"
        MeiDllFwInternalError = 0x4008,
        MeiDllFwReturnMalformedData = 0x4009,
        MeiDllFwReturnStatusNotFound = 0x400A,
        MeiDllFwReturnStatusNotReady = 0x400B,
        MeiDllFwReturnStatusBlockingComponent = 0x400C,

        /// <summary>
        /// Firmware does not supports the feature of ManageabilityII as the FW received has EVLEVIA 1.0 support.
        /// </summary>
        WsManFeatureNotSupportedByTheFw = 0x5001,
        WsManInvalidInput = 0x5002, // "WSMan invalid input"

        /// <summary>
        /// Fw could not process the request/command.
        /// Hence, ManageabilityII returnsCIM_ERR_FAILED, which indicates "FW cannot process the command".
        /// Mostly this is seen when the input is passed as correct, but provided locale is unsupported.
        /// </summary>
        WsManManageabilityError = 0x5003,
        WsManInternalError = 0x5004, // "WSMan internal error
    }
}
