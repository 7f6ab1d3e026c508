namespace Intel.EVLEVIA.EnergySaver.UI
{
    using System.Windows;
    using System.Windows.Controls;
    using Intel.EVLEVIA.Common.UI.Contracts;
    using Intel.EVLEVIA.Common.UI.UserControls;
    using Microsoft.Win32;
    using Utils;

    /// <summary>
    /// Interaction logic for ApplicationDictionary.xaml
    /// </summary>
    [ApplicationResources]
    internal partial class ApplicationDictionary
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationDictionary"/> class.
        /// </summary>
        public ApplicationDictionary()
        {
            // Builds the resource entries declared in the matching XAML file; this class adds
            // nothing beyond that.
            this.InitializeComponent();
        }
    }
}
