using System.Windows.Controls;

namespace Intel.EVLEVIA.Common.UI.UserControls
{
    /// <summary>
    /// The layout of an applet's setup window: icon and titles, the details (shown through their
    /// template), the information pane and the Restore defaults, Save and Cancel buttons. Save and
    /// Restore defaults get the window; Cancel closes the modal window.
    /// </summary>
    public partial class SetupControl : UserControl
    {
        public SetupControl()
        {
            InitializeComponent();
        }
    }
}
