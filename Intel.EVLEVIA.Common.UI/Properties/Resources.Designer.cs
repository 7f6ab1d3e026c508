namespace Intel.EVLEVIA.Common.UI.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The texts of the UI (Resources.resx), looked up in the culture Culture, else the UI culture.
    /// </summary>
    public class Resources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        /// <summary>
        /// The resource manager of these texts.
        /// </summary>
        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("Intel.EVLEVIA.Common.UI.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// The culture of the texts; null for the current UI culture.
        /// </summary>
        public static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        /// <summary>
        /// About
        /// </summary>
        public static string About
        {
            get { return ResourceManager.GetString("About", resourceCulture); }
        }

        /// <summary>
        /// {0} helps a small business keep its PCs healthy, backed up and secure.
        /// </summary>
        public static string AboutDetailsView_AppDescription
        {
            get { return ResourceManager.GetString("AboutDetailsView_AppDescription", resourceCulture); }
        }

        /// <summary>
        /// Version {0}.{1}.{2}.{3}
        /// </summary>
        public static string AboutDetailsView_AppVersion
        {
            get { return ResourceManager.GetString("AboutDetailsView_AppVersion", resourceCulture); }
        }

        /// <summary>
        /// All applications
        /// </summary>
        public static string AlertCenterDetailsView_AllApplications
        {
            get { return ResourceManager.GetString("AlertCenterDetailsView_AllApplications", resourceCulture); }
        }

        /// <summary>
        /// Error
        /// </summary>
        public static string AlertCenterDetailsView_Error
        {
            get { return ResourceManager.GetString("AlertCenterDetailsView_Error", resourceCulture); }
        }

        /// <summary>
        /// Success
        /// </summary>
        public static string AlertCenterDetailsView_Successful
        {
            get { return ResourceManager.GetString("AlertCenterDetailsView_Successful", resourceCulture); }
        }

        /// <summary>
        /// All statuses
        /// </summary>
        public static string AlertCenterDetailsViewModel_AllStatuses
        {
            get { return ResourceManager.GetString("AlertCenterDetailsViewModel_AllStatuses", resourceCulture); }
        }

        /// <summary>
        /// No alerts
        /// </summary>
        public static string AlertCenterDetailsViewModel_None
        {
            get { return ResourceManager.GetString("AlertCenterDetailsViewModel_None", resourceCulture); }
        }

        /// <summary>
        /// Past 14 days
        /// </summary>
        public static string AlertCenterDetailsViewModel_Past14Days
        {
            get { return ResourceManager.GetString("AlertCenterDetailsViewModel_Past14Days", resourceCulture); }
        }

        /// <summary>
        /// Past 3 months
        /// </summary>
        public static string AlertCenterDetailsViewModel_Past3Months_Past
        {
            get { return ResourceManager.GetString("AlertCenterDetailsViewModel_Past3Months_Past", resourceCulture); }
        }

        /// <summary>
        /// Past 7 days
        /// </summary>
        public static string AlertCenterDetailsViewModel_Past7Days
        {
            get { return ResourceManager.GetString("AlertCenterDetailsViewModel_Past7Days", resourceCulture); }
        }

        /// <summary>
        /// Past month
        /// </summary>
        public static string AlertCenterDetailsViewModel_PastMonth
        {
            get { return ResourceManager.GetString("AlertCenterDetailsViewModel_PastMonth", resourceCulture); }
        }

        /// <summary>
        /// Warning
        /// </summary>
        public static string AlertCenterDetailsViewModel_Warning
        {
            get { return ResourceManager.GetString("AlertCenterDetailsViewModel_Warning", resourceCulture); }
        }

        /// <summary>
        /// Alert Center
        /// </summary>
        public static string AlertCenterViewModel_Title_Alert_Center
        {
            get { return ResourceManager.GetString("AlertCenterViewModel_Title_Alert_Center", resourceCulture); }
        }

        /// <summary>
        /// ALERTS
        /// </summary>
        public static string ALERTS_
        {
            get { return ResourceManager.GetString("ALERTS_", resourceCulture); }
        }

        /// <summary>
        /// This PC does not support the product. The application will close.
        /// </summary>
        public static string App_Shutdown_UnsupportedPlatform
        {
            get { return ResourceManager.GetString("App_Shutdown_UnsupportedPlatform", resourceCulture); }
        }

        /// <summary>
        /// The licence term of the product has ended. The application will close.
        /// </summary>
        public static string App_ShutdownIfExpired
        {
            get { return ResourceManager.GetString("App_ShutdownIfExpired", resourceCulture); }
        }

        /// <summary>
        /// Back up your files on a schedule and restore them when you need them.
        /// </summary>
        public static string ApplicationModel_ApplicationModel_Backup_ShortDescription
        {
            get { return ResourceManager.GetString("ApplicationModel_ApplicationModel_Backup_ShortDescription", resourceCulture); }
        }

        /// <summary>
        /// Settings
        /// </summary>
        public static string ApplicationSettingsView_Settings
        {
            get { return ResourceManager.GetString("ApplicationSettingsView_Settings", resourceCulture); }
        }

        /// <summary>
        /// The settings could not be saved.
        /// </summary>
        public static string ApplicationSettingsViewModel_ErrorSavingPassword
        {
            get { return ResourceManager.GetString("ApplicationSettingsViewModel_ErrorSavingPassword", resourceCulture); }
        }

        /// <summary>
        /// Configure the product
        /// </summary>
        public static string ApplicationSettingsViewModel_OverrideSettings
        {
            get { return ResourceManager.GetString("ApplicationSettingsViewModel_OverrideSettings", resourceCulture); }
        }

        /// <summary>
        /// You are backing up files daily at {0}.
        /// </summary>
        public static string BackupRecover_BackupScheduleString_You_are_backing_up_files_daily
        {
            get { return ResourceManager.GetString("BackupRecover_BackupScheduleString_You_are_backing_up_files_daily", resourceCulture); }
        }

        /// <summary>
        /// You are backing up files on day {0} of each month at {1}.
        /// </summary>
        public static string BackupRecover_BackupScheduleString_You_are_backing_up_files_on_the__0__of_each_month
        {
            get { return ResourceManager.GetString("BackupRecover_BackupScheduleString_You_are_backing_up_files_on_the__0__of_each_month", resourceCulture); }
        }

        /// <summary>
        /// You are backing up files on the last day of each month at {0}.
        /// </summary>
        public static string BackupRecover_BackupScheduleString_You_are_backing_up_files_on_the_last_day_of_each_month_
        {
            get { return ResourceManager.GetString("BackupRecover_BackupScheduleString_You_are_backing_up_files_on_the_last_day_of_each_month_", resourceCulture); }
        }

        /// <summary>
        /// You are backing up files weekly, every {0} at {1}.
        /// </summary>
        public static string BackupRecover_BackupScheduleString_You_are_backing_up_weekly
        {
            get { return ResourceManager.GetString("BackupRecover_BackupScheduleString_You_are_backing_up_weekly", resourceCulture); }
        }

        /// <summary>
        /// The backup partition could not be created.
        /// </summary>
        public static string BackupRecover_OutsideOfficeScenarioViewModel_CreatePartitionFailed
        {
            get { return ResourceManager.GetString("BackupRecover_OutsideOfficeScenarioViewModel_CreatePartitionFailed", resourceCulture); }
        }

        /// <summary>
        /// Not yet set up
        /// </summary>
        public static string BackupRecover_SummaryViewModel_NotYetSetUp
        {
            get { return ResourceManager.GetString("BackupRecover_SummaryViewModel_NotYetSetUp", resourceCulture); }
        }

        /// <summary>
        /// Last backup
        /// </summary>
        public static string BackupRecover_Tasks_Last_Backup
        {
            get { return ResourceManager.GetString("BackupRecover_Tasks_Last_Backup", resourceCulture); }
        }

        /// <summary>
        /// Next backup
        /// </summary>
        public static string BackupRecover_Tasks_Next_Backup
        {
            get { return ResourceManager.GetString("BackupRecover_Tasks_Next_Backup", resourceCulture); }
        }

        /// <summary>
        /// The update service was given a wrong parameter.
        /// </summary>
        public static string BadParameter
        {
            get { return ResourceManager.GetString("BadParameter", resourceCulture); }
        }

        /// <summary>
        /// case studies
        /// </summary>
        public static string CaseStudies
        {
            get { return ResourceManager.GetString("CaseStudies", resourceCulture); }
        }

        /// <summary>
        /// Checking for updates failed.
        /// </summary>
        public static string CheckUpdateError
        {
            get { return ResourceManager.GetString("CheckUpdateError", resourceCulture); }
        }

        /// <summary>
        /// Configured
        /// </summary>
        public static string Configured
        {
            get { return ResourceManager.GetString("Configured", resourceCulture); }
        }

        /// <summary>
        /// Daily
        /// </summary>
        public static string Daily
        {
            get { return ResourceManager.GetString("Daily", resourceCulture); }
        }

        /// <summary>
        /// Data Backup and Restore
        /// </summary>
        public static string Data_Backup_and_Restore_App_Name
        {
            get { return ResourceManager.GetString("Data_Backup_and_Restore_App_Name", resourceCulture); }
        }

        /// <summary>
        /// DEVICES
        /// </summary>
        public static string DEVICES
        {
            get { return ResourceManager.GetString("DEVICES", resourceCulture); }
        }

        /// <summary>
        /// Close
        /// </summary>
        public static string DialogView_Close
        {
            get { return ResourceManager.GetString("DialogView_Close", resourceCulture); }
        }

        /// <summary>
        /// Disabled
        /// </summary>
        public static string Disabled
        {
            get { return ResourceManager.GetString("Disabled", resourceCulture); }
        }

        /// <summary>
        /// Download
        /// </summary>
        public static string Download
        {
            get { return ResourceManager.GetString("Download", resourceCulture); }
        }

        /// <summary>
        /// The update could not be downloaded.
        /// </summary>
        public static string DownloadError
        {
            get { return ResourceManager.GetString("DownloadError", resourceCulture); }
        }

        /// <summary>
        /// The download failed with status {0}: {1}
        /// </summary>
        public static string DownloadFailedWithError
        {
            get { return ResourceManager.GetString("DownloadFailedWithError", resourceCulture); }
        }

        /// <summary>
        /// This value is not valid.
        /// </summary>
        public static string EmailSettingsInvalidField
        {
            get { return ResourceManager.GetString("EmailSettingsInvalidField", resourceCulture); }
        }

        /// <summary>
        /// This field is required.
        /// </summary>
        public static string EmailSettingsRequiredField
        {
            get { return ResourceManager.GetString("EmailSettingsRequiredField", resourceCulture); }
        }

        /// <summary>
        /// {0} can send alerts by e-mail. Enter the settings of your mail server.
        /// </summary>
        public static string EmailSettingsViewModel_SendMailDescription
        {
            get { return ResourceManager.GetString("EmailSettingsViewModel_SendMailDescription", resourceCulture); }
        }

        /// <summary>
        /// Energy Saver
        /// </summary>
        public static string EnergySaver
        {
            get { return ResourceManager.GetString("EnergySaver", resourceCulture); }
        }

        /// <summary>
        /// Entertainment devices
        /// </summary>
        public static string Entertainment
        {
            get { return ResourceManager.GetString("Entertainment", resourceCulture); }
        }

        /// <summary>
        /// Every hour
        /// </summary>
        public static string Every_hour
        {
            get { return ResourceManager.GetString("Every_hour", resourceCulture); }
        }

        /// <summary>
        /// Every {0} minutes
        /// </summary>
        public static string Every_Minutes
        {
            get { return ResourceManager.GetString("Every_Minutes", resourceCulture); }
        }

        /// <summary>
        /// Every {0} days
        /// </summary>
        public static string Every_x_Days
        {
            get { return ResourceManager.GetString("Every_x_Days", resourceCulture); }
        }

        /// <summary>
        /// Every {0} hours
        /// </summary>
        public static string Every_x_Hours
        {
            get { return ResourceManager.GetString("Every_x_Hours", resourceCulture); }
        }

        /// <summary>
        /// The application {0} from {1} asks to be added to {2}. Do you allow it?
        /// </summary>
        public static string EvleviaIsvInstallationAgreement
        {
            get { return ResourceManager.GetString("EvleviaIsvInstallationAgreement", resourceCulture); }
        }

        /// <summary>
        /// EXCEPTIONS
        /// </summary>
        public static string EXCEPTIONS
        {
            get { return ResourceManager.GetString("EXCEPTIONS", resourceCulture); }
        }

        /// <summary>
        /// Failed
        /// </summary>
        public static string Failed
        {
            get { return ResourceManager.GetString("Failed", resourceCulture); }
        }

        /// <summary>
        /// Keep copies of your files with File History, so that you can get th...
        /// </summary>
        public static string FileHistoryDescription
        {
            get { return ResourceManager.GetString("FileHistoryDescription", resourceCulture); }
        }

        /// <summary>
        /// Frequency
        /// </summary>
        public static string Frequency
        {
            get { return ResourceManager.GetString("Frequency", resourceCulture); }
        }

        /// <summary>
        /// Friday
        /// </summary>
        public static string Friday_day
        {
            get { return ResourceManager.GetString("Friday_day", resourceCulture); }
        }

        /// <summary>
        /// Small Business Community
        /// </summary>
        public static string HelpDetailsView_Intel_Small_Business_Community
        {
            get { return ResourceManager.GetString("HelpDetailsView_Intel_Small_Business_Community", resourceCulture); }
        }

        /// <summary>
        /// To learn how to use the product, visit Product Support.
        /// </summary>
        public static string HelpDetailsViewModel__learnHowTo
        {
            get { return ResourceManager.GetString("HelpDetailsViewModel__learnHowTo", resourceCulture); }
        }

        /// <summary>
        /// Browse case studies to see how other businesses use the product.
        /// </summary>
        public static string HelpDetailsViewModel_BrowseCaseStudies
        {
            get { return ResourceManager.GetString("HelpDetailsViewModel_BrowseCaseStudies", resourceCulture); }
        }

        /// <summary>
        /// Product Support
        /// </summary>
        public static string HelpDetailsViewModel_EVLEVIASupport
        {
            get { return ResourceManager.GetString("HelpDetailsViewModel_EVLEVIASupport", resourceCulture); }
        }

        /// <summary>
        /// Visit the Small Business Community to share tips with other users.
        /// </summary>
        public static string HelpDetailsViewModel_Visit_the_Intel
        {
            get { return ResourceManager.GetString("HelpDetailsViewModel_Visit_the_Intel", resourceCulture); }
        }

        /// <summary>
        /// Ignore
        /// </summary>
        public static string Ignore
        {
            get { return ResourceManager.GetString("Ignore", resourceCulture); }
        }

        /// <summary>
        /// Run now
        /// </summary>
        public static string HealthCenter_RunNow
        {
            get { return ResourceManager.GetString("HealthCenter_RunNow", resourceCulture); }
        }

        /// <summary>
        /// Allow
        /// </summary>
        public static string UsbBlocker_AllowDevices
        {
            get { return ResourceManager.GetString("UsbBlocker_AllowDevices", resourceCulture); }
        }

        /// <summary>
        /// Refresh
        /// </summary>
        public static string UsbBlocker_Refresh
        {
            get { return ResourceManager.GetString("UsbBlocker_Refresh", resourceCulture); }
        }

        /// <summary>
        /// Remove
        /// </summary>
        public static string UsbBlocker_Remove
        {
            get { return ResourceManager.GetString("UsbBlocker_Remove", resourceCulture); }
        }

        /// <summary>
        /// No device is allowed as an exception.
        /// </summary>
        public static string UsbBlocker_NoExceptions
        {
            get { return ResourceManager.GetString("UsbBlocker_NoExceptions", resourceCulture); }
        }

        /// <summary>
        /// USB flash drives, external disks and card readers.
        /// </summary>
        public static string UsbBlocker_StorageDescription
        {
            get { return ResourceManager.GetString("UsbBlocker_StorageDescription", resourceCulture); }
        }

        /// <summary>
        /// Audio devices
        /// </summary>
        public static string UsbBlocker_AudioDevices
        {
            get { return ResourceManager.GetString("UsbBlocker_AudioDevices", resourceCulture); }
        }

        /// <summary>
        /// Headsets, speakers and microphones.
        /// </summary>
        public static string UsbBlocker_AudioDescription
        {
            get { return ResourceManager.GetString("UsbBlocker_AudioDescription", resourceCulture); }
        }

        /// <summary>
        /// Video devices
        /// </summary>
        public static string UsbBlocker_VideoDevices
        {
            get { return ResourceManager.GetString("UsbBlocker_VideoDevices", resourceCulture); }
        }

        /// <summary>
        /// Webcams and video capture devices.
        /// </summary>
        public static string UsbBlocker_VideoDescription
        {
            get { return ResourceManager.GetString("UsbBlocker_VideoDescription", resourceCulture); }
        }

        /// <summary>
        /// Import settings saved from another {0} PC, or export the settings o...
        /// </summary>
        public static string ImportExportSettingsViewModel_importSettingsDescription_
        {
            get { return ResourceManager.GetString("ImportExportSettingsViewModel_importSettingsDescription_", resourceCulture); }
        }

        /// <summary>
        /// Incomplete
        /// </summary>
        public static string Incomplete
        {
            get { return ResourceManager.GetString("Incomplete", resourceCulture); }
        }

        /// <summary>
        /// The update could not be installed.
        /// </summary>
        public static string InstallError
        {
            get { return ResourceManager.GetString("InstallError", resourceCulture); }
        }

        /// <summary>
        /// Intel Corporation
        /// </summary>
        public static string IntelContactInfo_CompanyName
        {
            get { return ResourceManager.GetString("IntelContactInfo_CompanyName", resourceCulture); }
        }

        /// <summary>
        /// support@example.com
        /// </summary>
        public static string IntelContactInfo_Email
        {
            get { return ResourceManager.GetString("IntelContactInfo_Email", resourceCulture); }
        }

        /// <summary>
        /// https://www.example.com/support
        /// </summary>
        public static string IntelContactInfo_Website
        {
            get { return ResourceManager.GetString("IntelContactInfo_Website", resourceCulture); }
        }

        /// <summary>
        /// An internal error occurred.
        /// </summary>
        public static string InternalError
        {
            get { return ResourceManager.GetString("InternalError", resourceCulture); }
        }

        /// <summary>
        /// Too many wrong passwords were entered: the settings of {0} are lock...
        /// </summary>
        public static string LoginService_Locked
        {
            get { return ResourceManager.GetString("LoginService_Locked", resourceCulture); }
        }

        /// <summary>
        /// The password is not correct. After one more wrong password the sett...
        /// </summary>
        public static string LoginService_OneAttemptLeft
        {
            get { return ResourceManager.GetString("LoginService_OneAttemptLeft", resourceCulture); }
        }

        /// <summary>
        /// Enter the password of {0}.
        /// </summary>
        public static string LoginView_Prompt
        {
            get { return ResourceManager.GetString("LoginView_Prompt", resourceCulture); }
        }

        /// <summary>
        /// Password
        /// </summary>
        public static string LoginView_Title
        {
            get { return ResourceManager.GetString("LoginView_Title", resourceCulture); }
        }

        /// <summary>
        /// Log in
        /// </summary>
        public static string MainViewModel_Login
        {
            get { return ResourceManager.GetString("MainViewModel_Login", resourceCulture); }
        }

        /// <summary>
        /// Log out
        /// </summary>
        public static string MainViewModel_Logout
        {
            get { return ResourceManager.GetString("MainViewModel_Logout", resourceCulture); }
        }

        /// <summary>
        /// Welcome to {0}. Select an application to see its status and settings.
        /// </summary>
        public static string MainViewModel_windowDescription
        {
            get { return ResourceManager.GetString("MainViewModel_windowDescription", resourceCulture); }
        }

        /// <summary>
        /// Contact
        /// </summary>
        public static string MainWindow_Contact
        {
            get { return ResourceManager.GetString("MainWindow_Contact", resourceCulture); }
        }

        /// <summary>
        /// Cancel
        /// </summary>
        public static string MessageBoxView_Cancel
        {
            get { return ResourceManager.GetString("MessageBoxView_Cancel", resourceCulture); }
        }

        /// <summary>
        /// Do not remind me again
        /// </summary>
        public static string MessageBoxView_DoNotShowAgain
        {
            get { return ResourceManager.GetString("MessageBoxView_DoNotShowAgain", resourceCulture); }
        }

        /// <summary>
        /// Error
        /// </summary>
        public static string MessageBoxView_Error
        {
            get { return ResourceManager.GetString("MessageBoxView_Error", resourceCulture); }
        }

        /// <summary>
        /// Information
        /// </summary>
        public static string MessageBoxView_Information
        {
            get { return ResourceManager.GetString("MessageBoxView_Information", resourceCulture); }
        }

        /// <summary>
        /// Warning
        /// </summary>
        public static string MessageBoxView_Warning
        {
            get { return ResourceManager.GetString("MessageBoxView_Warning", resourceCulture); }
        }

        /// <summary>
        /// Misconfigured
        /// </summary>
        public static string Misconfigured
        {
            get { return ResourceManager.GetString("Misconfigured", resourceCulture); }
        }

        /// <summary>
        /// Missed
        /// </summary>
        public static string Missed
        {
            get { return ResourceManager.GetString("Missed", resourceCulture); }
        }

        /// <summary>
        /// Monday
        /// </summary>
        public static string Monday_day
        {
            get { return ResourceManager.GetString("Monday_day", resourceCulture); }
        }

        /// <summary>
        /// Next
        /// </summary>
        public static string Next_Button
        {
            get { return ResourceManager.GetString("Next_Button", resourceCulture); }
        }

        /// <summary>
        /// No
        /// </summary>
        public static string NO
        {
            get { return ResourceManager.GetString("NO", resourceCulture); }
        }

        /// <summary>
        /// This needs administrator rights.
        /// </summary>
        public static string NoAdminRight
        {
            get { return ResourceManager.GetString("NoAdminRight", resourceCulture); }
        }

        /// <summary>
        /// None
        /// </summary>
        public static string None
        {
            get { return ResourceManager.GetString("None", resourceCulture); }
        }

        /// <summary>
        /// Not scheduled
        /// </summary>
        public static string Not_Scheduled
        {
            get { return ResourceManager.GetString("Not_Scheduled", resourceCulture); }
        }

        /// <summary>
        /// Check for updates
        /// </summary>
        public static string NotificationIconCheckForUpdate
        {
            get { return ResourceManager.GetString("NotificationIconCheckForUpdate", resourceCulture); }
        }

        /// <summary>
        /// Exit
        /// </summary>
        public static string NotificationIconExit
        {
            get { return ResourceManager.GetString("NotificationIconExit", resourceCulture); }
        }

        /// <summary>
        /// Open
        /// </summary>
        public static string NotificationIconOpenApplication
        {
            get { return ResourceManager.GetString("NotificationIconOpenApplication", resourceCulture); }
        }

        /// <summary>
        /// Off
        /// </summary>
        public static string OFF
        {
            get { return ResourceManager.GetString("OFF", resourceCulture); }
        }

        /// <summary>
        /// Office devices
        /// </summary>
        public static string OfficeDevice
        {
            get { return ResourceManager.GetString("OfficeDevice", resourceCulture); }
        }

        /// <summary>
        /// OK
        /// </summary>
        public static string OK
        {
            get { return ResourceManager.GetString("OK", resourceCulture); }
        }

        /// <summary>
        /// On
        /// </summary>
        public static string ON
        {
            get { return ResourceManager.GetString("ON", resourceCulture); }
        }

        /// <summary>
        /// Other devices
        /// </summary>
        public static string OtherDevice
        {
            get { return ResourceManager.GetString("OtherDevice", resourceCulture); }
        }

        /// <summary>
        /// The password is not correct.
        /// </summary>
        public static string PasswordProtectionView_InvalidPassword
        {
            get { return ResourceManager.GetString("PasswordProtectionView_InvalidPassword", resourceCulture); }
        }

        /// <summary>
        /// The passwords do not match.
        /// </summary>
        public static string PasswordProtectionView_PasswordDoNotMatch
        {
            get { return ResourceManager.GetString("PasswordProtectionView_PasswordDoNotMatch", resourceCulture); }
        }

        /// <summary>
        /// The password is too long.
        /// </summary>
        public static string PasswordProtectionView_PasswordIsTooLong
        {
            get { return ResourceManager.GetString("PasswordProtectionView_PasswordIsTooLong", resourceCulture); }
        }

        /// <summary>
        /// An answer is required.
        /// </summary>
        public static string PasswordProtectionView_RemediationAnswerRequired
        {
            get { return ResourceManager.GetString("PasswordProtectionView_RemediationAnswerRequired", resourceCulture); }
        }

        /// <summary>
        /// A question is required.
        /// </summary>
        public static string PasswordProtectionView_RemediationQuestionRequired
        {
            get { return ResourceManager.GetString("PasswordProtectionView_RemediationQuestionRequired", resourceCulture); }
        }

        /// <summary>
        /// Create a password to protect the settings of {0}.
        /// </summary>
        public static string PasswordProtectionViewModel_CreatePasswordDescription
        {
            get { return ResourceManager.GetString("PasswordProtectionViewModel_CreatePasswordDescription", resourceCulture); }
        }

        /// <summary>
        /// Without a password anyone using this PC can change the settings of ...
        /// </summary>
        public static string PasswordProtectionViewModel_WarningEmptyPassword
        {
            get { return ResourceManager.GetString("PasswordProtectionViewModel_WarningEmptyPassword", resourceCulture); }
        }

        /// <summary>
        /// PC health data corrupted
        /// </summary>
        public static string PcHealthCorruptedStatusString
        {
            get { return ResourceManager.GetString("PcHealthCorruptedStatusString", resourceCulture); }
        }

        /// <summary>
        /// Please wait...
        /// </summary>
        public static string ProgressBarDialogView_PleaseWait
        {
            get { return ResourceManager.GetString("ProgressBarDialogView_PleaseWait", resourceCulture); }
        }

        /// <summary>
        /// Repair
        /// </summary>
        public static string Repair
        {
            get { return ResourceManager.GetString("Repair", resourceCulture); }
        }

        /// <summary>
        /// The update service did not answer in time.
        /// </summary>
        public static string RequestTimeout
        {
            get { return ResourceManager.GetString("RequestTimeout", resourceCulture); }
        }

        /// <summary>
        /// RESTORE FILES
        /// </summary>
        public static string RestoreFilesViewModel_RestoreFilesViewModel_RESTORE_FILES
        {
            get { return ResourceManager.GetString("RestoreFilesViewModel_RestoreFilesViewModel_RESTORE_FILES", resourceCulture); }
        }

        /// <summary>
        /// Running
        /// </summary>
        public static string Running
        {
            get { return ResourceManager.GetString("Running", resourceCulture); }
        }

        /// <summary>
        /// Safe mode is not installed.
        /// </summary>
        public static string SafeModeNotInstalled
        {
            get { return ResourceManager.GetString("SafeModeNotInstalled", resourceCulture); }
        }

        /// <summary>
        /// Saturday
        /// </summary>
        public static string Saturday_day
        {
            get { return ResourceManager.GetString("Saturday_day", resourceCulture); }
        }

        /// <summary>
        /// Launch Windows Backup
        /// </summary>
        public static string ScenarioSelectionView_Launch_Windows_Backup
        {
            get { return ResourceManager.GetString("ScenarioSelectionView_Launch_Windows_Backup", resourceCulture); }
        }

        /// <summary>
        /// PC used outside the office
        /// </summary>
        public static string ScenarioSelectionView_OutsideTheOffice
        {
            get { return ResourceManager.GetString("ScenarioSelectionView_OutsideTheOffice", resourceCulture); }
        }

        /// <summary>
        /// To change the backup schedule, open Windows Backup and change its s...
        /// </summary>
        public static string ScenarioSelectionViewModel_ChangeBackupScheduleCommand_Change_Backup_Schedule
        {
            get { return ResourceManager.GetString("ScenarioSelectionViewModel_ChangeBackupScheduleCommand_Change_Backup_Schedule", resourceCulture); }
        }

        /// <summary>
        /// To change the schedule of the external backup, open Windows Backup ...
        /// </summary>
        public static string ScenarioSelectionViewModel_ChangeExternalBackupScheduleCommand_Change_External_Backup_Schedule
        {
            get { return ResourceManager.GetString("ScenarioSelectionViewModel_ChangeExternalBackupScheduleCommand_Change_External_Backup_Schedule", resourceCulture); }
        }

        /// <summary>
        /// What is the name of your first pet?
        /// </summary>
        public static string SecurityQuestionText01
        {
            get { return ResourceManager.GetString("SecurityQuestionText01", resourceCulture); }
        }

        /// <summary>
        /// In what city were you born?
        /// </summary>
        public static string SecurityQuestionText02
        {
            get { return ResourceManager.GetString("SecurityQuestionText02", resourceCulture); }
        }

        /// <summary>
        /// What is your mother's maiden name?
        /// </summary>
        public static string SecurityQuestionText03
        {
            get { return ResourceManager.GetString("SecurityQuestionText03", resourceCulture); }
        }

        /// <summary>
        /// What was the name of your first school?
        /// </summary>
        public static string SecurityQuestionText04
        {
            get { return ResourceManager.GetString("SecurityQuestionText04", resourceCulture); }
        }

        /// <summary>
        /// What was the make of your first car?
        /// </summary>
        public static string SecurityQuestionText05
        {
            get { return ResourceManager.GetString("SecurityQuestionText05", resourceCulture); }
        }

        /// <summary>
        /// What is the name of the street you grew up on?
        /// </summary>
        public static string SecurityQuestionText06
        {
            get { return ResourceManager.GetString("SecurityQuestionText06", resourceCulture); }
        }

        /// <summary>
        /// What is your favourite book?
        /// </summary>
        public static string SecurityQuestionText07
        {
            get { return ResourceManager.GetString("SecurityQuestionText07", resourceCulture); }
        }

        /// <summary>
        /// What was your childhood nickname?
        /// </summary>
        public static string SecurityQuestionText08
        {
            get { return ResourceManager.GetString("SecurityQuestionText08", resourceCulture); }
        }

        /// <summary>
        /// What is the middle name of your oldest sibling?
        /// </summary>
        public static string SecurityQuestionText09
        {
            get { return ResourceManager.GetString("SecurityQuestionText09", resourceCulture); }
        }

        /// <summary>
        /// In what city did your parents meet?
        /// </summary>
        public static string SecurityQuestionText10
        {
            get { return ResourceManager.GetString("SecurityQuestionText10", resourceCulture); }
        }

        /// <summary>
        /// What was your first job?
        /// </summary>
        public static string SecurityQuestionText11
        {
            get { return ResourceManager.GetString("SecurityQuestionText11", resourceCulture); }
        }

        /// <summary>
        /// What is your favourite film?
        /// </summary>
        public static string SecurityQuestionText12
        {
            get { return ResourceManager.GetString("SecurityQuestionText12", resourceCulture); }
        }

        /// <summary>
        /// What was the name of your best friend as a child?
        /// </summary>
        public static string SecurityQuestionText13
        {
            get { return ResourceManager.GetString("SecurityQuestionText13", resourceCulture); }
        }

        /// <summary>
        /// In what year did you finish school?
        /// </summary>
        public static string SecurityQuestionText14
        {
            get { return ResourceManager.GetString("SecurityQuestionText14", resourceCulture); }
        }

        /// <summary>
        /// The update service had an internal error.
        /// </summary>
        public static string ServiceInternalError
        {
            get { return ResourceManager.GetString("ServiceInternalError", resourceCulture); }
        }

        /// <summary>
        /// The update service client could not be loaded.
        /// </summary>
        public static string ServiceProxyLoadError
        {
            get { return ResourceManager.GetString("ServiceProxyLoadError", resourceCulture); }
        }

        /// <summary>
        /// The request to the update service failed.
        /// </summary>
        public static string ServiceRequestError
        {
            get { return ResourceManager.GetString("ServiceRequestError", resourceCulture); }
        }

        /// <summary>
        /// SETUP
        /// </summary>
        public static string SETUP
        {
            get { return ResourceManager.GetString("SETUP", resourceCulture); }
        }

        /// <summary>
        ///  powered by Small Business
        /// </summary>
        public static string SetupCompleteViewModel_Powered_by_Intel_Small_Business
        {
            get { return ResourceManager.GetString("SetupCompleteViewModel_Powered_by_Intel_Small_Business", resourceCulture); }
        }

        /// <summary>
        /// Restore defaults
        /// </summary>
        public static string SetupControl_RestoreDefaults
        {
            get { return ResourceManager.GetString("SetupControl_RestoreDefaults", resourceCulture); }
        }

        /// <summary>
        /// Save
        /// </summary>
        public static string SetupControl_Save
        {
            get { return ResourceManager.GetString("SetupControl_Save", resourceCulture); }
        }

        /// <summary>
        /// SCHEDULE
        /// </summary>
        public static string SetupDetailsView_Schedule
        {
            get { return ResourceManager.GetString("SetupDetailsView_Schedule", resourceCulture); }
        }

        /// <summary>
        /// Choose the days on which the PC wakes up and goes to sleep by itsel...
        /// </summary>
        public static string SetupViewModel_EnergySaver_Note
        {
            get { return ResourceManager.GetString("SetupViewModel_EnergySaver_Note", resourceCulture); }
        }

        /// <summary>
        /// Choose the scenario that matches how this PC is used.
        /// </summary>
        public static string SetupViewModel_SetupViewModel_Choose_the_scenario_matches_your_PC_
        {
            get { return ResourceManager.GetString("SetupViewModel_SetupViewModel_Choose_the_scenario_matches_your_PC_", resourceCulture); }
        }

        /// <summary>
        /// Choose whether e-mail alerts are sent for backup events.
        /// </summary>
        public static string SetupViewModel_SetupViewModel_Email_alerts_Choice
        {
            get { return ResourceManager.GetString("SetupViewModel_SetupViewModel_Email_alerts_Choice", resourceCulture); }
        }

        /// <summary>
        /// PC OUTSIDE THE OFFICE
        /// </summary>
        public static string SetupViewModel_SetupViewModel_PCOUTSIDE_THEOFFICE
        {
            get { return ResourceManager.GetString("SetupViewModel_SetupViewModel_PCOUTSIDE_THEOFFICE", resourceCulture); }
        }

        /// <summary>
        /// SCENARIO
        /// </summary>
        public static string SetupViewModel_SetupViewModel_SCENARIO
        {
            get { return ResourceManager.GetString("SetupViewModel_SetupViewModel_SCENARIO", resourceCulture); }
        }

        /// <summary>
        /// Software Monitor
        /// </summary>
        public static string Software_Monitor
        {
            get { return ResourceManager.GetString("Software_Monitor", resourceCulture); }
        }

        /// <summary>
        /// File History
        /// </summary>
        public static string SoftwareMonitor_FileHistory
        {
            get { return ResourceManager.GetString("SoftwareMonitor_FileHistory", resourceCulture); }
        }

        /// <summary>
        /// Ignored
        /// </summary>
        public static string SoftwareMonitorTaskViewModel_StatusString_Ignored
        {
            get { return ResourceManager.GetString("SoftwareMonitorTaskViewModel_StatusString_Ignored", resourceCulture); }
        }

        /// <summary>
        /// Software Update
        /// </summary>
        public static string SoftwareUpdate
        {
            get { return ResourceManager.GetString("SoftwareUpdate", resourceCulture); }
        }

        /// <summary>
        /// Storage devices
        /// </summary>
        public static string StorageDevice
        {
            get { return ResourceManager.GetString("StorageDevice", resourceCulture); }
        }

        /// <summary>
        /// Successful
        /// </summary>
        public static string Successful
        {
            get { return ResourceManager.GetString("Successful", resourceCulture); }
        }

        /// <summary>
        /// Sunday
        /// </summary>
        public static string Sunday_day
        {
            get { return ResourceManager.GetString("Sunday_day", resourceCulture); }
        }

        /// <summary>
        /// This PC does not support sleep, so the energy saver schedule cannot...
        /// </summary>
        public static string SuspendNotSupported
        {
            get { return ResourceManager.GetString("SuspendNotSupported", resourceCulture); }
        }

        /// <summary>
        /// Watch the software installed on this PC and get an alert when it ch...
        /// </summary>
        public static string swiNFOtEXT
        {
            get { return ResourceManager.GetString("swiNFOtEXT", resourceCulture); }
        }

        /// <summary>
        /// Update Consent Agreement
        /// </summary>
        public static string TangoCreekTermsAndConditionsViewModel_Update_Consent_Agreement
        {
            get { return ResourceManager.GetString("TangoCreekTermsAndConditionsViewModel_Update_Consent_Agreement", resourceCulture); }
        }

        /// <summary>
        /// License Agreement
        /// </summary>
        public static string TermsAndConditionsViewModel_License_Agreement
        {
            get { return ResourceManager.GetString("TermsAndConditionsViewModel_License_Agreement", resourceCulture); }
        }

        /// <summary>
        /// Thursday
        /// </summary>
        public static string Thursday_day
        {
            get { return ResourceManager.GetString("Thursday_day", resourceCulture); }
        }

        /// <summary>
        /// Troubleshoot Center
        /// </summary>
        public static string Troubleshoot_Center
        {
            get { return ResourceManager.GetString("Troubleshoot_Center", resourceCulture); }
        }

        /// <summary>
        /// Tuesday
        /// </summary>
        public static string Tuesday_day
        {
            get { return ResourceManager.GetString("Tuesday_day", resourceCulture); }
        }

        /// <summary>
        /// Unknown device
        /// </summary>
        public static string UnknownDevice
        {
            get { return ResourceManager.GetString("UnknownDevice", resourceCulture); }
        }

        /// <summary>
        /// The update service does not know this product.
        /// </summary>
        public static string UnknownServiceOffering
        {
            get { return ResourceManager.GetString("UnknownServiceOffering", resourceCulture); }
        }

        /// <summary>
        /// The update service is busy. Try again later.
        /// </summary>
        public static string UpdateServiceBusy
        {
            get { return ResourceManager.GetString("UpdateServiceBusy", resourceCulture); }
        }

        /// <summary>
        /// The update service is not installed.
        /// </summary>
        public static string UpdateServiceNotInstalled
        {
            get { return ResourceManager.GetString("UpdateServiceNotInstalled", resourceCulture); }
        }

        /// <summary>
        /// {0} checks for software updates and tells you when one is available.
        /// </summary>
        public static string UpdateSettingsDescription
        {
            get { return ResourceManager.GetString("UpdateSettingsDescription", resourceCulture); }
        }

        /// <summary>
        /// Audio and video device
        /// </summary>
        public static string UsbDetectedDevicesViewModel_AudioVideoDevice
        {
            get { return ResourceManager.GetString("UsbDetectedDevicesViewModel_AudioVideoDevice", resourceCulture); }
        }

        /// <summary>
        /// Device ID: 
        /// </summary>
        public static string UsbDetectedDevicesViewModel_DeviceID
        {
            get { return ResourceManager.GetString("UsbDetectedDevicesViewModel_DeviceID", resourceCulture); }
        }

        /// <summary>
        /// Wednesday
        /// </summary>
        public static string Wednesday_day
        {
            get { return ResourceManager.GetString("Wednesday_day", resourceCulture); }
        }

        /// <summary>
        /// Program Files\Intel\Intel WiDi\IntelWiDiWidget.exe
        /// </summary>
        public static string Win32_IntelWiDiWidget_exe
        {
            get { return ResourceManager.GetString("Win32_IntelWiDiWidget_exe", resourceCulture); }
        }

        /// <summary>
        /// Program Files (x86)\Intel\Intel WiDi\IntelWiDiWidget.exe
        /// </summary>
        public static string Win64_IntelWiDiWidget_exe
        {
            get { return ResourceManager.GetString("Win64_IntelWiDiWidget_exe", resourceCulture); }
        }

        /// <summary>
        /// Yes
        /// </summary>
        public static string YES
        {
            get { return ResourceManager.GetString("YES", resourceCulture); }
        }

        /// <summary>
        /// Back up now
        /// </summary>
        public static string BackupRecover_BackUpNow
        {
            get { return ResourceManager.GetString("BackupRecover_BackUpNow", resourceCulture); }
        }

        /// <summary>
        /// Restore files
        /// </summary>
        public static string BackupRecover_RestoreFiles
        {
            get { return ResourceManager.GetString("BackupRecover_RestoreFiles", resourceCulture); }
        }

        /// <summary>
        /// Open File History to browse the saved versions of your files and restore the ones you need.
        /// </summary>
        public static string BackupRecover_RestoreFilesDescription
        {
            get { return ResourceManager.GetString("BackupRecover_RestoreFilesDescription", resourceCulture); }
        }

        /// <summary>
        /// PC always in the office
        /// </summary>
        public static string BackupRecover_AlwaysInOffice
        {
            get { return ResourceManager.GetString("BackupRecover_AlwaysInOffice", resourceCulture); }
        }

        /// <summary>
        /// The PC is backed up by Windows Backup on a schedule.
        /// </summary>
        public static string BackupRecover_AlwaysInOfficeDescription
        {
            get { return ResourceManager.GetString("BackupRecover_AlwaysInOfficeDescription", resourceCulture); }
        }

        /// <summary>
        /// The PC keeps a backup on a partition of its own disk and a second one on an external drive.
        /// </summary>
        public static string BackupRecover_OutsideOfficeDescription
        {
            get { return ResourceManager.GetString("BackupRecover_OutsideOfficeDescription", resourceCulture); }
        }

        /// <summary>
        /// Which scenario fits?
        /// </summary>
        public static string BackupRecover_ScenarioHelp
        {
            get { return ResourceManager.GetString("BackupRecover_ScenarioHelp", resourceCulture); }
        }

        /// <summary>
        /// Choose "PC always in the office" for a desktop that stays connected to the office: Windows Backup saves it on a schedule. Choose "PC used outside the office" for a PC that travels: a backup partition is created on its disk so that backups run anywhere, and an external drive keeps a second copy.
        /// </summary>
        public static string BackupRecover_ScenarioHelpText
        {
            get { return ResourceManager.GetString("BackupRecover_ScenarioHelpText", resourceCulture); }
        }

        /// <summary>
        /// Change backup schedule
        /// </summary>
        public static string BackupRecover_ChangeBackupSchedule
        {
            get { return ResourceManager.GetString("BackupRecover_ChangeBackupSchedule", resourceCulture); }
        }

        /// <summary>
        /// Change external backup schedule
        /// </summary>
        public static string BackupRecover_ChangeExternalBackupSchedule
        {
            get { return ResourceManager.GetString("BackupRecover_ChangeExternalBackupSchedule", resourceCulture); }
        }

        /// <summary>
        /// A backup partition {0} of {1} GB ({2}% of the disk space) will be created.
        /// </summary>
        public static string BackupRecover_PartitionDrive
        {
            get { return ResourceManager.GetString("BackupRecover_PartitionDrive", resourceCulture); }
        }

        /// <summary>
        /// Creating the backup partition. This can take several minutes.
        /// </summary>
        public static string BackupRecover_CreatingVolume
        {
            get { return ResourceManager.GetString("BackupRecover_CreatingVolume", resourceCulture); }
        }

        /// <summary>
        /// The backup partition {0} is ready. Launch Windows Backup and choose it as the backup destination.
        /// </summary>
        public static string BackupRecover_StorageVolumeComplete
        {
            get { return ResourceManager.GetString("BackupRecover_StorageVolumeComplete", resourceCulture); }
        }

        /// <summary>
        /// Windows Backup is set up. Next, choose a drive for the external backup.
        /// </summary>
        public static string BackupRecover_WindowsBackupComplete
        {
            get { return ResourceManager.GetString("BackupRecover_WindowsBackupComplete", resourceCulture); }
        }

        /// <summary>
        /// Choose a drive for the external backup:
        /// </summary>
        public static string BackupRecover_ExternalBackup
        {
            get { return ResourceManager.GetString("BackupRecover_ExternalBackup", resourceCulture); }
        }

        /// <summary>
        /// Browse network
        /// </summary>
        public static string BackupRecover_BrowseNetwork
        {
            get { return ResourceManager.GetString("BackupRecover_BrowseNetwork", resourceCulture); }
        }

        /// <summary>
        /// Refresh
        /// </summary>
        public static string BackupRecover_Refresh
        {
            get { return ResourceManager.GetString("BackupRecover_Refresh", resourceCulture); }
        }

        /// <summary>
        /// {0:N0} of {1:N0} bytes free
        /// </summary>
        public static string BackupRecover_FreeSpace
        {
            get { return ResourceManager.GetString("BackupRecover_FreeSpace", resourceCulture); }
        }

        /// <summary>
        /// The backup is set up.
        /// </summary>
        public static string BackupRecover_SetupComplete
        {
            get { return ResourceManager.GetString("BackupRecover_SetupComplete", resourceCulture); }
        }

        /// <summary>
        /// Storage volume
        /// </summary>
        public static string BackupRecover_StepStorageVolume
        {
            get { return ResourceManager.GetString("BackupRecover_StepStorageVolume", resourceCulture); }
        }

        /// <summary>
        /// Local backup
        /// </summary>
        public static string BackupRecover_StepLocalBackup
        {
            get { return ResourceManager.GetString("BackupRecover_StepLocalBackup", resourceCulture); }
        }

        /// <summary>
        /// External backup
        /// </summary>
        public static string BackupRecover_StepExternalBackup
        {
            get { return ResourceManager.GetString("BackupRecover_StepExternalBackup", resourceCulture); }
        }

        /// <summary>
        /// Send e-mail alerts for backup events
        /// </summary>
        public static string BackupRecover_SendAlerts
        {
            get { return ResourceManager.GetString("BackupRecover_SendAlerts", resourceCulture); }
        }

        /// <summary>
        /// Recipients (separate addresses with ;)
        /// </summary>
        public static string BackupRecover_Recipients
        {
            get { return ResourceManager.GetString("BackupRecover_Recipients", resourceCulture); }
        }
    }
}
