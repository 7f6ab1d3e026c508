/*
 * Acts as the view model behind the main window. It keeps one list of applet view models that
 * feeds both a rotating carousel (WrapCarousel reorders it by SortOrder) and a nine-per-page grid
 * (ListForGrid). It also handles ISV applet changes from two sources. A message watcher's add,
 * remove and update events are applied to the list on the UI dispatcher. A background worker
 * serves a per-user named pipe, accepts one client at a time, checks that the caller is an
 * administrator by impersonating it, and then runs the agreement, password and registration flow
 * on the UI thread before writing the status back. License dialogs, toolbar commands and login
 * state are handled here as well, and Dispose stops the worker and the watcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO.Pipes;
using System.Linq;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Intel.EVLEVIA.Common.Configuration;
using Intel.EVLEVIA.Common.Contracts;
using Intel.EVLEVIA.Common.UI;
using Intel.EVLEVIA.Common.UI.Controls;
using Intel.EVLEVIA.Common.UI.Properties;
using Intel.EVLEVIA.Common.UI.ViewModels;
using Intel.EVLEVIA.IsvSdk.Common;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.ThirdPartyApp.UI.ViewModel;
using Intel.EVLEVIA.UI.Views;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.UI.ViewModels
{
    /// <summary>
    /// Exported through MEF. The constructor starts the watcher and prepares the pipe worker, but
    /// the worker does not run until StartIsvListenerWorker is called.
    /// </summary>
    [Export]
    public class MainViewModel : ViewModelBase, IDisposable
    {
        #region Constantd & Fields

        /// <summary>
        /// Number of applets per grid page. Page n shows items n*9 through n*9+8, so page 2 shows
        /// indices 18 to 26.
        /// </summary>
        private const int pageSize = 9;
        /// <summary>
        /// SelectItemFromCommandLine looks for this argument and matches the argument after it
        /// against each applet's CommandLineIdentifier.
        /// </summary>
        private const string StartApplicationFlag = "-startapplication";
        /// <summary>
        /// Used for the password prompts in SettingsCommand and AuthenticateCommand. The login and
        /// logout events themselves are static on LoginService.
        /// </summary>
        private readonly LoginService _loginService;
        private List<AppUpViewModel> _appUps;
        private List<BottomAppViewModel> _bottomApps;
        /// <summary>
        /// Backing list for Applets. The ISV handlers change this list in place and then call
        /// SetApplets(_applets), which replaces it with a copy so that the new reference raises
        /// change notifications.
        /// </summary>
        private List<object> _applets;
        private string _authenticateText;
        private bool _carouselViewIsSelected;
        private string _greetings;
        private bool _gridViewIsSelected;
        private bool _isAuthenticated;
        private bool _isEmailConfigured;
        private bool _homeViewContentIsVisible = true;
        private object _selectedItemViewModel;
        private bool _summaryViewContentIsVisible;
        private bool _useCustomProductName;
        private bool _useIntelProductName;
        private BitmapImage _customLogo1;
        private bool _useCustomLogo;
        private BitmapImage _customLogo2;
        private bool _showGridPager;
        private bool _downloadMoreAppsIsVisible;
        private bool _showHomeSubContent;
        /// <summary>
        /// License text shown by ShowTermsAndConditions; it is chosen once in the constructor.
        /// </summary>
        private string _eula;
        /// <summary>
        /// These static fields are shared by every instance. They stop ShowTangoCreekLicense from
        /// opening a second dialog while one is already modal, and termsDialog keeps that open
        /// dialog so it can be activated.
        /// </summary>
        private static bool showingUpdate;
        private static TermsAndConditionsView termsDialog;
        /// <summary>
        /// Static guard that makes a nested ShowLicenses call return false while a license flow is
        /// already running.
        /// </summary>
        private static bool _showingLicenses;
        /// <summary>
        /// Runs IsvPipeWorkerOnDoWork. It is created in the constructor, started by
        /// StartIsvListenerWorker and cancelled in Dispose.
        /// </summary>
        private BackgroundWorker _isvListenerWorker;
        private MessageEventWatcherImpl _watcher;
        private readonly string _pipeName;

        /// <summary>
        /// Zero-based grid page index. Nothing clamps it, so the paging actions and the selection
        /// setter keep it in range.
        /// </summary>
        private int _currentPage;
        /// <summary>
        /// The topIndex from the previous WrapCarousel call, starting at 2. Comparing against it
        /// decides which way the carousel rotates.
        /// </summary>
        private int _lastTopIndex = 2;
        private string _windowDescription;
        private BitmapImage _welcomeImage;
        private bool _disposed;
        private bool _allowCarouselView = true;
        #endregion
        
        #region ctor

        /// <summary>
        /// Subscribes to the watcher and the static login events, loads welcome text and image, the
        /// license choice, logos, the product-name mode and the carousel setting, then builds the
        /// paging commands and the pipe name. Because the login events are static, this instance is
        /// referenced by LoginService from now on.
        /// </summary>
        public MainViewModel()
        {            
            _watcher = new MessageEventWatcherImpl();
            _watcher.EventArrived += WatcherEventArrived;
            _watcher.Start();
            CarouselViewIsSelected = true;
            GridViewIsSelected = false;
            _loginService = new LoginService();
            LoginService.LogInEvent += LoginServiceLogInEvent;
            LoginService.LogOutEvent += LoginServiceLogOutEvent;
            // The first two arguments are the formatted default description and heading. The
            // loaded data supplies the welcome text and image.
            var hybridData = HybridSettingsData.Load((string.Format(Resources.MainViewModel_windowDescription, ProductName)), LocalizedMessages.GetMessage(MessagesId.WinDescriptionProductHeading));
            WindowDescription = hybridData.WelcomeWindowText;
            WelcomeImage = hybridData.WelcomeWindowImage;
            bool useDefaultLicense;
            var ui_data = UiSettingsData.Load(out useDefaultLicense);
            // Custom license text is used only when the settings are not defaults and the text is
            // not blank after trimming. Otherwise the localized license text is used.
            _eula = !useDefaultLicense && !StringUtils.IsTrimmedStringNullOrEmpty(ui_data.LicenseAgreement)
                        ? ui_data.LicenseAgreement
                        : LocalizedMessages.GetMessage(MessagesId.LicenseText);

            UseCustomLogo = GlobalApplicationInfo.LeftLogoExists;
            CustomLogo1 = GlobalApplicationInfo.CustomLogoLeft as BitmapImage;
            CustomLogo2 = GlobalApplicationInfo.CustomLogoRight as BitmapImage;

            // Both names are normalized with ToLowerReplaceCopyrights before comparing. Any
            // difference switches to the custom name, and the setter also sets UseIntelProductName
            // to the opposite value.
            UseCustomProductName = StringUtils.ToLowerReplaceCopyrights(ProductName) !=
                                   StringUtils.ToLowerReplaceCopyrights(LocalizedMessages.GetMessage(MessagesId.ProductName));
            // bufValue is false, so both conditional expressions yield false and the two flags
            // start hidden whatever useDefaultLicense is.
            bool bufValue = false;
            ShowHomeSubContent = !useDefaultLicense ? bufValue : false;
            DownloadMoreAppsIsVisible = !useDefaultLicense ? bufValue : false;

            MoveToNextPageCommand = new RelayCommand(MoveToNextPageAction);
            MoveToPrevPageCommand = new RelayCommand(MoveToPrevPageAction);
            AllowCarouselView = !HybridCommonSettingData.Load().HideCarousel;
            // IsUserLocalAdmin has no backing field. Raising the change makes bindings read
            // WindowsUtils.IsUserAdmin again.
            NotifyPropertyChanged("IsUserLocalAdmin");
            _pipeName = "RalreVanIsvNamedPipe" + WindowsUtils.GetCurrentLoggedInUser().Replace('\\', '_');
            _isvListenerWorker = new BackgroundWorker();
            _isvListenerWorker.DoWork += IsvPipeWorkerOnDoWork;
            // Without this setting, CancelAsync in Dispose would throw instead of setting
            // CancellationPending, which the DoWork loop checks.
            _isvListenerWorker.WorkerSupportsCancellation = true;
        } 

        #endregion

        #region Propeties

        /// <summary>
        /// Only messages whose ApplicationId equals the UI GUID are handled. Dispatcher.Invoke
        /// blocks until the UI thread has changed _applets, because bound properties are raised
        /// from there. The pager flag is set for every such message, including unhandled event ids,
        /// but its getter still hides the pager unless there are more than nine applets.
        /// </summary>
        private void WatcherEventArrived(EvleviaMessage alert)
        {
            if (alert.ApplicationId == GlobalApplicationInfo.EvleviaUiGuid)
            {
                switch ((MessagesId)alert.EventId)
                {
                    case MessagesId.IsvAppAddEvent:
                        Application.Current.Dispatcher.Invoke(AddUpdatedIsvApplets);
                        break;
                    case MessagesId.IsvAppRemoveEvent:
                        Application.Current.Dispatcher.Invoke((Action)(() => RemoveUpdatedIsvApplets(alert.Message)));
                        break;
                    case MessagesId.IsvAppUpdateEvent:
                        Application.Current.Dispatcher.Invoke((Action)(() => UpdateRegisteredIsvApplets(alert.Message, false)));
                        break;
                }
                ShowGridPager = true;
            }
        }
        /// <summary>
        /// BackgroundWorker.RunWorkerAsync throws InvalidOperationException if the worker is
        /// already busy, so this should run once.
        /// </summary>
        internal void StartIsvListenerWorker()
        {
            _isvListenerWorker.RunWorkerAsync();
        }
        /// <summary>
        /// Each pass serves exactly one pipe client. Any exception is logged as a warning and the
        /// loop continues. Cancellation is checked only between clients, because HandleIsvClient
        /// blocks in WaitForConnection.
        /// </summary>
        private void IsvPipeWorkerOnDoWork(object sender, DoWorkEventArgs doWorkEventArgs)
        {
            var worker = sender as BackgroundWorker;
            if (worker == null)
            {
                return;
            }

            while (!worker.CancellationPending)
            {
                try
                {
                    HandleIsvClient();
                }
                catch (Exception ex)
                {
                    EvleviaLogger.Instance.Warning(ex);
                }
            }
        }
        /// <summary>
        /// Creates a new pipe instance for each client and waits for a connection. It reads three
        /// values, impersonates the client to require administrator rights, runs the request on the
        /// UI thread, and writes the result back.
        /// </summary>
        private void HandleIsvClient()
        {
            // The rule below grants this group read/write only; the right to create pipe instances
            // stays with this process's user, so no other user can serve this pipe.
            // Administrator rights are checked for each request after connecting, not by this ACL.
            const string AuthenticatedUsers = "S-1-5-32-545";

            var pSecurity = new PipeSecurity();
            PipeAccessRule aceRule = new PipeAccessRule(
                new SecurityIdentifier(AuthenticatedUsers),
                PipeAccessRights.ReadWrite,
                AccessControlType.Allow);
            pSecurity.AddAccessRule(aceRule);
            // The current user gets full control over the pipe, in addition to the read/write rule
            // above.
            pSecurity.AddAccessRule(new PipeAccessRule(WindowsIdentity.GetCurrent().User, PipeAccessRights.FullControl, AccessControlType.Allow));

            // Allows up to 10 server instances, message transmission mode, synchronous I/O, and
            // 1024-byte input and output buffers.
            var server = new NamedPipeServerStream(_pipeName, PipeDirection.InOut, 10, PipeTransmissionMode.Message, PipeOptions.None, 1024, 1024, pSecurity);
            server.WaitForConnection();
              
            using (var io = new StreamReaderAndWriter(server))
            {
                // Becomes args[0], args[1] and args[2] in NewIsvApplicationRequest: the
                // application name, the signing company and the data passed to registration.
                var args = io.Read(3);
                string registrationInfo = null;
                var status = IsvStatus.IsvFailed;
                try
                {
                    // RunAsClient runs IsClientAdmin under the client's identity, so
                    // WindowsIdentity.GetCurrent inside it is the caller. Any exception, not only
                    // the administrator check, answers IsvPermissionDenied.
                    server.RunAsClient(IsClientAdmin);
                }
                catch (Exception)
                {
                    io.Write(IsvStatus.IsvPermissionDenied.ToString());
                    return;
                }
                
                // Invoke blocks this worker thread until the request, including its modal dialogs,
                // finishes. That guarantees status and registrationInfo are assigned before the
                // reply is written.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    status = NewIsvApplicationRequest(args, out registrationInfo);
                });
                // The reply is the status name followed by the registration info. That info stays
                // empty unless RegisterIsvApplication set it.
                io.Write(status.ToString(), registrationInfo);
            }
        }
        /// <summary>
        /// Signals a non-administrator by throwing. It is meant to run inside RunAsClient, where
        /// the current identity is the pipe client.
        /// </summary>
        void IsClientAdmin()
        {
            WindowsIdentity identity = System.Security.Principal.WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);

            if (!principal.IsInRole(WindowsBuiltInRole.Administrator))
            {
                throw new UnauthorizedAccessException();
            }
        }
        public BitmapImage CustomLogo1
        {
            get { return _customLogo1; }
            set
            {
                _customLogo1 = value;
                NotifyPropertyChanged("CustomLogo1");
            }
        }
        /// <summary>
        /// Modal. Returns true only when DialogResult is true; a window closed without a result
        /// counts as declined.
        /// </summary>
        public bool ShowTermsAndConditions()
        {
            var termsAndConditions = new TermsAndConditionsView
            {
                DataContext = new TermsAndConditionsViewModel(_eula),
                Owner = Application.Current.MainWindow
            };

            termsAndConditions.ShowDialog();

            if ((termsAndConditions.DialogResult != null) && termsAndConditions.DialogResult.Value)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null when a dialog is already open (that dialog is activated instead) or when it
        /// closes without a result. On accept, it saves NotifyOnSoftwreUpdate and returns it, so
        /// accepting with that option false stores and returns false. On decline, it returns false
        /// without saving.
        /// </summary>
        public bool? ShowTangoCreekLicense()
        {
            if (showingUpdate)
            {
                termsDialog.Activate();
                return null;
            }
            
            var tangoViewModel = new TangoCreekTermsAndConditionsViewModel();
            termsDialog = new TermsAndConditionsView
            {
                DataContext = tangoViewModel,
                Owner = Application.Current.MainWindow
            };

            // ShowDialog blocks, so any call that arrives while the dialog is up sees
            // showingUpdate true.
            showingUpdate = true;
            termsDialog.ShowDialog();
            showingUpdate = false;
            
            if ((termsDialog.DialogResult == null))
            {
                return null;
            }
            
            if (termsDialog.DialogResult.Value)
            {
                AllUsersGuiData.Instance.TangoCreekLicenseAccepted = tangoViewModel.NotifyOnSoftwreUpdate;
                AllUsersGuiData.Instance.Save();
                return tangoViewModel.NotifyOnSoftwreUpdate;
            }

            return false;            
        }

        /// <summary>
        /// Returns true at once if the licenses were already shown in this run, and false during a
        /// flow already in progress. The main license appears only if it was never accepted;
        /// declining it or any exception shuts the app down with 500 and returns false.
        /// </summary>
        internal bool ShowLicenses()
        {
            if (App.LicenseWasShown)
            {
                return true;
            }

            if (ViewModels.MainViewModel._showingLicenses)
            {
                return false;
            }

            _showingLicenses = true;

            if (!AllUsersGuiData.Instance.LicenseAccepted)
            {
                try
                {
                    if (!ShowTermsAndConditions())
                    {
                        if (Application.Current != null && Application.Current.MainWindow != null)
                        {
                            var mainWindow = Application.Current.MainWindow as MainWindow;
                            mainWindow.ShutDownApp(500);
                        }
                        return false;
                    }

                    AllUsersGuiData.Instance.LicenseAccepted = true;
                    AllUsersGuiData.Instance.Save();
                }
                catch (Exception)
                {
                    var mainWindow = Application.Current.MainWindow as MainWindow;
                    ViewModels.MainViewModel._showingLicenses = false;
                    mainWindow.ShutDownApp(500);
                    return false;
                }
            }

            // The second license is offered only if it has never been answered; its result is not
            // used here.
            if (!AllUsersGuiData.Instance.TangoCreekLicenseAccepted.HasValue)
            {
                ShowTangoCreekLicense();
            }
            
            // Later calls return true immediately because of this flag.
            App.LicenseWasShown = true;
            ViewModels.MainViewModel._showingLicenses = false;
            return true;
        }

        public bool OpenConfigurationSettings { get; set; }

        /// <summary>
        /// Shows a two-button prompt. Its check box is bound to DetailsViewModel.NeverRemindMe on a
        /// new UnConfiguredPopUpViewModel, and the callback receives the dialog result.
        /// </summary>
        public void ShowUnconfigureEvleviaPopup(Action<bool?> callback)
        {
            string messageBoxText = string.Format(LocalizedMessages.GetMessage(MessagesId.UnconfiguredPageMainText), ProductName);
            string caption = string.Format(LocalizedMessages.GetMessage(MessagesId.UnconfiguredPageSecondaryText), ProductName);

            UnConfiguredPopUpViewModel buf = new UnConfiguredPopUpViewModel();
            var binding = new Binding("DetailsViewModel.NeverRemindMe");

            MessageBoxView.ShowMsg(messageBoxText, caption, MessageBoxType.OkCancel, true, binding, buf, callback, true,
                new MessageBoxButtonDefinition(LocalizedMessages.GetMessage(MessagesId.UnconfiguredPageBtn2), MessageBoxView.CloseConfirmCommand, true),
                new MessageBoxButtonDefinition(LocalizedMessages.GetMessage(MessagesId.UnconfiguredPageBtn1), MessageBoxView.CancelCommand, false));
        }

        /// <summary>
        /// Defaults to true. The stored ShowUnconfigurePopup value applies only when the settings
        /// file exists, loads, and is not a default configuration.
        /// </summary>
        public bool IsShowUnconfigurePopup()
        {
            if (CommonUiSettingsData.FileExists)
            {
                bool useDefaultConfig;
                var cuid = CommonUiSettingsData.Load(out useDefaultConfig);
                if (cuid != null && useDefaultConfig == false)
                {
                    return cuid.ShowUnconfigurePopup;
                }
            }

            return true;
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

        public bool DownloadMoreAppsIsVisible
        {
            get { return _downloadMoreAppsIsVisible; }
            set
            {
                _downloadMoreAppsIsVisible = value;
                NotifyPropertyChanged("DownloadMoreAppsIsVisible");
            }
        }

        /// <summary>
        /// Paired with UseIntelProductName. Each setter stores the opposite value in the other
        /// field and raises both notifications, so the two always differ.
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

        public bool HomeViewContentIsVisible
        {
            get { return _homeViewContentIsVisible; }
            set
            {
                _homeViewContentIsVisible = value;
                NotifyPropertyChanged("HomeViewContentIsVisible");
            }
        }

        public bool SummaryViewContentIsVisible
        {
            get { return _summaryViewContentIsVisible; }
            set
            {
                _summaryViewContentIsVisible = value;
                NotifyPropertyChanged("SummaryViewContentIsVisible");
            }
        }

        public bool ShowHomeSubContent
        {
            get { return _showHomeSubContent; }
            set
            {
                _showHomeSubContent = value;
                NotifyPropertyChanged("ShowHomeSubContent");
            }
        }

        public Action<object> OnAutorotateCarousel { get; set; }

        public bool AllowCarouselView
        {
            get { return _allowCarouselView; }
            set
            {
                _allowCarouselView = value;
                NotifyPropertyChanged("AllowCarouselView");
            }
        }

        #region Carousel and Grid View

        /// <summary>
        /// The two view flags are set independently here. The select commands keep them mutually
        /// exclusive.
        /// </summary>
        public bool CarouselViewIsSelected
        {
            get { return _carouselViewIsSelected; }
            set
            {
                _carouselViewIsSelected = value;
                NotifyPropertyChanged("CarouselViewIsSelected");
            }
        }

        public bool GridViewIsSelected
        {
            get { return _gridViewIsSelected; }
            set
            {
                _gridViewIsSelected = value;
                NotifyPropertyChanged("GridViewIsSelected");
            }
        }

        /// <summary>
        /// A new command is created on every read. Choosing the carousel also hides the grid pager.
        /// </summary>
        public ICommand SelectCarouselViewCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    CarouselViewIsSelected = true;
                    GridViewIsSelected = false;
                    ShowGridPager = false;
                });
            }
        }

        public ICommand SelectGridViewCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    SetGridView();
                });
            }
        }

        /// <summary>
        /// Evaluated on each read, with no caching.
        /// </summary>
        public bool IsUserLocalAdmin
        {
            get
            {
                return WindowsUtils.IsUserAdmin();
            }
        }

        private void SetGridView()
        {
            CarouselViewIsSelected = false;
            GridViewIsSelected = true;
            ShowGridPager = true;
        }

        /// <summary>
        /// Setting it raises ListForGrid as well, so the grid page is rebuilt whenever the list
        /// changes.
        /// </summary>
        public List<object> Applets
        {
            get
            {
                return _applets;
            }
            private set
            {
                _applets = value;
                NotifyPropertyChanged("Applets");
                NotifyPropertyChanged("ListForGrid");
            }
        }

        /// <summary>
        /// Copies the sequence into a new list, so the caller's list is not held. Passing _applets
        /// itself is how the ISV handlers force a notification.
        /// </summary>
        public void SetApplets(IEnumerable<object> applets)
        {
            Applets = new List<object>(applets);
        }

        #region Paging

        /// <summary>
        /// Preth page number in offset
        /// </summary>
        public int CurrentPage
        {
            get { return _currentPage; }
            set
            {
                _currentPage = value;
                NotifyPropertyChanged("CurrentPage");
                NotifyPropertyChanged("ListForGrid");
            }
        }

        /// <summary>
        /// Page items. Only part for items list
        /// </summary>
        public List<object> ListForGrid
        {
            // Builds a new list on each read and returns null when there are no applets. With 20
            // applets, page 2 gives Skip(18).Take(9), which is 2 items.
            get
            {
                return Applets == null ? null : Applets.Skip(CurrentPage * pageSize).Take(pageSize).ToList();
            }
        }

        public RelayCommand MoveToNextPageCommand { get; set; }
        /// <summary>
        /// With 20 applets: page 0 checks 9 &lt; 20 and moves to page 1; page 1 checks 18 &lt; 20
        /// and moves to page 2; page 2 checks 27 &lt; 20 and stays. Requires Applets to be
        /// non-null.
        /// </summary>
        private void MoveToNextPageAction(object parameter)
        {
            // Forward paging stops at the page that holds the last applet.
            if ((CurrentPage + 1) * pageSize < Applets.Count)
            {
                CurrentPage++;
            }
            // Raised even when the page did not change, so the grid reads its items again.
            NotifyPropertyChanged("ListForGrid");
        }

        public RelayCommand MoveToPrevPageCommand { get; set; }
        private void MoveToPrevPageAction(object parameter)
        {
            // Page 0 is the lower bound, so going back from the first page does nothing.
            if (CurrentPage > 0)
            {
                CurrentPage--;
            }
            NotifyPropertyChanged("ListForGrid");
        }
        #endregion
        #endregion

        /// <summary>
        /// Every set first clears the indicators on all applets. A non-null value switches to the
        /// summary view, highlights the item, and moves the grid to its page. The value is cast to
        /// ApplicationViewModelBase, and null leaves the view visibility as it was.
        /// </summary>
        public object SelectedItemViewModel
        {
            get
            {
                return _selectedItemViewModel;
            }
            set
            {
                UnSelectApplets();
                _selectedItemViewModel = value;
                if (value != null)
                {
                    HomeViewContentIsVisible = false;
                    SummaryViewContentIsVisible = true;
                    var bufItem = SelectedItemViewModel as ApplicationViewModelBase;
                    bufItem.SelectedItemIndicatorOpacity = 1;
                    bufItem.NonSelectedItemIndicatorOpacity = 0;
                    //set page number for same items, that stay on page
                    int sortOrder = Applets.IndexOf(bufItem);
                    // Integer division picks the page; for example, index 13 gives 13 / 9 = 1, the
                    // second page.
                    CurrentPage = sortOrder / pageSize;
                }
                
                NotifyPropertyChanged("SelectedItemViewModel");
            }
        }

        /// <summary>
        /// Each set recomputes AuthenticateText, so the login button text follows the state.
        /// </summary>
        public bool IsAuthenticated
        {
            get
            {
                return _isAuthenticated;
            }
            set
            {
                _isAuthenticated = value;
                NotifyPropertyChanged("IsAuthenticated");
                AuthenticateText = CalcAuthText();
            }
        }

        public string AuthenticateText
        {
            get
            {
                return _authenticateText;
            }
            set
            {
                _authenticateText = value;
                NotifyPropertyChanged("AuthenticateText");
            }
        }

        public bool IsEmailConfigured
        {
            get
            {
                return _isEmailConfigured;
            }
            set
            {
                _isEmailConfigured = value;
                NotifyPropertyChanged("IsEmailConfigured");
            }
        }

        public string Greetings
        {
            get
            {
                return _greetings;
            }
            set
            {
                _greetings = value;
                NotifyPropertyChanged("Greetings");
            }
        }

        /// <summary>
        /// Returns to the home view. Clearing the selection also clears every applet's indicators.
        /// </summary>
        public ICommand HomeCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    HomeViewContentIsVisible = true;
                    SummaryViewContentIsVisible = false;
                    SelectedItemViewModel = null;
                });
            }
        }

        public ICommand AlertCenterCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    var dialogViewModel = new AlertCenterViewModel(string.Empty);
                    var alertCenterDialog = new AlertCenterView
                    {
                        DataContext = dialogViewModel,
                        Owner = Application.Current.MainWindow
                    };
                    alertCenterDialog.ShowDialog();
                });
            }
        }

        /// <summary>
        /// Opens settings when the service is not configured, or when the password prompt succeeds;
        /// otherwise nothing happens. The returned password is not used.
        /// </summary>
        public ICommand SettingsCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    System.Security.SecureString ss;
                    if (!LoginService.CheckServiceConfigured() || _loginService.GetPassword(out ss))
                    {
                        var dialogViewModel = new ApplicationSettingsViewModel();
                        var settingsDialog = new ApplicationSettingsView
                        {
                            DataContext = dialogViewModel,
                            Owner = Application.Current.MainWindow
                        };


                        settingsDialog.ShowDialog();
                    }
                });
            }
        }

        public ICommand AboutCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    var dialogViewModel = new AboutViewModel(UseCustomProductName);
                    var aboutDialog = new AboutView
                    {
                        DataContext = dialogViewModel,
                        Owner = Application.Current.MainWindow
                    };
                    aboutDialog.ShowDialog();
                });
            }
        }

        /// <summary>
        /// Unless the second license has been accepted with true, it is shown first. Only a true
        /// result continues, so null (closed, or already open) and false both stop before the
        /// update window.
        /// </summary>
        public ICommand UpdateCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    
                    if (!AllUsersGuiData.Instance.TangoCreekLicenseAccepted.HasValue || !AllUsersGuiData.Instance.TangoCreekLicenseAccepted.Value)
                    {
                        var tangoCreekResult = ShowTangoCreekLicense();
                        if (!tangoCreekResult.HasValue || !tangoCreekResult.Value)
                        {
                            return;
                        }
                    }

                    UpdateViewModel.LaunchUpdateWindow();
                });
            }
        }

        public ICommand HelpCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    var dialogViewModel = new HelpViewModel();
                    var helpDialog = new HelpView
                        {
                            DataContext = dialogViewModel,
                            Owner = Application.Current.MainWindow
                        };
                    helpDialog.ShowDialog();                    
                });
            }
        }

        /// <summary>
        /// Toggles the login state. IsAuthenticated is not set here but by the LoginService events.
        /// A failed login sends the user to the configure-or-set-password flow.
        /// </summary>
        public ICommand AuthenticateCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    if (IsAuthenticated)
                    {
                        _loginService.LogOut();
                    }
                    else
                    {
                        if (!_loginService.LogIn())
                        {
                            var service = new Services.ApplicationSettings();
                            service.CheckConfiguredAndDirectToSetPasswordDialog();
                        }
                    }
                });
            }
        }

        public List<AppUpViewModel> AppUps
        {
            get
            {
                return _appUps;
            }
            private set
            {
                _appUps = value;
                NotifyPropertyChanged("AppUps");
            }
        }

        /// <summary>
        /// Unlike SetApplets and SetBottomApps, this stores the caller's list reference without
        /// copying it.
        /// </summary>
        public void SetAppUps(List<AppUpViewModel> appUps)
        {
            AppUps = appUps;
        }

        public List<BottomAppViewModel> BottomApps
        {
            get
            {
                return _bottomApps;
            }
            private set
            {
                _bottomApps = value;
                NotifyPropertyChanged("BottomApps");
            }
        }

        public void SetBottomApps(IEnumerable<BottomAppViewModel> bottomApps)
        {
            BottomApps = new List<BottomAppViewModel>(bottomApps);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Handlers for the static LoginService events subscribed in the constructor.
        /// </summary>
        private void LoginServiceLogOutEvent(object sender, EventArgs e)
        {
            IsAuthenticated = false;
        }

        private void LoginServiceLogInEvent(object sender, EventArgs e)
        {
            IsAuthenticated = true;
        }

        #endregion

        #region Events & Notification

        /// <summary>
        /// Always switches to the summary view. Only a different item is selected and passed to
        /// OnAutorotateCarousel, which must be assigned by then because it is called without a null
        /// check.
        /// </summary>
        public void OnItemSelected(object selectedItem)
        {
            HomeViewContentIsVisible = false;
            SummaryViewContentIsVisible = true;
            if (SelectedItemViewModel != selectedItem)
            {
                SelectedItemViewModel = selectedItem;
                OnAutorotateCarousel(SelectedItemViewModel);
            }
        }
        /// <summary>
        /// Order list in caousel by SortOrder item param
        /// </summary>
        /// <param name="topIndex"></param>
        public void WrapCarousel(int topIndex)
        {
            // Assumes the SortOrder values are 0 to Count-1. A larger topIndex shifts every order
            // down, wrapping 0 to Count-1; an equal or smaller one shifts up, wrapping Count-1 to
            // 0. For example, orders 0,1,2,3 with topIndex 3 after 2 become 3,0,1,2, so after
            // sorting the item that was second comes first.
            if (topIndex > _lastTopIndex)
            {
                foreach (ApplicationViewModelBase item in Applets)
                {
                    if ((item.SortOrder - 1) < 0)
                    {
                        item.SortOrder = Applets.Count() - 1;
                    }
                    else
                    {
                        item.SortOrder = item.SortOrder - 1;
                    }
                }
            }
            else
            {
                foreach (ApplicationViewModelBase item in Applets)
                {
                    if (item.SortOrder + 1 > Applets.Count() - 1)
                    {
                        item.SortOrder = 0;
                    }
                    else
                    {
                        item.SortOrder = item.SortOrder + 1;
                    }
                }
            }
            // Assigning a new sorted list raises Applets and ListForGrid. Storing topIndex makes
            // it the reference point for the next call.
            Applets = Applets.OrderBy(a => (a as ApplicationViewModelBase).SortOrder).ToList();
            _lastTopIndex = topIndex;
        }

        /// <summary>
        /// Resets the indicator opacities on every applet. Requires Applets to be non-null.
        /// </summary>
        private void UnSelectApplets()
        {
            foreach (ApplicationViewModelBase item in Applets)
            {
                item.SelectedItemIndicatorOpacity = 0;
                item.NonSelectedItemIndicatorOpacity = 1;
            }
        }
        #endregion

        public void LoadConfiguration()
        {
            AuthenticateText = CalcAuthText();
        }

        /// <summary>
        /// Returns null when the service is configured and the password is empty, the logout text
        /// when authenticated, and the login text otherwise. A ManagementException with NotFound is
        /// logged and the login text is returned; other ManagementExceptions are rethrown.
        /// </summary>
        private string CalcAuthText()
        {
            var text = Resources.MainViewModel_Login;
            try
            {
                if (LoginService.CheckServiceConfigured() && LoginService.CheckEmptyPassword())
                {
                    text = null;
                    return text;
                }

                if (IsAuthenticated)
                {
                    text = Resources.MainViewModel_Logout;
                }
            }
            catch (System.Management.ManagementException ex)
            {
                if (ex.ErrorCode == System.Management.ManagementStatus.NotFound)
                {
                    EvleviaLogger.Instance.Error(ex, SupportInfo.LoadConfigurationError);
                }
                else
                {
                    throw;
                }
            }
            return text;
        }

        public string WindowDescription
        {
            get
            {
                return _windowDescription;
            }
            set
            {
                _windowDescription = value;
                NotifyPropertyChanged("WindowDescription");
            }
        }

        public BitmapImage WelcomeImage
        {
            get
            {
                return _welcomeImage;
            }
            set
            {
                _welcomeImage = value;
                NotifyPropertyChanged("WelcomeImage");
            }
        }

        public string PoweredByString
        {
            get
            {
                return LocalizedMessages.GetMessage(MessagesId.PoweredBy);
            }
        }

        /// <summary>
        /// Shown only when the stored flag is set and there are more than nine applets: 9 applets
        /// hide it, 10 show it. Only the setter raises the notification, so a change in the applet
        /// count alone does not refresh it.
        /// </summary>
        public bool ShowGridPager
        {
            get
            {
                return _showGridPager && Applets.Count > pageSize;
            }
            set
            {
                _showGridPager = value;
                NotifyPropertyChanged("ShowGridPager");
            }
        }

        /// <summary>
        /// Handles only the first "-startapplication" that has an argument after it; a flag in the
        /// last position is skipped. An empty argument after it ends the search. For example,
        /// {"-startapplication", "x"} selects the applet whose identifier equals "x".
        /// </summary>
        public void SelectItemFromCommandLine(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                if (!args[i].Equals(StartApplicationFlag) || i + 1 >= args.Length)
                {
                    continue;
                }
                var appCommand = args[i + 1];
                if (String.IsNullOrEmpty(appCommand))
                {
                    return;
                }

                var applet = Applets.Find(a => appCommand.Equals((a as ApplicationViewModelBase).Application.CommandLineIdentifier));
                if (applet != null)
                {
                    OnItemSelected(applet);
                }
                return;
            }
        } 

        /// <summary>
        /// Fewer than three arguments gives IsvParamMissing. Otherwise it restores the main window,
        /// asks the user to accept the application, gets the password (prompting to set one if
        /// needed), and registers args[2].
        /// </summary>
        public IsvStatus NewIsvApplicationRequest(string[] args, out string registrationInfo)
        {
            bool? userAcceptAgreement = false;
            registrationInfo = string.Empty;

            //verifying pipe params
            if ((args == null) || (args.Length < 3))
            {
                return IsvStatus.IsvParamMissing;
            }

            var main = Application.Current.MainWindow as MainWindow;
            if(main != null)
                main.RestoreFromSysTray();


            //Async requect to show window from isv

            var loginService = new LoginService();
            var appSettingsManager = new Services.ApplicationSettings();

            //Show aggrimnet window, and wait for answer
            ShowIsvAgreement((agreementResponse) => { userAcceptAgreement = agreementResponse;},
                                                            args[0],
                                                            args[1]);

            // The answer is read as soon as ShowIsvAgreement returns, so only a callback made
            // before then counts. Without one, the value stays false and the request is treated as
            // declined.
            if ((userAcceptAgreement != null) && userAcceptAgreement.Value)
            {
                //check for password
                SecureString ss;
                // Tries the stored password first. If that fails, it runs the configure or
                // set-password flow and tries once more; success registers the application with
                // that password.
                if (loginService.GetPassword(out ss) || (appSettingsManager.CheckConfiguredAndDirectToSetPasswordDialog() && loginService.GetPassword(out ss)))
                {
                    var serviceManager = new ServiceManager.Common.ServiceManager();
                    return serviceManager.RegisterIsvApplication(ss,
                        args[2],
                        out registrationInfo);
                }
                // Without a password, a configured service gives IsvEvleviaPasswordNotSet and an
                // unconfigured one gives PasswordNotConfigure.
                return LoginService.CheckServiceConfigured() ? IsvStatus.IsvEvleviaPasswordNotSet : IsvStatus.PasswordNotConfigure;
            }
            return IsvStatus.IsvUserDecliendEula;
        }

        #region Add\Remove\Update IsvApplet

        /// <summary>
        /// Reloads the ISV data and finds the applet by GUID; a malformed GUID string throws and is
        /// logged. If the app is gone from the data, its applet is removed. If it is still valid, a
        /// new view model is appended or replaces the old one; an invalid app leaves the list
        /// unchanged. The event handler passes false for isPreBundle.
        /// </summary>
        private void UpdateRegisteredIsvApplets(string guid, bool isPreBundle)  //when uninstall evlevia or isv
        {

            try
            {
                var isvAppsData = AppletsManager.GetIsvApplicationsData();
                if (isvAppsData != null && _applets != null)
                {
                    var indexInApplets = _applets.FindIndex(tmpApp => tmpApp is ApplicationViewModelBase && (tmpApp as ApplicationViewModelBase).Guid == new Guid(guid));
                    var isvApp = isvAppsData.FirstOrDefault(tmpApp => tmpApp != null && tmpApp.Guid == new Guid(guid));
 
                    if (isvApp == null)
                    {
                        if (indexInApplets != -1)
                        {
                            _applets.RemoveAt(indexInApplets);
                            SetApplets(_applets);
                        }
                        return;
                    }

                    if (indexInApplets != -1)
                    {
                        // Keeps the existing name and large image when replacing a pre-bundled
                        // entry.
                        if (isPreBundle)
                        {
                            isvApp.ApplicationName = (_applets[indexInApplets] as ApplicationViewModelBase).Application.ApplicationName;
                            isvApp.LargeImage = (_applets[indexInApplets] as ApplicationViewModelBase).Application.LargeImage;
                        }
                    }

                    if (AppletsManager.ValidateApp(isvApp))
                    {
                        var newFileAppletVm = AppletsManager.CreateNewAppletViewModel(isvApp);
                        if (indexInApplets == -1)
                        {
                            _applets.Add(newFileAppletVm);
                            // Clicks on the new applet are routed to OnItemSelected.
                            newFileAppletVm.ItemSelected = OnItemSelected;
                            SetApplets(_applets);
                        }
                        else
                        {
                            // Checked before replacing, because the old reference is lost once the
                            // slot is overwritten.
                            var isVmSelected = SelectedItemViewModel == _applets[indexInApplets];
                            _applets[indexInApplets] = newFileAppletVm;
                            (_applets[indexInApplets] as ApplicationViewModelBase).ItemSelected = OnItemSelected;

                            //if updated applet is active
                            if (isVmSelected)
                            {
                                // SelectedItemViewModel still holds the old object, so
                                // OnItemSelected sees a different item and selects the new one,
                                // which also recalculates the page and rotates the carousel.
                                OnItemSelected(Applets.FirstOrDefault(tmpApp => tmpApp is ApplicationViewModelBase && (tmpApp as ApplicationViewModelBase).Guid == new Guid(guid)));
                            }

                            SetApplets(_applets);
                            
                        }
                    }
                 }
            }
            catch (Exception e)
            {
                EvleviaLogger.Instance.Error(e, SupportInfo.LoadingAppsFails);
            }

        }
        /// <summary>
        /// Removes the applet whose GUID came with the message. If it was selected, the previous
        /// neighbour is selected instead, or the last applet when index 0 was removed: removing
        /// index 3 selects the new Applets[2]. The loaded ISV data serves only as a non-null check
        /// before removing.
        /// </summary>
        private void RemoveUpdatedIsvApplets(string guid)
        {
            try
            {
                var isvAppsData = AppletsManager.GetIsvApplicationsData();
                if (isvAppsData != null && _applets != null)
                {
                    if (!String.IsNullOrEmpty(guid))
                    {
                        var indexInApplets = _applets.FindIndex(tmpApp => tmpApp is ApplicationViewModelBase && (tmpApp as ApplicationViewModelBase).Guid == new Guid(guid));
                        var isItemSelected = SelectedItemViewModel == _applets[indexInApplets];

                        _applets.RemoveAt(indexInApplets);
                        SetApplets(_applets);
                        if(isItemSelected)
                        {
                            OnItemSelected(indexInApplets > 0 ? Applets[indexInApplets - 1] : Applets.LastOrDefault());
                        }

                        var mainWindow = Application.Current.MainWindow as MainWindow;
                        if (mainWindow != null)
                        {
                            // Refreshes the notification icon after a removal.
                            mainWindow.RefreshNotificationIcon();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                EvleviaLogger.Instance.Error(e, SupportInfo.LoadingAppsFails);
            }
        }

        /// <summary>
        /// For each non-null ISV app whose GUID is not already listed,
        /// AddApplicationToAppletsIfNeeded decides whether to add it. The item is wired to
        /// OnItemSelected only if it is then found. SetApplets runs once at the end, even when
        /// nothing was added.
        /// </summary>
        private void AddUpdatedIsvApplets()
        {
            try
            {
                var isvAppsData = AppletsManager.GetIsvApplicationsData();
                if (isvAppsData != null && _applets != null)
                {
                    foreach (var app in isvAppsData.Where(app => app != null))
                    {
                        if (_applets.Any(tmpApp => tmpApp is ApplicationViewModelBase && (tmpApp as ApplicationViewModelBase).Guid == app.Guid) == false)
                        {
                            AppletsManager.AddApplicationToAppletsIfNeeded(app, _applets, _applets);
                            // Binds all the new items to the wrap carousel ItemSelected Action
                            var indexInApplets = _applets.FindIndex(tmpApp => tmpApp is ApplicationViewModelBase && (tmpApp as ApplicationViewModelBase).Guid == app.Guid);
                            if (indexInApplets != -1)
                            {
                                (_applets[indexInApplets] as ApplicationViewModelBase).ItemSelected = OnItemSelected;
                            }
                         }
                    }
                    SetApplets(_applets);
                }
            }
            catch (Exception e)
            {
                EvleviaLogger.Instance.Error(e, SupportInfo.LoadingAppsFails);
            }
        }

        #endregion

        /// <summary>
        /// The title is the product name; the text is filled with the app name, the signing company
        /// and the product name. The callback receives the Yes/No result, and this view model is
        /// passed as the box's data context.
        /// </summary>
        public void ShowIsvAgreement(Action<bool?> callback, string appName, string signedCompany)
        {
            string title = string.Format(ProductName);
            string content = string.Format(Resources.EvleviaIsvInstallationAgreement, appName, signedCompany, ProductName);

            // This code shows a popup which allows the user to accept/decline
            MessageBoxView.ShowMsg(title, content, MessageBoxType.OkCancel, true, null, this, callback, false,
                new MessageBoxButtonDefinition(Resources.YES, MessageBoxView.CloseConfirmCommand, true),
                new MessageBoxButtonDefinition(Resources.NO, MessageBoxView.CancelCommand, false));
        }

        /// <summary>
        /// Runs cleanup only once, guarded by _disposed. Managed objects are released only when
        /// disposing; the finalizer path just sets the flag.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                if (_isvListenerWorker != null)
                {
                    // CancelAsync only requests a stop. The DoWork loop sees it after the client
                    // it is waiting for or serving is done.
                    _isvListenerWorker.CancelAsync();
                    _isvListenerWorker.Dispose();
                    _isvListenerWorker = null;
                }

                if (this._watcher != null)
                {
                    this._watcher.Stop();
                    // Unsubscribing after Stop means no further watcher events reach this
                    // instance.
                    this._watcher.EventArrived -= WatcherEventArrived;
                    this._watcher.Dispose();
                    this._watcher = null;
                }
            }

            _disposed = true;
        }

        public void Dispose()
        {
            this.Dispose(true);
            // Finalization is skipped because cleanup has already run.
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Calls Dispose(false), which releases nothing and only marks the instance disposed.
        /// </summary>
        ~MainViewModel()
        {
            Dispose(false);
        }

       
    }
}
