/*
 * Declares what ServiceManager offers to its callers: enrolment and firmware state,
 * service-password and remediation handling, message ignore and repair, and registration and
 * listing of third-party (ISV) applications. AccessViolationCause is the result type of the access
 * check that guards most of these operations. Members that change credentials or remove the
 * configuration take the current service password or remediation answer as a SecureString.
 */
using System;
using System.Collections.Generic;
using System.Security;
using Intel.EVLEVIA.IsvSdk.Common;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.ServiceManager.Service
{
    /// <summary>
    /// The service manager as the WMI classes call it: configuration, passwords, messages,
    /// third-party applications and the application state.
    /// </summary>
    public interface IServiceManager
    {
        bool ServiceConfigured { get; }
        bool FwConfigured { get; }
        /// <summary>
        /// A null serviceFwUserPassword selects automatic firmware provisioning. A non-null one
        /// requires firmware that is already configured.
        /// </summary>
        void EnrollService(SecureString serviceFwUserPassword, SecureString servicePassword, string remediationQuestion, SecureString remediationAnswer, bool forceFwConfiguration);
        bool IsEvleviaMachine();
        bool IsServicePasswordOK(SecureString servicePassword);
        void ChangeServicePassword(SecureString newServicePassword, SecureString currentServicePassword);
        void ResetServicePassword(SecureString newServicePassword, SecureString remediationAnswer);
        void ResetRemediationInfo(SecureString servicePassword, string remediationQuestion, SecureString remediationAnswer);
        bool IsRemediationAnswerOk(SecureString remediationAnswer);
        void UnconfigureService(SecureString servicePassword);
        /// <summary>
        /// The implementation always returns 0. Failures surface only as exceptions.
        /// </summary>
        int IgnoreMessage(EvleviaMessage message, bool ignore);
        int Repair(Guid appId, MessagesId eventid, string eventSubId);
        void UpdateIsvAppSeverityStatus(string guid);
        /// <summary>
        /// Returns 0 even when the guid isn't registered, and in that case nothing changes.
        /// </summary>
        int UpdateIsvRegistration(string appGuid, string serializeUpdateRequest);
        string GetIsvApplicationName(string guid);
        int SetIsvApplicationAndUpdate(string applicationId, string serializedApplicationRequest);
        /// <summary>
        /// Returns the serialised registration info, which holds the new guid and the generated
        /// password encrypted with the caller's RSA public key.
        /// </summary>
        string RegisterIsvApplication(SecureString servicePassword, string serializedPublicKey);
        /// <summary>
        /// Returns 0 after removal, or IsvStatus.NotExists as an int when no carousel entry has
        /// that guid.
        /// </summary>
        int UnregisterIsvApplication(string appGuidPass);
        IEnumerable<IsvSoftwareData> EnumerateIsvSwApplications();
        IEnumerable<IsvUIApplication> EnumerateIsvCarouselApplications();
        IEnumerable<IsvTaskData> EnumerateIsvHealthTasks();
        string GetRemediationQuestion();
        SecureString GetFwUserPassword(SecureString servicePassword);
        void SwitchServiceCulture(string languageTag);
        /// <summary>
        /// Pairs each application id with its current severity. ISV tiles come first, then the
        /// built-in applications.
        /// </summary>
        IEnumerable<KeyValuePair<Guid, SeverityLevel>> ApplicationState();
    }

    /// <summary>
    /// Why an access check failed.
    /// </summary>
    public enum AccessViolationCause
    {
        /// <summary>
        /// None is the only cause TryValidateAccess reports together with success. It checks the
        /// other three in the order ServiceNotConfigured, WrongServicePassword, NotAdministrator,
        /// and stops at the first that applies.
        /// </summary>
        None,
        NotAdministrator,
        WrongServicePassword,
        ServiceNotConfigured
    }
}
