/*
 * Builds the list of carousel applets shown in the UI. Applications come from the service as ISV
 * records through GetIsvApplicationsData. For each one, AddApplicationToAppletsIfNeeded either
 * reuses a matching existing view model or, after ValidateApp and a signature check of the launch
 * file, creates one with CreateNewAppletViewModel. The wireless display application is kept only
 * when CheckWifiOnPc finds a signed widget executable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using Intel.EVLEVIA.Common;
using Intel.EVLEVIA.Common.Configuration;
using Intel.EVLEVIA.Common.Contracts;
using Intel.EVLEVIA.Common.UI.Properties;
using Intel.EVLEVIA.Common.UI.ViewModels;
using Intel.EVLEVIA.IsvSdk.Common;
using Intel.EVLEVIA.ServiceManager.Common.WMI;
using Intel.EVLEVIA.Security.Authenticode;
using Intel.EVLEVIA.Utils;
using Microsoft.Win32;
using Intel.EVLEVIA.ThirdPartyApp.UI.ViewModel;
using CarouselControl;

namespace Intel.EVLEVIA.UI
{
    public static class AppletsManager
    {
       public static void AddApplicationToAppletsIfNeeded(ApplicationModelBase app, IEnumerable<object> currentApplets,
            List<object> applets)
        {
            // Any exception, including a cast failure when currentApplets holds another type, is
            // logged and leaves applets unchanged from that point.
            try
            {
                //Find existing applet for application
                foreach (ApplicationViewModelBase am in currentApplets.Cast<ApplicationViewModelBase>().Where(am =>
                        am != null && (am.Guid != Guid.Empty && am.Guid == app.Guid)))
                {
                    //WidiApplication
                    if (app.Guid == GlobalApplicationInfo.WirelessDisplayGuid)
                    {
                        // The wireless display applet is reused only when a signed widget
                        // executable is present; otherwise the support log notes it is missing.
                        if(CheckWifiOnPc())
                        {
                            applets.Add(am);
                        }
                        else
                        {
                            EvleviaLogger.Instance.SupportInfo(SupportInfo.WidiAppNotInstalled);
                        }
                        
                        // Returning here stops the lookup, so it never falls through to creating a
                        // duplicate applet.
                        return;
                    }
                    //Application except wifi
                    applets.Add(am);
                    // Only the first existing applet with the same non-empty Guid is added.
                    return;
                }

                //Create new applet
                if (!ValidateApp(app))
                    return;
                
                // A new applet needs a trusted signature on its launch file (the file ValidateApp
                // found, after environment expansion); an unsigned file is logged and left out.
                if (app.LaunchCommand != null && Authenticode.VerifyFileTrust(Environment.ExpandEnvironmentVariables(app.LaunchCommand)))
                {
                    // New view models are built only for applications that pass validation and the
                    // signature check.
                    applets.Add(CreateNewAppletViewModel(app));
                }
                else
                {
                    EvleviaLogger.Instance.Error(string.Format(SupportInfo.UnsignedCustomApp, app.ApplicationName));
                }
            }
            catch (Exception exp)
            {               
                EvleviaLogger.Instance.Error(exp, SupportInfo.LoadingAppsFails);
            }
        }

        public static Intel.EVLEVIA.ThirdPartyApp.UI.ViewModel.ApplicationViewModel CreateNewAppletViewModel(ApplicationModelBase app)
        {

            var model = new Intel.EVLEVIA.ThirdPartyApp.UI.ApplicationModel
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

            // The summary view model receives the launch data and DescriptionImage, while the
            // model carries LargeImage.
            return new Intel.EVLEVIA.ThirdPartyApp.UI.ViewModel.ApplicationViewModel(model)
                                                                   {
                                                                       SummaryViewModel =
                                                                           new Intel.EVLEVIA.ThirdPartyApp.UI.ViewModel.SummaryViewModel(app.LaunchCommand, app.LaunchCommandArguments, app.DescriptionImage,
                                                                                                    app.Description,
                                                                                                    app.DescriptionLinkUri, app.DescriptionLinkText, model)
                                                                       //Take ISV image
                                                                   };
        }

        public static bool ValidateApp(ApplicationModelBase app)
        {
            // Expansion lets launch commands use environment variables; a null LaunchCommand
            // throws here and is caught by the caller.
            var file = new FileInfo(Environment.ExpandEnvironmentVariables(app.LaunchCommand));
            if (!file.Exists)
            {
                // The checks run in order, and the first failure logs and returns false. A missing
                // file goes to the support log, while the other two failures are logged as errors.
                EvleviaLogger.Instance.SupportInfo(string.Format(SupportInfo.CustomAppwithNoCommand, app.ApplicationName));
                return false;
            }
            if(app.LargeImage==null)
            {
                EvleviaLogger.Instance.Error(string.Format(SupportInfo.CustomApplicationWithNoIconError, app.ApplicationName));
                return false;
            }
            if(string.IsNullOrEmpty(app.ApplicationName))
            {
                EvleviaLogger.Instance.Error(LocalizedMessages.GetUnlocalizedMessage(MessagesId.IsvApplicationNoName));
                return false;
            }
            return true;
        }
     
        public static  bool CheckWifiOnPc()
        {
            // Each path is the Windows drive joined directly to a resource path, so the resource
            // string must carry its own separator.
            var relativePathx64Exist = new FileInfo(WindowsUtils.GetCurrentWindowsInstalledDrive() + Resources.Win64_IntelWiDiWidget_exe);
            var relativePathx86Exist = new FileInfo(WindowsUtils.GetCurrentWindowsInstalledDrive() + Resources.Win32_IntelWiDiWidget_exe);
            // The 64-bit location is tried first; either location that exists and verifies is
            // enough.
            if (relativePathx64Exist.Exists && Authenticode.VerifyFileTrust(relativePathx64Exist.FullName))
            {
                return true;
            }
            if (relativePathx86Exist.Exists && Authenticode.VerifyFileTrust(relativePathx86Exist.FullName) )
            {
                return true;
            }
            return false;
        }
        public static List<ApplicationModelBase> GetIsvApplicationsData()
        {
            try
            {
                // Fetches the ISV records from the service through the restarting wrapper.
                var applications = EvleviaServiceController.ServiceGetInstancesRestarter(IsvCarouselApplications.GetInstances);                  
                    
                // ToList runs the mapping inside the try. Empty image strings become null images,
                // but a bad Guid or a relative DescriptionLinkUri throws here.
                return
                  applications.Cast<IsvCarouselApplications>().Select(applet => new ApplicationModelBase
                  {
                      ApplicationName = applet.ApplicationName,
                      Description = applet.Description,
                      LaunchCommand = applet.LaunchCommand,
                      LaunchCommandArguments = applet.LaunchCommandArguments,
                      LargeImage = string.IsNullOrEmpty(applet.LargeImage) ? null : new BitmapImage (new Uri(applet.LargeImage, UriKind.RelativeOrAbsolute)),
                      DescriptionImage = string.IsNullOrEmpty(applet.DescriptionImage) ? null : new BitmapImage (new Uri(applet.DescriptionImage,UriKind.RelativeOrAbsolute)),
                      DescriptionLinkText = applet.DescriptionLinkText,
                      DescriptionLinkUri = string.IsNullOrEmpty(applet.DescriptionLinkUri)? null : new Uri(applet.DescriptionLinkUri),
                      Guid = new Guid(applet.Guid)
                  }).ToList();
            }
            catch (Exception exp)
            {
                EvleviaLogger.Instance.Error("Failed to add isv application");
                EvleviaLogger.Instance.Error(exp);
                // One bad record discards the whole list, so callers receive null rather than a
                // partial result.
                return null;
            }
        }
    }
}
