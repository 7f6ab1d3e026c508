using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Security;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
using Intel.Manageability;
using Intel.Manageability.ACL;
using Intel.Manageability.AgentPresence;
using Intel.Manageability.AlarmClock;
using Intel.Manageability.Config;
using Intel.Manageability.Exceptions;
using Intel.Manageability.NetworkAdmin;
using Intel.Manageability.PowerPackages;
using Intel.Manageability.Tls;
using Intel.EVLEVIA.Common;
using Intel.EVLEVIA.Utils;

namespace SynoLor
{
    public class EvleviaFwManager
    {
        /// <summary>
        /// Structure type numbers looked for in the raw SMBIOS table. IsVpro searches type 131
        /// structures, and the walk stops at SMBIOS_END_OF_TABLE_TYPE.
        /// </summary>
        private const int SMBIOS_INTEL_OEM_TYPE_130 = 130;
        private const int SMBIOS_INTEL_OEM_TYPE_131 = 131;
        private const int SMBIOS_END_OF_TABLE_TYPE = 127;
        /// <summary>
        /// IsVpro(byte[]) reads four bytes starting at offset 56. It looks only at structure copies
        /// of at least 60 bytes, so offsets 56 to 59 always exist.
        /// </summary>
        private const int VPRO_SIG_LOCATION = 56;
        private const int IntelVproTableSize = 60;
        /// <summary>
        /// The digest user that Enroll adds to the firmware ACL; the shared connection always logs
        /// in as this user.
        /// </summary>
        private const string EvleviaFwUsername = "SBAAMTUser";
        /// <summary>
        /// Substrings looked for in ManageabilityException messages by
        /// ConvertExceptionTriggeredByWsManCallToSynoLorStatus, to tell bad input from refused
        /// credentials.
        /// </summary>
        private const string UnauthorizedWsMan = "HTTP status 401";
        private const string AdditionalUnauthorizedWsMan = "Unauthorized";
        private const string CredentialsProblem = "Problem with credentials";
        private const string InvalidAlarmClockInput = "please ensure the time and the interval are valid";
        private const string InvalidPassword = "InvalidPassword";
        private const string LmServiceName = "LMS";
        /// <summary>
        /// Valid alarm ids are 0 to 4. A new id is refused with MaxLimitReached once five alarms
        /// exist.
        /// </summary>
        private const int MaxAlarmClockSettings = 5;
        /// <summary>
        /// A new agent name is refused with MaxLimitReached once 16 definitions exist.
        /// </summary>
        private const int MaxAgents = 16;
        /// <summary>
        /// Upper bound on the days part of an alarm interval.
        /// </summary>
        private const int MaxIdleTimeout = 65535;
        /// <summary>
        /// LmsIsRunning checks up to 10 times and sleeps 15 s between checks. An LMS that never
        /// reaches Running costs about 135 s before the check gives up.
        /// </summary>
        private const int CheckForLmsRetries = 10;
        private const int CheckForLmsTimeout = 15;
        /// <summary>
        /// Agent application names must be 1 to 16 characters long.
        /// </summary>
        private const int MaxAgentApplicationName = 16;
        /// <summary>
        /// Id 0 is the firmware's default alarm. Any other id becomes an optional alarm named by
        /// its decimal text.
        /// </summary>
        private const int DefaultAlarmClockId = 0;
        /// <summary>
        /// Used twice: IsEvleviaMachine rejects cores below this version, and below it alarm
        /// creation turns every id into the default alarm.
        /// </summary>
        private const int FirstCoreVersionSupportingMultipleAlarmClock = 8;
        /// <summary>
        /// Every import below loads from this path. A missing file surfaces as
        /// DllNotFoundException, and a wrong-format one as BadImageFormatException; both are mapped
        /// to a Status.
        /// </summary>
        private const string MeiLibDll = @".\MEILib.dll";
        private static readonly EvleviaLogger Logger = new EvleviaLogger();
        /// <summary>
        /// Shared connection state. _ci and _amt are the open WSMAN connection, and _wsmanInitiated
        /// says it exists. _connectionPassword is the password that opened it, and later calls are
        /// compared against it.
        /// </summary>
        private static ConnectionInfoEX _ci;
        private static IAMTInstance _amt;
        private static bool _wsmanInitiated;
        private static SecureString _connectionPassword;
        /// <summary>
        /// Cached core version, where 0 means not read yet.
        /// </summary>
        private static uint _majorCoreVersion = 0;

        /// <summary>
        /// Names the logger before any static method can write to it.
        /// </summary>
        static EvleviaFwManager()
        {
            Logger.Init("EvleviaFwManager");
        }

        #region DllImports

        /// <summary>
        ///Retrieves the username and password for server ACL local system.
        /// Ref: Client Control MEI Application Interface 11.6 (sections 3.6)
        /// </summary>
        [DllImport(MeiLibDll)]
        private static extern uint MEI_GetLocalSystemAccount(StringBuilder username, StringBuilder password);

        /// <summary>
        /// Unprovision Machine
        /// Ref: Client Control MEI Application Interface 11.6 (sections 3.2)
        /// </summary>
        [DllImport(MeiLibDll)]
        private static extern uint MEI_UnProvision(uint provisioningMode);

        /// <summary>
        /// Checks machine sku.
        /// Ref: Client Control MEI Application Interface 11.6 (sections 3.5)
        /// </summary>
        [DllImport(MeiLibDll)]
        private static extern uint MEI_GetSystemSku(ref uint sku);


        /// <summary>
        /// Checks machine provisioning state.
        /// Ref: Client Control MEI Application Interface 11.6 (sections 3.5)
        /// </summary>
        [DllImport(MeiLibDll)]
        private static extern uint MEI_GetProvisioningState(ref uint state);

        /// <summary>
        /// Gets AMT core version.
        /// Ref: Client Control MEI Application Interface 11.6 (sections 3.5)
        /// </summary>
        [DllImport(MeiLibDll)]
        private static extern uint MEI_GetSystemMajorCoreVersion(ref uint majorCoreVersion);

        /// <summary>
        /// Gets the machine provisioning mode
        /// Ref: Client Control MEI Application Interface 11.6 (sections 3.5)
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        [DllImport(MeiLibDll)]
        private static extern uint MEI_GetProvisioningMode(ref uint mode);

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the AMT brand.
        /// Ref: Client Control MEI Application Interface 11.6 (sections 3.1)
        /// </summary>
        /// <param name="isEvleviaMachine"></param>
        /// <returns></returns>
        public static Status IsEvleviaMachine(out bool isEvleviaMachine)
        {
            // Set first, so every early return, errors included, reports the machine as not
            // eligible.
            isEvleviaMachine = false;
            // Without an elevated process no MEI query is made.
            if (ProcessUtils.IsProcessElevated == false)
            {
                return Status.UnAuthorizedSystemUser;
            }

            uint brand;
            Status curStatus = GetSystemBrandUsingMei(out brand);
            if (Status.Success != curStatus)
            {
                return curStatus;
            }

            // Only the Full, LocalMng and L3Mng brands go on. Any other brand returns Success with
            // isEvleviaMachine false, so Success means the check ran, not that the machine
            // qualifies.
            switch (brand)
            {
                case (int)AmtBrands.Full:
                case (int)AmtBrands.LocalMng:
                case (int)AmtBrands.L3Mng:
                    break;
                default:
                    return Status.Success;
            }

            uint coreVersion;
            // After the first successful read this comes from the cache.
            curStatus = GetMajorCoreVersionUsingMei(out coreVersion);
            if (Status.Success != curStatus)
            {
                return curStatus;
            }

            // EVLEVIA feature is only supported from ME version 8.0
            if (coreVersion < FirstCoreVersionSupportingMultipleAlarmClock)
            {
                return Status.Success;
            }

            try
            {
                // From here on, WMI queries and ProcessorId parsing can throw. The catch below
                // turns any such exception into IsEvleviaInternalError.
                CPUInfo cpuInfo = GetCpuInfo();
                // The ProcessorId must pass one of the two family tests.
                if (!IsIvyBridge(cpuInfo) && !IsSandyBridge(cpuInfo))
                {
                    return Status.Success;
                }

                // A processor name containing none of genuine, i3, i5 or i7 gives LessThani3 and
                // is rejected.
                if (cpuInfo.core == Core.LessThani3)
                {
                    return Status.Success;
                }

                // Chipset rules: CougarPoint passes only with a PreProduction core, NotSupported
                // fails, and Q77 is tested below. The other SKUs pass straight on.
                ChipsetSKU chipset = GetChipset();
                if (chipset == ChipsetSKU.CougarPoint)
                {
                    if (cpuInfo.core != Core.PreProduction)
                    {
                        return Status.Success;
                    }
                }
                else if (chipset == ChipsetSKU.NotSupported)
                {
                    return Status.Success;
                }

                // Example: an i5 or i7 on Q77 passes only if IsVpro finds the SMBIOS signature. An
                // i3 on Q77 is rejected without looking.
                if (chipset == ChipsetSKU.Q77)
                {
                    if (cpuInfo.core == Core.i3)
                    {
                        return Status.Success;
                    }
                    else
                    {
                        if (!IsVpro())
                        {
                            return Status.Success;
                        }
                    }
                }

                // Gets its own Status, so callers can tell a missing LMS from an unsupported
                // machine.
                if (!IsLmsInstalled())
                {
                    return Status.LmsIsNotInstalled;
                }

                // Reached only when every brand, version, CPU, chipset and LMS check has passed.
                isEvleviaMachine = true;

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return Status.IsEvleviaInternalError;
            }
            // curStatus still holds the Success from the core version read.
            return curStatus;
        }

        /// <summary>
        /// Checks fw provisioning state
        /// </summary>
        /// <returns></returns>
        public static Status IsFwConfigured(out bool isFwConfigured)
        {
            isFwConfigured = false;
            if (ProcessUtils.IsProcessElevated == false)
            {
                return Status.UnAuthorizedSystemUser;
            }

            uint provisioningState;
            Status curStatus = GetProvisioningStateUsingMei(out provisioningState);
            // Computed even when the MEI call failed. The state then stays 0, which is Pre, so the
            // flag is false and curStatus carries the error. Only Post counts as configured.
            isFwConfigured = (AmtProvisioningStates)provisioningState == AmtProvisioningStates.Post;
            return curStatus;
        }

        /// <summary>
        /// Returns true if Wsman is enrolled ie: if manageability instance is created
        /// </summary>
        /// <returns></returns>
        public static Status IsWsmanConfigured(SecureString evleviaFwUserPassword)
        {
            // Checks only that a non-empty password was given. The firmware sees the password only
            // when it opens the connection.
            if (evleviaFwUserPassword == null || evleviaFwUserPassword.Length == 0)
            {
                return Status.WsManInvalidInput;
            }

            // The first caller's password opens the shared connection. If that fails, the mapped
            // error is returned and the flag stays false, so the next call tries again.
            if (_wsmanInitiated == false)
            {
                Status curStatus = InitWsManConnection(evleviaFwUserPassword);

                if (Status.Success != curStatus)
                {
                    return curStatus;
                }
            }

            // Once a connection exists, any other password is refused here without contacting the
            // firmware. Example: connection opened with A, a call with B returns
            // UnAuthorizedEvleviaFwUser. The same rule repeats in every password-taking method
            // below.
            if (SecurityUtils.ConvertToString(evleviaFwUserPassword).CompareTo(SecurityUtils.ConvertToString(_connectionPassword)) != 0)
            {
                return Status.UnAuthorizedEvleviaFwUser;
            }

            return Status.Success;
        }

        /// <summary>
        /// Sets up the manageability instance.
        /// Adds the EVLEVIA Fw user to the ACL.
        /// Sets the power package to S0.
        /// Optional: Set the AMT password to a new password.Ref: Client Control MEI Application Interface 11.6 (sections 3.6)
        /// </summary>
        /// <param name="fwAdminPassword"></param>
        /// <param name="evleviaFwUserPassword"></param>
        /// <returns></returns>
        public static Status Enroll(SecureString fwAdminPassword, SecureString evleviaFwUserPassword)
        {
            // Both passwords must pass SecurePasswordCheck before any other step runs.
            if (SecurityUtils.SecurePasswordCheck(fwAdminPassword) == false || SecurityUtils.SecurePasswordCheck(evleviaFwUserPassword) == false)
            {
                return Status.WsManInvalidInput;
            }

            // make sure expiry date is not violated
            if (Conditions.IsExpired())
            {
                return Status.Expired;
            }

            if (ProcessUtils.IsProcessElevated == false)
            {
                return Status.UnAuthorizedSystemUser;
            }

            // May block for about 135 s while waiting for LMS.
            if (LmsIsRunning() == false)
            {
                return Status.WsManManageabilityError;
            }

            bool isEvleviaMachine;
            // A failed eligibility query returns its own Status. A query that completes with a no
            // returns MachineDoesNotSupportEvlevia.
            Status curStatus = IsEvleviaMachine(out isEvleviaMachine);
            if (Status.Success != curStatus)
            {
                return curStatus;
            }

            if (isEvleviaMachine == false)
            {
                return Status.MachineDoesNotSupportEvlevia;
            }

            bool isFwConfigured;
            curStatus = IsFwConfigured(out isFwConfigured);
            if (Status.Success != curStatus)
            {
                return curStatus;
            }

            // Enrolling a configured machine is refused; UnConfigure has to run first.
            if (isFwConfigured)
            {
                return Status.MachineIsAlreadyConfigured;
            }

            string localUsername;
            SecureString localPassword;
            // The first WSMAN connection during setup logs in with the local system account from
            // MEI.
            curStatus = GetLocalSystemAccountUsingMei(out localUsername, out localPassword);
            if (Status.Success != curStatus)
            {
                return curStatus;
            }

            // Setup, power package, digest user and network settings all run over connections of
            // their own, and the shared static connection is left alone.
            curStatus = HostBasedConfigPowerPackageAndCreateEvleviaFwUser(localUsername, localPassword, fwAdminPassword, evleviaFwUserPassword);
            if (Status.Success != curStatus)
            {
                return curStatus;
            }

            // This is the first call made as the new digest user, so it also opens the shared
            // connection with evleviaFwUserPassword. Enroll returns the time sync result.
            curStatus = SynchNetworkTime(evleviaFwUserPassword);

            return curStatus;
        }

        /// <summary>
        /// Removes the BIOS password.
        /// Clean the manageability instance.
        /// Reset power package to follow current system S5-S0
        /// System enters un-provisioned state.
        /// Ref: Client Control MEI Application Interface 11.6(sections 3.7)
        /// </summary>
        /// <returns></returns>
        public static Status UnConfigure()
        {
            if (ProcessUtils.IsProcessElevated == false)
            {
                return Status.UnAuthorizedSystemUser;
            }

            bool isFwConfigured;
            Status curStatus = IsFwConfigured(out isFwConfigured);
            if (Status.Success != curStatus)
            {
                return curStatus;
            }

            // An already unconfigured machine gets its own status rather than Success.
            if (isFwConfigured == false)
            {
                return Status.MachineIsAlreadyUnconfigured;
            }

            curStatus = UnprovisionUsingMei();
            // Cleared whatever the unprovision status, so the next password call opens a new
            // connection instead of reusing the old one.
            _wsmanInitiated = false;
            return curStatus;
        }

        /// <summary>
        /// Synchronizes the network with a UTC.
        /// </summary>
        /// <param name="evleviaFwUserPassword"></param>
        /// <returns></returns>
        public static Status SynchNetworkTime(SecureString evleviaFwUserPassword)
        {
            if (evleviaFwUserPassword == null || evleviaFwUserPassword.Length == 0)
            {
                return Status.WsManInvalidInput;
            }

            if (_wsmanInitiated == false)
            {
                Status curStatus = InitWsManConnection(evleviaFwUserPassword);

                if (Status.Success != curStatus)
                {
                    return curStatus;
                }
            }

            if (SecurityUtils.ConvertToString(evleviaFwUserPassword).CompareTo(SecurityUtils.ConvertToString(_connectionPassword)) == 0)
            {
                // Sets the firmware clock from UTC through the shared connection.
                return SynchNetworkTimeUsingWsMan(evleviaFwUserPassword);
            }

            return Status.UnAuthorizedEvleviaFwUser;
        }

        /// <summary>
        /// The Alarm Clock uses the system time and is a function of OTA/SMT .
        /// Ref: EVLEVIA Security and Proof - Section 7.3
        /// </summary>
        /// <param name="evleviaFwUserPassword"></param>
        /// <param name="alarmClockSettings"></param>
        /// <returns></returns>
        public static Status CreateOrUpdateAlarmClockSettings(SecureString evleviaFwUserPassword, AlarmClockSettings alarmClockSettings)
        {
            // check the input. 
            if (evleviaFwUserPassword == null || evleviaFwUserPassword.Length == 0 ||
                alarmClockSettings == null || alarmClockSettings.Id < 0 || alarmClockSettings.Id >= MaxAlarmClockSettings ||
                (alarmClockSettings.AlarmInterval != null && (alarmClockSettings.AlarmInterval.Days > MaxIdleTimeout || alarmClockSettings.AlarmInterval.Days < 0 || alarmClockSettings.AlarmInterval.Hours > 23 || alarmClockSettings.AlarmInterval.Hours < 0 || alarmClockSettings.AlarmInterval.Minutes > 59 || alarmClockSettings.AlarmInterval.Minutes < 0))
                || alarmClockSettings.NextAlarmTime.Year > 2037)
            {
                // Reached for a null password or settings, an id outside 0 to 4, or an interval
                // part out of range: days over 65535, hours over 23, minutes over 59, or any part
                // negative. A next alarm year later than 2037 is refused too. A null interval
                // passes.
                return Status.WsManInvalidInput;
            }

            if (_wsmanInitiated == false)
            {
                Status curStatus = InitWsManConnection(evleviaFwUserPassword);

                if (Status.Success != curStatus)
                {
                    return curStatus;
                }
            }

            // check to see if we dont have more than the maximum allowed number of alarm slots
            List<AlarmClockSettings> alarmClocks;

            // Besides reading the slots, this call makes the password comparison, which this
            // method does not do itself.
            Status status = GetAllAlarmClockSettings(evleviaFwUserPassword, out alarmClocks);
            if (Status.Success != status)
            {
                return status;
            }

            var isUpdate = false;
            // An id already on the firmware makes this an update, and updates are always allowed.
            for (var i = 0; i < alarmClocks.Count && isUpdate == false; i++)
            {
                if (alarmClocks[i].Id == alarmClockSettings.Id)
                {
                    isUpdate = true;
                }
            }

            // Example: with ids 0, 1 and 2 present, a request for id 4 is new, but 3 is below 5,
            // so the alarm is created.
            if (isUpdate == false && alarmClocks.Count == MaxAlarmClockSettings)
            {
                return Status.MaxLimitReached;
            }

            return CreateOrUpdateAlarmClockSettingsUsingWsMan(alarmClockSettings);
        }

        /// <summary>
        /// Disables the alarm clock settings, by the specified AlarmClockSettingsId.
        /// Ref: EVLEVIA Security and Proof - Section 7.3.6
        /// </summary>
        public static Status DisableAlarmClockSettings(SecureString evleviaFwUserPassword, int alarmClockSettingsId)
        {
            // check the input. 
            if (evleviaFwUserPassword == null || evleviaFwUserPassword.Length == 0 || alarmClockSettingsId < 0 || alarmClockSettingsId >= MaxAlarmClockSettings)
            {
                return Status.WsManInvalidInput;
            }

            if (_wsmanInitiated == false)
            {
                Status curStatus = InitWsManConnection(evleviaFwUserPassword);

                if (Status.Success != curStatus)
                {
                    return curStatus;
                }
            }

            // Only the password that opened the shared connection is accepted.
            if (SecurityUtils.ConvertToString(evleviaFwUserPassword).CompareTo(SecurityUtils.ConvertToString(_connectionPassword)) == 0)
            {
                return DisableAlarmClockSettingsUsingWsMan(alarmClockSettingsId);
            }

            return Status.UnAuthorizedEvleviaFwUser;
        }

        /// <summary>
        /// Disables all alarm clock settings.
        /// Ref: EVLEVIA Security and Proof - Section 7.3.6
        /// </summary>
        public static Status DisableAllAlarmClockSettings(SecureString evleviaFwUserPassword)
        {
            // check the input. 
            if (evleviaFwUserPassword == null || evleviaFwUserPassword.Length == 0)
            {
                return Status.WsManInvalidInput;
            }

            if (_wsmanInitiated == false)
            {
                Status curStatus = InitWsManConnection(evleviaFwUserPassword);

                if (Status.Success != curStatus)
                {
                    return curStatus;
                }
            }

            if (SecurityUtils.ConvertToString(evleviaFwUserPassword).CompareTo(SecurityUtils.ConvertToString(_connectionPassword)) == 0)
            {
                return DisableAllAlarmClockSettingsUsingWsMan();
            }

            return Status.UnAuthorizedEvleviaFwUser;
        }

        /// <summary>
        /// Gets a current machine power package state
        /// </summary>
        /// <param name="evleviaFwUserPassword"></param>
        /// <returns></returns>
        public static Status GetPowerPackage(SecureString evleviaFwUserPassword)
        {
            // check the input. 
            if (evleviaFwUserPassword == null || evleviaFwUserPassword.Length == 0)
            {
                return Status.WsManInvalidInput;
            }

            if (_wsmanInitiated == false)
            {
                Status curStatus = InitWsManConnection(evleviaFwUserPassword);

                if (Status.Success != curStatus)
                {
                    return curStatus;
                }
            }

            if (SecurityUtils.ConvertToString(evleviaFwUserPassword).CompareTo(SecurityUtils.ConvertToString(_connectionPassword)) == 0)
            {
                // A successful read returns PowerPackageSetToSx or PowerPackageSetToS0, so callers
                // must treat these two codes as answers; only other codes mean failure.
                return GetPowerPackage();
            }

            return Status.UnAuthorizedEvleviaFwUser;
        }

        /// <summary>
        /// Gets all the alarm clock settings on the machine.
        /// Ref: EVLEVIA Security and Proof - Section 7.3.6
        /// </summary>
        public static Status GetAllAlarmClockSettings(SecureString evleviaFwUserPassword, out List<AlarmClockSettings> allAlarmClockSettings)
        {
            // The out list exists before any check, so callers always get a list, empty when the
            // call fails.
            allAlarmClockSettings = new List<AlarmClockSettings>();
            // check the input. 
            if (evleviaFwUserPassword == null || evleviaFwUserPassword.Length == 0)
            {
                return Status.WsManInvalidInput;
            }

            if (_wsmanInitiated == false)
            {
                Status curStatus = InitWsManConnection(evleviaFwUserPassword);

                if (Status.Success != curStatus)
                {
                    return curStatus;
                }
            }

            if (SecurityUtils.ConvertToString(evleviaFwUserPassword).CompareTo(SecurityUtils.ConvertToString(_connectionPassword)) == 0)
            {
                return GetAllAlarmClockSettingsUsingWsMan(out allAlarmClockSettings);
            }

            return Status.UnAuthorizedEvleviaFwUser;
        }

        /// <summary>
        /// Creates the agent definition.
        /// Ref: EVLEVIA Security and Proof - Section 7.2.7
        /// </summary>
        public static Status CreateOrUpdateAgentDefinition(SecureString evleviaFwUserPassword, Agent agentData)
        {
            // check the input. 
            if (evleviaFwUserPassword == null || evleviaFwUserPassword.Length == 0 || agentData == null || String.IsNullOrEmpty(agentData.ApplicationName) || agentData.ApplicationName.Length > MaxAgentApplicationName)
            {
                // The name must be 1 to 16 characters long. The timeouts go on unchecked.
                return Status.WsManInvalidInput;
            }

            if (_wsmanInitiated == false)
            {
                Status curStatus = InitWsManConnection(evleviaFwUserPassword);

                if (Status.Success != curStatus)
                {
                    return curStatus;
                }
            }

            // check to see if we dont have more than the maximum allowed number of agents 
            List<Agent> existingAgents;
            // Also makes the password comparison on behalf of this method.
            Status status = GetAllAgents(evleviaFwUserPassword, out existingAgents);
            if (Status.Success != status)
            {
                return status;
            }

            var updateAgent = false;
            for (var index = 0; index < existingAgents.Count && updateAgent == false; index++)
            {
                if (existingAgents[index].ApplicationName == agentData.ApplicationName)
                {
                    // if no new data is supplied, no need to create this agent as configuration exists.
                    updateAgent = true;
                    // Same name with the same heartbeat and startup timeouts means nothing to
                    // write, so Success returns without a WSMAN call. Same name with different
                    // timeouts falls through as an update.
                    if (agentData.ApplicationName == existingAgents[index].ApplicationName
                        && agentData.HeartbeatTimeout == existingAgents[index].HeartbeatTimeout
                        && agentData.StartupTimeout == existingAgents[index].StartupTimeout)
                    {
                        return Status.Success;
                    }
                }
            }

            // Example: 16 agents exist and none has this name, so MaxLimitReached. If one has the
            // name, the update goes ahead whatever the count.
            if (updateAgent == false && existingAgents.Count == MaxAgents)
            {
                return Status.MaxLimitReached;
            }

            return CreateOrUpdateAgentDefinitionUsingWsMan(agentData);
        }

        /// <summary>
        /// Deletes an agent
        /// Ref: EVLEVIA Security and Proof - Section 7.2.7
        /// </summary>
        public static Status DeleteAgent(SecureString evleviaFwUserPassword, string applicationName)
        {
            // check the input. 
            if (evleviaFwUserPassword == null || evleviaFwUserPassword.Length == 0 || String.IsNullOrEmpty(applicationName) || applicationName.Length > MaxAgentApplicationName)
            {
                return Status.WsManInvalidInput;
            }

            if (_wsmanInitiated == false)
            {
                Status curStatus = InitWsManConnection(evleviaFwUserPassword);

                if (Status.Success != curStatus)
                {
                    return curStatus;
                }
            }

            if (SecurityUtils.ConvertToString(evleviaFwUserPassword).CompareTo(SecurityUtils.ConvertToString(_connectionPassword)) == 0)
            {
                // Deletes by name without first looking the agent up; the firmware's reply decides
                // the status.
                return DeleteAgentUsingWsMan(applicationName);
            }

            return Status.UnAuthorizedEvleviaFwUser;
        }

        /// <summary>
        /// Deletes All agents
        /// Ref: EVLEVIA Security and Proof - Section 7.2.7
        /// </summary>
        public static Status DeleteAllAgents(SecureString evleviaFwUserPassword)
        {
            // check the input. 
            if (evleviaFwUserPassword == null || evleviaFwUserPassword.Length == 0)
            {
                return Status.WsManInvalidInput;
            }

            if (_wsmanInitiated == false)
            {
                Status curStatus = InitWsManConnection(evleviaFwUserPassword);

                if (Status.Success != curStatus)
                {
                    return curStatus;
                }
            }

            if (SecurityUtils.ConvertToString(evleviaFwUserPassword).CompareTo(SecurityUtils.ConvertToString(_connectionPassword)) == 0)
            {
                return DeleteAllAgentsUsingWsMan();
            }

            return Status.UnAuthorizedEvleviaFwUser;
        }

        /// <summary>
        /// Gets all the agents.
        /// Ref: EVLEVIA Security and Proof - Section 7.2.7
        /// </summary>
        public static Status GetAllAgents(SecureString evleviaFwUserPassword, out List<Agent> agents)
        {
            // Created before any check, so the out list is never null.
            agents = new List<Agent>();
            // check the input. 
            if (evleviaFwUserPassword == null || evleviaFwUserPassword.Length == 0)
            {
                return Status.WsManInvalidInput;
            }

            if (_wsmanInitiated == false)
            {
                Status curStatus = InitWsManConnection(evleviaFwUserPassword);

                if (Status.Success != curStatus)
                {
                    return curStatus;
                }
            }

            if (SecurityUtils.ConvertToString(evleviaFwUserPassword).CompareTo(SecurityUtils.ConvertToString(_connectionPassword)) == 0)
            {
                return GetAgentsUsingWsMan(out agents);
            }

            return Status.UnAuthorizedEvleviaFwUser;
        }

        /// <summary>
        /// Client controlled Agent can start presence using this fucntion.
        /// Ref: EVLEVIA Security and Proof - Section 7.2.7
        /// Ref: Agent Presence 9.1 SOM - Section 4.7.3
        /// </summary>
        public static Status StartPresence(SecureString evleviaFwUserPassword, string applicationName)
        {
            // check the input. 
            if (evleviaFwUserPassword == null || evleviaFwUserPassword.Length == 0 || String.IsNullOrEmpty(applicationName) || applicationName.Length > MaxAgentApplicationName)
            {
                return Status.WsManInvalidInput;
            }

            List<Agent> existingAgents;
            // Opens the shared connection if needed and checks the password before the agent
            // lookup.
            Status status = GetAllAgents(evleviaFwUserPassword, out existingAgents);
            if (Status.Success != status)
            {
                return status;
            }

            var isAgentExists = false;
            for (var index = 0; index < existingAgents.Count && isAgentExists == false; index++)
            {
                // The == comparison is exact, case included.
                if (existingAgents[index].ApplicationName == applicationName)
                {
                    isAgentExists = true;
                }
            }

            // A name with no agent definition gets WsManManageabilityError without a WSMAN
            // presence call.
            if (isAgentExists == false)
            {
                return Status.WsManManageabilityError;
            }

            if (SecurityUtils.ConvertToString(evleviaFwUserPassword).CompareTo(SecurityUtils.ConvertToString(_connectionPassword)) == 0)
            {
                // Returns as soon as the work is queued, before the firmware has answered.
                return StartPresenceUsingWsMan(applicationName);
            }

            return Status.UnAuthorizedEvleviaFwUser;
        }

        /// <summary>
        /// Client controlled Agent can Shutdown its presence using this fucntion.
        /// Ref: EVLEVIA Security and Proof - Section 7.2.7
        /// Ref: Agent Presence 9.1 SOM - Section 4.7.3
        /// </summary>
        public static Status ShutdownPresence(SecureString evleviaFwUserPassword, string applicationName)
        {
            // check the input. 
            if (evleviaFwUserPassword == null || evleviaFwUserPassword.Length == 0 || String.IsNullOrEmpty(applicationName) || applicationName.Length > MaxAgentApplicationName)
            {
                return Status.WsManInvalidInput;
            }

            if (_wsmanInitiated == false)
            {
                Status curStatus = InitWsManConnection(evleviaFwUserPassword);

                if (Status.Success != curStatus)
                {
                    return curStatus;
                }
            }

            if (SecurityUtils.ConvertToString(evleviaFwUserPassword).CompareTo(SecurityUtils.ConvertToString(_connectionPassword)) == 0)
            {
                // Unlike StartPresence, this does not look the agent up first, and it waits for
                // the firmware's reply.
                return ShutdownPresenceUsingWsMan(applicationName);
            }

            return Status.UnAuthorizedEvleviaFwUser;
        }

        /// <summary>
        /// Gets the machine provisioning mode
        /// Ref: Client Control MEI Application Interface 11.6 (sections 3.5)
        /// </summary>
        /// <param name="provisioningMode"></param>
        /// <returns></returns>
        public static Status GetProvisioningMode(out ProvisioningMode provisioningMode)
        {
            uint amtProvisioningMode = 0;
            provisioningMode = ProvisioningMode.None;
            if (ProcessUtils.IsProcessElevated == false)
            {
                return Status.UnAuthorizedSystemUser;
            }


            Status curStatus = GetProvisioningModeMei(out amtProvisioningMode);
            // Mapped even when the MEI call failed. The mode then stays 0 and maps to None, while
            // the returned status carries the error.
            switch ((AmtProvisioningModes)amtProvisioningMode)
            {
                case AmtProvisioningModes.Enterprise:
                    provisioningMode = ProvisioningMode.ClientcontrolMode;
                    break;
                case AmtProvisioningModes.Smb:
                    provisioningMode = ProvisioningMode.AdminControlMode;
                    break;
                default:
                    break;
            }

            return curStatus;
        }
        #endregion

        #region MEI Utils

        #region Structures and Enums

        private struct CPUInfo
        {
            public string ID;
            public string Name;
            public Core core;
        };

        /// <summary>
        /// Codes returned by the MEILib functions. ConvertMeiStatusToSynoLorStatus translates each
        /// one.
        /// </summary>
        private enum MeiDllStatus
        {
            Success = 0,
            InvalidParameter = 0x8001,             // Invalid Parameters 
            MemoryAllocationError = 0x8002,        // Failed to allocate memory
            AmtConnectionError = 0x8003,           // Failed to connect to Intel(R) AMT
            AmtInternalError = 0x8004,             // AMT does not support this operation
            AmtReturnMalformedData = 0x8005,       // AMT returned mailformed data
            AmtReturnStatusNotFound = 0x8006,      // AMT status was not found
            AmtReturnStatusNotReady = 0x8007,      // AMT returned 'Not Ready' value
            AmtReturnStatusBlockingComponent = 0x8008
        };

        /// <summary>
        /// EVLEVIA status.
        /// All values are valid only if HRESULT success (SUCCEEDED)
        /// </summary>
        public enum Status
        {
            Success = 0x0000,

            /// <summary>
            /// Codes from 0x3001 come from this class's own checks and preconditions.
            /// </summary>
            UnAuthorizedSystemUser = 0x3001,
            MachineDoesNotSupportEvlevia = 0x3002,
            MachineIsAlreadyConfigured = 0x3003,
            MachineIsAlreadyUnconfigured = 0x3004,
            UnAuthorizedEvleviaFwUser = 0x3005,
            MaxLimitReached = 0x3006,
            Expired = 0x3007,
            /// <summary>
            /// These two codes are answers from GetPowerPackage, not errors.
            /// </summary>
            PowerPackageSetToSx = 0x3008,
            PowerPackageSetToS0 = 0x3009,

            IsEvleviaInternalError = 0x300A,
            LmsIsNotInstalled = 0x300B,

            /// <summary>
            /// Codes from 0x4001 come from loading or calling MEILib.
            /// </summary>
            MeiDllInternalError = 0x4001,
            MeiDllBadFormat = 0x4002,
            MeiDllNotFound = 0x4003,
            MeiDllFunctionNotFound = 0x4004,
            MeiDllInvalidParameter = 0x4005,
            MeiDllMemoryAllocationError = 0x4006,
            MeiDllFwConnectionError = 0x4007,
            MeiDllFwInternalError = 0x4008,
            MeiDllFwReturnMalformedData = 0x4009,
            MeiDllFwReturnStatusNotFound = 0x400A,
            MeiDllFwReturnStatusNotReady = 0x400B,
            MeiDllFwReturnStatusBlockingComponent = 0x400C,

            /// <summary>
            /// Codes from 0x5001 come from WSMAN input checks and from
            /// ConvertExceptionTriggeredByWsManCallToSynoLorStatus.
            /// </summary>
            WsManFeatureNotSupportedByTheFw = 0x5001,
            WsManInvalidInput = 0x5002,
            WsManManageabilityError = 0x5003,
            WsManInternalError = 0x5004
        };

        private enum AmtProvisioningModes
        {
            None = 0,
            Enterprise = 1,
            Smb = 2
        };

        /// <summary>
        /// Values that MEI_GetSystemSku returns. IsEvleviaMachine accepts only Full, L3Mng and
        /// LocalMng.
        /// </summary>
        private enum AmtBrands
        {
            NoBrand = 0,
            Full = 1,        // Intel(R) AMT
            StandardMng = 2, // not relevant 
            L3Mng = 3,       // Intel(R) Manageability Engine
            LocalMng = 4,    // Intel(R) Local Manageability Service
        };

        /// <summary>
        /// GetCoreType matches processor names against the lower-cased names of i3, i5 and i7, so
        /// renaming these members changes detection.
        /// </summary>
        private enum Core
        {
            i3 = 0,
            i5,
            i7,
            LessThani3,
            PreProduction
        };

        /// <summary>
        /// Pre, In and Post are 0, 1 and 2 in declared order, and the raw MEI state is cast
        /// straight to them.
        /// </summary>
        private enum AmtProvisioningStates
        {
            Pre,
            In,
            Post
        };

        /// <summary>
        /// NotSupported doubles as the no-match result of GetSpecificSKU and GetChipset.
        /// </summary>
        private enum ChipsetSKU
        {
            Q77 = 0,
            B75,
            QM77,
            HM77,
            UM77,
            QS77,
            NotSupported,
            CougarPoint
        };

        public enum ProvisioningMode
        {
            None = 0,
            ClientcontrolMode = 1,
            AdminControlMode = 2
        };

        #endregion

        /// <summary>
        /// Gets AMT core version using MEI
        /// </summary>
        /// <param name="majorCoreVersion"></param>
        /// <returns></returns>
        private static Status GetMajorCoreVersionUsingMei(out uint majorCoreVersion)
        {
            majorCoreVersion = _majorCoreVersion;
            // if the major version is 0 it means that it's called the first time
            if (majorCoreVersion != 0)
            {
                return Status.Success;
            }
            try
            {
                var curStatus = ConvertMeiStatusToSynoLorStatus(MEI_GetSystemMajorCoreVersion(ref majorCoreVersion));
                // Cached whatever the status. If the call leaves 0, the next call asks the
                // firmware again.
                _majorCoreVersion = majorCoreVersion;
                return curStatus;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return ConvertExceptionTriggeredByMeiCallToSynoLorStatus(ex);
            }
        }


        /// <summary>
        /// Gets AMT brand using MEI.
        /// </summary>
        /// <param name="brand"></param>
        /// <returns></returns>
        private static Status GetSystemBrandUsingMei(out uint brand)
        {
            brand = 0;
            try
            {
                return ConvertMeiStatusToSynoLorStatus(MEI_GetSystemSku(ref brand));
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return ConvertExceptionTriggeredByMeiCallToSynoLorStatus(ex);
            }
        }

        /// <summary>
        /// Gets server ACL local system user and password using MEI.
        /// </summary>
        /// <param name="localUsername"></param>
        /// <param name="localPassword"></param>
        /// <returns></returns>
        private static Status GetLocalSystemAccountUsingMei(out string localUsername, out SecureString localPassword)
        {
            // Set first, so a failure returns an empty name and an empty SecureString.
            localUsername = string.Empty;
            localPassword = new SecureString();
            try
            {
                // Fixed-capacity buffers, 33 characters each, that the native call fills in place.
                StringBuilder username = new StringBuilder(33);
                StringBuilder password = new StringBuilder(33);
                var curStatus = ConvertMeiStatusToSynoLorStatus(MEI_GetLocalSystemAccount(username, password));
                if (Status.Success != curStatus)
                {
                    return curStatus;
                }
                // The password text is copied into a SecureString and the builder is emptied
                // afterwards. The username stays a plain string.
                localPassword = SecurityUtils.ConvertToSecureString(password.ToString());
                password.Remove(0, password.Length);
                localUsername = username.ToString();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return ConvertExceptionTriggeredByMeiCallToSynoLorStatus(ex);
            }
            return Status.Success;
        }

        /// <summary>
        /// Returns machine to unprovisioned state by performing power package reset, cleaning fw configurations etc.
        /// </summary>
        /// <returns></returns>
        private static Status UnprovisionUsingMei()
        {
            try
            {
                return ConvertMeiStatusToSynoLorStatus(MEI_UnProvision(0));
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return ConvertExceptionTriggeredByMeiCallToSynoLorStatus(ex);
            }
        }

        /// <summary>
        /// Gets machine provisioning state using MEI.
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        private static Status GetProvisioningStateUsingMei(out uint state)
        {
            state = 0;
            try
            {
                return ConvertMeiStatusToSynoLorStatus(MEI_GetProvisioningState(ref state));
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return ConvertExceptionTriggeredByMeiCallToSynoLorStatus(ex);
            }
        }

        #endregion

        #region EVLEVIA utils

        private static Status ConvertMeiStatusToSynoLorStatus(uint meiStatus)
        {
            // Each MEI code has its own case. AmtInternalError and any unlisted code both give
            // MeiDllInternalError.
            switch (meiStatus)
            {
                case (uint)MeiDllStatus.Success:
                    return Status.Success;
                case (uint)MeiDllStatus.InvalidParameter:
                    return Status.MeiDllInvalidParameter;
                case (uint)MeiDllStatus.MemoryAllocationError:
                    return Status.MeiDllMemoryAllocationError;
                case (uint)MeiDllStatus.AmtConnectionError:
                    return Status.MeiDllFwConnectionError;
                case (uint)MeiDllStatus.AmtInternalError:
                    return Status.MeiDllInternalError;
                case (uint)MeiDllStatus.AmtReturnMalformedData:
                    return Status.MeiDllFwReturnMalformedData;
                case (uint)MeiDllStatus.AmtReturnStatusNotFound:
                    return Status.MeiDllFwReturnStatusNotFound;
                case (uint)MeiDllStatus.AmtReturnStatusNotReady:
                    return Status.MeiDllFwReturnStatusNotReady;
                case (uint)MeiDllStatus.AmtReturnStatusBlockingComponent:
                    return Status.MeiDllFwReturnStatusBlockingComponent;
                default:
                    // like AMTException 
                    return Status.MeiDllInternalError;
            }
        }

        private static Status ConvertExceptionTriggeredByMeiCallToSynoLorStatus(Exception ex)
        {
            // Only load and binding failures get their own codes: a missing file, a bad image, a
            // missing export. Null or any other exception gives MeiDllInternalError.
            if (ex != null)
            {
                if (ex is DllNotFoundException)
                {
                    return Status.MeiDllNotFound;
                }
                if (ex is BadImageFormatException)
                {
                    return Status.MeiDllBadFormat;
                }
                if (ex is EntryPointNotFoundException)
                {
                    return Status.MeiDllFunctionNotFound;
                }
            }
            return Status.MeiDllInternalError;
        }

        /// <summary>
        /// Inits the Wsman connection
        /// </summary>
        /// <param name="evleviaFwUserPassword"></param>
        /// <returns></returns>
        private static Status InitWsManConnection(SecureString evleviaFwUserPassword)
        {
            try
            {
                // An LMS that is not running is waited on for up to about 135 s, then
                // WsManManageabilityError is returned.
                if (LmsIsRunning() == false)
                {
                    return Status.WsManManageabilityError;
                }

                //  Create a ConnectionInfoEX instance
                _ci = new ConnectionInfoEX("127.0.0.1", EvleviaFwUsername, SecurityUtils.ConvertToString(evleviaFwUserPassword));

                // Throws after five failed attempts. The catch maps that to a Status and
                // _wsmanInitiated stays false, though _ci has already been replaced.
                CreateWsmanConnectionWithRetries(ref _amt, _ci);

                // Set only after a connection was made, so later calls compare against the
                // password that actually worked.
                _connectionPassword = evleviaFwUserPassword;
                _wsmanInitiated = true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return ConvertExceptionTriggeredByWsManCallToSynoLorStatus(ex);
            }

            return Status.Success;
        }

        /// <summary>
        /// Gets the power package state using WSMAN.
        /// </summary>
        /// <returns></returns>
        private static Status GetPowerPackage()
        {
            try
            {
                // Any package other than Sx is reported as S0.
                if (_amt.PowerPackages.GetPowerPackage().PowerPackage == SupportedGetPowerPackages.Sx)
                {
                    return Status.PowerPackageSetToSx;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return ConvertExceptionTriggeredByWsManCallToSynoLorStatus(ex);
            }
            return Status.PowerPackageSetToS0;
        }

        /// <summary>
        /// Synchornizes the network time using WSMAN.
        /// </summary>
        /// <param name="evleviaFwUserPassword"></param>
        /// <returns></returns>
        private static Status SynchNetworkTimeUsingWsMan(SecureString evleviaFwUserPassword)
        {
            try
            {
                // Like every UsingWsMan method, this uses the shared connection, so
                // InitWsManConnection must have succeeded first.
                _amt.TimeSynchronization.SetUtcNetworkTime();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return ConvertExceptionTriggeredByWsManCallToSynoLorStatus(ex);
            }
            return Status.Success;
        }

        /// <summary>
        /// Creates or updates an alarm clock settings using WSMAN.
        /// </summary>
        /// <param name="alarmClockSettings"></param>
        /// <returns></returns>
        private static Status CreateOrUpdateAlarmClockSettingsUsingWsMan(AlarmClockSettings alarmClockSettings)
        {
            try
            {
                uint majorCoreVersion = 0; 
                // Comes from the cache if the version was read earlier in this process.
                var status = GetMajorCoreVersionUsingMei(out majorCoreVersion);
                if (Status.Success != status)
                {
                    return status;
                }

                if (majorCoreVersion < FirstCoreVersionSupportingMultipleAlarmClock)
                {
                    // Overwrites the caller's object. On older cores every request becomes the
                    // default alarm, so a request for id 3 replaces alarm 0.
                    alarmClockSettings.Id = DefaultAlarmClockId;
                }

                AlarmClockList alarmClockData = new AlarmClockList();

                if (alarmClockSettings.Id == DefaultAlarmClockId)
                {
                    // This is the DefaultAlarm
                    if (alarmClockSettings.AlarmInterval == null)
                    {
                        // Times go to the firmware tagged as UTC; NextAlarmTime is passed as
                        // given.
                        alarmClockData.DefaultAlarm = new DefaultAlarm(alarmClockSettings.NextAlarmTime, TimeZoneInfo.Utc);
                    }
                    else
                    {
                        // The interval becomes a TimeSpan with seconds set to 0. Example: 1 day, 2
                        // h, 30 min gives 1.02:30:00.
                        alarmClockData.DefaultAlarm = new DefaultAlarm(alarmClockSettings.NextAlarmTime, TimeZoneInfo.Utc, new TimeSpan(alarmClockSettings.AlarmInterval.Days, alarmClockSettings.AlarmInterval.Hours, alarmClockSettings.AlarmInterval.Minutes, 0));
                    }
                }
                else
                {
                    // its an OptionalAlarm
                    var optionalAlarmList = new List<OptionalAlarm>();
                    if (alarmClockSettings.AlarmInterval == null)
                    {
                        // Named by the id's decimal text, so id 3 becomes "3", which
                        // GetAllAlarmClockSettingsUsingWsMan parses back. With no interval it is
                        // built with DeleteOptions.First.
                        optionalAlarmList.Add(new OptionalAlarm(Convert.ToString(alarmClockSettings.Id), alarmClockSettings.NextAlarmTime, TimeZoneInfo.Utc, DeleteOptions.First));
                    }
                    else
                    {
                        optionalAlarmList.Add(new OptionalAlarm(Convert.ToString(alarmClockSettings.Id), alarmClockSettings.NextAlarmTime, TimeZoneInfo.Utc, new TimeSpan(alarmClockSettings.AlarmInterval.Days, alarmClockSettings.AlarmInterval.Hours, alarmClockSettings.AlarmInterval.Minutes, 0)));
                    }
                    alarmClockData.OptionalAlarms = optionalAlarmList;
                }

                // Sends only the alarm built above: either the default alarm or a single optional
                // alarm.
                _amt.AlarmClock.CreateOrUpdateAlarms(alarmClockData);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return ConvertExceptionTriggeredByWsManCallToSynoLorStatus(ex);
            }
            return Status.Success;
        }

        /// <summary>
        /// Disables an alarm clock settings, by the specified AlarmClockSettingsId using WSMAN.
        /// </summary>
        private static Status DisableAlarmClockSettingsUsingWsMan(int alarmClockSettingsId)
        {
            try
            {
                // Id 0 deletes the default alarm. Any other id deletes the optional alarm named by
                // its decimal text.
                if (alarmClockSettingsId == DefaultAlarmClockId)
                {
                    _amt.AlarmClock.DeleteDefaultAlarm();
                }
                else
                {
                    _amt.AlarmClock.DeleteOptionalAlarm(Convert.ToString(alarmClockSettingsId));
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return ConvertExceptionTriggeredByWsManCallToSynoLorStatus(ex);
            }
            return Status.Success;
        }

        /// <summary>
        /// Disables all alarm clock settings using WSMAN.
        /// </summary>
        /// <returns></returns>
        private static Status DisableAllAlarmClockSettingsUsingWsMan()
        {
            try
            {
                _amt.AlarmClock.DeleteAllAlarms();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return ConvertExceptionTriggeredByWsManCallToSynoLorStatus(ex);
            }
            return Status.Success;
        }

        /// <summary>
        /// Gets all the alarm clock settings using WSMAN.
        /// </summary>
        /// <param name="allAlarmClockSettings"></param>
        private static Status GetAllAlarmClockSettingsUsingWsMan(out List<AlarmClockSettings> allAlarmClockSettings)
        {
            allAlarmClockSettings = new List<AlarmClockSettings>();
            try
            {
                var alarmClocks = _amt.AlarmClock.GetAllAlarmsSettings();
                if (alarmClocks != null)
                {
                    if (alarmClocks.DefaultAlarm.HasValue)
                    {
                        DefaultAlarm defAlarm = alarmClocks.DefaultAlarm.Value;
                        // A start time of DateTime.MinValue is treated as an empty slot and left
                        // out, so it doesn't count toward the five-alarm limit.
                        if (defAlarm.StartTime != DateTime.MinValue)
                        {
                            AlarmInterval alarmInter = new AlarmInterval(defAlarm.Interval.Days, defAlarm.Interval.Hours, defAlarm.Interval.Minutes);
                            // The default alarm is always reported with id 0.
                            AlarmClockSettings converted = new AlarmClockSettings(defAlarm.StartTime, alarmInter, 0);
                            allAlarmClockSettings.Add(converted);
                        }
                    }
                    if (alarmClocks.OptionalAlarms != null)
                    {
                        foreach (var alarm in alarmClocks.OptionalAlarms)
                        {
                            if (alarm.StartTime != DateTime.MinValue)
                            {
                                AlarmInterval alarmInter = new AlarmInterval(alarm.Interval.Days, alarm.Interval.Hours, alarm.Interval.Minutes);
                                // An optional alarm name that isn't a number throws
                                // FormatException here. The catch then returns WsManInternalError,
                                // and the out list keeps whatever was added before.
                                AlarmClockSettings converted = new AlarmClockSettings(alarm.StartTime, alarmInter, Convert.ToInt32(alarm.AlarmName));
                                allAlarmClockSettings.Add(converted);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return ConvertExceptionTriggeredByWsManCallToSynoLorStatus(ex);
            }
            return Status.Success;
        }

        /// <summary>
        /// Creates agent definition using WSMAN.
        /// </summary>
        /// <param name="agentData"></param>
        /// <returns></returns>
        private static Status CreateOrUpdateAgentDefinitionUsingWsMan(Agent agentData)
        {
            try
            {
                var agentActions = new List<AgentAction>();

                //Add an agent action for message exchange timeout to go back to unknown when receiving no hb.
                var unresponsiveAgentState = new AgentAction(AgentState.ClientNotResponsive, AgentState.Unknown, true);
                agentActions.Add(unresponsiveAgentState);

                // The library Agent takes the name, the action list, the startup timeout and then
                // the heartbeat timeout, in that order.
                var agent = new Intel.Manageability.AgentPresence.Agent(agentData.ApplicationName, agentActions, agentData.StartupTimeout, agentData.HeartbeatTimeout);
                _amt.AgentPresence.Remote.CreateOrUpdateAgent(agent);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return ConvertExceptionTriggeredByWsManCallToSynoLorStatus(ex);
            }
            return Status.Success;
        }

        /// <summary>
        /// Deletes an agent using WSMAN.
        /// </summary>
        /// <param name="applicationName"></param>
        /// <returns></returns>
        private static Status DeleteAgentUsingWsMan(string applicationName)
        {
            try
            {
                _amt.AgentPresence.Remote.DeleteAgent(applicationName);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return ConvertExceptionTriggeredByWsManCallToSynoLorStatus(ex);
            }
            return Status.Success;
        }

        /// <summary>
        /// Deletes all agents using WSMAN.
        /// </summary>
        /// <returns></returns>
        private static Status DeleteAllAgentsUsingWsMan()
        {
            try
            {
                _amt.AgentPresence.Remote.DeleteAllAgents();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return ConvertExceptionTriggeredByWsManCallToSynoLorStatus(ex);
            }
            return Status.Success;
        }

        /// <summary>
        /// Gets all agents using WSMAN.
        /// </summary>
        /// <param name="agents"></param>
        /// <returns></returns>
        private static Status GetAgentsUsingWsMan(out List<Agent> agents)
        {
            agents = new List<Agent>();
            try
            {
                var curAgents = _amt.AgentPresence.Remote.GetAllAgents();
                // Each firmware agent becomes a local Agent built from its name, startup interval,
                // timeout interval and current state, in that order.
                agents.AddRange(curAgents.Select(curAgent => new Agent(curAgent.ApplicationName, curAgent.StartupInterval, curAgent.TimeoutInterval, curAgent.CurrentState)));
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return ConvertExceptionTriggeredByWsManCallToSynoLorStatus(ex);
            }
            return Status.Success;
        }

        /// <summary>
        /// Start presence.
        /// </summary>
        /// <param name="applicationName"></param>
        /// <returns></returns>
        private static Status StartPresenceUsingWsMan(string applicationName)
        {
            // The call runs on a thread-pool thread and Success returns at once. A firmware
            // failure is only logged and never reaches the caller.
            ThreadPool.QueueUserWorkItem(agent =>
            {
                try
                {
                    _amt.AgentPresence.Local.StartPresence(applicationName);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            });

            return Status.Success;
        }

        /// <summary>
        /// Shuts down presence using WSMAN.
        /// </summary>
        /// <param name="applicationName"></param>
        /// <returns></returns>
        private static Status ShutdownPresenceUsingWsMan(string applicationName)
        {
            try
            {
                _amt.AgentPresence.Local.ShutdownPresence(applicationName);
                return Status.Success;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return ConvertExceptionTriggeredByWsManCallToSynoLorStatus(ex);
            }
        }

        /// <summary>
        /// Configures default ACL settings, AMT password, new d_entry.
        /// </summary>
        /// <returns></returns>
        private static Status HostBasedConfigPowerPackageAndCreateEvleviaFwUser(string localUsername, SecureString localPassword, SecureString passwordToConfigure, SecureString evleviaFwUserPassword)
        {
            try
            {
                if (LmsIsRunning() == false)
                {
                    return Status.WsManManageabilityError;
                }

                // The digest user is granted only these seven realms, with read permission.
                List<Realm> realms = new List<Realm>
                {
                    Realm.AlarmClockService,
                    Realm.AnyChangeToAgentList,
                    Realm.HeartbeatReceiptForAgent,
                    Realm.QueryForAgentInformation,
                    Realm.RequestForAgentApplicationName,
                    Realm.StartStopUpdateAgent,        
                    Realm.TimeSynchronization
                };

                //  Create the Digestentry
                DigestEntry digestEntry = new DigestEntry(EvleviaFwUsername, evleviaFwUserPassword, realms, AccessPermission.wsmanAclAccessPermissionRead);


                // Create a ConnectionInfoEX instance
                ConnectionInfoEX ci = new ConnectionInfoEX("127.0.0.1", localUsername, SecurityUtils.ConvertToString(localPassword));

                IAMTInstance amt = null;

                // The first connection logs in as the local system account from MEI and runs Setup
                // with the new admin password.
                CreateWsmanConnectionWithRetries(ref amt, ci);
                amt.Config.Setup(SecurityUtils.ConvertToString(passwordToConfigure));

                Thread.Sleep(6000);

                // The second connection logs in as admin with the password just given to Setup, so
                // every later step depends on Setup having taken effect.
                ci = new ConnectionInfoEX("127.0.0.1", "admin", SecurityUtils.ConvertToString(passwordToConfigure));

                CreateWsmanConnectionWithRetries(ref amt, ci);

                var powerPackConf = new PowerPackageDetails(ushort.MaxValue, SupportedSetPowerPackage.ModernSxToS0);
                // Power package, then digest user, then network settings, all over this local
                // connection. _amt and _wsmanInitiated are left unchanged.
                amt.PowerPackages.SetPowerPackage(powerPackConf);

                amt.Config.ACL.CreateOrUpdateDigestUser(digestEntry);
                try
                {
                    amt.Config.NetworkAdmin.DisableNetwork();
                    // disable ipv6, as we rely on agent alert which is currently ipv4, revert this later when it's ipv6 friendly.
                    amt.Config.NetworkAdmin.SetIPv6State(NetworkInterface.Wired, false);
                    amt.Config.NetworkAdmin.SetIPv6State(NetworkInterface.Wireless, false);
                }
                catch (NetworkAdminManageabilityException ex)
                {
                    // An IPv6 already-enabled failure is tolerated and the method still returns
                    // Success; calls after the one that threw are skipped. Any other NetworkAdmin
                    // failure is mapped and returned.
                    if (ex.Failure != NetworkAdminFailures.Ipv6WiredAlreadyEnabled && ex.Failure != NetworkAdminFailures.Ipv6WirelessAlreadyEnabled && ex.Failure != NetworkAdminFailures.Ipv6BothAlreadyEnabled)
                    {
                        Logger.Error(ex);
                        return ConvertExceptionTriggeredByWsManCallToSynoLorStatus(ex);
                    }
                    // on some FW network is already disabled/ipv6 already enabled so no need to continue  
                    // and try those calls.
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return ConvertExceptionTriggeredByWsManCallToSynoLorStatus(ex);
            }
            return Status.Success;
        }

        #endregion

        #region Manageability utils

        /// <summary>
        /// Creates the Wsman connection with retries.
        /// </summary>
        /// <param name="amt"></param>
        /// <param name="ci"></param>
        private static void CreateWsmanConnectionWithRetries(ref IAMTInstance amt, ConnectionInfoEX ci)
        {
            // Up to five attempts with 6 s between them, so a firmware that never answers costs at
            // least 24 s of sleeping. After that the last error is rethrown with its stack.
            for (int retry = 1; retry <= 5; retry++)
            {
                try
                {
                    // On failure, amt keeps whatever it held before.
                    amt = AMTInstanceFactory.CreateEX(ci);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    if (retry == 5)
                    {
                        throw;
                    }
                    Thread.Sleep(6000);
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// Converts WsManException to SynoLorStatus.
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        private static Status ConvertExceptionTriggeredByWsManCallToSynoLorStatus(Exception ex)
        {
            if (ex != null)
            {
                // The checks run in this order and the first match wins.
                if (ex is ManageabilityFeatureNotSupportedException)
                {
                    return Status.WsManFeatureNotSupportedByTheFw;
                }
                if (ex is ManageabilityIllegalInputException)
                {
                    return Status.WsManInvalidInput;
                }
                // Messages are matched as substrings, invalid-input texts first. Example: a
                // message holding both InvalidPassword and HTTP status 401 gives
                // WsManInvalidInput.
                if (ex is ManageabilityException)
                {
                    // Differentiation with regard to UnauthorizedWsMan, already moved to Sx, 
                    // should go away with unified WSMAN exception conversion.
                    if (ex.Message.Contains(InvalidPassword) || ex.Message.Contains(InvalidAlarmClockInput))
                    {
                        return Status.WsManInvalidInput;
                    }
                    else if (ex.Message.Contains(UnauthorizedWsMan) || ex.Message.Contains(AdditionalUnauthorizedWsMan) || ex.Message.Contains(CredentialsProblem))
                    {
                        return Status.UnAuthorizedEvleviaFwUser;
                    }
                    else
                    {
                        return Status.WsManManageabilityError;
                    }
                }
            }
            // Null and any exception outside the manageability types give WsManInternalError.
            return Status.WsManInternalError;
        }

        #endregion

        #region OS API's

        /// <summary>
        /// Checks if Lms service is running.
        /// </summary>
        /// <returns></returns>
        private static bool LmsIsRunning()
        {
            try
            {
                // retry is declared outside the loop so the return can tell a break from running
                // out of tries. It equals 10 only if no check saw Running.
                var retry = 0;
                for (; retry < CheckForLmsRetries; retry++)
                {
                    using (ServiceController sc = new ServiceController(LmServiceName))
                    {
                        if (sc.Status == ServiceControllerStatus.Running)
                        {
                            break;
                        }
                    }
                    // There is no sleep after the last check. Example: Running on the third check
                    // returns true after two sleeps, 30 s.
                    if (((retry + 1) < CheckForLmsRetries))
                    {
                        Thread.Sleep(CheckForLmsTimeout * 1000);
                    }
                }

                return (retry != CheckForLmsRetries);
            }
            catch (Exception ex)
            {
                // A missing LMS service makes ServiceController.Status throw
                // InvalidOperationException, so the result is false with no further retries.
                Logger.Error(ex);
                return false;
            }
        }

        #endregion
        
        #region VPro test

        private static Status GetProvisioningModeMei(out uint mode)
        {
            mode = 0;
            try
            {
                return ConvertMeiStatusToSynoLorStatus(MEI_GetProvisioningMode(ref mode));
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return ConvertExceptionTriggeredByMeiCallToSynoLorStatus(ex);
            }
        }

        // This method was tested only with AMT5.0 onwards.
        private static CPUInfo GetCpuInfo()
        {
            // Only the first Win32_Processor instance is read. First throws if WMI returns none,
            // and IsEvleviaMachine's catch handles that.
            ManagementObject managementObject = new ManagementObjectSearcher("select * from Win32_Processor").Get().Cast<ManagementObject>().First();
            var cpuInfo = new CPUInfo();
            // ProcessorId is a hex string that the family tests parse.
            cpuInfo.ID = (string)managementObject["ProcessorId"];
            cpuInfo.Name = (string)managementObject["Name"];
            cpuInfo.core = GetCoreType(cpuInfo);
            return cpuInfo;
        }

        // Sandy Bridge
        private static bool IsSandyBridge(CPUInfo cpuInfo)
        {
            // Parses ProcessorId as hex and keeps only the low 32 bits.
            long tempInt = long.Parse(cpuInfo.ID, System.Globalization.NumberStyles.AllowHexSpecifier);

            int bottomInt = (int)(tempInt);
            // The fields come from bits 4 to 7, 8 to 11 and 16 to 19. Example: low bits 0x000206A7
            // give 0xA, 0x6 and 0x2, so the test passes.
            int stepping = ((bottomInt >> 4) & 0xf);
            int model = ((bottomInt >> 8) & 0xf);
            int extendedModel = ((bottomInt >> 16) & 0xf);

            if (stepping == 0xa && (model == 0x6) && (extendedModel == 0x2))
            {
                return true;
            }

            return false;
        }

        // Ivy Bridge
        private static bool IsIvyBridge(CPUInfo cpuInfo)
        {
            long tempInt = long.Parse(cpuInfo.ID, System.Globalization.NumberStyles.AllowHexSpecifier);

            int bottomInt = (int)(tempInt);
            int stepping = ((bottomInt >> 4) & 0xf);
            int model = ((bottomInt >> 8) & 0xf);
            int extendedModel = ((bottomInt >> 16) & 0xf);

            // Same fields as IsSandyBridge, but extendedModel must be 0x3. Example: 0x000306A9
            // passes.
            if (stepping == 0xa && (model == 0x6) && (extendedModel == 0x3))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the specific SKU.
        /// Ref Vpro internal spec: Appendix B
        /// </summary>
        /// <returns></returns>
        private static ChipsetSKU GetSpecificSKU(string id)
        {
            // The id is upper-cased, so matching ignores case. The exact tokens are tried in order
            // and the broader "&DEV_1C" prefix last. Example: an id containing "&DEV_1E49&" gives
            // B75.
            if (id.ToUpperInvariant().Contains("&DEV_1E47&"))
            {
                return ChipsetSKU.Q77;
            }
            else if (id.ToUpperInvariant().Contains("&DEV_1E49&"))
            {
                return ChipsetSKU.B75;
            }
            else if (id.ToUpperInvariant().Contains("&DEV_1E55&"))
            {
                return ChipsetSKU.QM77;
            }
            else if (id.ToUpperInvariant().Contains("&DEV_1E56&"))
            {
                return ChipsetSKU.QS77;
            }
            else if (id.ToUpperInvariant().Contains("&DEV_1E57&"))
            {
                return ChipsetSKU.HM77;
            }
            else if (id.ToUpperInvariant().Contains("&DEV_1E58&"))
            {
                return ChipsetSKU.UM77;
            }
            else if (id.ToUpperInvariant().Contains("&DEV_1C"))
            {
                return ChipsetSKU.CougarPoint;
            }
            return ChipsetSKU.NotSupported;
        }

        /// <summary>
        /// Gets the chipset
        /// </summary>
        /// <returns></returns>
        private static ChipsetSKU GetChipset()
        {
            var query = new ManagementObjectSearcher("Select * from Win32_PnPEntity").Get().Cast<ManagementObject>();

            // Returns the SKU of the first PnP device whose PNPDeviceID matches. Devices with a
            // null Caption or id are skipped, and if several match, WMI's enumeration order
            // decides.
            foreach (var item in query)
            {
                var caption = (string)item["Caption"];
                var pnpDeviceID = (string)item["PNPDeviceID"];

                if (caption != null && pnpDeviceID != null)
                {
                    var sku = GetSpecificSKU(pnpDeviceID);
                    if (sku != ChipsetSKU.NotSupported)
                    {
                        return sku;
                    }
                }
            }

            return ChipsetSKU.NotSupported;
        }

        /// <summary>
        /// Checks wether the system is vpro
        /// </summary>
        /// <returns></returns>
        private static bool IsVpro()
        {
            try
            {
                // Reads the raw SMBIOS tables from the root\WMI namespace. One instance holding a
                // type 131 structure with the signature is enough.
                var scope = new ManagementObjectSearcher(@"root\WMI", "SELECT * FROM MSSMBios_RawSMBiosTables");
                foreach (ManagementObject mo in scope.Get())
                {
                    var smbiosData = (byte[])mo["SMBiosData"];

                    if (GetSmbiosFlags(SMBIOS_INTEL_OEM_TYPE_131, smbiosData))
                    {
                        return true;
                    }

                }
            }
            catch (Exception ex)
            {
                // Any WMI or table-walk exception counts as no signature found.
                Logger.Error(ex);
                return false;
            }
            return false;
        }

        /// <summary>
        /// Checks if Intel vPro signature exist in SmbiosData flags.
        /// </summary>
        /// <param name="smbiosFlags">SmbiosData flags</param>
        /// <returns></returns>
        static bool IsVpro(byte[] smbiosFlags)
        {
            try
            {
                bool result = false;
                // Null input, or a copy shorter than 60 bytes, is never matched.
                if (smbiosFlags != null && smbiosFlags.Length >= IntelVproTableSize)
                {
                    string vproSig = Encoding.ASCII.GetString(new byte[]{smbiosFlags[VPRO_SIG_LOCATION],smbiosFlags[VPRO_SIG_LOCATION+1],
                                                                         smbiosFlags[VPRO_SIG_LOCATION+2],smbiosFlags[VPRO_SIG_LOCATION+3]});
                    // The four bytes are read as ASCII and compared ordinally, so case matters.
                    if (vproSig.Equals("vPro"))
                    {
                        result = true;
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Retrieves Intel vPro table form SmbiosData.
        /// </summary>
        /// <param name="type">Intel Oem type</param>
        /// <param name="smbiosTableData">SmbiosData flags</param>
        /// <returns></returns>
        private static bool GetSmbiosFlags(int type, byte[] smbiosTableData)
        {
            int tableStart = 0;
            int end = 0;
            while (end < smbiosTableData.Length)
            {
                // Each structure starts with a type byte and a formatted-length byte. A string
                // area ending in two zero bytes follows the formatted part.
                byte currentLength = smbiosTableData[tableStart + 1];
                int formatSize;
                int tableSize = 0;
                while (true)
                {
                    // Looks for the first double zero after the formatted part. Example: length 4
                    // followed by 'A', 0, 0 stops at tableSize 1, so formatSize is 6 and the next
                    // structure starts 7 bytes later.
                    if (smbiosTableData[tableStart + currentLength + tableSize] == 0 && smbiosTableData[tableStart + currentLength + tableSize + 1] == 0)
                    {
                        end += currentLength + tableSize + 2;
                        formatSize = currentLength + tableSize + 1;
                        break;
                    }

                    tableSize += 1;
                }

                // A type 127 structure ends the walk before end reaches the array length. Data
                // that runs past the array throws IndexOutOfRangeException, and IsVpro() catches
                // it.
                if (smbiosTableData[tableStart] == SMBIOS_END_OF_TABLE_TYPE)
                {
                    break;
                }

                if (smbiosTableData[tableStart] == type)
                {
                    var fullTable = new byte[formatSize];
                    // The copy covers the structure up to and including the first of the two
                    // zeros.
                    Array.Copy(smbiosTableData, tableStart, fullTable, 0, formatSize);
                    if (IsVpro(fullTable))
                    {
                        return true;
                    }
                }
                // Moves past both terminating zeros to the next structure.
                tableStart += (formatSize + 1);
            }
            return false;
        }

        /// <summary>
        /// Determines if the Lms is installed.
        /// </summary>
        /// <returns></returns>
        private static bool IsLmsInstalled()
        {
            // Installed means a service named LMS exists, whatever its state; LmsIsRunning is the
            // separate running check.
            var curLmsService = ServiceController.GetServices().Where(s => s.ServiceName == LmServiceName).FirstOrDefault();
            if (curLmsService == null)
            {
                return false;
            }

            return true;
        }

        private static Core GetCoreType(CPUInfo cpuInfo)
        {
            // Checks run in order and the first hit wins: "genuine", then i3, i5 and i7 as
            // substrings of the lower-cased name. Example: a name containing "i7-" gives i7. No
            // hit gives LessThani3.
            if (cpuInfo.Name.ToLowerInvariant().Contains("genuine"))
            {
                return Core.PreProduction;
            }
            else if (cpuInfo.Name.ToLowerInvariant().Contains(Core.i3.ToString().ToLowerInvariant()))
            {
                return Core.i3;
            }
            else if (cpuInfo.Name.ToLowerInvariant().Contains(Core.i5.ToString().ToLowerInvariant()))
            {
                return Core.i5;
            }
            else if (cpuInfo.Name.ToLowerInvariant().Contains(Core.i7.ToString().ToLowerInvariant()))
            {
                return Core.i7;
            }
            return Core.LessThani3;
        }

        #endregion
    }
}
