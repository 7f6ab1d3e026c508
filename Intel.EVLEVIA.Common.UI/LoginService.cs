using System;
using System.Linq;
using System.Security;
using System.Windows;
using Intel.EVLEVIA.Common.Configuration;
using Intel.EVLEVIA.Common.UI.Controls;
using Intel.EVLEVIA.Common.UI.Properties;
using Intel.EVLEVIA.Common.UI.Views;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.Common.UI
{
    /// <summary>
    /// The UI's session with the service password: asks for the password once, checks it with the
    /// service (EVLEVIA_ServiceManager.IsServicePasswordOK) and keeps it for the later calls that
    /// need it until LogOut.
    /// </summary>
    public class LoginService
    {
        private static readonly object Sync = new object();
        private static SecureString _password;

        public static event EventHandler LogInEvent;

        public static event EventHandler LogOutEvent;

        /// <summary>
        /// Whether the service has been configured (has a password).
        /// </summary>
        public static bool CheckServiceConfigured()
        {
            return new ServiceManager.Common.ServiceManager().IsServiceConfigured();
        }

        /// <summary>
        /// Whether the service password is empty.
        /// </summary>
        public static bool CheckEmptyPassword()
        {
            return new ServiceManager.Common.ServiceManager().IsServicePasswordOk(new SecureString());
        }

        /// <summary>
        /// The service password: the one kept, else the user is logged in first. False when the
        /// service is not configured or the user gives no right password.
        /// </summary>
        public bool GetPassword(out SecureString password)
        {
            password = null;
            if (!LogIn())
            {
                return false;
            }
            lock (Sync)
            {
                if (_password == null)
                {
                    return false;
                }
                password = _password.Copy();
            }
            return true;
        }

        /// <summary>
        /// The service password as text, for the calls that take it so.
        /// </summary>
        public bool GetPassword(out string password)
        {
            SecureString securePassword;
            password = null;
            if (!GetPassword(out securePassword))
            {
                return false;
            }
            password = SecurityUtils.ConvertToString(securePassword);
            return true;
        }

        /// <summary>
        /// Logs in when not yet logged in: an empty service password needs no question, else the
        /// user is asked until the service accepts the password, the user cancels or the service
        /// locks the password.
        /// </summary>
        public bool LogIn()
        {
            lock (Sync)
            {
                if (_password != null)
                {
                    return true;
                }
            }
            if (!CheckServiceConfigured())
            {
                return false;
            }
            if (CheckEmptyPassword())
            {
                SimpleLogIn(new SecureString(), true);
                return true;
            }

            var serviceManager = new ServiceManager.Common.ServiceManager();
            while (true)
            {
                var view = new LoginView { Owner = OwnerWindow() };
                if (view.ShowDialog() != true)
                {
                    return false;
                }
                var password = view.Password;
                try
                {
                    if (serviceManager.IsServicePasswordOk(password))
                    {
                        SimpleLogIn(password, false);
                        return true;
                    }
                    MessageBoxView.Error(Resources.PasswordProtectionView_InvalidPassword);
                }
                catch (CommunicationLayerException ex)
                {
                    EvleviaLogger.Instance.Error(ex);
                    MessageBoxView.Error(string.Format(
                        ex.Status == Status.AuthenticationFailureDueToBadPwd ? Resources.LoginService_OneAttemptLeft : Resources.LoginService_Locked,
                        GlobalApplicationInfo.ProductName));
                    if (ex.Status != Status.AuthenticationFailureDueToBadPwd)
                    {
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Forgets the password kept.
        /// </summary>
        public void LogOut()
        {
            lock (Sync)
            {
                if (_password != null)
                {
                    _password.Dispose();
                }
                _password = null;
            }
            var handler = LogOutEvent;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Keeps a password the caller has just set or checked with the service.
        /// </summary>
        public void SimpleLogIn(SecureString password, bool isEmpty)
        {
            var kept = isEmpty || password == null ? new SecureString() : password.Copy();
            kept.MakeReadOnly();
            lock (Sync)
            {
                _password = kept;
            }
            var handler = LogInEvent;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private static Window OwnerWindow()
        {
            var application = Application.Current;
            if (application == null)
            {
                return null;
            }
            var active = application.Windows.OfType<Window>().FirstOrDefault(window => window.IsActive);
            return active ?? (application.MainWindow != null && application.MainWindow.IsVisible ? application.MainWindow : null);
        }
    }
}
