using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Navigation;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.UI.Views
{
    /// <summary>
    /// Interaction logic for HelpDetailsView.xaml
    /// </summary>
    [DesignTimeVisible(false)]
    internal partial class HelpDetailsView : UserControl
    {
        public HelpDetailsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The event is marked handled only when NavigateToUrl reports success, so a failed request
        /// keeps bubbling.
        /// </summary>
        private void Hyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            e.Handled = WindowsUtils.NavigateToUrl(e.Uri);
        }
    }
}
