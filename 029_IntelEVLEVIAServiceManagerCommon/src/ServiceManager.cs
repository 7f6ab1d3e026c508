using System;
using System.Management;
using System.Security;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.ServiceManager.Common
{
    /// <summary>
    /// The client side of the service manager: calls the service's WMI class EVLEVIA_ServiceManager
    /// (root\SynoLor). A return code other than success becomes a CommunicationLayerException.
    /// </summary>
    public class ServiceManager
    {
        /// <summary>
        /// The id under which the service manager's own messages are kept.
        /// </summary>
        public static readonly Guid ApplicationId = new Guid("a2b707c1-978e-49e4-a75e-4daf383eb04a");

        private const string ClassPath = @"root\SynoLor:EVLEVIA_ServiceManager";

        public bool IsServiceConfigured()
        {
            return (bool)Invoke("IsServiceConfigured")["isServiceConfigured"];
        }

        public bool IsServicePasswordOk(SecureString servicePassword)
        {
            return (bool)Invoke("IsServicePasswordOK", "servicePassword", SecurityUtils.ToCharArray(servicePassword))["isServicePasswordOK"];
        }

        public void ChangeServicePassword(SecureString currentServicePassword, SecureString newServicePassword)
        {
            Invoke("ChangeServicePassword", "newServicePassword", SecurityUtils.ToCharArray(newServicePassword),
                   "currentServicePassword", SecurityUtils.ToCharArray(currentServicePassword));
        }

        public void GetRemediationQuestion(out string remediationQuestion)
        {
            remediationQuestion = (string)Invoke("GetRemediationQuestion")["remediationQuestion"];
        }

        public void ResetRemediationInfo(SecureString remediationAnswer, string remediationQuestion, SecureString servicePassword)
        {
            Invoke("ResetRemediationInfo", "servicePassword", SecurityUtils.ToCharArray(servicePassword),
                   "remediationQuestion", remediationQuestion, "remediationAnswer", SecurityUtils.ToCharArray(remediationAnswer));
        }

        public void SwitchServiceCulture(string languageTag)
        {
            Invoke("SwitchServiceCulture", "languageTag", languageTag);
        }

        public void UnconfigureService(SecureString servicePassword)
        {
            Invoke("UnconfigureService", "servicePassword", SecurityUtils.ToCharArray(servicePassword));
        }

        /// <summary>
        /// Asks the service to check for an update now; true when one is available.
        /// </summary>
        public bool CheckForAvailableUpdate()
        {
            return (bool)Invoke("CheckForUpdate")["updateAvailable"];
        }

        public bool IsUpdateAvailable()
        {
            return (bool)Invoke("IsUpdateAvailable")["updateAvailable"];
        }

        public void ZeroLastUpdateDate()
        {
            Invoke("ZeroLastUpdateDate");
        }

        /// <summary>
        /// Calls a method of EVLEVIA_ServiceManager with its parameters given as name, value pairs.
        /// </summary>
        private static ManagementBaseObject Invoke(string method, params object[] namesAndValues)
        {
            using (var managementClass = new ManagementClass(ClassPath))
            {
                var inParameters = managementClass.GetMethodParameters(method);
                for (var i = 0; i < namesAndValues.Length; i += 2)
                    inParameters[(string)namesAndValues[i]] = namesAndValues[i + 1];
                var outParameters = managementClass.InvokeMethod(method, inParameters, null);
                var status = (Status)Convert.ToInt32(outParameters["ReturnValue"]);
                if (status != Status.Success)
                    throw new CommunicationLayerException(status);
                return outParameters;
            }
        }
    }
}
