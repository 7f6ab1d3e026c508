using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Threading;
using System.Windows.Data;
using System.Windows.Input;
using Intel.EVLEVIA.Common;
using Intel.EVLEVIA.Common.UI;
using Intel.EVLEVIA.Common.UI.Properties;
using Intel.EVLEVIA.UsbBlocker.Common;
using System.Security;

namespace Intel.EVLEVIA.UsbBlocker.UI.ViewModel
{
    #region SetupDetailsViewModel

    /// <summary>
    /// Setup page's view model
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", MessageId = "Intel.EVLEVIA.UsbBlocker.UI.ViewModel.SetupDetailsViewModel.#.ctor(Intel.EVLEVIA.UsbBlocker.Common.IUsbBlocker)", Justification = "TEMP justification - SDC - Removed the complexity and message chain warnings by removing complexity where it was unaffected and adding justification. ")]
    internal class SetupDetailsViewModel : ViewModelBase
    {
        /// <summary>
        /// Var that keeps the selected tab index - used to navigate between the tabs
        /// </summary>
        private int _tabsSelectedIndex;

        #region Constructor
        /// <summary>
        /// Constructor - loads the View Model's data
        /// </summary>
        /// <param name="service">USBBlocker service</param>
        public SetupDetailsViewModel(IUsbBlocker service)
        {
            Service = service;
            Load();
        }

        #endregion

        #region Public members

        /// <summary>
        /// This action will be executed when the user changes the selected tab
        /// </summary>
        public Action<string> SelectedTabChanged { get; set; }

        /// <summary>
        /// Event raised when help button is clicked
        /// </summary>
        public event EventHandler<EventArgs<string>> HelpTopic;

        /// <summary>
        /// Whitelist devices
        /// </summary>
        public ObservableCollection<UsbDetectedDevicesViewModel> WhiteList { get; set; }

        /// <summary>
        /// Connected devices
        /// </summary>
        public ObservableCollection<UsbDetectedDevicesViewModel> ConnectedDevices { get; set; }

        /// <summary>
        /// Collection view for Connected Devices
        /// </summary>
        public ListCollectionView ConnectedDevicesCollectionView { get; set; }

        /// <summary>
        /// Checks that [IsChecked == true] for at least 1 device
        /// </summary>
        private void IsCheckedDeviceExist()
        {
            // The scan does not stop at the first match, so the result is true when any device is
            // both checked and still available.
            var isExist = false;
            foreach (var device in ConnectedDevices)
            {
                if (device.IsChecked && device.IsAvailableForWhiteList)
                {
                    isExist = true;
                }
            }
            DeviceChecked = isExist;
        }

        /// <summary>
        /// Devices allowed categories
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
        public ObservableCollection<UsbDeviceAllowedCategoriesViewModel> DevicesAllowedCategories { get; set; }

        /// <summary>
        /// Command to bind allow connected devices to whitelist
        /// </summary>
        public ICommand AllowDevicesCommand
        {
            get
            {
                // A new command is built on every read; it has no can-execute condition, so a
                // click runs even with nothing checked.
                return new RelayCommand(param =>
                {
                    AppendWhiteLists();
                });
            }
        }

        /// <summary>
        /// Command to bind refresh connected devices to whitelist
        /// </summary>
        public ICommand RefreshDevicesCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    LoadConnectedDevices();
                });
            }
        }

        /// <summary>
        /// Device is checked 
        /// </summary>
        public bool DeviceChecked
        {
            get
            {
                return _deviceChecked;
            }
            set
            {
                _deviceChecked = value;
                NotifyPropertyChanged("DeviceChecked");
            }
        }

        /// <summary>
        /// Is white list empty 
        /// </summary>
        public bool IsWhiteListEmpty
        {
            get
            {
                return WhiteList == null || WhiteList.Count == 0;
            }
        }

        /// <summary>
        /// Gets or sets the selected tab index.
        /// </summary>
        public int TabsSelectedIndex
        {
            get
            {
                return _tabsSelectedIndex;
            }
            set
            {
                // The index is stored before the callback runs, so a handler reading
                // TabsSelectedIndex sees the new value.
                _tabsSelectedIndex = value;

                if (SelectedTabChanged != null)
                {
                    string settingsName = String.Empty;

                    // Index 0 maps to devices, 1 to exceptions, and any other value, negative ones
                    // included, to setup.
                    switch (_tabsSelectedIndex)
                    {
                        case 0:
                            settingsName = Resources.DEVICES;
                            break;
                        case 1:
                            settingsName = Resources.EXCEPTIONS;
                            break;
                        default:
                            settingsName = Resources.SETUP;
                            break;
                    }

                    SelectedTabChanged(settingsName);    // execute the action
                }
            }
        }

        #endregion

        #region Protected members

        /// <summary>
        /// Raises the <see cref="HelpTopic" /> event.
        /// </summary>
        /// <param name="e">An <see cref="EventArgs&lt;System.String&gt;" /> instance that contains the event data.</param>
        protected void OnHelpTopic(EventArgs<string> e)
        {
            // Copying to a local first keeps a handler removed between the null check and the call
            // from causing a null reference.
            var handler = HelpTopic;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion

        #region Private members

        /// <summary>
        /// USB blocker service
        /// </summary>
        private IUsbBlocker Service { get; set; }

        /// <summary>
        /// True if for at least one device exists: [IsChecked == true]
        /// </summary>
        private bool _deviceChecked;

        #region Load

        /// <summary>
        /// Loads this instance.
        /// </summary>
        internal void Load()
        {
            // The whitelist must load first because LoadConnectedDevices matches connected devices
            // against it.
            LoadWhiteList();
            LoadConnectedDevices();

            LoadAllowedCategories();

            // IsWhiteListEmpty has no setter, so a change must be announced by hand after any load
            // or whitelist edit.
            NotifyPropertyChanged("IsWhiteListEmpty");
        }

        /// <summary>
        /// Loads This instance for restore
        /// it conserves connected devices. 
        /// </summary>
        internal void RestoreWhiteList()
        {
            // Restore discards the current whitelist and rebuilds it from whatever is connected
            // now.
            if (WhiteList == null)
            {
                WhiteList = new ObservableCollection<UsbDetectedDevicesViewModel>();
            }
            else
            {
                WhiteList.Clear();
            }

            // The whitelist is empty here, so every connected device loads as available before
            // being added to the whitelist.
            LoadConnectedDevices();
            AddConnectedDevicesToWhiteList();

            NotifyPropertyChanged("IsWhiteListEmpty");
            ConnectedDevicesCollectionView.Refresh();
        }

        /// <summary>
        /// Load device allowed categories
        /// </summary>
        private void LoadAllowedCategories()
        {
            // Get the categories from the service
            UsbBlockerConfiguration configuration = new UsbBlockerConfiguration(Service);

            if (DevicesAllowedCategories == null)
            {
                DevicesAllowedCategories = new ObservableCollection<UsbDeviceAllowedCategoriesViewModel>();
            }
            else
            {
                // Handlers on the old category view models are detached before clearing so the
                // discarded items no longer forward help requests to this instance.
                foreach (var d in DevicesAllowedCategories)
                {
                    d.HelpTopic -= ExecuteHelpTopic;
                }

                DevicesAllowedCategories.Clear();
            }

            foreach (UsbDeviceCategory item in configuration.UsbDeviceCategories)
            {
                UsbDeviceAllowedCategoriesViewModel vm = new UsbDeviceAllowedCategoriesViewModel(item);
                // Help requests from each category are passed on through this view model's
                // HelpTopic event.
                vm.HelpTopic += ExecuteHelpTopic;
                DevicesAllowedCategories.Add(vm);
            }
        }

        /// <summary>
        /// Loads the white list.
        /// </summary>
        private void LoadWhiteList()
        {
            if (WhiteList == null)
            {
                WhiteList = new ObservableCollection<UsbDetectedDevicesViewModel>();
            }
            else
            {
                WhiteList.Clear();
            }

            IEnumerable<UsbDevice> devices = Service.GetWhiteList();
            if (devices != null)
            {
                foreach (UsbDevice device in devices)
                {
                    var item = new UsbDetectedDevicesViewModel(device) { RemoveFromWhiteListAction = RemoveFromWhiteList };
                    WhiteList.Add(item);
                }
            }
        }

        /// <summary>
        /// Filter for the connected devices view; anything that is not a device view model is
        /// hidden.
        /// </summary>
        private bool filterConnectedDevices(object o)
        {
            UsbDetectedDevicesViewModel device = o as UsbDetectedDevicesViewModel;
            bool isAvailableDevice = false;
            if (device != null)
            {
                isAvailableDevice = device.IsAvailableForWhiteList;
            }
            return isAvailableDevice;
        }

        /// <summary>
        /// Loads the connected devices.
        /// </summary>
        private void LoadConnectedDevices()
        {
            if (ConnectedDevices == null)
            {
                ConnectedDevices = new ObservableCollection<UsbDetectedDevicesViewModel>();
                // The default view is shared with any control bound to ConnectedDevices, so the
                // filter set here hides whitelisted devices everywhere that collection is shown.
                ConnectedDevicesCollectionView =
                    CollectionViewSource.GetDefaultView(ConnectedDevices) as ListCollectionView;
                // Only devices with IsAvailableForWhiteList set pass the filter; a device already
                // on the whitelist stays in ConnectedDevices but is not shown.
                ConnectedDevicesCollectionView.Filter = filterConnectedDevices;
            }
            else
            {
                ConnectedDevices.Clear();
            }

            // Detached before attaching, so refreshes keep a single subscription to the collection.
            ConnectedDevices.CollectionChanged -= OnCollectionChanged;
            ConnectedDevices.CollectionChanged += OnCollectionChanged;

            IEnumerable<UsbDevice> devices = Service.GetConnectedDevices();

            // Cleared before reloading because the rebuilt items start unchecked; item changes
            // later recompute it through IsCheckedDeviceExist.
            DeviceChecked = false;
            if (devices != null)
            {
                foreach (UsbDevice device in devices)
                {
                    if (device != null)
                    {
                        UsbDevice device1 = device;

                        var item = new UsbDetectedDevicesViewModel(device) { RemoveFromWhiteListAction = RemoveFromWhiteList };

                        // Whitelist ids carry a resource prefix, so the match compares against
                        // that prefix joined to the instance id rather than the raw id.
                        UsbDetectedDevicesViewModel wlDevice =
                            WhiteList.FirstOrDefault(
                                d => d.DeviceId == Resources.UsbDetectedDevicesViewModel_DeviceID + device1.DeviceInstanceId);

                        if (wlDevice == null)
                        {
                            item.IsAvailableForWhiteList = true;
                        }
                        else
                        {
                            // A connected device already on the whitelist refreshes the whitelist
                            // entry's name and stays unavailable for adding, so it cannot be added
                            // twice.
                            wlDevice.Name = device.DeviceName;
                        }

                        ConnectedDevices.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Call back when ConnectedDevices Collection changed
        /// </summary>
        /// <param name="sender">The observable collection</param>
        /// <param name="e">Collection changed event argument</param>
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (UsbDetectedDevicesViewModel item in e.NewItems)
                {
                    item.PropertyChanged += OnItemPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Call back for item isChecked Changes
        /// </summary>
        /// <param name="sender">the item</param>
        /// <param name="e"> Property changed event argument</param>
        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IsCheckedDeviceExist();
        }

        #endregion

        #region Execute methods

        /// <summary>
        /// Remove a device from whitelist
        /// </summary>
        private void RemoveFromWhiteList(UsbDevice device)
        {

            // Matches on the device instance id; if no entry matches, nothing is removed but the
            // connected list is still reloaded.
            var toRemove = WhiteList.FirstOrDefault(d => d.Device.DeviceInstanceId == device.DeviceInstanceId);

            if (toRemove != null)
            {
                WhiteList.Remove(toRemove);
            }

            // Reloading rebuilds every connected item and recomputes availability against the
            // updated whitelist, so the removed device becomes available again.
            LoadConnectedDevices();

            var item = ConnectedDevices.FirstOrDefault(d => d.Device.DeviceInstanceId == device.DeviceInstanceId);
            if (item != null)
            {
                // Cleared explicitly so the device returns unchecked and does not count toward
                // DeviceChecked.
                item.IsChecked = false;
                item.IsAvailableForWhiteList = true;
            }

            NotifyPropertyChanged("IsWhiteListEmpty");
            // The filter reads IsAvailableForWhiteList, which changed, so the view must be
            // refreshed for the device to reappear.
            ConnectedDevicesCollectionView.Refresh();
        }

        /// <summary>
        /// Add all checked devices to the whitelist
        /// </summary>
        private void AppendWhiteLists()
        {
            // Materialized before WhiteList changes so the selection is fixed; checked devices
            // that are already whitelisted are left out.
            var toAdd =
                ConnectedDevices.Where(
                    device => device.IsChecked && device.IsAvailableForWhiteList).Select(device => device.Device).ToList();

            foreach (var device in toAdd)
            {
                var item = new UsbDetectedDevicesViewModel(device) { RemoveFromWhiteListAction = RemoveFromWhiteList };
                WhiteList.Add(item);
            }

            // Every checked device is marked unavailable, including ones already whitelisted, and
            // the refresh below then hides them from the view.
            foreach (var device in ConnectedDevices)
            {
                if (device.IsChecked)
                {
                    device.IsAvailableForWhiteList = false;
                }
            }
            NotifyPropertyChanged("IsWhiteListEmpty");
            ConnectedDevicesCollectionView.Refresh();
        }

        /// <summary>
        /// Add all connected devices to the whitelist
        /// </summary>
        private void AddConnectedDevicesToWhiteList()
        {
            var toAdd =
                ConnectedDevices.Select(device => device.Device).ToList();

            // Each connected device gets a new view model, checked and unavailable, so restored
            // entries look like already allowed devices.
            foreach (var item in toAdd.Select(device => new UsbDetectedDevicesViewModel(device)
                                                            {
                                                                IsChecked = true,
                                                                IsAvailableForWhiteList = false,
                                                                RemoveFromWhiteListAction = RemoveFromWhiteList
                                                            }))
            {
                WhiteList.Add(item);
            }

            // Marks the connected items unavailable so the filtered view hides them all once it
            // refreshes.
            foreach (var device in ConnectedDevices)
            {
                device.IsAvailableForWhiteList = false;
            }
        }

        #endregion

        /// <summary>
        /// Fires when help button is clicked
        /// </summary>
        /// <param name="sender">The sender, where the event was raised</param>
        /// <param name="e">The help topic</param>
        private void ExecuteHelpTopic(object sender, EventArgs<string> e)
        {
            OnHelpTopic(e);
        }

        #region destructor

        /// <summary>
        /// Finalizes an instance of the <see cref="SetupDetailsViewModel" /> class.
        /// </summary>
        ~SetupDetailsViewModel()
        {
            // Help subscriptions on the category items are detached when this instance is
            // finalized.
            if (DevicesAllowedCategories != null)
            {
                foreach (var d in DevicesAllowedCategories)
                {
                    d.HelpTopic -= ExecuteHelpTopic;
                }
            }

            Service = null;
        }

        #endregion

        #endregion
    }
    #endregion
}
