/*
 * Code-behind for ActionCenterView that only loads its markup when constructed.
 */
namespace Intel.EVLEVIA.UI.Views
{
    public partial class ActionCenterView
    {
        public ActionCenterView()
        {
            InitializeComponent();
        }
    }
}
