/*
 * Shows and manages the single check-for-updates dialog, and acts as its data context. Two static
 * launchers run on the UI dispatcher. Each creates the dialog only if none is open, shows it
 * modally and then brings it to the front. A shared static window reference, reminder timer and
 * launch-source flag link every instance to these launchers. The Closed handler clears the window
 * reference, so the next launch builds a new dialog. The two commands save the reminder choice and
 * then either re-arm or stop the timer. When an update is available, Download also opens the
 * progress window.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Intel.EVLEVIA.Common.Configuration;
using Intel.EVLEVIA.Common.UI;
using Intel.EVLEVIA.Common.UI.Controls;
using Intel.EVLEVIA.Common.UI.ViewModels;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.UI.ViewModels 
{
    internal class CheckUpdatesViewModel : ViewModelBase
    {
        /// <summary>
        /// Lock shared by both launchers; with the null check on _checkUpdateView, a launch while
        /// the dialog exists only focuses it instead of building a second one.
        /// </summary>
        private static readonly object SynchCheckUpdateWindowLaunch = new object();
        /// <summary>
        /// 86,400,000 ms is 24 hours: the delay before the timer reopens the dialog after the user
        /// declines without ticking the reminder box.
        /// </summary>
        private const int PopUpDownloadWindowTimeout = 86400000;
        /// <summary>
        /// Static so that every instance and the static launchers see the same open window; only
        /// the launchers set it and only CloseCheckUpdateWindow clears it.
        /// </summary>
        private static UI.Views.CheckUpdatesView _checkUpdateView;
        private bool _useCustomProductName;
        private bool _useIntelProductName;
        private BitmapImage _customLogo1;
        private bool _useCustomLogo;
        private BitmapImage _customLogo2;
        private BitmapImage _successIcon;
        /// <summary>
        /// One timer per process, shared by all instances; the commands re-arm or stop it, and its
        /// callback is the tray launcher.
        /// </summary>
        private static Timer _timer;
        /// <summary>
        /// Static backing field for DontRemindMe; each constructor reloads it from the saved
        /// NeverRemindUpdate setting, so a checkbox change that was never saved is lost when the
        /// next dialog is built.
        /// </summary>
        private static bool _dontDownloadReminder;
        /// <summary>
        /// Set by whichever launcher created the current window and passed on to the progress
        /// window when Download starts.
        /// </summary>
        private static bool _launchedFromTray;

        public CheckUpdatesViewModel()
        {
            UseCustomLogo = GlobalApplicationInfo.LeftLogoExists;
            CustomLogo1 = GlobalApplicationInfo.CustomLogoLeft as BitmapImage;
            CustomLogo2 = GlobalApplicationInfo.CustomLogoRight as BitmapImage;
            UseCustomProductName = StringUtils.ToLowerReplaceCopyrights(ProductName) != StringUtils.ToLowerReplaceCopyrights(LocalizedMessages.GetMessage(MessagesId.ProductName)); 
            _successIcon = new BitmapImage(new Uri(@"/RalreVan;component/Views/Images/successful_small.png", UriKind.Relative));
            // Runs on every construction, so all instances share the value last saved, not one
            // changed in an earlier dialog.
            _dontDownloadReminder = AllUsersGuiData.Instance.NeverRemindUpdate;
            if (_timer == null)
            {
                // The one-argument Timer constructor leaves the timer stopped with an infinite due
                // time until a command calls Change, and its callback runs on a thread-pool
                // thread. The tray launcher therefore has to marshal to the UI dispatcher.
                _timer = new Timer(LaunchCheckUpdateWindowByTrayIcon);
            }
        }

       
        #region Bindable Properties

        public BitmapImage CustomLogo1
        {
            get { return _customLogo1; }
            set
            {
                _customLogo1 = value;
                NotifyPropertyChanged("CustomLogo1");
            }
        }
        public BitmapImage CustomLogo2
        {
            get { return _customLogo2; }
            set
            {
                _customLogo2 = value;
                NotifyPropertyChanged("CustomLogo2");
            }
        }

        public bool UseCustomLogo
        {
            get { return _useCustomLogo; }
            set
            {
                _useCustomLogo = value;
                NotifyPropertyChanged("UseCustomLogo");
            }
        }
        

        public bool UseCustomProductName
        {
            get { return _useCustomProductName; }
            set
            {
                _useCustomProductName = value;
                // The two name flags are kept complementary, and both notifications are raised so
                // the bindings on each stay in step.
                _useIntelProductName = !value;
                NotifyPropertyChanged("UseCustomProductName");
                NotifyPropertyChanged("UseIntelProductName");
            }
        }

        public bool UseIntelProductName
        {
            get { return _useIntelProductName; }
            set
            {
                _useIntelProductName = value;
                _useCustomProductName = !value;
                NotifyPropertyChanged("UseIntelProductName");
                NotifyPropertyChanged("UseCustomProductName");
            }
        }


        public string PoweredByString
        {
            get
            {
                return LocalizedMessages.GetMessage(MessagesId.PoweredBy);
            }
        }

        public BitmapImage SuccessIcon
        {
            get { return _successIcon; }
            set
            {
                _successIcon = value;
                NotifyPropertyChanged("SuccessIcon");
            }
        }

        /// <summary>
        /// These computed flags read the global UpdateAvailable value when the binding queries them
        /// and raise no change notification, so they reflect the state at the time the dialog is
        /// built.
        /// </summary>
        public bool ShowSoftwareUpToDate
        {
            get
            {
                return !GlobalApplicationInfo.UpdateAvailable;
            }
        }

        public bool ShowNewUpdateAvailable
        {
            get
            {
                return GlobalApplicationInfo.UpdateAvailable;
            }
        }

        public bool ShowSuccessIcon
        {
            get
            {
                return !GlobalApplicationInfo.UpdateAvailable;
            }
        }

        public string DownloadOkButtonContent
        {
            get
            {
                // The button label depends on the update state, and Download compares against this
                // same string to decide whether to start the download.
                return !GlobalApplicationInfo.UpdateAvailable ? Intel.EVLEVIA.Common.UI.Properties.Resources.OK : Intel.EVLEVIA.Common.UI.Properties.Resources.Download;
            }
        }

        public bool DontRemindMe
        {
            get
            {
                return _dontDownloadReminder;
            }
            set
            {
                _dontDownloadReminder = value;
                NotifyPropertyChanged("DontRemindMe");
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Each get returns a new RelayCommand; its parameter is the dialog window, which is closed
        /// first if given.
        /// </summary>
        public ICommand DontDownload
        {
            get
            {
                return new RelayCommand<Window>(param =>
                {
                    try
                    {
                        if (param != null)
                        {
                            // Closing raises Closed, which clears _checkUpdateView before the
                            // setting is saved.
                            param.DialogResult = true;
                            param.Close();
                        }
                        AllUsersGuiData.Instance.NeverRemindUpdate = DontRemindMe;
                        AllUsersGuiData.Instance.Save();
                        // With the box unticked, the timer fires once 24 hours later and calls
                        // LaunchCheckUpdateWindowByTrayIcon; the period of 0 stops it from
                        // repeating. With the box ticked, no reminder is scheduled.
                        if (DontRemindMe)
                        {
                            _timer.Change(Timeout.Infinite, Timeout.Infinite);
                        }
                        else
                        {
                            _timer.Change(PopUpDownloadWindowTimeout, 0);
                        }

                    }
                    catch (Exception ex)
                    {
                        EvleviaLogger.Instance.Error(ex);
                    }
                });
            }
        }

        public ICommand Download
        {
            get
            {
                return new RelayCommand<Window>(param =>
                {
                    try
                    {
                        if (param != null)
                        {
                            param.DialogResult = true;
                            param.Close();
                        }
                        // Choosing to download clears the never-remind setting and cancels any
                        // pending reminder.
                        AllUsersGuiData.Instance.NeverRemindUpdate = false;
                        AllUsersGuiData.Instance.Save();
                        _timer.Change(Timeout.Infinite, Timeout.Infinite);
                        // Only when the button reads Download, meaning UpdateAvailable was true,
                        // does this open the progress window; with OK the dialog just closes.
                        if (DownloadOkButtonContent == Intel.EVLEVIA.Common.UI.Properties.Resources.Download)
                        {
                            ProgressViewModel.LaunchProgressWindow(_launchedFromTray);
                        }

                    }
                    catch (Exception ex)
                    {
                        EvleviaLogger.Instance.Error(ex);
                    }
                });
            }
        }
        #endregion

        #region Static

        /// <summary>
        /// Timer callback and tray entry point; the sender argument is not read, and the dialog is
        /// placed in the screen corner instead of centered.
        /// </summary>
        public static void LaunchCheckUpdateWindowByTrayIcon(object sender)
        {
            try
            {
                // Invoke is synchronous and ShowDialog blocks until the window closes. The lock is
                // taken on the UI thread, so a launch there while the window is open re-enters it
                // and only focuses the window.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                           () =>
                           {
                               lock (SynchCheckUpdateWindowLaunch)
                               {
                                   if (_checkUpdateView == null)
                                   {
                                       // Set before the view model is built, so Download in this
                                       // dialog passes true to the progress window.
                                       _launchedFromTray = true;
                                       _checkUpdateView = new UI.Views.CheckUpdatesView
                                       {
                                           DataContext = new CheckUpdatesViewModel(),
                                           Owner = Application.Current.MainWindow,
                                           WindowStartupLocation = WindowStartupLocation.Manual
                                       };
                                       _checkUpdateView.Closed += CloseCheckUpdateWindow;
                                       // Aligns the dialog with the bottom-right corner of the
                                       // work area; for example, a work-area bottom of 1040 and a
                                       // height of 300 give a Top of 740.
                                       _checkUpdateView.Top = SystemParameters.WorkArea.Bottom - _checkUpdateView.Height;
                                       _checkUpdateView.Left = SystemParameters.WorkArea.Right - _checkUpdateView.Width;
                                       _checkUpdateView.ShowDialog();

                                   }
                                   // When a dialog already exists, the creation block is skipped
                                   // and this call only restores and raises it.
                                   FocusCheckForUpdateWindow();
                               }
                           }
                ));
            }
            catch (Exception ex)
            {
                EvleviaLogger.Instance.Error(ex, SupportInfo.CheckForSWUpdateFails);
            }
        }

        public static void LaunchCheckUpdateWindow()
        {
            try
            {
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                           () =>
                           {
                               lock (SynchCheckUpdateWindowLaunch)
                               {
                                   if (_checkUpdateView == null)
                                   {
                                       // The menu launch centers the dialog on the main window and
                                       // records that it did not come from the tray.
                                       _launchedFromTray = false;
                                       _checkUpdateView = new UI.Views.CheckUpdatesView
                                       {
                                           DataContext = new CheckUpdatesViewModel(),
                                           Owner = Application.Current.MainWindow,
                                           WindowStartupLocation = WindowStartupLocation.CenterOwner
                                       };
                                       _checkUpdateView.Closed += CloseCheckUpdateWindow;
                                       
                                       _checkUpdateView.ShowDialog();
                                   }
                                   FocusCheckForUpdateWindow();
                               }
                           }
                ));
            }
            catch (Exception ex)
            {
                EvleviaLogger.Instance.Error(ex, SupportInfo.CheckForSWUpdateFails);
            }
        }

        /// <summary>
        /// Closed handler attached by both launchers; clearing the reference lets the next launch
        /// create a fresh dialog and makes LaunchedWindowIsActive report false.
        /// </summary>
        public static void CloseCheckUpdateWindow(object sender, EventArgs eventArgs)
        {
            _checkUpdateView = null;
        }

        public static bool LaunchedWindowIsActive()
        {
            return (_checkUpdateView != null);
        }
        /// <summary>
        /// Touches WPF window properties, so it must run on the window's dispatcher thread, as both
        /// launchers ensure. It restores a minimized dialog and activates it. Toggling Topmost on
        /// and then off lifts the dialog above other windows without leaving it pinned there.
        /// </summary>
        public static void FocusCheckForUpdateWindow()
        {
            if (_checkUpdateView != null)
            {
                _checkUpdateView.WindowState = WindowState.Normal;
                _checkUpdateView.Activate();
                _checkUpdateView.Topmost = true;
                _checkUpdateView.Topmost = false;
                _checkUpdateView.Focus();
            }
        }
        #endregion
    }
}
