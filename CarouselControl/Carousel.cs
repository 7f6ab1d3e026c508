using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CarouselControl
{
    /// <summary>
    /// The main window's rotating row of tiles: a list whose items wrap around. MoveLeft and
    /// MoveRight (ComponentCommands) turn it by one item and select the item that comes to the
    /// front; each turn ends with the RotationEnded event, at which the owner takes the selection.
    /// </summary>
    public class Carousel : ListBox
    {
        public static readonly RoutedEvent RotationEndedEvent = EventManager.RegisterRoutedEvent(
            "RotationEnded", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Carousel));

        public Carousel()
        {
            SelectionMode = SelectionMode.Single;
            CommandBindings.Add(new CommandBinding(ComponentCommands.MoveLeft, (s, e) => Rotate(-1)));
            CommandBindings.Add(new CommandBinding(ComponentCommands.MoveRight, (s, e) => Rotate(1)));
        }

        public event RoutedEventHandler RotationEnded
        {
            add { AddHandler(RotationEndedEvent, value); }
            remove { RemoveHandler(RotationEndedEvent, value); }
        }

        /// <summary>
        /// Turns by the given number of items, wrapping at either end.
        /// </summary>
        public void Rotate(int steps)
        {
            int count = Items.Count;
            if (count == 0)
                return;
            int index = SelectedIndex < 0 ? 0 : SelectedIndex;
            SelectedIndex = ((index + steps) % count + count) % count;
            ScrollIntoView(SelectedItem);
            RaiseEvent(new RoutedEventArgs(RotationEndedEvent, this));
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            // A click selects the tile; the turn ends there.
            RaiseEvent(new RoutedEventArgs(RotationEndedEvent, this));
        }
    }
}
