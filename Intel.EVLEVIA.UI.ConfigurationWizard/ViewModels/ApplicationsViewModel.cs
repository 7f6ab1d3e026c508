using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Intel.EVLEVIA.Common.Contracts;
using Intel.EVLEVIA.Common.UI;
using Intel.EVLEVIA.UI.ConfigurationWizard.Models;
using Intel.EVLEVIA.UI.ConfigurationWizard.Properties;

namespace Intel.EVLEVIA.UI.ConfigurationWizard.ViewModels
{
    /// <summary>
    /// The step that sets the main window's tiles: every application it shows, in order. An added application is started by the main
    /// window with its program and arguments; the main window shows it only when the program
    /// exists and is signed, and it has a name and a tile image.
    /// </summary>
    public class ApplicationsViewModel : ViewModelBase
    {
        private ApplicationModelBase _selectedApplication;

        public ApplicationsViewModel()
        {
            Applications = new ObservableCollection<ApplicationModelBase>();
            AddCommand = new RelayCommand(param => Add());
            RemoveCommand = new RelayCommand(param => Applications.Remove(SelectedApplication), param => SelectedApplication != null);
            MoveUpCommand = new RelayCommand(param => Move(-1), param => SelectedApplication != null && Applications.IndexOf(SelectedApplication) > 0);
            MoveDownCommand = new RelayCommand(param => Move(1), param => SelectedApplication != null && Applications.IndexOf(SelectedApplication) < Applications.Count - 1);
        }

        public string Title
        {
            get { return Resources_Wizard.ApplicationsStepTitle; }
        }

        public ObservableCollection<ApplicationModelBase> Applications { get; private set; }

        public ApplicationModelBase SelectedApplication
        {
            get { return _selectedApplication; }
            set { _selectedApplication = value; NotifyPropertyChanged("SelectedApplication"); }
        }

        public ICommand AddCommand { get; private set; }
        public ICommand RemoveCommand { get; private set; }
        public ICommand MoveUpCommand { get; private set; }
        public ICommand MoveDownCommand { get; private set; }

        /// <summary>
        /// Lists the saved applications in their saved order.
        /// </summary>
        public void Load()
        {
            Applications.Clear();
            foreach (var application in ApplicationsSettings.Load())
            {
                Applications.Add(application);
            }
        }

        public void Save()
        {
            ApplicationsSettings.Save(Applications);
        }

        private void Add()
        {
            var application = new ApplicationModelBase { Guid = Guid.NewGuid(), ApplicationName = Resources_Wizard.NewApplicationName };
            Applications.Add(application);
            SelectedApplication = application;
        }

        private void Move(int offset)
        {
            var application = SelectedApplication;
            var index = Applications.IndexOf(application);
            Applications.Move(index, index + offset);
            SelectedApplication = application;
        }
    }
}
