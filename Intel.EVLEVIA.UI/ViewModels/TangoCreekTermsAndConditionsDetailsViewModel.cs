using System;
using Intel.EVLEVIA.Common.UI;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.UI.Views;
using Intel.EVLEVIA.Utils;
using System.Windows;
using System.Windows.Input;
using Intel.EVLEVIA.Common.UI.ViewModels;


namespace Intel.EVLEVIA.UI.ViewModels
{
    /// <summary>
    /// TangoCreekTermsAndConditionsDetailsViewModel is responsible for all the configuration and initialization of TangoCreekTermsAndConditionsDetails
    /// </summary>
    class TangoCreekTermsAndConditionsDetailsViewModel : ViewModelBase
    {
        /// <summary>
        /// The _notify on updates
        /// </summary>
        private bool _notifyOnSoftwareUpdate;

        /// <summary>
        /// Initializes a new instance of the <see cref="TangoCreekTermsAndConditionsDetailsViewModel"/> class.
        /// </summary>
        public TangoCreekTermsAndConditionsDetailsViewModel()
        {
            // Software update notification is on by default.
            _notifyOnSoftwareUpdate = true;
        }

        /// <summary>
        /// Gets the acceptance command.
        /// </summary>
        /// <value>
        /// The acceptance command.
        /// </value>
        public ICommand AcceptanceCommand
        {
            get
            {
                return new RelayCommand<Window>(param =>
                {
                    try
                    {
                        if (NotifyOnSoftwreUpdate)
                        {
                            // The update check runs on its own thread so accepting the terms
                            // doesn't wait on the service.
                            var checkForUpdatesThread = new System.Threading.Thread(
                                new System.Threading.ThreadStart(CheckForUpdates))
                                                            {
                                                                Name = "CheckForUpdatesThread"
                                                            };
                            checkForUpdatesThread.Start();
                        }
                    }
                    catch (Exception ex)
                    {
                        EvleviaLogger.Instance.Error(ex, SupportInfo.CheckForSWUpdateFails);
                    }

                    try
                    {
                        if (param != null)
                        {
                            param.DialogResult = true;
                            param.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        EvleviaLogger.Instance.Error(ex);
                    }
                });
            }
        }

       
        /// <summary>
        /// Gets or sets a value indicating whether [notify on software update].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [notify on software update]; otherwise, <c>false</c>.
        /// </value>
        public bool NotifyOnSoftwreUpdate
        {
            get { return _notifyOnSoftwareUpdate; }
            set
            {
                // Only true is stored here; setting false leaves the value alone, so the two
                // radio-style properties always stay opposite.
                if (value)
                {
                    _notifyOnSoftwareUpdate = true;
                }
                // Both properties are raised because they are two views of one field.
                NotifyPropertyChanged("NotifyOnSoftwreUpdate");
                NotifyPropertyChanged("DoNotNotifyOnSoftwreUpdate");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [do not notify on software update].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [do not notify on software update]; otherwise, <c>false</c>.
        /// </value>
        public bool DoNotNotifyOnSoftwreUpdate
        {
            get { return !_notifyOnSoftwareUpdate; }
            set
            {
                if (value)
                {
                    // Only true flips the field, matching the paired setter.
                    _notifyOnSoftwareUpdate = false;
                }
                NotifyPropertyChanged("NotifyOnSoftwreUpdate");
                NotifyPropertyChanged("DoNotNotifyOnSoftwreUpdate");
            }
        }

        /// <summary>
        /// Gets the Tango creek agreement.
        /// </summary>
        /// <value>
        /// The Tango creek agreement.
        /// </value>
        public string TangoCreekAgreement
        {
            get { return LocalizedMessages.GetMessage(MessagesId.TangoCreekAgreement); }
        }

        /// <summary>
        /// Gets the text of the cancel button.
        /// </summary>
        /// <value>
        /// The text of the cancel button.
        /// </value>
        public string CancelButtonText
        {
            get { return LocalizedMessages.GetMessage(MessagesId.NotNow); }
        }

        /// <summary>
        /// Checks for updates.
        /// </summary>
        private void CheckForUpdates()
        {
            try
            {
                // Failures are caught here because an exception on this background thread would
                // otherwise go unhandled.
                var serviceManager = new ServiceManager.Common.ServiceManager();
                serviceManager.CheckForAvailableUpdate();
            }
            catch (Exception ex)
            {
                EvleviaLogger.Instance.Error(ex, SupportInfo.CheckForSWUpdateFails);
            }
        }
    }
}
