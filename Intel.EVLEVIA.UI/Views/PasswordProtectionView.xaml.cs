using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Intel.EVLEVIA.Common.UI.CustomControls;
using Intel.EVLEVIA.UI.ViewModels;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.UI.Views
{
    /// <summary>
    /// Interaction logic for PasswordProtection.xaml
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    internal partial class PasswordProtectionView : UserControl
    {
        // To set each textbox text empty on its first input in remediation answers
        private bool IsFirstTime = true;
        private bool IsFirstTimeTwo = true;
        private bool IsFirstTimeThree = true;

        /// <summary>
        /// Constructor of PasswordProtection class
        /// </summary>
        public PasswordProtectionView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// To set focus on the password
        /// </summary>
        private void UserControlLoaded(object sender, RoutedEventArgs e)
        {
            // When current password field is visible and password reset time.set focus in current password field.
            if (CurrentPassword.Visibility == Visibility.Visible)
                CurrentPassword.Focus();
            // When password reset first time.set focus in password field
            else
                Password.Focus();
        }

        /// <summary>
        /// Moves the caret of the given password box to the given position.
        /// </summary>
        private static void SetSelection(PasswordBox passwordBox, int start)
        {
            // PasswordBox offers no public caret API, so its non-public Select(start, length) is
            // called through reflection; a length of 0 places the caret without selecting text. If
            // that member is absent, GetMethod returns null and the Invoke call throws.
            passwordBox.GetType().GetMethod("Select", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(passwordBox, new object[] { start, 0 });
        }

        #region PasswordChanged

        /// <summary>
        /// To handle Capslock key is enabled or not in "Enter password" text box.
        /// </summary>
        private void Password_KeyDown(object sender, KeyEventArgs e)
        {
            // Console.CapsLock reads the keyboard toggle state on each key press, so the warning
            // follows the key while the box keeps focus.
            if (Console.CapsLock)
            {
                capslockOnWarning.Visibility = Visibility.Visible;
            }
            else
            {
                capslockOnWarning.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// To handle Capslock key is enabled or not in "Confirm password" text box.
        /// </summary>
        private void PasswordConfirm_KeyDown(object sender, KeyEventArgs e)
        {
            if (Console.CapsLock)
            {
                // This warning belongs to the confirm box only; the new-password box uses
                // capslockOnWarning.
                capslockOnWarningrConfirm.Visibility = Visibility.Visible;
            }
            else
            {
                capslockOnWarningrConfirm.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// To handle while we move focus out from the New_Password text box capslock warning will be set to collapsed.
        /// </summary>
        private void Password_LostFocus(object sender, RoutedEventArgs e)
        {
            // Hiding the warning on focus loss keeps at most one caps-lock warning shown at a
            // time, since GotFocus shows it again on return.
            capslockOnWarning.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// To handle while we move focus out from the Confirm_Password text box capslock warning will be set to collapsed.
        /// </summary>
        private void PasswordConfirm_LostFocus(object sender, RoutedEventArgs e)
        {
            capslockOnWarningrConfirm.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// To handle if the focus is in confirm password text box and capslock is on.
        /// </summary>
        private void PasswordConfirm_GotFocus(object sender, RoutedEventArgs e)
        {
            // The state is checked on focus as well as on key press, so the warning appears before
            // the first keystroke.
            if (Console.CapsLock)
            {
                capslockOnWarningrConfirm.Visibility = Visibility.Visible;
            }
            else
            {
                capslockOnWarningrConfirm.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// To handle if the focus is in New_Password text box and capslock is on.
        /// </summary>
        private void Password_GotFocus(object sender, RoutedEventArgs e)
        {
            if (Console.CapsLock)
            {
                capslockOnWarning.Visibility = Visibility.Visible;
            }
            else
            {
                capslockOnWarning.Visibility = Visibility.Collapsed;
            }
        }
        #endregion

        #region CurrentPasswordChanged
        /// <summary>
        /// To handle Capslock key is enabled or not in "Enter password" text box.
        /// </summary>
        private void CurrentPassword_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (Console.CapsLock)
            {
                // The current-password box has its own warning panel, which is separate from the
                // new-password warnings.
                capslockOnCurrentWarning.Visibility = Visibility.Visible;
            }
            else
            {
                capslockOnCurrentWarning.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// To handle if the focus is in Current_Password text box and capslock is on.
        /// </summary>
        private void CurrentPassword_GotFocus(object sender, RoutedEventArgs e)
        {
            if (Console.CapsLock)
            {
                capslockOnCurrentWarning.Visibility = Visibility.Visible;
            }
            else
            {
                capslockOnCurrentWarning.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// To handle while we move focus out from the Enter_Password text box capslock warning will be set to collapsed.
        /// </summary>
        private void CurrentPassword_LostFocus(object sender, RoutedEventArgs e)
        {
            capslockOnCurrentWarning.Visibility = Visibility.Collapsed;
        }
        #endregion


        #region RemediationQuestion

        /// <summary>
        /// Set the textbox null while selection of  Combobox remediation question changes
        /// </summary>
        private void RemediationQuestionOneSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A new question makes the old answer meaningless, so the answer box is emptied; this
            // also removes any "********" placeholder.
            RemediationAnswerOne.Text = string.Empty;
        }

        /// <summary>
        /// Set the textbox null while selection of  Combobox remediation question changes
        /// </summary>
        private void RemediationQuestionTwoSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RemediationAnswerTwo.Text = string.Empty;
        }
        
        /// <summary>
        /// Set the textbox null while selection of  Combobox remediation question changes
        /// </summary>
        private void RemediationQuestionThreeSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RemediationAnswerThree.Text = string.Empty;
        }

        /// <summary>
        /// Clears the masked answer on the first typed input.
        /// </summary>
        
        private void RemediationAnswerOne_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Each answer box has its own flag, so each placeholder is cleared on the first input
            // typed into that box.
            if (IsFirstTime && RemediationAnswerOne.Text == "********")
            {
                // Clearing happens in the preview stage, before the typed character is inserted,
                // so the character becomes the whole new answer rather than being appended to the
                // placeholder.
                RemediationAnswerOne.Text = string.Empty;
                this.IsFirstTime = false;
            }

        }

        /// <summary>
        /// Clears the masked answer on the first typed input.
        /// </summary>
        private void RemediationAnswerTwo_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (this.IsFirstTimeTwo && RemediationAnswerTwo.Text == "********")
            {
                RemediationAnswerTwo.Text = string.Empty;
                this.IsFirstTimeTwo = false;
            }
        }
      
        /// <summary>
        /// Clears the masked answer on the first typed input.
        /// </summary>
        private void RemediationAnswerThree_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (this.IsFirstTimeThree && RemediationAnswerThree.Text == "********")
            {
                RemediationAnswerThree.Text = string.Empty;
                this.IsFirstTimeThree = false;
            }
        }

        #endregion
    }
}
