/*
 * Defines attached properties for Fluent DropDownButton controls: several plain value holders for
 * drop-down sizing, popup padding and popup focusability, plus two switches whose change callbacks
 * add or remove static handlers on the button. One switch, when true, moves keyboard focus into
 * the opened popup unless the last input came from the keyboard. The other maintains a read-only
 * IsPressed flag that goes true on a left mouse press and back to false on release or when the
 * drop-down closes. Every handler is static and takes the button from sender, so one set of
 * handlers serves all buttons and keeps no per-button state.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Fluent;

namespace QuareFen.Wpf.Controls.Behaviors
{
    public class FluentDropDownAttachedProperties
    {
        /// <summary>
        /// Default NaN, the WPF convention for an unset size; there is no change callback, so the
        /// value only matters to whatever reads it.
        /// </summary>
        public static readonly DependencyProperty DropDownWidthProperty =
            DependencyProperty.RegisterAttached("DropDownWidth", typeof(double),
                typeof(FluentDropDownAttachedProperties), new PropertyMetadata(double.NaN));

        /// <summary>
        /// Default PositiveInfinity, the WPF convention for no upper size limit; stored only, with
        /// no callback.
        /// </summary>
        public static readonly DependencyProperty MaxDropDownWidthProperty =
           DependencyProperty.RegisterAttached("MaxDropDownWidth", typeof(double),
               typeof(FluentDropDownAttachedProperties), new PropertyMetadata(double.PositiveInfinity));

        /// <summary>
        /// Zero on all four sides by default; stored only.
        /// </summary>
        public static readonly DependencyProperty DropDownPopupPaddingProperty =
            DependencyProperty.RegisterAttached("DropDownPopupPadding", typeof(Thickness),
                typeof(FluentDropDownAttachedProperties), new PropertyMetadata(new Thickness(0d,0d,0d,0d)));
        
        /// <summary>
        /// Its change callback wires the focus handler on a DropDownButton; on any other object the
        /// value is stored but has no effect.
        /// </summary>
        public static readonly DependencyProperty DoNotHighlightFirstItemOnDropDownOpenProperty =
            DependencyProperty.RegisterAttached("DoNotHighlightFirstItemOnDropDownOpen", typeof(bool),
                typeof(FluentDropDownAttachedProperties),
                new PropertyMetadata(false, OnDoNotHighlightFirstItemOnDropDownOpenPropertyChanged));

        /// <summary>
        /// The callback wires the three handlers that drive IsPressed; while this stays false,
        /// IsPressed keeps its default of false.
        /// </summary>
        public static readonly DependencyProperty PressedStateIsEnabledProperty =
            DependencyProperty.RegisterAttached("PressedStateIsEnabled", typeof(bool),
                typeof(FluentDropDownAttachedProperties), new PropertyMetadata(false, OnPressedStateEnabledChanged));

        /// <summary>
        /// Identifies the IsPressed attached property key.
        /// </summary>
        public static readonly DependencyPropertyKey IsPressedPropertyKey =
            DependencyProperty.RegisterAttachedReadOnly("IsPressed", typeof(bool), typeof(FluentDropDownAttachedProperties),
                new PropertyMetadata(false));

        /// <summary>
        /// Identifies the IsPressed attached property.
        /// </summary>
        public static readonly DependencyProperty IsPressedProperty = IsPressedPropertyKey.DependencyProperty;
        
        /// <summary>
        /// Default true; stored only, and nothing in this class reads it.
        /// </summary>
        public static readonly DependencyProperty FocusablePopupChildrenProperty =
            DependencyProperty.RegisterAttached("FocusablePopupChildren", typeof(bool),
                typeof(FluentDropDownAttachedProperties),
                new PropertyMetadata(true));
        public static bool GetPressedStateIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(PressedStateIsEnabledProperty);
        }

        public static void SetPressedStateIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(PressedStateIsEnabledProperty, value);
        }

        public static Thickness GetDropDownPopupPadding(DependencyObject obj)
        {
            return (Thickness)obj.GetValue(DropDownPopupPaddingProperty);
        }

        public static void SetDropDownPopupPadding(DependencyObject obj, Thickness value)
        {
            obj.SetValue(DropDownPopupPaddingProperty, value);
        }

        public static double GetDropDownWidth(DependencyObject obj)
        {
            return (double)obj.GetValue(DropDownWidthProperty);
        }

        public static void SetDropDownWidth(DependencyObject obj, double value)
        {
            obj.SetValue(DropDownWidthProperty, value);
        }

        /// <summary>
        /// The accessors of MaxDropDownWidthProperty, so XAML can set MaxDropDownWidth.
        /// </summary>
        public static double GetMaxDropDownWidth(DependencyObject obj)
        {
            return (double)obj.GetValue(MaxDropDownWidthProperty);
        }

        public static void SetMaxDropDownWidth(DependencyObject obj, double value)
        {
            obj.SetValue(MaxDropDownWidthProperty, value);
        }

        public static bool GetDoNotHighlightFirstItemOnDropDownOpen(DependencyObject obj)
        {
            return (bool)obj.GetValue(DoNotHighlightFirstItemOnDropDownOpenProperty);
        }

        public static void SetDoNotHighlightFirstItemOnDropDownOpen(DependencyObject obj, bool value)
        {
            obj.SetValue(DoNotHighlightFirstItemOnDropDownOpenProperty, value);
        }

        public static bool GetFocusablePopupChildren(DependencyObject obj)
        {
            return (bool)obj.GetValue(FocusablePopupChildrenProperty);
        }

        public static void SetFocusablePopupChildren(DependencyObject obj, bool value)
        {
            obj.SetValue(FocusablePopupChildrenProperty, value);
        }

        /// <summary>
        /// Gets the IsPressed attached property.
        /// This attached property identifies if the DropDownButton is pressed or not.
        /// </summary>
        public static bool GetIsPressed(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsPressedProperty);
        }

        /// <summary>
        /// Sets the IsPressed attached property
        /// </summary>
        private static void SetIsPressed(DependencyObject obj, bool value)
        {
            // Writes through the key because a read-only attached property refuses SetValue with
            // the public IsPressedProperty identifier.
            obj.SetValue(IsPressedPropertyKey, value);
        }

        private static void OnDoNotHighlightFirstItemOnDropDownOpenPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Objects that are not DropDownButtons are ignored. The callback runs only when the
            // value actually changes, so setting true twice subscribes once, and a change to false
            // removes the handler.
            if (d is DropDownButton dropDownButton)
            {
                if (e.NewValue is bool value && value)
                {
                    dropDownButton.DropDownOpened += DropDownButtonDropDownOpened;
                }
                else
                {
                    dropDownButton.DropDownOpened -= DropDownButtonDropDownOpened;
                }
            }
        }

        private static void DropDownButtonDropDownOpened(object sender, EventArgs e)
        {
            // The focus move is skipped when the most recent input device was the keyboard, for
            // example when the drop-down was opened with a key; openings from any other device get
            // it.
            if (sender is DropDownButton dropDownButton
                && !(InputManager.Current.MostRecentInputDevice is KeyboardDevice))
            {
                // BeginInvoke queues the focus call instead of running it now, so it runs after
                // the opening in progress has finished and the popup's root element exists to
                // receive focus.
                dropDownButton.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Keyboard.Focus(dropDownButton.DropDownPopup.Child);
                }));
            }
        }

        private static void OnPressedStateEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Enables only when d is a DropDownButton and the new value is true; all three
            // handlers are added together so that press, release and close form one complete
            // cycle.
            if (d is DropDownButton dropDownButton && e.NewValue is bool isEnabled && isEnabled)
            {
                dropDownButton.PreviewMouseLeftButtonDown += DropDownButton_PreviewMouseLeftButtonDown;
                dropDownButton.PreviewMouseLeftButtonUp += DropDownButton_PreviewMouseLeftButtonUp;

                dropDownButton.DropDownClosed += DropDownButton_DropDownClosed;
            }
            else if (d is DropDownButton otherDropDownButton)
            {
                otherDropDownButton.PreviewMouseLeftButtonDown -= DropDownButton_PreviewMouseLeftButtonDown;
                otherDropDownButton.PreviewMouseLeftButtonUp -= DropDownButton_PreviewMouseLeftButtonUp;

                otherDropDownButton.DropDownClosed -= DropDownButton_DropDownClosed;
            }
        }

        /// <summary>
        /// Preview events tunnel down to the button before they reach its children, so the press is
        /// seen even when the click lands on an element inside the button.
        /// </summary>
        private static void DropDownButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is DropDownButton dropDownButton)
            {
                SetIsPressed(dropDownButton, true);
            }
        }

        private static void DropDownButton_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is DropDownButton dropDownButton)
            {
                // Release clears the flag; if the button comes up away from the button, this
                // handler may not run, which is why DropDownClosed also clears it.
                SetIsPressed(dropDownButton, false);
            }
        }

        private static void DropDownButton_DropDownClosed(object sender, EventArgs e)
        {
            if (sender is DropDownButton dropDownButton)
            {
                // Second reset path: closing the drop-down by any means sets IsPressed back to
                // false.
                SetIsPressed(dropDownButton, false);
            }
        }
    }
}
