using System.Windows.Controls;

namespace Intel.EVLEVIA.Common.UI.UserControls
{
    /// <summary>
    /// The layout of an applet's summary pane: title and text, the task list (through its
    /// template) once the applet is configured, and the Setup button with its note.
    /// </summary>
    public partial class SummaryControl : UserControl
    {
        public SummaryControl()
        {
            InitializeComponent();
        }
    }
}
