/*
 * Serves the SMTP mail configuration and per-application alert-mail recipients over WMI. Enumerate
 * publishes the current SMTP settings as a single instance under a fixed version key. Static WMI
 * tasks change those settings, send a test message, and read or write recipient lists. Each task
 * first checks its enum-valued int argument and returns Status.InvalidArgument as an int on a
 * mismatch; otherwise it hands the work to SafeRunWmiTask as a lambda and returns that call's int
 * status. The two setter tasks also pass the caller's service password, converted to a
 * SecureString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Instrumentation;
using System.Security;
using Intel.EVLEVIA.Common.Contracts;
using Intel.EVLEVIA.Common.Unsafe;
using Intel.EVLEVIA.ServiceManager.Common;

namespace Intel.EVLEVIA.ServiceManager.Service.WMI
{
    [ManagementEntity(Name = "EVLEVIA_MailSetting", Singleton = false)]
    public class EVLEVIA_MailSetting : WmiImportedBase<EnrollmentWmiImports>
    {
        /// <summary>
        /// WMI binds to an instance by its Version key; Enumerate only ever produces the value 1.
        /// </summary>
        [ManagementBind]
        public EVLEVIA_MailSetting([ManagementName("Version")] int version)
        {
            this.Version = version;
        }

        [ManagementKey]
        public int Version
        {
            get;
            set;
        }

        [ManagementProbe]
        public String Host
        {
            get;
            set;
        }

        [ManagementProbe]
        public int Port
        {
            get;
            set;
        }

        [ManagementProbe]
        public String Login
        {
            get;
            set;
        }

        /// <summary>
        /// Holds the imported authentication setting cast to int; unlike the task arguments, it has
        /// no validating setter.
        /// </summary>
        [ManagementProbe]
        public int ServerAuthentication
        {
            get;
            set;
        }

        [ManagementProbe]
        public bool EnableSsl
        {
            get;
            set;
        }

        [ManagementProbe]
        public string ComputerName
        {
            get;
            set;
        }

        [ManagementTask]
        public static int SetSmtpConfiguration(
                            char[] servicePassword,
                            string hostName,
                            int port,
                            string login,
                            string password,
                            int serverAuthentication,
                            bool enableSsl, string ComputerName)
        {
            // serverAuthentication must name a MailServerAuthentication member; for any other int
            // nothing is stored and Status.InvalidArgument is returned.
            if (!Enum.IsDefined(typeof(MailServerAuthentication), serverAuthentication))
            {
                return (int)Status.InvalidArgument;
            }

            // The SmtpData and the computer name reach the mail-setting import only when
            // SafeRunWmiTask runs the lambda. The char-array password is converted to a
            // SecureString beforehand, because call arguments are evaluated before the call.
            return
                SafeRunWmiTask(
                    () =>
                    Imports.MailSetting.SetSmtpConfiguration(
                        new SmtpData
                            {
                                Hostname = hostName,
                                Port = port,
                                Login = login,
                                Password = password,
                                ServerAuthentication = (MailServerAuthentication)serverAuthentication,
                                EnableSsl = enableSsl
                            }, ComputerName),
                    SecurityUtilsUnsafe.ConvertToSecureString(servicePassword),
                    true,
                    true,
                    true);
        }

        [ManagementTask]
        public static int SendTestMail(
            string subject,
            string body,
            string hostName,
            int port,
            string login,
            string emailPassword,
            bool enableSsl,
            int serverAuthentication)
        {
            // The authentication value is checked here too, before any SmtpData is built.
            if (!Enum.IsDefined(typeof(MailServerAuthentication), serverAuthentication))
            {
                return (int)Status.InvalidArgument;
            }

            // The SMTP settings come entirely from the arguments, not from the stored
            // configuration. Unlike the two setter tasks, no service password is passed (null) and
            // the first flag is false.
            return
                SafeRunWmiTask(
                    () =>
                        {
                            var smtpData = new SmtpData
                            {
                                Hostname = hostName,
                                Port = port,
                                Login = login,
                                Password = emailPassword,
                                EnableSsl = enableSsl,
                                ServerAuthentication = (MailServerAuthentication)serverAuthentication
                            };
                            Imports.MailClient.SendTestMail(smtpData, subject, body);
                        },
                    (SecureString)null,
                    false,
                    true,
                    true);
        }

        /// <summary>
        /// Sets who receives an application's alert mails and how often (SendMailFrequency).
        /// </summary>
        [ManagementTask]
        public static int SetRecipientMailSettings(
            char[] servicePassword,
            string applicationId,
            string[] recipientMails,
            bool sendAlerts,
            int sendMailFrequency)
        {
            // sendMailFrequency must be a defined SendMailFrequency value, or
            // Status.InvalidArgument is returned without calling the import.
            if (!Enum.IsDefined(typeof(SendMailFrequency), sendMailFrequency))
            {
                return (int)Status.InvalidArgument;
            }

            // applicationId is parsed with new Guid, and the recipient array is copied into a new
            // List, only inside the lambda. So a malformed id or a null array fails during
            // SafeRunWmiTask's call to the lambda rather than before it.
            return
                SafeRunWmiTask(
                    () => Imports.AppMailSetting.SetRecipientMailSettingConfiguration(
                        new AppMailSettings
                            {
                                ApplicationId = new Guid(applicationId),
                                RecipientMails = new List<string>(recipientMails),
                                SendAlerts = sendAlerts,
                                SendMailFrequency = (SendMailFrequency)sendMailFrequency
                            }),
                    SecurityUtilsUnsafe.ConvertToSecureString(servicePassword),
                    true,
                    true,
                    true);
        }

        /// <summary>
        /// Who receives an application's alert mails, whether they are sent and how often
        /// (SendMailFrequency); an application with no settings has none.
        /// </summary>
        [ManagementTask]
        public static int GetRecipientMailSettings(string applicationId, out string[] recipientMails, out bool sendAlerts, out int sendMailFrequency)
        {
            AppMailSettings settings;
            // The lookup takes the first stored setting whose ApplicationId equals the parsed
            // argument, or null if none matches; the Guid is parsed again for each setting
            // compared.
            var result = SafeRunWmiTask(() => Imports.AppMailSetting.EnumerateAppMailSettings()
                                                     .FirstOrDefault(s => s.ApplicationId == new Guid(applicationId)), out settings);
            // A null result is replaced by a new AppMailSettings, so the out parameters are filled
            // from its defaults while the status from SafeRunWmiTask is still returned.
            settings = settings ?? new AppMailSettings();
            recipientMails = settings.RecipientMails.ToArray();
            sendAlerts = settings.SendAlerts;
            sendMailFrequency = (int)settings.SendMailFrequency;
            return result;
        }

      /// <summary>
      /// Fixed key of the only mail-setting instance that Enumerate yields.
      /// </summary>
      private static readonly int MailSettingsVersion = 1;

        [ManagementEnumerator]
        public static IEnumerable<EVLEVIA_MailSetting> Enumerate()
        {
            // Starts as null so that, if reading any setting throws, the iterator still yields
            // exactly one item, and that item is null.
            EVLEVIA_MailSetting mailSettings = null;

            try
            {
                // Each property is read from the imported mail settings. Version is set twice,
                // through the constructor and in the initializer, both times to
                // MailSettingsVersion.
                mailSettings = new EVLEVIA_MailSetting(MailSettingsVersion)
                {
                    Host = Imports.MailSetting.HostName,
                    Port = Imports.MailSetting.Port,
                    Login = Imports.MailSetting.Login,
                    EnableSsl = Imports.MailSetting.EnableSsl,
                    ServerAuthentication = (int)Imports.MailSetting.ServerAuthentication,
                    ComputerName= Imports.MailSetting.ComputerName,
                    Version = MailSettingsVersion
                };
            }
            catch (Exception exc)
            {
                Imports.Logger.Error(exc);
            }

            yield return mailSettings;
        }
    }
}
