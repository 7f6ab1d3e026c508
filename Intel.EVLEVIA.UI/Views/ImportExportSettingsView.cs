/*
 * WPF user control code-behind, hidden from designer toolboxes, whose constructor loads its
 * XAML-defined layout.
 */
#region Using Directives

using System.ComponentModel;
using System.Windows.Controls;

#endregion

namespace Intel.EVLEVIA.UI.Views
{
#region ImportExportSettingsView Class

[DesignTimeVisible(false)]
internal partial class ImportExportSettingsView : UserControl
{
    public ImportExportSettingsView()
    {
        // Named XAML elements stay null until this call runs.
        InitializeComponent();
    }
}

#endregion
}
