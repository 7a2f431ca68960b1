/*
 * Lets a Slider jump its value straight to the pointer position while the left button is held,
 * turned on or off per Slider through the attached IsEnabled flag. Setting the flag wires three
 * preview handlers onto the Slider and clearing it removes them. During a left-button drag, each
 * move turns the pointer coordinate into a value and queues a mouse capture on the template part
 * named "Thumb", so moves keep arriving. Releasing a mouse button releases that capture, and
 * touch-down is marked handled before the Slider sees it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace QuareFen.Wpf.Controls.Behaviors
{
    public static class ThumbFollowsMouseBehavior
    {
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(ThumbFollowsMouseBehavior),
                new PropertyMetadata(false, IsEnabledChanged));

        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        /// <summary>
        /// Only Slider targets are wired; on any other element the flag is stored but does nothing.
        /// </summary>
        private static void IsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is Slider slider)) return;

            if ((bool)e.NewValue)
            {
                slider.PreviewMouseMove += Slider_MouseMove;
                slider.PreviewMouseUp += Slider_MouseUp;
                slider.PreviewTouchDown += Slider_PreviewTouchDown;
            }
            else
            {
                slider.PreviewMouseMove -= Slider_MouseMove;
                slider.PreviewTouchDown -= Slider_PreviewTouchDown;
                slider.PreviewMouseUp -= Slider_MouseUp;
            }
        }


        private static void Slider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is Slider slider)
            {
                // The thumb is found by its template part name, so a template without a part named
                // "Thumb" leaves capture untouched.
                var thumb = slider.Template.FindName("Thumb", slider) as Thumb;
                thumb?.ReleaseMouseCapture();
            }
        }

        private static void Slider_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            // Marking the tunneling touch-down handled keeps the touch from reaching the Slider's
            // own touch handling.
            e.Handled = true;
        }

        private static void Slider_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves without the left button pressed pass through unhandled, so plain hovering
            // changes nothing.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (sender is Slider slider)
                {
                    var position = e.GetPosition(slider);
                    double coordinate;
                    double sliderLength;
                    if (slider.Orientation == Orientation.Horizontal)
                    {
                        sliderLength = slider.ActualWidth;
                        coordinate = position.X;
                    }
                    else
                    {
                        sliderLength = slider.ActualHeight;
                        // Vertical sliders count from the bottom edge, so the bottom maps to
                        // Minimum: height 100 and Y 20 give coordinate 80.
                        coordinate = slider.ActualHeight - position.Y;
                    }

                    var thumb = slider.Template.FindName("Thumb", slider) as Thumb;

                    if (thumb != null && Mouse.Captured != thumb)
                    {
                        // The capture is queued on the application dispatcher and takes effect
                        // after this handler returns; the check skips queuing once the thumb
                        // already holds it.
                        Application.Current.Dispatcher.InvokeAsync(() => { Mouse.Capture(thumb); });
                    }

                    // Range 50..100 over width 200 gives 0.25 per pixel, so X 50 gives 50 + 12.5,
                    // which is then clamped to Minimum..Maximum.
                    var ratio = (slider.Maximum - slider.Minimum) / (sliderLength);
                    var newValue = System.Math.Min(System.Math.Max(slider.Minimum, slider.Minimum + ratio * coordinate), slider.Maximum);
                    slider.Value = newValue;
                    // Marking the move handled keeps it from reaching the thumb's own drag
                    // handling, so only this calculation sets the value.
                    e.Handled = true;
                }
            }
        }
    }
}
