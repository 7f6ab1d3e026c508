/*
 * Code-behind for AboutDetailsView; its constructor only loads the XAML-defined content.
 */
using System.ComponentModel;

namespace Intel.EVLEVIA.UI.Views
{
    [DesignTimeVisible(false)]
    internal partial class AboutDetailsView
    {
        public AboutDetailsView()
        {
            InitializeComponent();
        }
    }
}
