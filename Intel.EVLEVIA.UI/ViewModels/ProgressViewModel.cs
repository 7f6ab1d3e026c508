/*
 * Drives the modal window that downloads and then installs a product update. Constructing the view
 * model starts a background thread that calls UpdateUtils.DownloadUpdate, and its callback
 * SetEvent reports progress, completion or failure. Each outcome is stored in the shared static
 * _downloadState and _updateStatus and reaches the view through NotifyChanges and property-change
 * events. LaunchProgressWindow runs on the UI dispatcher, keeps at most one ProgressView open and
 * reuses one view model, so reopening the window shows the same download instead of starting
 * another. InstallCommand installs the session that the download produced, and the finalizer
 * releases that session through Cleanup.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Intel.EVLEVIA.Common.Configuration;
using Intel.EVLEVIA.Common.UI;
using Intel.EVLEVIA.Common.UI.Controls;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.UI.Views;
using Intel.EVLEVIA.Utils;
using Application = System.Windows.Application;
using Rectangle = System.Drawing.Rectangle;
using Resources = Intel.EVLEVIA.Common.UI.Properties.Resources;
using StringUtils = Intel.EVLEVIA.Utils.StringUtils;
using System.Threading;


namespace Intel.EVLEVIA.UI.ViewModels
{
    internal class ProgressViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Lock taken on the UI thread in LaunchProgressWindow around the check for an open window
        /// and the creation of a new one.
        /// </summary>
        private static readonly object SynchProgressWindowLaunch = new object();
        
        /// <summary>
        /// The one open progress window, or null when none is open; CloseProgressWindow clears it
        /// on the Closed event.
        /// </summary>
        private static ProgressView _progressView;

        /// <summary>
        /// The property setters keep _useCustomProductName and _useIntelProductName as opposites.
        /// </summary>
        private bool _useCustomProductName;
        private bool _useIntelProductName;
        private BitmapImage _customLogo1;
        private bool _useCustomLogo;
        private BitmapImage _customLogo2;
        private BitmapImage _successIcon;
        private BitmapImage _warningIcon;

        /// <summary>
        /// Download state, session handle and last status are static, so every instance and the
        /// static window methods see the same values, and constructing another instance overwrites
        /// them.
        /// </summary>
        private static DownloadState _downloadState;
        /// <summary>
        /// Session handle filled by DownloadUpdate and later passed to InstallUpdate and to Cleanup
        /// in the finalizer.
        /// </summary>
        private static IntPtr _updateSessionId;
        /// <summary>
        /// Last result code, either a code returned by UpdateUtils or a cast UpdateCommandStatus
        /// value; GetErrorString turns it into display text.
        /// </summary>
        private static int _updateStatus;

        private static UpdateUtils _updateUtils;

        // Thread of background download.
        private static Thread _startDownloadThread;

        // The updateUtils component will call this function whenever there's an event.
        public static UpdateUtils.SetEventCallback SetEventReference;

        private int _progressBarValue;

        /// <summary>
        /// Created on the first launch and never reset, so later launches bind new windows to the
        /// same download.
        /// </summary>
        private static ProgressViewModel _progressViewModel;

        #endregion


        /// Anyway the view is initialized, if opened from the system tray or the header banner
        public ProgressViewModel()
        {
            UseCustomLogo = GlobalApplicationInfo.LeftLogoExists;
            CustomLogo1 = GlobalApplicationInfo.CustomLogoLeft as BitmapImage;
            CustomLogo2 = GlobalApplicationInfo.CustomLogoRight as BitmapImage;
            // The custom name is used when the inherited ProductName differs from the default
            // localized product name after both are normalized by
            // StringUtils.ToLowerReplaceCopyrights.
            UseCustomProductName = StringUtils.ToLowerReplaceCopyrights(ProductName) != StringUtils.ToLowerReplaceCopyrights(LocalizedMessages.GetMessage(MessagesId.ProductName));

            _successIcon = new BitmapImage(new Uri("/RalreVan;component/Views/Images/successful_small.png", UriKind.Relative));
            _warningIcon = new BitmapImage(new Uri("/RalreVan;component/Views/Images/non_critical_small.png", UriKind.Relative));

            // The static field keeps a reference to the callback delegate that StartDownload hands
            // to DownloadUpdate.
            SetEventReference = SetEvent;

            _downloadState = DownloadState.Downloading;

            _updateUtils = new UpdateUtils();

            // Initialize a thread that will download the update in the background.
            _startDownloadThread = new Thread(StartDownload);
            // The thread starts before the constructor returns, so construction itself begins the
            // download; the state was set to Downloading just above so the view opens on the
            // in-progress panel.
            _startDownloadThread.Start();
        }

        /// <summary>
        /// Runs on the finalizer thread when the instance is collected, which cannot happen while
        /// _progressViewModel still refers to it.
        /// </summary>
        ~ProgressViewModel()
        {
            if (_updateUtils != null)
            {
                _updateUtils.Cleanup(_updateSessionId);
            }
        }

        /// <summary>
        /// Body of the background thread: it calls DownloadUpdate with SetEvent as the callback,
        /// then picks the next state from the returned error code and update status.
        /// </summary>
        private void StartDownload()
        {
            ProgressBarValue = 0;

            try
            {
                EvleviaUpdateStatus status;

                // Start downloading the payload.
                _updateStatus = _updateUtils.DownloadUpdate(out _updateSessionId, out status, SetEventReference);

                // Something went wrong.
                if (_updateStatus != UpdateUtilsConstants.EvleviaClientUpdateUtilsErrorOk)
                {
                    // A non-OK code is kept as returned, so the log line shows that raw code
                    // together with whatever text GetErrorString maps it to.
                    _downloadState = DownloadState.ErrorOccur;
                    EvleviaLogger.Instance.Error(string.Format(SupportInfo.DownloadFailedWithError, _updateStatus, GetErrorString()));
                    NotifyChanges();
                    return;
                }

                // The update status of EVLEVIA update.
                switch (status)
                {
                    // Not needed for download.
                    case EvleviaUpdateStatus.NotNeeded :
                        {
                            // NotNeeded and IUpdateBundle return without changing _downloadState,
                            // so unless SetEvent moved it, the view keeps showing the in-progress
                            // panel.
                            return;
                        }
                    // Works with new DSA API (IUpdateManager + IUpdateBundle).
                    case EvleviaUpdateStatus.IUpdateBundle:
                    {
                        return;
                    }
                    // Works with the new EVLEVIA update (IUpdateManager2 + IUpdateBundle2).
                    case EvleviaUpdateStatus.IUpdateBundle2:
                        {
                            // The IUpdateBundle2 result moves straight to the success state here;
                            // event code 1 in SetEvent can do the same.
                            PrepareToInstall();
                            break;
                        }                        
                    default:
                        {
                            // An unrecognized status is reported as InternalError, and the status
                            // is set before logging so that GetErrorString describes that code.
                            _updateStatus = (int)UpdateCommandStatus.InternalError;
                            EvleviaLogger.Instance.Error(string.Format(SupportInfo.DownloadFailedWithError, _updateStatus, GetErrorString()));
                            _downloadState = DownloadState.ErrorOccur;
                            NotifyChanges();
                            break;
                        }
                }
            }
            catch (Exception e)
            {
                // Any exception from the download call or the state handling gets the same
                // InternalError reporting as an unknown status.
                _updateStatus = (int)UpdateCommandStatus.InternalError;
                _downloadState = DownloadState.ErrorOccur;
                NotifyChanges();
                EvleviaLogger.Instance.Error(e, string.Format(SupportInfo.DownloadFailedWithError, _updateStatus, GetErrorString()));
            }
        }

        #region Properties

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

        /// <summary>
        /// Setting either flag sets the other to its opposite and raises change events for both, so
        /// bindings to either one stay consistent.
        /// </summary>
        public bool UseCustomProductName
        {
            get { return _useCustomProductName; }
            set
            {
                _useCustomProductName = value;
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

        /// <summary>
        /// Public string "PoweredByString" that holds the string "Powered by" in the current language (or the default English)
        /// </summary>
        public string PoweredByString
        {
            get { return LocalizedMessages.GetMessage(MessagesId.PoweredBy); }
        }

        /// <summary>
        /// All three Show properties read the one shared _downloadState, so exactly one of them is
        /// true at a time; NotifyChanges refreshes them together.
        /// </summary>
        public bool ShowDownloadInProgress
        {
            get
            {
                return _downloadState == DownloadState.Downloading;
            }
        }

        public bool ShowProblemDuringDownload
        {
            get
            {
                return _downloadState == DownloadState.ErrorOccur;
            }
        }

        public bool ShowDownloadSuccessful
        {
            get
            {
                return _downloadState == DownloadState.FinishedSuccessfully;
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

        public BitmapImage WarningIcon
        {
            get { return _warningIcon; }
            set
            {
                _warningIcon = value;
                NotifyPropertyChanged("WarningIcon");
            }
        }

        /// <summary>
        /// Written from the download thread in StartDownload and from SetEvent, which sets it to
        /// the percentage it computes.
        /// </summary>
        public int ProgressBarValue
        {
            get { return _progressBarValue; }
            set
            {
                _progressBarValue = value;
                NotifyPropertyChanged("ProgressBarValue");
            }
        }

        /// <summary>
        /// Each get builds a new RelayCommand; it closes the window passed as the parameter and
        /// leaves the download thread and session untouched.
        /// </summary>
        public ICommand CancelDownloadCommand
        {
            get
            {
                return new RelayCommand<Window>(param =>
                {
                    // Setting DialogResult is only allowed on a window opened with ShowDialog,
                    // which is how LaunchProgressWindow opens it.
                    if (param != null)
                    {
                        // If is opened from tray icon, close the window and dispose not to refresh again.
                        param.DialogResult = true;
                        param.Close();
                    }
                });
            }
        }

        public ICommand LearnMoreCommand
        {
            get
            {
                return new RelayCommand<Window>(param =>
                {
                    // Shows the localized failure text with the raw status code and the meaning
                    // GetErrorString gives it.
                    MessageBoxView.Error(string.Format(Resources.DownloadFailedWithError, _updateStatus, GetErrorString()), false);
                });
            }
        }

        /// <summary>
        /// Maps the shared _updateStatus to resource text; for example, a status equal to
        /// RequestTimeout yields Resources.RequestTimeout, and any code not listed falls back to
        /// the InternalError text.
        /// </summary>
        private static string GetErrorString()
        {
            switch (_updateStatus)
            {
                case (int)UpdateCommandStatus.OK:
                    return Resources.OK;
                case (int)UpdateCommandStatus.InternalError:
                    return Resources.InternalError;
                case (int)UpdateCommandStatus.UnknownServiceOffering:
                    return Resources.UnknownServiceOffering;
                case (int)UpdateCommandStatus.ServiceRequestError:
                    return Resources.ServiceRequestError;
                case (int)UpdateCommandStatus.RequestTimeout:
                    return Resources.RequestTimeout;
                case (int)UpdateCommandStatus.ServiceInternalError:
                    return Resources.ServiceInternalError;
                case (int)UpdateCommandStatus.UpdateServiceBusy:
                    return Resources.UpdateServiceBusy;
                case (int)UpdateCommandStatus.UpdateServiceNotInstalled:
                    return Resources.UpdateServiceNotInstalled;
                case (int)UpdateCommandStatus.ServiceProxyLoadError:
                    return Resources.ServiceProxyLoadError;
                case (int)UpdateCommandStatus.BadParameter:
                    return Resources.BadParameter;
                case (int)UpdateCommandStatus.NoAdminRight:
                    return Resources.NoAdminRight;
                case (int)UpdateCommandStatus.SafeModeNotInstalled:
                    return Resources.SafeModeNotInstalled;
                case (int)UpdateCommandStatus.DownloadError:
                    return Resources.DownloadError;
                case (int)UpdateCommandStatus.InstallError:
                    return Resources.InstallError;
                
                default:
                    return Resources.InternalError;
            }
        }

        /// <summary>
        /// Same closing behaviour as CancelDownloadCommand.
        /// </summary>
        public ICommand OkAfterErrorCommand
        {
            get
            {
                return new RelayCommand<Window>(param =>
                {
                    if (param != null)
                    {
                        // If is opened from tray icon, close the window and dispose not to refresh again.
                        param.DialogResult = true;
                        param.Close();
                    }
                });
            }
        }

        public ICommand InstallCommand
        {
            get
            {
                return new RelayCommand<Window>(param =>
                {
                    try
                    {
                        // Resetting the last-update date is best effort: a failure is logged and
                        // installation still goes ahead.
                        try
                        {
                            // Installing process add to registry the current time
                            // it's a hack to make the app to show update available
                            ServiceManager.Common.ServiceManager serviceManager = new ServiceManager.Common.ServiceManager();
                            serviceManager.ZeroLastUpdateDate();
                        }
                        catch (Exception exception)
                        {
                            EvleviaLogger.Instance.Error(exception);
                        }

                        // Installs with the session handle saved by StartDownload; the window
                        // closes only on an OK result, and otherwise stays open and switches to
                        // the error panel.
                        _updateStatus = _updateUtils.InstallUpdate(_updateSessionId);

                        if (_updateStatus != UpdateUtilsConstants.EvleviaClientUpdateUtilsErrorOk)
                        {
                            _downloadState = DownloadState.ErrorOccur;
                            EvleviaLogger.Instance.Error(string.Format(SupportInfo.DownloadFailedWithError, _updateStatus, GetErrorString()));
                            NotifyChanges();
                        }

                        else
                        {
                            // If is opened from tray icon, close the window and dispose not to refresh again.
                            if (param != null)
                            {
                                param.DialogResult = true;
                                param.Close();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception during installation is reported as InternalError and shown
                        // through the error panel.
                        _updateStatus = (int)UpdateCommandStatus.InternalError;
                        _downloadState = DownloadState.ErrorOccur;
                        EvleviaLogger.Instance.Error(e, string.Format(SupportInfo.DownloadFailedWithError, _updateStatus, GetErrorString()));
                        NotifyChanges();
                    }
                });
            }
        }

        #endregion


        /// This function is a callback function that handles events from EVLEVIA_update and the Windows update Session.
        /// Note: can't throw exceptions, because the call back is invoked from an updateUtils function,
        /// and if it throws exaption - the whole operation has failed.
        /// see comment atop the declaration
        private int SetEvent(int eventCode, IntPtr statusInformation, uint dwFiles, IntPtr userData)
        {
            try
            {
                // Event code 2 carries progress, 1 means the download finished, and any other code
                // is treated as a download failure.
                if (eventCode == 2)
                {
                    // Get the download progress information and update the ProgressBar.
                    DownloadProgressInfo info = new DownloadProgressInfo();
                    Marshal.PtrToStructure(statusInformation, info);
                    // For example, currentBytes 512 and totalByes 2048 give 51200 / 2048 = 25
                    // percent.
                    ProgressBarValue = (int)((info.currentBytes * 100) / info.totalByes);
                }

                // Go to the "Congratulations" screen.
                else if (eventCode == 1)
                {
                    PrepareToInstall();
                    // PrepareToInstall sets the success state before the download thread is
                    // aborted.
                    AbortStartDownloadThread();
                }

                    // Something went wrong with the download.
                else
                {
                    _downloadState = DownloadState.ErrorOccur;
                    // DownloadError gives GetErrorString a specific message for this path.
                    _updateStatus = (int)UpdateCommandStatus.DownloadError;
                    NotifyChanges();
                }
            }
            catch (Exception exception)
            {
                // Show exceptions only to the log, no problem to continue with the download.
                EvleviaLogger.Instance.Error(exception);
            }

            // The result is 0 on every path, including after a logged exception.
            return 0;
        }

        #region Public Methods

        /// <summary>
        /// Runs on the UI thread. It either shows a new modal window or brings the open one
        /// forward. Invoke waits for ShowDialog to return; the lock is taken on the UI thread, so
        /// a launch there while the window is open re-enters it and only brings the window forward.
        /// </summary>
        public static void LaunchProgressWindow(bool launchedFromTray)
        {
            try
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    lock (SynchProgressWindowLaunch)
                    {
                        // A new window is built only when none is open; otherwise the code goes
                        // straight to FocusProgressWindow.
                        if (_progressView == null)
                        {
                            if (_progressViewModel == null)
                            {
                                // Created once and then reused, so its constructor, and the
                                // download it starts, runs only on the first launch.
                                _progressViewModel = new ProgressViewModel();
                            }

                            _progressView = new ProgressView
                            {
                                DataContext = _progressViewModel,
                                Owner = Application.Current.MainWindow
                            };
                            if (launchedFromTray)
                            {
                                _progressView.WindowStartupLocation = WindowStartupLocation.Manual;
                                // Places the window in the bottom-right corner of the work area;
                                // for example, a work-area bottom of 1040 and a height of 300 put
                                // its top at 740.
                                _progressView.Top = SystemParameters.WorkArea.Bottom - _progressView.Height;
                                _progressView.Left = SystemParameters.WorkArea.Right - _progressView.Width;
                            }
                            else
                            {
                                _progressView.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            }

                           //Handle closed event to dereference the window.
                            _progressView.Closed += CloseProgressWindow;
                            // Blocks this dispatcher call until the dialog closes; the Closed
                            // handler subscribed just above clears _progressView so the next
                            // launch builds a new window.
                            _progressView.ShowDialog();
                        }

                        FocusProgressWindow();
                    }
                }));
            }
            catch (Exception exception)
            {
                // Failures in the dispatcher call, including those from ShowDialog, are only
                // logged.
                EvleviaLogger.Instance.Error(exception);
            }  
        }

        public static void CloseProgressWindow(object sender, EventArgs eventArgs)
        {
           // Clears only the window reference; the view model and its download state stay as they
           // are.
           _progressView = null;             
        }

        /// <summary>
        /// True from the creation of the window until its Closed event.
        /// </summary>
        public static bool LaunchedWindowIsActive()
        {
            return _progressView != null;
        }

        public static void FocusProgressWindow()
        {
            // In case the progress view window is already launched, bring it to the top.
            if (_progressView != null)
            {
                _progressView.WindowState = WindowState.Normal;
                _progressView.Activate();
                // Turning Topmost on and then off raises the window above the others without
                // leaving it always on top.
                _progressView.Topmost = true;
                _progressView.Topmost = false;
                // Extra care for WinXP (for example popup not coming to top in this case).
                _progressView.Focus();
            }
        }

        #endregion

        /// <summary>
        /// Raised together because all three properties read the single _downloadState.
        /// </summary>
        private void NotifyChanges()
        {
            NotifyPropertyChanged("ShowDownloadInProgress");
            NotifyPropertyChanged("ShowDownloadSuccessful");
            NotifyPropertyChanged("ShowProblemDuringDownload");
        }

        /// <summary>
        /// Aborts the background download thread; any exception from Abort is logged and not
        /// rethrown.
        /// </summary>
        private static void AbortStartDownloadThread()
        {
            try
            {
                if (_startDownloadThread != null)
                {
                    _startDownloadThread.Abort();
                }
            }
            catch (Exception exception)
            {
                EvleviaLogger.Instance.Error(exception);
            }
        }

        private void PrepareToInstall()
        {
            // The state changes before the ZeroLastUpdateDate step, so the success panel appears
            // even if that step fails.
            _downloadState = DownloadState.FinishedSuccessfully;

            try
            {
                // Downloading process add to registry the current time
                // it's a hack to make the app to show update available
                ServiceManager.Common.ServiceManager serviceManager = new ServiceManager.Common.ServiceManager();
                serviceManager.ZeroLastUpdateDate();
            }
            catch (Exception exception)
            {
                EvleviaLogger.Instance.Error(exception);
            }

            NotifyChanges();
        }

        /// <summary>
        /// Download phases shown by the view: in progress, failed, or finished and ready to
        /// install.
        /// </summary>
        public enum DownloadState
        {
            Downloading,
            ErrorOccur,
            FinishedSuccessfully
        }
    }
}
