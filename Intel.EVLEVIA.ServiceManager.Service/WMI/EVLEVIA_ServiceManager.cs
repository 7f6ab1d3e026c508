/*
 * Publishes the service's management operations as WMI tasks on one keyed instance. Management
 * clients use them to submit event messages, set message filters, enroll and unconfigure the
 * service, manage the service and remediation secrets, and register ISV applications. Each task is
 * a thin static wrapper that turns incoming char[] secrets into SecureString, checks access
 * through ServiceManager where the task asks for it, builds any request object, and forwards the
 * call to the Messages or ServiceManager import reached through Imports. No exception crosses the
 * WMI boundary: every failure is logged through Imports.Logger and turned into a Status value cast
 * to int, with 0 meaning success. The tasks keep no state of their own; all lasting state sits
 * behind the imported services.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Instrumentation;
using Intel.EVLEVIA.Common.Contracts;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.Utils;
using System.Collections;
using Intel.EVLEVIA.IsvSdk.Common;
using Intel.EVLEVIA.Common.Unsafe;

namespace Intel.EVLEVIA.ServiceManager.Service.WMI
{
    /// <summary>
    /// Exposed to WMI under the class name EVLEVIA_ServiceManager. Every task is static, so the
    /// instance only carries the key. Imports, used throughout, is not declared in this class and
    /// is inherited from WmiImportedBase&lt;EnrollmentWmiImports&gt;.
    /// </summary>
    [ManagementEntity(Name = "EVLEVIA_ServiceManager", Singleton = false)]
    public class EVLEVIA_ServiceManager : WmiImportedBase<EnrollmentWmiImports>
    {
        /// <summary>
        /// Key value of the only instance that Enumerate reports.
        /// </summary>
        private static readonly string ServiceVersion = "1.0.0";

        /// <summary>
        /// WMI calls this when a client binds to an instance by key. It stores the supplied key as
        /// given and never compares it with ServiceVersion.
        /// </summary>
        [ManagementBind]
        public EVLEVIA_ServiceManager([ManagementName("Version")] string version)
        {
            Version = version;
        }

        /// <summary>
        /// Sole key property, so the enumerated instance's path is
        /// EVLEVIA_ServiceManager.Version="1.0.0".
        /// </summary>
        [ManagementKey]
        public string Version { get; set; }

        /// <summary>
        /// Yields exactly one object, so enumerating the class always lists a single instance whose
        /// Version is ServiceVersion.
        /// </summary>
        [ManagementEnumerator]
        public static IEnumerable<EVLEVIA_ServiceManager> Enumerate()
        {
            yield return new EVLEVIA_ServiceManager(ServiceVersion);
        }        

        /// <summary>
        /// Stores an event message for a caller holding the service password. The caller supplies
        /// the application name and both severity levels directly, whereas AddIsvMessage looks the
        /// name up and reuses one severity. Returns 0 on success or a Status code.
        /// </summary>
        [ManagementTask]
        public static int AddMessage(char[] servicePassword, string applicationName, string applicationId, int eventId, string eventTitle, string message, int eventSeverityLevel, int applicationSeverityLevel)
        {
            try
            {
                // Access is checked before the message is built, so a rejected password yields
                // AccessDenied even when applicationId is malformed.
                ServiceManager.ValidateAccess(SecurityUtilsUnsafe.ConvertToSecureString(servicePassword), true, true, true);

                // new Guid(applicationId) throws ArgumentNullException for null, which maps to
                // InvalidArgument. For a string such as "abc" it throws FormatException, which is
                // not an ArgumentException, so it falls to the last catch and returns
                // Status.GeneralException.
                var smMessage = new Common.EvleviaMessage
                                    {
                                        Timestamp = DateTime.Now,
                                        ApplicationName = applicationName,
                                        ApplicationId = new Guid(applicationId),
                                        EventId = eventId,
                                        EventTitle = eventTitle,
                                        Message = message,
                                        EventSeverityLevel = (SeverityLevel)eventSeverityLevel,
                                        ApplicationSeverityLevel = (SeverityLevel)applicationSeverityLevel,
                                    };

                // The Timestamp set above comes from DateTime.Now, which is local time at the
                // moment this WMI call ran.
                Imports.Messages.AddMessage(smMessage);
            }
            catch (UnauthorizedAccessException unauthorizedAccessException)
            {
                // Every failure path logs the exception before returning. The caller sees only the
                // int code, and the details stay in the service log.
                Imports.Logger.Error(unauthorizedAccessException);
                return (int)Status.AccessDenied; // Access Denied
            }
            catch (ServiceNotConfiguredException serviceNoYetInstalledException)
            {
                Imports.Logger.Error(serviceNoYetInstalledException);
                return (int)Status.ServiceNotConfigured; // Service not yet Installed
            }
            catch (ArgumentException argumentException)
            {
                Imports.Logger.Error(argumentException);
                return (int)Status.InvalidArgument; // Invalid Argument
            }
            catch (Exception exception)
            {
                Imports.Logger.Error(exception);
                return (int)Status.GeneralException; // General Exception
            }
            // Reached only when access validation, message construction and storage all completed
            // without throwing.
            return 0;
        }

        /// <summary>
        /// ISV variant of AddMessage. The caller proves access with the password that goes with
        /// applicationId instead of the service password, and the stored application name comes
        /// from the registration rather than from the caller.
        /// </summary>
        [ManagementTask]
        public static int AddIsvMessage(char[] isvPassword, string applicationId, int eventId, string eventTitle, string message, int eventSeverityLevel)
        {
            try
            {
                // The parameter check on id, title and message runs before the password is
                // converted or validated.
                ValidateIsvInputData.IsAddMessageParametersValid(applicationId, eventTitle, message);

                // The id and the ISV password are validated together. A failure surfaces as one of
                // the exceptions caught below.
                ServiceManager.ValidateIsvAccess(applicationId, SecurityUtilsUnsafe.ConvertToSecureString(isvPassword));

                var applicationName = Imports.ServiceManager.GetIsvApplicationName(applicationId);

                // A null name for the id returns ServiceNotConfigured directly. Unlike the
                // exception paths, this return writes nothing to the log.
                if (applicationName == null)
                {
                    return (int)Status.ServiceNotConfigured; // Service not yet Installed
                }

                // The single eventSeverityLevel fills both EventSeverityLevel and
                // ApplicationSeverityLevel. For example, an ISV message sent with level 2 is
                // stored with both severities set to (SeverityLevel)2.
                var smMessage = new Common.EvleviaMessage
                                    {
                                        Timestamp = DateTime.Now,
                                        ApplicationName = applicationName,
                                        ApplicationId = new Guid(applicationId),
                                        EventId = eventId,
                                        EventTitle = eventTitle,
                                        Message = message,
                                        EventSeverityLevel = (SeverityLevel)eventSeverityLevel,
                                        ApplicationSeverityLevel = (SeverityLevel)eventSeverityLevel,
                                    };


                // The message is stored first and the application's severity status is updated
                // afterwards. If the update throws, the stored message stays and the caller still
                // receives an error code.
                Imports.Messages.AddMessage(smMessage);
                Imports.ServiceManager.UpdateIsvAppSeverityStatus(applicationId);
            }
            catch (UnauthorizedAccessException unauthorizedAccessException)
            {
                Imports.Logger.Error(unauthorizedAccessException);
                return (int)Status.AccessDenied; // Access Denied
            }
            catch (ServiceNotConfiguredException serviceNoYetInstalledException)
            {
                Imports.Logger.Error(serviceNoYetInstalledException);
                return (int)Status.ServiceNotConfigured; // Service not yet Installed
            }
            catch (ArgumentException argumentException)
            {
                Imports.Logger.Error(argumentException);
                return (int)Status.InvalidArgument; // Invalid Argument
            }
            catch (Exception exception)
            {
                Imports.Logger.Error(exception);
                return (int)Status.GeneralException; // General Exception
            }
            return 0;
        }

        /// <summary>
        /// Same flow and error mapping as AddMessage, except that subEventId is copied into
        /// EventSubId. That is the same sub id IgnoreMessage and Repair accept to identify an
        /// event.
        /// </summary>
        [ManagementTask]
        public static int AddMessageWithSubEvent(char[] servicePassword, string applicationName, string applicationId, int eventId, string eventTitle, string message, int eventSeverityLevel, int applicationSeverityLevel, string subEventId)
        {
            try
            {
                // The service-password check again precedes Guid parsing, so the password is
                // judged before the id's format.
                ServiceManager.ValidateAccess(SecurityUtilsUnsafe.ConvertToSecureString(servicePassword), true, true, true);

                var smMessage = new Common.EvleviaMessage
                {
                    Timestamp = DateTime.Now,
                    ApplicationName = applicationName,
                    ApplicationId = new Guid(applicationId),
                    EventId = eventId,
                    EventTitle = eventTitle,
                    Message = message,
                    EventSeverityLevel = (SeverityLevel)eventSeverityLevel,
                    ApplicationSeverityLevel = (SeverityLevel)applicationSeverityLevel,
                    EventSubId = subEventId
                };

                // On success control falls past the catches to return 0.
                Imports.Messages.AddMessage(smMessage);
            }
            catch (UnauthorizedAccessException unauthorizedAccessException)
            {
                Imports.Logger.Error(unauthorizedAccessException);
                return (int)Status.AccessDenied; // Access Denied
            }
            catch (ServiceNotConfiguredException serviceNoYetInstalledException)
            {
                Imports.Logger.Error(serviceNoYetInstalledException);
                return (int)Status.ServiceNotConfigured; // Service not yet Installed
            }
            catch (ArgumentException argumentException)
            {
                Imports.Logger.Error(argumentException);
                return (int)Status.InvalidArgument; // Invalid Argument
            }
            catch (Exception exception)
            {
                Imports.Logger.Error(exception);
                return (int)Status.GeneralException; // General Exception
            }
            return 0;
        }

        /// <summary>
        /// Ignores a problem that is reported by an Application.
        /// </summary>
        /// <param name="applicationName">The name of the application that ignores the problem.</param>
        /// <param name="applicationId">The ID of the application that ignores the problem.</param>
        /// <param name="eventId">The ID of the event that is associated with the reported problem.</param>
        /// <param name="eventTitle">The title of the event that is associated with the reported problem.</param>
        /// <param name="message">The message of the event that is associated with the reported problem.</param>
        /// <param name="eventSeverityLevel">The <see cref="SeverityLevel"/> of the event that
        /// is associated with the reported problem.</param>
        /// <param name="applicationSeverityLevel">The <see cref="SeverityLevel"/> of the application 
        /// that is associated with the reported problem.</param>
        /// <param name="eventSubId">The subordinated event Id that is associated with the reported problem.
        /// This value may be empty if there are no subordinated event IDs associated with the reported problem.</param>
        /// <param name="ignore">True if the problem should be ignored, false otherwise.</param>
        /// <returns>0 on success, non-zero otherwise.</returns>
        [ManagementTask]
        public static int IgnoreMessage(string applicationName, string applicationId, int eventId, string eventTitle, string message, int eventSeverityLevel, int applicationSeverityLevel, string eventSubId, bool ignore)
        {
            // The error mapping matches the other message tasks: UnauthorizedAccessException,
            // ServiceNotConfiguredException and ArgumentException each get their own code, and
            // anything else becomes GeneralException.
            try
            {
                // The message is rebuilt from the caller's fields with a fresh local timestamp. It
                // is then handed, together with the ignore flag, to ServiceManager.IgnoreMessage.
                var smMessage = new Common.EvleviaMessage
                {
                    Timestamp = DateTime.Now,
                    ApplicationName = applicationName,
                    ApplicationId = new Guid(applicationId),
                    EventId = eventId,
                    EventTitle = eventTitle,
                    Message = message,
                    EventSeverityLevel = (SeverityLevel)eventSeverityLevel,
                    ApplicationSeverityLevel = (SeverityLevel)applicationSeverityLevel,
                    EventSubId = eventSubId
                };

                // The same field values with ignore set to false reach the same call, so one task
                // serves both settings.
                Imports.ServiceManager.IgnoreMessage(smMessage, ignore);
            }
            catch (UnauthorizedAccessException unauthorizedAccessException)
            {
                Imports.Logger.Error(unauthorizedAccessException);
                return (int)Status.AccessDenied; // Access Denied
            }
            catch (ServiceNotConfiguredException serviceNoYetInstalledException)
            {
                Imports.Logger.Error(serviceNoYetInstalledException);
                return (int)Status.ServiceNotConfigured; // Service not yet Installed
            }
            catch (ArgumentException argumentException)
            {
                Imports.Logger.Error(argumentException);
                return (int)Status.InvalidArgument; // Invalid Argument
            }
            catch (Exception exception)
            {
                Imports.Logger.Error(exception);
                return (int)Status.GeneralException; // General Exception
            }
            return 0;
        }

        [ManagementTask]
        public static int Repair(string applicationId, int eventId, string eventSubId)
        {
            try
            {
                // applicationId is parsed into a Guid and eventId is cast to MessagesId before
                // delegating. A badly formatted id raises FormatException and returns
                // Status.GeneralException, while a null id returns InvalidArgument.
                Imports.ServiceManager.Repair(new Guid(applicationId), (MessagesId)eventId, eventSubId);
            }
            catch (UnauthorizedAccessException unauthorizedAccessException)
            {
                Imports.Logger.Error(unauthorizedAccessException);
                return (int)Status.AccessDenied; // Access Denied
            }
            catch (ServiceNotConfiguredException serviceNoYetInstalledException)
            {
                Imports.Logger.Error(serviceNoYetInstalledException);
                return (int)Status.ServiceNotConfigured; // Service not yet Installed
            }
            catch (ArgumentException argumentException)
            {
                Imports.Logger.Error(argumentException);
                return (int)Status.InvalidArgument; // Invalid Argument
            }
            catch (Exception exception)
            {
                Imports.Logger.Error(exception);
                return (int)Status.GeneralException; // General Exception
            }
            return 0;
        }

        /// <summary>
        /// Records, for one application and one destination, the severity level to block. The
        /// request reaches Imports.Messages only after range and access checks pass.
        /// </summary>
        [ManagementTask]
        public static int SetMessageFilter(char[] servicePassword, int destinationId, string applicationId, int blockedSeverityLevel)
        {
            // Both enum checks run before the try and before any password check, so an undefined
            // code returns InvalidArgument at once and nothing is logged. For example, a
            // destinationId that matches no declared MessageDestination member fails here.
            // Enum.IsDefined matches declared members only.
            if (!Enum.IsDefined(typeof(MessageDestination), destinationId))
            {
                return (int)Status.InvalidArgument; // Invalid Argument
            }

            if (!Enum.IsDefined(typeof(SeverityLevel), blockedSeverityLevel))
            {
                return (int)Status.InvalidArgument; // Invalid Argument
            }

            try
            {
                // Reached only with defined enum values, so the casts in the request below always
                // name real members.
                ServiceManager.ValidateAccess(SecurityUtilsUnsafe.ConvertToSecureString(servicePassword), true, true, true);

                // The Guid is parsed inside the initializer, so a malformed applicationId fails
                // only after access has been granted.
                Imports.Messages.SetMessageFilter(new MessagesFilterSettings
                {
                    DestinationId = (MessageDestination)destinationId,
                    BlockedSeverityLevel = (SeverityLevel)blockedSeverityLevel,
                    ApplicationId = new Guid(applicationId)
                });
            }
            catch (UnauthorizedAccessException unauthorizedAccessException)
            {
                Imports.Logger.Error(unauthorizedAccessException);
                return (int)Status.AccessDenied; // Access Denied
            }
            catch (ServiceNotConfiguredException serviceNoYetInstalledException)
            {
                Imports.Logger.Error(serviceNoYetInstalledException);
                return (int)Status.ServiceNotConfigured; // Service not yet Installed
            }
            catch (ArgumentException argumentException)
            {
                Imports.Logger.Error(argumentException);
                return (int)Status.InvalidArgument; // Invalid Argument
            }
            catch (Exception exception)
            {
                Imports.Logger.Error(exception);
                return (int)Status.GeneralException; // General Exception
            }
            return 0;
        }

        /// <summary>
        /// Enrolls without a Fw user password: null is passed for it, and the caller chooses
        /// forceFwConfiguration. Both public enroll tasks end in the private overload below.
        /// </summary>
        [ManagementTask]
        public static int EnrollServiceFull(char[] servicePassword, string remediationQuestion,
                                                char[] remediationAnswer, bool forceFwConfiguration)
        {
            return EnrollService(null, SecurityUtilsUnsafe.ConvertToSecureString(servicePassword), remediationQuestion,
                                    SecurityUtilsUnsafe.ConvertToSecureString(remediationAnswer), forceFwConfiguration);
        }

        /// <summary>
        /// Takes the Fw user password from the caller and always passes false for
        /// forceFwConfiguration. The four-argument WMI signature therefore cannot force that
        /// configuration.
        /// </summary>
        [ManagementTask]
        public static int EnrollService(char[] serviceFwUserPassword, char[] servicePassword, string remediationQuestion,
                                                char[] remediationAnswer)
        {
            return EnrollService(
                SecurityUtilsUnsafe.ConvertToSecureString(serviceFwUserPassword),
                SecurityUtilsUnsafe.ConvertToSecureString(servicePassword),
                remediationQuestion,
                SecurityUtilsUnsafe.ConvertToSecureString(remediationAnswer), false);
        }

        /// <summary>
        /// Shared enrollment path that receives secrets already converted to SecureString. Its
        /// catch list differs from the message tasks: enrollment-specific exceptions have their own
        /// codes, and unexpected ones map to GeneralError.
        /// </summary>
        private static int EnrollService(System.Security.SecureString serviceFwUserPassword,
                                         System.Security.SecureString servicePassword, string remediationQuestion,
                                            System.Security.SecureString remediationAnswer, bool forceFwConfiguration)
        {
            try
            {
                // Enrollment runs only in an elevated process. Otherwise the task returns
                // AccessDenied without calling ServiceManager and without logging anything.
                if (ProcessUtils.IsProcessElevated)
                {
                    Imports.ServiceManager.EnrollService(serviceFwUserPassword, servicePassword, remediationQuestion,
                                                            remediationAnswer, forceFwConfiguration);
                }
                else
                {
                    return (int)Status.AccessDenied; // access denied
                }
            }
            catch (ArgumentException argumentException)
            {
                Imports.Logger.Error(argumentException);
                return (int)Status.InvalidArgument;
            }
            catch (InvalidOperationException invalidOperationException)
            {
                // InvalidOperationException maps to ServiceNotConfigured in this task only.
                // Exceptions derived from it, such as ObjectDisposedException, take the same path.
                Imports.Logger.Error(invalidOperationException);
                return (int)Status.ServiceNotConfigured;
            }
            catch (PlatformNotSupportedException notSupportedException)
            {
                Imports.Logger.Error(notSupportedException);
                // PlatformNotSupportedException gets its own code so clients can tell an
                // unsupported machine apart from a configuration error.
                return (int)Status.PlatformNotSupported;
            }
            catch (FwException fwException)
            {
                Imports.Logger.Error(fwException);
                // FwException maps to GeneralException, while any other unexpected exception maps
                // to GeneralError. A client can therefore tell a Fw failure apart from the rest.
                return (int)Status.GeneralException;
            }
            catch (ProvisioningModeException pmException)
            {
                Imports.Logger.Error(pmException);
                // ProvisioningModeException is reported with its own status,
                // ProvisioningModeError.
                return (int)Status.ProvisioningModeError;
            }
            catch (Exception exception)
            {
                Imports.Logger.Error(exception);
                return (int)Status.GeneralError;
            }
            return 0;
        }

        [ManagementTask]
        public static int IsServiceConfigured(out bool isServiceConfigured)
        {
            try
            {
                // A C# out parameter must be assigned on every path, which is why the catch sets
                // false. A client should trust the flag only when the return value is 0.
                isServiceConfigured = Imports.ServiceManager.ServiceConfigured;
            }
            catch (Exception exception)
            {
                isServiceConfigured = false;
                Imports.Logger.Error(exception);
                return (int)Status.GeneralError;
            }
            return 0;
        }

        [ManagementTask]
        public static int IsUpdateAvailable(out bool updateAvailable)
        {
            try
            {
                // Called on the ServiceManager type directly rather than through
                // Imports.ServiceManager. Any exception yields GeneralError with the flag false.
                updateAvailable = ServiceManager.IsUpdateAvailable();
            }
            catch (Exception exception)
            {
                updateAvailable = false;
                Imports.Logger.Error(exception);
                return (int)Status.GeneralError;
            }
            return 0;
        }

        [ManagementTask]
        public static int CheckForUpdate(out bool updateAvailable)
        {
            try
            {
                // A false return gives GeneralError, but updateAvailable keeps whatever
                // CheckForAvailableUpdate assigned, since an out argument must be set by the call.
                // The flag is false only when an exception occurs.
                if (ServiceManager.CheckForAvailableUpdate(out updateAvailable) == false)
                {
                    return (int)Status.GeneralError;
                }
            }
            catch (Exception exception)
            {
                updateAvailable = false;
                Imports.Logger.Error(exception);
                return (int)Status.GeneralError;
            }

            return 0;
        }

        [ManagementTask]
        public static int ZeroLastUpdateDate()
        {
            try
            {
                // Takes no password. Any failure is logged and reported as GeneralError.
                ServiceManager.ZeroLastUpdateDate();
            }
            catch (Exception exception)
            {
                Imports.Logger.Error(exception);
                return (int)Status.GeneralError;
            }
            return 0;
        }

        [ManagementTask]
        public static int IsFwConfigured(out bool isFwConfigured)
        {
            try
            {
                // Reads the FwConfigured property. Any exception leaves the flag false and returns
                // GeneralError.
                isFwConfigured = Imports.ServiceManager.FwConfigured;
            }
            catch (Exception exception)
            {
                isFwConfigured = false;
                Imports.Logger.Error(exception);
                return (int)Status.GeneralError;
            }
            return 0;
        }

        [ManagementTask]
        public static int IsServicePasswordOK(char[] servicePassword, out bool isServicePasswordOK)
        {
            // Set before the try so every early error return leaves the flag false. A client can
            // then separate a checked result (code 0) from a failure (non-zero).
            isServicePasswordOK = false;

            try
            {
                // The secret is converted to SecureString before the check, and the bool result is
                // passed through unchanged on success.
                isServicePasswordOK = Imports.ServiceManager.IsServicePasswordOK(SecurityUtilsUnsafe.ConvertToSecureString(servicePassword));
            }
            catch (ServiceNotConfiguredException serviceNoYetInstalledException)
            {
                Imports.Logger.Error(serviceNoYetInstalledException);
                return (int)Status.ServiceNotConfigured; // Service not yet Installed
            }
            catch (EVLEVIASessionLockedException evleviaSessionLockedException)
            {
                Imports.Logger.Error(evleviaSessionLockedException);

                // Lock events are told apart by EventId: LockSession maps to ServiceIsLocked,
                // ClearLockedSessionRequest maps to ServiceLockedForMoreTime, and any other id
                // maps to GeneralError. ChangeServicePassword, ResetRemediationInfo and
                // UnconfigureService repeat this mapping, so a change here needs the same change
                // there.
                if (MessagesId.LockSession == evleviaSessionLockedException.EventId)
                {
                    return (int)Status.ServiceIsLocked; // Exceeded authentication failure limit
                }
                else if (MessagesId.ClearLockedSessionRequest == evleviaSessionLockedException.EventId)
                {
                    return (int)Status.ServiceLockedForMoreTime; // Cleared locked EVLEVIA session request
                }
                else
                {
                    return (int)Status.GeneralError; // General exception
                }
            }
            catch (ArgumentException argumentException)
            {
                Imports.Logger.Error(argumentException);
                return (int)Status.InvalidArgument; // Invalid Argument
            }
            catch (Exception exception)
            {
                Imports.Logger.Error(exception);
                return (int)Status.GeneralError; // General Exception
            }

            return 0;
        }

        [ManagementTask]
        public static int ChangeServicePassword(char[] newServicePassword, char[] currentServicePassword)
        {
            try
            {
                // The argument order is new password first, then current password, matching the
                // WMI signature. Swapping them at either level would validate against the wrong
                // secret.
                Imports.ServiceManager.ChangeServicePassword(
                    SecurityUtilsUnsafe.ConvertToSecureString(newServicePassword),
                    SecurityUtilsUnsafe.ConvertToSecureString(currentServicePassword));                
            }
            catch (UnauthorizedAccessException unauthorizedAccessException)
            {
                Imports.Logger.Error(unauthorizedAccessException);
                return (int)Status.AccessDenied; // Access Denied
            }
            catch (EVLEVIASessionLockedException evleviaSessionLockedException)
            {
                Imports.Logger.Error(evleviaSessionLockedException);

                // Same session-lock mapping as IsServicePasswordOK.
                if (MessagesId.LockSession == evleviaSessionLockedException.EventId)
                {
                    return (int)Status.ServiceIsLocked; // Exceeded authentication failure limit
                }
                else if (MessagesId.ClearLockedSessionRequest == evleviaSessionLockedException.EventId)
                {
                    return (int)Status.ServiceLockedForMoreTime; // Cleared locked EVLEVIA session request
                }
                else
                {
                    return (int)Status.GeneralError; // General exception
                }
            }
            catch (ServiceNotConfiguredException serviceNoYetInstalledException)
            {
                Imports.Logger.Error(serviceNoYetInstalledException);
                return (int)Status.ServiceNotConfigured; // Service not yet Installed
            }
            catch (ArgumentException argumentException)
            {
                Imports.Logger.Error(argumentException);
                return (int)Status.InvalidArgument; // Invalid Argument
            }
            catch (Exception exception)
            {
                Imports.Logger.Error(exception);
                return (int)Status.GeneralError; // General Exception
            }
            return 0;
        }

        [ManagementTask]
        public static int ResetServicePassword(char[] newServicePassword, char[] remediationAnswer)
        {
            try
            {
                // Authorizes the reset with the remediation answer instead of the current service
                // password. Both secrets are converted before the call.
                Imports.ServiceManager.ResetServicePassword(SecurityUtilsUnsafe.ConvertToSecureString(newServicePassword), SecurityUtilsUnsafe.ConvertToSecureString(remediationAnswer));
            }
            catch (UnauthorizedAccessException unauthorizedAccessException)
            {
                Imports.Logger.Error(unauthorizedAccessException);
                return (int)Status.AccessDenied; // Access Denied
            }
            catch (ServiceNotConfiguredException serviceNoYetInstalledException)
            {
                Imports.Logger.Error(serviceNoYetInstalledException);
                return (int)Status.ServiceNotConfigured; // Service not yet Installed
            }
            catch (ArgumentException argumentException)
            {
                Imports.Logger.Error(argumentException);
                return (int)Status.InvalidArgument; // Invalid Argument
            }
            catch (Exception exception)
            {
                Imports.Logger.Error(exception);
                return (int)Status.GeneralError; // General Exception
            }
            return 0;
        }

        [ManagementTask]
        public static int ResetRemediationInfo(char[] servicePassword, string remediationQuestion, char[] remediationAnswer)
        {
            try
            {
                // Replaces the remediation question and answer, authorized by the service
                // password. The question travels as a plain string, while the answer is converted
                // to SecureString.
                Imports.ServiceManager.ResetRemediationInfo(SecurityUtilsUnsafe.ConvertToSecureString(servicePassword), remediationQuestion, SecurityUtilsUnsafe.ConvertToSecureString(remediationAnswer));                
            }
            catch (UnauthorizedAccessException unauthorizedAccessException)
            {
                Imports.Logger.Error(unauthorizedAccessException);
                return (int)Status.AccessDenied; // Access Denied
            }
            catch (EVLEVIASessionLockedException evleviaSessionLockedException)
            {
                Imports.Logger.Error(evleviaSessionLockedException);

                // Same session-lock mapping as the other service-password tasks.
                if (MessagesId.LockSession == evleviaSessionLockedException.EventId)
                {
                    return (int)Status.ServiceIsLocked; // Exceeded authentication failure limit
                }
                else if (MessagesId.ClearLockedSessionRequest == evleviaSessionLockedException.EventId)
                {
                    return (int)Status.ServiceLockedForMoreTime; // Cleared locked EVLEVIA session request
                }
                else
                {
                    return (int)Status.GeneralError; // General exception
                }
            }
            catch (ArgumentException argumentException)
            {
                Imports.Logger.Error(argumentException);
                return (int)Status.InvalidArgument; // Invalid Argument
            }
            catch (ServiceNotConfiguredException serviceNoYetInstalledException)
            {
                Imports.Logger.Error(serviceNoYetInstalledException);
                return (int)Status.ServiceNotConfigured; // Service not yet Installed
            }
            catch (Exception exception)
            {
                Imports.Logger.Error(exception);
                return (int)Status.GeneralError; // General Exception
            }

            return 0;
        }

        [ManagementTask]
        public static int IsRemediationAnswerOk(char[] remediationAnswer, out bool isRemediationAnswerOk)
        {
            // Starts false so every failure return reports the answer as not accepted.
            isRemediationAnswerOk = false;

            try
            {
                isRemediationAnswerOk = Imports.ServiceManager.IsRemediationAnswerOk(SecurityUtilsUnsafe.ConvertToSecureString(remediationAnswer));                
            }
            catch (UnauthorizedAccessException unauthorizedAccessException)
            {
                Imports.Logger.Error(unauthorizedAccessException);
                return (int)Status.AccessDenied; // Access Denied
            }
            catch (ServiceNotConfiguredException serviceNotYetInstalledException)
            {
                Imports.Logger.Error(serviceNotYetInstalledException);
                return (int)Status.ServiceNotConfigured; // Service not yet Installed
            }
            catch (EVLEVIASessionLockedException evleviaSessionLockedException)
            {
                Imports.Logger.Error(evleviaSessionLockedException);                

                // This task checks the remediation lock ids, LockRemediation and
                // ClearLockedRemediationRequest. A session-lock id arriving here therefore falls
                // to GeneralError.
                if (MessagesId.LockRemediation == evleviaSessionLockedException.EventId)
                {
                    return (int)Status.RemediationLocked; // Access Denied: Exceeded authentication failure limit
                }
                else if (MessagesId.ClearLockedRemediationRequest == evleviaSessionLockedException.EventId)
                {
                    return (int)Status.RemediationLockedForMoreTime; // Access Denied: Cleared locked EVLEVIA session request
                }
               	else
                {
                    return (int)Status.GeneralError; // General exception
                }
            }
            catch (Exception exception)
            {
                Imports.Logger.Error(exception);
                return (int)Status.GeneralError; // General Exception
            }

            return 0;
        }

        [ManagementTask]
        public static int GetRemediationQuestion(out string remediationQuestion)
        {
            // Starts as an empty string, so a failing call hands the client "" rather than null.
            remediationQuestion = string.Empty;
            
            try
            {
                // Needs no secret. A ServiceNotConfiguredException gets its own status, and
                // anything else gives GeneralError.
                remediationQuestion = Imports.ServiceManager.GetRemediationQuestion();
            }
            catch (ServiceNotConfiguredException serviceNoYetInstalledException)
            {
                Imports.Logger.Error(serviceNoYetInstalledException);
                return (int)Status.ServiceNotConfigured; // Service not yet Installed
            }
            catch (Exception exception)
            {
                Imports.Logger.Error(exception);
                return (int)Status.GeneralError; // General Exception
            }

            return 0;
        }

        [ManagementTask]
        public static int UnconfigureService(char[] servicePassword)
        {
            try
            {
                // Takes only the service password. Locked-session events use the same mapping as
                // IsServicePasswordOK.
                Imports.ServiceManager.UnconfigureService(SecurityUtilsUnsafe.ConvertToSecureString(servicePassword));
            }
            catch (UnauthorizedAccessException unauthorizedAccessException)
            {
                Imports.Logger.Error(unauthorizedAccessException);
                return (int)Status.AccessDenied; // Access Denied
            }
            catch (EVLEVIASessionLockedException evleviaSessionLockedException)
            {
                Imports.Logger.Error(evleviaSessionLockedException);

                if (MessagesId.LockSession == evleviaSessionLockedException.EventId)
                {
                    return (int)Status.ServiceIsLocked; // Exceeded authentication failure limit
                }
                else if (MessagesId.ClearLockedSessionRequest == evleviaSessionLockedException.EventId)
                {
                    return (int)Status.ServiceLockedForMoreTime; // Cleared locked EVLEVIA session request
                }
                else
                {
                    return (int)Status.GeneralError; // General exception
                }
            }
            catch (ServiceNotConfiguredException serviceNoYetInstalledException)
            {
                Imports.Logger.Error(serviceNoYetInstalledException);
                return (int)Status.ServiceNotConfigured; // Service not yet Installed
            }
            catch (ArgumentException argumentException)
            {
                Imports.Logger.Error(argumentException);
                return (int)Status.InvalidArgument; // Invalid Argument
            }
            catch (Exception exception)
            {
                Imports.Logger.Error(exception);
                return (int)Status.GeneralError; // General Exception
            }
            return 0;
        }

        [ManagementTask]
        public static int IsEvleviaMachine(out bool isEvleviaMachine)
        {
            // Starts false so every failure return reports a non-matching machine.
            isEvleviaMachine = false;

            try
            {
                // Uses the same split as EnrollService: FwException becomes GeneralException, and
                // other unexpected exceptions become GeneralError.
                isEvleviaMachine = Imports.ServiceManager.IsEvleviaMachine();
            }
            catch (PlatformNotSupportedException notSupportedException)
            {
                Imports.Logger.Error(notSupportedException);
                return (int)Status.PlatformNotSupported;
            }
            catch (FwException fwException)
            {
                Imports.Logger.Error(fwException);
                return (int)Status.GeneralException; // General Exception
            }
            catch (Exception exception)
            {
                Imports.Logger.Error(exception);
                return (int)Status.GeneralError; // General Exception
            }

            return 0;
        }
        
        [ManagementTask]
        public static int GetFwUserPassword(char[] servicePassword, out char[] fwUserPassword)
        {
            // Stays null unless the whole call succeeds.
            fwUserPassword = null;

            try
            {           
                // The SecureString returned for the service password is converted back into a
                // char[] so it can travel out through WMI.
                fwUserPassword = SecurityUtils.ToCharArray(
                                        Imports.ServiceManager.GetFwUserPassword(
                                            SecurityUtilsUnsafe.ConvertToSecureString(servicePassword)));
            }
            catch (UnauthorizedAccessException unauthorizedAccessException)
            {
                Imports.Logger.Error(unauthorizedAccessException);
                return (int)Status.AccessDenied; // Access Denied
            }
            catch (ArgumentException argumentException)
            {
                Imports.Logger.Error(argumentException);
                return (int)Status.InvalidArgument; // Invalid Argument
            }
            catch (Exception exception)
            {
                Imports.Logger.Error(exception);
                return (int)Status.GeneralError; // General Exception
            }

            return 0;
        }

        [ManagementTask]
        public static int SwitchServiceCulture(string languageTag)
        {
            try
            {
                // Case-insensitive invariant match against SupportedLanguages, so a tag differing
                // from a listed entry only in letter case passes. A null tag matches nothing and
                // returns InvalidArgument. An unsupported tag returns before ServiceManager is
                // called and nothing is logged.
                if (LocalizationHelper.SupportedLanguages.Any(
                        lang => lang.Equals(languageTag, StringComparison.InvariantCultureIgnoreCase)) == false)
                {
                    return (int)Status.InvalidArgument; // Invalid Argument
                }

                // Reached only with a tag present in SupportedLanguages.
                Imports.ServiceManager.SwitchServiceCulture(languageTag);
            }
            catch (UnauthorizedAccessException unauthorizedAccessException)
            {
                Imports.Logger.Error(unauthorizedAccessException);
                return (int)Status.AccessDenied; // Access Denied
            }
            catch (ArgumentException argumentException)
            {
                Imports.Logger.Error(argumentException);
                return (int)Status.InvalidArgument; // Invalid Argument
            }
            catch (Exception exception)
            {
                Imports.Logger.Error(exception);
                return (int)Status.GeneralError; // General Exception
            }

            return 0;
        }

        [ManagementTask]
        public static int UnregisterIsvApplication(char[] isvPassword, string applicationId)
        {
            try
            {
                // Rejects a null or empty id and a null password before any access check. An empty
                // char[] password still passes this test and is left to ValidateIsvAccess.
                if (applicationId == null || string.IsNullOrEmpty(applicationId) || isvPassword == null)
                {
                    return (int)Status.InvalidArgument; // Invalid Argument
                }

                ServiceManager.ValidateIsvAccess(applicationId, SecurityUtilsUnsafe.ConvertToSecureString(isvPassword));                

                // The int from ServiceManager is returned as the status as is, so success and
                // failure codes here come from the downstream call. Every path returns inside try
                // or catch, hence there is no final return 0.
                return Imports.ServiceManager.UnregisterIsvApplication(applicationId);
            }
            catch (UnauthorizedAccessException unauthorizedAccessException)
            {
                Imports.Logger.Error(unauthorizedAccessException);
                return (int)Status.AccessDenied; // Access Denied
            }
            catch (ArgumentException argumentException)
            {
                Imports.Logger.Error(argumentException);
                return (int)Status.InvalidArgument; // Invalid Argument
            }
            catch (Exception exception)
            {
                Imports.Logger.Error(exception);
                return (int)Status.GeneralError; // General Exception
            }
        }

        [ManagementTask]
        public static int SetIsvApplication(char[] isvPassword, string applicationId, string applicationRequest)
        {
            try
            {
                // Both the id and the request must be non-empty and the password non-null, or
                // InvalidArgument is returned without logging.
                if (applicationId == null || string.IsNullOrEmpty(applicationId) ||
                    applicationRequest == null || string.IsNullOrEmpty(applicationRequest) ||
                    isvPassword == null)
                {
                    return (int)Status.InvalidArgument; // Invalid Argument
                }

                ServiceManager.ValidateIsvAccess(applicationId, SecurityUtilsUnsafe.ConvertToSecureString(isvPassword));

                // Access is validated just above, before the registration is changed. The
                // downstream return value becomes the task's status directly.
                return Imports.ServiceManager.SetIsvApplicationAndUpdate(applicationId, applicationRequest);
            }
            catch (UnauthorizedAccessException unauthorizedAccessException)
            {
                Imports.Logger.Error(unauthorizedAccessException);
                return (int)Status.AccessDenied; // Access Denied
            }
            catch (ArgumentException argumentException)
            {
                Imports.Logger.Error(argumentException);
                return (int)Status.InvalidArgument; // Invalid Argument
            }
            catch (Exception exception)
            {
                Imports.Logger.Error(exception);
                return (int)Status.GeneralError; // General Exception
            }
        }

        [ManagementTask]
        public static int UpdateIsvRegistration(char[] isvPassword, string applicationId, string applicationRequest)
        {
            try
            {
                new RevertToSelfContext();

                // Same input rule as SetIsvApplication: non-empty id and request, and a non-null
                // password.
                if (applicationId == null || string.IsNullOrEmpty(applicationId) ||
                    applicationRequest == null || string.IsNullOrEmpty(applicationRequest) ||
                    isvPassword == null)
                {
                    return (int)Status.InvalidArgument; // Invalid Argument
                }

                ServiceManager.ValidateIsvAccess(applicationId, SecurityUtilsUnsafe.ConvertToSecureString(isvPassword));

                // Delegates to UpdateIsvRegistration after the ISV access check and returns its
                // int result unchanged.
                return Imports.ServiceManager.UpdateIsvRegistration(applicationId, applicationRequest);
            }
            catch (UnauthorizedAccessException unauthorizedAccessException)
            {
                Imports.Logger.Error(unauthorizedAccessException);
                return (int)Status.AccessDenied; // Access Denied
            }
            catch (ArgumentException argumentException)
            {
                Imports.Logger.Error(argumentException);
                return (int)Status.InvalidArgument; // Invalid Argument
            }
            catch (Exception exception)
            {
                Imports.Logger.Error(exception);
                return (int)Status.GeneralError; // General Exception
            }
        }

        /// <summary>
        /// Registers a new ISV application under the service password, unlike the other ISV tasks,
        /// which take an isvPassword. On success registrationInfo carries the string that
        /// ServiceManager returns.
        /// </summary>
        [ManagementTask]
        public static int RegisterIsvApplication(char[] servicePassword, string applicationRequest, out string registrationInfo)
        {
            // Stays null on every failure path, so a client should read it only when the return
            // value is 0.
            registrationInfo = null;

            try
            {                
                // applicationRequest is passed on unchecked here, so its validation happens inside
                // RegisterIsvApplication. An ArgumentException from there maps to InvalidArgument.
                registrationInfo = Imports.ServiceManager.RegisterIsvApplication(SecurityUtilsUnsafe.ConvertToSecureString(servicePassword), applicationRequest);
            }
            catch (UnauthorizedAccessException unauthorizedAccessException)
            {
                Imports.Logger.Error(unauthorizedAccessException);
                return (int)Status.AccessDenied; // Access Denied
            }
            catch (ArgumentException argumentException)
            {
                Imports.Logger.Error(argumentException);
                return (int)Status.InvalidArgument; // Invalid Argument
            }
            catch (Exception exception)
            {
                Imports.Logger.Error(exception);
                return (int)Status.GeneralError; // General Exception
            }

            return 0;
        }
    }
} 
