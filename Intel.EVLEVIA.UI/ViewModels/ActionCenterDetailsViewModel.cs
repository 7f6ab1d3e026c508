/*
 * Shows only alerts whose messages need repair and are not already ignored, lets the user mark
 * each one for repair or ignore, and applies those choices on save. The constructor loads those
 * messages into AllAlerts and fills the three filter lists. It then calls the base class's public
 * ApplyFilter(string), which narrows to the last seven days, sorts newest first and keeps one
 * entry per message. The bulk commands only set each visible item's Action; nothing reaches the
 * service manager until SaveCommand runs.
 */
using System.Linq;
using Intel.EVLEVIA.Common.UI;
using System.Windows;
using System.Windows.Input;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.Common.UI.Properties;
using System.Collections.ObjectModel;

namespace Intel.EVLEVIA.UI.ViewModels
{
    internal class ActionCenterDetailsViewModel : AlertCenterDetailsViewModel
    {

        #region Init

        /// <summary>
        /// The base constructor that runs here is the empty one, so Alerts.CollectionChanged is not
        /// hooked up and items here are not persisted one by one when ignored; SaveCommand writes
        /// them. A null or empty setting falls back to all applications.
        /// </summary>
        public ActionCenterDetailsViewModel(string applicationFilterSetting)
        {
            Alerts = new ObservableCollection<AlertTaskViewModel>();
            AllAlerts = new Collection<AlertTaskViewModel>();

            AppFilterList = new ObservableCollection<string>();
            StatusFilterList = new ObservableCollection<string>();
            TimeFilterList = new ObservableCollection<string>();

            LoadErrorAlerts();

            ApplyFilter(string.IsNullOrEmpty(applicationFilterSetting) ? AllAppsString : applicationFilterSetting);

        }

        private void LoadErrorAlerts()
        {
            foreach (var message in ServiceManager.Common.ServiceManager.GetMessageList().Where(msg => msg.NeedRepair && !msg.Ignore).Select(message => new AlertTaskViewModel(message)))
            {
                AllAlerts.Add(message);
            }

            UpdateAppFilter();
            UpdateStatusFilter();
            UpdateTimeFilter();
        }

        #endregion Init

        #region Commands

        public ICommand SaveCommand
        {
            get
            {
                return new RelayCommand<Window>(param =>
                {
                    var serviceManager = new ServiceManager.Common.ServiceManager();
                    var allActionItems = Alerts.ToList().Distinct(new AlertsComparer());
                    foreach (var item in allActionItems)
                    {
                        // Repair wins over ignore: an item whose Action is the repair option is
                        // repaired even if it is also flagged ignored. Otherwise the ignore call
                        // is made only when the flag differs from the stored message, so an
                        // untouched item with NoAction causes no call.
                        if (item.Action.Equals(item.Message.RepairAction))
                        {
                            serviceManager.Repair(item.Message);
                        }
                        else if (item.Ignore != item.Message.Ignore)
                        {
                            serviceManager.IgnoreMessage(item.Message, item.Ignore);
                        }
                    }

                    if (param != null)
                    {
                        param.Close();
                    }  
                });
            }
        }

        public ICommand IgnoreAllCommand
        {
            get
            {
                return new RelayCommand<Window>(param =>
                {
                    var allActionItems = Alerts.ToList().Distinct(new AlertsComparer());

                    foreach (var item in allActionItems)
                    {
                        // The Action setter also sets the item's Ignore flag when given Ignore, so
                        // a later SaveCommand sends IgnoreMessage for each of these items.
                        item.Action = Ignore;
                    }
                });
            }
        }

        public ICommand RepairAllCommand
        {
            get
            {
                return new RelayCommand<Window>(param =>
                {
                    var allActionItems = Alerts.ToList().Distinct(new AlertsComparer());

                    foreach (var item in allActionItems)
                    {
                        item.Action = item.Message.RepairAction;
                    }
                });
            }
        }

        #endregion Commands
    }
}
