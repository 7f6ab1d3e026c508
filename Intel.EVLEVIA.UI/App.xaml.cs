/*
 * Starts the WPF desktop application. OnStartup runs a fixed sequence of guards (single instance,
 * guest user, culture, platform and expiry), starts the background service, then composes MEF
 * parts from a fixed list of assemblies into this object. Composition fills ViewModel, the
 * resource dictionaries and the imported applet view models. OnImportsSatisfied then merges those
 * resources and hands an ordered applet list to the main view model. The Applets getter builds
 * that list once: it orders imported applets by a stored priority list and adds custom and
 * service-reported applications that pass file, icon, name and signature checks. After
 * composition, a configuration prompt and a licence check run through a callback, and OnExit shuts
 * the bootstrapper down.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security;
using System.Security.Permissions;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Intel.EVLEVIA.Common;
using Intel.EVLEVIA.Common.Configuration;
using Intel.EVLEVIA.Common.Contracts;
using Intel.EVLEVIA.Common.Extensions;
using Intel.EVLEVIA.Common.Unsafe;
using Intel.EVLEVIA.Common.UI;
using Intel.EVLEVIA.Common.UI.Controls;
using Intel.EVLEVIA.Common.UI.Services;
using Intel.EVLEVIA.Common.UI.ViewModels;
using Intel.EVLEVIA.Security.Authenticode;
using Intel.EVLEVIA.UI.Internal;
using Intel.EVLEVIA.UI.Services;
using Intel.EVLEVIA.UI.ViewModels;
using Intel.EVLEVIA.UI.Views;
using Intel.EVLEVIA.Utils;
using Intel.EVLEVIA.Common.UI.Extentions;
using Microsoft.Win32;
using Intel.EVLEVIA.ServiceManager.Common.WMI;
using IsvCarouselApplications = Intel.EVLEVIA.ServiceManager.Common.WMI.IsvCarouselApplications;

namespace Intel.EVLEVIA.UI
{
    /// <summary>
    ///   Interaction logic for App.xaml
    /// </summary>
    [Export(typeof (IApplicationService))]
    internal sealed partial class App : IApplicationService, IPartImportsSatisfiedNotification, IDisposable
    {
        /// <summary>
        /// Process exit codes passed to Shutdown or Environment.Exit by the startup guards below,
        /// one constant per failure path.
        /// </summary>
        private const int UnsupportedOperatingSystemErrorCode = 100;
        internal const int UnhandledCriticalException = 200;
        private const int MultipleInstanceRunningError = 300;
        private const int AppHasExpired = 400;
        public const int LicenseWasNotAccepted = 500;
        /// <summary>
        /// Passed to EvleviaServiceController.Start during OnStartup.
        /// </summary>
        private const int WaitForServiceStartOnUiStartUpInMinutes = 3;
        /// <summary>
        /// Checked by SafeCode.TestSafeCode at the start of OnStartup; problems are reported
        /// through the message-box callback built there.
        /// </summary>
        private static readonly List<string> UnmanagedAssemblies = new List<string> { "UpdateServiceCProxy.dll" };

        //non managed code not here.
        static readonly List<string> MefLoadedAssemblies = new List<string>
        {
            "Intel.EVLEVIA.Utils.dll",
            "Intel.EVLEVIA.BackupRecover.UI.dll",
            "Intel.EVLEVIA.EnergySaver.UI.dll",
            "Intel.EVLEVIA.Common.UI.dll",
            "RalreVan.exe",
            "Intel.EVLEVIA.HealthCenter.UI.dll",
            "Intel.EVLEVIA.WirelessDisplay.UI.dll",
            "Intel.EVLEVIA.ServiceManager.Common.dll",
            "Intel.EVLEVIA.UsbBlocker.UI.dll",
            "Intel.EVLEVIA.SoftwareMonitor.UI.dll",
            "Intel.EVLEVIA.UsbBlocker.Common.dll",
            "Intel.EVLEVIA.SoftwareMonitor.Common.dll",
            "Intel.EVLEVIA.PCHealthCenter.Common.dll",
            "Intel.EVLEVIA.EnergySaver.Common.dll",
            "Intel.EVLEVIA.BackupRecover.Common.dll",
            "Intel.EVLEVIA.ThirdPartyApp.UI.dll"
        };

        /// <summary>
        /// Created by BootstrapApplication on first use and reused after that; stays null when
        /// startup ends before bootstrapping, which is why OnExit tests it.
        /// </summary>
        private Bootstrapper<RunableApp> _applicationBootstrap;
        /// <summary>
        /// Created in OnStartup unless the NotSbtArgument flag is given; a creation error is logged
        /// and leaves it null. Released only through Dispose(true).
        /// </summary>
        private IsSbtWatcher _isSbtWatcher;
        /// <summary>
        /// Set on the first read of Applets; once it is non-null the getter returns the cached list
        /// without rebuilding it.
        /// </summary>
        private UiAllApplicationsData _uiAllApplicationsData;
        /// <summary>
        /// Holds the MEF-imported applet view models until the first read of Applets, then the
        /// ordered, filtered list that replaced them.
        /// </summary>
        private IEnumerable<object> _applets;
        /// <summary>
        /// Filled by ComposeParts in BootstrapApplication; stays null when composition is skipped
        /// or fails, and OnStartup stops early in that case.
        /// </summary>
        [Import]
        public MainViewModel ViewModel { get; private set; }

        /// <summary>
        /// Each imported dictionary is merged into the application resources by
        /// MergeResourceDictionaries.
        /// </summary>
        [ImportMany("ApplicationResources")]
        public IEnumerable<ResourceDictionary> ApplicationResources { get; set; }
        /// <summary>
        /// MEF writes the imported applet view models through the setter below, and the getter's
        /// first read turns them into the ordered list. The setter does not clear the cache, so a
        /// later assignment is returned as is.
        /// </summary>
        [ImportMany("ApplicationViewModel")]

        public IEnumerable<object> Applets
        {
            get
            {
                // The list is built once. Example: priorities [B, A] and stored applications [A,
                // B, C] give B, A from the priority pass, then C from the catch-all pass, then any
                // service-reported applications not already present.
                if (_uiAllApplicationsData == null)
                {
                    _uiAllApplicationsData = UiAllApplicationsData.LoadOrder();

                    int guidCount = _uiAllApplicationsData.AllApplications.Count;
                    var orders = _uiAllApplicationsData.ApplicationsPriority;
                    var linkedApplets = new List<object>();
                    // With no stored applications there is no order to apply. Imported view models
                    // with a non-empty Guid are kept in import order, and the wireless display one
                    // only when CheckWifiOnPc passes.
                    if (guidCount == 0)
                    {
                        foreach (ApplicationViewModelBase app in  _applets.Cast<ApplicationViewModelBase>()
                            .Where(am=>am != null && am.Guid != Guid.Empty))
                        {
                            if (app.Guid == GlobalApplicationInfo.WirelessDisplayGuid)
                            {
                                if (CheckWifiOnPc())
                                {
                                    linkedApplets.Add(app);
                                }
                                else
                                {
                                    EvleviaLogger.Instance.SupportInfo(SupportInfo.WidiAppNotInstalled);
                                }
                            }
                            else linkedApplets.Add(app);
                        }
                    }
                    else
                    {
                        // Null priority entries are skipped. For each entry only the first stored
                        // application with that GUID is considered. The Any check stops an entry
                        // repeated in the priority list from adding the same applet twice.
                        var prioritiesList = orders.Where(appPriority => appPriority != null);
                        foreach (var order in prioritiesList)
                        {
                             foreach (var app in _uiAllApplicationsData.AllApplications)
                             {
                                if (app != null && app.Guid == order.ApplicationGUID)
                                {
                                    if (linkedApplets.Any((object tmpApp) => tmpApp != null && ((ApplicationViewModelBase)tmpApp).Guid == app.Guid))
                                    {
                                        break;
                                    }

                                    AddApplicationToAppletsIfNeeded(app, linkedApplets);
                                    break;
                                }
                             }
                        }

                        // The second pass appends stored applications that have no priority entry,
                        // or that the priority pass did not add, keeping their stored order.
                        foreach (ApplicationModelBase app in _uiAllApplicationsData.AllApplications.Where(app => app != null))
                        {
                            if (!linkedApplets.Any((object tmpApp) => tmpApp != null && ((ApplicationViewModelBase)tmpApp).Guid == app.Guid))
                            {
                                AddApplicationToAppletsIfNeeded(app, linkedApplets);
                            }
                        }
                        _applets = linkedApplets;
                    }
                    // Service-reported applications come last in both branches; a null result
                    // means the query failed and was already logged.
                    var isvApplicationsData = GetIsvApplicationsData();
                    if (isvApplicationsData != null)
                    {
                        foreach (ApplicationModelBase app in isvApplicationsData.Where(app => app != null))
                        {
                            if (!linkedApplets.Any((object tmpApp) => tmpApp != null && ((ApplicationViewModelBase)tmpApp).Guid == app.Guid))
                            {
                                AddApplicationToAppletsIfNeeded(app, linkedApplets);
                            }
                        }
                    }
                    _applets = linkedApplets;
                }
                return _applets;
            }
            set { _applets = value; }
        }
        /// <summary>
        /// Queries the service through ServiceGetInstancesRestarter and maps each instance to an
        /// ApplicationModelBase; empty image and link strings become null instead of images or
        /// URIs.
        /// </summary>
        public static List<ApplicationModelBase> GetIsvApplicationsData()
        {
            try
            {
                var isvApplets = EvleviaServiceController.ServiceGetInstancesRestarter(IsvCarouselApplications.GetInstances);

                // ToList forces the lazy Select to run inside the try. One instance with a
                // malformed Guid string (new Guid throws FormatException) or a bad URI therefore
                // makes the whole call return null rather than a partial list.
                return isvApplets.Cast<IsvCarouselApplications>().Select(
                    (applet) => new ApplicationModelBase
                    {
                        ApplicationName = applet.ApplicationName,
                        Description = applet.Description,
                        LaunchCommand = applet.LaunchCommand,
                        LaunchCommandArguments = applet.LaunchCommandArguments,
                        LargeImage = string.IsNullOrEmpty(applet.LargeImage)
                            ? null
                            : new BitmapImage(new Uri(applet.LargeImage, UriKind.RelativeOrAbsolute)),
                        DescriptionImage = string.IsNullOrEmpty(applet.DescriptionImage) ? null : new BitmapImage(new Uri(applet.DescriptionImage, UriKind.RelativeOrAbsolute)),
                        DescriptionLinkText = applet.DescriptionLinkText,
                        DescriptionLinkUri = string.IsNullOrEmpty(applet.DescriptionLinkUri) ? null:new Uri(applet.DescriptionLinkUri),                        
                        Guid = new Guid(applet.Guid),
                    }).ToList();

            }
            catch (Exception e)
            {
                EvleviaLogger.Instance.Error("Failed to add isv application");
               EvleviaLogger.Instance.Error(e);
                return null;
            }
        }

        /// <summary>
        /// Adds at most one applet for app. An imported view model with the same Guid wins.
        /// Otherwise the app is treated as a custom application and wrapped in new third-party view
        /// models only if its launch file exists, it has an icon and a name, and the file's
        /// Authenticode signature verifies. Each rejection is logged and adds nothing.
        /// </summary>
        private void AddApplicationToAppletsIfNeeded(ApplicationModelBase app, List<object> applets)
        {
            try
            {
                // The search runs over whatever _applets holds at call time, and the return after
                // the first match means a Guid shared by several imports adds one view model.
                foreach (var vm in _applets.Cast<ApplicationViewModelBase>().Where(am => am != null && am.Guid != Guid.Empty && am.Guid == app.Guid))
                {
                    if (app.Guid == GlobalApplicationInfo.WirelessDisplayGuid)
                    {
                        if (CheckWifiOnPc())
                        {
                            applets.Add(vm);
                        }
                        else
                        {
                            EvleviaLogger.Instance.SupportInfo(SupportInfo.WidiAppNotInstalled);
                        }
                    }
                    else
                    {
                        applets.Add(vm);
                    }
                    return;
                }

                // Environment variables in the launch command are expanded first, so a value such
                // as %ProgramFiles%\Tool\tool.exe is checked at its real path. A null
                // LaunchCommand throws here and ends in the catch below.
                var file = new FileInfo(Environment.ExpandEnvironmentVariables(app.LaunchCommand));
                // The checks run in this order and only the first failing one is logged.
                if (!file.Exists)
                {
                    EvleviaLogger.Instance.SupportInfo(string.Format(SupportInfo.CustomAppwithNoCommand, app.ApplicationName));
                }
                else if (app.LargeImage == null)
                {
                    EvleviaLogger.Instance.Error(string.Format(SupportInfo.CustomApplicationWithNoIconError, app.ApplicationName));
                }
                else if (string.IsNullOrEmpty(app.ApplicationName))
                {
                    EvleviaLogger.Instance.Error(LocalizedMessages.GetUnlocalizedMessage(MessagesId.CustomApplicationWithNoTitleError));
                }
                else if (app.LaunchCommand != null && Authenticode.VerifyFileTrust(file.FullName))
                {
                    var applicationModel = new ThirdPartyApp.UI.ApplicationModel
                    {
                        ApplicationName = app.ApplicationName,
                        LaunchCommand = app.LaunchCommand,
                        LaunchCommandArguments = app.LaunchCommandArguments,
                        Description = app.Description,
                        DescriptionLinkUri = app.DescriptionLinkUri,
                        DescriptionLinkText = app.DescriptionLinkText,
                        Guid = app.Guid,
                        LargeImage = app.LargeImage
                    };
                    var applet = new ThirdPartyApp.UI.ViewModel.ApplicationViewModel(applicationModel);
                    // The summary view model receives the launch data and the description image,
                    // which the model initializer above does not set.
                    applet.SummaryViewModel = new ThirdPartyApp.UI.ViewModel.SummaryViewModel(app.LaunchCommand, app.LaunchCommandArguments, app.DescriptionImage,
                                                                                              app.Description, app.DescriptionLinkUri, app.DescriptionLinkText,applicationModel);
                    applets.Add(applet);
                }
                else
                {
                    EvleviaLogger.Instance.Error(string.Format(SupportInfo.UnsignedCustomApp, app.ApplicationName));
                }
            }
            catch (Exception e)
            {
                // A failure for one app is logged and leaves applets unchanged, so the caller's
                // loop continues with the next app.
                EvleviaLogger.Instance.Error(e, SupportInfo.LoadingAppsFails);
            }
        }

        /// <summary>
        /// Checks the two executables named by resources under the Windows drive, the 64-bit path
        /// first and then the 32-bit one. A copy counts only if it exists and its signature
        /// verifies.
        /// </summary>
        private static bool CheckWifiOnPc()
        {
            var wifi64 = new FileInfo(WindowsUtils.GetCurrentWindowsInstalledDrive() + Intel.EVLEVIA.Common.UI.Properties.Resources.Win64_IntelWiDiWidget_exe);
            var wifi32 = new FileInfo(WindowsUtils.GetCurrentWindowsInstalledDrive() + Intel.EVLEVIA.Common.UI.Properties.Resources.Win32_IntelWiDiWidget_exe);
            if (wifi64.Exists && Authenticode.VerifyFileTrust(wifi64.FullName)) return true;
            if (wifi32.Exists && Authenticode.VerifyFileTrust(wifi32.FullName)) return true;
            return false;
        }
        /// <summary>
        /// Set from the -minimized argument in OnStartup before bootstrapping, because
        /// BootstrapApplication reads it to decide whether a composition failure shows a message
        /// box.
        /// </summary>
        public static bool RunMinimized { get; private set; }
        public static bool LicenseWasShown { get; set; }

        /// <summary>
        /// Runs base.OnExit first, then shuts down the bootstrapper if startup got far enough to
        /// create one.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            if (_applicationBootstrap != null)
            {
                _applicationBootstrap.Shutdown();
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // The first-setup helper is this exe started by Launcher: it does its job and ends.
            if (e.Args.Contains(InitWorker.Argument))
            {
                // No other startup step runs for this invocation; Shutdown ends the application
                // once InitWorker.Run returns.
                InitWorker.Run();
                Shutdown();
                return;
            }

            // Runs before logging and culture setup. A second instance forwards its arguments to
            // the running one and leaves at once through Environment.Exit.
            ShutdownIfMultipleInstances(e);

            // Shared error sink for the safety checks, shown as a plain message box because the UI
            // culture has not been applied yet.
            Action<string, string> showError = (message, caption) =>
                                               MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Hand);

            SafeCode.TestSafeCode(UnmanagedAssemblies, showError);
            // Stored so SignedCatalog reports its later errors the same way.
            SignedCatalog.OnError = showError;

            EvleviaLogger.Instance.Init(LocalizedMessages.GetMessage(NonLocalizedMessagesId.EvleviaProductAdvantageBoot));

            // Stays empty if SetUiCulture throws, and that empty string then reaches the watcher,
            // the resource test and the service.
            string culture = "";

            try
            {
                culture = SetUiCulture(e);
            }
            catch (Exception ex)
            {
                EvleviaLogger.Instance.Error(ex);
                //ignore the exception
            }
            // A guest user ends the process here through Environment.Exit.
            ShutdownIfGuest();
            // With the NotSbtArgument flag an error box is shown, and startup returns before the
            // services, composition and main view model are set up.
            if (e.Args.Contains(NotSbtArgument))
            {
                MessageBoxView.Error(Intel.EVLEVIA.Common.UI.Properties.Resources.App_Shutdown_UnsupportedPlatform, false);
                return;
            }
            else
            {
                try
                {
                    _isSbtWatcher = new IsSbtWatcher(culture);
                }
                catch (Exception ex)
                {
                    EvleviaLogger.Instance.Error(ex);
                }
            }

            // Runs after SetUiCulture so the test receives the chosen culture name.
            SafeCode.TestSafeLocalizationResources(culture, showError);

            // The task scheduler service is started only when starting the event log service
            // reports success.
            if (WindowsServiceAPIs.StartService(WindowsServiceAPIs.EventLogServiceName, 1))
            {
                WindowsServiceAPIs.StartService(WindowsServiceAPIs.TaskSchedulerServiceName, 1);
            }

            EvleviaServiceController.Start(WaitForServiceStartOnUiStartUpInMinutes);

            // The service is switched to the UI's culture only after it was started just above.
            SwitchServiceCulture(culture);
            // Like the expiry check just below, an unsupported platform stops startup.
            if (ShutdownIfMinimumPlatformNotMet())
                return;

            if(ShutdownIfExpired())
                return;

            // base.OnStartup and the global exception handler come only after every guard has
            // passed.
            base.OnStartup(e);
            DispatcherUnhandledException += GlobalExceptionHandler.UnhandledExceptionHandler;
            RunMinimized = e.Args.Contains("-minimized");
                        
            BootstrapApplication();

            // Composition was skipped or failed and Shutdown was already requested inside
            // BootstrapApplication, so nothing more may touch ViewModel.
            if (ViewModel == null || _applicationBootstrap.Container == null)
                return;

            // Configuration is loaded before the command-line selection, and both run before the
            // configuration prompt.
            ViewModel.LoadConfiguration();
            ViewModel.SelectItemFromCommandLine(e.Args);
            EvleviaLogger.Instance.Verbose("Check Unconfigure");
            // The callback runs only once the unconfigured prompt returns, or at once with false
            // when no prompt is shown or the check fails. A null result leaves configuration
            // requested and skips the licences.
            CheckUnconfigure((result) => // callback after MessageBox has returns
            {
                try
                {
                    // Set to true first so that a null result leaves configuration requested; a
                    // true result keeps it set.
                    ViewModel.OpenConfigurationSettings = true;
                    // Returning here also skips StartIsvListenerWorker at the end of this
                    // callback.
                    if (result == null)
                        return;

                    if (result == false)
                    {
                        ViewModel.OpenConfigurationSettings = false;
                        EvleviaLogger.Instance.Verbose("Setting ViewModel.OpenConfigurationSettings = false");
                    }

                    bool licensesPassed = true;


                    // Licences are shown unless the window starts minimized with no configuration
                    // requested; in that case licensesPassed stays true.
                    if (Current.MainWindow.WindowState != WindowState.Minimized || ViewModel.OpenConfigurationSettings)
                    {
                        EvleviaLogger.Instance.Verbose("Showing licenses");
                        licensesPassed = ViewModel.ShowLicenses();

                    }

                    if (licensesPassed)
                    {
                        EvleviaLogger.Instance.Verbose("Pass licenses");
                        // The settings dialog opens only after the licences pass, and the flag is
                        // cleared afterwards so it does not open again.
                        if (ViewModel.OpenConfigurationSettings == true)
                        {
                            var dialogs = new ApplicationSettings(); // With no VM instantiated
                            dialogs.CheckConfiguredAndDirectToSetPasswordDialog();
                            ViewModel.OpenConfigurationSettings = false;
                        }
                        // The tray icon's update menu item is enabled only for an administrator;
                        // each null check guards a part of the icon that may not exist.
                        if(Views.MainWindow.NotifyIcon != null && 
                            Views.MainWindow.NotifyIcon.NotifyIcon != null && 
                            Views.MainWindow.NotifyIcon.NotifyIcon.ContextMenuStrip != null && 
                            Views.MainWindow.NotifyIcon.NotifyIcon.ContextMenuStrip.Items.Count >= NotificationIcon.CheckForUpdateIndex)
                            Views.MainWindow.NotifyIcon.NotifyIcon.ContextMenuStrip.Items[NotificationIcon.CheckForUpdateIndex].Enabled = WindowsUtils.IsUserAdmin();
                    }
                }
                catch (Exception exc)
                {
                    EvleviaLogger.Instance.Error(exc, SupportInfo.CheckUnconfigureFails);
                }

                // Placed after the try, so the listener also starts when the licence or settings
                // steps throw.
                ViewModel.StartIsvListenerWorker();
            });
        }
        /// <summary>
        /// Shows the unconfigured prompt only when the service reports it is not configured, the
        /// user is an administrator, the view model allows the popup and the never-remind setting
        /// is off. In that case the popup takes over the callback.
        /// </summary>
        private void CheckUnconfigure(Action<bool?> callback)
        {
            try
            {
                ServiceManager.Common.ServiceManager service =  new ServiceManager.Common.ServiceManager();
                var isServiceConfigured = service.IsServiceConfigured();
                if (!isServiceConfigured && WindowsUtils.IsUserAdmin() && ViewModel.IsShowUnconfigurePopup() &&
                    !AllUsersGuiData.Instance.NeverRemindEvleviaUnconfigured)
                {
                    EvleviaLogger.Instance.Verbose("Showing is Configured message");
                    ViewModel.OpenConfigurationSettings = true;
                    ViewModel.ShowUnconfigureEvleviaPopup(callback);
                    return;
                }
            }
            catch (Exception e)
            {
                EvleviaLogger.Instance.Error(e, SupportInfo.CheckUnconfigureFails);
            }
            // No prompt, or the check failed: the callback still runs, so the licences are shown.
            callback(false);
        }
        private bool AcceptEula()
        {
            return RunMinimized || ViewModel.ShowLicenses();
        }


        /// <summary>
        /// Ends the process instead of requesting shutdown, so the code after this call in
        /// OnStartup runs only for non-guest users. The message is logged unlocalized and shown
        /// localized, and the exit code is the numeric message id.
        /// </summary>
        private void ShutdownIfGuest()
        {
            if (!ProcessUtils.IsGuest)
                return;

            EvleviaLogger.Instance.Error(string.Format(LocalizedMessages.GetUnlocalizedMessage(MessagesId.ApplicationUnusableAsGuest),
                GlobalApplicationInfo.NonLocalizedProductName));

            MessageBoxView.Error(string.Format(LocalizedMessages.GetMessage(MessagesId.ApplicationUnusableAsGuest),
                GlobalApplicationInfo.ProductName));
            Environment.Exit(Convert.ToInt32(MessagesId.ApplicationUnusableAsGuest));
        }
        /// <summary>
        /// Returns the culture name that was applied. This is the current UI culture or the value
        /// after -lang, replaced by en-US when it is not in the supported list (compared ignoring
        /// case) or fails to apply. Example: -lang fr-FR gives fr-FR if listed, else en-US.
        /// </summary>
        private static string SetUiCulture(StartupEventArgs e)
        {
            string cultureStr = CultureInfo.CurrentUICulture.Name;

            // The last -lang argument wins. A -lang given as the final argument is ignored.
            for (int i = 0; i < e.Args.Count(); i++)
            {
                if (e.Args[i].Equals("-lang"))
                {
                    try
                    {
                        if (e.Args.Count() > i + 1)
                        {
                            ++i;
                            cultureStr = e.Args[i];
                        }
                    }
                    catch (Exception ex)
                    {
                        EvleviaLogger.Instance.Error(ex);
                    }
                }
            }

            bool isSupportedCulture = LocalizationHelper.SupportedLanguages.Any(lang => lang.Equals(cultureStr, StringComparison.InvariantCultureIgnoreCase));
            if (isSupportedCulture == false)
            {
                EvleviaLogger.Instance.Error(SupportInfo.SetCultureFails);
                cultureStr = "en-US";
            }

            try
            {
                SetUICulture(cultureStr);
            }
            catch (Exception exception)
            {
                EvleviaLogger.Instance.Error(exception, SupportInfo.SetCultureFails);
                SetUICulture("en-US");
                cultureStr = "en-US";
            }
            // Reloaded only after the culture has been applied.
            UiSettingsData.Reload();
            return cultureStr;
        }

        /// <summary>
        /// A bad name makes the first CultureInfo constructor throw before the metadata override
        /// runs. WPF allows OverrideMetadata only once per type, so the en-US retry in SetUiCulture
        /// depends on that order. Only the thread's CurrentCulture is changed here, not its
        /// CurrentUICulture.
        /// </summary>
        private static void SetUICulture(string cultureStr)
        {
            Intel.EVLEVIA.Common.UI.Properties.Resources.Culture = new CultureInfo(cultureStr);
            FrameworkElement.LanguageProperty.OverrideMetadata(
                typeof(FrameworkElement),
                new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(cultureStr)));
            LocalizedMessages.Culture = new CultureInfo(cultureStr);
            Thread.CurrentThread.CurrentCulture = new CultureInfo(cultureStr);
        }
        /// <summary>
        /// Runs the bootstrapper over MefLoadedAssemblies, then composes this object, which fills
        /// ViewModel, ApplicationResources and Applets and triggers OnImportsSatisfied. Each
        /// failure is logged and mapped to an exit code through Shutdown, so OnStartup returns
        /// instead of the process ending at once.
        /// </summary>
        public void BootstrapApplication()
        {
            if (_applicationBootstrap == null)
            {
                _applicationBootstrap = new Bootstrapper<RunableApp>();
            }
            try
            {
                _applicationBootstrap.CatalogFiles = MefLoadedAssemblies;

                _applicationBootstrap.Run();

                // When the bootstrapper has flagged an unrecoverable error, composition is skipped
                // and ViewModel stays null.
                if (!GlobalApplicationInfo.UnRecoverableErrorFound)
                    AttributedModelServices.ComposeParts(_applicationBootstrap.Container, this);
            }
            catch (UnauthorizedAccessException unauthorizedAccessException)
            {
                EvleviaLogger.Instance.Error(unauthorizedAccessException,
                   string.Format(LocalizedMessages.GetUnlocalizedMessage(MessagesId.ApplicationUnusableAsGuest),
                       GlobalApplicationInfo.NonLocalizedProductName));
                MessageBoxView.Error(string.Format(LocalizedMessages.GetMessage(MessagesId.ApplicationUnusableAsGuest),
                        GlobalApplicationInfo.ProductName));
                Shutdown(Convert.ToInt32(MessagesId.ApplicationUnusableAsGuest));
            }
            catch (CompositionException compositionException)
            {
                // Composition errors are logged one by one and end the application with the
                // unsupported-platform code; no message box is shown when running minimized.
                EvleviaLogger.Instance.Error(compositionException);
                if (compositionException.Errors != null)
                    foreach (var error in compositionException.Errors)
                    {
                        EvleviaLogger.Instance.Error(error.Description);
                    }
                if (RunMinimized)
                {
                   Shutdown(UnsupportedOperatingSystemErrorCode);
                }
                else
                {
                    MessageBoxView.Error(string.Format(LocalizedMessages.GetMessage(MessagesId.EVLEVIA_Shutdown_UnsupportedPlatform), GlobalApplicationInfo.ProductName));
                    EvleviaLogger.Instance.SupportInfo(LocalizedMessages.GetUnlocalizedMessage(MessagesId.EVLEVIA_Shutdown_UnsupportedPlatform));
                    Shutdown(UnsupportedOperatingSystemErrorCode);
                }

            }
            catch (ObjectDisposedException objectDisposedException)
            {
                // A disposed object during bootstrap ends the application without a message box.
                EvleviaLogger.Instance.Error(objectDisposedException);
                Shutdown(UnhandledCriticalException);
            }
            catch (Exception exception)
            {
                // Catch-all for other errors, placed last so the more specific handlers above take
                // precedence.
                EvleviaLogger.Instance.Error(exception,
                    string.Format(LocalizedMessages.GetUnlocalizedMessage(MessagesId.ApplicationInitializationFails),
                        GlobalApplicationInfo.NonLocalizedProductName));

                MessageBoxView.Error(string.Format(LocalizedMessages.GetMessage(MessagesId.ApplicationInitializationFails),
                GlobalApplicationInfo.ProductName));
                Shutdown(UnhandledCriticalException);
            }
        }

        /// <summary>
        /// Returns true after requesting shutdown, so OnStartup must return at once. A
        /// SecurityException is logged and rethrown, and other exceptions from the check are not
        /// caught here.
        /// </summary>
        private static bool ShutdownIfMinimumPlatformNotMet()
        {
            try
            {
                if (DependencyChecker.IsPlatformSupported)
                    return false;

                MessageBoxView.Error(Intel.EVLEVIA.Common.UI.Properties.Resources.App_Shutdown_UnsupportedPlatform);
                EvleviaLogger.Instance.SupportInfo(SupportInfo.PlatformNotSupported);
                Current.Shutdown(UnsupportedOperatingSystemErrorCode);
                return true;
            }
            catch (SecurityException securityException)
            {
                EvleviaLogger.Instance.Error(securityException);
                throw;
            }
        }

        /// <summary>
        /// Any exception other than SecurityException is logged and swallowed, so startup continues
        /// as if this were the only instance.
        /// </summary>
        private static void ShutdownIfMultipleInstances(StartupEventArgs e)
        {
            try
            {
                if (MultipleInstanceChecker.IsMultipleInstanceRunning())
                {
                    MultipleInstanceChecker.SendSingleInstanceMessage(e.Args);
                    Environment.Exit(MultipleInstanceRunningError);
                }
            }
            catch (SecurityException securityException)
            {
                EvleviaLogger.Instance.Error(securityException);
                throw;
            }
            catch (Exception exception)
            {
                EvleviaLogger.Instance.Error(exception);
            }
        }

        /// <summary>
        /// A failure to reach the service is logged and ignored, and the UI keeps its own culture.
        /// </summary>
        private static void SwitchServiceCulture(string cultureStr)
        {
            try
            {
                ServiceManager.Common.ServiceManager services = new ServiceManager.Common.ServiceManager();
                services.SwitchServiceCulture(cultureStr);
            }
            catch (Exception exception)
            {
                EvleviaLogger.Instance.Error(exception);
                //ignore the exception
            }
        }

        /// <summary>
        /// Follows the platform guard's pattern: on expiry it shows a message, requests shutdown
        /// with AppHasExpired and returns true.
        /// </summary>
        private static bool ShutdownIfExpired()
        {
            if (!Conditions.IsExpired()) return false;

            MessageBoxView.Error(Intel.EVLEVIA.Common.UI.Properties.Resources.App_ShutdownIfExpired);
            EvleviaLogger.Instance.SupportInfo(SupportInfo.ShutdownIfExpired);
            Current.Shutdown(AppHasExpired);
            return true;
        }
        /// <summary>
        /// Called by MEF once ComposeParts has set every import; the resource dictionaries are
        /// merged before the applets are prepared.
        /// </summary>
        void IPartImportsSatisfiedNotification.OnImportsSatisfied()
        {
            MergeResourceDictionaries();
            SetAppletsItemSelectionDelegate();
        }

        /// <summary>
        /// Reading Applets here triggers the one-time ordering, and later enumerations see the
        /// cached list. Each applet gets the view model's selection handler and a SortOrder equal
        /// to its position: 0, 1, 2 for three applets.
        /// </summary>
        private void SetAppletsItemSelectionDelegate()
        {
            Applets.Count().Out("Applets imported");

            int i = 0;
            foreach (ApplicationViewModelBase applet in Applets)
            {
                applet.ItemSelected = ViewModel.OnItemSelected;
                applet.SortOrder = i++;
            }

            "Applet ItemSelected delegates set".Out();
            ViewModel.SetApplets(Applets);

            // Bottom apps are set only when a hybrid entry passes all checks.
            BottomAppViewModel hybridBottomApp = LoadHybridBottomApp();
            if (hybridBottomApp != null)
            {
                ViewModel.SetBottomApps(new[] { hybridBottomApp });
            }
        
            // The entries are built in code with fixed names, ratings and prices, plus icons from
            // this assembly's resources.
            ViewModel.SetAppUps(
                new List<AppUpViewModel>
                {
                    new AppUpViewModel
                    { Name = "Idle Manager:",
                      Description = "Informs the user of long inactivity.  This application also notifies the user of unusual background running processes and programs.",
                      Rating = 1,
                      Icon = ViewModelExtensions.SetBitmap(GetType().Assembly, "/Views/Images/IdleManagerIcon.png"),
                      Price = 0.99M, 
                      AppUpStoreUri = new Uri("http://store.example/applications/applications-Idle+Manager")},
                    new AppUpViewModel
                    { Name = "EZ Virtual Drive:",
                      Description = "Create virtual drives with ease to make organizing your data easier.",
                      Rating = .7,
                      Icon = ViewModelExtensions.SetBitmap(GetType().Assembly, "/Views/Images/EZVirtualDriveIcon.png"),
                      Price = 1.99M,
                      AppUpStoreUri = new Uri("http://store.example/applications/applications-EZ+Virtual+Drive")},
                    new AppUpViewModel
                    { Name = "Little Fingers:",
                      Description = "Lock your netbook keyboard and ensure that nothing bad happens while you are away.",
                      Rating = .8,
                      Icon = ViewModelExtensions.SetBitmap(GetType().Assembly, "/Views/Images/LittleFingersIcon.png"),
                      Price = 0.00M,
                      AppUpStoreUri = new Uri("http://store.example/applications/applications-Little+Fingers")}
                });
        }
        /// <summary>
        /// Returns null unless the stored image string and launch command are non-blank, the launch
        /// file exists and its signature verifies. Any exception, such as a relative image path
        /// rejected by the absolute Uri, is logged and also yields null.
        /// </summary>
        private BottomAppViewModel LoadHybridBottomApp()  
        {
            try
            {
                HybridSettingsData settings = HybridSettingsData.Load(
                    string.Format(Intel.EVLEVIA.Common.UI.Properties.Resources.MainViewModel_windowDescription, GlobalApplicationInfo.ProductName),
                     LocalizedMessages.GetMessage(MessagesId.HybridSettingsDefaultLaunchCommand)
                 );

                if (settings.HybridImageOriginalString.IsTrimmedStringNullOrEmpty() || settings.HybridLaunchCommand.IsTrimmedStringNullOrEmpty())
                    return null;
                var launchUri = new FileInfo(settings.HybridLaunchCommand);
                if (!launchUri.Exists)
                {
                    EvleviaLogger.Instance.Error(string.Format(SupportInfo.HybridBottomAppNotExists, settings.HybridImageTooltip));
                    return null;
                }
                if (!Authenticode.VerifyFileTrust(settings.HybridLaunchCommand))
                {
                    EvleviaLogger.Instance.Error(string.Format(SupportInfo.HybridBottomAppInvalidSignature, settings.HybridImageTooltip));
                    return null;
                }

                // A blank tooltip or argument string becomes an empty string, so neither value
                // reaches the view model as whitespace only.
                string toolTip = settings.HybridImageTooltip.IsTrimmedStringNullOrEmpty() ? "" : settings.HybridImageTooltip;
                string launchCommandArguments = settings.HybridLaunchCommandArguments.IsTrimmedStringNullOrEmpty() ? "" : settings.HybridLaunchCommandArguments;
                return new BottomAppViewModel
                {
                    Icon = new BitmapImage(new Uri(settings.HybridImageOriginalString, UriKind.Absolute)),
                    Tooltip = toolTip,
                    LaunchCommand = settings.HybridLaunchCommand,
                    LaunchCommandArguments = launchCommandArguments,
                };
            }
            catch (Exception e)
            {
                EvleviaLogger.Instance.Error(e, SupportInfo.HybridBottomAppLoadingFails);
            }

            return null;
        }
        /// <summary>
        /// Adds each imported dictionary to the merged dictionaries in import order; for duplicate
        /// keys WPF uses the dictionary added last.
        /// </summary>
        private void MergeResourceDictionaries()
        {
            "ResourceDictionaries imported".Out();
            foreach (ResourceDictionary appletResources in ApplicationResources)
            {
                Resources.MergedDictionaries.Add(appletResources);
            }

            "ResourceDictionaries merged".Out();
        }
        #region Dispose pattern implementation

        /// <summary>
        /// Set on the first Dispose call so that later calls do nothing.
        /// </summary>
        bool _disposed;

        /// <summary>
        /// Only the watcher is released, and only on the Dispose() path; the finalizer path just
        /// marks the object disposed.
        /// </summary>
        private void Dispose(Boolean disposing)
        {
            if (_disposed) return;

            if (disposing && _isSbtWatcher != null)
            {
                _isSbtWatcher.Dispose();
                _isSbtWatcher = null;
            }
            _disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            // The finalizer has nothing left to do after an explicit Dispose.
            GC.SuppressFinalize(this);
        }

        ~App()
        {
            Dispose(false);
        }
        #endregion

        /// <summary>
        /// Command-line flag tested in OnStartup.
        /// </summary>
        public static string NotSbtArgument = "-NotSbt";

    }
}
