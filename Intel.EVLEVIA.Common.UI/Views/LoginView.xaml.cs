using System.Security;
using System.Windows;
using Intel.EVLEVIA.Common.Configuration;
using Res = Intel.EVLEVIA.Common.UI.Properties.Resources;

namespace Intel.EVLEVIA.Common.UI.Views
{
    /// <summary>
    /// Asks for the service password (LoginService checks it).
    /// </summary>
    public partial class LoginView : Window
    {
        public LoginView()
        {
            InitializeComponent();
            Prompt.Text = string.Format(Res.LoginView_Prompt, GlobalApplicationInfo.ProductName);
        }

        /// <summary>
        /// The password typed; empty when none.
        /// </summary>
        public SecureString Password
        {
            get { return PasswordBox.SecurePassword ?? new SecureString(); }
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
