/*
 * Gathers six injected services into one MEF export, so a consumer can import this single object
 * instead of each service separately.
 */
using Intel.EVLEVIA.ServiceManager.Common.Contracts;
using Intel.EVLEVIA.Utils;
using System.ComponentModel.Composition;

namespace Intel.EVLEVIA.ServiceManager.Service.WMI
{
    /// <summary>
    /// Exported under its own concrete type, so imports must request EnrollmentWmiImports itself.
    /// </summary>
    [Export]
    public sealed class EnrollmentWmiImports
    {
        /// <summary>
        /// Private setters mean these references are fixed once the constructor has run.
        /// </summary>
        public ILogger Logger { get; private set; }
        public IServiceManager ServiceManager { get; private set; }
        public IMessages Messages { get; private set; }
        public IMailSetting MailSetting { get; private set; }
        public IAppMailSettings AppMailSetting { get; private set; }
        public IMailClient MailClient { get; private set; }

        /// <summary>
        /// MEF supplies every parameter from the container; the constructor stores them as given,
        /// without null checks.
        /// </summary>
        [ImportingConstructor]
        public EnrollmentWmiImports(ILogger logger,
            IServiceManager serviceManager,
            IMessages messages,
            IMailSetting mailSetting,
            IAppMailSettings appMailSettings,
            IMailClient mailClient)
        {
            Logger = logger;
            ServiceManager = serviceManager;
            Messages = messages;
            MailSetting = mailSetting;
            AppMailSetting = appMailSettings;
            MailClient = mailClient;
        }
    }
}
