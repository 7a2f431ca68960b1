/*
 * Declares attached properties for a Fluent split button: a style for its toggle part, separate
 * corner radii for the button and triangle parts, and a partial-disable switch. None has a change
 * callback, so the class only stores values and any effect comes from whatever reads them.
 */
using System.Windows;
using System.Windows.Controls;
using Fluent;

namespace QuareFen.Wpf.Controls.Behaviors
{
    public class FluentSplitButtonAttachedProperties
    {
        /// <summary>
        /// Defaults to null, so this property supplies no style unless it is set.
        /// </summary>
        public static readonly DependencyProperty ToggleButtonStyleProperty =
        DependencyProperty.RegisterAttached("ToggleButtonStyle", typeof(Style),
            typeof(FluentSplitButtonAttachedProperties), new PropertyMetadata(null));

        /// <summary>
        /// Both radii default to zero on every corner; having two properties lets each part be
        /// rounded independently.
        /// </summary>
        public static readonly DependencyProperty ButtonPartCornerRadiusProperty =
            DependencyProperty.RegisterAttached("ButtonPartCornerRadius", typeof(CornerRadius),
                typeof(FluentSplitButtonAttachedProperties), new PropertyMetadata(new CornerRadius(0)));

        public static readonly DependencyProperty TrianglePartCornerRadiusProperty =
            DependencyProperty.RegisterAttached("TrianglePartCornerRadius", typeof(CornerRadius),
                typeof(FluentSplitButtonAttachedProperties), new PropertyMetadata(new CornerRadius(0)));

        /// <summary>
        /// Registered without metadata, so its default is default(bool), which is false, and it has
        /// no callback.
        /// </summary>
        public static readonly DependencyProperty AllowPartialDisableProperty =
            DependencyProperty.RegisterAttached("AllowPartialDisable", typeof(bool),
                typeof(FluentSplitButtonAttachedProperties));

        public static CornerRadius GetButtonPartCornerRadius(DependencyObject obj)
        {
            return (CornerRadius)obj.GetValue(ButtonPartCornerRadiusProperty);
        }

        public static void SetButtonPartCornerRadius(DependencyObject obj, CornerRadius value)
        {
            obj.SetValue(ButtonPartCornerRadiusProperty, value);
        }

        public static CornerRadius GetTrianglePartCornerRadius(DependencyObject obj)
        {
            return (CornerRadius)obj.GetValue(TrianglePartCornerRadiusProperty);
        }

        public static void SetTrianglePartCornerRadius(DependencyObject obj, CornerRadius value)
        {
            obj.SetValue(TrianglePartCornerRadiusProperty, value);
        }

        /// <summary>
        /// The unboxing cast works because the registered type is bool and the default is a boxed
        /// false, never null.
        /// </summary>
        public static bool GetAllowPartialDisable(DependencyObject obj)
        {
            return (bool)obj.GetValue(AllowPartialDisableProperty);
        }

        public static void SetAllowPartialDisable(DependencyObject obj, bool value)
        {
            obj.SetValue(AllowPartialDisableProperty, value);
        }

        public static Style GetToggleButtonStyle(DependencyObject obj)
        {
            return (Style)obj.GetValue(ToggleButtonStyleProperty);
        }

        public static void SetToggleButtonStyle(DependencyObject obj, Style value)
        {
            obj.SetValue(ToggleButtonStyleProperty, value);
        }
    }
}
