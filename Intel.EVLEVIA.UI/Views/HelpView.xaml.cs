/*
 * Code-behind for the help window; the constructor only loads its XAML and adds no other behavior.
 */
using System.Windows;
using System.ComponentModel;

namespace Intel.EVLEVIA.UI.Views
{
    /// <summary>
    /// Interaction logic for HelpView.xaml
    /// </summary>
    [DesignTimeVisible(false)]
    internal partial class HelpView : Window
    {
        public HelpView()
        {
            InitializeComponent();
        }
    }
}
