/*
 * Wraps a WPF PasswordBox so its password can flow through a dependency property. Typing pushes
 * the box's SecureString into SecurePassword, and a change to SecurePassword from outside can only
 * clear the box. The _updatingFromBox flag tells the two directions apart, so the value the box
 * pushed itself never triggers a clear.
 */
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Intel.EVLEVIA.Common.UI.CustomControls
{
    /// <summary>
    /// A password box whose password can be bound: SecurePassword (a SecureString, two-way) follows
    /// what the user types, and setting it to null or an empty string clears the box. Focus goes
    /// to the inner box.
    /// </summary>
    public class SecurePasswordBox : UserControl
    {
        /// <summary>
        /// BindsTwoWayByDefault lets a plain binding receive the typed password without declaring
        /// Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty SecurePasswordProperty = DependencyProperty.Register(
            "SecurePassword", typeof(SecureString), typeof(SecurePasswordBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSecurePasswordChanged));

        private readonly PasswordBox _passwordBox;
        /// <summary>
        /// True only while OnPasswordChanged is writing SecurePassword. The try/finally resets it
        /// even if a bound setter throws.
        /// </summary>
        private bool _updatingFromBox;

        public SecurePasswordBox()
        {
            _passwordBox = new PasswordBox();
            _passwordBox.PasswordChanged += OnPasswordChanged;
            Content = _passwordBox;
        }

        public SecureString SecurePassword
        {
            get { return (SecureString)GetValue(SecurePasswordProperty); }
            set { SetValue(SecurePasswordProperty, value); }
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            // The focus event also bubbles up when the inner box itself takes focus. Comparing
            // NewFocus with this control limits the hand-off to the case where the wrapper was
            // focused.
            if (ReferenceEquals(e.NewFocus, this))
            {
                _passwordBox.Focus();
            }
        }

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            _updatingFromBox = true;
            try
            {
                SecurePassword = _passwordBox.SecurePassword;
            }
            finally
            {
                _updatingFromBox = false;
            }
        }

        private static void OnSecurePasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (SecurePasswordBox)d;
            var value = e.NewValue as SecureString;
            // Clears only when the change comes from outside, the new value is null or empty, and
            // the box still holds characters. A non-empty value set from outside is never copied
            // into the box, and an already empty box is left alone.
            if (!box._updatingFromBox && (value == null || value.Length == 0) && box._passwordBox.SecurePassword.Length > 0)
            {
                box._passwordBox.Clear();
            }
        }
    }
}
