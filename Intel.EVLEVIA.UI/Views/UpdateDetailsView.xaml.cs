/*
 * WPF user control that only builds its XAML-declared content and adds no logic.
 */
using System.Windows.Controls;

namespace Intel.EVLEVIA.UI.Views
{
    [System.ComponentModel.DesignTimeVisible(false)]
    public partial class UpdateDetailsView : UserControl
    {
        /// <summary>
        /// Constructor of UpdateDetailsView class
        /// </summary>
        public UpdateDetailsView()
        {
            // Named XAML elements stay null until this runs.
            InitializeComponent();           
        }
    }
}
