/*
 * Code-behind for AlertCenterView; the constructor only builds the content declared in XAML.
 */
using System.ComponentModel;

namespace Intel.EVLEVIA.UI.Views
{
    [DesignTimeVisible(false)]
    internal partial class AlertCenterView
    {
        public AlertCenterView()
        {
            InitializeComponent();
        }
    }
}
