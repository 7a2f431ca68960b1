/*
 * Sets tooltip placement on elements. One method applies fixed 9-pixel offsets, and the other
 * defers a check until the element loads, then switches the tooltip to the mouse position when the
 * element is not inside a Fluent Ribbon.
 */
using Fluent;
using Prism;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace QuareFen.Wpf.Controls
{
    public static class ScreenTipHelper
    {
        /// <summary>
        /// With the default isRibbonAligned = true this method changes nothing; only false writes
        /// the two ToolTipService offsets.
        /// </summary>
        public static void SetFluentScreenTipPlacement(DependencyObject element, bool isRibbonAligned = true)
        {
            double verticalOffset = 9.0;
            double horizontalOffset = 9.0;

            if (!isRibbonAligned)
            {
                element.SetValue(ToolTipService.HorizontalOffsetProperty, horizontalOffset);
                element.SetValue(ToolTipService.VerticalOffsetProperty, verticalOffset);
            }
        }

        /// <summary>
        /// Objects that are not FrameworkElements are ignored, because only those raise Loaded.
        /// </summary>
        public static void AdjustNoRibbonPlacement(DependencyObject d)
        {
            if (d is FrameworkElement sender)
            {
                sender.Loaded += ElementLoaded;
            }
        }

        private static void ElementLoaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            // Unsubscribes at once, so the check runs for the first Loaded only, even though
            // Loaded can fire again after the element re-enters the tree.
            element.Loaded -= ElementLoaded;

            // The ancestor lookup needs the element to be in the visual tree, which is why it
            // waits for Loaded.
            if (element.ParentOfType<Fluent.Ribbon>() is null)
            {
                element.SetValue(ToolTipService.PlacementProperty, PlacementMode.MousePoint);
            }
        }
    }
}
