/*
 * Stands in for the firmware manager when the platform is Stubbed, so callers can run without MEI,
 * LMS or WS-Management. It keeps no state, so its methods can be called in any order and give the
 * same answer each time. The password and application-name checks copy SbtFwManager's rules and
 * return WsManInvalidInput. Every other path returns Success with fixed out values.
 */
using System.Collections.Generic;
using System.Security;
using Intel.EVLEVIA.Common.Unsafe;

namespace SynoLor
{
    public static partial class EvleviaFwManagerFactory
    {   
        /// <summary>
        /// A manager that reports a supported, configured machine and accepts every operation
        /// without touching firmware; only the argument checks are real.
        /// </summary>
        private class StubbedFwManager : BaseFwManager, IEvleviaFwManager
        {
            public virtual Status IsEvleviaMachine(out bool isEvleviaMachine)
            {
                // Callers that check hardware support before other calls always see a supported
                // machine here.
                isEvleviaMachine = true;
                return Status.Success;
            }

            public virtual Status IsFwConfigured(out bool isFwConfigured)
            {
                // Together with IsEvleviaMachine this describes an enrolled machine, yet Enroll
                // below still returns Success instead of MachineIsAlreadyConfigured.
                isFwConfigured = true;
                return Status.Success;
            }

            public virtual Status IsWsmanConfigured(SecureString evleviaFwUserPassword)
            {
                // No password check here, so a null or empty password also gives Success, where
                // SbtFwManager returns WsManInvalidInput.
                return Status.Success;
            }

            public virtual Status Enroll(SecureString fwAdminPassword, SecureString evleviaFwUserPassword)
            {
                return Status.Success;
            }

            public virtual Status UnConfigure()
            {
                return Status.Success;
            }

            public virtual Status SynchNetworkTime(SecureString evleviaFwUserPassword)
            {
                return Status.Success;
            }

            /// <summary>
            /// Any id, interval or year is accepted; the id range 0 to 4 and the 2037 limit that
            /// SbtFwManager enforces are not applied.
            /// </summary>
            public virtual Status CreateOrUpdateAlarmClockSettings(SecureString evleviaFwUserPassword, AlarmClockSettings alarmClockSettings)
            {
                return Status.Success;
            }

            public virtual Status DisableAlarmClockSettings(SecureString evleviaFwUserPassword, int alarmClockSettingsId)
            {
                // Any id, even a negative one, succeeds, and no InputDataNotExistInFw is returned
                // for ids with no alarm.
                return Status.Success;
            }

            public virtual Status DisableAllAlarmClockSettings(SecureString evleviaFwUserPassword)
            {
                return Status.Success;
            }

            public virtual Status GetPowerPackage(SecureString evleviaFwUserPassword, out PowerPackage powerPackage)
            {
                // Reports S0ix even when the input is rejected.
                powerPackage = PowerPackage.S0ix;
                if (evleviaFwUserPassword == null || evleviaFwUserPassword.Length == 0)
                {
                    return Status.WsManInvalidInput;
                }
                return Status.Success;
            }

            public virtual Status GetAllAlarmClockSettings(SecureString evleviaFwUserPassword, out List<AlarmClockSettings> allAlarmClockSettings)
            {               
                // A new empty list is built on each call, so callers always get a non-null list,
                // whatever the password.
                allAlarmClockSettings = new List<AlarmClockSettings>();
                return Status.Success;
            }

            public virtual Status CreateOrUpdateAgentDefinition(SecureString evleviaFwUserPassword, Agent agentData)
            {
                // Same argument rules as the firmware manager: name length 1 to
                // MaxAgentApplicationName.
                if (evleviaFwUserPassword == null || evleviaFwUserPassword.Length == 0 || agentData == null || string.IsNullOrEmpty(agentData.ApplicationName) ||
                    agentData.ApplicationName.Length > MaxAgentApplicationName)
                {
                    return Status.WsManInvalidInput;
                }

                return Status.Success;
            }

            public virtual Status DeleteAgent(SecureString evleviaFwUserPassword, string applicationName)
            {
                // MaxAgentApplicationName comes from BaseFwManager and is 16, so a 17-character
                // name gives WsManInvalidInput.
                if (evleviaFwUserPassword == null || evleviaFwUserPassword.Length == 0 || string.IsNullOrEmpty(applicationName) ||
                    applicationName.Length > MaxAgentApplicationName)
                {
                    return Status.WsManInvalidInput;
                }


                return Status.Success;
            }

            public virtual Status DeleteAllAgents(SecureString evleviaFwUserPassword)
            {
                // Only the password is validated; with no stored agents there is nothing to
                // delete.
                if (evleviaFwUserPassword == null || evleviaFwUserPassword.Length == 0)
                {
                    return Status.WsManInvalidInput;
                }

                return Status.Success;
            }

            /// <summary>
            /// Always reports no agents.
            /// </summary>
            public virtual Status GetAllAgents(SecureString evleviaFwUserPassword, out List<Agent> agents)
            {
                agents = new List<Agent>();
                return Status.Success;
            }

            public virtual Status StartPresence(SecureString evleviaFwUserPassword, string applicationName)
            {
                // SbtFwManager first looks the name up among stored agents; here a name that was
                // never created still returns Success.
                if (evleviaFwUserPassword == null || evleviaFwUserPassword.Length == 0 || string.IsNullOrEmpty(applicationName) ||
                    applicationName.Length > MaxAgentApplicationName)
                {
                    return Status.WsManInvalidInput;
                }
                return Status.Success;
            }

            public virtual Status ShutdownPresence(SecureString evleviaFwUserPassword, string applicationName)
            {
                if (evleviaFwUserPassword == null || evleviaFwUserPassword.Length == 0 || string.IsNullOrEmpty(applicationName) ||
                    applicationName.Length > MaxAgentApplicationName)
                {
                    return Status.WsManInvalidInput;
                }

                return Status.Success;
            }

            public virtual Status GetProvisioningMode(out ProvisioningMode provisioningMode)
            {
                // This is the same None that SbtFwManager leaves in place when its MEI query
                // fails, even though IsFwConfigured here reports configured.
                provisioningMode = ProvisioningMode.None;
                return Status.Success;
            }
        }
    }
}
