/*
 * Code-behind for AppUpView: it loads the markup and passes hyperlink navigation requests to
 * WindowsUtils.NavigateToUrl, marking the event handled with that call's boolean result.
 */
using System.Windows.Navigation;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.UI.Views
{
    internal partial class AppUpView
    {
        public AppUpView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hyperlink to browser.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            e.Handled = WindowsUtils.NavigateToUrl(e.Uri);
        }
    }
}
