/*
 * Code-behind for a XAML resource dictionary tagged with the ApplicationResources attribute.
 */
using Intel.EVLEVIA.Common.UI.Contracts;
using System.Windows;
using System.Windows.Markup;

namespace Intel.EVLEVIA.UsbBlocker.UI
{
    [ApplicationResources]
    partial class ApplicationDictionary
    {
        public ApplicationDictionary()
        {
            // Loads the entries defined in the XAML markup; without this call they are never
            // added.
            InitializeComponent();
        }
    }
}
