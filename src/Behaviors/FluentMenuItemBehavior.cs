/*
 * Adds an opt-in Enter-key behaviour to Fluent menu items. While the attached flag is true,
 * pressing Enter on an item that has children and a closed submenu opens the submenu and then
 * focuses the first visible child container. The change callback owns the subscription; the key
 * handler opens the submenu at once and queues the focus step at Loaded dispatcher priority.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Fluent;

namespace QuareFen.Wpf.Controls.Behaviors
{
    public class FluentMenuItemBehavior
    {
        public static readonly DependencyProperty OpenSubMenuOnEnterProperty =
            DependencyProperty.RegisterAttached("OpenSubMenuOnEnter", typeof(bool),
                typeof(FluentMenuItemBehavior), new PropertyMetadata(false, OnOpenSubMenuOnEnterChanged));
        public static bool GetOpenSubMenuOnEnter(DependencyObject obj)
        {
            return (bool)obj.GetValue(OpenSubMenuOnEnterProperty);
        }

        public static void SetOpenSubMenuOnEnter(DependencyObject obj, bool value)
        {
            obj.SetValue(OpenSubMenuOnEnterProperty, value);
        }

        /// <summary>
        /// Subscribes while the value is true and unsubscribes when it turns false; the handler is
        /// attached at most once.
        /// </summary>
        private static void OnOpenSubMenuOnEnterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MenuItem fluentMenuItem)
            {
                // Removal is unconditional, which also covers the false case; removing a handler
                // that was never added changes nothing.
                fluentMenuItem.PreviewKeyDown -= FluentMenuItem_PreviewKeyDown;
                if ((bool)e.NewValue)
                {
                    fluentMenuItem.PreviewKeyDown += FluentMenuItem_PreviewKeyDown;
                }
            }
        }

        private static void FluentMenuItem_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Any other key, an item without children, or an already open submenu passes through
            // untouched, so in those cases Enter keeps its usual effect.
            if (sender is MenuItem fluentMenuItem && e.Key == Key.Return
                                                  && fluentMenuItem.HasItems &&
                                                  !fluentMenuItem.IsSubmenuOpen)
            {
                fluentMenuItem.IsSubmenuOpen = true;
                // Focus is moved once the opened submenu has been laid out, because before that
                // its containers are not generated or not visible.
                fluentMenuItem.Dispatcher.BeginInvoke(new Action(() => FocusFirstVisibleUIElementInSubMenu(fluentMenuItem)), DispatcherPriority.Loaded);
                
                // Marking the event handled stops this Enter from going on to the item's own key
                // handling and to the bubbling KeyDown.
                e.Handled = true;
            }
        }

        private static void FocusFirstVisibleUIElementInSubMenu(MenuItem fluentMenuItem)
        {
            // Scans in item order and stops at the first container that exists and is visible.
            // ContainerFromIndex returns null for items with no generated container, and the type
            // pattern skips those; if nothing matches, focus stays where it was.
            for (int i = 0; i < fluentMenuItem.Items.Count; i++)
            {
                if (fluentMenuItem.ItemContainerGenerator.ContainerFromIndex(i) is UIElement element && element.IsVisible)
                {
                    element.Focus();
                    break;
                }
            }
        }
    }
}
