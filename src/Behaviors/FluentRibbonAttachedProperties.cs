/*
 * Declares four attached properties for a ribbon: tooltip texts for the minimize and maximize
 * buttons, an activity flag and an extra UI element. None has a change callback, so this class
 * only stores the values for whatever binds to them.
 */
using System.Windows;

namespace QuareFen.Wpf.Controls.Behaviors
{
    public class FluentRibbonAttachedProperties
    {
        /// <summary>
        /// Defaults to null, not to an empty string, so a reader can tell a property that was never
        /// set from one set to empty text.
        /// </summary>
        public static readonly DependencyProperty MinimizeButtonToolTipProperty =
            DependencyProperty.RegisterAttached("MinimizeButtonToolTip", typeof(string),
                typeof(FluentRibbonAttachedProperties), new PropertyMetadata(null));

        public static readonly DependencyProperty MaximizeButtonTooltipProperty =
            DependencyProperty.RegisterAttached("MaximizeButtonTooltip", typeof(string),
                typeof(FluentRibbonAttachedProperties), new PropertyMetadata(null));

        /// <summary>
        /// Defaults to true, so an object counts as active until this is set to false.
        /// </summary>
        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.RegisterAttached("IsActive", typeof(bool),
                typeof(FluentRibbonAttachedProperties), new PropertyMetadata(true));

        /// <summary>
        /// Holds a single UIElement instance. A value set through a shared style is the same
        /// instance for every object that uses the style, and a UIElement can have only one visual
        /// parent at a time.
        /// </summary>
        public static readonly DependencyProperty AdditionalContentProperty =
            DependencyProperty.RegisterAttached("AdditionalContent", typeof(UIElement),
                typeof(FluentRibbonAttachedProperties), new PropertyMetadata(null));
        
        public static UIElement GetAdditionalContent(DependencyObject obj)
        {
            return (UIElement)obj.GetValue(AdditionalContentProperty);
        }

        public static void SetAdditionalContent(DependencyObject obj, UIElement value)
        {
            obj.SetValue(AdditionalContentProperty, value);
        }

        public static bool GetIsActive(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsActiveProperty);
        }

        public static void SetIsActive(DependencyObject obj, bool value)
        {
            obj.SetValue(IsActiveProperty, value);
        }
        
        public static string GetMinimizeButtonToolTip(DependencyObject obj)
        {
            return (string)obj.GetValue(MinimizeButtonToolTipProperty);
        }

        public static void SetMinimizeButtonToolTip(DependencyObject obj, string value)
        {
            obj.SetValue(MinimizeButtonToolTipProperty, value);
        }

        /// <summary>
        /// The casing Tooltip differs from MinimizeButtonToolTip; XAML must use the exact
        /// registered name MaximizeButtonTooltip.
        /// </summary>
        public static string GetMaximizeButtonTooltip(DependencyObject obj)
        {
            return (string)obj.GetValue(MaximizeButtonTooltipProperty);
        }

        public static void SetMaximizeButtonTooltip(DependencyObject obj, string value)
        {
            obj.SetValue(MaximizeButtonTooltipProperty, value);
        }
    }
}
