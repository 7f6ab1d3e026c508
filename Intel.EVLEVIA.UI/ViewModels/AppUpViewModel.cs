/*
 * Plain data holder for one app store entry: name, description, icon, rating, price and store
 * address, with no change notification.
 */
using System.Windows.Media.Imaging;

namespace Intel.EVLEVIA.UI.ViewModels
{
    public class AppUpViewModel
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public BitmapImage Icon { get; set; }
        public double Rating { get; set; }
        public decimal Price { get; set; }
        public System.Uri AppUpStoreUri { get; set; }
    }
}
