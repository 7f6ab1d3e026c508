/*
 * Code-behind for TangoCreekTermsAndConditionsDetailsView whose constructor only calls
 * InitializeComponent to build the content declared in its XAML.
 */
using Intel.EVLEVIA.Common.UI;
using Intel.EVLEVIA.UI.Internal;
using Intel.EVLEVIA.UI.ViewModels;

namespace Intel.EVLEVIA.UI.Views
{
    public partial class TangoCreekTermsAndConditionsDetailsView
    {
        public TangoCreekTermsAndConditionsDetailsView()
        {
            InitializeComponent();
        }
    }
}
