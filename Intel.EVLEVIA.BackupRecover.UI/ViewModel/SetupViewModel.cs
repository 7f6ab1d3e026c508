/*
 * Drives the applet's setup screen: it builds a details view model from the service, sets the
 * title, icon and opening scenario text, and then reacts to tab changes and to scenario events
 * raised by the details view model. Tab changes choose the subtitle and information text. While an
 * out-of-office walkthrough object exists, tab 0 shows that walkthrough instead of the scenario
 * prompt. Scenario events either start Windows Backup or move the walkthrough's step flags
 * forward, and the final step enables saving and drops the walkthrough. Saving asks for a password
 * and passes it to the alerts view model before closing the window.
 */
using System;
using System.Security;
using System.Windows;
using System.Windows.Input;
using Intel.EVLEVIA.Common.UI;
using Intel.EVLEVIA.Common.UI.Controls;
using Intel.EVLEVIA.Common.UI.Extentions;
using Intel.EVLEVIA.Common.UI.Properties;
using Intel.EVLEVIA.Common.UI.ViewModels;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.BackupRecover.UI.ViewModel
{
    internal class SetupViewModel
            : SetupViewModelBase<SetupDetailsViewModel>
    {
        /// <summary>
        /// Created on the first read of SaveCommand and reused on every later read.
        /// </summary>
        private ICommand _saveCommand;
        /// <summary>
        /// Shared by the tab handler and the scenario handler. A non-null value means the
        /// out-of-office scenario is in progress, and the complete step clears it so that tab 0
        /// shows the scenario prompt again.
        /// </summary>
        private OutsideOfficeScenarioStepsViewModel _outsideOfficeScenarioStepsViewModel;

        public SetupViewModel(IBackupRecover service)
        {
            // The handler runs its checks in order, so the last match wins. For example, on tab 1
            // the incoming arg is overwritten with the alerts subtitle. For any index other than 0
            // or 1, arg stays as the subtitle and SetupInformation is left unchanged.
            DetailsViewModel = new SetupDetailsViewModel(service)
                                   {
                                       SelectedTabChanged = (arg) =>
                                                                    {
                                                                        SetupSubTitle2 = arg;
                                                                        if (DetailsViewModel.TabsSelectedIndex == 0 && _outsideOfficeScenarioStepsViewModel == null)
                                                                        {
                                                                            SetupSubTitle2 = Resources.SetupViewModel_SetupViewModel_SCENARIO;
                                                                            SetupInformation = Resources.SetupViewModel_SetupViewModel_Choose_the_scenario_matches_your_PC_;
                                                                        }
                                                                        // Returning to tab 0 during the scenario puts the
                                                                        // walkthrough back as the information panel;
                                                                        // SetupInformation is not reset here.
                                                                        if (DetailsViewModel.TabsSelectedIndex == 0 && _outsideOfficeScenarioStepsViewModel != null)
                                                                        {
                                                                            SetupSubTitle2 = Resources.SetupViewModel_SetupViewModel_PCOUTSIDE_THEOFFICE;
                                                                            SetupInformationViewModel = _outsideOfficeScenarioStepsViewModel;
                                                                        }
                                                                        if (DetailsViewModel.TabsSelectedIndex == 1)
                                                                        {
                                                                            SetupSubTitle2 = Resources.ALERTS_;
                                        SetupInformation = Resources.SetupViewModel_SetupViewModel_Email_alerts_Choice;
                                    }
                                    }
                                   
            };
            // The subscription is removed again in the finalizer.
            DetailsViewModel.SetupScenario += DetailsViewModelSetupScenario;

            SetupTitle = service.Application.ApplicationName;
            AppletIcon = GetType().Assembly.SetBitmap("/View/Images/app-icon_backup_120.png");
            // Kept hidden to match RestoreDefaultsCommand, which returns null.
            RestoreDefaultsIsVisible = false;
            // Must be set before Load, because Load sets the scenario subtitle and prompt only
            // when this flag is true.
            IsInitialSetup = true;
            Load();
        }

        // Flags for thie is an initial setup of the applet
        private bool IsInitialSetup { get; set; }

        public override ICommand RestoreDefaultsCommand
        {
            // No restore-defaults action exists for this applet; the constructor hides its button.
            get { return null; }
        }

        public override ICommand SaveCommand
        {
            // CanExecute follows the alerts' IsValid, so Save is enabled only while the alert
            // fields validate. The command parameter is the window to close after a successful
            // save.
            get { return _saveCommand ?? (_saveCommand = new RelayCommand<Window>(Save, param => DetailsViewModel.AlertsViewModel.IsValid)); }
        }

        private void Save(Window window)
        {
            // Fields are revalidated first so the alert errors show before validity is checked
            // again; the window closes only when the settings pass and the service saved them.
            DetailsViewModel.AlertsViewModel.InvalidateFields();

            if (!DetailsViewModel.AlertsViewModel.IsValid)
                return;

            // If the password prompt returns false, nothing is saved and the window stays open.
            SecureString password;
            if (!new LoginService().GetPassword(out password))
                return;
            try
            {
                // A failed save is logged and reported with a generic internal-error message. The
                // window stays open so the user can try again.
                DetailsViewModel.AlertsViewModel.Save(password);
            }
            catch (Exception ex)
            {
                EvleviaLogger.Instance.Error(ex);
                MessageBoxView.Error(Resources.InternalError);
                return;
            }

            // A null window is accepted; the settings are saved without closing anything.
            if (window != null)
                window.Close();
        }

        /// <summary>
        /// Detaches the scenario handler when this object is finalized.
        /// </summary>
        ~SetupViewModel()
        {
            if (DetailsViewModel != null)
            {
                DetailsViewModel.SetupScenario -= DetailsViewModelSetupScenario;
            }
        }

        /// <summary>
        /// Each event first re-enables Cancel, and then e.Value selects the step. An unknown value
        /// changes only CancelEnabled. Every case after OutOfOfficeScenarioStep acts only while the
        /// information panel is the walkthrough, so those events have no effect before it is
        /// created.
        /// </summary>
        private void DetailsViewModelSetupScenario(object sender, Intel.EVLEVIA.Common.EventArgs<string> e)
        {
            CancelEnabled = true;
            switch (e.Value)
            {
                case "LaunchWindowsBackup":
                    // A failure to start Windows Backup or to keep the in-office scenario is logged
                    // and swallowed so the setup screen stays open.
                    try
                    {
                        // Windows Backup is launched first. If the launch throws, ConfigureState
                        // is skipped.
                        BackupRecover.LaunchWindowsBackup();
                        BackupRecover.ConfigureState();
                    }
                    catch (Exception ex)
                    {
                        EvleviaLogger.Instance.Error(ex);
                    }
                    break;
                // Save is shown but stays disabled until OutOfOfficeSetupCompleteStep.
                case "OutOfOfficeScenarioStep":
                    SetupSubTitle2 = Resources.SetupViewModel_SetupViewModel_PCOUTSIDE_THEOFFICE;
                    SetupInformation = string.Empty;
                    SaveIsVisible = true;
                    SaveEnabled = false;
                    // The walkthrough is created only once. A repeated event keeps the existing
                    // progress and does not reassign SetupInformationViewModel.
                    if (_outsideOfficeScenarioStepsViewModel == null)
                    {
                        _outsideOfficeScenarioStepsViewModel = new OutsideOfficeScenarioStepsViewModel();
                        SetupInformationViewModel = _outsideOfficeScenarioStepsViewModel;
                        _outsideOfficeScenarioStepsViewModel.StorageVolumeSelected = true;
                    }
                    break;
                case "ShowPartitionDrive":
                    if (SetupInformationViewModel is OutsideOfficeScenarioStepsViewModel)
                    {
                        (SetupInformationViewModel as OutsideOfficeScenarioStepsViewModel).StorageVolumeSelected = true;
                    }
                    break;
                // Cancel is disabled while the volume is being created; the next event re-enables
                // it at the top of the handler.
                case "ShowCreatingVolume":
                    if (SetupInformationViewModel is OutsideOfficeScenarioStepsViewModel)
                    {
                        CancelEnabled = false;
                        (SetupInformationViewModel as OutsideOfficeScenarioStepsViewModel).StorageVolumeSelected = true;
                    }
                    break;
                // Each completion event closes one step and selects the next, in the order storage
                // volume, then local backup, then external backup.
                case "ShowStorageVolumeComplete":
                    if (SetupInformationViewModel is OutsideOfficeScenarioStepsViewModel)
                    {
                        (SetupInformationViewModel as OutsideOfficeScenarioStepsViewModel).StorageVolumeSelected = false;
                        (SetupInformationViewModel as OutsideOfficeScenarioStepsViewModel).StorageVolumeCompleted = true;
                        (SetupInformationViewModel as OutsideOfficeScenarioStepsViewModel).LocalBackupSelected = true;
                    }
                    break;
                case "ShowWindowsBackupComplete":
                    if (SetupInformationViewModel is OutsideOfficeScenarioStepsViewModel)
                    {
                        (SetupInformationViewModel as OutsideOfficeScenarioStepsViewModel).LocalBackupSelected = false;
                        (SetupInformationViewModel as OutsideOfficeScenarioStepsViewModel).LocalBackupCompleted = true;
                        (SetupInformationViewModel as OutsideOfficeScenarioStepsViewModel).ExternalBackupSelected = true;
                    }
                    break;
                case "ShowExternalBackup":
                    if (SetupInformationViewModel is OutsideOfficeScenarioStepsViewModel)
                    {
                        (SetupInformationViewModel as OutsideOfficeScenarioStepsViewModel).ExternalBackupSelected = true;
                    }
                    break;
                // The final step enables Save and switches the details view from the
                // not-configured notice to the alert settings.
                case "OutOfOfficeSetupCompleteStep":
                    if (SetupInformationViewModel is OutsideOfficeScenarioStepsViewModel)
                    {
                        (SetupInformationViewModel as OutsideOfficeScenarioStepsViewModel).ExternalBackupSelected = false;
                        (SetupInformationViewModel as OutsideOfficeScenarioStepsViewModel).ExternalBackupCompleted = true;
                        SaveEnabled = true;
                        DetailsViewModel.ShowAlertNotConfigured = false;
                        DetailsViewModel.ShowAlertSettings = true;
                        // Once this field is null, tab 0 shows the scenario prompt again, even
                        // though SetupInformationViewModel still refers to the walkthrough object.
                        _outsideOfficeScenarioStepsViewModel = null;
                    }
                    break;

            }
        }

        /// <summary>
        /// loads the viewmodel.
        /// </summary>
        private void Load()
        {
            // The constructor always sets IsInitialSetup to true first, so this branch runs during
            // construction.
            if (IsInitialSetup)
            {

                SetupSubTitle2 = Resources.SetupViewModel_SetupViewModel_SCENARIO;

                SetupInformation = Resources.SetupViewModel_SetupViewModel_Choose_the_scenario_matches_your_PC_;
            }
        }

        /// <summary>
        /// Applies the same rules as the constructor's SelectedTabChanged lambda. For example, with
        /// tab index 0 and no walkthrough, arg is replaced by the scenario subtitle and the
        /// scenario prompt.
        /// </summary>
        private void subtitleChanged(string arg)
        {
            SetupSubTitle2 = arg;
            if (DetailsViewModel.TabsSelectedIndex == 0 && _outsideOfficeScenarioStepsViewModel == null)
            {
                SetupSubTitle2 = Resources.SetupViewModel_SetupViewModel_SCENARIO;
                SetupInformation = Resources.SetupViewModel_SetupViewModel_Choose_the_scenario_matches_your_PC_;
            }
            if (DetailsViewModel.TabsSelectedIndex == 0 && _outsideOfficeScenarioStepsViewModel != null)
            {
                SetupSubTitle2 = Resources.SetupViewModel_SetupViewModel_PCOUTSIDE_THEOFFICE;
                SetupInformationViewModel = _outsideOfficeScenarioStepsViewModel;
            }
            if (DetailsViewModel.TabsSelectedIndex == 1)
            {
                SetupSubTitle2 = Resources.ALERTS_;
                SetupInformation = Resources.SetupViewModel_SetupViewModel_Email_alerts_Choice;
            }
        }
    }
}
