using System;
using System.ComponentModel;
using System.Linq;
using Intel.EVLEVIA.Common.Configuration;
using Intel.EVLEVIA.Common.Contracts;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.Common.UI
{
    /// <summary>
    /// Base of the view models: change notification, and field validation (IDataErrorInfo) that
    /// shows errors only once NeedToValidateFields is set.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged, IDataErrorInfo
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The product name in the current culture, for the texts that name it.
        /// </summary>
        public string ProductName
        {
            get { return GlobalApplicationInfo.ProductName; }
        }

        /// <summary>
        /// The error of one field, or null; subclasses with validated fields override it.
        /// </summary>
        public virtual string this[string columnName]
        {
            get { return null; }
        }

        /// <summary>
        /// The error of the object as a whole: none.
        /// </summary>
        public string Error
        {
            get { return null; }
        }

        /// <summary>
        /// Whether the fields hold valid values; subclasses with validated fields override it.
        /// </summary>
        public virtual bool IsValid
        {
            get { return true; }
        }

        /// <summary>
        /// False until the user first saves: fields are not reported as wrong before that.
        /// </summary>
        protected bool NeedToValidateFields { get; set; }

        /// <summary>
        /// Turns validation on and makes the views read every validated field again.
        /// </summary>
        public void InvalidateFields()
        {
            NeedToValidateFields = true;
            NotifyAllValidatedFields();
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Notifies every validated field; subclasses name theirs.
        /// </summary>
        protected virtual void NotifyAllValidatedFields()
        {
            NotifyPropertyChanged("IsValid");
        }

        /// <summary>
        /// The status of an application from the severity the service keeps for it
        /// (EVLEVIA_ApplicationState); Normal when the service has none.
        /// </summary>
        protected ApplicationStatus GetApplicationSeverity(Guid applicationId)
        {
            try
            {
                var state = new ServiceManager.Common.ServiceManager().ApplicationsState()
                    .FirstOrDefault(s => s.ApplicationId == applicationId);
                return state == null ? ApplicationStatus.Normal : SeverityToStatusConverter(state.ApplicationSeverityLevel);
            }
            catch (Exception ex)
            {
                EvleviaLogger.Instance.Error(ex);
                return ApplicationStatus.NotApplicable;
            }
        }

        /// <summary>
        /// Maps a message severity to the status a tile shows.
        /// </summary>
        protected ApplicationStatus SeverityToStatusConverter(SeverityLevel level)
        {
            switch (level)
            {
                case SeverityLevel.Warning:
                    return ApplicationStatus.Warning;
                case SeverityLevel.Error:
                    return ApplicationStatus.Error;
                case SeverityLevel.Critical:
                    return ApplicationStatus.Critical;
                default:
                    return ApplicationStatus.Normal;
            }
        }
    }
}
