using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace QuareFen.Wpf.Controls.ColorPicker
{
    /// <summary>
    /// One swatch of an MSColorPalette. Raises Click when the user clicks it or presses Enter or
    /// Space on it.
    /// </summary>
    public class MSColorPaletteItem : ListBoxItem
    {
        /// <summary>
        /// Bubbles, with the item as its source, up to the MSColorPalettes that holds the palette.
        /// </summary>
        public static readonly RoutedEvent ClickEvent =
            EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MSColorPaletteItem));

        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        /// <summary>
        /// The palette that holds this item.
        /// </summary>
        public MSColorPalette ColorPaletteControl
        {
            get { return ItemsControl.ItemsControlFromItemContainer(this) as MSColorPalette; }
        }

        /// <summary>
        /// The item's colour where the item is a Color, else the default Color.
        /// </summary>
        public Color Color
        {
            get { return this.Content is Color color ? color : default(Color); }
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new MSColorPaletteItemAutomationPeer(this, this.ColorPaletteControl);
        }

        /// <summary>
        /// The press has already selected the item, so the click carries the new selection.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            this.RaiseEvent(new RoutedEventArgs(ClickEvent, this));
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Space)
            {
                this.IsSelected = true;
                this.RaiseEvent(new RoutedEventArgs(ClickEvent, this));
                e.Handled = true;
                return;
            }

            base.OnKeyDown(e);
        }
    }
}
