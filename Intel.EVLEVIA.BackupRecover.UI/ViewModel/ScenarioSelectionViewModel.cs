/*
 * Backs the wizard's first page, where the user chooses between the in-office scenario and the
 * travel scenario. The service's configured state is read once in the constructor and again on
 * every service property change. That state is mapped onto two scenario flags that exclude each
 * other and two pairs of opposite Config/Instructions visibility flags. Choosing either scenario
 * enables Next, and the Next command hands on the first step name of the chosen workflow. The help
 * and schedule commands only show a dialog or a message.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using Intel.EVLEVIA.Common;
using Intel.EVLEVIA.Common.UI;
using Intel.EVLEVIA.BackupRecover.UI.View;
using Intel.EVLEVIA.Common.UI.Controls;
using Intel.EVLEVIA.Common.UI.Properties;

namespace Intel.EVLEVIA.BackupRecover.UI.ViewModel
{
    /// <summary>
    /// The first wizard page. The user picks one scenario, and the page reflects whichever scenario
    /// the service already has configured.
    /// </summary>
    internal class ScenarioSelectionViewModel : ScenarioViewModel
    {
        /// <summary>
        /// The Config and Instructions fields are written in pairs by the paired setters, so each
        /// pair always holds opposite values after any setter runs.
        /// </summary>
        private bool _alwaysInOfficeScenarioConfigIsVisible;
        private bool _alwaysInOfficeScenarioInstructionsIsVisible;
        private bool _outsideOfficeScenarioConfigIsVisible;
        private bool _outsideOfficeScenarioInstructionsIsVisible;
        private bool _scenarioAlwaysInOffice;
        private bool _scenarioOutsideOffice;
        private bool _showNextStep;

        /// <summary>
        /// MEF builds the page through this constructor and supplies the IBackupRecover export.
        /// </summary>
        [ImportingConstructor]
        public ScenarioSelectionViewModel(IBackupRecover service)
        {
            // Next stays disabled until a scenario is chosen. Either scenario setter enables it.
            CanMoveToNextStep = false;
            Service = service;
            // Called once directly to initialise from the current state, before subscribing to
            // later service changes.
            ServicePropertyChanged(null, null);
            // The subscription is made on the service passed in here. Assigning Service later does
            // not move it, although the handler reads whatever Service holds when it runs.
            Service.PropertyChanged += ServicePropertyChanged;
        }

        /// <summary>
        /// The handler ignores which property changed. Any change on the service rebuilds the whole
        /// selection state from BackupSettings.State.
        /// </summary>
        private void ServicePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Clearing both flags does not touch CanMoveToNextStep, so once a scenario has enabled
            // Next it stays enabled even if the state later falls back to the default case.
            ScenarioAlwaysInOffice = false;
            ScenarioOutsideOffice = false;
            ShowNextStep = true;

            // Any state other than the two named scenarios falls through to the default case.
            switch (Service.BackupSettings.State)
            {
                case Common.BackupRecoverConfigurationState.AlwaysInOfficeScenario:
                    ScenarioAlwaysInOffice = true;
                    OutsideOfficeScenarioInstructionsIsVisible = true;
                    AlwaysInOfficeScenarioConfigIsVisible = true;
                    AlwaysInOfficeScenarioInstructionsIsVisible = false;
                    break;
                case Common.BackupRecoverConfigurationState.OutsideOfficeScenario:
                    // This case mirrors the in-office one: travel Config shown and in-office
                    // Instructions shown, each partner hidden.
                    OutsideOfficeScenarioInstructionsIsVisible = false;
                    OutsideOfficeScenarioConfigIsVisible = true;
                    // An already configured travel scenario hides Next, so the wizard cannot be
                    // started again from this page.
                    ShowNextStep = false;
                    AlwaysInOfficeScenarioInstructionsIsVisible = true;
                    ScenarioOutsideOffice = true;
                    break;
                default:
                    ScenarioAlwaysInOffice = false;
                    // In the default case both Instructions panels end up shown and both Config
                    // panels hidden, and neither scenario is selected.
                    OutsideOfficeScenarioInstructionsIsVisible = true;
                    AlwaysInOfficeScenarioConfigIsVisible = false;
                    AlwaysInOfficeScenarioInstructionsIsVisible = true;
                    OutsideOfficeScenarioConfigIsVisible = false;
                    ScenarioOutsideOffice = false;
                    break;
            }
        }

        /// <summary>
        /// Read by ServicePropertyChanged on every call, so it must be set before the handler first
        /// runs.
        /// </summary>
        public IBackupRecover Service { get; set; }

        /// <summary>
        /// The Config and Instructions flags are paired opposites. Each setter writes the partner's
        /// backing field directly and notifies both names, so bindings to the partner refresh too.
        /// </summary>
        public bool AlwaysInOfficeScenarioConfigIsVisible
        {
            get { return _alwaysInOfficeScenarioConfigIsVisible; }
            set
            {
                _alwaysInOfficeScenarioInstructionsIsVisible = !value;
                _alwaysInOfficeScenarioConfigIsVisible = value;
                NotifyPropertyChanged("AlwaysInOfficeScenarioConfigIsVisible");
                NotifyPropertyChanged("AlwaysInOfficeScenarioInstructionsIsVisible");
            }
        }

        public bool OutsideOfficeScenarioConfigIsVisible
        {
            get { return _outsideOfficeScenarioConfigIsVisible; }
            set
            {
                _outsideOfficeScenarioInstructionsIsVisible = !value;
                _outsideOfficeScenarioConfigIsVisible = value;
                NotifyPropertyChanged("OutsideOfficeScenarioConfigIsVisible");
                NotifyPropertyChanged("OutsideOfficeScenarioInstructionsIsVisible");
            }
        }

        public bool ScenarioAlwaysInOffice
        {
            get { return _scenarioAlwaysInOffice; }
            set
            {
                // The field is stored before the partner is cleared, so the partner's setter sees
                // a consistent state. The partner's change notification fires before this
                // property's own notification.
                _scenarioAlwaysInOffice = value;
                // The two scenarios exclude each other. Setting one to true clears the other, and
                // the recursion stops because the value passed is false.
                if (value)
                {
                    CanMoveToNextStep = true;
                    ScenarioOutsideOffice = false;
                }
                NotifyPropertyChanged("ScenarioAlwaysInOffice");
            }
        }

        public bool ScenarioOutsideOffice
        {
            get { return _scenarioOutsideOffice; }
            set
            {
                _scenarioOutsideOffice = value;
                // Setting true here enables Next and clears the in-office flag through its setter,
                // which runs with false and so does not call back.
                if (value)
                {
                    CanMoveToNextStep = true;
                    ScenarioAlwaysInOffice = false;
                }
                NotifyPropertyChanged("ScenarioOutsideOffice");
            }
        }

        public bool ShowNextStep
        {
            get { return _showNextStep; }
            set
            {
                _showNextStep = value;
                NotifyPropertyChanged("ShowNextStep");
            }
        }

        /// <summary>
        /// Each read of a command property builds a new RelayCommand. The view gets a fresh
        /// instance each time it reads the binding.
        /// </summary>
        public ICommand BackupAndRestoreSelectionHelpCommand
        {
            get
            {
                return
                    new RelayCommand(
                        param =>
                        {
                            // A new view and view model are created on every execution, so the
                            // help dialog keeps no state between openings.
                            var backupAndRestoreSelectionHelpView = new BackupAndRestoreSelectionHelpView
                                                                        {
                                                                            DataContext =
                                                                                new BackupAndRestoreSelectionHelpViewModel()
                                                                        };

                            backupAndRestoreSelectionHelpView.Owner = Application.Current.MainWindow;
                            // ShowDialog blocks the command until the user closes the help window.
                            backupAndRestoreSelectionHelpView.ShowDialog();
                        });
            }
        }

        public ICommand ChangeBackupScheduleCommand
        {
            get
            {
                // Only informs the user. No schedule setting is changed by this command.
                return new RelayCommand(param => MessageBoxView.Inform(Resources.ScenarioSelectionViewModel_ChangeBackupScheduleCommand_Change_Backup_Schedule));
            }
        }

        public ICommand ChangeExternalBackupScheduleCommand
        {
            get
            {
                // Like the command above, this one only shows a message and leaves the external
                // backup schedule unchanged.
                return
                    new RelayCommand(
                        param =>
                        MessageBoxView.Inform(
                            Resources.ScenarioSelectionViewModel_ChangeExternalBackupScheduleCommand_Change_External_Backup_Schedule));
            }
        }

        public bool AlwaysInOfficeScenarioInstructionsIsVisible
        {
            get { return _alwaysInOfficeScenarioInstructionsIsVisible; }
            set
            {
                // Mirror of the Config setter: it writes the partner field first and then raises
                // both names, so either property can drive the pair.
                _alwaysInOfficeScenarioConfigIsVisible = !value;
                _alwaysInOfficeScenarioInstructionsIsVisible = value;
                NotifyPropertyChanged("AlwaysInOfficeScenarioInstructionsIsVisible");
                NotifyPropertyChanged("AlwaysInOfficeScenarioConfigIsVisible");
            }
        }

        public bool OutsideOfficeScenarioInstructionsIsVisible
        {
            get { return _outsideOfficeScenarioInstructionsIsVisible; }
            set
            {
                _outsideOfficeScenarioConfigIsVisible = !value;
                _outsideOfficeScenarioInstructionsIsVisible = value;
                NotifyPropertyChanged("OutsideOfficeScenarioInstructionsIsVisible");
                NotifyPropertyChanged("OutsideOfficeScenarioConfigIsVisible");
            }
        }

        /// <summary>
        /// Anything other than the in-office choice starts the travel workflow at drive selection.
        /// </summary>
        public override ICommand NextCommand
        {
            get
            {
                // The command parameter is ignored. For example, with ScenarioAlwaysInOffice true
                // the step name sent is SetupDetailsViewModel.LaunchWindowsBackupStep, and
                // otherwise it is PartitionDriveStep.
                return new RelayCommand(param =>
                                        OnNext(ScenarioAlwaysInOffice
                                                   ? new EventArgs<string>(
                                                         SetupDetailsViewModel.LaunchWindowsBackupStep)
                                                   : new EventArgs<string>(
                                                         OutsideOfficeScenarioViewModel.PartitionDriveStep)));
            }
        }
    }
}
