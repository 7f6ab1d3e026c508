/*
 * Lets the user edit the USB blocker's settings through a SetupDetailsViewModel built on the same
 * service, then writes them back. The details view model holds the edited categories and
 * whitelist; this class wires its tab changes into the subtitle and its help requests into a
 * message box. Save sends the policy and then the whitelist to the service, and closes the window
 * only when both succeed; an exception instead shows an error and is logged, leaving the window
 * open.
 */
namespace Intel.EVLEVIA.UsbBlocker.UI.ViewModel
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using Intel.EVLEVIA.Common.UI;
    using Intel.EVLEVIA.Common.UI.Controls;
    using Intel.EVLEVIA.Common.UI.Extentions;
    using Intel.EVLEVIA.Common.UI.Properties;
    using Intel.EVLEVIA.Common.UI.ViewModels;
    using Intel.EVLEVIA.UsbBlocker.Common;
    using Intel.EVLEVIA.Utils;

    /// <summary>
    /// The USB blocker's setup dialog: connected devices to allow, the whitelist, and the blocked
    /// categories. Save sets the policy and the whitelist; Restore defaults whitelists the devices
    /// connected now.
    /// </summary>
    internal class SetupViewModel : SetupViewModelBase<SetupDetailsViewModel>
    {
        private readonly IUsbBlocker _service;

        public SetupViewModel(IUsbBlocker service, ApplicationModel application)
        {
            _service = service;
            // Keeps the second subtitle in step with the selected tab; the DEVICES text set below
            // is only its starting value.
            DetailsViewModel = new SetupDetailsViewModel(service) { SelectedTabChanged = name => SetupSubTitle2 = name };
            DetailsViewModel.HelpTopic += (sender, e) => MessageBoxView.Inform(e.Value);
            SetupTitle = application.ApplicationName;
            SetupSubTitle2 = Resources.DEVICES;
            SetupInformation = application.ShortDescription;
            AppletIcon = GetType().Assembly.SetBitmap("/View/Images/app-icon_usb_120.png");
            RestoreDefaultsIsVisible = true;
        }

        public override ICommand SaveCommand
        {
            get
            {
                return new RelayCommand<Window>(window =>
                {
                    try
                    {
                        // The policy is set first: if SetWhiteList then throws, the new policy
                        // stays applied while the whitelist is not written.
                        _service.SetPolicy(UsbBlockerConfiguration.ToPolicy(DetailsViewModel.DevicesAllowedCategories.Select(category => category.Category)));
                        _service.SetWhiteList(DetailsViewModel.WhiteList.Select(device => device.Device).ToList());
                        if (window != null)
                        {
                            window.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBoxView.Error(string.Format(LocalizedMessages.GetMessage(MessagesId.OperationFails), ProductName));
                        EvleviaLogger.Instance.Error(ex);
                    }
                });
            }
        }

        public override ICommand RestoreDefaultsCommand
        {
            // Each read returns a new command; the restore itself is done by the details view
            // model.
            get { return new RelayCommand(param => DetailsViewModel.RestoreWhiteList()); }
        }
    }
}
