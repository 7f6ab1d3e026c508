using System.ComponentModel.Composition;
using System.Windows;

namespace Intel.EVLEVIA.UI.ConfigurationWizard.Views.Shell
{
    /// <summary>
    /// The wizard window; its DataContext is the ShellViewModel, set by the host.
    /// </summary>
    [Export]
    public partial class ShellView : Window
    {
        public ShellView()
        {
            InitializeComponent();
        }
    }
}
