/*
 * Code-behind for AlertCenterDetailsView that loads its XAML content on construction and declares
 * the IgnoreCheckBox_Changed routed-event handler for the markup to reference.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Intel.EVLEVIA.Common.UI;
using Intel.EVLEVIA.UI.ViewModels;
using Intel.EVLEVIA.UI.Views;

namespace Intel.EVLEVIA.UI.Views
{
    [DesignTimeVisible(false)]
    internal partial class AlertCenterDetailsView
    {
        public AlertCenterDetailsView()
        {
            InitializeComponent();
        }

        private void IgnoreCheckBox_Changed(object sender, RoutedEventArgs e)
        {
        }
    }
}
