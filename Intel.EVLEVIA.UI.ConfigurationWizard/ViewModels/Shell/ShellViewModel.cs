/*
 * Runs the wizard's two steps, Applications then Settings, from a fixed list that StepIndex walks
 * through. CurrentStep is read from that index, so each StepIndex change raises both
 * notifications. Load fills both steps from the saved settings and returns to the first step.
 * Finish saves the applications and then the settings; if either save throws, it logs the error,
 * shows the save-error message naming the data folder and leaves the window open.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using Intel.EVLEVIA.Common.Configuration;
using Intel.EVLEVIA.Common.UI;
using Intel.EVLEVIA.Common.UI.Controls;
using Intel.EVLEVIA.UI.ConfigurationWizard.Models;
using Intel.EVLEVIA.UI.ConfigurationWizard.Properties;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.UI.ConfigurationWizard.ViewModels.Shell
{
    /// <summary>
    /// The wizard window: its steps one after the other; Finish saves what every step set and
    /// closes the wizard.
    /// </summary>
    [Export]
    public class ShellViewModel : ViewModelBase
    {
        private int _stepIndex;

        public ShellViewModel()
        {
            Applications = new ApplicationsViewModel();
            Settings = new SettingsViewModel();
            // The list order is the page order. Back is enabled only above 0 and Next only below
            // Count - 1, so with two steps these commands keep StepIndex at 0 or 1.
            Steps = new List<ViewModelBase> { Applications, Settings };
            BackCommand = new RelayCommand(param => StepIndex--, param => StepIndex > 0);
            NextCommand = new RelayCommand(param => StepIndex++, param => StepIndex < Steps.Count - 1);
            FinishCommand = new RelayCommand<Window>(Finish);
        }

        public Product CurrentProduct { get; set; }

        public string Title
        {
            get { return Resources_Wizard.WizardTitle; }
        }

        public ApplicationsViewModel Applications { get; private set; }

        public SettingsViewModel Settings { get; private set; }

        public IList<ViewModelBase> Steps { get; private set; }

        public int StepIndex
        {
            get { return _stepIndex; }
            // CurrentStep has no field of its own, so it is announced here as well, or the view
            // would keep showing the previous step.
            set { _stepIndex = value; NotifyPropertyChanged("StepIndex"); NotifyPropertyChanged("CurrentStep"); }
        }

        public ViewModelBase CurrentStep
        {
            get { return Steps[StepIndex]; }
        }

        public ICommand BackCommand { get; private set; }
        public ICommand NextCommand { get; private set; }
        public ICommand FinishCommand { get; private set; }

        /// <summary>
        /// Fills the steps from the saved settings.
        /// </summary>
        public void Load()
        {
            Applications.Load();
            Settings.Load();
            StepIndex = 0;
        }

        private void Finish(Window window)
        {
            try
            {
                Applications.Save();
                Settings.Save();
            }
            catch (System.Exception ex)
            {
                EvleviaLogger.Instance.Error(ex);
                MessageBoxView.Error(string.Format(LocalizedMessages.GetMessage(MessagesId.XmlFileSaveError), GlobalApplicationInfo.ApplicationDataPath));
                // If Applications.Save throws, Settings.Save does not run. The success message and
                // Close are skipped, so Finish can be pressed again.
                return;
            }
            MessageBoxView.Inform(Resources_Wizard.SettingsSaved);
            // With a null window the settings are still saved and the message is shown; only
            // closing is skipped.
            if (window != null)
            {
                window.Close();
            }
        }
    }
}
