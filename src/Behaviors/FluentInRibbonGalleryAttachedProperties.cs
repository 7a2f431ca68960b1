/*
 * Declares attached properties for an in-ribbon gallery: viewport size limits for its popup, popup
 * border and content spacing, and text for the more button and for the drop-down button's tooltip.
 * Every property is a plain value holder with no change callback, so setting one does nothing
 * here; the values only matter to bindings or styles that read them. Each Get/Set pair is what
 * lets XAML set the property with attached syntax.
 */
using System.Windows;

namespace QuareFen.Wpf.Controls.Behaviors
{
    public class FluentInRibbonGalleryAttachedProperties
    {
        /// <summary>
        /// PositiveInfinity by default, so there is no height cap; this matches the WPF MaxHeight
        /// convention.
        /// </summary>
        public static readonly DependencyProperty PopupViewportHeightProperty =
            DependencyProperty.RegisterAttached("PopupViewportHeight", typeof(double),
                typeof(FluentInRibbonGalleryAttachedProperties), new PropertyMetadata(double.PositiveInfinity));

        /// <summary>
        /// NaN by default, the WPF convention for a width that has not been set.
        /// </summary>
        public static readonly DependencyProperty PopupViewportWidthProperty =
            DependencyProperty.RegisterAttached("PopupViewportWidth", typeof(double),
                typeof(FluentInRibbonGalleryAttachedProperties), new PropertyMetadata(double.NaN));

        /// <summary>
        /// Empty string by default rather than null, so a reader gets "" when nothing was set; null
        /// can still be set explicitly.
        /// </summary>
        public static readonly DependencyProperty MoreButtonTitleProperty =
            DependencyProperty.RegisterAttached("MoreButtonTitle", typeof(string),
                typeof(FluentInRibbonGalleryAttachedProperties), new PropertyMetadata(string.Empty));

        /// <summary>
        /// One unit on each side by default; Thickness is a struct, so each reader gets its own
        /// copy of the value.
        /// </summary>
        public static readonly DependencyProperty PopupBorderThicknessProperty =
            DependencyProperty.RegisterAttached("PopupBorderThickness", typeof(Thickness), typeof(FluentInRibbonGalleryAttachedProperties),
                new PropertyMetadata(new Thickness(1,1,1,1)));

        /// <summary>
        /// Zero on every side by default.
        /// </summary>
        public static readonly DependencyProperty PopupContentMarginProperty =
            DependencyProperty.RegisterAttached("PopupContentMargin", typeof(Thickness), typeof(FluentInRibbonGalleryAttachedProperties), 
                new PropertyMetadata(new Thickness(0d,0d,0d,0d)));

        /// <summary>
        /// Tooltip title and description are separate properties with empty defaults, so either one
        /// can be set alone.
        /// </summary>
        public static readonly DependencyProperty DropDownButtonToolTipTitleProperty =
            DependencyProperty.RegisterAttached("DropDownButtonToolTipTitle", typeof(string), typeof(FluentInRibbonGalleryAttachedProperties),
                new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty DropDownButtonToolTipDescriptionProperty =
            DependencyProperty.RegisterAttached("DropDownButtonToolTipDescription", typeof(string), typeof(FluentInRibbonGalleryAttachedProperties),
                new PropertyMetadata(string.Empty));
        
        /// <summary>
        /// The cast assumes a string; SetValue refuses values of another type, so any non-null
        /// result is a string.
        /// </summary>
        public static string GetMoreButtonTitle(DependencyObject obj)
        {
            return (string)obj.GetValue(MoreButtonTitleProperty);
        }

        public static void SetMoreButtonTitle(DependencyObject obj, string value)
        {
            obj.SetValue(MoreButtonTitleProperty, value);
        }

        public static double GetPopupViewportWidth(DependencyObject obj)
        {
            return (double)obj.GetValue(PopupViewportWidthProperty);
        }

        public static void SetPopupViewportWidth(DependencyObject obj, double value)
        {
            obj.SetValue(PopupViewportWidthProperty, value);
        }

        public static double GetPopupViewportHeight(DependencyObject obj)
        {
            return (double)obj.GetValue(PopupViewportHeightProperty);
        }

        public static void SetPopupViewportHeight(DependencyObject obj, double value)
        {
            obj.SetValue(PopupViewportHeightProperty, value);
        }

        public static Thickness GetPopupBorderThickness(DependencyObject obj)
        {
            return (Thickness)obj.GetValue(PopupBorderThicknessProperty);
        }

        public static void SetPopupBorderThickness(DependencyObject obj, Thickness value)
        {
            obj.SetValue(PopupBorderThicknessProperty, value);
        }

        public static Thickness GetPopupContentMargin(DependencyObject obj)
        {
            return (Thickness) obj.GetValue(PopupContentMarginProperty);
        }

        public static void SetPopupContentMargin(DependencyObject obj, Thickness value)
        {
            obj.SetValue(PopupContentMarginProperty, value);
        }

        public static string GetDropDownButtonToolTipTitle(DependencyObject obj)
        {
            return (string) obj.GetValue(DropDownButtonToolTipTitleProperty);
        }

        public static void SetDropDownButtonToolTipTitle(DependencyObject obj, string value)
        {
            obj.SetValue(DropDownButtonToolTipTitleProperty, value);
        }

        public static string GetDropDownButtonToolTipDescription(DependencyObject obj)
        {
            return (string)obj.GetValue(DropDownButtonToolTipDescriptionProperty);
        }

        public static void SetDropDownButtonToolTipDescription(DependencyObject obj, string value)
        {
            obj.SetValue(DropDownButtonToolTipDescriptionProperty, value);
        }
    }
}
