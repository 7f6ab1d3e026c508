/*
 * Provides the per-day task rows for the summary. On the first read of Tasks they are built from
 * the service's saved configuration and then cached. Each row wraps the loaded item itself and
 * uses that configuration's minute step.
 */
namespace Intel.EVLEVIA.EnergySaver.UI.ViewModel
{
    using System.Collections.ObjectModel;
    using System.ComponentModel.Composition;
    using System.Linq;
    using Common;

    /// <summary>
    /// The control view model for Energy Saver.
    /// </summary>
    [Export]
    internal class EnergySaverTasksViewModel
    {
        #region Fields

        /// <summary>
        /// The energy saver tasks.
        /// </summary>
        private ObservableCollection<EnergySaverTaskViewModel> _tasks;

        /// <summary>
        /// The Energy Saver configuration state.
        /// </summary>
        private EnergySaverConfiguration _configuration;

        #endregion

        [ImportingConstructor]
        public EnergySaverTasksViewModel(IEnergySaverService service)
        {
            // Only stores the service; nothing is loaded until Tasks is read.
            Service = service;
        }

        #region Properties

        public ObservableCollection<EnergySaverTaskViewModel> Tasks
        {
            get
            {
                if (_tasks == null)
                {
                    var configuration = Service.Load();
                    // When Load returns null, _tasks stays null, so Tasks returns null and the
                    // next read calls Load again.
                    if (configuration != null)
                    {
                        _tasks = new ObservableCollection<EnergySaverTaskViewModel>(configuration.Items.Select(configurationItem => new EnergySaverTaskViewModel(configurationItem, configuration.TimeOfDayMinuteIncrements)));
                    }
                }

                return _tasks;
            }
        }

        private EnergySaverConfiguration Configuration
        {
            get
            {
                return _configuration;
            }
            set
            {
                _configuration = value;
            }
        }

        private IEnergySaverService Service { get; set; }

        #endregion
    }
}
