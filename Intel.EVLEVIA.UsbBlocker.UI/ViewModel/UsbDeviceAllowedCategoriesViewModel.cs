using System;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Intel.EVLEVIA.Common;
using Intel.EVLEVIA.Common.UI;

namespace Intel.EVLEVIA.UsbBlocker.UI.ViewModel
{
    /// <summary>
    /// One device category on the setup tab: allowed or blocked, and its help.
    /// </summary>
    internal class UsbDeviceAllowedCategoriesViewModel : ViewModelBase
    {
        public UsbDeviceAllowedCategoriesViewModel(UsbDeviceCategory category)
        {
            Category = category;
        }

        /// <summary>
        /// Raised with the category's description when its help is asked for.
        /// </summary>
        public event EventHandler<EventArgs<string>> HelpTopic;

        public UsbDeviceCategory Category { get; private set; }

        public string Name
        {
            get { return Category.Name; }
        }

        public string Description
        {
            get { return Category.Description; }
        }

        public BitmapImage Icon
        {
            get { return Category.Icon; }
        }

        /// <summary>
        /// The category's devices may be used: the category is not blocked.
        /// </summary>
        public bool IsAllowed
        {
            get { return !Category.IsDeviceCategoryBlocked; }
            set
            {
                Category.IsDeviceCategoryBlocked = !value;
                NotifyPropertyChanged("IsAllowed");
            }
        }

        public ICommand HelpCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    var handler = HelpTopic;
                    if (handler != null)
                    {
                        handler(this, new EventArgs<string>(Description));
                    }
                });
            }
        }
    }
}
