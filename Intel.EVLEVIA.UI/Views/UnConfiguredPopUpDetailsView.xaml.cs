/*
 * Code-behind for UnConfiguredPopUpDetailsView that only loads its markup when constructed.
 */
namespace Intel.EVLEVIA.UI.Views
{
    public partial class UnConfiguredPopUpDetailsView
    {
        public UnConfiguredPopUpDetailsView()
        {
            InitializeComponent();
        }
    }
}
