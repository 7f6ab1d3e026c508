using System;
using System.Linq;
using System.Net.Mail;
using Intel.EVLEVIA.Common.UI.Properties;

namespace Intel.EVLEVIA.Common.UI.ViewModels
{
    /// <summary>
    /// The e-mail alerts of one application, as its setup dialog edits them: whether its alerts
    /// are mailed, and to which addresses (separated by ';' or ','). Valid when alerts are off, or
    /// on with at least one address and every address well formed.
    /// </summary>
    public class AlertsViewModel : ViewModelBase
    {
        private const string RecipientsField = "Recipients";
        private bool _sendAlerts;
        private string _recipients;

        public AlertsViewModel(Guid applicationId)
        {
            ApplicationId = applicationId;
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
