/*
 * Declares the firmware manager contract. Every member returns a Status, and any data comes back
 * through out parameters, so each call can be wrapped in a lambda and passed to RetryIfFail. Most
 * members take the EVLEVIA firmware user password as a SecureString. GetProvisioningMode,
 * IsFwConfigured, IsEvleviaMachine and UnConfigure take no password.
 */
namespace SynoLor
{
    using System.Collections.Generic;
    using System.Security;

    public interface IEvleviaFwManager
    {
        Status CreateOrUpdateAgentDefinition(SecureString evleviaFwUserPassword, Agent agentData);
        Status CreateOrUpdateAlarmClockSettings(SecureString evleviaFwUserPassword, AlarmClockSettings alarmClockSettings);
        Status DeleteAgent(SecureString evleviaFwUserPassword, string applicationName);
        Status DeleteAllAgents(SecureString evleviaFwUserPassword);
        Status DisableAlarmClockSettings(SecureString evleviaFwUserPassword, int alarmClockSettingsId);
        Status DisableAllAlarmClockSettings(SecureString evleviaFwUserPassword);
        /// <summary>
        /// This is the only member that takes the firmware admin password as well as the EVLEVIA
        /// firmware user password.
        /// </summary>
        Status Enroll(SecureString fwAdminPassword, SecureString evleviaFwUserPassword);
        /// <summary>
        /// The list is handed back through the out parameter, while the returned Status reports how
        /// the call went.
        /// </summary>
        Status GetAllAgents(SecureString evleviaFwUserPassword, out List<Agent> agents);
        Status GetAllAlarmClockSettings(SecureString evleviaFwUserPassword, out List<AlarmClockSettings> allAlarmClockSettings);
        Status GetPowerPackage(SecureString evleviaFwUserPassword, out PowerPackage powerPackage);
        Status GetProvisioningMode(out ProvisioningMode provisioningMode);
        Status IsFwConfigured(out bool isFwConfigured);
        Status IsEvleviaMachine(out bool isEvleviaMachine);
        /// <summary>
        /// This member has no out value, so its answer is carried by the returned Status alone.
        /// </summary>
        Status IsWsmanConfigured(SecureString evleviaFwUserPassword);
        Status ShutdownPresence(SecureString evleviaFwUserPassword, string applicationName);
        Status StartPresence(SecureString evleviaFwUserPassword, string applicationName);
        Status UnConfigure();
        Status SynchNetworkTime(SecureString evleviaFwUserPassword);
    }
}
