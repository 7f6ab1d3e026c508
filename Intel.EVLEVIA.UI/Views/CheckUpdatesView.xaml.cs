using System.ComponentModel;
using Intel.EVLEVIA.UI.ViewModels;
using System.Windows;
using System.Windows.Interop;
using Intel.EVLEVIA.Common.UI;

namespace Intel.EVLEVIA.UI.Views
{
    /// <summary>
    /// Interaction logic for CheckUpdatesView.xaml
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    public partial class CheckUpdatesView : Window
    {
        /// <summary>
        /// Constructor of CheckUpdatesView class
        /// </summary>
        public CheckUpdatesView()
        {
            // This window has no code-behind logic; its header paths and other content come from
            // the XAML.
            InitializeComponent();
        }
    }
}
