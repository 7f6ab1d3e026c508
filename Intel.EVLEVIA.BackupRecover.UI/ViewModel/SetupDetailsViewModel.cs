/*
 * Coordinates the setup page. It starts with a scenario-selection model, and when that model
 * raises Next with any value other than the Windows Backup step, it puts an outside-office wizard
 * in its place. Step names from either model are passed on through the SetupScenario event, with
 * the wizard's setup-complete step renamed to OutOfOfficeSetupCompleteStep. It also holds the
 * alert settings model, two mutually exclusive alert flags and the selected tab index, whose
 * changes are reported through a callback.
 */
using System;
using System.Windows;
using System.Timers;
using Intel.EVLEVIA.BackupRecover.Common;
using Intel.EVLEVIA.BackupRecover.UI.View;
using Intel.EVLEVIA.Common;
using Intel.EVLEVIA.Common.UI;
using Intel.EVLEVIA.Common.UI.Controls;
using Intel.EVLEVIA.Common.UI.ViewModels;
using Intel.EVLEVIA.Utils;
using Intel.EVLEVIA.Common.UI.Properties;
using Intel.EVLEVIA.PCHealthCenter.Common;

namespace Intel.EVLEVIA.BackupRecover.UI.ViewModel
{
    internal class SetupDetailsViewModel : ViewModelBase
    {
        internal const string LaunchWindowsBackupStep = "LaunchWindowsBackup";
        internal const string OutOfOfficeScenarioStep = "OutOfOfficeScenarioStep";
        internal const string OutOfOfficeSetupCompleteStep = "OutOfOfficeSetupCompleteStep";
        /// <summary>
        /// Holds the selection model at first and the outside-office wizard after the swap.
        /// </summary>
        private object _scenarioSelectionModel;
        private bool _showAlertSettings;
        private bool _showAlertNotConfigured;

        public SetupDetailsViewModel(IBackupRecover service)
        {
            Service = service;
            ScenarioSelectionModel = new ScenarioSelectionViewModel(service);
            (ScenarioSelectionModel as ScenarioSelectionViewModel).Next += NextWorkflowStep;

            ShowAlertNotConfigured = false;
            ShowAlertSettings = true;
            AlertsViewModel = new AlertsViewModel(BackupRecoverImpl.ApplicationId);
        }

        public AlertsViewModel AlertsViewModel { get; set; }

        public object ScenarioSelectionModel
        {
            get { return _scenarioSelectionModel; }
            set
            {
                _scenarioSelectionModel = value;
                NotifyPropertyChanged("ScenarioSelectionModel");
            }
        }

        /// <summary>
        /// Each alert flag's setter writes the other field as its negation, so after either setter
        /// runs the two fields hold opposite values; the constructor leaves alert settings shown.
        /// </summary>
        public bool ShowAlertSettings
        {
            get { return _showAlertSettings; }
            set
            {
                _showAlertSettings = value;
                _showAlertNotConfigured = !value;
                NotifyPropertyChanged("ShowAlertSettings");
            }
        }

        public bool ShowAlertNotConfigured
        {
            get { return _showAlertNotConfigured; }
            set
            {
                _showAlertNotConfigured = value;
                _showAlertSettings = !value;
                NotifyPropertyChanged("ShowAlertNotConfigured");
            }
        }

        public Action<string> SelectedTabChanged { get; set; }

        int _tabsSelectedIndex;
        public int TabsSelectedIndex
        {
            get { return _tabsSelectedIndex; }
            set
            {
                _tabsSelectedIndex = value;
                // Every assignment calls the callback with an empty string, whatever the new
                // index, and nothing is called when no callback is set.
                if (SelectedTabChanged != null)
                    SelectedTabChanged(string.Empty);
            }
        }

        private IBackupRecover Service { get; set; }
        private OutsideOfficeScenarioViewModel OutsideOfficeScenario { get; set; }

        public event EventHandler<EventArgs<string>> SetupScenario;

        private void OnSetupScenario(string workflowStep)
        {
            var handler = SetupScenario;
            if (handler != null) handler(this, new EventArgs<string>(workflowStep));
        }

        private void NextWorkflowStep(object sender, EventArgs<string> e)
        {
            switch (e.Value)
            {
                case LaunchWindowsBackupStep:
                    OnSetupScenario(LaunchWindowsBackupStep);
                    break;
                default:
                    // The wizard is created only once, and later values from the selection model
                    // are ignored. It is stored in ScenarioSelectionModel before SetupScenario is
                    // raised, so listeners already see the wizard in place.
                    if (OutsideOfficeScenario == null)
                    {
                        OutsideOfficeScenario = new OutsideOfficeScenarioViewModel(Service);
                        OutsideOfficeScenario.Next += OutsideOfficeScenarioNext;

                        ScenarioSelectionModel = OutsideOfficeScenario;
                        OnSetupScenario(OutOfOfficeScenarioStep);
                    }
                    break;
            }
        }

        private void OutsideOfficeScenarioNext(object sender, EventArgs<string> e)
        {
            switch (e.Value)
            {
                // This literal equals OutsideOfficeScenarioViewModel.SetupCompleteStep; every
                // other step name is forwarded unchanged.
                case "ShowSetupComplete":
                    OnSetupScenario(OutOfOfficeSetupCompleteStep);
                    break;
                default:
                    OnSetupScenario(e.Value);
                    break;
            }
        }

        ~SetupDetailsViewModel()
        {
            // The is test already rejects null. After the swap ScenarioSelectionModel holds the
            // wizard, so this removes nothing then.
            if (ScenarioSelectionModel != null && ScenarioSelectionModel is ScenarioSelectionViewModel)
            {
                (ScenarioSelectionModel as ScenarioSelectionViewModel).Next -= NextWorkflowStep;
            }
        }
    }
}
