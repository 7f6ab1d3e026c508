/*
 * Code-behind for the BottomAppView user control; its constructor loads the layout defined in
 * BottomAppView.xaml, and the class adds no logic of its own.
 */
using System.Windows.Controls;
using Intel.EVLEVIA.Common.UI;
using Intel.EVLEVIA.UI.ViewModels;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.UI.Views
{
    /// <summary>
    /// Interaction logic for BottomAppView.xaml
    /// </summary>
    public partial class BottomAppView : UserControl
    {
        public BottomAppView()
        {
            InitializeComponent();
        }
    }
}
