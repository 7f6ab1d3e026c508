/*
 * Code-behind for ActionCenterDetailsView that only loads its markup when constructed.
 */
namespace Intel.EVLEVIA.UI.Views
{
    public partial class ActionCenterDetailsView
    {
        public ActionCenterDetailsView()
        {
            InitializeComponent();
        }
    }
}
