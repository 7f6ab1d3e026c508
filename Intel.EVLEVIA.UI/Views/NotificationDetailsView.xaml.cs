/*
 * Code-behind for the notification details user control; it only loads its XAML layout and is
 * hidden from designer toolboxes.
 */
using System.ComponentModel;
using System.Windows.Controls;

namespace Intel.EVLEVIA.UI.Views
{
    /// <summary>
    /// Interaction logic for NotificationDetailsView.xaml
    /// </summary>
    [DesignTimeVisible(false)]
    public partial class NotificationDetailsView : UserControl
    {
        public NotificationDetailsView()
        {
            InitializeComponent();
        }
    }
}
