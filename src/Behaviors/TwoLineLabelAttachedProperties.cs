/*
 * Declares two attached properties with no change callbacks, so they only store values for
 * whatever reads them. HasTwoLines defaults to true and ArrowCustomMargin defaults to a zero
 * margin.
 */
using System.Windows;
using System.Windows.Controls;

namespace QuareFen.Wpf.Controls.Behaviors
{
    public class TwoLineLabelAttachedProperties
    {
        /// <summary>
        /// With a default of true, any element that never sets this reads as having two lines.
        /// </summary>
        public static readonly DependencyProperty HasTwoLinesProperty = DependencyProperty.RegisterAttached("HasTwoLines", typeof(bool),
           typeof(TwoLineLabelAttachedProperties),
           new PropertyMetadata(true));

        /// <summary>
        /// The default margin is zero on all four sides.
        /// </summary>
        public static readonly DependencyProperty ArrowCustomMarginProperty = DependencyProperty.RegisterAttached("ArrowCustomMargin",
            typeof(Thickness), typeof(TwoLineLabelAttachedProperties), new PropertyMetadata(new Thickness(0,0,0,0)));

        public static Thickness GetArrowCustomMargin(DependencyObject obj)
        {
            return (Thickness) obj.GetValue(ArrowCustomMarginProperty);
        }

        public static void SetArrowCustomMargin(DependencyObject obj, Thickness value)
        {
            obj.SetValue(ArrowCustomMarginProperty, value);
        }

        public static bool GetHasTwoLines(DependencyObject obj)
        {
            return (bool)obj.GetValue(HasTwoLinesProperty);
        }

        public static void SetHasTwoLines(DependencyObject obj, bool value)
        {
            obj.SetValue(HasTwoLinesProperty, value);
        }
    }
}
