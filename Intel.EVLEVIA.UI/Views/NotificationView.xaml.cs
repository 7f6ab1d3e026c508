/*
 * Code-behind for the notification window; it only loads its XAML layout and adds no behavior of
 * its own.
 */
using System.Windows;
using System.ComponentModel;

namespace Intel.EVLEVIA.UI.Views
{
    /// <summary>
    /// Interaction logic for NotificationView.xaml
    /// </summary>
    [DesignTimeVisible(false)]
    public partial class NotificationView : Window
    {
        public NotificationView()
        {
            InitializeComponent();
        }
    }
}
