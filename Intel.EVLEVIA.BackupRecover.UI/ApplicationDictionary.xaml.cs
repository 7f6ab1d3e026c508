/*
 * Code-behind for a XAML resource dictionary tagged with ApplicationResourcesAttribute; its
 * constructor only loads the markup through InitializeComponent.
 */
namespace Intel.EVLEVIA.BackupRecover.UI
{
    /// <summary>
    /// Interaction logic for ApplicationDictionary.xaml
    /// </summary>
    [Intel.EVLEVIA.Common.UI.Contracts.ApplicationResourcesAttribute]
    partial class ApplicationDictionary
    {
        public ApplicationDictionary()
        {
            this.InitializeComponent();
        }
    }
}
