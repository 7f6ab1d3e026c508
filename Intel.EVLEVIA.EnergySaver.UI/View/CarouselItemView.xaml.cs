namespace Intel.EVLEVIA.EnergySaver.UI.View
{
    using System.ComponentModel;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for CarouselItemView.xaml
    /// </summary>
    [DesignTimeVisible(false)]
    internal partial class CarouselItemView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CarouselItemView"/> class.
        /// </summary>
        public CarouselItemView()
        {
            // Loads the carousel tile layout from the matching XAML; no logic beyond that.
            this.InitializeComponent();
        }
    }
}
