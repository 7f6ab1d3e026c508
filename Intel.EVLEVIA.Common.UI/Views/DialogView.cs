using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Res = Intel.EVLEVIA.Common.UI.Properties.Resources;

namespace Intel.EVLEVIA.Common.UI.Views
{
    /// <summary>
    /// A dialog window for a DialogViewViewModel: its Title as the window title, its
    /// DetailsViewModel shown through the template for its type, and a Close button. Dialog
    /// views derive from it in XAML.
    /// </summary>
    public class DialogView : Window
    {
        public DialogView()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            SetResourceReference(BackgroundProperty, "WindowBackgroundBrush");
            SetBinding(TitleProperty, new Binding("Title"));

            var details = new ContentControl { Margin = new Thickness(16) };
            details.SetBinding(ContentControl.ContentProperty, new Binding("DetailsViewModel"));

            var close = new Button
            {
                Content = Res.DialogView_Close,
                IsDefault = true,
                MinWidth = 80,
                Margin = new Thickness(16, 0, 16, 16),
                HorizontalAlignment = HorizontalAlignment.Right
            };
            close.Click += (sender, e) => Close();

            var layout = new DockPanel();
            DockPanel.SetDock(close, Dock.Bottom);
            layout.Children.Add(close);
            layout.Children.Add(details);
            Content = layout;
        }
    }
}
