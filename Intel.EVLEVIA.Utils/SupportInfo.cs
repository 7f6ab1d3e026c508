namespace Intel.EVLEVIA.Utils
{
    /// <summary>
    /// Texts of the support log; not localized.
    /// </summary>
    public static class SupportInfo
    {
        public const string AppEmailSettingsSuccess = "The application mail settings were saved.";
        public const string CheckForSWUpdateFails = "Checking for a software update failed.";
        public const string CheckSimpleTabError = "Checking the simple tab failed: {0}";
        public const string CheckUnconfigureFails = "Checking whether the service is unconfigured failed.";
        public const string ConfigurationError = "Configuration error.";
        public const string ConfigureFwAndServiceConfigured = "The firmware and the service were configured.";
        public const string CustomApplicationWithNoIconError = "The custom application {0} has no icon.";
        public const string CustomAppwithNoCommand = "The custom application {0} has no launch command.";
        public const string DeviceArrivalFails = "Handling a device arrival failed.";
        public const string DownloadFailedWithError = "Download failed with error {0}: {1}";
        public const string EnergySaverSettingsFails = "Applying the energy saver settings failed.";
        public const string FWProvisionFails = "Firmware provisioning failed: {0}";
        public const string FWUnProvisionFails = "Firmware unprovisioning failed.";
        public const string FwProvisionSuccess = "The firmware was provisioned.";
        public const string FwUnProvisionSuccess = "The firmware was unprovisioned.";
        public const string GetAlarmClockSettingsWithError = "Reading the alarm clock settings failed: {0}";
        public const string GetMailSettingsFails = "Reading the mail settings failed.";
        public const string HybridBottomAppInvalidSignature = "The hybrid application {0} has an invalid signature.";
        public const string HybridBottomAppLoadingFails = "Loading the hybrid application failed.";
        public const string HybridBottomAppNotExists = "The hybrid application {0} does not exist.";
        public const string HybridPopupFilterationFails = "Filtering the hybrid pop-up failed.";
        public const string IgnoreMessageSuccess = "The message was ignored.";
        public const string LaunchWindowsBackupFails = "Launching Windows Backup failed.";
        public const string LoadConfigurationError = "Loading the configuration failed.";
        public const string LoadingAppsFails = "Loading the applications failed.";
        public const string MonitoredSoftwareInvalidSignature = "The monitored software {0} has an invalid signature.";
        public const string PcHealthSettingsFails = "Applying the PC health settings failed.";
        public const string PlatformNotSupported = "This platform is not supported.";
        public const string ProvisioningModeError = "The firmware provisioning mode is not supported.";
        public const string SavingServiceDataFails = "Saving the service data failed.";
        public const string SetCultureFails = "Setting the culture failed.";
        public const string ShutdownIfExpired = "The product has expired and shuts down.";
        public const string StartEVLEVIAServiceFails = "Starting the service failed.";
        public const string SuspendNotSupported = "Suspend is not supported on this machine.";
        public const string SynchFwTimerFails = "Synchronizing the firmware timer failed: {0}";
        public const string UnsignedCustomApp = "The custom application {0} is not signed.";
        public const string UpdatePcHealthTaskFails = "Updating the PC health task {0} failed.";
        public const string WMIRegisterError = "Registering the WMI provider {0} failed.";
        public const string WidiAppNotInstalled = "The wireless display application is not installed.";
    }
}
