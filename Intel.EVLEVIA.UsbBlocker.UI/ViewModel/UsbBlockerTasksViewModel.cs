using System.Collections.Generic;
using System.Linq;
using Intel.EVLEVIA.UsbBlocker.Common;

namespace Intel.EVLEVIA.UsbBlocker.UI.ViewModel
{
    /// <summary>
    /// The summary's list: each device category with whether it is allowed.
    /// </summary>
    internal class UsbBlockerTasksViewModel
    {
        public UsbBlockerTasksViewModel(IUsbBlocker service)
        {
            Tasks = new UsbBlockerConfiguration(service).UsbDeviceCategories.Select(category => new UsbBlockerTaskViewModel(category)).ToList();
        }

        public IEnumerable<UsbBlockerTaskViewModel> Tasks { get; private set; }
    }
}
