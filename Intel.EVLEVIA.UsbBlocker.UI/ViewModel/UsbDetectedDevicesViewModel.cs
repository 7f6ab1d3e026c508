/*
 * Wraps one detected USB device for display. The constructor copies the device's name, prefixes
 * its instance id with a label, and turns its class id into a category label. Only the check state
 * and whitelist availability raise change notifications. Removing a device from the whitelist runs
 * through a command that passes the device to a delegate set by the owner.
 */
using System;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Intel.EVLEVIA.Common.UI;
using Intel.EVLEVIA.Common.UI.Properties;
using Intel.EVLEVIA.UsbBlocker.Common;

namespace Intel.EVLEVIA.UsbBlocker.UI.ViewModel
{
    internal class UsbDetectedDevicesViewModel : ViewModelBase
    {
        private bool _availableForWhiteList;
        private bool _isChecked;
        private string _name;

        public UsbDetectedDevicesViewModel(UsbDevice device)
        {
            Device = device;

            Name = device.DeviceName;
            DeviceId =
                Resources.UsbDetectedDevicesViewModel_DeviceID + device.DeviceInstanceId;
            Description = MapDeviceToType(device.DeterminedId);
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // Null or empty names, such as a device reporting "", are shown as the
                // unknown-device text instead.
                _name = string.IsNullOrEmpty(value) ? Resources.UnknownDevice : value;
            }
        }

        /// <summary>
        /// These are plain auto-properties, so changing them after construction does not notify
        /// bound views.
        /// </summary>
        public string Description { get; set; }
        public string DeviceId { get; set; }
        public BitmapImage Icon { get; set; }
        public bool IsAvailableForWhiteList
        {
            get
            {
                return _availableForWhiteList;
            }
            set
            {
                _availableForWhiteList = value;
                NotifyPropertyChanged("IsAvailableForWhiteList");
            }
        }

        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                _isChecked = value;
                NotifyPropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// The owner has to set this; until then the remove command does nothing.
        /// </summary>
        public Action<UsbDevice> RemoveFromWhiteListAction { get; set; }

        /// <summary>
        /// Command for remove device from white list.
        /// </summary>
        public ICommand RemoveFromWhiteListCommand
        {
            get
            {
                // A new command is built on each read. The command parameter, not this instance,
                // selects the device, so a parameter of another type becomes null and is ignored.
                return new RelayCommand(param => RemoveFromWhiteList(param as UsbDetectedDevicesViewModel));
            }
        }

        internal UsbDevice Device { get; private set; }

        /// <summary>
        /// Remove device from white list.
        /// </summary>
        /// <param name="param">Device.</param>
        private void RemoveFromWhiteList(UsbDetectedDevicesViewModel param)
        {
            // This guard makes a missing parameter or an unset delegate a silent no-op.
            if (param == null || RemoveFromWhiteListAction == null)
            {
                return;
            }

            RemoveFromWhiteListAction(param.Device);
        }

        /// <summary>
        /// Several class ids share one label; for example, Printer and CdcData both give the
        /// office-device text.
        /// </summary>
        private static string MapDeviceToType(UsbDevice.DeviceClassId type)
        {
            switch (type)
            {
                case UsbDevice.DeviceClassId.Audio:
                case UsbDevice.DeviceClassId.Video:
                    return Resources.UsbDetectedDevicesViewModel_AudioVideoDevice;

                case UsbDevice.DeviceClassId.Image:
                case UsbDevice.DeviceClassId.Physical:
                    return Resources.Entertainment;

                case UsbDevice.DeviceClassId.Mass:
                case UsbDevice.DeviceClassId.SmartCard:
                    return Resources.StorageDevice;

                case UsbDevice.DeviceClassId.Printer:
                case UsbDevice.DeviceClassId.WirelessController:
                case UsbDevice.DeviceClassId.Communications:
                case UsbDevice.DeviceClassId.CdcData:
                case UsbDevice.DeviceClassId.ApplicationSpecific:
                    return Resources.OfficeDevice;

                case UsbDevice.DeviceClassId.Miscellaneous:
                case UsbDevice.DeviceClassId.PersonalHealthcare:
                case UsbDevice.DeviceClassId.SecurityToken:
                    return Resources.OtherDevice;

                // Any class id not listed above falls back to the unknown-device text.
                default:
                    return Resources.UnknownDevice;
            }
        }
    }
}
