/*
 * WPF window code-behind that adds no logic beyond building its XAML-declared content.
 */
using System.Windows;
using System.Windows.Controls;
using Intel.EVLEVIA;
using Intel.EVLEVIA.UI.ViewModels;
using Intel.EVLEVIA.UI.Views;

namespace Intel.EVLEVIA.UI.Views
{
    /// <summary>
    /// Interaction logic for ThemeExample.xaml
    /// </summary>
    public partial class ThemeExample : Window
    {
        public ThemeExample()
        {
            // Named elements from the XAML stay null until this call runs.
            InitializeComponent();
        }
    }
}
