/*
 * Drives the local management firmware two ways: a native library reached through NativeMethods
 * answers brand, version and provisioning queries and unprovisions, while a WS-Man connection to
 * the local LMS carries enrollment, time sync, alarm clocks, agent presence and power package
 * calls. Public methods validate input, open the cached connection through
 * InitGeneralWsmanConnection when needed, then compare the caller's password with the one it was
 * opened with, directly or through a list call. Firmware calls go through MeiRetryIfFail or
 * WsmanRetryIfFail, and library codes and exceptions become Status values in the three Convert
 * methods. Later connections log in as the digest user that Enroll creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using Intel.Manageability;
using Intel.Manageability.ACL;
using Intel.Manageability.AgentPresence;
using Intel.Manageability.AlarmClock;
using Intel.Manageability.Exceptions;
using Intel.Manageability.PowerPackages;
using Intel.EVLEVIA.Common;
using Intel.EVLEVIA.Common.Unsafe;
using Intel.EVLEVIA.Utils;
using AlarmClockList = Intel.Manageability.AlarmClock.AlarmClockList;
using NetworkAdmin = Intel.Manageability.NetworkAdmin;
using Realm = Intel.Manageability.ACL.Realm;

namespace SynoLor
{
    public static partial class EvleviaFwManagerFactory
    {
        /// <summary>
        /// One instance holds one cached connection, so its state is shared by every public call
        /// made on it.
        /// </summary>
        private class SbtFwManager : BaseFwManager, IEvleviaFwManager
        {
            /// <summary>
            /// Values read by MEI_GetSystemSku; IsEvleviaMachine goes on only for Full, L3Mng and
            /// LocalMng, so NoBrand and StandardMng end the check as unsupported.
            /// </summary>
            private enum AmtBrands : int
            {
                NoBrand = 0,
                Full,
                StandardMng,
                L3Mng,
                LocalMng,
            }

            /// <summary>
            /// Values of MEI_GetProvisioningMode; GetProvisioningMode maps Enterprise to
            /// ClientControlMode and Smb to AdminControlMode, and None is the mode
            /// UnprovisionUsingMei passes.
            /// </summary>
            private enum AmtProvisioningModes : int
            {
                None = 0,
                Enterprise,
                Smb,
            }

            /// <summary>
            /// Values of MEI_GetProvisioningState; only Post counts as configured in
            /// IsFwConfigured.
            /// </summary>
            private enum AmtProvisioningStates : int
            {
                Pre = 0,
                In,
                Post,
            }

            /// <summary>
            /// Return codes of MEILib.dll, translated by ConvertMeiStatusToSynoLorStatus; any code
            /// not listed here becomes MeiDllInternalError.
            /// </summary>
            private enum MeiDllStatus : int
            {
                Success = 0,
                InvalidParameter = 32769,
                MemoryAllocationError = 32770,
                AmtConnectionError = 32771,
                AmtInternalError = 32772,
                AmtReturnMalformedData = 32773,
                AmtReturnStatusNotFound = 32774,
                AmtReturnStatusNotReady = 32775,
                AmtReturnStatusBlockingComponent = 32776,
            }

            /// <summary>
            /// P/Invoke bindings into the library at the relative path below; each entry returns a
            /// MeiDllStatus code as uint and fills its ref or StringBuilder arguments. A missing
            /// file, wrong image format or missing export surfaces as the exceptions that
            /// ConvertExceptionTriggeredByMeiCallToSynoLorStatus maps.
            /// </summary>
            private static class NativeMethods
            {
                private const string MeiLibDll = ".\\MEILib.dll";

                /// <summary>
                /// The library writes the account name and password into the two builders, which
                /// GetLocalSystemAccountUsingMei sizes at 33 characters each.
                /// </summary>
                [DllImport(MeiLibDll, EntryPoint = "MEI_GetLocalSystemAccount")]
                internal extern static uint MEI_GetLocalSystemAccount(StringBuilder username, StringBuilder password);

                /// <summary>
                /// Called only by UnprovisionUsingMei, with mode None.
                /// </summary>
                [DllImport(MeiLibDll, EntryPoint = "MEI_UnProvision")]
                internal extern static uint MEI_UnProvision(uint provisioningMode);

                [DllImport(MeiLibDll, EntryPoint = "MEI_GetSystemSku")]
                internal extern static uint MEI_GetSystemSku(ref uint sku);

                [DllImport(MeiLibDll, EntryPoint = "MEI_GetProvisioningState")]
                internal extern static uint MEI_GetProvisioningState(ref uint state);

                [DllImport(MeiLibDll, EntryPoint = "MEI_GetSystemMajorCoreVersion")]
                internal extern static uint MEI_GetSystemMajorCoreVersion(ref uint majorCoreVersion);

                [DllImport(MeiLibDll, EntryPoint = "MEI_GetProvisioningMode")]
                internal extern static uint MEI_GetProvisioningMode(ref uint mode);
            }

            /// <summary>
            /// The digest user Enroll creates and InitWsManConnection logs in as.
            /// </summary>
            private const string EvleviaFwUsername = "SBAAMTUser";
            /// <summary>
            /// Message fragments that ConvertExceptionTriggeredByWsManCallToSynoLorStatus looks for
            /// in ManageabilityException text to choose a Status.
            /// </summary>
            private const string UnauthorizedWsMan = "HTTP status 401";
            private const string AdditionalUnauthorizedWsMan = "Unauthorized";
            private const string CredentialsProblem = "Problem with credentials";
            private const string InvalidAlarmClockInput = "please ensure the time and the interval are valid";
            private const string InvalidPassword = "InvalidPassword";
            /// <summary>
            /// Alarm id 0 is the firmware's default alarm; every other id is an optional alarm
            /// named by the id's decimal text.
            /// </summary>
            private const int DefaultAlarmClockId = 0;
            /// <summary>
            /// Firmware with a major core version below this gets no EVLEVIA support, and alarm ids are
            /// forced to the default alarm.
            /// </summary>
            private const int FirstCoreVersionSupportingMultipleAlarmClock = 8;
            /// <summary>
            /// Passed with FwRetryTimeout to FwOperationRetryer.RetryIfFail by both retry helpers.
            /// </summary>
            private const int FwNumOfRetries = 5;

            /// <summary>
            /// Lowercase model fragments that IsSmb0Sku searches for in the lowercased brand string
            /// of i3 processors.
            /// </summary>
            private static readonly List<string> Smb0Skus = new List<string> { "i3-2308m", "i3-2328m", "i3-2348m", "i3-2368m", "i3-2365m", "i3-2375m" };
            private static readonly TimeSpan FwRetryTimeout = TimeSpan.FromSeconds(6);
            /// <summary>
            /// Pause after host-based setup, before reconnecting as admin with the new password.
            /// </summary>
            private static readonly TimeSpan SleepRequiredAfterWsmanSetupTimeout = TimeSpan.FromSeconds(6);

            /// <summary>
            /// Set together by InitWsManConnection and reused by every later WS-Man call on this
            /// instance; _connectionPassword is the password the connection was opened with, and
            /// _wsmanInitiated decides whether InitGeneralWsmanConnection connects again.
            /// </summary>
            private ConnectionInfoEX _ci;
            private IAMTInstance _amt;
            private bool _wsmanInitiated = false;
            private SecureString _connectionPassword;
            /// <summary>
            /// 0 means not yet read; GetMajorCoreVersionUsingMei asks the library again until it
            /// holds a nonzero value.
            /// </summary>
            private uint _majorCoreVersion = 0;

            public SbtFwManager()
            {
            }

            /// <summary>
            /// Returns Success with isEvleviaMachine false when the hardware is simply unsupported; a
            /// non-Success status means the check itself could not finish.
            /// </summary>
            public virtual Status IsEvleviaMachine(out bool isEvleviaMachine)
            {
                // Assigned first so every early return reports unsupported.
                isEvleviaMachine = false;

                // assert admin privileges
                if (!ProcessUtils.IsProcessElevated)
                {
                    return Status.UnAuthorizedSystemUser;
                }

                // check for supported brands - verifies existence of the mei
                var brand = 0U;
                // Any non-Success status from the retried read, such as MeiDllNotFound when the
                // library cannot load, is handed back so callers can tell a failed check from
                // unsupported hardware.
                var status = MeiRetryIfFail("GetSystemBrandUsingMei", () => GetSystemBrandUsingMei(out brand));
                if (status != Status.Success)
                {
                    return status;
                }

                // if the machine not support evlevia, return
                if (brand != (uint)AmtBrands.Full && brand != (uint)AmtBrands.L3Mng && brand != (uint)AmtBrands.LocalMng)
                {
                    // An unsupported brand is a valid answer, not an error, so the status stays
                    // Success with the out value false.
                    return Status.Success;
                }

                // check for minimal mei version supporting features
                var majorCoreVersion = this._majorCoreVersion;
                // The local is seeded from the cache, and GetMajorCoreVersionUsingMei returns the
                // cached value without a library call when it is nonzero.
                status = MeiRetryIfFail("GetMajorCoreVersionUsingMei", () => GetMajorCoreVersionUsingMei(out majorCoreVersion));
                if (status != Status.Success)
                {
                    return status;
                }

                // Firmware below core version 8 counts as unsupported; e.g. version 7 returns
                // Success with false.
                if (majorCoreVersion < FirstCoreVersionSupportingMultipleAlarmClock)
                {
                    return Status.Success;
                }

                // WMI queries and CPUID parsing can throw; any exception is reported as
                // IsEvleviaInternalError.
                try
                {
                    // verifies the cpu is an ivy bridge or a sandy bridge
                    var cpuInfo = GetCpuInfo();
                    // Both checks parse the ProcessorId; e.g. signature word 0x000306A9 gives
                    // model 10, family 6 and extended model 3 and passes IsIvyBridge, while the
                    // same word with extended model 2 would pass IsSandyBridge.
                    if (!IsIvyBridge(cpuInfo) && !IsSandyBridge(cpuInfo))
                    {
                        Logger.Info("Not a Ivy bridge / sandy bridge");
                        return Status.Success;
                    }

                    //if smb0 skus
                    if (IsSmb0Sku(cpuInfo))
                    {
                        Logger.Info("SMB0 skus are not supported");
                        return Status.Success;
                    }

                    // only core i3/i5/i7 or pre-production
                    if (cpuInfo.core == Core.LessThani3)
                    {
                        // LessThani3 covers any name containing none of genuine, i3, i5 or i7.
                        return Status.Success;
                    }

                    // Tested in this order: CougarPoint goes on only with a pre-production
                    // processor, NotSupported ends the check, Q77 also rejects i3 and needs the
                    // vPro signature, and the other recognised SKUs pass straight to the LMS
                    // check.
                    ChipsetSKU chipset = GetChipset();

                    if (chipset == ChipsetSKU.CougarPoint)
                    {
                        // Coguar point chipset support core i3/5/7 ES only
                        if (cpuInfo.core != Core.PreProduction)
                        {
                            return Status.Success;
                        }
                    }
                    else if (chipset == ChipsetSKU.NotSupported)
                    {
                        return Status.Success;
                    }

                    if (chipset == ChipsetSKU.Q77)
                    {
                        // Q77 does not support core i3 and requires vpro
                        if (cpuInfo.core == Core.i3)
                        {
                            return Status.Success;
                        }

                        // Only the Q77 path reads the SMBIOS tables; IsVpro logs its own errors
                        // and returns false, so they end here as unsupported rather than as
                        // IsEvleviaInternalError.
                        if (!IsVpro())
                        {
                            return Status.Success;
                        }
                    }

                    // check if LMS service is installed
                    if (!IsLmsInstalled())
                    {
                        // Unlike the hardware tests, a missing LMS service is reported as its own
                        // non-Success status, with the out value still false.
                        return Status.LmsIsNotInstalled;
                    }

                    // the machine support evlevia
                    isEvleviaMachine = true;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    return Status.IsEvleviaInternalError;
                }

                // status still holds the Success of the version read at this point.
                return status;
            }

            /// <summary>
            /// Excludes i3 processors whose lowercased name contains one of the Smb0Skus fragments;
            /// e.g. a name containing i3-2328M matches i3-2328m. Any processor other than i3 never
            /// matches.
            /// </summary>
            private static bool IsSmb0Sku(CPUInfo cpuInfo)
            {
                if (cpuInfo.core != Core.i3)
                {
                    return false;
                }

                var brandString = cpuInfo.Name;
                return Smb0Skus.Any(sku => brandString.ToLowerInvariant().Contains(sku));
            }

            /// <summary>
            /// Reports configured only for the Post provisioning state.
            /// </summary>
            public Status IsFwConfigured(out bool isFwConfigured)
            {
                isFwConfigured = false;

                // assert admin privileges
                if (!ProcessUtils.IsProcessElevated)
                {
                    return Status.UnAuthorizedSystemUser;
                }

                // check provision status
                var state = 0U;
                var status = MeiRetryIfFail("GetProvisioningStateUsingMei", () => GetProvisioningStateUsingMei(out state));

                // Set from state whatever the status, so callers must check the status first, as
                // Enroll and UnConfigure do; after an exception state is still the 0 written by
                // GetProvisioningStateUsingMei.
                isFwConfigured = (state == (uint)AmtProvisioningStates.Post);
                return status;
            }

            /// <summary>
            /// Succeeds only when a connection opens or already exists and the given password
            /// equals the one that connection was opened with. The first call on an instance opens
            /// the connection with the given password itself, so the comparison matches on that
            /// call.
            /// </summary>
            public Status IsWsmanConfigured(SecureString evleviaFwUserPassword)
            {
                if (evleviaFwUserPassword == null || evleviaFwUserPassword.Length == 0)
                {
                    return Status.WsManInvalidInput;
                }

                var status = InitGeneralWsmanConnection(evleviaFwUserPassword);

                if (status != Status.Success)
                {
                    return status;
                }

                return SecurityUtilsUnsafe.SecureStringEqual(evleviaFwUserPassword, this._connectionPassword) ? Status.Success : Status.UnAuthorizedEvleviaFwUser;
            }

            /// <summary>
            /// Cheap checks come before any firmware change: password rules, expiry, elevation, a
            /// running LMS, supported hardware and then the unconfigured state. Only then does it
            /// read the local system account, run host-based configuration and sync the time as the
            /// new digest user.
            /// </summary>
            public Status Enroll(SecureString fwAdminPassword, SecureString evleviaFwUserPassword)
            {
                if (!SecurityUtilsUnsafe.SecurePasswordCheck(fwAdminPassword) || !SecurityUtilsUnsafe.SecurePasswordCheck(evleviaFwUserPassword))
                {
                    return Status.WsManInvalidInput;
                }

                if (Conditions.IsExpired())
                {
                    return Status.Expired;
                }

                // assert admin privileges
                if (!ProcessUtils.IsProcessElevated)
                {
                    return Status.UnAuthorizedSystemUser;
                }

                // connect to LMS - need to verify that LMS is up and running
                if (!LmsIsRunning())
                {
                    // Reached after LmsIsRunning has slept up to 135 seconds without seeing the
                    // service run.
                    return Status.WsManManageabilityError;
                }

                bool isEvleviaMachine;

                // verifies that the machine is an evlevia machine
                var status = IsEvleviaMachine(out isEvleviaMachine);
                if (status != Status.Success)
                {
                    return status;
                }

                if (!isEvleviaMachine)
                {
                    return Status.MachineDoesNotSupportEvlevia;
                }

                // verifies that machine is unconfigured
                bool isFwConfigured;
                status = IsFwConfigured(out isFwConfigured);
                if (status != Status.Success)
                {
                    return status;
                }

                if (isFwConfigured)
                {
                    // Enroll refuses firmware already in the Post state; UnConfigure has to run
                    // first.
                    return Status.MachineIsAlreadyConfigured;
                }

                // retrieve local system account
                var localUsername = "";
                var localPassword = new SecureString();
                // Host-based configuration logs in with this library-supplied local account,
                // because no admin password exists yet.
                status = MeiRetryIfFail("GetLocalSystemAccountUsingMei", () => GetLocalSystemAccountUsingMei(out localUsername, out localPassword));
                if (status != Status.Success)
                {
                    return status;
                }

                // enroll the machine with evlevia
                status = HostBasedConfigPowerPackageAndCreateEvleviaFwUser(localUsername, localPassword, fwAdminPassword, evleviaFwUserPassword);

                if (status != Status.Success)
                {
                    return status;
                }

                // Goes through InitGeneralWsmanConnection, so this opens the instance's cached
                // connection as the new digest user; a failure here returns its status even though
                // configuration has already finished.
                status = SynchNetworkTime(evleviaFwUserPassword);

                if (status == Status.Success)
                {
                    Logger.SupportInfo(SupportInfo.FwProvisionSuccess);
                }

                return status;
            }

            /// <summary>
            /// Needs elevation and a configured firmware; the library then unprovisions and the
            /// cached connection is marked stale.
            /// </summary>
            public Status UnConfigure()
            {

                // assert admin privileges
                if (!ProcessUtils.IsProcessElevated)
                {
                    return Status.UnAuthorizedSystemUser;
                }

                bool isFwConfigured;
                var status = IsFwConfigured(out isFwConfigured);
                if (status != Status.Success)
                {
                    return status;
                }

                if (!isFwConfigured)
                {
                    return Status.MachineIsAlreadyUnconfigured;
                }

                // UnprovisionUsingMei passes mode None to MEI_UnProvision.
                status = MeiRetryIfFail("UnprovisionUsingMei", UnprovisionUsingMei);
                // Cleared whatever the outcome, so the next WS-Man call on this instance opens a
                // fresh connection.
                this._wsmanInitiated = false;
                if (status == Status.Success)
                {
                    Logger.SupportInfo(SupportInfo.FwUnProvisionSuccess);
                }
                else
                {
                    Logger.SupportInfo(SupportInfo.FWUnProvisionFails);
                }

                return status;
            }

            public Status SynchNetworkTime(SecureString evleviaFwUserPassword)
            {
                if (evleviaFwUserPassword == null || evleviaFwUserPassword.Length == 0)
                {
                    return Status.WsManInvalidInput;
                }

                var status = InitGeneralWsmanConnection(evleviaFwUserPassword);

                if (status == Status.Success)
                {
                    // Time is set only for the matching password; a mismatch returns
                    // UnAuthorizedEvleviaFwUser without touching the firmware.
                    return SecurityUtilsUnsafe.SecureStringEqual(evleviaFwUserPassword, this._connectionPassword) ? SynchNetworkTimeUsingWsMan() : Status.UnAuthorizedEvleviaFwUser;
                }

                return status;
            }

            public Status CreateOrUpdateAlarmClockSettings(SecureString evleviaFwUserPassword, AlarmClockSettings alarmClockSettings)
            {
                // Accepts ids 0 to 4, either no interval or one of at most 65535 days with hours 0
                // to 23 and minutes 0 to 59, and a next alarm time no later than year 2037;
                // anything else is rejected before connecting.
                if (evleviaFwUserPassword == null || evleviaFwUserPassword.Length == 0 || alarmClockSettings == null || alarmClockSettings.Id < 0 ||
                    alarmClockSettings.Id >= BaseFwManager.MaxAlarmClockSettings ||
                    (alarmClockSettings.AlarmInterval != null &&
                    (alarmClockSettings.AlarmInterval.Days > 65535 || alarmClockSettings.AlarmInterval.Days < 0 ||
                    alarmClockSettings.AlarmInterval.Hours > 23 || alarmClockSettings.AlarmInterval.Hours < 0 ||
                    alarmClockSettings.AlarmInterval.Minutes > 59 || alarmClockSettings.AlarmInterval.Minutes < 0)) ||
                    alarmClockSettings.NextAlarmTime.Year > 2037)
                {
                    return Status.WsManInvalidInput;
                }

                var status = InitGeneralWsmanConnection(evleviaFwUserPassword);
                if (status != Status.Success)
                {
                    return status;
                }

                List<AlarmClockSettings> allAlarmClockSettings;
                // GetAllAlarmClockSettings performs the password check for this method.
                status = this.GetAllAlarmClockSettings(evleviaFwUserPassword, out allAlarmClockSettings);
                if (status != Status.Success)
                {
                    return status;
                }

                // Writes when the id already exists, which updates it, or when the list count
                // differs from 5; only a new id with exactly 5 alarms present gives
                // MaxLimitReached. E.g. ids 0 to 4 present and id 2 given updates, while ids 0, 1
                // and 3 present and id 4 given creates.
                if (
                    allAlarmClockSettings.Any(alarmSettings => alarmSettings.Id == alarmClockSettings.Id)
                    || allAlarmClockSettings.Count != BaseFwManager.MaxAlarmClockSettings
                    )
                {
                    // On firmware below core version 8 the helper rewrites the id to 0 before
                    // sending.
                    return WsmanRetryIfFail("CreateOrUpdateAlarmClockSettingsUsingWsMan", () => CreateOrUpdateAlarmClockSettingsUsingWsMan(alarmClockSettings));
                }

                return Status.MaxLimitReached;
            }

            public Status DisableAlarmClockSettings(SecureString evleviaFwUserPassword, int alarmClockSettingsId)
            {
                // Ids 0 to 5 pass this check; the id must then appear in the firmware's current
                // list.
                if (evleviaFwUserPassword == null || evleviaFwUserPassword.Length == 0 || alarmClockSettingsId < 0 || alarmClockSettingsId > 5)
                {
                    return Status.WsManInvalidInput;
                }

                var status = InitGeneralWsmanConnection(evleviaFwUserPassword);
                if (status != Status.Success)
                {
                    return status;
                }

                List<AlarmClockSettings> allAlarmClockSettings;
                status = this.GetAllAlarmClockSettings(evleviaFwUserPassword, out allAlarmClockSettings);
                if (status != Status.Success)
                {
                    return status;
                }

                // Deletes only ids the firmware currently reports; any other gives
                // InputDataNotExistInFw without a delete call.
                if (allAlarmClockSettings.Any(alarmSettings => alarmSettings.Id == alarmClockSettingsId))
                {
                    return WsmanRetryIfFail("DisableAlarmClockSettingsUsingWsMan", () => DisableAlarmClockSettingsUsingWsMan(alarmClockSettingsId));
                }
                return Status.InputDataNotExistInFw;
            }

            public Status DisableAllAlarmClockSettings(SecureString evleviaFwUserPassword)
            {
                if (evleviaFwUserPassword == null || evleviaFwUserPassword.Length == 0)
                {
                    return Status.WsManInvalidInput;
                }

                var status = InitGeneralWsmanConnection(evleviaFwUserPassword);
                if (status != Status.Success)
                {
                    return status;
                }

                // Unlike the single-alarm path, no current list is read before deleting.
                return SecurityUtilsUnsafe.SecureStringEqual(evleviaFwUserPassword, this._connectionPassword) ? WsmanRetryIfFail("DisableAllAlarmClockSettingsUsingWsMan", DisableAllAlarmClockSettingsUsingWsMan) : Status.UnAuthorizedEvleviaFwUser;
            }

            public Status GetPowerPackage(SecureString evleviaFwUserPassword, out PowerPackage powerPackage)
            {
                // Starts at S0 so every failing path reports S0.
                powerPackage = PowerPackage.S0;
                if (evleviaFwUserPassword == null || evleviaFwUserPassword.Length == 0)
                {
                    return Status.WsManInvalidInput;
                }

                var status = InitGeneralWsmanConnection(evleviaFwUserPassword);
                if (status != Status.Success)
                {
                    return status;
                }

                if (!SecurityUtilsUnsafe.SecureStringEqual(evleviaFwUserPassword, this._connectionPassword))
                {
                    return Status.UnAuthorizedEvleviaFwUser;
                }

                var tmpPowerPackage = PowerPackage.S0;
                // A temporary is needed because a lambda cannot capture an out parameter; the
                // value copied out is whatever the last attempt wrote.
                status = WsmanRetryIfFail("GetPowerPackageUsingWsman", () => GetPowerPackageUsingWsman(out tmpPowerPackage));
                powerPackage = tmpPowerPackage;
                return status;
            }

            public Status GetAllAlarmClockSettings(SecureString evleviaFwUserPassword, out List<AlarmClockSettings> allAlarmClockSettings)
            {
                // Starts as an empty list so error returns never hand back null.
                allAlarmClockSettings = new List<AlarmClockSettings>();
                if (evleviaFwUserPassword == null || evleviaFwUserPassword.Length == 0)
                {
                    return Status.WsManInvalidInput;
                }

                var status = InitGeneralWsmanConnection(evleviaFwUserPassword);
                if (status != Status.Success)
                {
                    return status;
                }

                // This comparison is also the password check for CreateOrUpdateAlarmClockSettings
                // and DisableAlarmClockSettings, which call this method instead of comparing
                // themselves.
                if (!SecurityUtilsUnsafe.SecureStringEqual(evleviaFwUserPassword, this._connectionPassword))
                {
                    return Status.UnAuthorizedEvleviaFwUser;
                }

                var tmpAllAlarmClockSettings = new List<AlarmClockSettings>();
                // Uses a captured local for the same reason as GetPowerPackage.
                status = WsmanRetryIfFail("GetAllAlarmClockSettingsUsingWsMan", () => GetAllAlarmClockSettingsUsingWsMan(out tmpAllAlarmClockSettings));
                allAlarmClockSettings = tmpAllAlarmClockSettings;
                return status;
            }

            public Status CreateOrUpdateAgentDefinition(SecureString evleviaFwUserPassword, Agent agentData)
            {
                // Names must be 1 to 16 characters long.
                if (evleviaFwUserPassword == null || evleviaFwUserPassword.Length == 0 || agentData == null || string.IsNullOrEmpty(agentData.ApplicationName) ||
                    agentData.ApplicationName.Length > BaseFwManager.MaxAgentApplicationName)
                {
                    return Status.WsManInvalidInput;
                }

                var status = InitGeneralWsmanConnection(evleviaFwUserPassword);
                if (status != Status.Success)
                {
                    return status;
                }

                List<Agent> agents;
                // GetAllAgents performs the password check for this method.
                status = this.GetAllAgents(evleviaFwUserPassword, out agents);
                if (status != Status.Success)
                {
                    return status;
                }

                var agentFound = false;
                // Stops at the first agent with the same name; when its two timeouts also match,
                // the firmware already holds this definition and nothing is written.
                for (var i = 0; i < agents.Count && !agentFound; i++)
                {
                    if (agents[i].ApplicationName == agentData.ApplicationName)
                    {
                        agentFound = true;

                        if (agentData.ApplicationName == agents[i].ApplicationName && agentData.HeartbeatTimeout == agents[i].HeartbeatTimeout &&
                            agentData.StartupTimeout == agents[i].StartupTimeout)
                        {
                            return Status.Success;
                        }
                    }
                }

                // An existing name is updated; a new name is added only when the count differs
                // from 16, otherwise MaxLimitReached.
                if (agentFound || agents.Count != BaseFwManager.MaxAgents)
                {
                    return WsmanRetryIfFail("CreateOrUpdateAgentDefinitionUsingWsMan", () => CreateOrUpdateAgentDefinitionUsingWsMan(agentData));
                }

                return Status.MaxLimitReached;
            }

            public Status DeleteAgent(SecureString evleviaFwUserPassword, string applicationName)
            {
                if (evleviaFwUserPassword == null || evleviaFwUserPassword.Length == 0 || string.IsNullOrEmpty(applicationName) ||
                    applicationName.Length > BaseFwManager.MaxAgentApplicationName)
                {
                    return Status.WsManInvalidInput;
                }

                var status = InitGeneralWsmanConnection(evleviaFwUserPassword);
                if (status != Status.Success)
                {
                    return status;
                }

                // The name is not looked up in the current list first, unlike StartPresence and
                // ShutdownPresence.
                return SecurityUtilsUnsafe.SecureStringEqual(evleviaFwUserPassword, this._connectionPassword) ? WsmanRetryIfFail("DeleteAgentUsingWsMan", () => DeleteAgentUsingWsMan(applicationName)) : Status.UnAuthorizedEvleviaFwUser;
            }

            public Status DeleteAllAgents(SecureString evleviaFwUserPassword)
            {
                if (evleviaFwUserPassword == null || evleviaFwUserPassword.Length == 0)
                {
                    return Status.WsManInvalidInput;
                }

                var status = InitGeneralWsmanConnection(evleviaFwUserPassword);
                if (status != Status.Success)
                {
                    return status;
                }

                return SecurityUtilsUnsafe.SecureStringEqual(evleviaFwUserPassword, this._connectionPassword) ? WsmanRetryIfFail("DeleteAllAgentsUsingWsMan", DeleteAllAgentsUsingWsMan) : Status.UnAuthorizedEvleviaFwUser;
            }

            public Status GetAllAgents(SecureString evleviaFwUserPassword, out List<Agent> agents)
            {
                agents = new List<Agent>();
                if (evleviaFwUserPassword == null || evleviaFwUserPassword.Length == 0)
                {
                    return Status.WsManInvalidInput;
                }

                var status = InitGeneralWsmanConnection(evleviaFwUserPassword);
                if (status != Status.Success)
                {
                    return status;
                }

                var tmpAgents = new List<Agent>();
                // This is the password check that CreateOrUpdateAgentDefinition, StartPresence and
                // ShutdownPresence rely on.
                if (!SecurityUtilsUnsafe.SecureStringEqual(evleviaFwUserPassword, this._connectionPassword))
                {
                    return Status.UnAuthorizedEvleviaFwUser;
                }

                status = WsmanRetryIfFail("GetAgentsUsingWsMan", () => GetAgentsUsingWsMan(out tmpAgents));

                agents = tmpAgents;
                return status;
            }

            public Status StartPresence(SecureString evleviaFwUserPassword, string applicationName)
            {
                if (evleviaFwUserPassword == null || evleviaFwUserPassword.Length == 0 || string.IsNullOrEmpty(applicationName) ||
                    applicationName.Length > BaseFwManager.MaxAgentApplicationName)
                {
                    return Status.WsManInvalidInput;
                }

                List<Agent> agents;
                // GetAllAgents also opens the connection and checks the password, so no separate
                // connection step is needed here.
                var stat = this.GetAllAgents(evleviaFwUserPassword, out agents);
                if (stat != Status.Success)
                {
                    return stat;
                }

                if (agents.Any(agent => agent.ApplicationName == applicationName))
                {
                    // StartPresenceUsingWsMan always returns Success once the work is queued, so
                    // this status does not show whether presence started; its failures only reach
                    // the log.
                    return WsmanRetryIfFail("StartPresenceUsingWsMan", () => StartPresenceUsingWsMan(applicationName));
                }

                return Status.InputDataNotExistInFw;
            }

            public Status ShutdownPresence(SecureString evleviaFwUserPassword, string applicationName)
            {
                if (evleviaFwUserPassword == null || evleviaFwUserPassword.Length == 0 || string.IsNullOrEmpty(applicationName) ||
                    applicationName.Length > BaseFwManager.MaxAgentApplicationName)
                {
                    return Status.WsManInvalidInput;
                }

                List<Agent> agents;
                var stat = this.GetAllAgents(evleviaFwUserPassword, out agents);
                if (stat != Status.Success)
                {
                    return stat;
                }

                if (agents.Any(agent => agent.ApplicationName == applicationName))
                {
                    // Shutdown runs synchronously, so its failures come back as a Status.
                    return WsmanRetryIfFail("ShutdownPresenceUsingWsMan", () => ShutdownPresenceUsingWsMan(applicationName));
                }

                return Status.InputDataNotExistInFw;
            }

            public Status GetProvisioningMode(out ProvisioningMode provisioningMode)
            {
                var mode = 0U;
                provisioningMode = ProvisioningMode.None;
                // assert admin privileges
                if (!ProcessUtils.IsProcessElevated)
                {
                    return Status.UnAuthorizedSystemUser;
                }

                // check provision status
                var status = MeiRetryIfFail("GetProvisioningModeMei", () => GetProvisioningModeMei(out mode));

                // The mode is mapped even when the read failed: Enterprise becomes
                // ClientControlMode, Smb becomes AdminControlMode, and None or any other value
                // leaves None.
                switch (mode)
                {
                    case (uint)AmtProvisioningModes.Enterprise:
                        {
                            provisioningMode = ProvisioningMode.ClientControlMode;
                            break;
                        }
                    case (uint)AmtProvisioningModes.Smb:
                        {
                            provisioningMode = ProvisioningMode.AdminControlMode;
                            break;
                        }
                }

                return status;
            }

            /// <summary>
            /// Uses its own local connections, not the cached _amt: first as the local system
            /// account, then as admin with the new password.
            /// </summary>
            private Status HostBasedConfigPowerPackageAndCreateEvleviaFwUser(
                string localUsername, SecureString localPassword, SecureString passwordToConfigure, SecureString evleviaFwUserPassword)
            {
                try
                {
                    // connect to the loca LMS
                    if (!LmsIsRunning())
                    {
                        return Status.WsManManageabilityError;
                    }

                    ConnectionInfoEX ci;
                    IAMTInstance amt = null;
                    // The first connection uses the local system account, because the admin
                    // password does not exist until setup runs.
                    var status = WsmanRetryIfFail(
                        "CreateOrUpdateWsManConnection",
                        () => this.CreateOrUpdateWsManConnection(
                        localUsername, localPassword, out ci, out amt));

                    if (status != Status.Success)
                    {
                        return status;
                    }

                    //# Host based setup
                    status = WsmanRetryIfFail(
                        "SetupUsingWsman", () => this.SetupUsingWsman(amt, passwordToConfigure));

                    // Setup received passwordToConfigure; the reconnect below logs in as admin
                    // with that same password after the fixed pause.
                    if (status != Status.Success)
                    {
                        return status;
                    }

                    // sleep for 6 sec
                    Thread.Sleep(SleepRequiredAfterWsmanSetupTimeout);

                    // reconnect with the new fw credential, which are the Admin user with our fw admin account
                    status = WsmanRetryIfFail(
                        "CreateOrUpdateWsManConnection",
                        () => this.CreateOrUpdateWsManConnection(
                        "admin", passwordToConfigure, out ci, out amt));

                    // From here on amt is the admin connection, which the power package, digest
                    // user and network steps all use.
                    if (status != Status.Success)
                    {
                        return status;
                    }

                    //# Set power package
                    var powerPackageDetails = new PowerPackageDetails(
                        MaxIdleTimeout, SupportedSetPowerPackage.S0);

                    // Sets S0 with the largest idle timeout, 65535.
                    status = WsmanRetryIfFail(
                        "SetPowerPackageUsingWsman", () => this.SetPowerPackageUsingWsman(amt, powerPackageDetails));

                    if (status != Status.Success)
                    {
                        return status;
                    }

                    //# Create new Digest user
                    var realms = new List<Realm>
                        {
                             Realm.PowerPackageController,
                             Realm.AlarmClock,
                             Realm.AuditLog,
                             Realm.RemoteControlTransparentKVM,
                             Realm.RemoteControlAgentXPresence,
                             Realm.OemDefined,
                             Realm.RemoteControlRemoteControlPresence
                         };

                    // The digest user gets admin permission limited to the listed realms, and its
                    // password is the one later calls pass to InitGeneralWsmanConnection.
                    var entry = new DigestEntry(EvleviaFwUsername, evleviaFwUserPassword, realms, AccessPermission.Admin);

                    status = WsmanRetryIfFail(
                        "CreateOrUpdateDigestUserUsingWsman", () => this.CreateOrUpdateDigestUserUsingWsman(amt, entry));

                    if (status != Status.Success)
                    {
                        return status;
                    }

                    // Disable the out of band network access
                    status = WsmanRetryIfFail("DisableOutOfBandUsingWsman", () => this.DisableOutOfBandUsingWsman(amt));
                    // A failure here leaves the earlier steps in place, since nothing is undone.
                    if (status != Status.Success)
                    {
                        return status;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    // Exceptions raised outside the step helpers, such as while building
                    // DigestEntry, are mapped the same way as WS-Man failures.
                    return ConvertExceptionTriggeredByWsManCallToSynoLorStatus(ex);
                }

                return Status.Success;
            }

            private Status InitWsManConnection(SecureString evleviaFwUserPassword)
            {
                try
                {
                    // connect to the loca LMS
                    if (!LmsIsRunning())
                    {
                        return Status.WsManManageabilityError;
                    }

                    this._ci = new ConnectionInfoEX("127.0.0.1", EvleviaFwUsername, SecurityUtils.ConvertToString(evleviaFwUserPassword));
                    this._amt = AMTInstanceFactory.CreateEX(this._ci);

                    // Stores the caller's SecureString reference, not a copy, and later
                    // comparisons use that object.
                    this._connectionPassword = evleviaFwUserPassword;
                    this._wsmanInitiated = true;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    return ConvertExceptionTriggeredByWsManCallToSynoLorStatus(ex);
                }

                return Status.Success;
            }

            private Status SynchNetworkTimeUsingWsMan()
            {
                try
                {
                    // Use utc. machine local time may be set after a shutdown.
                    // Applies unconditionally.
                    _amt.TimeSynchronization.SetUtcNetworkTime();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    return ConvertExceptionTriggeredByWsManCallToSynoLorStatus(ex);
                }

                return Status.Success;
            }

            private Status CreateOrUpdateAlarmClockSettingsUsingWsMan(AlarmClockSettings alarmClockSettings)
            {
                try
                {
                    var majorCoreVersion = 0U;
                    // Called directly rather than through MeiRetryIfFail, so a library failure
                    // here returns at once; with the cache set no library call is made.
                    var status = this.GetMajorCoreVersionUsingMei(out majorCoreVersion);
                    if (status != Status.Success)
                    {
                        return status;
                    }

                    // Older firmware keeps only the default alarm, so the id is rewritten to 0 on
                    // the caller's object; e.g. id 3 on version 7 replaces the default alarm.
                    if (majorCoreVersion < FirstCoreVersionSupportingMultipleAlarmClock)
                    {
                        alarmClockSettings.Id = DefaultAlarmClockId;
                    }

                    var alarmClockList = new AlarmClockList();

                    // Id 0 fills DefaultAlarm and any other id fills OptionalAlarms with one entry
                    // named by the id's decimal text; all times are passed as UTC and interval
                    // seconds are always 0.
                    if (alarmClockSettings.Id == DefaultAlarmClockId)
                    {
                        if (alarmClockSettings.AlarmInterval == null)
                        {
                            alarmClockList.DefaultAlarm = new DefaultAlarm(
                                alarmClockSettings.NextAlarmTime, TimeZoneInfo.Utc);
                        }
                        else
                        {
                            alarmClockList.DefaultAlarm = new DefaultAlarm(
                                alarmClockSettings.NextAlarmTime,
                                TimeZoneInfo.Utc,
                                new TimeSpan(
                                    alarmClockSettings.AlarmInterval.Days,
                                    alarmClockSettings.AlarmInterval.Hours,
                                    alarmClockSettings.AlarmInterval.Minutes,
                                    0)
                                    );
                        }
                    }
                    else
                    {
                        var optionalAlarmList = new List<OptionalAlarm>();
                        // A one-shot optional alarm is passed DeleteOptions.AfterAlarm, while a
                        // repeating one uses the interval overload.
                        if (alarmClockSettings.AlarmInterval == null)
                        {
                            optionalAlarmList.Add(
                                // Calls wsman's OptionalAlarm constructor overload that takes StartTime and Timezone
                                new OptionalAlarm(
                                    Convert.ToString(alarmClockSettings.Id),
                                    alarmClockSettings.NextAlarmTime,
                                    TimeZoneInfo.Utc,
                                    DeleteOptions.AfterAlarm
                                    ));
                        }
                        else
                        {
                            optionalAlarmList.Add(
                                // Calls wsman's OptionalAlarm constructor overload that takes StartTime and Timezone
                                new OptionalAlarm(
                                    Convert.ToString(alarmClockSettings.Id),
                                    alarmClockSettings.NextAlarmTime,
                                    TimeZoneInfo.Utc,
                                    new TimeSpan(
                                        alarmClockSettings.AlarmInterval.Days,
                                        alarmClockSettings.AlarmInterval.Hours,
                                        alarmClockSettings.AlarmInterval.Minutes,
                                        0)
                                        ));
                        }

                        alarmClockList.OptionalAlarms = optionalAlarmList;
                    }

                    this._amt.AlarmClock.CreateOrUpdateAlarms(alarmClockList);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    return ConvertExceptionTriggeredByWsManCallToSynoLorStatus(ex);
                }

                return Status.Success;
            }

            private Status DisableAlarmClockSettingsUsingWsMan(int alarmClockSettingsId)
            {
                try
                {
                    // Id 0 is the default alarm; other ids delete the optional alarm named by the
                    // id's decimal text, as CreateOrUpdateAlarmClockSettingsUsingWsMan names them.
                    if (alarmClockSettingsId == DefaultAlarmClockId)
                    {
                        this._amt.AlarmClock.DeleteDefaultAlarm();
                    }
                    else
                    {
                        this._amt.AlarmClock.DeleteOptionalAlarm(Convert.ToString(alarmClockSettingsId));
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    return ConvertExceptionTriggeredByWsManCallToSynoLorStatus(ex);
                }

                return Status.Success;
            }

            private Status DisableAllAlarmClockSettingsUsingWsMan()
            {
                try
                {
                    this._amt.AlarmClock.DeleteAllAlarms();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    return ConvertExceptionTriggeredByWsManCallToSynoLorStatus(ex);
                }

                return Status.Success;
            }

            private Status GetAllAlarmClockSettingsUsingWsMan(out List<AlarmClockSettings> allAlarmClockSettings)
            {
                allAlarmClockSettings = new List<AlarmClockSettings>();
                AlarmClockList alarmClockList;

                try
                {
                    alarmClockList = this._amt.AlarmClock.GetAllAlarmsSettings();

                    if (alarmClockList != null)
                    {
                        // A start time of DateTime.MinValue is skipped as empty, so such alarms
                        // count neither in the result nor in the limit check of
                        // CreateOrUpdateAlarmClockSettings.
                        if (alarmClockList.DefaultAlarm != null && alarmClockList.DefaultAlarm.Value.StartTime != DateTime.MinValue)
                        {
                            var alarmInterval = new AlarmInterval(
                                alarmClockList.DefaultAlarm.Value.Interval.Days,
                                alarmClockList.DefaultAlarm.Value.Interval.Hours,
                                alarmClockList.DefaultAlarm.Value.Interval.Minutes);

                            var evleviaAlarmSettings = new AlarmClockSettings(
                                alarmClockList.DefaultAlarm.Value.StartTime,
                                alarmInterval,
                                DefaultAlarmClockId);

                            allAlarmClockSettings.Add(evleviaAlarmSettings);
                        }

                        if (alarmClockList.OptionalAlarms != null)
                        {
                            // Intervals keep only days, hours and minutes; any seconds the
                            // firmware reports are dropped.
                            allAlarmClockSettings.AddRange(alarmClockList.OptionalAlarms.Where(oa => oa.StartTime != DateTime.MinValue)
                                .Select(oa => new { OptionalAlarm = oa, AlarmInterval = new AlarmInterval(oa.Interval.Days, oa.Interval.Hours, oa.Interval.Minutes) })
                                .Select(s =>
                                    {
                                        var optionalAlarm = s.OptionalAlarm;
                                        // Names are parsed back to ids with Convert.ToInt32, so a
                                        // name that is not a number throws and the whole read
                                        // fails with a mapped status.
                                        return new AlarmClockSettings(optionalAlarm.StartTime, s.AlarmInterval, Convert.ToInt32(s.OptionalAlarm.AlarmName));
                                    }));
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

            private Status CreateOrUpdateAgentDefinitionUsingWsMan(Agent agentData)
            {
                try
                {
                    var agentActions = new List<AgentAction>();
                    // Every agent is given one action for the change from HeartbeatLost to
                    // Resurrected, with the flag set to true.
                    var agentAction = new AgentAction(Intel.Manageability.AgentPresence.AgentState.HeartbeatLost, Intel.Manageability.AgentPresence.AgentState.Resurrected, true);
                    agentActions.Add(agentAction);
                    // Startup timeout is passed before heartbeat timeout.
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

            private Status DeleteAgentUsingWsMan(string applicationName)
            {
                try
                {
                    this._amt.AgentPresence.Remote.DeleteAgent(applicationName);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    return ConvertExceptionTriggeredByWsManCallToSynoLorStatus(ex);
                }

                return Status.Success;
            }

            private Status DeleteAllAgentsUsingWsMan()
            {
                try
                {
                    this._amt.AgentPresence.Remote.DeleteAllAgents();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    return ConvertExceptionTriggeredByWsManCallToSynoLorStatus(ex);
                }

                return Status.Success;
            }

            private Status GetAgentsUsingWsMan(out List<Agent> agents)
            {
                agents = new List<Agent>();
                try
                {
                    var amtAgents = _amt.AgentPresence.Remote.GetAllAgents();

                    // Each firmware agent is copied with its startup interval, timeout interval
                    // and current state; CreateOrUpdateAgentDefinition compares the resulting
                    // timeouts with new definitions.
                    agents.AddRange(
                        amtAgents.Select(
                            curAgent =>
                            new Agent(
                                curAgent.ApplicationName, curAgent.StartupInterval, curAgent.TimeoutInterval, curAgent.CurrentState))
                            );
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    return ConvertExceptionTriggeredByWsManCallToSynoLorStatus(ex);
                }

                return Status.Success;
            }

            private Status StartPresenceUsingWsMan(string applicationName)
            {
                // The start runs on a thread-pool thread and this method returns Success at once;
                // exceptions there are only logged.
                ThreadPool.QueueUserWorkItem(agent =>
                {
                    try
                    {
                        this._amt.AgentPresence.Local.StartPresence(applicationName);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex);
                    }
                });
                return Status.Success;
            }

            private Status ShutdownPresenceUsingWsMan(string applicationName)
            {
                try
                {
                    this._amt.AgentPresence.Local.ShutdownPresence(applicationName);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    return ConvertExceptionTriggeredByWsManCallToSynoLorStatus(ex);
                }
                return Status.Success;
            }

            private Status DisableOutOfBandUsingWsman(IAMTInstance amt)
            {
                try
                {
                    // A tolerated failure in DisableNetwork still skips the two IPv6 calls after
                    // it.
                    amt.Config.NetworkAdmin.DisableNetwork();
                    amt.Config.NetworkAdmin.SetIPv6State(NetworkAdmin.NetworkInterface.Wired, false);
                    amt.Config.NetworkAdmin.SetIPv6State(NetworkAdmin.NetworkInterface.Wireless, false);
                }
                catch (NetworkAdminManageabilityException ex)
                {
                    // These three failures count as success, so a network already disabled or an
                    // addressing error does not fail enrollment; other NetworkAdmin failures are
                    // mapped, and exceptions of any other type are not caught here.
                    if ((ex.Failure != NetworkAdminFailures.DhcpServerError) &&
                        (ex.Failure != NetworkAdminFailures.InvalidStaticIp) &&
                        (ex.Failure != NetworkAdminFailures.IntelAmtAlreadyDisabled))
                    {
                        Logger.Error(ex);
                        return ConvertExceptionTriggeredByWsManCallToSynoLorStatus(ex);
                    }
                }

                return Status.Success;
            }

            private Status CreateOrUpdateDigestUserUsingWsman(IAMTInstance amt, DigestEntry entry)
            {
                try
                {
                    amt.Config.ACL.CreateOrUpdateDigestUser(entry);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    return ConvertExceptionTriggeredByWsManCallToSynoLorStatus(ex);
                }

                return Status.Success;
            }

            private Status SetPowerPackageUsingWsman(IAMTInstance amt, PowerPackageDetails powerPackageDetails)
            {
                try
                {
                    amt.PowerPackages.SetPowerPackage(powerPackageDetails);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    return ConvertExceptionTriggeredByWsManCallToSynoLorStatus(ex);
                }

                return Status.Success;
            }

            private Status SetupUsingWsman(IAMTInstance amt, SecureString passwordToConfigure)
            {
                try
                {
                    // The password is turned into a plain string for the library call.
                    amt.Config.Setup(SecurityUtils.ConvertToString(passwordToConfigure));
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    return ConvertExceptionTriggeredByWsManCallToSynoLorStatus(ex);
                }

                return Status.Success;
            }

            private Status CreateOrUpdateWsManConnection(
                string username, SecureString evleviaFwUserPassword, out ConnectionInfoEX ci, out IAMTInstance amt)
            {
                // ci is built before the try, so an exception there is not mapped by this method;
                // amt stays null on every failing path.
                ci = new ConnectionInfoEX("127.0.0.1", username, SecurityUtils.ConvertToString(evleviaFwUserPassword));

                amt = null;
                try
                {
                    // connect to the loca LMS
                    if (!LmsIsRunning())
                    {
                        return Status.WsManManageabilityError;
                    }
                    amt = AMTInstanceFactory.CreateEX(ci);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    return ConvertExceptionTriggeredByWsManCallToSynoLorStatus(ex);
                }

                return Status.Success;
            }

            private Status GetPowerPackageUsingWsman(out PowerPackage powerPackage)
            {
                powerPackage = PowerPackage.S0;
                try
                {
                    var powerPackageDetails = _amt.PowerPackages.GetPowerPackage();

                    // Any package other than Sx is reported as S0.
                    if (powerPackageDetails.PowerPackage == SupportedGetPowerPackages.Sx)
                    {
                        powerPackage = PowerPackage.Sx;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    return ConvertExceptionTriggeredByWsManCallToSynoLorStatus(ex);
                }

                return Status.Success;
            }

            private Status GetMajorCoreVersionUsingMei(out uint majorCoreVersion)
            {
                // Returns the cached version when nonzero; otherwise calls the library and caches
                // the value it wrote before returning the mapped status.
                majorCoreVersion = _majorCoreVersion;
                if (majorCoreVersion != 0)
                {
                    return Status.Success;
                }

                try
                {
                    var status = ConvertMeiStatusToSynoLorStatus(NativeMethods.MEI_GetSystemMajorCoreVersion(ref majorCoreVersion));
                    this._majorCoreVersion = majorCoreVersion;
                    return status;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    return ConvertExceptionTriggeredByMeiCallToSynoLorStatus(ex);
                }
            }

            private Status GetSystemBrandUsingMei(out uint brand)
            {
                brand = 0;

                try
                {
                    // The brand arrives through MEI_GetSystemSku and is compared against AmtBrands
                    // by IsEvleviaMachine.
                    return ConvertMeiStatusToSynoLorStatus(NativeMethods.MEI_GetSystemSku(ref brand));
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    return ConvertExceptionTriggeredByMeiCallToSynoLorStatus(ex);
                }
            }

            private Status GetLocalSystemAccountUsingMei(out string localUsername, out SecureString localPassword)
            {
                localUsername = "";
                localPassword = new SecureString();

                try
                {
                    // Both buffers hold 33 characters; the password becomes a SecureString while
                    // the username stays a plain string.
                    var mei_Local_Username = new StringBuilder(33);
                    var mei_Local_Password = new StringBuilder(33);

                    var status = ConvertMeiStatusToSynoLorStatus(NativeMethods.MEI_GetLocalSystemAccount(mei_Local_Username, mei_Local_Password));

                    if (status != Status.Success)
                    {
                        return status;
                    }

                    localPassword = SecurityUtils.ConvertToSecureString(mei_Local_Password.ToString());
                    // Clears the builder's text once the secure copy exists.
                    mei_Local_Password.Remove(0, mei_Local_Password.Length);

                    localUsername = mei_Local_Username.ToString();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    return ConvertExceptionTriggeredByMeiCallToSynoLorStatus(ex);
                }

                return Status.Success;
            }

            private Status UnprovisionUsingMei()
            {
                try
                {
                    return ConvertMeiStatusToSynoLorStatus(NativeMethods.MEI_UnProvision((uint)AmtProvisioningModes.None));
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    return ConvertExceptionTriggeredByMeiCallToSynoLorStatus(ex);
                }
            }

            private Status GetProvisioningStateUsingMei(out uint state)
            {
                state = 0U;

                try
                {
                    return ConvertMeiStatusToSynoLorStatus(NativeMethods.MEI_GetProvisioningState(ref state));
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    return ConvertExceptionTriggeredByMeiCallToSynoLorStatus(ex);
                }
            }

            private Status GetProvisioningModeMei(out uint mode)
            {
                mode = 0U;

                try
                {
                    return ConvertMeiStatusToSynoLorStatus(NativeMethods.MEI_GetProvisioningMode(ref mode));
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    return ConvertExceptionTriggeredByMeiCallToSynoLorStatus(ex);
                }
            }

            private static Status ConvertMeiStatusToSynoLorStatus(uint meiStatus)
            {
                // Each listed library code maps to its own Status; any unlisted code, e.g. 1,
                // becomes MeiDllInternalError, the same as AmtInternalError.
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
                        return Status.MeiDllInternalError;
                }
            }

            private static Status ConvertExceptionTriggeredByMeiCallToSynoLorStatus(Exception ex)
            {
                // Separates load failures: missing library, wrong image format such as a
                // mismatched architecture, and missing export; any other exception, or null,
                // becomes MeiDllInternalError.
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

            private static Status ConvertExceptionTriggeredByWsManCallToSynoLorStatus(Exception ex)
            {
                // Tests run from most to least specific: the two named exception types first, then
                // ManageabilityException by message text, where the invalid-password and
                // invalid-alarm texts win over the unauthorized texts. E.g. a message containing
                // HTTP status 401 and neither earlier text becomes UnAuthorizedEvleviaFwUser, one
                // containing none of the fragments becomes WsManManageabilityError, and any other
                // exception type gives WsManInternalError.
                if (ex != null)
                {
                    if (ex is ManageabilityFeatureNotSupportedException)
                    {
                        return Status.WsManFeatureNotSupportedByTheFw;
                    }

                    if (ex is ManageabilityIllegalInputException)
                    {
                        return Status.WsManInvalidInput;
                    }

                    if (ex is ManageabilityException)
                    {
                        if (ex.Message.Contains(InvalidPassword) || ex.Message.Contains(InvalidAlarmClockInput))
                        {
                            return Status.WsManInvalidInput;
                        }
                        if (!ex.Message.Contains(UnauthorizedWsMan) && !ex.Message.Contains(AdditionalUnauthorizedWsMan)
                            && !ex.Message.Contains(CredentialsProblem))
                        {
                            return Status.WsManManageabilityError;
                        }

                        return Status.UnAuthorizedEvleviaFwUser;
                    }
                }

                return Status.WsManInternalError;
            }

            /// <summary>
            /// Polls the LMS state up to 10 times, sleeping 15 seconds between polls but not after
            /// the last. Breaking out early leaves retries below 10, so the result is true only
            /// when Running was seen; e.g. running on the third poll gives retries 2 and true after
            /// 30 seconds of sleep. A service that is not registered throws on the Status read,
            /// which returns false at once without further polls.
            /// </summary>
            private bool LmsIsRunning()
            {
                try
                {
                    int retries;
                    for (retries = 0; retries < CheckForLmsRetries; retries++)
                    {
                        using (var serviceController = new ServiceController(LmServiceName))
                        {
                            if (serviceController.Status == ServiceControllerStatus.Running)
                            {
                                break;
                            }
                        }
                        if (retries + 1 < CheckForLmsRetries)
                        {
                            Thread.Sleep(CheckForLmsTimeout);
                        }
                    }
                    return retries != CheckForLmsRetries;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    return false;
                }
            }

            private Status MeiRetryIfFail(string operationName, Func<Status> fwOperation)
            {
                // Same timeout and attempt count as WsmanRetryIfFail; the two helpers differ only
                // in name.
                return FwOperationRetryer.RetryIfFail(operationName, fwOperation, SbtFwManager.FwRetryTimeout, FwNumOfRetries, Logger);
            }

            private Status WsmanRetryIfFail(string operationName, Func<Status> fwOperation)
            {
                return FwOperationRetryer.RetryIfFail(operationName, fwOperation, SbtFwManager.FwRetryTimeout, FwNumOfRetries, Logger);
            }

            /// <summary>
            /// Connects only while _wsmanInitiated is false; once it is set, the cached connection
            /// is reused whatever password is passed, and callers compare passwords afterwards.
            /// </summary>
            private Status InitGeneralWsmanConnection(SecureString evleviaFwUserPassword)
            {
                if (!_wsmanInitiated)
                {
                    return WsmanRetryIfFail("InitWsManConnection", () => InitWsManConnection(evleviaFwUserPassword));
                }

                return Status.Success;
            }

            /// <summary>
            /// Same field extraction as BaseFwManager.IsCpu, requiring model 10, family 6 and
            /// extended model 2; e.g. signature word 0x000206A7 gives (0x206A7 &gt;&gt; 4) &amp; 15
            /// = 10, 6 and 2 and matches.
            /// </summary>
            private bool IsSandyBridge(CPUInfo cpuInfo)
            {
                var parsedCpuId = Int64.Parse(cpuInfo.ID, System.Globalization.NumberStyles.AllowHexSpecifier);
                var eax = (int)parsedCpuId;
                var modelNumber = (eax >> 4) & 15;
                var family = (eax >> 8) & 15;
                var extendedModel = (eax >> 16) & 15;

                return ((modelNumber == 10) &&
                        (family == 6) &&
                        (extendedModel == 2));
            }

            /// <summary>
            /// Identical to IsSandyBridge except that extended model 3 is required, as for
            /// signature word 0x000306A9.
            /// </summary>
            private bool IsIvyBridge(CPUInfo cpuInfo)
            {
                var parsedCpuId = Int64.Parse(cpuInfo.ID, System.Globalization.NumberStyles.AllowHexSpecifier);
                var eax = (int)parsedCpuId;
                var modelNumber = (eax >> 4) & 15;
                var family = (eax >> 8) & 15;
                var extendedModel = (eax >> 16) & 15;

                return ((modelNumber == 10) &&
                        (family == 6) &&
                        (extendedModel == 3));
            }
        }
    }
}
