/*
 * Backs the schedule editor in the setup window. On the first read, Tasks loads the saved
 * configuration from the service, or uses the service's defaults when nothing is configured.
 * RestoreDefaults swaps in fresh default rows through the Tasks setter so bound views are
 * notified. Edits change the wrapped items in place, and saving is left to the caller, which reads
 * Tasks.
 */
namespace Intel.EVLEVIA.EnergySaver.UI.ViewModel
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using Intel.EVLEVIA.Common.UI;
    using Common;

    internal class SetupDetailsViewModel : ViewModelBase
    {
        #region Fields

        private ObservableCollection<EnergySaverTaskViewModel> _tasks;

        #endregion

        /// <inheritdoc />
        public SetupDetailsViewModel(IEnergySaverService service)
        {
            Service = service;
        }

        #region Properties

        private IEnergySaverService _service;
        private IEnergySaverService Service
        {
            get
            {
                if (_service == null)
                {
                    // A null service given to the constructor only fails here, at the first read
                    // of Tasks or call of RestoreDefaults.
                    throw new System.InvalidOperationException("The service has not been set.");
                }

                return _service;
            }

            set
            {
                _service = value;
            }
        }

        public ObservableCollection<EnergySaverTaskViewModel> Tasks
        {
            get
            {
                if (_tasks == null)
                {
                    Configuration = Service.Load();

                    if (Configuration.IsConfigured)
                    {
                        _tasks = new ObservableCollection<EnergySaverTaskViewModel>(Configuration.Items.Select(configurationItem => new EnergySaverTaskViewModel(configurationItem, Configuration.TimeOfDayMinuteIncrements)));
                    }
                    else
                    {
                        // When nothing is configured, the rows come from the defaults but take
                        // their minute step from the configuration just loaded.
                        _tasks = new ObservableCollection<EnergySaverTaskViewModel>(Service.LoadDefaults().Items.Select(configurationItem => new EnergySaverTaskViewModel(configurationItem, Configuration.TimeOfDayMinuteIncrements)));
                    }
                }
                 
                return _tasks;
            }

            set
            {
                _tasks = value;
                NotifyPropertyChanged("Tasks");
            }
        }

        private EnergySaverConfiguration Configuration { get; set; }

        public EnergySaverTasksViewModel TasksViewModel { get; set; }

        #endregion

        public void RestoreDefaults()
        {
            var defaultConfiguration = Service.LoadDefaults();
            var tasks = new ObservableCollection<EnergySaverTaskViewModel>();

            foreach(var item in defaultConfiguration.Items)
            {
                var taskViewModel = new EnergySaverTaskViewModel(item, defaultConfiguration.TimeOfDayMinuteIncrements);
                tasks.Add(taskViewModel);
            }

            // Assigning through the setter raises the Tasks change notice; the earlier rows are
            // dropped and nothing is saved.
            Tasks = tasks;
        }
    }
}
