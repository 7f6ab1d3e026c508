/*
 * Settings view model for two groups of validated input: a protection password with three security
 * questions and answers, and the SMTP settings used to send a test mail. The constructor reads the
 * stored SMTP settings, the stored question string and the configured state from a ServiceManager.
 * After that, property setters write into the shared SmtpData object and the private fields, then
 * call NotifyAllValidatedFields so the view re-reads every validated property. Two lazily built
 * tables of FieldValidationRule, keyed by bound property name, feed the string indexer, IsValid,
 * the command enable checks and the red tab borders, but only while NeedToValidateFields is true.
 * The three questions and three answers are packed into, and unpacked from, the single
 * RemediationQuestion and RemediationAnswer strings, and Dispose releases the four SecureString
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Windows;
using System.Windows.Input;
using Intel.EVLEVIA.Common;
using Intel.EVLEVIA.Common.UI;
using Intel.EVLEVIA.Common.UI.Controls;
using Intel.EVLEVIA.Common.UI.ViewModels;
using Intel.EVLEVIA.Common.Unsafe;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.UI.ViewModels
{
    using Properties = Intel.EVLEVIA.Common.UI.Properties;

    /// <summary>
    /// ApplicationSettingsDetailsViewModel
    /// This is the class that implements the IDataErrorInfo and INotifyPropertyChanged
    /// to allow errors validation in the UI.
    /// The class also interface us to the business logic of the security application.
    /// </summary>
    public class ApplicationSettingsDetailsViewModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Lock status recorded by TestCurrentPassword when the service reports a lock. It keeps
        /// the default Status value until then and raises no change notification.
        /// </summary>
        private Status _passwordLock;
        /// <summary>
        /// Masked text put into all three answer fields when the service already holds a question.
        /// ChangeAllAnswers compares each answer with it to tell untouched answers from edited
        /// ones.
        /// </summary>
        public const string RemediationAnswerHiddenText = "********";
        /// <summary>
        /// When true, FuturePassword reports Password instead of CurrentPassword. It starts true
        /// only when the service is not configured, and it becomes true on the first Password
        /// assignment.
        /// </summary>
        private bool _haveNewPassword;
        /// <summary>
        /// Comma-joined question keys read from the service in the constructor. The Password and
        /// PasswordConfirm setters restore RemediationQuestion to this value whenever both boxes
        /// become empty.
        /// </summary>
        private readonly string _serviceRemediationQuestion = string.Empty;
        /// <summary>
        /// Backing store for the new password. The setter replaces null with an empty SecureString,
        /// so the rule lambdas can read Length while the object is alive.
        /// </summary>
        private SecureString _password = new SecureString();
        private SecureString _passwordConfirm = new SecureString();
        /// <summary>
        /// _remediationQuestion is taken from the service configuration and
        /// will be empty if no password has been previously set.
        /// </summary>
        private string _remediationQuestion = string.Empty;
        /// <summary>
        /// Last packed answer string. The RemediationAnswer getter rebuilds it from the three
        /// answer fields on every read, so a value stored by the setter lasts only until the next
        /// read.
        /// </summary>
        private string _remediationAnswer = string.Empty;
        /// <summary>
        /// Existing password typed by the user; TestCurrentPassword sends it to the service for
        /// checking.
        /// </summary>
        private SecureString _currentPassword = new SecureString();
        /// <summary>
        /// Shared SMTP settings object. HostName, Login, Port, EnableSsl, ServerAuthentication and
        /// EmailPassword all read and write through it, so it must be set before any of them is
        /// used.
        /// </summary>
        private SmtpData _smtpData;
        private string _computerName;
        /// <summary>
        /// Known mail providers, loaded once per view model. The Login setter uses them to prefill
        /// port, host, SSL and authentication.
        /// </summary>
        private readonly MailProvidersData _mailProvidersData = MailProvidersData.Load();
        /// <summary>
        /// Email account password. Its property setter also copies the plain text into
        /// SmtpData.Password.
        /// </summary>
        private SecureString _emailPassword = new SecureString();
        /// <summary>
        /// Port text exactly as typed, kept beside the integer in SmtpData.Port so that the Port
        /// rule can reject text that does not parse.
        /// </summary>
        private string _port;
        /// <summary>
        /// Both rule tables are built by their properties on first use and then reused. The lambdas
        /// inside them read the live property values on each call.
        /// </summary>
        private Dictionary<string, FieldValidationRule> _emailSettingsValidationRules;
        private Dictionary<string, FieldValidationRule> _passwordSettingsValidationRules;
        private int _selectedTabIndex;

        /// <summary>
        /// Tab border colour, as an ARGB hex string, used while a tab has no validation error.
        /// </summary>
        private const string DefaultTabBorderBrush = "#FF8C8E94";
        /// <summary>
        /// Set when the service rejected CurrentPassword or reported a lock. The CurrentPassword
        /// rule returns the invalid-password error while it is true, and assigning CurrentPassword
        /// clears it.
        /// </summary>
        private bool _currentPasswordTestedAndInvalid;
        private bool _currentPasswordError ;
        /// <summary>
        /// Each question field holds a key of RemediationQuestionCollection, not the shown text.
        /// The matching Value properties map the key back to localized text.
        /// </summary>
        private string _remediationQuestionOne ;
        private string _remediationQuestionTwo  ;
        private string _remediationQuestionThree;
        /// <summary>
        /// Answer fields start as null. The constructor sets them to DefaultRemediationAnswer when
        /// a stored question is loaded.
        /// </summary>
        private string _remediationAnswerOne;
        private string _remediationAnswerTwo ;
        private string _remediationAnswerThree ;
        /// <summary>
        /// Filled lazily by DefaultRemediationAnswer, which only ever puts
        /// RemediationAnswerHiddenText in it.
        /// </summary>
        private string _defaultRemediationAnswer;
        /// <summary>
        /// RemediationQuestionCollection builds a fresh dictionary on every read. Because of that,
        /// each per-box dictionary is its own object, and removing keys from one does not change
        /// the others.
        /// </summary>
        private Dictionary<string, string> _remediationQuestionCollection ;
        /// <summary>
        /// The per-box fields are what the matching Value properties index into, so each one is
        /// filled only by a read of its collection property.
        /// </summary>
        private Dictionary<string, string> _remediationQuestionCollectionOne;
        private Dictionary<string, string> _remediationQuestionCollectionTwo ;
        private Dictionary<string, string> _remediationQuestionCollectionThree;



        // Ctor
        public ApplicationSettingsDetailsViewModel()
        {
            // This service manager is used only inside the constructor, to read the stored SMTP
            // and question settings.
            var sm = new ServiceManager.Common.ServiceManager();

            String port;
            // GetSmtpConfiguration returns the stored SMTP settings and also passes a second value
            // out through port, which is assigned to ComputerName below.
            SmtpData = sm.GetSmtpConfiguration(out port);

            if (SmtpData != null)
            {
                // SetEmailPassword runs only when a login is saved. It gives the password box a
                // non-empty value and fills the Port text from the saved port. Without a saved
                // login, _port stays null, and the Port rule reports a required field.
                if (!string.IsNullOrEmpty(SmtpData.Login))
                {
                    SetEmailPassword();
                }
            }
            // Authentication is forced to Plain, whatever the stored configuration held.
            SmtpData.ServerAuthentication = MailServerAuthentication.Plain;

            // The out value named port becomes ComputerName. Assigning it also raises
            // notifications for all validated fields.
            ComputerName = port;

            // Stored questions are read only when the service reports that it is configured.
            if (sm.IsServiceConfigured())
            {
                // The out argument writes straight into the readonly field, which C# allows inside
                // a constructor.
                sm.GetRemediationQuestion(out _serviceRemediationQuestion);

                if (!String.IsNullOrEmpty(_serviceRemediationQuestion))
                {
                    // Assigning the masked text through RemediationAnswer writes all three answer
                    // fields directly, bypassing the per-answer setters. ChangeAllAnswers then
                    // sees three masked answers and reports false. The question string is then
                    // split into the three question keys.
                    RemediationAnswer = DefaultRemediationAnswer;
                    RemediationQuestion = _serviceRemediationQuestion;
                }
            }

            // When the service is not configured, FuturePassword reports Password from the start.
            // Otherwise it reports CurrentPassword until the Password setter turns HaveNewPassword
            // on.
            _haveNewPassword = !sm.IsServiceConfigured();
        }

        /// <summary>
        /// Fills the email password with an eight-character value made from a repeated control
        /// character instead of reading SmtpData.Password, so the password box and the
        /// EmailPassword rule see a non-empty value. It writes the field, not the property, so
        /// SmtpData.Password keeps the loaded text.
        /// </summary>
        void SetEmailPassword()
        {
            _emailPassword = SecurityUtils.ConvertToSecureString(new String('\x1', 8), false);
            // Port text comes from the stored integer; for example, 587 becomes "587".
            _port = SmtpData.Port.ToString();

            NotifyPropertyChanged("EmailPassword");
        }

        public int SelectedTabIndex
        {
            get { return _selectedTabIndex; }
            set
            {
                _selectedTabIndex = value;
                NotifyPropertyChanged("SelectedTabIndex");
            }
        }

        /// <summary>
        /// Try to authenciate with the service using the current password
        /// (Current password must not be NULL or empty)
        /// </summary>
        /// <returns></returns>
        public bool TestCurrentPassword()
        {
            // A new service manager is created for each call. The outcome is stored in
            // _currentPasswordTestedAndInvalid for the CurrentPassword rule. This method raises no
            // notification itself, so the error appears on the next NotifyAllValidatedFields.
            try
            {
                var sm = new ServiceManager.Common.ServiceManager();
                bool isValid = sm.IsServicePasswordOk(CurrentPassword);

                _currentPasswordTestedAndInvalid = !isValid;

                return isValid;
            }
            catch (CommunicationLayerException commLayerEx)
            {
                // Both lock statuses become a false result, and PasswordLock records which lock
                // occurred. Any other communication status is rethrown unchanged.
                if (commLayerEx.Status == Status.ServiceIsLocked || // locked
                    commLayerEx.Status == Status.ServiceLockedForMoreTime) // locked for extended amount of time
                {
                    PasswordLock = commLayerEx.Status;
                    _currentPasswordTestedAndInvalid = true;
                    return false;
                }
                throw;
            }
        }

        /// <summary>
        /// Holds the last lock status seen by TestCurrentPassword. It is plain storage with no
        /// change notification.
        /// </summary>
        public Status PasswordLock
        {
            get { return _passwordLock; }
            set
            {
                _passwordLock = value;
            }
        }

        #region Password
        /// <summary>
        /// True when both FuturePassword and CurrentPassword are empty. While HaveNewPassword is
        /// false, both sides read CurrentPassword.
        /// </summary>
        public bool IsAllInputPasswordsEmpty
        {
            get
            {
                return FuturePassword.Length == 0 && CurrentPassword.Length == 0;
            }
        }

        public SecureString CurrentPassword
        {
            // Reads never return null, so callers can use Length directly. Assigning clears the
            // earlier test result, so an invalid-password error does not stay attached to newly
            // typed text.
            get { return _currentPassword ?? new SecureString(); }
            set
            {
                _currentPassword = value;
                _currentPasswordTestedAndInvalid = false;
                NotifyPropertyChanged("CurrentPassword");
            }
        }

        public bool CurrentPasswordError
        {
            get { return _currentPasswordError ; }
            set
            {
                _currentPasswordError = value;
                NotifyPropertyChanged("CurrentPasswordError");
            }
        }

        public int CurrentPasswordStrength
        {
            get
            {
                // Converts the strength enum returned by
                // PasswordProtection.CalculatePasswordStrength for the current password into its
                // integer value.
                return (int)PasswordProtection.CalculatePasswordStrength(_currentPassword);
            }
        }

        /// <summary>
        /// Asks LoginService on every read; the answer is not cached.
        /// </summary>
        public bool ServcieConfigured
        {
            get
            {
                return LoginService.CheckServiceConfigured();
            }
        }

        public SecureString FuturePassword
        {
            // Password used for strength and emptiness checks: the new Password once
            // HaveNewPassword is true, otherwise CurrentPassword.
            get { return _haveNewPassword ? Password : CurrentPassword; }
        }


        public bool HaveNewPassword
        {
            get
            {
                return _haveNewPassword;
            }
            set
            {
                _haveNewPassword = value;
                NotifyPropertyChanged("HaveNewPassword");
            }
        }

        public SecureString Password
        {
            get { return _password; }
            set
            {
                // Null becomes an empty SecureString, so later Length calls and the rule lambdas
                // keep working.
                _password = value ?? new SecureString();
                // When both new-password boxes are empty, the question selection returns to what
                // the service stored, discarding questions picked for the abandoned password. If
                // no question is stored, this clears all three boxes.
                if (_password.Length == 0 && _passwordConfirm.Length == 0)
                {
                    RemediationQuestion = _serviceRemediationQuestion;
                }
                NotifyAllValidatedFields();
                // EnableRemediationInfo and PasswordStrength are computed properties, so their
                // change events are raised here by hand.
                NotifyPropertyChanged("EnableRemediationInfo");
                NotifyPropertyChanged("Password");
                NotifyPropertyChanged("PasswordStrength");

                // The first assignment switches FuturePassword over to Password. Later assignments
                // leave the flag alone and raise no further HaveNewPassword change.
                if (!HaveNewPassword)
                {
                    HaveNewPassword = true;
                }
            }
        }

        public SecureString PasswordConfirm
        {
            get
            {
                return _passwordConfirm ?? new SecureString();
            }
            set
            {
                // Same null handling and question reset as Password, but it changes neither
                // HaveNewPassword nor PasswordStrength.
                _passwordConfirm = value ?? new SecureString();
                if (_password.Length == 0 && _passwordConfirm.Length == 0)
                {
                    RemediationQuestion = _serviceRemediationQuestion;
                }
                NotifyPropertyChanged("EnableRemediationInfo");
                NotifyAllValidatedFields();
            }
        }

        public int PasswordStrength
        {
            get
            {
                // Strength of the new password, as the integer value of the enum returned by
                // PasswordProtection.
                return (int)PasswordProtection.CalculatePasswordStrength(_password);
            }
        }

        public bool CheckRemdStrength
        {
            get
            {
                // Passes the three answer fields as stored. Right after the constructor, these may
                // still be the masked text.
                return PasswordProtection.CheckRemediationAnswersStrength(_remediationAnswerOne, _remediationAnswerTwo, _remediationAnswerThree);
            }
        }
        
        public int MaxStrength
        {
            get
            {
                // Returns the highest index in the PasswordStrengths value array, which is the
                // member count minus one; with five members it returns 4.
                return Enum.GetValues(typeof(PasswordStrengths)).GetUpperBound(0);
            }
        }

        public string RemediationQuestion
        {
            get
            {
              // The comma-joined string is rebuilt only when all three keys are set. Otherwise the
              // getter returns the last stored string. For example, keys 01, 05 and 09 give
              // "SecurityQuestionText01,SecurityQuestionText05,SecurityQuestionText09".
              if(!string.IsNullOrEmpty(RemediationQuestionOne)&&
                !string.IsNullOrEmpty(RemediationQuestionTwo)&&
                     !string.IsNullOrEmpty(RemediationQuestionThree))
                _remediationQuestion =
                     string.Format("{0},{1},{2}", RemediationQuestionOne?? "", RemediationQuestionTwo?? "", RemediationQuestionThree?? "");
               
                
                return _remediationQuestion;
            }
            set
            {
                // Null or empty input clears all three questions. Any other value is split on
                // commas and applied only if it has at least three parts, and parts after the
                // third are ignored. With fewer than three parts, the three questions keep their
                // old values even though the stored string changes.
                _remediationQuestion = value ?? string.Empty;
               if(string.IsNullOrEmpty(_remediationQuestion))
               { RemediationQuestionOne = null;
                RemediationQuestionTwo = null ;
                RemediationQuestionThree = null ;
               }
               else 
               {
                    string[] questions = _remediationQuestion.Split(',');
                    if (questions.Count() > 2)
                    {
                        RemediationQuestionOne = questions[0];
                        RemediationQuestionTwo = questions[1];
                        RemediationQuestionThree = questions[2];
                    }
               }
                // These four change events are raised even when nothing was split, so the view
                // always re-reads the question boxes.
                NotifyPropertyChanged("RemediationQuestion");
                NotifyPropertyChanged("RemediationQuestionOne");
                NotifyPropertyChanged("RemediationQuestionTwo");
                NotifyPropertyChanged("RemediationQuestionThree");
            }
        }

        /// <summary>
        /// The three tooltip flags are auto-properties without notification. Each question setter
        /// sets its flag to true and raises the change event by hand.
        /// </summary>
        public bool ToolTipOneVisible
        {
            get;
            set;
        }
        
        public string RemediationQuestionOne
        {
            get
            {
                return _remediationQuestionOne;
            }
            set
            {
                // Choosing a question refreshes the lists of the other two boxes, which exclude
                // it, and the shown text for this box. This box's own list is not refreshed, so
                // its selection stays in place.
                _remediationQuestionOne = value;
                NotifyAllValidatedFields();
                ToolTipOneVisible = true;
                NotifyPropertyChanged("ToolTipOneVisible");
                NotifyPropertyChanged("RemediationQuestionCollectionTwo");
                NotifyPropertyChanged("RemediationQuestionOneValue");
                NotifyPropertyChanged("RemediationQuestionCollectionThree");                
            }
        }

        public string RemediationQuestionTwo
        {
            get
            {
                return _remediationQuestionTwo;
            }
            set
            {
                // Same pattern as RemediationQuestionOne, refreshing the lists of boxes one and
                // three.
                _remediationQuestionTwo = value;
                NotifyAllValidatedFields();
                ToolTipTwoVisible = true;
                NotifyPropertyChanged("ToolTipTwoVisible");
                NotifyPropertyChanged("RemediationQuestionCollectionOne");
                NotifyPropertyChanged("RemediationQuestionTwoValue");
                NotifyPropertyChanged("RemediationQuestionCollectionThree");    
            }
        }

        public bool ToolTipTwoVisible
        {
            get;
            set;
        }

        public bool ToolTipThreeVisible
        {
            get;
            set;
        }

        public string RemediationQuestionThree
        {
            get
            {
                return _remediationQuestionThree;
            }
            set
            {
                // Same pattern as RemediationQuestionOne, refreshing the lists of boxes one and
                // two.
                _remediationQuestionThree = value;
                NotifyAllValidatedFields();
                ToolTipThreeVisible = true;
                NotifyPropertyChanged("ToolTipThreeVisible");
                NotifyPropertyChanged("RemediationQuestionThreeValue");
                NotifyPropertyChanged("RemediationQuestionCollectionOne");
                NotifyPropertyChanged("RemediationQuestionCollectionTwo");    
            }
        }

        public string RemediationQuestionOneValue
        {
            // Looks the chosen key up in the dictionary kept from the last read of the matching
            // collection property, so that property must have been read first; the same holds for
            // Two and Three. A null key, or a key absent from that list, makes the dictionary
            // indexer throw.
            get { return _remediationQuestionCollectionOne[RemediationQuestionOne]; }
        }
        public string RemediationQuestionTwoValue
        {
            get { return _remediationQuestionCollectionTwo[RemediationQuestionTwo]; }
        }
        public string RemediationQuestionThreeValue
        {
            get { return _remediationQuestionCollectionThree[RemediationQuestionThree]; }
        }

        public string RemediationAnswer
        {
            get
            {
                // The packed form is the two-digit length of answer one, then the two-digit length
                // of answer two, then the three answers joined. For "cat", "Paris" and "blue" it
                // is "0305catParisblue", and the length of answer three follows from the rest. A
                // length of 100 or more produces three digits, because "00" only sets a minimum
                // width. If any answer is null, the result is empty.
                if (RemediationAnswerOne != null && RemediationAnswerTwo != null && RemediationAnswerThree != null)
                    _remediationAnswer =
                        string.Format("{0}{1}{2}{3}{4}", RemediationAnswerOne.Length.ToString("00"),
                                      RemediationAnswerTwo.Length.ToString("00"), RemediationAnswerOne, RemediationAnswerTwo,
                                      RemediationAnswerThree);
                else
                    _remediationAnswer = "";
                
                return _remediationAnswer;
            }
            set
            {
                // Storing the masked text copies it into all three answer fields directly,
                // bypassing the per-answer clearing logic. Any other value only lands in
                // _remediationAnswer, which the getter overwrites on its next read.
                _remediationAnswer = value ?? string.Empty;
                if (_remediationAnswer==DefaultRemediationAnswer)
                {
                    _remediationAnswerOne = DefaultRemediationAnswer;
                    _remediationAnswerTwo = DefaultRemediationAnswer;
                    _remediationAnswerThree = DefaultRemediationAnswer;
                }
                NotifyAllValidatedFields();
            }
        }

        public string RemediationAnswerOne
        {
            get
            {
                return _remediationAnswerOne;
            }
            set
            {
                _remediationAnswerOne = value;
                // The first edit that leaves the answers mixed, some masked and some not, clears
                // the other two answers, so all three must be typed anew. RemediationAnswerChanged
                // is set before the nested setters run, so they skip this block. Trace: all three
                // masked, "a" typed into answer one; the answers are now mixed, the flag is set,
                // answers two and three become empty, and the nested calls do nothing more.
                if (ChangeAllAnswers && !RemediationAnswerChanged)
                {
                    RemediationAnswerChanged = true;
                    RemediationAnswerTwo = string.Empty;
                    RemediationAnswerThree = string.Empty;
                }
                NotifyAllValidatedFields();
                // ChangeAllAnswersError is computed, so its change event is raised here by hand.
                NotifyPropertyChanged("ChangeAllAnswersError");
            }
        }

        public string RemediationAnswerTwo
        {
            get
            {
                return _remediationAnswerTwo;
            }
            set
            {
                _remediationAnswerTwo = value;
                // Same one-time clearing as RemediationAnswerOne, emptying answers one and three.
                if (ChangeAllAnswers && !RemediationAnswerChanged)
                {
                    RemediationAnswerChanged = true;
                    RemediationAnswerOne = string.Empty;
                    RemediationAnswerThree = string.Empty;
                }
                NotifyAllValidatedFields();
                NotifyPropertyChanged("ChangeAllAnswersError");
            }
        }

        public string RemediationAnswerThree
        {
            get
            {
                return _remediationAnswerThree;
            }
            set
            {
                _remediationAnswerThree = value;
                // Same one-time clearing as RemediationAnswerOne, emptying answers one and two.
                if (ChangeAllAnswers && !RemediationAnswerChanged)
                {
                    RemediationAnswerChanged = true;
                    RemediationAnswerOne = string.Empty;
                    RemediationAnswerTwo = string.Empty;
                }
                NotifyAllValidatedFields();
                NotifyPropertyChanged("ChangeAllAnswersError");
            }
        }

        public string DefaultRemediationAnswer
        {
            get
            {
                // Always yields RemediationAnswerHiddenText, because nothing else writes the
                // backing field.
                if (string.IsNullOrEmpty(_defaultRemediationAnswer))
                {
                    _defaultRemediationAnswer = RemediationAnswerHiddenText;
                }

                return _defaultRemediationAnswer;
            }
        }

        public bool EnableRemediationInfo
        {
            get
            {
                // Questions and answers become required when a question string exists or
                // FuturePassword is non-empty. Every remediation rule checks this first.
                return (!string.IsNullOrEmpty(RemediationQuestion)) || FuturePassword.Length > 0;
            }
        }

        public bool ChangeAllAnswers
        {
            get
            {
                // True only for a mix: not all three answers equal the masked text, and not all
                // three differ from it. Masked, masked and "a" gives true. Three masked answers,
                // three typed answers or three nulls give false.
                return
                    !(RemediationAnswerOne == DefaultRemediationAnswer&& RemediationAnswerTwo == DefaultRemediationAnswer&& RemediationAnswerThree==DefaultRemediationAnswer)  &&
                    !(RemediationAnswerOne != DefaultRemediationAnswer&& RemediationAnswerTwo != DefaultRemediationAnswer&& RemediationAnswerThree != DefaultRemediationAnswer);
            }
        }

        public bool ChangeAllAnswersError
        {
            get
            {
                // True when any answer is null or empty while remediation info is required. The
                // three answer setters raise its change event.
                return 
                    (string.IsNullOrEmpty(RemediationAnswerOne)||string.IsNullOrEmpty(RemediationAnswerTwo)||string.IsNullOrEmpty(RemediationAnswerThree)) && EnableRemediationInfo;
            }
        }

        public Dictionary<string, string> RemediationQuestionCollection
        {
            get
            {
                // Builds a new dictionary of 14 entries, from resource key to localized question
                // text, on every read. Callers can remove entries without affecting later reads.
                _remediationQuestionCollection = 
                    new Dictionary<string, string>()
                    {
                        {"SecurityQuestionText01", Properties.Resources.SecurityQuestionText01},
                        {"SecurityQuestionText02", Properties.Resources.SecurityQuestionText02},
                        {"SecurityQuestionText03", Properties.Resources.SecurityQuestionText03},
                        {"SecurityQuestionText04", Properties.Resources.SecurityQuestionText04},
                        {"SecurityQuestionText05", Properties.Resources.SecurityQuestionText05},
                        {"SecurityQuestionText06", Properties.Resources.SecurityQuestionText06},
                        {"SecurityQuestionText07", Properties.Resources.SecurityQuestionText07},
                        {"SecurityQuestionText08", Properties.Resources.SecurityQuestionText08},
                        {"SecurityQuestionText09", Properties.Resources.SecurityQuestionText09},
                        {"SecurityQuestionText10", Properties.Resources.SecurityQuestionText10},
                        {"SecurityQuestionText11", Properties.Resources.SecurityQuestionText11},
                        {"SecurityQuestionText12", Properties.Resources.SecurityQuestionText12},
                        {"SecurityQuestionText13", Properties.Resources.SecurityQuestionText13},
                        {"SecurityQuestionText14", Properties.Resources.SecurityQuestionText14}
                    };
                return 
                    _remediationQuestionCollection;
            }
        }

        public Dictionary<string, string> RemediationQuestionCollectionOne
        {
            get
            {
                // The list for box one is the full set minus the questions chosen in boxes two and
                // three, so a question cannot be picked twice. The result is also kept for
                // RemediationQuestionOneValue.
                _remediationQuestionCollectionOne = new Dictionary<string, string>();
                _remediationQuestionCollectionOne = RemediationQuestionCollection;
                if (!string.IsNullOrEmpty(RemediationQuestionTwo))
                {
                    _remediationQuestionCollectionOne.Remove(RemediationQuestionTwo);
                }
                if (!string.IsNullOrEmpty(RemediationQuestionThree))
                {
                    _remediationQuestionCollectionOne.Remove(RemediationQuestionThree);
                }
                return _remediationQuestionCollectionOne;
            }

        }

        public Dictionary<string, string> RemediationQuestionCollectionTwo
        {
            get
            {
                // The list for box two excludes the choices of boxes one and three.
                _remediationQuestionCollectionTwo = new Dictionary<string, string>();
                _remediationQuestionCollectionTwo = RemediationQuestionCollection;
                if (!string.IsNullOrEmpty(RemediationQuestionOne))
                {
                    _remediationQuestionCollectionTwo.Remove(RemediationQuestionOne);
                }
                if (!string.IsNullOrEmpty(RemediationQuestionThree))
                {
                    _remediationQuestionCollectionTwo.Remove(RemediationQuestionThree);
                }
                return _remediationQuestionCollectionTwo;
            }

        }

        public Dictionary<string, string> RemediationQuestionCollectionThree
        {
            get
            {
                // The list for box three excludes the choices of boxes one and two.
                _remediationQuestionCollectionThree = new Dictionary<string, string>();
                _remediationQuestionCollectionThree = RemediationQuestionCollection;
                if (!string.IsNullOrEmpty(RemediationQuestionOne))
                {
                    _remediationQuestionCollectionThree.Remove(RemediationQuestionOne);
                }
                if (!string.IsNullOrEmpty(RemediationQuestionTwo))
                {
                    _remediationQuestionCollectionThree.Remove(RemediationQuestionTwo);
                }
                return _remediationQuestionCollectionThree;
            }

        }       
        

        public static bool CheckSuspiciousPassword(SecureString input)
        {
            // Returns true only for non-empty input made entirely of spaces. It compares the input
            // with a read-only SecureString holding the same number of spaces. For example, three
            // spaces gives true, " a " gives false, and null or empty gives false.
            if (input == null || input.Length == 0)
            {
                return false;
            }

            // constructing a secure string filled with spaces with the same size 
            // as the input password
            var bunchOfSpaces = new SecureString();
            int inputLength = input.Length;
            for (int i = 0; i < inputLength; i++)
            {
                bunchOfSpaces.AppendChar(' ');
            }
            bunchOfSpaces.MakeReadOnly();

            return SecurityUtilsUnsafe.SecureStringEqual(input, bunchOfSpaces);
        }
        #endregion

        #region GeneralInfo

        /// <summary>
        /// Holds the value passed out by GetSmtpConfiguration, and the test mail body includes it.
        /// </summary>
        public string ComputerName
        {
            get { return _computerName; }
            set
            {
                _computerName = value;
                NotifyAllValidatedFields();
            }
        }
        #endregion
        #region EmailConfigurationDetails
        public SmtpData SmtpData
        {
            get { return _smtpData; }
            // Raises change events for every property that reads through the object, since the
            // view binds to those properties rather than to SmtpData.
            set
            {
                _smtpData = value;
                NotifyPropertyChanged("HostName");
                NotifyPropertyChanged("Login");
                NotifyPropertyChanged("Port");
                NotifyPropertyChanged("EnableSsl");
                NotifyPropertyChanged("ServerAuthentication");
                NotifyPropertyChanged("EmailPassword");
            }
        }

        public SecureString EmailPassword
        {
            // Reads never return null. Writes also copy the plain text into SmtpData.Password, so
            // the settings object carries the last password typed.
            get { return _emailPassword ?? new SecureString(); }
            set
            {
                _emailPassword = value;
                _smtpData.Password = SecurityUtils.ConvertToString(value);
                NotifyAllValidatedFields();
            }
        }

        public string HostName
        {
            get { return _smtpData.Hostname; }
            set
            {
                // Returns early when the value is unchanged, which skips the notifications.
                // Non-null text is trimmed by StringUtils.TrimStringWhiteSpace, and null is stored
                // as is.
                if (value == _smtpData.Hostname)
                {
                    return;
                }
                _smtpData.Hostname = value != null ? StringUtils.TrimStringWhiteSpace(value) : value;
                NotifyAllValidatedFields();
            }
        }

        public string Login
        {
            get { return _smtpData.Login; }
            set
            {
                // Any login assignment, even of the same text, empties EmailPassword and therefore
                // SmtpData.Password as well.
                _smtpData.Login = value != null ? StringUtils.TrimStringWhiteSpace(value) : value;
                EmailPassword = new SecureString();

                // If the Login is known, we'll show the default settings for it.
                if (_smtpData.Login != null)
                {
                    // When the provider data is missing or failed to load, the other settings are
                    // left as they were.
                    if (_mailProvidersData != null && _mailProvidersData.FileLoadStatus != ConfigurationFileLoadStatus.Failure)
                    {
                        // Picks the first provider whose Login is a case-insensitive suffix of the
                        // entered login, then copies its port, host, SSL flag and authentication.
                        // With no match, all four are cleared.
                        SmtpData data = _mailProvidersData.Providers.Find(smtpData => _smtpData.Login.EndsWith(smtpData.Login, StringComparison.OrdinalIgnoreCase));
                        if (data != null)
                        {
                            Port = data.Port.ToString();
                            HostName = data.Hostname;
                            EnableSsl = data.EnableSsl;
                            ServerAuthentication = data.ServerAuthentication;
                        }
                        else
                        {
                            ClearSmtpSettings();
                        }
                    }
                }
                else
                {
                    ClearSmtpSettings();
                }

                NotifyAllValidatedFields();
            }
        }

        private void ClearSmtpSettings()
        {
            // Resets the four provider-dependent settings through their properties, so each
            // updates SmtpData and raises its notifications.
            Port = String.Empty;
            HostName = String.Empty;
            EnableSsl = false;
            ServerAuthentication = MailServerAuthentication.None;
        }

        public string Port
        {
            get { return _port; }
            set
            {
                // The text is kept as typed, while SmtpData.Port gets the parsed number, or 0 when
                // parsing fails. For example, "587" stores 587, while "abc" or null store 0 and
                // leave the error to the Port rule.
                int intValue;
                int.TryParse(value, out intValue);
                _smtpData.Port = intValue;
                _port = value;
                NotifyAllValidatedFields();
            }
        }

        public bool EnableSsl
        {
            get { return _smtpData.EnableSsl; }
            set
            {
                _smtpData.EnableSsl = value;
                NotifyPropertyChanged("EnableSsl");
            }
        }

        public MailServerAuthentication ServerAuthentication
        {
            get { return _smtpData.ServerAuthentication; }
            set
            {
                // Returns early when unchanged, so no change event is raised.
                if (value == _smtpData.ServerAuthentication)
                {
                    return;
                }
                _smtpData.ServerAuthentication = value;
                NotifyPropertyChanged("ServerAuthentication");
            }
        }

        public ICommand ClearTestMail
        {
            get
            {
                // Builds a new command on every read. Validation is switched off first so the
                // emptied fields do not turn red. Setting Login to null also empties EmailPassword
                // and clears port, host, SSL and authentication through ClearSmtpSettings. The
                // command is enabled only while some email field has a value.
                return
                    new RelayCommand<Window>(
                        param =>
                        {
                            //clear the fields
                            NeedToValidateFields = false;
                            Port = null;
                            Login = null;
                            HostName = null;
                            ComputerName = null;
                            EnableSsl = false;
                        },
                        param => !IsAllEmpty);
            }
        }

        public bool IsSendTestMailEnabled
        {
            // Asks LoginService on every read.
            get { return LoginService.CheckServiceConfigured(); }
        }

        public ICommand SendTestMail
        {
            get
            {
                // Builds a new command on every read. It acts only when the service is configured
                // and LoginService.GetPassword succeeds, and otherwise does nothing. It is enabled
                // when some email field has a value and either validation is off or every email
                // rule passes.
                return
                    new RelayCommand<Window>(
                        param =>
                        {
                            SecureString initialPassword;
                            var authentication = new LoginService();

                            // have initial password if service exists
                            if (LoginService.CheckServiceConfigured() &&
                                authentication.GetPassword(out initialPassword))
                            {
                                // Send test mail
                                var mailAction = new Action<Window>
                                (
                                    wnd =>
                                    {
                                        // Fields are re-validated inside the dialog action so
                                        // errors become visible, and an invalid form stops before
                                        // anything is sent.
                                        InvalidateFields();    // update error highlight                                        
                                        if (!IsAllValid)       // Form is not valid 
                                        {
                                            return;
                                        }

                                        // Gather data to configure SendMail
                                        var sm = new ServiceManager.Common.ServiceManager();
                                        // Subject and body are localized templates; both get
                                        // ProductName, and the body also gets ComputerName.
                                        string subject = string.Format(LocalizedMessages.GetMessage(MessagesId.ConfigMailSubject),
                                            ProductName);
                                        string body = string.Format(LocalizedMessages.GetMessage(MessagesId.ConfigMailBody),
                                            ProductName, ComputerName);
                                        // test the configuration
                                        sm.SendTestMail(SmtpData, subject, body);
                                    }
                                );

                                try
                                {
                                    // The progress dialog runs mailAction with the window passed
                                    // to the command and is owned by the main window. After it
                                    // closes, that window is closed too. Exceptions raised here
                                    // are logged, not shown.
                                    var progressBarDialogView = new ProgressBarDialogView(mailAction, param)
                                    {
                                        DataContext = new ProgressBarDialogViewModel(),
                                        Owner = Application.Current.MainWindow
                                    };

                                    progressBarDialogView.ShowDialog();
                                    progressBarDialogView.Close();
                                    if (param != null) param.Close();
                                }
                                catch (Exception e)
                                {
                                    EvleviaLogger.Instance.Error(e, LocalizedMessages.GetUnlocalizedMessage(MessagesId.ExceptionTest));
                                }

                            }
                        },
                        param => !IsAllEmpty && (!NeedToValidateFields || IsAllValid));
            }
        }

        #endregion
    
        public IEnumerable<MailServerAuthentication> ServerAuthenticationCollection
        {
            get
            {
                // Authentication choices offered to the view: Plain first, then None.
                yield return MailServerAuthentication.Plain;
                yield return MailServerAuthentication.None;
            }
        }

        public string PasswordSettingTabBorderBrush
        {
            get
            {
                // Red only while validation is on and some password rule fails.
                // NotifyAllValidatedFields raises its change event.
                if (NeedToValidateFields && !IsPasswordSettingsValid)
                {
                    return "Red";
                }

                return DefaultTabBorderBrush;
            }
        }

        public string EmailSettingTabBorderBrush
        {
            get
            {
                // Red only while validation is on and the email group is neither blank nor fully
                // valid.
                if (NeedToValidateFields && !IsEmailSettingValid)
                {
                    return "Red";
                }

                return DefaultTabBorderBrush;
            }
        }

        #region Validation

        /// <summary>
        /// IsAllEmpty - Indicates if all fields are empty
        /// </summary>
        private bool IsAllEmpty
        {
            get
            {
                // True when no email rule reports a value, meaning the whole email section is
                // blank. Both email commands are disabled in that case.
                return EmailSettingsValidationRules.All(pair => !pair.Value.HasValue());
            }
        }

        /// <summary>
        /// IsAllValid - Indicates if all fields are valid
        /// </summary>
        private bool IsAllValid
        {
            get
            {
                // Folds over the email rules with &&, so once a rule fails, the remaining Error
                // functions are not called.
                return EmailSettingsValidationRules.Aggregate(true, (accumulator, pair) => accumulator &&
                                                                                           pair.Value.Error() == null);
            }
        }

        /// <summary>
        /// IsPasswordSettingsValid- indicate if setting password is valid or not
        /// </summary>
        public bool IsPasswordSettingsValid
        {
            get
            {
                // Same fold over the password rules; it is true only when no password rule returns
                // an error.
                return PasswordSettingsValidationRules.Aggregate(true, (accumulator, pair) => accumulator &&
                                                                                           pair.Value.Error() == null);
            }
        }


        protected Dictionary<string, FieldValidationRule> PasswordSettingsValidationRules
        {
            get
            {
                // Keys match bound property names, because NotifyAllValidatedFields raises a
                // change for each key and the string indexer looks rules up by the name the
                // binding asks for. PasswordConfirm must equal Password. The six question and
                // answer rules require non-empty values only while EnableRemediationInfo is true.
                return _passwordSettingsValidationRules ?? (_passwordSettingsValidationRules =
                                                    new Dictionary<string, FieldValidationRule>
                                                    {
                                                        {
                                                            "CurrentPassword",
                                                            new FieldValidationRule
                                                            {
                                                                Error = () =>
                                                                {
                                                                    // Only a failed service check made by
                                                                    // TestCurrentPassword produces this error. An empty
                                                                    // current password is not reported here.
                                                                    if (_currentPasswordTestedAndInvalid)
                                                                    {
                                                                        return Properties.Resources.PasswordProtectionView_InvalidPassword;
                                                                    }
                                                                    return null;
                                                                },
                                                                HasValue = () => CurrentPassword.Length > 0
                                                            }
                                                        },
                                                        {
                                                            "Password",
                                                            new FieldValidationRule
                                                            {
                                                                Error = () =>
                                                                {
                                                                   // A new password longer than 32 characters, or made
                                                                   // only of spaces, is rejected. An empty one passes
                                                                   // this rule.
                                                                   if (Password.Length > 32)
                                                                        return Properties.Resources.PasswordProtectionView_PasswordIsTooLong;

                                                                   if (CheckSuspiciousPassword(Password))
                                                                        return Properties.Resources.PasswordProtectionView_InvalidPassword;

                                                                   return null;
                                                               },
                                                                HasValue = () => Password.Length > 0
                                                            }
                                                        },
                                                        {
                                                            "PasswordConfirm",
                                                            new FieldValidationRule
                                                            {
                                                                Error = () =>
                                                                    SecurityUtilsUnsafe.SecureStringEqual(Password, PasswordConfirm) ? null : Properties.Resources.PasswordProtectionView_PasswordDoNotMatch,
                                                                HasValue = () => PasswordConfirm.Length > 0
                                                            }
                                                        },
                                                        {
                                                            "RemediationQuestionOne",
                                                            new FieldValidationRule
                                                            {
                                                               Error = () =>
                                                               EnableRemediationInfo && string.IsNullOrEmpty(RemediationQuestionOne)
                                                                ? Properties.Resources.PasswordProtectionView_RemediationQuestionRequired
                                                                : null,
                                                                HasValue = () => !string.IsNullOrEmpty(RemediationQuestionOne)
                                                            }
                                                        }
                                                        ,
                                                        {
                                                            "RemediationAnswerOne",
                                                            new FieldValidationRule
                                                            {
                                                               Error = () =>
                                                               EnableRemediationInfo && string.IsNullOrEmpty(RemediationAnswerOne)
                                                                ? Properties.Resources.PasswordProtectionView_RemediationAnswerRequired
                                                                : null,
                                                                HasValue = () => !string.IsNullOrEmpty(RemediationAnswerOne)
                                                            }
                                                        }
                                                        ,
                                                        {
                                                            "RemediationQuestionTwo",
                                                            new FieldValidationRule
                                                            {
                                                               Error = () =>
                                                               EnableRemediationInfo && string.IsNullOrEmpty(RemediationQuestionTwo)
                                                                ? Properties.Resources.PasswordProtectionView_RemediationQuestionRequired
                                                                : null,
                                                                HasValue = () => !string.IsNullOrEmpty(RemediationQuestionTwo)
                                                            }
                                                        }
                                                        ,
                                                        {
                                                            "RemediationAnswerTwo",
                                                            new FieldValidationRule
                                                            {
                                                               Error = () =>
                                                               EnableRemediationInfo && string.IsNullOrEmpty(RemediationAnswerTwo)
                                                                ? Properties.Resources.PasswordProtectionView_RemediationAnswerRequired
                                                                : null,
                                                                HasValue = () => !string.IsNullOrEmpty(RemediationAnswerTwo)
                                                            }
                                                        }
                                                        ,
                                                        {
                                                            "RemediationQuestionThree",
                                                            new FieldValidationRule
                                                            {
                                                               Error = () =>
                                                               EnableRemediationInfo && string.IsNullOrEmpty(RemediationQuestionThree)
                                                                ? Properties.Resources.PasswordProtectionView_RemediationQuestionRequired
                                                                : null,
                                                                HasValue = () => !string.IsNullOrEmpty(RemediationQuestionThree)
                                                            }
                                                        }
                                                        ,
                                                        {
                                                            "RemediationAnswerThree",
                                                            new FieldValidationRule
                                                            {
                                                               Error = () =>
                                                               EnableRemediationInfo && string.IsNullOrEmpty(RemediationAnswerThree)
                                                                ? Properties.Resources.PasswordProtectionView_RemediationAnswerRequired
                                                                : null,
                                                                HasValue = () => !string.IsNullOrEmpty(RemediationAnswerThree)
                                                            }
                                                        }
                                                    });
            }
        }

        protected Dictionary<string, FieldValidationRule> EmailSettingsValidationRules
        {
            get
            {
                // Built lazily, like the password rules. Login and HostName must be present and
                // pass MailValidation, EmailPassword and ComputerName must be non-empty, and Port
                // must parse to a non-zero integer.
                return _emailSettingsValidationRules ?? (_emailSettingsValidationRules =
                    new Dictionary<string, FieldValidationRule>
                    {
                        {
                            "Login",
                            new FieldValidationRule
                            {
                                Error = () =>
                                {
                                    if (string.IsNullOrEmpty(Login))
                                    {
                                        return Properties.Resources.EmailSettingsRequiredField;
                                    }
                                    // Empty login gives the required-field message. Text that
                                    // MailValidation rejects gives the invalid-field message.
                                    if (!MailValidation.IsValidEmail(Login))
                                    {
                                        return Properties.Resources.EmailSettingsInvalidField;
                                    }

                                    return null;
                                },
                                HasValue = () => !string.IsNullOrEmpty(Login)
                            }
                        },
                        {
                            "HostName",
                            new FieldValidationRule
                            {
                                Error = () =>
                                {
                                    if (string.IsNullOrEmpty(HostName))
                                    {
                                        return Properties.Resources.EmailSettingsRequiredField;
                                    }
                                    // Same two-step check for the host: first required, then
                                    // MailValidation.IsValidHostName.
                                    if (!MailValidation.IsValidHostName(HostName))
                                    {
                                        return Properties.Resources.EmailSettingsInvalidField;
                                    }

                                    return null;
                                },
                                HasValue = () => !string.IsNullOrEmpty(HostName)
                            }
                        },
                        {
                            "EmailPassword",
                            new FieldValidationRule
                            {
                                Error = () =>
                                {
                                    // Reads the field directly, not the EmailPassword property
                                    // with its null fallback.
                                    if (_emailPassword.Length == 0)
                                    {
                                        return Properties.Resources.EmailSettingsRequiredField;
                                    }
                                    return null;
                                },
                                HasValue = () => _emailPassword.Length > 0
                            }
                        },
                        {
                            "ComputerName",
                            new FieldValidationRule
                            {
                                Error = () =>
                                        string.IsNullOrEmpty(ComputerName)
                                            ? Properties.Resources.EmailSettingsRequiredField
                                            : null,
                                HasValue = () => !string.IsNullOrEmpty(ComputerName)
                            }
                        },
                        {
                            "Port",
                            new FieldValidationRule
                            {
                                Error = () =>
                                {
                                    if (string.IsNullOrEmpty(Port))
                                    {
                                        return Properties.Resources.EmailSettingsRequiredField;
                                    }
                                    int val;
                                    // "587" passes, "0" and "abc" are invalid, and empty text is a
                                    // required-field error. Any other integer passes this rule.
                                    if (!int.TryParse(Port, out val) || val == 0)
                                    {
                                        return Properties.Resources.EmailSettingsInvalidField;
                                    }
                                    return null;
                                },
                                HasValue = () => !string.IsNullOrEmpty(Port)
                            }
                        }
                    });
            }
        }

        protected override void NotifyAllValidatedFields()
        {
            // Raises a change for every rule key in both tables, then for the two tab borders, so
            // the view re-queries the string indexer for each validated field. The first call also
            // builds both tables.
            foreach (var pair in EmailSettingsValidationRules)
            {
                NotifyPropertyChanged(pair.Key);
            }
            foreach (var pair in PasswordSettingsValidationRules)
            {
                NotifyPropertyChanged(pair.Key);
            }
            NotifyPropertyChanged("PasswordSettingTabBorderBrush");
            NotifyPropertyChanged("EmailSettingTabBorderBrush");
        }

        /// <summary>
        /// IsEmailSettingValid - Indicates if Email configuration passed the validation
        /// </summary>
        private bool IsEmailSettingValid
        {
            // A completely blank email section counts as valid, so the email settings are optional
            // as long as none of them is filled in.
            get { return IsAllEmpty || IsAllValid; }
        }

        /// <summary> A public Implementation of the IDataErrorInfo
        /// For indication of auto marking the missing required fields.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                // With validation off, no field shows an error. A rule's error is returned only
                // when its whole group is invalid, so fields in a blank email section never show
                // errors.
                if (!NeedToValidateFields)
                    return null;

                if (!IsPasswordSettingsValid && PasswordSettingsValidationRules.ContainsKey(columnName))
                {
                    return PasswordSettingsValidationRules[columnName].Error();
                }

                if (!IsEmailSettingValid && EmailSettingsValidationRules.ContainsKey(columnName))
                {
                    return EmailSettingsValidationRules[columnName].Error();
                }

                return null;
            }
        }

        /// <summary>
        /// IsValid - Indicates if all the fields are valid
        /// </summary>
        public override bool IsValid
        {
            // Always true while validation is off; otherwise both groups must pass.
            get { return !NeedToValidateFields || (IsEmailSettingValid && IsPasswordSettingsValid); }
        }
        /// <summary>
        /// Set by the first answer edit that clears the other answers. Nothing in this class resets
        /// it, so that clearing happens only once while it stays true.
        /// </summary>
        public bool RemediationAnswerChanged { get; set; }

        /// <summary>
        /// Defines a validation rule for a VM's property.
        /// </summary>
        protected struct FieldValidationRule
        {
            /// <summary>
            /// A predicate specifying when a field has been given any input.
            /// </summary>
            public Func<bool> HasValue { get; set; }

            /// <summary>
            /// A function specifying the error to return to the view when validation fails in some way.
            /// </summary>
            public Func<string> Error { get; set; }
        }
        #endregion

        #region IDisposable

        /// <summary>
        /// Makes a second Dispose call return without doing anything.
        /// </summary>
        private bool _disposed;

        private void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            // The SecureStrings are released only on an explicit Dispose; the finalizer path
            // leaves managed objects alone. After disposal, the CurrentPassword, PasswordConfirm
            // and EmailPassword getters return new empty SecureStrings.
            if (disposing)
            {
                if (_password != null)
                {
                    _password.Dispose();
                    _password = null;
                }

                if (_passwordConfirm != null)
                {
                    _passwordConfirm.Dispose();
                    _passwordConfirm = null;
                }

                if (_currentPassword != null)
                {
                    _currentPassword.Dispose();
                    _currentPassword = null;
                }

                if (_emailPassword != null)
                {
                    _emailPassword.Dispose();
                    _emailPassword = null;
                }
            }

            _disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            // Once the SecureStrings are released, the finalizer has nothing left to do.
            GC.SuppressFinalize(this);
        }

        ~ApplicationSettingsDetailsViewModel()
        {
            // Runs only if Dispose was never called, and it only marks the object as disposed.
            Dispose(false);
        }

        #endregion 
    }
}
