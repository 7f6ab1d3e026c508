using System;
using System.Linq;
using System.Net.Mail;
using System.Security;
using Intel.EVLEVIA.Common.UI.Properties;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.Common.UI.ViewModels
{
    /// <summary>
    /// The e-mail alerts of one application, as its setup dialog edits them: whether its alerts
    /// are mailed, and to which addresses (separated by ';' or ','). Valid when alerts are off, or
    /// on with at least one address and every address well formed. The settings are read from the
    /// service when created and saved to it by Save.
    /// </summary>
    public class AlertsViewModel : ViewModelBase
    {
        private const string RecipientsField = "Recipients";
        private bool _sendAlerts;
        private string _recipients;
        private SendMailFrequency _sendMailFrequency;

        public AlertsViewModel(Guid applicationId)
        {
            ApplicationId = applicationId;
            try
            {
                _recipients = string.Join("; ", new ServiceManager.Common.ServiceManager().GetRecipientMailSettings(applicationId, out _sendAlerts, out _sendMailFrequency));
            }
            catch (Exception exception)
            {
                EvleviaLogger.Instance.Error(exception);
            }
        }

        public Guid ApplicationId { get; private set; }

        public bool SendAlerts
        {
            get { return _sendAlerts; }
            set
            {
                _sendAlerts = value;
                NotifyPropertyChanged("SendAlerts");
                NotifyAllValidatedFields();
            }
        }

        public string Recipients
        {
            get { return _recipients; }
            set
            {
                _recipients = value;
                NotifyAllValidatedFields();
            }
        }

        public string[] RecipientMails
        {
            get
            {
                return (_recipients ?? string.Empty).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
                                                    .Select(address => address.Trim())
                                                    .Where(address => address.Length > 0)
                                                    .ToArray();
            }
        }

        /// <summary>
        /// Saves the settings with the service password; alerts turned on keep the frequency the
        /// service had, or are mailed right away when it had none.
        /// </summary>
        public void Save(SecureString servicePassword)
        {
            var frequency = SendAlerts && _sendMailFrequency == SendMailFrequency.None ? SendMailFrequency.Immediately : _sendMailFrequency;
            new ServiceManager.Common.ServiceManager().SetRecipientMailSettings(servicePassword, ApplicationId, RecipientMails, SendAlerts, frequency);
        }

        public override string this[string columnName]
        {
            get { return NeedToValidateFields && columnName == RecipientsField ? RecipientsError : null; }
        }

        public override bool IsValid
        {
            get { return RecipientsError == null; }
        }

        protected override void NotifyAllValidatedFields()
        {
            NotifyPropertyChanged(RecipientsField);
            base.NotifyAllValidatedFields();
        }

        private string RecipientsError
        {
            get
            {
                if (!SendAlerts)
                {
                    return null;
                }
                var addresses = RecipientMails;
                if (addresses.Length == 0)
                {
                    return Resources.EmailSettingsRequiredField;
                }
                return addresses.All(IsValidEmail) ? null : Resources.EmailSettingsInvalidField;
            }
        }

        private static bool IsValidEmail(string address)
        {
            try
            {
                return new MailAddress(address).Address == address;
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}
