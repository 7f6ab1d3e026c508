/*
 * Client for the service manager over WMI. Each method opens a ManagementClass for
 * EVLEVIA_ServiceManager, EVLEVIA_MailSetting or one of the list classes, reads instances or calls
 * a method, and disposes the class before returning. Method calls go through InvokeOn, which fills
 * named in-parameters from name, value pairs and hands back the out-parameters for callers to
 * read. Only RegisterIsvApplication reads its return code itself. Passwords and remediation
 * answers are sent as char arrays produced by SecurityUtils.ToCharArray.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Security;
using Intel.EVLEVIA.IsvSdk.Common;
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
        private const string MailSettingPath = @"root\SynoLor:EVLEVIA_MailSetting";

        /// <summary>
        /// The service's messages (EVLEVIA_Messages).
        /// </summary>
        public static IEnumerable<EvleviaMessage> GetMessageList()
        {
            using (var messages = new ManagementClass(@"root\SynoLor:EVLEVIA_Messages"))
            {
                // ToList materializes the lazy Select inside the using, so enumerating the result
                // never touches the disposed class. The list keeps the order in which the
                // instances were returned.
                return messages.GetInstances().Cast<ManagementBaseObject>().Select(message => new EvleviaMessage
                {
                    Timestamp = (DateTime)message["Timestamp"],
                    ApplicationName = (string)message["ApplicationName"],
                    ApplicationId = new Guid((string)message["ApplicationId"]),
                    EventId = (int)message["EventId"],
                    EventTitle = (string)message["EventTitle"],
                    Message = (string)message["Message"],
                    EventSubId = (string)message["EventSubId"],
                    Ignore = (bool)message["Ignore"],
                    NeedRepair = (bool)message["NeedRepair"],
                    RepairAction = (string)message["RepairAction"],
                    EventSeverityLevel = (SeverityLevel)(int)message["EventSeverityLevel"],
                    ApplicationSeverityLevel = (SeverityLevel)(int)message["ApplicationSeverityLevel"]
                }).ToList();
            }
        }

        /// <summary>
        /// The state of each of the service's applications (EVLEVIA_ApplicationState).
        /// </summary>
        public IEnumerable<ApplicationState> ApplicationsState()
        {
            using (var states = new ManagementClass(@"root\SynoLor:EVLEVIA_ApplicationState"))
            {
                // Materialized inside the using for the same reason as GetMessageList.
                return states.GetInstances().Cast<ManagementBaseObject>().Select(state => new ApplicationState
                {
                    ApplicationId = new Guid((string)state["ApplicationId"]),
                    ApplicationSeverityLevel = (SeverityLevel)(int)state["ApplicationSeverityLevel"]
                }).ToList();
            }
        }

        public void IgnoreMessage(EvleviaMessage message, bool ignore)
        {
            // Sends all of the message's identifying fields, including EventSubId, together with
            // the ignore flag as given. No service password is needed.
            Invoke("IgnoreMessage", "applicationName", message.ApplicationName, "applicationId", message.ApplicationId.ToString(),
                   "eventId", message.EventId, "eventTitle", message.EventTitle, "message", message.Message,
                   "eventSeverityLevel", (int)message.EventSeverityLevel, "applicationSeverityLevel", (int)message.ApplicationSeverityLevel,
                   "eventSubId", message.EventSubId, "ignore", ignore);
        }

        public void Repair(EvleviaMessage message)
        {
            // A repair identifies the message by application id, event id and EventSubId only.
            Invoke("Repair", "applicationId", message.ApplicationId.ToString(), "eventId", message.EventId, "eventSubId", message.EventSubId);
        }

        /// <summary>
        /// The SMTP settings (EVLEVIA_MailSetting) and the computer name the mails give.
        /// </summary>
        public SmtpData GetSmtpConfiguration(out string computerName)
        {
            using (var settings = new ManagementClass(MailSettingPath))
            {
                // First throws InvalidOperationException when the class has no instance. The mail
                // password is never read back, so the returned SmtpData carries no password.
                var setting = settings.GetInstances().Cast<ManagementBaseObject>().First();
                computerName = (string)setting["ComputerName"];
                return new SmtpData
                {
                    Hostname = (string)setting["Host"],
                    Port = (int)setting["Port"],
                    Login = (string)setting["Login"],
                    ServerAuthentication = (MailServerAuthentication)(int)setting["ServerAuthentication"],
                    EnableSsl = (bool)setting["EnableSsl"]
                };
            }
        }

        public void SetSmtpConfiguration(SecureString servicePassword, SmtpData smtpData, string computerName)
        {
            // Unlike SendTestMail, saving needs the service password. The mail account's password
            // goes in the parameter password, and the computer name is stored with the settings.
            InvokeOn(MailSettingPath, "SetSmtpConfiguration", "servicePassword", SecurityUtils.ToCharArray(servicePassword),
                   "hostName", smtpData.Hostname, "port", smtpData.Port, "login", smtpData.Login, "password", smtpData.Password,
                   "enableSsl", smtpData.EnableSsl, "serverAuthentication", (int)smtpData.ServerAuthentication, "ComputerName", computerName);
        }

        public void SendTestMail(SmtpData smtpData, string subject, string body)
        {
            // Uses the settings passed in, not the saved ones, and sends the mail account's
            // password as emailPassword.
            InvokeOn(MailSettingPath, "SendTestMail", "subject", subject, "body", body, "hostName", smtpData.Hostname, "port", smtpData.Port,
                   "login", smtpData.Login, "emailPassword", smtpData.Password, "enableSsl", smtpData.EnableSsl,
                   "serverAuthentication", (int)smtpData.ServerAuthentication);
        }

        /// <summary>
        /// Who receives an application's alert mails (EVLEVIA_MailSetting), whether they are sent
        /// and how often.
        /// </summary>
        public string[] GetRecipientMailSettings(Guid applicationId, out bool sendAlerts, out SendMailFrequency sendMailFrequency)
        {
            // The out-parameters are read only after InvokeOn has checked ReturnValue, so a failed
            // call throws before any out value is set.
            var settings = InvokeOn(MailSettingPath, "GetRecipientMailSettings", "applicationId", applicationId.ToString());
            sendAlerts = (bool)settings["sendAlerts"];
            sendMailFrequency = (SendMailFrequency)(int)settings["sendMailFrequency"];
            return (string[])settings["recipientMails"];
        }

        public void SetRecipientMailSettings(SecureString servicePassword, Guid applicationId, string[] recipientMails, bool sendAlerts,
                                             SendMailFrequency sendMailFrequency)
        {
            InvokeOn(MailSettingPath, "SetRecipientMailSettings", "servicePassword", SecurityUtils.ToCharArray(servicePassword),
                     "applicationId", applicationId.ToString(), "recipientMails", recipientMails, "sendAlerts", sendAlerts,
                     "sendMailFrequency", (int)sendMailFrequency);
        }

        public bool IsServiceConfigured()
        {
            // The answer comes from the out-parameter isServiceConfigured once the call has
            // succeeded.
            return (bool)Invoke("IsServiceConfigured")["isServiceConfigured"];
        }

        public bool IsServicePasswordOk(SecureString servicePassword)
        {
            // The answer comes from the out-parameter isServicePasswordOK, which is read only
            // after ReturnValue was Success.
            return (bool)Invoke("IsServicePasswordOK", "servicePassword", SecurityUtils.ToCharArray(servicePassword))["isServicePasswordOK"];
        }

        public void ChangeServicePassword(SecureString currentServicePassword, SecureString newServicePassword)
        {
            // Parameters are matched by name, so passing the new password before the current one
            // has no effect on the call.
            Invoke("ChangeServicePassword", "newServicePassword", SecurityUtils.ToCharArray(newServicePassword),
                   "currentServicePassword", SecurityUtils.ToCharArray(currentServicePassword));
        }

        public void GetRemediationQuestion(out string remediationQuestion)
        {
            // Only the question is returned; the answer never leaves the service.
            remediationQuestion = (string)Invoke("GetRemediationQuestion")["remediationQuestion"];
        }

        public void ResetRemediationInfo(SecureString remediationAnswer, string remediationQuestion, SecureString servicePassword)
        {
            // Sends the new question and its answer together with the service password.
            Invoke("ResetRemediationInfo", "servicePassword", SecurityUtils.ToCharArray(servicePassword),
                   "remediationQuestion", remediationQuestion, "remediationAnswer", SecurityUtils.ToCharArray(remediationAnswer));
        }

        /// <summary>
        /// Configures the service: its password and the remediation question and answer.
        /// </summary>
        public void EnrollService(SecureString servicePassword, string remediationQuestion, SecureString remediationAnswer)
        {
            // The service method called is EnrollServiceFull, with forceFwConfiguration always
            // false.
            Invoke("EnrollServiceFull", "servicePassword", SecurityUtils.ToCharArray(servicePassword),
                   "remediationQuestion", remediationQuestion, "remediationAnswer", SecurityUtils.ToCharArray(remediationAnswer),
                   "forceFwConfiguration", false);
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
            // The result is the out-parameter updateAvailable. IsUpdateAvailable reads the same
            // name from a different method.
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
        /// Registers a third-party application with the service (its registration request);
        /// the service's answer is the status, and registrationInfo what it returns.
        /// </summary>
        public IsvStatus RegisterIsvApplication(SecureString servicePassword, string applicationRequest, out string registrationInfo)
        {
            // Called directly instead of through InvokeOn, so a non-success code comes back as an
            // IsvStatus instead of an exception. registrationInfo is read in either case.
            using (var managementClass = new ManagementClass(ClassPath))
            {
                var inParameters = managementClass.GetMethodParameters("RegisterIsvApplication");
                inParameters["servicePassword"] = SecurityUtils.ToCharArray(servicePassword);
                inParameters["applicationRequest"] = applicationRequest;
                var outParameters = managementClass.InvokeMethod("RegisterIsvApplication", inParameters, null);
                registrationInfo = (string)outParameters["registrationInfo"];
                return (IsvStatus)Convert.ToInt32(outParameters["ReturnValue"]);
            }
        }

        /// <summary>
        /// Calls a method of EVLEVIA_ServiceManager with its parameters given as name, value pairs.
        /// </summary>
        private static ManagementBaseObject Invoke(string method, params object[] namesAndValues)
        {
            // Every ServiceManager method targets EVLEVIA_ServiceManager; the mail methods call
            // InvokeOn with EVLEVIA_MailSetting instead.
            return InvokeOn(ClassPath, method, namesAndValues);
        }

        private static ManagementBaseObject InvokeOn(string classPath, string method, params object[] namesAndValues)
        {
            using (var managementClass = new ManagementClass(classPath))
            {
                var inParameters = managementClass.GetMethodParameters(method);
                // Names sit at even positions with their values right after them, so ("port", 25)
                // sets inParameters["port"] to 25.
                for (var i = 0; i < namesAndValues.Length; i += 2)
                    inParameters[(string)namesAndValues[i]] = namesAndValues[i + 1];
                var outParameters = managementClass.InvokeMethod(method, inParameters, null);
                // Any code other than Success throws. On success, the out-parameters are returned
                // for callers to read values such as isServiceConfigured or updateAvailable.
                var status = (Status)Convert.ToInt32(outParameters["ReturnValue"]);
                if (status != Status.Success)
                    throw new CommunicationLayerException(status);
                return outParameters;
            }
        }
    }
}
