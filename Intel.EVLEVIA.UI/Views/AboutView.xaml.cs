/*
 * Code-behind for AboutView; construction just loads the XAML-defined layout.
 */
using System.ComponentModel;

namespace Intel.EVLEVIA.UI.Views
{
    [DesignTimeVisible(false)]
    internal partial class AboutView
    {
        public AboutView()
        {
            InitializeComponent();
        }
    }
}
