/*
 * Starts the OEM wizard: it exits early with an error message when the process is not elevated or
 * the product's registry key cannot be opened, then applies the UI culture and shows a license
 * dialog. Only after acceptance does it run a MEF bootstrapper built from the listed assemblies.
 * Composition of this App's imports is then queued on the dispatcher while a modal progress dialog
 * is open, and finally the main window is shown. Composition fills ViewModel and
 * ApplicationResources, which OnImportsSatisfied and MergeResourceDictionaries consume. OnExit
 * shuts the bootstrapper down if it was created.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;
using Intel.EVLEVIA.Common;
using Intel.EVLEVIA.Common.Configuration;
using Intel.EVLEVIA.Common.Extensions;
using Intel.EVLEVIA.UI.ConfigurationWizard.Internal;
using Intel.EVLEVIA.UI.ConfigurationWizard.Models;
using Intel.EVLEVIA.UI.ConfigurationWizard.ViewModels.Shell;
using Intel.EVLEVIA.UI.ConfigurationWizard.Views.Shell;
using Intel.EVLEVIA.Common.UI.Controls;
using Intel.EVLEVIA.Common.UI.ViewModels;
using Intel.EVLEVIA.Utils;

using AppResources = Intel.EVLEVIA.UI.ConfigurationWizard.Properties.Resources_Wizard;
using Res = Intel.EVLEVIA.Common.UI.Properties.Resources;

namespace Intel.EVLEVIA.UI.OEMWizard
{
    /// <summary>
    /// Interaction logic for App
    /// </summary>
    internal sealed partial class App : IPartImportsSatisfiedNotification
    {
        /// <summary>
        /// Exit codes passed to Shutdown; the non-elevated check also exits with 100.
        /// </summary>
        private const int UnsupportedOperatingSystemErrorCode = 100;
        private const int EvleviaNotInstalledErrorCode = 101;

        // The signed assemblies the wizard is composed from.
        static readonly List<string> MefLoadedAssemblies = new List<string> { "Intel.EVLEVIA.UI.ConfigurationWizard.dll" };

        /// <summary>
        /// Created in BootstrapApplicationStart; stays null when startup returns before that, hence
        /// the null check in OnExit.
        /// </summary>
        private Bootstrapper<RunableApp> _applicationBootstrap;

        /// <summary>
        /// Set by ComposeParts from the bootstrapper's container, not by construction.
        /// </summary>
        [Import]
        private ShellViewModel ViewModel { get; set; }

        /// <summary>
        /// Collects every ResourceDictionary exported under the "ApplicationResources" contract;
        /// merged into the application resources after composition.
        /// </summary>
        [ImportMany("ApplicationResources")]
        private IEnumerable<ResourceDictionary> ApplicationResources { get; set; }


        protected override void OnStartup(StartupEventArgs e)
        {
            if (!ProcessUtils.IsProcessElevated)
            {
                MessageBoxView.Error(LocalizedMessages.GetMessage(MessagesId.NotElevatedProcessError));
                Current.Shutdown(UnsupportedOperatingSystemErrorCode);
                return;
            }

            if (!IsEVLEVIAInstalled())
            {
                MessageBoxView.Error(AppResources.EvleviaNotInstalled);
                Current.Shutdown(EvleviaNotInstalledErrorCode);
                return;
            }

            // Logging starts only after both checks, so their failures are shown but not logged.
            EvleviaLogger.Instance.Init("OEMWizard");
            SetUiCulture(e);
            // With the default OnLastWindowClose, closing the license dialog, the only window,
            // would end the application before the wizard starts.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;

            var intelLicenseAgreementView = new IntelLicenseAgreementView { DataContext = new IntelLicenseAgreementViewModel() };
            intelLicenseAgreementView.ShowDialog();

            // A dialog closed without setting DialogResult leaves it null and counts as declining.
            if (intelLicenseAgreementView.DialogResult == null || intelLicenseAgreementView.DialogResult.Value == false)
            {
                Current.Shutdown();
                return;
            }

            // From here the application lives as long as the main window.
            ShutdownMode = ShutdownMode.OnMainWindowClose;

            BootstrapApplicationStart();
            // A failed bootstrapper (its error already shown) leaves no main window: the wizard ends.
            if (_applicationBootstrap.Runable == null)
            {
                Current.Shutdown();
                return;
            }

            // The window argument is ignored; loading is queued on the dispatcher rather than run
            // inline, so it runs on the UI thread while the modal progress dialog's message loop
            // is active.
            Action<Window> actionToLaunch = window => Dispatcher.BeginInvoke(DispatcherPriority.Normal, new DispatcherOperationCallback(x => { BootstrapApplicationLoading(); return null; }), null);

            var progressDlg = new ProgressBarDialogView(actionToLaunch, null){DataContext = new ProgressBarDialogViewModel(), Owner = null};
            progressDlg.ShowDialog();
            progressDlg.Close();

            // The bootstrapper was told not to show its window, so it appears only here, after the
            // license and loading steps.
            MainWindow.Show();
        }

        private bool IsEVLEVIAInstalled()
        {
            try
            {
                RegistryInterface regI = new RegistryInterface();
                // A zero result means the key was opened; any other value or any exception is
                // treated as not installed.
                long result = regI.Open(RegistryInterface.HkeyLocalMachine, "Software\\Intel\\Intel(R) Small Business Advantage", false, false, false);

                // Check whether EVLEVIA is installed or not using Registry
                return result == 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);

            // Shutdown MEF stuff
            if (_applicationBootstrap != null)
            {
                _applicationBootstrap.Shutdown();
            }
        }

        private void BootstrapApplicationStart()
        {
            // CatalogFiles limits the MEF catalog to MefLoadedAssemblies.
            _applicationBootstrap = new Bootstrapper<RunableApp> { ShowMainWindowsOnStart = false, CatalogFiles = MefLoadedAssemblies };

            try
            {
                _applicationBootstrap.Run();
            }
            catch (Exception ex)
            {
                // The error is reported and logged; startup then ends the wizard.
                MessageBoxView.Error(string.Format(CultureInfo.InvariantCulture, LocalizedMessages.GetMessage(MessagesId.MainWindowLoadError), GlobalApplicationInfo.ProductName));
                EvleviaLogger.Instance.Error(ex);
            }
        }

        private void BootstrapApplicationLoading()
        {
            try
            {
                // Needs the container created by Run; satisfying the imports calls
                // OnImportsSatisfied before the dictionaries are merged. A failure here is
                // reported and logged, yet OnStartup still goes on to show the main window.
                AttributedModelServices.ComposeParts(_applicationBootstrap.Container, this);
                MergeResourceDictionaries();
            }
            catch (Exception er)
            {
                MessageBoxView.Error(string.Format(CultureInfo.InvariantCulture, LocalizedMessages.GetMessage(MessagesId.MainWindowLoadError), GlobalApplicationInfo.ProductName));
                EvleviaLogger.Instance.Error(er);
            }
        }

        private static void SetUiCulture(StartupEventArgs e)
        {
            string cultureStr = CultureInfo.CurrentUICulture.Name;
            // Arguments are matched exactly and case-sensitively. For "-lang de-DE" the value
            // becomes "de-DE"; a trailing "-lang" with no value is ignored, and if the flag
            // repeats the last value wins. Without it the current UI culture name is kept.
            for (int arg = 0; arg < e.Args.Count(); arg++)
            {
                if (e.Args[arg].Equals("-lang"))
                {
                    try
                    {
                        if (e.Args.Count() > arg + 1)
                        {
                            arg++;
                            cultureStr = e.Args[arg];
                        }
                    }
                    catch (Exception ex)
                    {
                        EvleviaLogger.Instance.Error(ex);
                    }
                }
            }

            // The name is compared case-insensitively against the supported list, so "DE-de"
            // matches "de-DE"; anything unlisted becomes "en-US".
            bool isLangSupported = LocalizationHelper.SupportedLanguages.Any(lang => lang.Equals(cultureStr, StringComparison.InvariantCultureIgnoreCase));
            if (!isLangSupported)
            {
                cultureStr = "en-US";
            }

            try
            {
                SetUICulture(cultureStr);
            }
            catch (Exception ex)
            {
                EvleviaLogger.Instance.Error(ex);
                // Retries with "en-US" when applying the chosen culture throws.
                SetUICulture("en-US");
            }
        }

        private static void SetUICulture(string cultureStr)
        {
            // Applies one culture to both resource sets, the default Language of every
            // FrameworkElement, LocalizedMessages and the thread's formatting culture.
            AppResources.Culture = new CultureInfo(cultureStr);
            Res.Culture = new CultureInfo(cultureStr);
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(cultureStr)));
            LocalizedMessages.Culture = new CultureInfo(cultureStr);
            Thread.CurrentThread.CurrentCulture = new CultureInfo(cultureStr);
        }

        /// <summary>
        /// Called when an import or exported marked as an <see cref="ImportingConstructorAttribute"/> is first set.
        /// </summary>
        public void OnImportsSatisfied()
        {
            // Runs during ComposeParts, so the main window must already exist; the product is set
            // before Load.
            Current.MainWindow.DataContext = ViewModel;

            if (ViewModel != null)
            {
                ViewModel.CurrentProduct = Product.OEMWizard;
                ViewModel.Load();
            }
        }

        private void MergeResourceDictionaries()
        {
            "ResourceDictionaries imported".Out();
            // Dictionaries are appended in enumeration order, so later ones take precedence on
            // duplicate keys.
            foreach (ResourceDictionary dictionary in ApplicationResources)
            {
                Resources.MergedDictionaries.Add(dictionary);
            }
            
            "ResourceDictionaries merged".Out();
        }
    }
}
