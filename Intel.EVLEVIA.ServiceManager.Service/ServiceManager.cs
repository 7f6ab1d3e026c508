/*
 * Coordinates the service: enrolment and stored credentials (service, firmware user and
 * remediation), access checks, ISV registration data, message routing, firmware checks at start-up
 * and the periodic software-update check. Enrolment data, ISV lists and update data come from
 * composition, and every change is followed by _serviceData.Save(). Firmware calls go through the
 * static SynoLor manager, and any non-success status is turned into FwException. Start must run
 * before the update methods, because it creates the timer they reschedule and the hidden-form
 * thread that reports clock changes. Sensitive operations go through ValidateAccess, whose
 * password check also feeds the session locker.
 */
namespace Intel.EVLEVIA.ServiceManager.Service
{
    using Intel.EVLEVIA.Common;
    using Intel.EVLEVIA.Common.Configuration;
    using Intel.EVLEVIA.Common.Contracts;
    using Intel.EVLEVIA.Common.Unsafe;
    using Intel.EVLEVIA.ConfigurationData;
    using Intel.EVLEVIA.IsvSdk.Common;
    using Intel.EVLEVIA.ServiceManager.Common;
    using Intel.EVLEVIA.ServiceManager.Common.Contracts;
    using Intel.EVLEVIA.Utils;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Security;
    using System.Security.AccessControl;
    using System.Security.Cryptography;
    using System.Security.Principal;
    using System.Threading;
    using System.Windows.Forms;

    [Export(typeof(ServicePiece))]
    [Export(typeof(IServiceCredentials))]
    [Export(typeof(IOnTimeChange))]
    [Export(typeof(IServiceManager))]
    [Export(typeof(IServiceAccess))]
    internal sealed class ServiceManager : ServicePiece, IServiceManager, IServiceCredentials, IOnTimeChange, IServiceAccess, IDisposable
    {
        // Provision
        private const int DefaultFwPasswordLength = 16;
        /// <summary>
        /// The per-attempt timeout and the attempt count passed to FwOperationRetryer when
        /// OnTimeChange syncs the firmware clock.
        /// </summary>
        private readonly TimeSpan _fwRetryTimeout = TimeSpan.FromSeconds(20);
        private const int FwNumOfRetries = 5;

        /// <summary>
        /// The update query is tried up to three times per CheckForAvailableUpdate call, and a
        /// success breaks out early.
        /// </summary>
        private const int CheckForUpdateRetries = 3;
        /// <summary>
        /// The normal period between update checks. It is also the limit compared with the time
        /// since LastCheckForUpdate to decide whether a check is due.
        /// </summary>
        private readonly TimeSpan _checkForUpdateTimeout = TimeSpan.FromDays(15);
        /// <summary>
        /// The period used after a failed check, so the timer fires again after one day instead of
        /// fifteen.
        /// </summary>
        private readonly TimeSpan _checkForUpdateTimeoutInCaseOfFailure = TimeSpan.FromDays(1);
        /// <summary>
        /// The evlevia FW manager
        /// </summary>
        private static readonly SynoLor.IEvleviaFwManager EvleviaFwManager = SynoLor.EvleviaFwManagerFactory.Instance;

        /// <summary>
        /// The update session object
        /// </summary>
        private static IntPtr _sessionId = IntPtr.Zero;

        // Service credentials
        private EnrollmentData _enrollmentData;
        /// <summary>
        /// Holds the update flags and the last-check time as an invariant-culture string. Every
        /// change to it here is followed by _serviceData.Save().
        /// </summary>
        private readonly UpdateData _updateData;

        /// <summary>
        /// Timer for check app update.
        /// </summary>
        private System.Threading.Timer _timer;

        /// <summary>
        /// The Password session locker
        /// </summary>
        private SessionLocker _pwdSessionLocker;

        /// <summary>
        /// The Remediation Answer session locker
        /// </summary>
        private SessionLocker _remedAnswerSessionLocker;

        private readonly IMessages _messages;
        private readonly IEnumerable<Lazy<IApplication>> _applications;
        private readonly IEnumerable<Lazy<IIsvApplication>> _isvApplications;

        private IEnumerable<Lazy<IUnconfigure>> _unconfigure;
        private readonly IServiceData _serviceData;
        private readonly IsvHealthCenterData _isvHealthCenterData;
        private readonly IsvCarouselData _isvCarouselData;
        private readonly IsvSwMonitorData _isvSwMonitorData;
        private readonly ILogger _logger;
        /// <summary>
        /// The components notified by CallAllOnTimeChange. AllowRecomposition lets this set change
        /// after construction.
        /// </summary>
        private readonly IEnumerable<Lazy<IOnTimeChange>> _onTimeChangeComponents;
        private Thread _timeWatcherThread;
        private object _timeWatcherThreadLock;
        /// <summary>
        /// The time of the last forwarded clock-change event. It starts as DateTime.MinValue, so
        /// the first event always passes the one-second filter.
        /// </summary>
        private DateTime _lastOnTimeChanged;
        private Thread _checkSbtMachineThread;
        /// <summary>
        /// Both locks are static, so update checks are serialised across all instances.
        /// CheckForUpdate holds SynchRoot while it calls CheckForAvailableUpdate, which takes
        /// SynchRootForCheckForUpdate, so the locks are always taken in that order.
        /// </summary>
        private readonly static object SynchRoot = new object();
        private readonly static object SynchRootForCheckForUpdate = new object();

        #region Constructor

        // ImportMany simple collection contract not able to capture generic type.
        // IMessages w/ a lazy wrapper was used as a work around on service proxy side
        // to provide UI w/ strongly typed notification handlers. 
        [ImportingConstructor]
        public ServiceManager(
            EnrollmentData enrollmentData,
            UpdateData updateData,
            IMessages messages,
            [ImportMany]IEnumerable<Lazy<IApplication>> applications,
            [ImportMany]IEnumerable<Lazy<IIsvApplication>> isvApplications,
            [ImportMany]IEnumerable<Lazy<IUnconfigure>> unconfigure,
            [ImportMany(AllowRecomposition = true)]IEnumerable<Lazy<IOnTimeChange>> onTimeChangeComponents,
            IServiceData serviceData,
            IsvHealthCenterData isvHealthCenterData,
            IsvCarouselData isvCarouselData,
            IsvSwMonitorData isvSwMonitorData,
            ILogger logger)
        {
            this._enrollmentData = enrollmentData;
            this._updateData = updateData;
            _applications = applications;
            _isvApplications = isvApplications;
            _unconfigure = unconfigure;
            _messages = messages;
            _serviceData = serviceData;
            _isvCarouselData = isvCarouselData;
            _isvSwMonitorData = isvSwMonitorData;
            _logger = logger;
            _onTimeChangeComponents = onTimeChangeComponents;
            _isvHealthCenterData = isvHealthCenterData;

            // Each locker gets the session data it tracks, a callback that saves the whole service
            // data, and the message ids for locking and unlocking entry.
            _pwdSessionLocker = new SessionLocker(
                _enrollmentData.PasswordSessionData,
                () => _serviceData.Save(),
                MessagesId.LockServicePasswordEntry,
                MessagesId.UnlockSevicePasswordEntry,
                messages);

            _remedAnswerSessionLocker = new SessionLocker(
                _enrollmentData.RemediationAnswerSessionData,
                () => _serviceData.Save(),
                MessagesId.LockRemediationAnswerEntry,
                MessagesId.UnlockRemediationAnswerEntry,
                messages);

            // A configuration file reported as corrupt or missing only produces a warning message,
            // and construction continues.
            if (serviceData.FileLoadStatus == ConfigurationFileLoadStatus.BadFile || serviceData.FileLoadStatus == ConfigurationFileLoadStatus.MissingFile)
                messages.AddMessageWithProductNameAsTitle(MessagesId.ConfigurationFileMissingOrCorrupted, MessagesId.Empty, Common.SeverityLevel.Warning, Common.SeverityLevel.Info);
        }

        #endregion

        #region sbt configured func

        /// <summary>
        /// Reads and writes the flag on whatever EnrollmentData _enrollmentData holds at the
        /// moment. After UnconfigureService swaps in a new instance, the flag belongs to that
        /// instance.
        /// </summary>
        public bool ServiceConfigured
        {
            get
            {
                return _enrollmentData.ServiceConfigured;
            }

            // Let's not expose this setter (i.e. private) for now.
            private set
            {
                _enrollmentData.ServiceConfigured = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the FW is configured
        /// throw exception if status != Status.SUCCESS.
        /// </summary>
        /// <value>
        ///   <c>true</c> if FW is configured; otherwise, <c>false</c>.
        /// </value>
        public bool FwConfigured
        {
            get
            {
                bool fwConfiguredState;
                // Nothing is cached: every read queries the firmware, and any non-success status
                // becomes an FwException carrying the raw status code.
                var status = EvleviaFwManager.IsFwConfigured(out fwConfiguredState);
                if (status != SynoLor.Status.Success)
                {
                    throw new FwException((uint)status);
                }
                return fwConfiguredState;
            }
        }

        #endregion

        #region service management

        /// <summary>
        /// Enrolls the service.
        /// </summary>
        /// <param name="serviceFwUserPassword">The service fw password.</param>
        /// <param name="servicePassword">The service password.</param>
        /// <param name="remediationQuestion">The remediation question.</param>
        /// <param name="remediationAnswer">The remediation answer.</param>
        /// <param name="forceFwConfiguration">Force FW Configuration.</param>
        /// <exception cref="System.InvalidOperationException">
        /// </exception>
        /// <exception cref="FwException"></exception>
        public void EnrollService(SecureString serviceFwUserPassword, SecureString servicePassword, string remediationQuestion, SecureString remediationAnswer, bool forceFwConfiguration)
        {
            // Enrolment happens once. Enrolling again needs UnconfigureService first.
            if (ServiceConfigured)
            {
                throw new InvalidOperationException(LocalizedMessages.GetMessage(MessagesId.ServicePasswordAlreadySet));
            }

            // A null firmware password means automatic provisioning: the firmware must be
            // unconfigured, or be forced to unconfigure, and a random password is generated. A
            // supplied password instead requires the firmware to be configured already.
            bool autoProvision = serviceFwUserPassword == null;

            VerifyEvleviaMachineAndFwConfigurationState(!autoProvision, forceFwConfiguration);

            if (autoProvision)
            {
                ConfigureFw(ref serviceFwUserPassword);
            }

            // The credentials and the flag are set before saving. If Save throws, the error is
            // only logged, so the service counts as enrolled in memory even when nothing reached
            // disk.
            var creds = new ServiceCredentials(serviceFwUserPassword, servicePassword, remediationQuestion, remediationAnswer);

            _enrollmentData.ServiceCredentials = creds;
            ServiceConfigured = true;

            try
            {
                _serviceData.Save();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, SupportInfo.SavingServiceDataFails);
            }

            _messages.AddMessageWithProductNameAsTitle(MessagesId.ServicePasswordChanged, MessagesId.Empty, Common.SeverityLevel.Info, Common.SeverityLevel.Info);

            // Built-in applications are configured last, after the success message. An exception
            // from one stops the rest but does not undo the enrolment.
            foreach (var app in _applications)
            {
                app.Value.Configure();
            }
        }

        /// <summary>
        /// Enrols the firmware with a newly generated 16-character management password and the
        /// given user password. When the user password is null, a random one is generated and
        /// written back through the ref parameter. This method keeps no copy of the management
        /// password. A non-success status is logged as support info and thrown as FwException.
        /// </summary>
        private void ConfigureFw(ref SecureString serviceFwUserPassword)
        {

            if (serviceFwUserPassword == null)
            {
                serviceFwUserPassword = SecurityUtilsUnsafe.GenerateRandomStrongPassword(DefaultFwPasswordLength);
            }

            var fwMeManagementPassword = SecurityUtilsUnsafe.GenerateRandomStrongPassword(DefaultFwPasswordLength);

            var status = SynoLor.Status.InternalError;

            status = EvleviaFwManager.Enroll(fwMeManagementPassword, serviceFwUserPassword);

            if (status != SynoLor.Status.Success)
            {
                _logger.SupportInfo(string.Format(SupportInfo.FWProvisionFails, status));
                throw new FwException((uint)status);
            }
        }


        /// <summary>
        /// Verifies the EVLEVIA machine and FW configuration state.
        /// </summary>
        /// <param name="desiredFwState">if set to <c>true</c> [desired fw state].</param>
        /// <param name="forceFwConfiguration">Force FW Configuration.</param>
        /// <exception cref="System.InvalidOperationException"></exception>
        private void VerifyEvleviaMachineAndFwConfigurationState(bool desiredFwState, bool forceFwConfiguration)
        {
            // The checks run in order: provisioning mode, machine identity (which may end the
            // process), then firmware state. Outcomes: configured firmware with a supplied
            // password passes, and unconfigured firmware in automatic mode passes. Unconfigured
            // firmware with a supplied password throws InvalidOperationException. Configured
            // firmware in automatic mode is unconfigured when forced and throws otherwise.
            SynoLor.ProvisioningMode provMode;
            SynoLor.Status status = EvleviaFwManager.GetProvisioningMode(out provMode);
            
            if (status != SynoLor.Status.Success)
            {
                throw new FwException((uint)status);
            }
            
            // Consumer-mode firmware is refused before the machine check runs.
            if (provMode == SynoLor.ProvisioningMode.ProvisioningModeConsumer)
            {
                throw new ProvisioningModeException(MessagesId.ConsumerFwNotSupported);
            }
            
            // This call does not return on a non-matching machine: it posts a critical message and
            // exits the process.
            IsEvleviaMachineOrDie();

            bool currentFwState;
            status = EvleviaFwManager.IsFwConfigured(out currentFwState);
           
            if (status != SynoLor.Status.Success)
            {
                throw new FwException((uint)status);
            }
            
            if (!currentFwState && desiredFwState)
            {
                throw new InvalidOperationException(LocalizedMessages.GetMessage(MessagesId.CannotUseOemTokenWhenFwIsUnconfigured));
            }
            
            if ((currentFwState && !desiredFwState))
            {
                if (forceFwConfiguration)
                {
                    // Unconfigure FW
                    status = EvleviaFwManager.UnConfigure();
                
                    if (status != SynoLor.Status.Success)
                    {
                        throw new FwException((uint)status);
                    }
                    // After a forced unconfigure it waits six seconds before returning.
                    // EnrollService and CheckMeStatus then enrol the firmware again.
                    Thread.Sleep(6000);
                }
                else
                {
                    throw new InvalidOperationException(LocalizedMessages.GetMessage(MessagesId.CannotUseAutomaticTokenSwBecauseOemConfiguredFw));
                }
            }
        }

        /// <summary>
        /// Determines whether the specified computer is evlevia machine.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the specified computer is EVLEVIA machine; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="FwException"></exception>
        public bool IsEvleviaMachine()
        {
            bool isEvleviaMachine;
            // Unlike IsEvleviaMachineOrDie, a failed query surfaces here as FwException rather
            // than as false.
            var status = EvleviaFwManager.IsEvleviaMachine(out isEvleviaMachine);
            if (status != SynoLor.Status.Success)
            {
                throw new FwException((uint)status);
            }
            return isEvleviaMachine;
        }

        /// <summary>
        /// Determines whether [is service password ok] [the specified service password].
        /// </summary>
        /// <param name="servicePassword">The service password.</param>
        /// <returns>
        ///   <c>true</c> if [is service password ok] [the specified service password]; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ServiceNotConfiguredException"></exception>
        public bool IsServicePasswordOK(SecureString servicePassword)
        {
            // The locker's ResetSessionTimeStamp runs before the configuration check, so it also
            // sees attempts that then throw ServiceNotConfiguredException.
            lock (_pwdSessionLocker)
            {
                // Null and zero-length input set the reset flag. The same flag is passed to
                // ResetSessionTimeStamp and, on a mismatch, to HandleInvalidFieldValue, while a
                // match closes the session.
                bool reset = ((servicePassword == null) || (servicePassword.Length == 0));
                _pwdSessionLocker.ResetSessionTimeStamp(reset);
                if (!ServiceConfigured)
                    throw new ServiceNotConfiguredException();

                bool passwordOk = _enrollmentData.ServiceCredentials.IsServicePasswordOK(ref servicePassword);

                if (passwordOk)
                    _pwdSessionLocker.CloseSession();
                else
                    _pwdSessionLocker.HandleInvalidFieldValue(reset);

                return passwordOk;
            }
        }

        /// <summary>
        /// Changes the service password.
        /// </summary>
        /// <param name="newServicePassword">The new service password.</param>
        /// <param name="currentServicePassword">The current service password.</param>
        public void ChangeServicePassword(SecureString newServicePassword, SecureString currentServicePassword)
        {
            // Requires a configured service, the current password and administrator rights. A
            // failed save is only logged, so the new password is in force in memory regardless.
            ValidateAccess(currentServicePassword, true, true, true);
            _enrollmentData.ServiceCredentials.ServicePassword = newServicePassword;

            try
            {
                _serviceData.Save();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, SupportInfo.SavingServiceDataFails);
            }

            _messages.AddMessageWithProductNameAsTitle(MessagesId.ChangedServicePassword, MessagesId.Empty, Common.SeverityLevel.Info, Common.SeverityLevel.Info);
        }

        /// <summary>
        /// Resets the service password.
        /// </summary>
        /// <param name="newServicePassword">The new service password.</param>
        /// <param name="remediationAnswer">The remediation answer.</param>
        public void ResetServicePassword(SecureString newServicePassword, SecureString remediationAnswer)
        {
            // No service password is needed here: the remediation answer takes its place. It is
            // checked after the configuration and administrator checks, and a wrong answer throws
            // UnauthorizedAccessException with no message text.
            ValidateAccess(null, false, true, true);

            if (!_enrollmentData.ServiceCredentials.CheckRemediationAnswer(remediationAnswer))
            {
                throw new UnauthorizedAccessException();
            }

            _enrollmentData.ServiceCredentials.ServicePassword = newServicePassword;

            try
            {
                _serviceData.Save();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, SupportInfo.SavingServiceDataFails);
            }

            _messages.AddMessageWithProductNameAsTitle(MessagesId.ChangedServicePassword, MessagesId.Empty, Common.SeverityLevel.Info, Common.SeverityLevel.Info);
        }

        /// <summary>
        /// Resets the remediation information.
        /// </summary>
        /// <param name="servicePassword">The service password.</param>
        /// <param name="remediationQuestion">The remediation question.</param>
        /// <param name="remediationAnswer">The remediation answer.</param>
        public void ResetRemediationInfo(SecureString servicePassword, string remediationQuestion, SecureString remediationAnswer)
        {
            // Requires the current service password. The question and answer are replaced
            // together, and a failed save is only logged.
            ValidateAccess(servicePassword, true, true, true);

            _enrollmentData.ServiceCredentials.RemediationAnswer = remediationAnswer;
            _enrollmentData.ServiceCredentials.RemediationQuestion = remediationQuestion;

            try
            {
                _serviceData.Save();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, SupportInfo.SavingServiceDataFails);
            }

            _messages.AddMessageWithProductNameAsTitle(MessagesId.ResetRemediationInfo, MessagesId.Empty, Common.SeverityLevel.Info, Common.SeverityLevel.Info);
        }

        /// <summary>
        /// Determines whether [is remediation answer ok] [the specified remediation answer].
        /// </summary>
        /// <param name="remediationAnswer">The remediation answer.</param>
        /// <returns>
        ///   <c>true</c> if [is remediation answer ok] [the specified remediation answer]; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ServiceNotConfiguredException"></exception>
        public bool IsRemediationAnswerOk(SecureString remediationAnswer)
        {
            // Mirrors IsServicePasswordOK with its own locker, and also demands administrator
            // rights through ValidateAccess. That call can throw after the locker has already seen
            // the attempt.
            lock (_remedAnswerSessionLocker)
            {
                bool reset = ((remediationAnswer == null) || (remediationAnswer.Length == 0));
                _remedAnswerSessionLocker.ResetSessionTimeStamp(reset);
                if (!ServiceConfigured)
                    throw new ServiceNotConfiguredException();

                ValidateAccess(null, false, true, true);

                bool remedAnswerOk = _enrollmentData.ServiceCredentials.CheckRemediationAnswer(remediationAnswer);

                if (remedAnswerOk)
                    _remedAnswerSessionLocker.CloseSession();
                else
                    _remedAnswerSessionLocker.HandleInvalidFieldValue(reset);

                return remedAnswerOk;
            }
        }

        /// <summary>
        /// Unconfigures the service.
        /// </summary>
        /// <param name="servicePassword">The service password.</param>
        /// <exception cref="FwException"></exception>
        public void UnconfigureService(SecureString servicePassword)
        {
            // Components are unconfigured before the firmware. If the firmware call fails, the
            // FwException leaves ServiceConfigured true and the saved data untouched, even though
            // every component has already run Unconfigure.
            ValidateAccess(servicePassword, true, true, true);

            foreach (var unconfigurable in _unconfigure)
            {
                unconfigurable.Value.Unconfigure();
            }

            // Unconfigure FW
            var status = EvleviaFwManager.UnConfigure();
            if (status != SynoLor.Status.Success)
            {
                throw new FwException((uint)status);
            }
            Thread.Sleep(6000);

            // A new EnrollmentData replaces the old one before the flag is cleared, because
            // ServiceConfigured writes into whichever instance _enrollmentData holds. The message
            // store and the saved data are then reset.
            _enrollmentData = new EnrollmentData();
            _messages.Unconfigure();
            ServiceConfigured = false;
            _serviceData.Clear();
        }

        #endregion

        #region message passing functions

        /// <summary>
        /// Ignores the message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="ignore">if set to <c>true</c> ignore the message.</param>
        /// <returns></returns>
        public int IgnoreMessage(EvleviaMessage message, bool ignore)
        {
            // The ignore flag is saved first, and then the message is routed by owner: the service
            // itself, a built-in application, or an ISV carousel tile whose severity is
            // recomputed. Messages from unknown owners are only saved. It always returns 0.
            _messages.SaveMessage(message, ignore);

            //If the ignored message were from the service, Pass it directly to the service UI proxy
            if (message.ApplicationId == Common.ServiceManager.ApplicationId)
            {
                var id = (MessagesId)message.EventId;
                switch (id)
                {
                    // Special Case: Service Manager needs to handle "Power Package mismatch" message.
                    case MessagesId.PowerPackageMatch:
                        {
                            // Un-ignoring the power-package message queries the firmware again
                            // with showMessage false, so a mismatch posts the Empty id rather than
                            // the titled message. Ignoring it posts an Empty message with
                            // Undefined application severity.
                            if (!ignore)
                            {
                                GetPowerPackage(false);
                            }
                            else
                            {
                                _messages.AddMessageWithProductNameAsTitle(MessagesId.Empty, MessagesId.Empty, Common.SeverityLevel.Undefined, Common.SeverityLevel.Info);
                            }
                        }
                        break;
                    default:
                        break;
                }
            }

            //Otherwise 
            else
            {
                // Lazy.Value is read for each candidate, so this search can create every built-in
                // application up to the match.
                var application = _applications.FirstOrDefault(app => app.Value.ApplicationId == message.ApplicationId);

                if (application != null)
                {
                    application.Value.IgnoreMessage((message.ApplicationId).ToString(), message.ApplicationName, (int)message.ApplicationSeverityLevel,
                     message.EventId, (int)message.EventSeverityLevel, message.EventTitle, message.Message, message.EventSubId, ignore);
                }
                else
                {
                    // Matching compares strings, with the message's id formatted by
                    // Guid.ToString() in lowercase hyphenated form.
                    IsvUIApplication isvCarouselApplication = _isvCarouselData.CarouselApplications.Find(app => app.Guid == message.ApplicationId.ToString());
                    if (isvCarouselApplication != null)
                    {
                        UpdateIsvAppSeverityStatus(isvCarouselApplication);
                    }


                }
            }

            if (ignore)
            {
                _logger.SupportInfo(SupportInfo.IgnoreMessageSuccess);
            }

            return 0;
        }

        /// <summary>
        /// Repairs the service.
        /// </summary>
        /// <param name="appId">Application ID.</param>
        /// <param name="eventid">Event id.</param>
        /// <param name="eventSubId">The event sub id.</param>
        /// <returns></returns>
        public int Repair(Guid appId, MessagesId eventid, string eventSubId)
        {
            // Only built-in applications can be repaired. An unknown application id is ignored,
            // and 0 is still returned.
            var application = _applications.FirstOrDefault(app => app.Value.ApplicationId == appId);

            if (application != null)
            {
                application.Value.Repair(eventid, eventSubId);
            }

            return 0;
        }

        /// <summary>
        /// Updates the isv app severity status.
        /// </summary>
        /// <param name="guid">The GUID.</param>
        public void UpdateIsvAppSeverityStatus(string guid)
        {
            // The guid must match the stored string exactly. An unknown guid does nothing.
            IsvUIApplication isvCarouselApplication = _isvCarouselData.CarouselApplications.Find(app => app.Guid == guid);
            if (isvCarouselApplication != null)
            {
                UpdateIsvAppSeverityStatus(isvCarouselApplication);
            }
        }

        private void SaveIsvCredentialsToRegistry(string guid, SecureString isvToken)
        {
            RegistryKey reg = Registry.LocalMachine.CreateSubKey(@"Software\Intel\Intel(R) Small Business Advantage\IsvGuids\" + guid);

            if (reg == null)
            {
                _logger.Error("Couldn't save isv parameters");
                throw new InvalidOperationException();
            }
            SetRegistryAccessControl(reg);
            reg.SetValue("guid", guid);
            reg.SetValue("token", SecurityUtils.ConvertToString(isvToken));
        }

        private void SetRegistryAccessControl(RegistryKey reg)
        {
            var be = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
            var user = WindowsIdentity.GetCurrent().User;

            var ras = new RegistrySecurity();
            ras.SetAccessRule(new RegistryAccessRule(user, RegistryRights.FullControl, InheritanceFlags.None, PropagationFlags.None, AccessControlType.Allow));
            ras.AddAccessRule(new RegistryAccessRule(be, RegistryRights.ExecuteKey, InheritanceFlags.None, PropagationFlags.None, AccessControlType.Allow));
            ras.SetAccessRuleProtection(true /*isProtected*/, false /*preserveInheritance*/);
            reg.SetAccessControl(ras);
        }

        /// <summary>
        /// Updates the Isv registration.
        /// </summary>
        /// <param name="appGuid">The app GUID.</param>
        /// <param name="serializeUpdateRequest">The serialize update request.</param>
        /// <returns></returns>
        public int UpdateIsvRegistration(string appGuid, string serializeUpdateRequest)
        {
            // Replaces everything a registered application contributed: its tasks and software
            // entries are removed and re-added from the request, and its tile is swapped in place.
            // An unknown guid changes nothing, yet it is still logged as updated and returns 0.
            // Any failure, including deserialisation or validation, is logged and rethrown.
            try
            {
                ApplicationRegistrationRequest updateApplicationRequest = (ApplicationRegistrationRequest)Serializer.DeserializeObject(serializeUpdateRequest, typeof(ApplicationRegistrationRequest));

                ValidateIsvInputData.ValidateAllFieldsFilled(updateApplicationRequest, true);

                // Stamping the guid onto every task, software entry and UI entry overwrites any
                // Guid the request carried, and the tile's severity starts again at Undefined.
                SetIsvGuidAndDefaultData(appGuid, updateApplicationRequest);

                if (_isvCarouselData.CarouselApplications.Any(carousel => carousel.Guid == appGuid))
                {
                    ValidateIsvInputData.ValidateAllFieldsFilled(updateApplicationRequest, true);

                    _isvHealthCenterData.TasksData.RemoveAll(task => task.Guid == appGuid);
                    _isvSwMonitorData.IsvSoftwareData.RemoveAll(sw => sw.Guid == appGuid);

                    // The index is taken before removal so Insert can put the new tile back in the
                    // same place. For example, X at index 2 of [A,B,X,C] goes back at 2, giving
                    // [A,B,X',C].
                    var carouselOldLocation = _isvCarouselData.CarouselApplications.FindIndex(carousel => carousel.Guid == appGuid);
                    _isvCarouselData.CarouselApplications.RemoveAll(carousel => carousel.Guid == appGuid);

                    _isvHealthCenterData.TasksData.AddRange(updateApplicationRequest.IsvHealthCenterData.TasksData);
                    _isvSwMonitorData.IsvSoftwareData.AddRange(updateApplicationRequest.IsvSwMonitorData.IsvSoftwareData);
                    // An empty UIApp still leaves a tile holding only the guid, so the Any checks
                    // keep treating the application as registered. Enumeration and name lookup
                    // skip such empty tiles.
                    _isvCarouselData.CarouselApplications.Insert(carouselOldLocation, !updateApplicationRequest.UIApp.Empty ? updateApplicationRequest.UIApp : new IsvUIApplication() { Guid = appGuid });

                    // Components are notified, and the update event posted, only after the new
                    // data has been saved.
                    _serviceData.Save();

                    foreach (var app in _isvApplications)
                    {
                        app.Value.UpdateIsvRegistration(appGuid);
                    }
                    _messages.AddMessageWithNoUiAlert(CreateIsvUpdateMessage(MessagesId.IsvAppUpdateEvent, appGuid));
                }

                _logger.Verbose(string.Format("Isv SDK application {0} was updated successfully", appGuid));
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to update isv application");
                _logger.Error(ex);
                throw;
            }
            return 0;
        }

        /// <summary>
        /// Builds a message owned by the UI's guid whose body is the ISV application's guid.
        /// ApplicationSeverityLevel is Undefined, and the event id tells what happened to that
        /// application.
        /// </summary>
        private static EvleviaMessage CreateIsvUpdateMessage(MessagesId eventId, string guid)
        {
            return new EvleviaMessage
            {
                Timestamp = DateTime.Now,
                Message = guid,
                ApplicationId = GlobalApplicationInfo.EvleviaUiGuid,
                ApplicationName = GlobalApplicationInfo.ProductName,
                EventId = (int)eventId,
                ApplicationSeverityLevel = SeverityLevel.Undefined
            };
        }

        /// <summary>
        /// Gets the name of the Isv application based on its GUID.
        /// </summary>
        /// <param name="guid">The GUID.</param>
        /// <returns></returns>
        public string GetIsvApplicationName(string guid)
        {
            // Empty tiles are skipped, so an application registered without UI data returns null,
            // the same as an unknown guid.
            IsvUIApplication isvUIApplication = _isvCarouselData.CarouselApplications.FirstOrDefault(app => app.Guid == guid && !app.Empty);
            if (isvUIApplication != null && isvUIApplication.ApplicationName != null)
            {
                return isvUIApplication.ApplicationName;
            }

            return null;
        }

        /// <summary>
        /// Recomputes a tile's severity from its own messages. They are sorted newest first, and
        /// only the first message seen for each EventId reaches the bookkeeper. For example, a
        /// Warning for event 7 followed later by an Info for event 7 counts only the Info. The
        /// combined state is stored on the tile, announced with a no-alert message, and saved.
        /// </summary>
        private void UpdateIsvAppSeverityStatus(IsvUIApplication isvCarouselApplication)
        {
            if (isvCarouselApplication == null)
            {
                return;
            }

            var allMessages = _messages.EnumerateMessages()
                .Where(msg => msg.ApplicationId.ToString() == isvCarouselApplication.Guid)
                .OrderByDescending(msg => msg.Timestamp)
                .ToList();

            var bookkeeper = new SeverityStateBookkeeper<int>();

            foreach (var msgGrp in allMessages)
            {
                if (!bookkeeper.Contains(msgGrp.EventId))
                {
                    bookkeeper.Set(msgGrp.EventId, msgGrp.EventSeverityLevel, msgGrp.Ignore);
                }
            }

            isvCarouselApplication.SeverityLevel = (int)bookkeeper.State;
            // new Guid throws FormatException if the tile's stored guid string is malformed.
            _messages.AddMessageWithNoUiAlert(new Guid(isvCarouselApplication.Guid), isvCarouselApplication.ApplicationName, MessagesId.Empty, (SeverityLevel)isvCarouselApplication.SeverityLevel);

            _serviceData.Save();
        }

        /// <summary>
        /// Sets the EVLEVIA IsvApplication.
        /// </summary>
        /// <param name="applicationId">The application id.</param>
        /// <param name="serializedApplicationRequest">The serialized application request.</param>
        /// <returns></returns>
        public int SetIsvApplicationAndUpdate(string applicationId, string serializedApplicationRequest)
        {
            // Stores the registration with name and icon validation on, then posts an add event
            // under the UI's guid. It returns 0 unless an exception escapes.
            SetIsvApplication(applicationId, serializedApplicationRequest, true);

            _messages.AddMessageWithNoUiAlert(GlobalApplicationInfo.EvleviaUiGuid, GlobalApplicationInfo.ProductName, MessagesId.IsvAppAddEvent, SeverityLevel.Undefined);

            return 0;
        }

        private void SetIsvApplication(string applicationId, string serializedApplicationRequest, bool validateNameAndIcon)
        {
            // A malformed applicationId throws here, before anything is deserialised. The data is
            // appended without checking whether the guid is already present, so two calls for one
            // application add its tasks, software entries and tile twice.
            Guid appGuid = new Guid(applicationId);
            ApplicationRegistrationRequest applicationRegistrationRequest = (ApplicationRegistrationRequest)Serializer.DeserializeObject(serializedApplicationRequest, typeof(ApplicationRegistrationRequest));

            ValidateIsvInputData.ValidateAllFieldsFilled(applicationRegistrationRequest, validateNameAndIcon);

            SetIsvGuidAndDefaultData(appGuid.ToString(), applicationRegistrationRequest);

            _isvHealthCenterData.TasksData.AddRange(applicationRegistrationRequest.IsvHealthCenterData.TasksData);
            _isvSwMonitorData.IsvSoftwareData.AddRange(applicationRegistrationRequest.IsvSwMonitorData.IsvSoftwareData);
            // As in UpdateIsvRegistration, an empty UIApp is replaced by a tile holding only the
            // guid, so the application still has a carousel entry.
            _isvCarouselData.CarouselApplications.Add(!applicationRegistrationRequest.UIApp.Empty ? applicationRegistrationRequest.UIApp : new IsvUIApplication() { Guid = appGuid.ToString() });

            _serviceData.Save();

            // ISV components receive the parsed Guid here, while the update and unregister paths
            // pass them the guid string.
            foreach (var app in _isvApplications)
            {
                app.Value.RegisterIsvApplication(appGuid);
            }
        }

        /// <summary>
        /// Registers the isv application.
        /// </summary>
        /// <param name="servicePassword">The service password.</param>
        /// <param name="serializedPublicKey">serialized RSA parameters with public key</param>
        /// <returns></returns> 
        public string RegisterIsvApplication(SecureString servicePassword, string serializedPublicKey)
        {
            try
            {
                // Requires the service password, administrator rights and a configured service.
                // Nothing is added to the carousel here; the guid counts as registered only once
                // SetIsvApplicationAndUpdate stores its data. The generated 9-character password
                // is returned only in encrypted form and is handed to AddIsvCredentials for
                // ValidateIsvAccess to check later.
                ValidateAccess(servicePassword, true, true, true);
                Guid appGuid = GenerateIsvGuidAppGuid();
                SecureString generatedPassword = SecurityUtilsUnsafe.GenerateRandomStrongPassword(9);

                var regInfo = new EncryptedApplicationRegistrationInfo()
                {
                    Guid = appGuid.ToString(),
                    EncryptedPassword = EncryptIsvPassword(generatedPassword, serializedPublicKey)
                };

                _serviceData.Save();

                _enrollmentData.ServiceCredentials.AddIsvCredentials(appGuid.ToString(), generatedPassword);

                return Serializer.SerializeObject(regInfo);
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to register isv application");
                _logger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Encrypt the Isv password with specified RSA key.
        /// </summary>
        /// <param name="appKey"> password generated by EVLEVIA.</param>
        /// <param name="serializedPublicKey"> serialized RSA parameters with public key.</param>        
        /// <returns>The encrypted password.</returns>
        public static byte[] EncryptIsvPassword(SecureString appKey, string serializedPublicKey)
        {
            // The key arrives as RSAParameters serialised with the same Serializer. A malformed
            // string fails here, before any encryption.
            var publicKeyRsaParameters = (RSAParameters)Serializer.DeserializeObject(serializedPublicKey, typeof(RSAParameters));
            return SecurityUtilsUnsafe.SecStringToRSA(appKey, publicKeyRsaParameters);
        }

        /// <summary>
        /// Draws new Guids until one matches no existing carousel tile. Guids already issued but
        /// not yet stored through SetIsvApplication are not in that list, so only stored
        /// registrations are checked.
        /// </summary>
        private Guid GenerateIsvGuidAppGuid()
        {
            Guid appGuid;
            do
            {
                appGuid = Guid.NewGuid();
            }
            while (_isvCarouselData.CarouselApplications.Any(carousel => carousel.Guid == appGuid.ToString()));
            return appGuid;
        }

        /// <summary>
        /// Unregisters the isv application.
        /// </summary>
        /// <param name="appGuidPass">The application GUID pass.</param>
        /// <returns></returns>
        public int UnregisterIsvApplication(string appGuidPass)
        {
            // A tile with no UI data still counts as registered. The data is removed and saved
            // first, then components are notified and the remove event is posted, and the
            // application's credentials are dropped last.
            try
            {
                if (_isvCarouselData.CarouselApplications.Any(carousel => carousel.Guid == appGuidPass))
                {
                    _isvHealthCenterData.TasksData.RemoveAll(task => task.Guid == appGuidPass);
                    _isvCarouselData.CarouselApplications.RemoveAll(app => app.Guid == appGuidPass);
                    _isvSwMonitorData.IsvSoftwareData.RemoveAll(sw => sw.Guid == appGuidPass);

                    _serviceData.Save();

                    foreach (var app in _isvApplications)
                    {
                        app.Value.UnregisterIsvApplication(appGuidPass);
                    }

                    _messages.AddMessageWithNoUiAlert(CreateIsvUpdateMessage(MessagesId.IsvAppRemoveEvent, appGuidPass));
                    _enrollmentData.ServiceCredentials.RemoveIsvCredentials(appGuidPass);

                    return 0;
                }

                return (int)IsvStatus.NotExists;
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to Unregister isv application");
                _logger.Error(ex);
                throw;
            }

        }

        /// <summary>
        /// Changes the request in place. A null UIApp or a null task or software list throws
        /// NullReferenceException here.
        /// </summary>
        private static void SetIsvGuidAndDefaultData(string guid, ApplicationRegistrationRequest applicationRegistrationRequest)
        {
            applicationRegistrationRequest.IsvHealthCenterData.TasksData.ForEach(task => task.Guid = guid);
            applicationRegistrationRequest.IsvSwMonitorData.IsvSoftwareData.ForEach(sw => sw.Guid = guid);
            applicationRegistrationRequest.UIApp.Guid = guid;
            applicationRegistrationRequest.UIApp.SeverityLevel = (int)SeverityLevel.Undefined;
        }

        /// <summary>
        /// Enumerates all isv sw awarness applications.
        /// </summary>
        public IEnumerable<IsvSoftwareData> EnumerateIsvSwApplications()
        {
            // Returns the monitor data's list without filtering, so entries with no UI tile are
            // included.
            return _isvSwMonitorData.IsvSoftwareData;
        }

        /// <summary>
        /// Enumerates all isv carousel application.
        /// </summary>
        public IEnumerable<IsvUIApplication> EnumerateIsvCarouselApplications()
        {
            // Where is deferred, so the filter runs when the caller enumerates and reflects the
            // list at that moment, skipping empty tiles.
            return _isvCarouselData.CarouselApplications.Where(app => !app.Empty);
        }

        /// <summary>
        /// Enumerates all isv health tasks.
        /// </summary>
        public IEnumerable<IsvTaskData> EnumerateIsvHealthTasks()
        {
            return _isvHealthCenterData.TasksData;
        }

        #endregion

        #region getters

        /// <summary>
        /// Gets the remediation question.
        /// </summary>
        public string GetRemediationQuestion()
        {
            // Needs only a configured service. No password or administrator check is made.
            if (!ServiceConfigured)
                throw new ServiceNotConfiguredException();

            return _enrollmentData.ServiceCredentials.RemediationQuestion;
        }

        /// <summary>
        /// Gets the fw user password.
        /// </summary>
        /// <param name="servicePassword">The service password.</param>
        public SecureString GetFwUserPassword(SecureString servicePassword)
        {
            // Requires the service password, administrator rights and a configured service before
            // the stored firmware user password is returned.
            ValidateAccess(servicePassword, true, true, true);

            return _enrollmentData.ServiceCredentials.FwUserPassword;
        }

        #endregion

        #region class member utilities

        /// <summary>
        /// Validates the access.
        /// </summary>
        /// <param name="servicePassword">The service password.</param>
        /// <param name="passwordRequired">if set to <c>true</c> [password required].</param>
        /// <param name="adminRequired">if set to <c>true</c> [admin required].</param>
        /// <param name="serviceConfiguredRequired">if set to <c>true</c> [service configured required].</param>
        /// <exception cref="UnauthorizedAccessException"></exception>
        /// <exception cref="ServiceNotConfiguredException"></exception>
        public void ValidateAccess(SecureString servicePassword, bool passwordRequired, bool adminRequired, bool serviceConfiguredRequired)
        {
            // Turns the cause into an exception: NotAdministrator and WrongServicePassword become
            // UnauthorizedAccessException with localised text, and ServiceNotConfigured becomes
            // ServiceNotConfiguredException. The default branch covers only None, which
            // TryValidateAccess never returns together with false.
            AccessViolationCause cause;
            if (!TryValidateAccess(servicePassword, passwordRequired, adminRequired, serviceConfiguredRequired, out cause))
            {
                switch (cause)
                {
                    case AccessViolationCause.NotAdministrator:
                        throw new UnauthorizedAccessException(LocalizedMessages.GetMessage(MessagesId.NotPrivilidgedUserForService));
                    case AccessViolationCause.WrongServicePassword:
                        throw new UnauthorizedAccessException(LocalizedMessages.GetMessage(MessagesId.IncorrectPassword));
                    case AccessViolationCause.ServiceNotConfigured:
                        throw new ServiceNotConfiguredException();
                    default:
                        return;
                }
            }
        }

        /// <summary>
        /// Zeroing last update date.
        /// </summary>
        public void ZeroLastUpdateDate()
        {
            // Writing DateTime.MinValue makes GetLastCheckForUpdateDate treat the check as
            // overdue, so the next timer tick runs it at once. Clearing UpdateAvailable makes
            // CheckForAvailableUpdate query again instead of reusing the cached result.
            try
            {
                _logger.Info("Zeroing the last update date, Last Check for update was at: " + _updateData.LastCheckForUpdate);
                _updateData.UpdateAvailable = false;
                _updateData.LastCheckForUpdate = DateTime.MinValue.ToString(CultureInfo.InvariantCulture);
                _serviceData.Save();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, SupportInfo.SavingServiceDataFails);
            }
        }

        public void ValidateIsvAccess(string applicationId, SecureString password)
        {
            AccessViolationCause cause;
            // The service password isn't required here (passwordRequired is false), so
            // TryValidateAccess only checks configuration and administrator rights. The password
            // is then checked against the credentials stored for this application id.
            if (!TryValidateAccess(password, false, true, true, out cause))
            {
                switch (cause)
                {
                    case AccessViolationCause.NotAdministrator:
                        throw new UnauthorizedAccessException(LocalizedMessages.GetMessage(MessagesId.NotPrivilidgedUserForService));
                    case AccessViolationCause.ServiceNotConfigured:
                        throw new ServiceNotConfiguredException();
                    default:
                        break;

                }

            }

            if (!IsvPasswordOk(applicationId, password))
            {
                throw new UnauthorizedAccessException(LocalizedMessages.GetMessage(MessagesId.IncorrectPassword));
            }
        }

        private bool IsvPasswordOk(string applicationId, SecureString secureString)
        {
            // Checks the password against the credentials stored under the application's guid by
            // AddIsvCredentials.
            return _enrollmentData.ServiceCredentials.IsIsvPasswordOK(applicationId, ref secureString);
        }

        public bool IsUpdateAvailable()
        {
            // Reports only the cached flag; no query is made. Without update data the answer is
            // false.
            return (_updateData != null && _updateData.UpdateAvailable);
        }

        /// <summary>
        /// Checks to see whether a new software update is available.
        /// Returns false in case there was an error with Software Update Manager and the status in unknown.
        /// </summary>
        /// <param name="updateAvailable">Location to store whether an update is available.</param>
        /// <returns>True if the operation was successful; otherwise, false.</returns>
        public bool CheckForAvailableUpdate(out bool updateAvailable)
        {
            lock (SynchRootForCheckForUpdate)
            {
                // The first call after the licence is accepted only records the acceptance, saves
                // it and, unless auto update is disabled, arms the timer for five seconds. It then
                // reports success with no update found.
                if (!_updateData.AutoUpdateEnableByAcceptingLicense)
                {
                    _updateData.AutoUpdateEnableByAcceptingLicense = true;
                    _serviceData.Save();

                    if (GetDisableAutoUpdate() == false)
                    {
                        _timer.Change(TimeSpan.FromSeconds(5), _checkForUpdateTimeout);
                    }
                    updateAvailable = false;
                    return true;
                }

                bool autoUpdateTaskLastingOver24Hours = false;

                updateAvailable = false;
                if (_updateData != null)
                {
                    // A cached "update available" skips the query entirely and is treated as a
                    // successful check, which resets the schedule to fifteen days and posts the
                    // message again.
                    if (_updateData.UpdateAvailable)
                    {
                        updateAvailable = true;
                        autoUpdateTaskLastingOver24Hours = true;
                    }
                }

                if (!autoUpdateTaskLastingOver24Hours)
                {
                    // Call Software Update manager - 
                    // this method can take up 1-2 minutes to complete if the cached results are outdated.
                    int result = -1;
                    // For example, if InitUpdate fails on the first pass, its code is logged and
                    // the second pass can succeed and break with result 0. If all three passes
                    // fail, result stays non-zero and the branch below reschedules for one day.
                    for (int retry = 0; retry < CheckForUpdateRetries; retry++)
                    {
                        try
                        {
                            try
                            {
                                // This save must succeed before each attempt. If it throws, the
                                // method returns false at once with the one-day schedule, without
                                // trying the remaining attempts.
                                TangoCreekXmlFile.Instance.Save();
                                _logger.Info("Saving the Tango Creek Xml File with version: " + TangoCreekXmlFile.Instance.Version +
                                    " and subject: " + TangoCreekXmlFile.Instance.Subject);
                            }
                            catch (Exception ex)
                            {
                                _logger.Error(LocalizedMessages.GetUnlocalizedMessage(MessagesId.CheckForUpdateFailed));
                                _logger.Error(ex, SupportInfo.CheckForSWUpdateFails);
                                _timer.Change(_checkForUpdateTimeoutInCaseOfFailure, _checkForUpdateTimeoutInCaseOfFailure);
                                return false;
                            }

                            UpdateUtils updateUtils = new UpdateUtils();
                            // The session of the previous check is released before a new one is opened.
                            updateUtils.Cleanup(_sessionId);
                            result = updateUtils.InitUpdate(out _sessionId);
                            if (result == 0)
                            {
                                EvleviaUpdateStatus updateStatus;
                                result = updateUtils.GetUpdateStatus(_sessionId, out updateStatus);
                                if (result == 0)
                                {
                                    // Any status other than NoUpdateAvaliable counts as an update
                                    // being available.
                                    updateAvailable = updateStatus != EvleviaUpdateStatus.NoUpdateAvaliable;
                                    break;
                                }
                            }

                            _logger.Error(string.Format(LocalizedMessages.GetUnlocalizedMessage(MessagesId.CheckForUpdateErrorCode), result));
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(ex, LocalizedMessages.GetUnlocalizedMessage(MessagesId.CheckForUpdateFailed));
                        }
                    }

                    // The return value means the status is known, not that an update exists.
                    autoUpdateTaskLastingOver24Hours = (result == 0);
                }

                // If there wasn't an error, reset the timer according to the last check for update time
                if (autoUpdateTaskLastingOver24Hours)
                {
                    // After a known result, the next tick is a full period away and the check time
                    // is stored as an invariant-culture string, which GetLastCheckForUpdateDate
                    // parses back.
                    _timer.Change(_checkForUpdateTimeout, _checkForUpdateTimeout);
                    if (_updateData != null)
                    {
                        _updateData.LastCheckForUpdate = DateTime.Now.ToString(CultureInfo.InvariantCulture);

                        if (updateAvailable)
                        {
                            _updateData.UpdateAvailable = true;
                            // A found update is remembered in UpdateAvailable, so later calls skip
                            // the query. The message is posted every time this branch runs.
                            _messages.AddMessageWithProductNameAsTitle(MessagesId.UpdateIsAvailable, MessagesId.Empty, Common.SeverityLevel.Undefined, Common.SeverityLevel.Undefined);
                        }
                        else
                        {
                            _updateData.UpdateAvailable = false;
                        }
                    }
                    _serviceData.Save();
                }
                else
                {
                    // An unknown status leaves LastCheckForUpdate unchanged and retries after one
                    // day. CheckForUpdate then runs the check only if the last known check is at
                    // least fifteen days old.
                    _timer.Change(_checkForUpdateTimeoutInCaseOfFailure, _checkForUpdateTimeoutInCaseOfFailure);
                }

                return autoUpdateTaskLastingOver24Hours;
            }
        }

        /// <summary>
        /// Gets the last time the SWUM was checked for new updates
        /// Returns DateTime.Min or an empty string in case there was was an error
        /// </summary>
        /// <returns>Returns the DateTime.Min or an empty string in case there was was an error</returns>
        public string GetLastCheckForUpdate()
        {
            try
            {
                // Returns the stored string unparsed. The MinValue fallback applies only when
                // reading it throws.
                return _updateData.LastCheckForUpdate;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return DateTime.MinValue.ToString(CultureInfo.InvariantCulture);
            }
        }


        /// <summary>
        /// Starts the check for update time.
        /// </summary>
        public void StartCheckForUpdateTime()
        {
            // Schedules the first tick so checks keep a fifteen-day rhythm across restarts. With
            // the last check 10 days ago, the timer first fires in 5 days and then every 15. A
            // date that is overdue, missing or unparsable fires at once, and so does any failure
            // here.
            try
            {
                TimeSpan timeSpanFromLastStatusCheck = DateTime.Now - GetLastCheckForUpdateDate();

                if (timeSpanFromLastStatusCheck >= _checkForUpdateTimeout)
                {
                    _timer.Change(TimeSpan.Zero, _checkForUpdateTimeout);
                }
                else
                {
                    _timer.Change(_checkForUpdateTimeout - timeSpanFromLastStatusCheck, _checkForUpdateTimeout);
                }

                // The log line is guarded separately so that a logging failure cannot reach the
                // outer catch and trigger an immediate recheck.
                try
                {
                    _logger.Info("Start Check For Update Values: timeSpanFromLastStatusCheck is " + timeSpanFromLastStatusCheck +
                        " Last Check for Update done at: " + GetLastCheckForUpdateDate());
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }


            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                _timer.Change(TimeSpan.Zero, _checkForUpdateTimeout);
            }
        }

        /// <summary>
        /// Checks for update.
        /// </summary>
        /// <param name="sender">The sender.</param>
        private void CheckForUpdate(object sender)
        {
            // This is the timer callback. Because the timer can be pulled forward (for example to
            // five seconds after the licence is accepted), it checks the elapsed time again. A
            // check younger than fifteen days only re-arms the timer for the remainder: a check 14
            // days old re-arms it for 1 day. Exceptions are logged so that none escapes onto the
            // timer thread.
            lock (SynchRoot)
            {
                try
                {
                    TimeSpan timeSpanFromLastStatusCheck = DateTime.Now - GetLastCheckForUpdateDate();
                    _logger.Info("Checking time since last update: " + timeSpanFromLastStatusCheck + " Last Check for Update done at: " + GetLastCheckForUpdateDate());
                    if (timeSpanFromLastStatusCheck < _checkForUpdateTimeout)
                    {
                        _timer.Change(_checkForUpdateTimeout - timeSpanFromLastStatusCheck, _checkForUpdateTimeout);
                        return;
                    }

                    bool updateAvailable;
                    // The result is not used here; CheckForAvailableUpdate sets the next schedule
                    // itself.
                    CheckForAvailableUpdate(out updateAvailable);
                }
                catch (Exception exception)
                {
                    _logger.Error(exception);
                }
            }
        }

        /// <summary>
        /// Gets the last check for update date.
        /// </summary>
        /// <returns>
        /// The date of last check for update
        /// </returns>
        private DateTime GetLastCheckForUpdateDate()
        {
            // An empty date and an unparsable date both give DateTime.MinValue, which callers
            // treat as overdue. Parse errors are logged.
            DateTime lastCheckForUpdateDate = DateTime.MinValue;
            try
            {
                if (!String.IsNullOrEmpty(_updateData.LastCheckForUpdate))
                {
                    lastCheckForUpdateDate = DateTime.Parse(_updateData.LastCheckForUpdate, CultureInfo.InvariantCulture);
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
            }
            return lastCheckForUpdateDate;
        }

        /// <summary>
        /// Switches the service culture.
        /// </summary>
        /// <param name="languageTag">The language tag.</param>
        public void SwitchServiceCulture(string languageTag)
        {
            // An unknown tag throws in the CultureInfo constructor before anything changes.
            // LastKnownCulture is updated in memory only and is not saved by this method.
            LocalizedMessages.Culture = new CultureInfo(languageTag);
            _enrollmentData.LastKnownCulture = languageTag;
            GlobalApplicationInfo.ResetData();
        }

        /// <summary>
        /// Tries to validate access.
        /// </summary>
        /// <param name="servicePassword">The service password.</param>
        /// <param name="passwordRequired">if set to <c>true</c> [password required].</param>
        /// <param name="adminRequired">if set to <c>true</c> [admin required].</param>
        /// <param name="serviceConfiguredRequired">if set to <c>true</c> [service configured required].</param>
        /// <param name="accessViolationCause">The access violation cause.</param>
        /// <returns></returns>
        public bool TryValidateAccess(SecureString servicePassword, bool passwordRequired, bool adminRequired, bool serviceConfiguredRequired, out AccessViolationCause accessViolationCause)
        {
            // The checks run in a fixed order: configuration, then password, then administrator
            // rights, and the first failure decides the cause. Because the password check goes
            // through IsServicePasswordOK, a wrong password reaches the session locker even when
            // the caller would also fail the administrator check.
            accessViolationCause = AccessViolationCause.None;

            if (serviceConfiguredRequired && !ServiceConfigured)
            {
                accessViolationCause = AccessViolationCause.ServiceNotConfigured;
                return false;
            }

            if (passwordRequired && !IsServicePasswordOK(servicePassword))
            {
                accessViolationCause = AccessViolationCause.WrongServicePassword;
                return false;
            }

            if (adminRequired && !WindowsUtils.IsUserAdmin())
            {
                accessViolationCause = AccessViolationCause.NotAdministrator;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the service credentials.
        /// </summary>
        public ServiceCredentials Credentials
        {
            // Reads through the current EnrollmentData, so after UnconfigureService this returns
            // the credentials of the new instance.
            get { return _enrollmentData.ServiceCredentials; }
        }

        /// <summary>
        /// Application state.
        /// </summary>
        public IEnumerable<KeyValuePair<Guid, SeverityLevel>> ApplicationState()
        {
            // ISV tiles come first, skipping empty ones and those without a guid, followed by
            // every built-in application, whose Lazy values are created here if needed. A
            // malformed stored guid throws FormatException.
            var ret = _isvCarouselData.CarouselApplications
                .Where(app => app.Guid != null && !app.Empty)
                .Select(app => new KeyValuePair<Guid, SeverityLevel>(new Guid(app.Guid), (SeverityLevel)app.SeverityLevel))
                .ToList();

            ret.AddRange(_applications.Select(app => new KeyValuePair<Guid, SeverityLevel>(app.Value.ApplicationId, app.Value.SeverityLevel)));

            return ret;
        }

        #endregion

        /// <summary>
        /// Dispose implementation.
        /// </summary>
        public void Dispose()
        {
            // Only the timer is released here. The machine-check thread and the update session are
            // released by Stop.
            if (_timer != null)
            {
                _timer.Dispose();
            }

            GC.SuppressFinalize(this);
        }
        #region timed events

        /// <summary>
        /// Does nothing until the service is enrolled, because the firmware clock sync is passed
        /// the stored firmware user password. A failure after all retries is logged as a warning
        /// and never thrown.
        /// </summary>
        public void OnTimeChange(object sender, EventArgs e)
        {
            if (!ServiceConfigured)
            {
                return;
            }

            var servicePassword = Credentials.FwUserPassword;

            SynoLor.Status status = SynoLor.FwOperationRetryer.RetryIfFail("SynchNetworkTime",
                                            () => EvleviaFwManager.SynchNetworkTime(servicePassword),
                                            _fwRetryTimeout, FwNumOfRetries, _logger);

            if (status != SynoLor.Status.Success)
            {
                _logger.Log(LoggingLevel.Warning, string.Format(SupportInfo.SynchFwTimerFails, status));
            }
            else
            {
                _logger.Log(LoggingLevel.Verbose, "Synch FW time successfully");
            }
        }

        #endregion

        #region Start Up / Shut Down

        /// <summary>
        /// Start
        /// </summary>
        public override void Start()
        {
            // Attempt to start the EventLog and Task Scheduler Service
            if (WindowsServiceAPIs.StartService(WindowsServiceAPIs.EventLogServiceName, 1))
            {
                // The Task Scheduler service is started only when starting the EventLog service
                // reports success.
                WindowsServiceAPIs.StartService(WindowsServiceAPIs.TaskSchedulerServiceName, 1);
            }

            // Session-end notifications from the hidden form are passed to both lockers.
            SessionEndedEventHandler systemSessionEnded = (object sender, SessionEndedEventArgs e) =>
            {
                _pwdSessionLocker.SystemEventsSystemSessionEnded(sender, e);
                _remedAnswerSessionLocker.SystemEventsSystemSessionEnded(sender, e);
            };

            // The hidden form runs its own message loop on a separate thread, so clock-change and
            // session-end events arrive without blocking Start. Application.Exit in Stop ends that
            // loop.
            _timeWatcherThread = new Thread(() => Application.Run(new HiddenForm(CallAllOnTimeChange, systemSessionEnded)));

            // The lock object must exist before the thread starts, because CallAllOnTimeChange
            // locks on it, and locking on null throws ArgumentNullException.
            _timeWatcherThreadLock = new object();
            _timeWatcherThread.Start();

            var disableAutoUpdate = GetDisableAutoUpdate();

            // The timer is created unarmed: this constructor leaves the due time and period
            // infinite, so nothing fires until StartCheckForUpdateTime or CheckForAvailableUpdate
            // calls Change.
            _timer = new System.Threading.Timer(CheckForUpdate);
            // Scheduled checks start only when auto update isn't disabled and the licence has been
            // accepted. Otherwise the first acceptance in CheckForAvailableUpdate arms the timer.
            if (!disableAutoUpdate && _updateData.AutoUpdateEnableByAcceptingLicense)
            {
                StartCheckForUpdateTime();
            }
            // The firmware state is repaired before the power package is read and the clock is
            // synced, since both of those are passed the stored firmware password.
            CheckMeStatus();

            #region power package control

            GetPowerPackage();

            #endregion

            OnTimeChange(null, null);
        }

        /// <summary>
        /// A false answer and a failed query both end the process. The critical message is
        /// attempted, then after five seconds the process exits with -1, even if posting the
        /// message threw.
        /// </summary>
        private void IsEvleviaMachineOrDie()
        {
            try
            {
                if (IsEvleviaMachine())
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }

            try
            {
                _messages.AddMessageWithProductNameAsTitle(MessagesId.NotEvleviaMachineDetected, MessagesId.Empty, Common.SeverityLevel.Critical, Common.SeverityLevel.Critical);
            }
            finally
            {
                Thread.Sleep(5000);
                Environment.Exit(-1);
            }
        }

        /// <summary>
        /// When the service is enrolled but the firmware is unconfigured or rejects the stored
        /// password, the firmware is forced to unconfigure and is enrolled again with the stored
        /// password, and a warning is posted. That path already ran the machine check inside
        /// VerifyEvleviaMachineAndFwConfigurationState, so it returns. Every other path runs the
        /// check on a background thread, which Stop aborts.
        /// </summary>
        private void CheckMeStatus()
        {
            if (ServiceConfigured)
            {
                if (!FwConfigured || !IsFwReady())
                {
                    _logger.Warning("FW is unconfigured, but service was configured - reconfiguring");
                    var fwPass = _enrollmentData.ServiceCredentials.FwUserPassword;

                    VerifyEvleviaMachineAndFwConfigurationState(false, true);
                    _logger.Verbose("FW is now unconfigured");
                    ConfigureFw(ref fwPass);

                    _logger.SupportInfo(SupportInfo.ConfigureFwAndServiceConfigured);
                    _messages.AddMessageWithProductNameAsTitle(MessagesId.ServicePasswordChanged, MessagesId.Empty, Common.SeverityLevel.Warning, Common.SeverityLevel.Warning);
                    return;
                }
            }

            _checkSbtMachineThread = new Thread(IsEvleviaMachineOrDie);
            _checkSbtMachineThread.Start();
        }

        private bool IsFwReady()
        {
            // A missing or empty stored password counts as not ready, and the firmware is not
            // asked. Otherwise the result is whether IsWsmanConfigured accepts that password.
            if (_enrollmentData.ServiceCredentials.FwUserPassword == null || _enrollmentData.ServiceCredentials.FwUserPassword.Length == 0)
            {
                return false;
            }

            var secureString = _enrollmentData.ServiceCredentials.FwUserPassword;
            var status = EvleviaFwManager.IsWsmanConfigured(secureString);
            return (status == SynoLor.Status.Success);
        }

        /// <summary>
        /// Get Disable Auto Update
        /// </summary>
        /// <returns>Returns whether Auto Update is Disabled</returns>
        private bool GetDisableAutoUpdate()
        {
            // If the auto-update settings cannot be loaded, the error is logged and auto update
            // counts as enabled.
            bool disableAutoUpdate = false;
            try
            {
                disableAutoUpdate = AutoUpdateData.Load().DisableAutoUpdate;
            }
            catch (Exception ex)
            {
                disableAutoUpdate = false;
                _logger.Error(ex);
            }
            return disableAutoUpdate;
        }

        private void GetPowerPackage(bool showMessage = true)
        {
            // Skipped entirely when no firmware password is stored. Any package other than S0, or
            // a failed query, posts a warning. With showMessage false the Empty id is posted
            // instead, which IgnoreMessage relies on when the power-package message is un-ignored.
            // Exceptions are logged, never thrown.
            if (_enrollmentData.ServiceCredentials.FwUserPassword != null && _enrollmentData.ServiceCredentials.FwUserPassword.Length != 0)
            {
                var fwPassword = _enrollmentData.ServiceCredentials.FwUserPassword;

                try
                {
                    SynoLor.PowerPackage powerPackage;
                    var status = EvleviaFwManager.GetPowerPackage(fwPassword, out powerPackage);

                    if (status != SynoLor.Status.Success || powerPackage != SynoLor.PowerPackage.S0)
                    {
                        _messages.AddMessageWithProductNameAsTitle(showMessage ? MessagesId.PowerPackageMatch : MessagesId.Empty, MessagesId.Empty, Common.SeverityLevel.Warning, Common.SeverityLevel.Warning);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
            }
        }

        /// <summary>
        /// Called for all On Time Change listeners.
        /// </summary>
        private void CallAllOnTimeChange(object sender, EventArgs e)
        {
            // Filters bursts: an event within one second of the last forwarded one is dropped and
            // resets the stamp to MinValue, so the next event always goes through. For example,
            // events at 0 s, 0.4 s and 0.7 s forward the first and the third, while events at 0 s
            // and 1.5 s are both forwarded.
            lock (_timeWatcherThreadLock)
            {
                DateTime now = DateTime.Now;
                double timeDifference = now.Subtract(_lastOnTimeChanged).TotalMilliseconds;
                if (timeDifference < 1000)
                {
                    _lastOnTimeChanged = DateTime.MinValue;
                    return;
                }
                _lastOnTimeChanged = now;

                foreach (var control in _onTimeChangeComponents)
                {
                    control.Value.OnTimeChange(sender, e);
                }
            }
        }

        /// <summary>
        /// Stop
        /// </summary>
        public override void Stop()
        {
            try
            {
                // A logging failure during shutdown is swallowed so the rest of Stop still runs.
                _logger.Info("Service(Manager) is stopping");
            }
            catch (Exception)
            {
            }

            if (_timer != null)
            {
                _timer.Dispose();
            }

            if (_checkSbtMachineThread != null)
            {
                // Join waits until the aborted thread has actually finished before the field is
                // cleared.
                _checkSbtMachineThread.Abort();
                _checkSbtMachineThread.Join();
                _checkSbtMachineThread = null;
            }

            try
            {
                //Release the update session object
                if (_sessionId != IntPtr.Zero)
                {
                    // Releases the static update session if a check opened one.
                    UpdateUtils updateUtils = new UpdateUtils();
                    updateUtils.Cleanup(_sessionId);
                }
                // Ends every message loop, including the hidden form's, so the time-watcher thread
                // can finish.
                Application.Exit();
                _logger.Verbose("Service(Manager) stopped");

            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        #endregion
    }
}
