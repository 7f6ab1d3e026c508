/*
 * Drives the settings dialog that sets or changes the service password, the remediation question
 * and answer, and the SMTP settings. The constructor derives UpdateDisabled from license
 * acceptance and sets up the UAC shield from the current configuration state. SaveCommand is the
 * main path: it validates the details view model, then either changes the password on an already
 * configured service or, on first setup, runs an init worker under a progress dialog, then logs in
 * again, writes remediation and SMTP data and closes the window. Authentication failures from the
 * communication layer log the user out and show a lock message; other failures are logged and
 * shown as a save error.
 */
using System;
using System.Collections.Specialized;
using System.Runtime.InteropServices.ComTypes;
using System.Security;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Intel.EVLEVIA.Common.Configuration;
using Intel.EVLEVIA.Common.UI;
using Intel.EVLEVIA.Common.UI.Controls;
using Intel.EVLEVIA.Common.UI.Properties;
using Intel.EVLEVIA.Common.UI.ViewModels;
using Intel.EVLEVIA.Common.Unsafe;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.Utils;
using ServiceManagerCommon = Intel.EVLEVIA.ServiceManager.Common.ServiceManager;

namespace Intel.EVLEVIA.UI.ViewModels
{
    /// <summary>
    /// ApplicationSettingsViewModel is responsible for all the configuration and initialization of ApplicationSettings
    /// </summary>
    public class ApplicationSettingsViewModel : SetupViewModelBase<ApplicationSettingsDetailsViewModel>
    {
        /// <summary>
        /// The _shield source
        /// </summary>
        private BitmapSource _shieldSource;

        /// <summary>
        /// The _shield visible
        /// </summary>
        private bool _shieldVisible;

        /// <summary>
        /// Gets or sets the shield img source.
        /// </summary>
        /// <value>
        /// The shield img source.
        /// </value>
        public BitmapSource ShieldImgSource
        {
            get { return _shieldSource; }
            set
            {
                _shieldSource = value;
                NotifyPropertyChanged("ShieldImgSource");
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationSettingsViewModel"/> class.
        /// </summary>
        public ApplicationSettingsViewModel()
        {
            // A null license flag counts as not accepted, so UpdateDisabled is false only when the
            // flag holds true.
            var licenseAccepted = AllUsersGuiData.Instance.TangoCreekLicenseAccepted;
            UpdateDisabled = !licenseAccepted.HasValue || !licenseAccepted.Value;
            DetailsViewModel = new ApplicationSettingsDetailsViewModel();
            // The shield starts from whether the service is already configured; UpdateShieldSource
            // decides whether an icon is created.
            UpdateShieldSource(LoginService.CheckServiceConfigured());
        }

        /// <summary>
        /// Gets or sets a value indicating whether [update disabled].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [update disabled]; otherwise, <c>false</c>.
        /// </value>
        public bool UpdateDisabled { get; set; }

        /// <summary>
        /// Gets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public string Title
        {
            get
            {
                return Resources.ApplicationSettingsView_Settings;
            }
        }

        /// <summary>
        /// Gets the restore defaults command.
        /// </summary>
        /// <value>
        /// The restore defaults command.
        /// </value>
        public override ICommand RestoreDefaultsCommand
        {
            get
            {
                return new RelayCommand<Window>(param =>
                {
                });
            }
        }

        /// <summary>
        /// Gets the evlevia link.
        /// </summary>
        /// <returns></returns>
        private LinkFileInfo GetEvleviaStartMenuLink()
        {
            // Collects the shortcut data that first-time setup hands to the init worker: the
            // running assembly's path as the executable, the desktop icon string, and a start menu
            // folder and .lnk name chosen below.
            var linkFileInfo = new LinkFileInfo();
            linkFileInfo.appExeFileName = System.Reflection.Assembly.GetExecutingAssembly().Location;
            linkFileInfo.appDesktopIconFileName = GlobalApplicationInfo.DesktopIconOriginalString;
            var productName = GlobalApplicationInfo.ProductName;
            var genericProductName = LocalizedMessages.GetMessage(MessagesId.GeneralPrivacyPopUpTitle);
            var commonDocuments = WindowsUtils.GetPublicStartDirectory();

            if (StringUtils.ToLowerReplaceCopyrights(productName) != StringUtils.ToLowerReplaceCopyrights(genericProductName))
            {
                // The registered sign is replaced by "(R)" in every folder and file name built
                // here.
                linkFileInfo.appStartMenuDirName = productName.Replace("®", "(R)");
                linkFileInfo.appStartMenuFileName = productName.Replace("®", "(R)") + Resources.SetupCompleteViewModel_Powered_by_Intel_Small_Business + ".lnk";
            }
            else
            {
                linkFileInfo.appStartMenuDirName = @"Intel\" + genericProductName.Replace("®", "(R)");
                linkFileInfo.appStartMenuFileName = productName.Replace("®", "(R)") + ".lnk";
            }

            return linkFileInfo;
        }

        /// <summary>
        /// Have remediation change.
        /// </summary>
        /// <returns></returns>
        private bool HaveRemediationChange()
        {
            // Counts as a change only when all three answers differ from the default; see
            // NonDefaultRemediationAnswers.
            return NonDefaultRemediationAnswers();
        }

        /// <summary>
        /// Have password change.
        /// </summary>
        /// <returns></returns>
        private bool HavePasswordChange()
        {
            return DetailsViewModel.HaveNewPassword;
        }

        /// <summary>
        /// Have security change.
        /// </summary>
        /// <returns></returns>
        private bool HaveSecurityChange()
        {
            // Either kind of change counts, and on a configured service it makes SaveCommand
            // verify the current password first.
            return HaveRemediationChange() || HavePasswordChange();
        }

        /// <summary>
        /// Gets the save command.
        /// </summary>
        /// <value>
        /// The save command.
        /// </value>
        public override ICommand SaveCommand
        {
            get
            {
                // The command can execute only while DetailsViewModel.IsValid is true; each get
                // builds a new command instance.
                return new RelayCommand<Window>(param =>
                {
                    var parent = param;
                    // Read once before anything is saved; it chooses the change-password branch or
                    // the first-time branch and is reused for the shield update at the end.
                    var alreadyConfigured = LoginService.CheckServiceConfigured();
                    var securityChange = HaveSecurityChange();
                    // A non-empty FuturePassword also forces the current-password check, even if
                    // HaveSecurityChange returned false.
                    securityChange = securityChange ||
                                     DetailsViewModel.FuturePassword.Length > 0;
                    if (alreadyConfigured && securityChange)
                    {
                        // The current password is verified only for a configured service with a
                        // security change, and before the fields are revalidated.
                        DetailsViewModel.TestCurrentPassword();
                    }

                    // Fields are revalidated so IsValid reflects the latest input before anything
                    // is written.
                    DetailsViewModel.InvalidateFields();
                    if (!DetailsViewModel.IsValid)
                    {
                        // If validation failed with a PasswordLock other than Okay, the user is
                        // logged out and shown the lock message; in every invalid case the save
                        // stops and the window stays open.
                        if (DetailsViewModel.PasswordLock != Status.Okay)
                        {
                            var loginService = new LoginService();
                            loginService.LogOut();
                            ShowPasswordLockMessage();
                        }
                        return;
                    }

                    // A remediation answer judged too weak stops the save unless the user confirms
                    // the warning.
                    if (!DetailsViewModel.CheckRemdStrength && !ShowRemediationStrengthMessage())
                    {
                        return;
                    }

                    // We start out with failed password set, and set it to true on success so that when an exception occurrs, we know we are still in failed set password state
                    PasswordSet = false;

                    try
                    {
                        // PasswordLock is reset before the service calls, so a status from an
                        // earlier attempt does not remain; the catch block sets it again on an
                        // authentication failure.
                        DetailsViewModel.PasswordLock = Status.Okay;
                        var loginService = new LoginService();
                        if (alreadyConfigured)
                        {
                            SecureString currentPassword;
                            // If the stored password cannot be read, this branch writes nothing,
                            // but the shield is still updated.
                            if (loginService.GetPassword(out currentPassword))
                            {
                                // When all password inputs are empty, password and remediation are
                                // left alone and only SMTP settings are considered.
                                if (!DetailsViewModel.IsAllInputPasswordsEmpty)
                                {
                                    // A new password equal to the stored one skips ChangePassword
                                    // and only updates remediation info, authenticated with the
                                    // entered current password.
                                    if (!SecurityUtilsUnsafe.SecureStringEqual(DetailsViewModel.FuturePassword, currentPassword))
                                    {
                                        // False here means the user declined the empty-password
                                        // warning, so the save stops without closing the window.
                                        if (!ChangePassword(DetailsViewModel.FuturePassword,
                                            DetailsViewModel.CurrentPassword))
                                        {
                                            return;
                                        }
                                        // The session is reopened with the new password; the
                                        // second argument is true when that password is empty.
                                        loginService.LogOut();
                                        loginService.SimpleLogIn(DetailsViewModel.FuturePassword, DetailsViewModel.FuturePassword.Length==0);
                                        PasswordSet = true;
                                        // From here on currentPassword holds the new password, so
                                        // the remediation and SMTP writes below authenticate with
                                        // it.
                                        currentPassword = DetailsViewModel.FuturePassword;
                                        ResetRemediationInfo(currentPassword, DetailsViewModel.RemediationQuestion, DetailsViewModel.RemediationAnswer);
                                    }
                                    else
                                    {
                                        ResetRemediationInfo(DetailsViewModel.CurrentPassword, DetailsViewModel.RemediationQuestion, DetailsViewModel.RemediationAnswer);
                                    }
                                }
                                // SMTP data is written with whichever password is current at this
                                // point, after any password change above.
                                SetSmtpSettings(currentPassword, DetailsViewModel.SmtpData, DetailsViewModel.ComputerName);
                            }
                        }
                        else // First time setup
                        {
                            // First-time setup: SetPassword runs the init worker with the new
                            // password, remediation data and shortcut info; SMTP data and a fresh
                            // login follow only if it reports success.
                            var linkFileInfo = GetEvleviaStartMenuLink();
                            var currentPassword = DetailsViewModel.FuturePassword;
                            if (!SetPassword(DetailsViewModel.FuturePassword,
                                DetailsViewModel.RemediationQuestion, DetailsViewModel.RemediationAnswer, linkFileInfo, parent))
                            {
                                return;
                            }
                            SetSmtpSettings(currentPassword, DetailsViewModel.SmtpData, DetailsViewModel.ComputerName);
                            loginService.LogOut();
                            loginService.SimpleLogIn(currentPassword, DetailsViewModel.FuturePassword.Length == 0);
                            PasswordSet = true;
                        }
                        // The flag is the one read before saving, so after first-time setup the
                        // shield stays shown, while on a configured service it is hidden or stays
                        // absent.
                        UpdateShieldSource(alreadyConfigured);
                    }
                    catch (Exception ex)
                    {
                        // Only the two authentication statuses from CommunicationLayerException
                        // count as a lock: the status is stored in PasswordLock, the user is
                        // logged out and the lock message shown; every other exception is logged
                        // and shown as a generic save error.
                        var ice = ex as CommunicationLayerException;
                        if (ice != null)
                        {
                            var status = ice.Status;
                            if ( status == Status.AuthenticationFailureDueToBadPwd || status == Status.AuthenticationFailureDueToFlagOn)
                            {
                                DetailsViewModel.PasswordLock = status;
                                var loginService = new LoginService();
                                loginService.LogOut();
                                ShowPasswordLockMessage();
                                return;
                            }
                        }
                        EvleviaLogger.Instance.Error(ex, SupportInfo.ConfigurationError);
                        MessageBoxView.Error(Resources.ApplicationSettingsViewModel_ErrorSavingPassword);
                        return;
                    }

                    // Reached only after a successful save; a failure to close the window is
                    // logged but not shown.
                    try
                    {
                        if (param != null)
                        {
                            param.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        EvleviaLogger.Instance.Error(ex, SupportInfo.ConfigurationError);
                    }
                }, param => DetailsViewModel.IsValid);
            }
        }

        /// <summary>
        /// Shows the password lock message.
        /// </summary>
        private void ShowPasswordLockMessage()
        {
            // AuthenticationFailureDueToBadPwd selects the one-attempt-left message, and any other
            // lock status selects the locked-out message; the user sees localized text with the
            // product name, while the log gets the unlocalized text with the non-localized name.
            var message = DetailsViewModel.PasswordLock == Status.AuthenticationFailureDueToBadPwd
                ? Intel.EVLEVIA.Utils.MessagesId.OneAttemptBeforeLockOut
                : Intel.EVLEVIA.Utils.MessagesId.AccountLockedDueToLogInFail;

            MessageBoxView.Error(string.Format(LocalizedMessages.GetMessage(message), GlobalApplicationInfo.ProductName));

            EvleviaLogger.Instance.SupportInfo(string.Format(LocalizedMessages.GetUnlocalizedMessage(message), GlobalApplicationInfo.NonLocalizedProductName));
        }

        /// <summary>
        /// Shows the insufficient remediation strength message.
        /// </summary>
        /// <returns></returns>
        private bool ShowRemediationStrengthMessage()
        {
            // Logs the unlocalized warning, then asks for confirmation; the result is true only if
            // the callback has run with a true result by the time WarnConfirm returns.
            var message = MessagesId.InsufficientRemediationAnswerStrength;
            EvleviaLogger.Instance.SupportInfo(string.Format(LocalizedMessages.GetUnlocalizedMessage(message), GlobalApplicationInfo.NonLocalizedProductName));
            var retVal = false;
            MessageBoxView.WarnConfirm(LocalizedMessages.GetMessage(message),
                result =>
                {
                    if (result.Value)
                    {
                        retVal = true;
                    }
                }, true);
            return retVal;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [password set].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [password set]; otherwise, <c>false</c>.
        /// </value>
        public bool PasswordSet { get; set; }

        /// <summary>
        /// Updates the shield source.
        /// </summary>
        /// <param name="isConfigured">if set to <c>true</c> [is configured].</param>
        private void UpdateShieldSource(bool isConfigured)
        {
            // UAC users don't want to see the shield if already configured
            #region UAC Shield

            if (ShieldImgSource == null)
            {
                // An icon is created only when none exists and the service is unconfigured, and
                // removed only when one exists and the service is configured; every other
                // combination leaves the shield unchanged.
                if (!isConfigured)
                {
                    // Loads the small system shield stock icon from the shell and makes it
                    // visible.
                    ShieldImgSource = ShellIcons.CreateSystemIcon(WindowsUtils.SHSTOCKICONID.SIID_SHIELD, WindowsUtils.SHGSI.SHGSI_SMALLICON | WindowsUtils.SHGSI.SHGSI_ICON);
                    ShieldVisible = true;
                }
            }
            else if (isConfigured)
            {
                ShieldVisible = false;
                ShieldImgSource = null;
            }
            #endregion
        }

        /// <summary>
        /// Gets or sets a value indicating whether [shield visible].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [shield visible]; otherwise, <c>false</c>.
        /// </value>
        public bool ShieldVisible
        {
            get
            {
                return _shieldVisible;
            }
            set
            {
                _shieldVisible = value;
                NotifyPropertyChanged("ShieldVisible");
            }
        }

        /// <summary>
        /// Warns the on empty password.
        /// </summary>
        /// <param name="password">The password.</param>
        /// <returns></returns>
        private static bool WarnOnEmptyPassword(SecureString password)
        {
            // A non-empty password passes with no prompt; a null or empty one asks the user to
            // confirm.
            if (password != null && password.Length > 0)
            {
                return true;
            }

            // result starts true, so it stays true if the callback has not run when WarnConfirm
            // returns; once the callback runs, only an explicit yes keeps it true.
            bool result = true;
            MessageBoxView.WarnConfirm(String.Format(Resources.PasswordProtectionViewModel_WarningEmptyPassword,
                GlobalApplicationInfo.ProductName), 
                msgResult => { result = msgResult.HasValue && msgResult.Value; }, false);
            return result;
        }

        /// <summary>
        /// Changes the password.
        /// </summary>
        /// <param name="newPassword">The new password.</param>
        /// <param name="oldPassword">The old password.</param>
        /// <returns></returns>
        private static bool ChangePassword(SecureString newPassword, SecureString oldPassword)
        {
            // A declined empty-password warning returns false before any service call; otherwise
            // ChangeServicePassword gets the old and then the new password, and any exception
            // reaches SaveCommand's catch.
            if (!WarnOnEmptyPassword(newPassword))
            {
                return false;
            }
            var serviceManager = new ServiceManagerCommon();
            serviceManager.ChangeServicePassword(oldPassword, newPassword); 
            return true;
        }

        /// <summary>
        /// Sets the password.
        /// </summary>
        /// <param name="newPassword">The new password.</param>
        /// <param name="remediationQuestion">The remediation question.</param>
        /// <param name="remediationAnswer">The remediation answer.</param>
        /// <param name="linkFileInfo">The evlevia start menu link.</param>
        /// <param name="parent">The parent.</param>
        /// <returns></returns>
        private static bool SetPassword(SecureString newPassword, string remediationQuestion, string remediationAnswer,
            LinkFileInfo linkFileInfo, Window parent)
        {
            // Same empty-password gate as ChangePassword; declining returns false before any
            // worker is launched.
            if (!WarnOnEmptyPassword(newPassword)) 
            {
                return false;
            }
            // Both values are set by the worker action and read only after the progress dialog's
            // ShowDialog returns.
            bool res=false;
            string errorMessage = null;
            // launch the confgiuration wizard
            Action<Window> launchWindowsInitializationWorkerAction = (wnd) =>
            {
                try
                {
                    // Every input for the init worker is gathered into a StringDictionary keyed by
                    // LaunchedProcEnvVariable names: remediation data, the new password converted
                    // to a string, the shortcut paths from LinkFileInfo, and title texts.
                    var envVars = new StringDictionary
                    {
                        {ProcessUtils.LaunchedProcEnvVariable.InitRemediationAnswer.ToString(), remediationAnswer},
                        {ProcessUtils.LaunchedProcEnvVariable.InitRemediationQuestion.ToString(), remediationQuestion},
                        {ProcessUtils.LaunchedProcEnvVariable.InitPswrd.ToString(), SecurityUtils.ConvertToString(newPassword)},
                        {ProcessUtils.LaunchedProcEnvVariable.InitEvleviaExeFile.ToString(), linkFileInfo.appExeFileName},
                        {ProcessUtils.LaunchedProcEnvVariable.InitEvleviaStartMenuDirName.ToString(), linkFileInfo.appStartMenuDirName},
                        {ProcessUtils.LaunchedProcEnvVariable.InitEvleviaStartMenuFileName.ToString(), linkFileInfo.appStartMenuFileName},
                        {ProcessUtils.LaunchedProcEnvVariable.InitEvleviaDesktopLnkFile.ToString(), linkFileInfo.appDesktopIconFileName},
                        {ProcessUtils.LaunchedProcEnvVariable.InitEvleviaTitleAppName.ToString(), Resources.ApplicationSettingsViewModel_OverrideSettings},
                        {ProcessUtils.LaunchedProcEnvVariable.InitEvleviaProductTitle.ToString(), GlobalApplicationInfo.ProductName}
                    };

                    // The helper's result string is parsed with Convert.ToBoolean, so null gives
                    // false and text other than true or false throws, which the generic catch
                    // turns into a save error.
                    var resultStr = Launcher.LaunchUIHelper(ProcessUtils.LaunchedProcEnvVariable.IsvEvleviaInitWorker, envVars);
                    res = Convert.ToBoolean(resultStr);
                }
                catch (ProvisioningModeException exception)
                {
                    // Provisioning mode gets its own log category and its own message for the
                    // user.
                    EvleviaLogger.Instance.Error(exception, SupportInfo.ProvisioningModeError);
                    errorMessage = LocalizedMessages.GetMessage(MessagesId.ProvisioningModeMessage);
                }
                catch (Exception ex)
                {
                    EvleviaLogger.Instance.Error(ex, SupportInfo.ConfigurationError);
                    errorMessage = Resources.ApplicationSettingsViewModel_ErrorSavingPassword;
                }
            };

            // launch the windows initialization worker. this automation may take a while, so we will also display a progress wheel
            var isvConfigurationProgressBarDialog = new ProgressBarDialogView(launchWindowsInitializationWorkerAction, parent)
            {
                DataContext = 
                    new ProgressBarDialogViewModel(),
                    Owner = parent
            };

            // Once the dialog has closed, a set errorMessage takes precedence over res: the
            // message is shown and false is returned.
            isvConfigurationProgressBarDialog.ShowDialog();
            if (errorMessage != null)
            {
                MessageBoxView.Error(errorMessage);
                return false;
            }
            return res;
        }

        /// <summary>
        /// Resets the remediation questions.
        /// </summary>
        /// <param name="password">The p.</param>
        /// <param name="remediationQuestion">The remediation question.</param>
        /// <param name="remediationAnswer">The remediation answer.</param>
        private void ResetRemediationInfo(SecureString password, string remediationQuestion, string remediationAnswer)
        {
            // Nothing is sent when the password is null and both the question and the answer are
            // empty.
            if (password == null && string.IsNullOrEmpty(remediationAnswer) && string.IsNullOrEmpty(remediationQuestion))
            {
                return;
            }
            var serviceManager = new ServiceManagerCommon();
            string currRemediationQuestion;
            serviceManager.GetRemediationQuestion(out currRemediationQuestion);
            // The service is updated when the question differs from the stored one or all three
            // answers differ from the default; the answer is converted to a SecureString for that
            // call.
            if (remediationQuestion != currRemediationQuestion  || NonDefaultRemediationAnswers())
            {
                serviceManager.ResetRemediationInfo(SecurityUtils.ConvertToSecureString(remediationAnswer), remediationQuestion, password);
            }

        }

        /// <summary>
        /// Have non default remediation answers.
        /// </summary>
        /// <returns></returns>
        private bool NonDefaultRemediationAnswers()
        {
            // Returns true only when every one of the three answers differs from
            // DefaultRemediationAnswer; a single default answer makes it false.
            var defaultAnswer = DetailsViewModel.DefaultRemediationAnswer;
            var remediationAnswerOne = DetailsViewModel.RemediationAnswerOne;
            var remediationAnswerTwo = DetailsViewModel.RemediationAnswerTwo;
            var remediationAnswerThree = DetailsViewModel.RemediationAnswerThree;
            return (remediationAnswerOne != defaultAnswer)
                && (remediationAnswerTwo != defaultAnswer)
                && (remediationAnswerThree != defaultAnswer);
        }

        /// <summary>
        /// Sets the SMTP settings.
        /// </summary>
        /// <param name="servicePassword">The service password.</param>
        /// <param name="smtpData">The smtp data.</param>
        /// <param name="computerName">Name of the computer.</param>
        private static void SetSmtpSettings(SecureString servicePassword, SmtpData smtpData, string computerName)
        {
            var serviceManager = new ServiceManagerCommon();
            string currentComputerName;
            var currentSmtpData = serviceManager.GetSmtpConfiguration(out currentComputerName);
            // The write is skipped when there is no new data, when both logins are empty, or when
            // the logins match, a computer name is stored, and the SSL, port and authentication
            // all match; a null hostname, a null computer name or an empty password counts as
            // unchanged. For example, the same login with only a new port leads to the write.
            if (smtpData == null 
                || ((string.IsNullOrEmpty(smtpData.Login) && string.IsNullOrEmpty(currentSmtpData.Login)) 
                    || ((currentComputerName != null && currentSmtpData.Login != null && smtpData.Login != null
                        && smtpData.Login.Equals(currentSmtpData.Login))
                        && smtpData.EnableSsl.Equals(currentSmtpData.EnableSsl)
                        && (smtpData.Hostname == null || smtpData.Hostname.Equals(currentSmtpData.Hostname))
                        && smtpData.Port.Equals(currentSmtpData.Port)
                        && currentSmtpData.ServerAuthentication == smtpData.ServerAuthentication
                        && (computerName == null || computerName.Equals(currentComputerName))
                        && (string.IsNullOrEmpty(smtpData.Password) || smtpData.Password.Equals(currentSmtpData.Password)))))
            {
                return;
            }
            serviceManager.SetSmtpConfiguration(servicePassword, smtpData, computerName); 
        }
    }

    /// <summary>
    /// LinkFileInfo data structure used to define installed icons positions
    /// </summary>
    public class LinkFileInfo
    {
        /// <summary>
        /// The executable file name 
        /// </summary>
        public string appExeFileName;

        /// <summary>
        /// The application directory name in the start menu programs tree (displayed directly in the main screen Icon tiles)
        /// </summary>
        public string appStartMenuDirName;

        /// <summary>
        /// The application link file name the start menu programs tree
        /// </summary>
        public string appStartMenuFileName;

        /// <summary>
        /// The application desktop icon link
        /// </summary>
        public string appDesktopIconFileName;
    }
}
