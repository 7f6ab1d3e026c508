/*
 * Hosts the main window and keeps it alive in the system tray, so closing it normally just hides
 * it and only a session end or repeated close messages really close it. On load it wires the
 * shared tray icon and starts a background loop that takes messages from later launched instances
 * and restores the window for them. It also picks the grid or carousel view by invoking a button,
 * hooks the native message procedure and may open the update wizard. The static close counter is
 * written by the message hook and read by the Closing handler. The tray flag links minimizing,
 * state changes and restoring.
 */
using System;
using System.Threading;
using System.Windows;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Navigation;
using CarouselControl;
using Intel.EVLEVIA.Common;
using Intel.EVLEVIA.Common.Configuration;
using Intel.EVLEVIA.Common.UI.Controls;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.UI.Internal;
using Intel.EVLEVIA.UI.ViewModels;
using Intel.EVLEVIA.Utils;
using Application = System.Windows.Application;
using Window = System.Windows.Window;

namespace Intel.EVLEVIA.UI.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    [DesignTimeVisible(false)]
    [Export]
    internal sealed partial class MainWindow : Window, IDisposable
    {
        /// <summary>
        /// Native message and parameter values read by WindowProc; WA_ACTIVE and WA_CLICKACTIVE are
        /// compared with the low word of WM_ACTIVATE's wParam.
        /// </summary>
        private const int WM_ACTIVATE = 6;
        private const int WA_ACTIVE = 1;
        private const int WA_CLICKACTIVE = 2;
        //The WM_CLOSE message is sent as a signal that a window or an application should terminate.
        private const int WM_CLOSE = 0x10;
        /// <summary>
        /// Both session-end messages jump the close counter straight to 2, so a shutdown or logoff
        /// is not turned into a minimize to tray.
        /// </summary>
        private const int WM_QUERYENDSESSION = 0x0011;
        private const int WM_ENDSESSION = 0x0016;
        /// <summary>
        /// SC_CLOSE arrives in the low word of WM_SYSCOMMAND's wParam, as sent by the title bar
        /// close button or the system menu.
        /// </summary>
        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_CLOSE = 0xF060;

        /// <summary>
        /// Shared by the static WindowProc hook and WindowClosing: a value of 2 or more lets the
        /// next Closing proceed, and anything lower turns it into a minimize to tray.
        /// </summary>
        private static int _closeCount = 0;
        /// <summary>
        /// Static and created lazily by NotifyIcon, so all MainWindow instances share one tray
        /// icon.
        /// </summary>
        private static NotificationIcon _notificationIcon;
        /// <summary>
        /// Listens for messages from other launched instances; it is created in WindowLoaded and
        /// stopped by Dispose or the unauthorized-access branch.
        /// </summary>
        private BackgroundWorker _multipleInstancesWorker;
        private readonly MainViewModel _mainViewModel;
        private bool _restoringFromTray;
        private Thread _startServiceThread;
        /// <summary>
        /// True while the window is hidden in the tray; WindowStateChanged uses it to send any
        /// other state back to the tray, and RestoreFromSysTray clears it.
        /// </summary>
        private bool _isMinimizedToSysTray = false;

        [ImportingConstructor]
        public MainWindow(MainViewModel mainViewModel)
        {
            InitializeComponent();
            this.DataContext = mainViewModel;
            _mainViewModel = mainViewModel;
            _mainViewModel.OnAutorotateCarousel = RotateCarousel;
            // Starting minimized also centers the window on the primary screen; for example, a
            // 1920-wide screen and an 800-wide window give Left = 560.
            if (App.RunMinimized)
            {
                WindowState = WindowState.Minimized;
                this.Left = (SystemParameters.PrimaryScreenWidth - this.Width)/2;
                this.Top = (SystemParameters.PrimaryScreenHeight - this.Height) / 2;
            }
        }

        public static NotificationIcon NotifyIcon
        {
            // Creates the icon on first access; later calls return the same instance.
            get { return _notificationIcon ?? (_notificationIcon = new NotificationIcon()); }
        }

        private void ShowLicense()
        {
            _mainViewModel.ShowLicenses();
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            // With RunMinimized the constructor only minimized the window; here it is also hidden
            // and taken off the taskbar.
            if (App.RunMinimized)
            {
                MinimizeToSysTray();
            }
            try
            {
                InitNotifyIcon();

                // Cancellation support lets Dispose and the error branch ask the loop to stop; the
                // flag is only checked between reads.
                _multipleInstancesWorker = new BackgroundWorker();
                _multipleInstancesWorker.DoWork += MultipleInstancesWorkerDoWork;
                _multipleInstancesWorker.WorkerSupportsCancellation = true;
                _multipleInstancesWorker.RunWorkerAsync();

                // Invoking the button through its automation peer acts like a user click, so the
                // button's own click behavior selects the grid or carousel layout according to
                // AllowCarouselView.
                AutomationPeer peer;
                if (!_mainViewModel.AllowCarouselView)
                {
                    peer = System.Windows.Automation.Peers.UIElementAutomationPeer.CreatePeerForElement(ShowGridViewButton);
                }
                else
                {
                    peer = System.Windows.Automation.Peers.UIElementAutomationPeer.CreatePeerForElement(ShowCarouselButton);
                }
                
                var provider = peer.GetPattern(PatternInterface.Invoke) as IInvokeProvider;
                if (provider != null)
                {
                    provider.Invoke();
                }
                
                // The hook needs the window's HwndSource, which exists once the window is loaded;
                // from then on WindowProc sees the native messages for this window.
                var source = PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource;
                if (source != null)
                {
                    source.AddHook(WindowProc);
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                // The log gets the unlocalized text with the non-localized product name, while the
                // user sees the localized text; the message id also becomes the process exit code.
                EvleviaLogger.Instance.Error(ex, String.Format(LocalizedMessages.GetUnlocalizedMessage(MessagesId.Unauthorized_User_Admin_login_Required),
                    GlobalApplicationInfo.NonLocalizedProductName));
                MessageBoxView.Error(String.Format(LocalizedMessages.GetMessage(MessagesId.Unauthorized_User_Admin_login_Required),
                                                        GlobalApplicationInfo.ProductName));
                if (_notificationIcon != null) _notificationIcon.Dispose();
                if (_multipleInstancesWorker != null)
                {
                    _multipleInstancesWorker.CancelAsync();
                    _multipleInstancesWorker.Dispose();
                    _multipleInstancesWorker = null;
                }

                Close();
                Application.Current.Shutdown(Convert.ToInt32(MessagesId.Unauthorized_User_Admin_login_Required));
                GlobalApplicationInfo.UnRecoverableErrorFound = true;
            }
            catch (Exception ex)
            {
                // Any other failure is logged, reported as an untrusted-user config error and
                // shuts the app down with that message id as the exit code.
                EvleviaLogger.Instance.Error(ex);
                MessageBoxView.Error(String.Format(LocalizedMessages.GetMessage(MessagesId.Untrusted_User_To_Get_Config_Data),
                                                        GlobalApplicationInfo.ProductName));
                if (_notificationIcon != null) _notificationIcon.Dispose();

                Close();
                Application.Current.Shutdown(Convert.ToInt32(MessagesId.Untrusted_User_To_Get_Config_Data));
                GlobalApplicationInfo.UnRecoverableErrorFound = true;
            }

            // This update check is separate from the block above, and any failure in it is only
            // logged.
            try
            {
                // Only admins who have not opted out are checked; the window state decides the
                // launch style, with a minimized window getting the tray-style launch.
                if (!AllUsersGuiData.Instance.NeverRemindUpdate && Utils.WindowsUtils.IsUserAdmin())
                {
                    var serviceManager = new ServiceManager.Common.ServiceManager();
                    if (serviceManager.IsUpdateAvailable())
                    {
                        GlobalApplicationInfo.UpdateAvailable = true;
                        ShowUpdateWizard(WindowState == WindowState.Minimized);
                    }
                }
            }
            catch (Exception ex)
            {
                EvleviaLogger.Instance.Error(ex, SupportInfo.CheckForSWUpdateFails);
            }

        }

        private void InitNotifyIcon()
        {
            // Handlers are added, not replaced, so calling this more than once would run each
            // handler more than once; double-click and the open item both restore the window.
            NotifyIcon.DoubleClick += RestoreFromSysTray;
            NotifyIcon.ExitClick += NotificationIconExitClick;
            NotifyIcon.OpenApplicationClick += RestoreFromSysTray;
            NotifyIcon.CheckUpdateClick += NotificationIconCheckUpdateClick;
            NotifyIcon.UpdateAvailableMessageArrived += ShowUpdateWizardByTrayIcon;
        }

        /// <summary>
        /// Refreshes the statuses of the notification icon.
        /// </summary>
        internal void RefreshNotificationIcon()
        {
            if(NotifyIcon != null)
                NotifyIcon.RefreshNotifyIconStatuses();
        }

        //https://msdn.microsoft.com/en-us/library/aa365819(v=vs.85).aspx for shutting down situations
        private static IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // The hook never sets handled and always returns zero, so every message still reaches
            // normal WPF processing and only _closeCount changes. On a user close, SC_CLOSE resets
            // the counter to 0 and the following WM_CLOSE makes it 1, so Closing is cancelled. Two
            // WM_CLOSE messages in a row, with no activation or SC_CLOSE between them, reach 2 and
            // the window really closes.
            switch (msg)
            {
                    // (a) only when user double clicked, the click lead to the window gets its first activation
                case WM_ACTIVATE:
                    // Activation with WA_ACTIVE or WA_CLICKACTIVE resets the counter, so a close
                    // sequence starts over once the window is active again.
                    switch (Lw(wParam))
                    {
                        case WA_ACTIVE:
                        case WA_CLICKACTIVE:
                            _closeCount = 0;
                            break;
                    }

                    break;
                case WM_SYSCOMMAND:
                    if (Lw(wParam) == SC_CLOSE)
                    {
                        _closeCount = 0;
                    }

                    break;

                // (b) When windows is shutting down
                case WM_CLOSE:
                    _closeCount++;
                    break;
                case WM_QUERYENDSESSION:
                case WM_ENDSESSION:
                    // Set to 2 rather than incremented, so the next Closing is allowed whatever
                    // the earlier count was.
                    _closeCount = 2;
                    break;    
                

            }
#pragma warning disable 618
            return IntPtr.Zero;
#pragma warning restore 618
        }

        /// <summary>
        /// Keeps the low 16 bits of wParam; for example, 0x00010002 gives 2 (WA_CLICKACTIVE), and
        /// the high word is dropped.
        /// </summary>
        private static int Lw(IntPtr wParam)
        {
            //https://msdn.microsoft.com/en-us/library/windows/desktop/ff468922%28v=vs.85%29.aspx
            return (int)wParam & 0xffff;
        }

        private void MultipleInstancesWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            var backgroundWorker = sender as BackgroundWorker;
            if (backgroundWorker == null)
                return;

            // Runs on the worker thread until cancelled; each received message first selects the
            // requested item and then restores the window.
            while (!backgroundWorker.CancellationPending)
            {
                try
                {
                    var lines = MultipleInstanceChecker.ReadSingleInstanceMessage();
                    // Selection runs on the worker thread, and only the restore is marshalled to
                    // the UI thread, synchronously, before the next read.
                    _mainViewModel.SelectItemFromCommandLine(lines);
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                           new Action(RestoreFromSysTray));
                }
                catch (Exception ex)
                {
                    // Errors are logged as warnings and the loop goes on with the next read.
                    EvleviaLogger.Instance.Warning(ex);
                }
            }
        }
        
        private void NotificationIconExitClick()
        {
            // The icon is disposed first so it leaves the tray, and Shutdown is requested even if
            // the Closing handler cancels Close and minimizes instead.
            NotifyIcon.Dispose();
            Close();
            Application.Current.Shutdown();
        }

        /// <summary>
        /// shut down app based on cause
        /// </summary>
        internal void ShutDownApp(int cause)
        {
            // The cause is passed on as the process exit code.
            NotifyIcon.Dispose();
            Application.Current.Shutdown(cause);
        }

        private void NotificationIconCheckUpdateClick()
        {
            // A null flag counts as not accepted, and the license dialog must return true before
            // any update window opens.
            if (AllUsersGuiData.Instance.TangoCreekLicenseAccepted == null ||
                !AllUsersGuiData.Instance.TangoCreekLicenseAccepted.Value)
            {
                var ret = _mainViewModel.ShowTangoCreekLicense();
                if (ret == null || !ret.Value)
                    return;
            }

            // Launches the update window only when neither the check-updates nor the progress
            // window is open; otherwise the open one is focused, with check-updates checked first.
            if (CheckUpdatesViewModel.LaunchedWindowIsActive() == false && ProgressViewModel.LaunchedWindowIsActive() == false)
            {
                UpdateViewModel.LaunchUpdateWindow();
            }
            else if (CheckUpdatesViewModel.LaunchedWindowIsActive())
            {
                CheckUpdatesViewModel.FocusCheckForUpdateWindow();
            }
            else
            {
                ProgressViewModel.FocusProgressWindow();
            }

        }

        private void ShowUpdateWizardByTrayIcon()
        {
            if(!AllUsersGuiData.Instance.NeverRemindUpdate)
                ShowUpdateWizard(true);
        }

        /// <summary>
        /// fromTrayIcon picks which check-updates launch method runs and how the progress window is
        /// launched; an already open update window is only focused.
        /// </summary>
        private void ShowUpdateWizard(bool fromTrayIcon)
        {
            if (UpdateViewModel.LaunchedWindowIsActive() == false && ProgressViewModel.LaunchedWindowIsActive() == false)
            {
                if (fromTrayIcon)
                    CheckUpdatesViewModel.LaunchCheckUpdateWindowByTrayIcon(null);
                else
                    CheckUpdatesViewModel.LaunchCheckUpdateWindow();
            }
            else if (UpdateViewModel.LaunchedWindowIsActive())
            {
                UpdateViewModel.FocusUpdateWindow();
            }
            else
            {
                ProgressViewModel.LaunchProgressWindow(fromTrayIcon);
            }
        }

        private void WindowStateChanged(object sender, EventArgs e)
        {
            // While the window is in the tray, any restore that did not come through
            // RestoreFromSysTray is undone, and errors here are ignored.
            if (_isMinimizedToSysTray && WindowState != WindowState.Minimized)
            {
                try
                {
                    MinimizeToSysTray();
                }
                catch (Exception)
                {
                }
            }
        }

        public void RestoreFromSysTray()
        {
            // The flag is cleared before WindowState becomes Normal; otherwise WindowStateChanged
            // would send the window straight back to the tray.
            _isMinimizedToSysTray = false;
            _restoringFromTray = true;

            // The service start runs on its own thread and is not awaited, so the window shows
            // without waiting for it.
            _startServiceThread = new Thread(() => EvleviaServiceController.Start(0));
            _startServiceThread.Start();
            try
            {
                Show();
                MessageBoxView.SimulateBalloonClick();
                ShowInTaskbar = true;
                WindowState = WindowState.Normal;
                Activate();
                // Needs to be set to topmost and back:
                // otherwise new applet window will open behind the main window
                Topmost = true;
                Topmost = false;
                    
                Focus();

                // The license view is shown unless the view model is set to open configuration
                // settings.
                if (!_mainViewModel.OpenConfigurationSettings)
                {
                    ShowLicense();
                }
            }
            finally
            {
                // Reset in finally, so an exception from Show or Activate does not leave the flag
                // set.
                _restoringFromTray = false;
            }
        }

        private void MinimizeToSysTray()
        {
            // The window is minimized, hidden and taken off the taskbar, and the flag is set last;
            // WindowStateChanged only acts on states other than minimized.
            WindowState = WindowState.Minimized;
            Hide();
            ShowInTaskbar = false;
            _isMinimizedToSysTray = true;
        }

        private void WindowClosing(object sender, CancelEventArgs e)
        {
            // Close proceeds only after WindowProc has counted two close messages or seen a
            // session end; otherwise it is cancelled and becomes a minimize to tray.
            if(_closeCount >=2 )
            {
                e.Cancel = false;
                return;
            }

            e.Cancel = true;
            MinimizeToSysTray();
        }

        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            (this.DataContext as MainViewModel).HomeCommand.Execute(null);
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            e.Handled = Utils.WindowsUtils.NavigateToUrl(e.Uri);
        }

        private void RotateCarousel(object selectedItemViewModel)
        {
            var selectedAppletIndex = _mainViewModel.Applets.IndexOf(selectedItemViewModel);
        }

        private void PageLeft_Click(object sender, MouseButtonEventArgs e)
        {
            // The command targets the Carousel element, which does the page move; the mouse event
            // args are not used.
            ComponentCommands.MoveLeft.Execute(null, Carousel);
        }

        private void PageRight_Click(object sender, MouseButtonEventArgs e)
        {
            ComponentCommands.MoveRight.Execute(null, Carousel);
        }

        private void Carousel_RotationEnded(object sender, RoutedEventArgs e)
        {
            // There seems to be an error when pressing the tab without this dispatcher
            // See http://stackoverflow.com/questions/2469145/synchronizing-mode-two-way-with-updatesourcetrigger-explicit-flag-set-up-lose-da
            this.Dispatcher.BeginInvoke(new Action(() => {
                
                // Queued with BeginInvoke, this pushes the carousel's current SelectedItem to its
                // bound source after the rotation event has finished.
                BindingExpression binding = this.Carousel.GetBindingExpression(System.Windows.Controls.Primitives.Selector.SelectedItemProperty);
                binding.UpdateSource();
            }));
        }

        public void Dispose()
        {
            // Nulling the field makes a second Dispose do nothing.
            if (_multipleInstancesWorker != null)
            {
                _multipleInstancesWorker.CancelAsync();
                _multipleInstancesWorker.Dispose();
                _multipleInstancesWorker = null;
            }
        }
    }
}
