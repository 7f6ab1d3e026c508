/*
 * Code-behind for TermsAndConditionsDetailsView whose constructor only calls InitializeComponent
 * to build the content declared in its XAML.
 */
using Intel.EVLEVIA.Common.UI;
using Intel.EVLEVIA.UI.Internal;
using Intel.EVLEVIA.UI.ViewModels;
using System.Windows.Controls;

namespace Intel.EVLEVIA.UI.Views
{
    public partial class TermsAndConditionsDetailsView
    {
        public TermsAndConditionsDetailsView()
        {
            InitializeComponent();
        }
    }
}
