using System.Windows;
using System.Windows.Controls;

namespace Intel.EVLEVIA.BackupRecover.UI.View
{
    /// <summary>
    /// Interaction logic for SetupView.xaml
    /// </summary>
    internal partial class SetupView : Window
    {
        public SetupView()
        {
            InitializeComponent();
        }
    }
}
