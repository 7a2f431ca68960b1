/*
 * Lets XAML describe a Fluent ScreenTip through attached title, description, image and
 * ribbon-alignment values. All four share one change callback. On a ScreenTip it copies the values
 * into the tip's own properties; on any other UIElement it creates or reuses a ScreenTip as that
 * element's tooltip, or clears the tooltip when both title and description are empty. A fifth flag
 * passes the object to ScreenTipHelper when it becomes true.
 */
using System.Windows;
using System.Windows.Media;
using Fluent;
using ScreenTip = Fluent.ScreenTip;

namespace QuareFen.Wpf.Controls.Behaviors
{
    public class FluentScreenTip
    {
        /// <summary>
        /// The shared callback fires only on a change, so an element left at these defaults never
        /// gets a tooltip from this class.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.RegisterAttached("Title", typeof(string), typeof(FluentScreenTip),
                new PropertyMetadata(string.Empty, OnInfoChanged));

        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.RegisterAttached("Description", typeof(string), typeof(FluentScreenTip),
                new PropertyMetadata(string.Empty, OnInfoChanged));

        /// <summary>
        /// Defaults to true, so generated tooltips are ribbon-aligned unless this is set to false.
        /// </summary>
        public static readonly DependencyProperty IsRibbonAlignedProperty =
            DependencyProperty.RegisterAttached("IsRibbonAligned", typeof(bool), typeof(FluentScreenTip),
                new PropertyMetadata(true, OnInfoChanged));

        public static readonly DependencyProperty ImageProperty =
            DependencyProperty.RegisterAttached("Image", typeof(ImageSource), typeof(FluentScreenTip),
                new PropertyMetadata(null, OnInfoChanged));
        
        public static readonly DependencyProperty AdjustNoRibbonPlacementProperty =
            DependencyProperty.RegisterAttached("AdjustNoRibbonPlacement", typeof(bool), typeof(FluentScreenTip),
                new PropertyMetadata(false, OnAdjustNoRibbonPlacementChanged));

        public static string GetTitle(DependencyObject obj)
        {
            return (string)obj.GetValue(TitleProperty);
        }

        public static void SetTitle(DependencyObject obj, string value)
        {
            obj.SetValue(TitleProperty, value);
        }

        public static string GetDescription(DependencyObject obj)
        {
            return (string)obj.GetValue(DescriptionProperty);
        }

        public static void SetDescription(DependencyObject obj, string value)
        {
            obj.SetValue(DescriptionProperty, value);
        }

        public static bool GetIsRibbonAligned(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsRibbonAlignedProperty);
        }

        public static void SetIsRibbonAligned(DependencyObject obj, bool value)
        {
            obj.SetValue(IsRibbonAlignedProperty, value);
        }

        public static ImageSource GetImage(DependencyObject obj)
        {
            return (ImageSource)obj.GetValue(ImageProperty);
        }

        public static void SetImage(DependencyObject obj, ImageSource value)
        {
            obj.SetValue(ImageProperty, value);
        }

        public static bool GetAdjustNoRibbonPlacement(DependencyObject obj)
        {
            return (bool)obj.GetValue(AdjustNoRibbonPlacementProperty);
        }

        public static void SetAdjustNoRibbonPlacement(DependencyObject obj, bool value)
        {
            obj.SetValue(AdjustNoRibbonPlacementProperty, value);
        }

        private static void OnInfoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A ScreenTip is checked first because it is itself a UIElement and would otherwise be
            // given a tooltip of its own; objects that are neither are ignored.
            if (d is ScreenTip screenTip)
            {
                // All four values are read again on every change, not just the one that changed,
                // so the tip always reflects the full current set.
                screenTip.Title = FluentScreenTip.GetTitle(screenTip);
                screenTip.Text = FluentScreenTip.GetDescription(screenTip);
                screenTip.Image = FluentScreenTip.GetImage(screenTip);
                screenTip.IsRibbonAligned = FluentScreenTip.GetIsRibbonAligned(screenTip);
            }
            else if (d is UIElement element)
            {
                UpdateScreenTip(element);
            }
        }

        private static void UpdateScreenTip(UIElement element)
        {
            string description = FluentScreenTip.GetDescription(element);
            string title = FluentScreenTip.GetTitle(element);

            // An image alone is not enough: when title and description are both null or empty, for
            // example when only Image was set, the tooltip is cleared.
            if (!string.IsNullOrEmpty(title) || !string.IsNullOrEmpty(description))
            {
                // An existing ScreenTip tooltip is updated in place; any other tooltip, such as a
                // plain string, is replaced by a new ScreenTip.
                if (!(System.Windows.Controls.ToolTipService.GetToolTip(element) is ScreenTip screenTip))
                {
                    screenTip = new ScreenTip
                    {
                        IsRibbonAligned = false
                    };
                }

                screenTip.Title = title;
                screenTip.Text = description;
                screenTip.Image = GetImage(element);
                screenTip.IsRibbonAligned = GetIsRibbonAligned(element);

                // Setting the tooltip is needed when the ScreenTip was just created, and sets the
                // same instance again when it was reused.
                System.Windows.Controls.ToolTipService.SetToolTip(element, screenTip);
            }
            else
            {
                // This removes any tooltip on the element, including one that was not created
                // here.
                System.Windows.Controls.ToolTipService.SetToolTip(element, null);
            }
        }

        private static void OnAdjustNoRibbonPlacementChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only a change to true does anything; a change back to false calls nothing.
            if (e.NewValue is bool newValue && newValue)
            {
                ScreenTipHelper.AdjustNoRibbonPlacement(d);
            }
        }
    }
}
