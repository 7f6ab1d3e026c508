using System;

namespace Intel.EVLEVIA.Utils
{
    /// <summary>
    /// All the messages that are presented to a customer. (Changing the messages will also require conversion of our localization platform)
    /// </summary>
    public enum MessagesId
    {
        /// <summary>
        /// Only None has an explicit value; every other member is numbered by its position, one
        /// more than the member above it. LogFileMoveError is 1 and LogFileWriteError is 3.
        /// Inserting, removing or reordering a member renumbers every member below it and breaks
        /// any stored number or localized resource keyed by the numeric value. New members belong
        /// at the end.
        /// </summary>
        None = 0,   
        LogFileMoveError,
        LogFileOpenError,
        LogFileWriteError,
        ServiceStartError,
        XmlFileLoadError,
        XmlFileSaveError,
        ServicePasswordTooLong,
        RemediationQuestionTooLong,
        ServiceConfigured,
        ChangeServicePassword,
        ResetRemediationInfo,
        MonitoredSwStoppedRunning,
        MonitoredSwNotRunning,
        SwMonitoringCreationFailed,
        UsbBlockingCreationFailed,
        SoftwareMonitorConfiguredSuccessfully,
        MonitoredSwReturnToRunning,
        MonitoredSwFailedAccessEvlevia,
        ServiceNotConfiguredError,
        FwError,
        FwUnknownError,
        UserIsNotAdministrator,
        FwNotConfigured,
        ProductName,
        WrongPassword,
        AdminPrivilegesRequired,
        ApplicationRequiresPrivileges,
        SoftwareMonitorApplicationName,
        Expired,
        HealthCenterTaskSettingsError,
        HealthCenterTaskSettingsErrorFormattedMessage,
        HealthCenterTaskConfigurationError,
        HealthCenterTaskConfigurationSuccess,
        HealthCenterTaskConfigurationSuccessFormattedMessage,
        CommunicationLayerException,
        CommunicationLayerExceptionFormatedMessage,
        FwUserPasswordTooLong,
        RemediationAnswerAnswerTooLong,
        UnknownError,
        HealthCenterTaskScheduleError,
        HealthCenterTaskScheduleErrorFormattedMessage,
        GeneralErrorWithErrorCodeFormattedMessage,
        InternalError,
        HealthCenterCantGetAlarmClock,
        SettingsError,
        AlarmClockSettingsError,
        UsbBlockingApplicationName,
        UsbBlockingPolicySet,
        UsbBlockingWhiteListSet,
        UsbBlockingDeviceBlocked,
        UsbBlockingDeviceBlockedDetails,
        InvalidHealthCenterTaskTypeFormattedMessage,
        HealthCenterDisabledTaskScheduleError,
        ServiceEnrollmentSuccess,
        FwAlreadyConfigured,
        AlarmClockSettingsSuccess,
        AlarmClockInconsistenceError,
        SoftwareMonitorConfigurationFilesMissingCorrupted,
        CriticalError,
        HealthCenterTaskSchedulerTasksDescription,
        GenericApplicationName,
        SetEmailSettings,
        EmailSettingsSuccess,
        SendTestEmail,
        SendTestMailFails,
        SentTestMailSuccess,
        MailClient,
        SendMailFails,
        SentMailSuccess,
        ApplicatioNameEmpty,
        ApplicationNameContainsIntelName,
        MissingOemLogo,
        SingleFormatPlaceholder,
        SendTestEmailSubject,
        SentTestMailBodyFormatted,
        ProductNameWithNoRestrictedMark,
        Warning,
        Error,
        Message,
        MailSubjectPluralFormatted,
        MailSubjectSingularFormatted,
        MailBodyHeaderPluralFormatted,
        MailBodyHeaderSingularFormatted,
        BackupRecover,
        MissingResellerLogo,
        AddApplicationWithNoIconError,
        AddApplicationWithNoNameError,
        MissingDesktopIcon,
        MissingTrayIconSuccess,
        MissingTrayIconWarning,
        MissingTrayIconError,
        MissingAccentColor,
        AccentColorIsIntelError,
        EnergySaverDescription,
        EnergySaverApplicationName,
        UsbBlockerDescription,
        WirelessDisplayDescription,
        WirelessDisplayApplicationName,
        DataBackupAndRestoreApplicationName,
        PcHealthApplicationName,
        MissingCompanyNameInContactDetails,
        MissingSupportPhoneNumbersInContactDetails,
        MissingSupportEmailAndWebsiteInContactDetails,
        ReplaceString,
        RestoreDefaultString,
        SupportPhoneNumberDefaultString,
        CompanyWebsiteDescription,
        CompanyMailingAddress,
        MissingSoftwareMonitorApplicationName,
        MissingSoftwareMonitorExecutableName,
        DuplicateSoftwareMonitorApplicationName,
        BackupRecoverTaskName,
        ServiceDescription,
        BackupPartitionExist,
        PoweredByIntelString,
        Eula,
        SwMonitorNotSetupToMonitorStatusString,
        SwMonitorDisabledStatusString,
        SwMonitorRunningStatusString,
        SwMonitorUnInstalledStatusString,
        SwMonitorNotMonitoredYetStatusString,
        DuplicateCustomApplicationName,
        SwMonitorAttempingToMonitorMoreThanMax,
        SwMonitorAttempingToShowMoreThanMax,
        FirefoxIsUpError,
        SendMailFailsInfo,
        BackupRecoverTaskScheduleError,
        InvalidSupportEmailInContactDetails,
        TasksString,
        AddApplicationNoIcoExtension,
        /// <summary>
        /// PcHealthDescription and PCHealthDescription differ only in letter case. They are
        /// separate members with separate values.
        /// </summary>
        PcHealthDescription,
        FailedToGetUpdateStatusWithError,
        FailedToGetUpdateStatus,
        UpdateIsAvailable,
        PCHealthDescription,
        PlatformTypeNotSupported,
        UnsignedXmlWarningFormatted,
        NoXmlSignature,
        MultipleXmlSignatures,
        InvalidSignature,
        InvalidCertificate,
        ServiceStart,
        ServiceStop,
        DeletedOrCorruptedServiceData,
        DeletedOrCorruptedMessagesData,
        PassCertificationStep,
        DuplicateCertificate,
        IntelLicenseAgreement,
        WizardMissingLicenseAgreement,
        HealthCenterConfigurationFilesMissingCorrupted,
        TangoCreekAgreement,
        XmlCorruptedFileFormatted,
        XmlWarningInvalidCertificateFormatted,
        XmlWarningInvalidCertificateOfflineRevocationFormatted,
        FailedToLoadCulture,
        MessagePasswordLock,
        MessagePasswordLockReboot,
        MessageSecurityAnswerLock,
        MessageSecurityAnswerReboot,
        PowerSettingsNotSupported,
        MessageServiceNotRunning,
        MessageServiceNotRunningUninstall,
        EnergySaverTaskSettingsError,
        EnergySaverTaskSettingsErrorFormattedMessage,
        EnergySaverTaskConfigurationError,
        EnergySaverTaskConfigurationSuccess,
        EnergySaverTaskConfigurationSuccessFormattedMessage,
        EnergySaverCantGetAlarmClock,
        InvalidEnergySaverTaskTypeFormattedMessage,
        EnergySaverTaskSchedulerTasksDescription,
        EnergySaverSleepWarning1,
        EnergySaverSleepWarning2,
        CompanyNameTitle,
        CompanySupportEmailDescriptionTitle,
        CompanyWebSiteTitle,
        CompanySupportPhoneNumberTitle,
        UnsignedCustomizedXml,
        MessagePleaseWait,
        ApplicationSettingsViewModel_OverrideSettingsAdminControl,
        PassCertificationStep1,
        IntelCodeCompromisedCanContinue,
        IntelCodeCompromisedCannotContinue,
        MessageEVLEVIANotConfigured_Text1,
        MessageEVLEVIANotConfigured_Text2,
        MessageEVLEVIANotConfigured_Text3,
        MessageEVLEVIANotConfigured_Text4,
        MessageEVLEVIANotConfigured_Text5,
        MessageEVLEVIANotConfigured_Text6,
        HealthCenterTaskCorrupted,
        MonitoredSwCorrupted,
        SetupCompleteViewModel_Powered_by_Intel_Small_Business,
        UnknownDeviceWasBlocked,
        RemediationAnswersStrengthLessThanPassword,
        NoAction,
        RunNow,
        Restart,
        EvleviaIsvInstallationAgreement,
        Reconfigure,
        RepairFailed,
        FailedToRerunTask,
        FailedToReconfigureTask,
        FailedToRestartService,
        UnsupportedPlatform,
        AlertWasIgnored,
        AlertWasIgnoredFormattedMessage,
        FileHistoryServiceIsRuning,
        FhsvcIsOffButServiceIsOn,
        FileHistory,
        HealthCenterTaskIncomplete,
        ImageFiles,
        TextFiles,
        ExeFiles,
        IconFiles,
        PfxFile,
        SuspendNotSupported,
        MicrosoftBackupsettingsChanged,
        MessageWithReason,
        IsvRegisterUpdate,
        IsvUnregisterUpdate,
        /// <summary>
        /// This is the last member. Appending after it leaves every existing value unchanged.
        /// </summary>
        IsvUpdateRegistration,
    }
    public enum NonLocalizedMessagesId
    {
        /// <summary>
        /// None is 0. Every other member has an explicit value in one contiguous run from 28672 up
        /// to 28707. Because each value is fixed, members may be reordered without changing their
        /// numbers, but a new member needs a new, unused value.
        /// </summary>
        None = 0,
        /// <summary>
        /// The block starts at 28672. The MessagesId values run from 0 up to a little over two
        /// hundred, so the two sets of numbers stay apart.
        /// </summary>
        ReservedForSafeCode = 28672,
        ServiceEventLogName = 28673,
        GuiEventLogName = 28674,
        AppDataPath = 28675,
        ServiceDataFileName = 28676,
        IntelSoftwareMonitorData = 28677,
        SoftwareMonitorData = 28678,
        IntelHealthCenterData = 28679,
        ProgramDataFolderName = 28680,
        SynoLorMessagesData = 28681,
        UiSettingsDataXmlFile = 28682,
        UiApplicationsOrderData = 28683,
        UiApplicationsData = 28684,
        EventLogLogName = 28685,
        MailProvidersData = 28686,
        IntelPlainName = 28687,
        SoftwareMonitorOrderAndDefaultToMonitorData = 28688,
        HybridSettingsDataString = 28689,
        HybridCommonSettingDataString = 28690,
        AutoUpdateDataXmlFile = 28691,
        LogsFolderName = 28692,
        HealthCenterData = 28693,
        HealthCenterOrderAndDefaultRecommendedData = 28694,
        ResellerUiSettingsDataXmlFile = 28695,
        /// <summary>
        /// AppDataPath1 and ProgramDataFolderName1 are separate members with their own values. They
        /// are distinct from AppDataPath (28675) and ProgramDataFolderName (28680).
        /// </summary>
        AppDataPath1 = 28696,
        ProgramDataFolderName1 = 28697,
        PCHealthEnglishName = 28698,
        SWMonitorEnglishName = 28699,
        BackupAndRestoreEnglishName = 28700,
        USBBlockerEnglishName = 28701,
        WirelessDisplayEnglishName = 28702,
        EnergySaverEnglishName = 28703,
                GuiData = 28704,
        IntelPlainNameEnglish = 28705,
        IntelEnergySaverData = 28706,
        /// <summary>
        /// 28707 is the highest value in use. The next free value is 28708.
        /// </summary>
        CommonUiSettingsDataXmlFile = 28707,
    }

    /// <summary>
    /// Version of Setup
    /// </summary>
    public enum Version
    {
        /// <summary>
        /// The values are explicit, so comparisons such as "at least Windows7" follow the numeric
        /// order 0 &lt; 1 &lt; 2. EarlierVersion is also the default value of an unassigned field
        /// of this type.
        /// </summary>
        EarlierVersion = 0,
        Windows7 = 1,
        Windows8 = 2,
    };

    /// <summary>
    /// Values before 20482 count up from zero: OK is 0, InternalError 1, NoAvailableConnection 2.
    /// From 20482 each member takes the previous value plus one, so ServiceRequestError is 20483
    /// and NoAdminRight is 20490. Adding a member between two explicit values shifts every implicit
    /// value after it.
    /// </summary>
    public enum UpdateCommandStatus
    {
        OK = 0,
        InternalError,
        NoAvailableConnection,
        UnknownServiceOffering = 20482,
        ServiceRequestError,
        RequestTimeout,
        ServiceInternalError,
        UpdateServiceBusy,
        UpdateServiceNotInstalled,
        ServiceProxyLoadError,
        BadParameter,
        NoAdminRight,
        SafeModeNotInstalled = 204491,
        /// <summary>
        /// DownloadError is pinned to 20492, so InstallError is 20493. Adding a member here shifts
        /// InstallError.
        /// </summary>
        DownloadError = 20492,
        InstallError,
    }
    /// <summary>
    /// Members are numbered by position, from NoUpdateAvaliable at 0 to InstallInProgress at 4. The
    /// order matches the progress of an update: available, downloading, ready, installing. A
    /// default value of this type reads as NoUpdateAvaliable, and reordering the members changes
    /// every stored or transmitted value.
    /// </summary>
    public enum EvleviaUpdateStatus
    {
        NoUpdateAvaliable,
        UpdateAvailable,
        DownloadInProgress,
        ReadyToInstall,
        InstallInProgress,
    }
}
