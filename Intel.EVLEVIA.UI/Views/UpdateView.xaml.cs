/*
 * Code-behind for the update window; it only loads its XAML layout and adds no behavior of its
 * own.
 */
using System.Windows;
using System.ComponentModel;

namespace Intel.EVLEVIA.UI.Views
{
    /// <summary>
    /// Interaction logic for UpdateView.xaml
    /// </summary>
    [DesignTimeVisible(false)]
    internal partial class UpdateView : Window
    {
        public UpdateView()
        {
            InitializeComponent();
        }
    }
}
