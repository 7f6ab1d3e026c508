/*
 * Bindable view model for a storage destination with its free and total space. Each setter stores
 * the value and raises a change notification named after the property. Values are kept as given,
 * with no units, range or consistency applied between free and total space.
 */
using Intel.EVLEVIA.Common.UI;

namespace Intel.EVLEVIA.BackupRecover.UI.ViewModel
{
    class StorageDeviceViewModel : ViewModelBase
    {

        private string _destination;

        public string Destination
        {
            get { return _destination; }

            set
            {
                _destination = value;
                NotifyPropertyChanged("Destination");
            }
        }

        private long _freeSpace;

        public long FreeSpace
        {
            get { return _freeSpace; }

            set
            {
                _freeSpace = value;
                NotifyPropertyChanged("FreeSpace");
            }
        }

        private long _totalSpace;

        public long TotalSpace
        {
            get { return _totalSpace; }

            set
            {
                _totalSpace = value;
                NotifyPropertyChanged("TotalSpace");
            }
        }
    }
}
