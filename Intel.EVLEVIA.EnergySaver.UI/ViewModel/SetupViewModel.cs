/*
 * Runs the energy-saver setup dialog. It builds a SetupDetailsViewModel over the same service,
 * fills in the dialog's titles and icon, and exposes two commands. Restore defaults only replaces
 * the rows in the details view model. Save copies each row into a new configuration, sends it to
 * the service and closes the window passed as the command parameter. If saving fails, the window
 * stays open, a localized error is shown, and an unlocalized message plus the exception are
 * logged.
 */
namespace Intel.EVLEVIA.EnergySaver.UI.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Input;
    using Common;
    using Intel.EVLEVIA.Common.Configuration;
    using Intel.EVLEVIA.Common.UI;
    using Intel.EVLEVIA.Common.UI.Controls;
    using Intel.EVLEVIA.Common.UI.Extentions;
    using Intel.EVLEVIA.Common.UI.ViewModels;
    using Intel.EVLEVIA.ServiceManager.Common;
    using Utils;

    /// <summary>
    /// View Model for the Energy Saver Setup
    /// </summary>
    internal class SetupViewModel : SetupViewModelBase<SetupDetailsViewModel>
    {
        private IEnergySaverService _service;
        /// <summary> 
        /// Initializes a new instance of the <see cref="SetupViewModel"/> class. 
        /// </summary> 
        /// <param name="service">The data service.</param>
        /// <param name="application">The application.</param>
        public SetupViewModel(IEnergySaverService service, ApplicationModel application)
        {
            // The details view model and the Save command share one service, so Save writes to the
            // store the rows were loaded from.
            DetailsViewModel = new SetupDetailsViewModel(service) { TasksViewModel = new EnergySaverTasksViewModel(service) };
            SetupTitle = application.ApplicationName;
            this.SetupSubTitle2 = Intel.EVLEVIA.Common.UI.Properties.Resources.SetupDetailsView_Schedule;
            this.SetupInformation = Intel.EVLEVIA.Common.UI.Properties.Resources.SetupViewModel_EnergySaver_Note;
            this.AppletIcon = this.GetType().Assembly.SetBitmap("/View/Images/app-icon_energy_120.png");
            this.SaveEnabled = true;
            this.RestoreDefaultsIsVisible = true;

            _service = service;
        }

        #region ICommands

        /// <inheritdoc/>
        public override ICommand RestoreDefaultsCommand
        {
            get
            {
                // A new RelayCommand is built on each read, and the lambda reads DetailsViewModel
                // when it runs, not when it is created.
                return new RelayCommand(param => DetailsViewModel.RestoreDefaults());
            }
        }

        #region SaveCommand

        /// <inheritdoc/>
        public override ICommand SaveCommand
        {
            get
            {
                return new RelayCommand<Window>(param =>
                    {
                        try
                        {
                            // Save builds a new configuration with only Items filled in, and each
                            // item is a copy, so the rows' own objects are not changed.
                            var configuration = new EnergySaverConfiguration();
                            var items = new List<EnergySaverConfigurationItem>();

                            foreach (var item in DetailsViewModel.Tasks)
                            {
                                var taskItem = new EnergySaverConfigurationItem();
                                taskItem.DayOfWeek = item.ConfigurationItem.DayOfWeek;
                                taskItem.IsSelected = item.IsSelected;
                                taskItem.SleepTime = item.SleepTime;
                                taskItem.WakeTime = item.WakeTime;
                               
                                // A day marked selected with neither a sleep nor a wake time is
                                // saved as not selected. For example, Monday ticked with both
                                // times at "-" is stored unticked with both times null.
                                if (taskItem.IsSelected && (taskItem.SleepTime == null && taskItem.WakeTime == null))
                                {
                                    taskItem.IsSelected = false;
                                }

                                items.Add(taskItem);
                            }
                            
                            configuration.Items = items;
                            // This is reached only after every row has been copied; an exception
                            // thrown here skips the Close below, so the dialog stays open.
                            _service.Save(configuration);
                            
                            // With no window parameter the save still happens; only the closing is
                            // skipped.
                            if (param != null)
                            {
                                param.Close();
                            }
                        }
                        catch (CommunicationLayerException ex)
                        {
                            // The statuses are compared as integers, so the match depends on the
                            // two enumerations sharing numeric values. Each privilege status picks
                            // its own message, formatted with the product name for the user and
                            // with the non-localized name for the log.
                            if ((int)ex.Status == (int)CommunicationLayerStatus.InsufficientPrivileges ||
                                (int)ex.Status == (int)CommunicationLayerStatus.InsufficientPrivilegesReconfigure)
                            {
                                var message = (int)ex.Status == (int)CommunicationLayerStatus.InsufficientPrivileges ?
                                    MessagesId.PrivilegesAreMissing :
                                    MessagesId.PrivilegesAreMissingReconfigure;

                                MessageBoxView.Error(string.Format(LocalizedMessages.GetMessage(message), GlobalApplicationInfo.ProductName));
                                EvleviaLogger.Instance.Error(string.Format(LocalizedMessages.GetUnlocalizedMessage(message), GlobalApplicationInfo.NonLocalizedProductName));
                            }
                            else if ((int)ex.Status == (int)CommunicationLayerStatus.SuspendNotSupported)
                            {
                                MessageBoxView.Error(Intel.EVLEVIA.Common.UI.Properties.Resources.SuspendNotSupported);
                                EvleviaLogger.Instance.Error(SupportInfo.SuspendNotSupported);
                            }
                            else
                            {
                                MessageBoxView.Error(string.Format(LocalizedMessages.GetMessage(MessagesId.OperationFails), ProductName));
                                EvleviaLogger.Instance.Error(string.Format(LocalizedMessages.GetUnlocalizedMessage(MessagesId.OperationFails), GlobalApplicationInfo.NonLocalizedProductName));
                            }

                            // This runs for every communication failure after the status-specific
                            // message, so the full exception is logged as well.
                            EvleviaLogger.Instance.Error(ex, SupportInfo.EnergySaverSettingsFails);
                        }
                        catch (Win32Exception ex)
                        {
                            // Win32 errors, and any other exception below, get the same generic
                            // message and logging as an unrecognized communication status.
                            MessageBoxView.Error(string.Format(LocalizedMessages.GetMessage(MessagesId.OperationFails), ProductName));
                            EvleviaLogger.Instance.Error(string.Format(LocalizedMessages.GetUnlocalizedMessage(MessagesId.OperationFails), GlobalApplicationInfo.NonLocalizedProductName));
                            EvleviaLogger.Instance.Error(ex, SupportInfo.EnergySaverSettingsFails);
                        }
                        catch (Exception ex)
                        {
                            MessageBoxView.Error(string.Format(LocalizedMessages.GetMessage(MessagesId.OperationFails), ProductName));
                            EvleviaLogger.Instance.Error(string.Format(LocalizedMessages.GetUnlocalizedMessage(MessagesId.OperationFails), GlobalApplicationInfo.NonLocalizedProductName));
                            EvleviaLogger.Instance.Error(ex, SupportInfo.EnergySaverSettingsFails);
                        }
                    });
            }
        }

        #endregion

        #endregion

    }
}
