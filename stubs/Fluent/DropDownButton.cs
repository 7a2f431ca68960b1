// Stand-in for Fluent.Ribbon's DropDownButton and SplitButton, written from what QuareFen.Wpf.Controls calls:
// IsDropDownOpen, DropDownOpened, DropDownClosed, DropDownPopup, CanAddToQuickAccessToolBar, the template parts
// PART_Popup and PART_Button (looked up again by MSSplitButton), OnApplyTemplate and OnCreateAutomationPeer. Their
// default templates are in Themes/Generic.xaml.
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Fluent.Automation.Peers;

namespace Fluent
{
    /// <summary>
    /// Button that shows its items in the template's popup (PART_Popup) while IsDropDownOpen is true. A click on it
    /// opens the drop-down, a press outside the popup closes it, and so does a DismissPopup event from inside.
    /// </summary>
    public class DropDownButton : HeaderedItemsControl
    {
        public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register(
            nameof(IsDropDownOpen), typeof(bool), typeof(DropDownButton),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsDropDownOpenChanged));

        static DropDownButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DropDownButton), new FrameworkPropertyMetadata(typeof(DropDownButton)));
            EventManager.RegisterClassHandler(typeof(DropDownButton), PopupService.DismissPopupEvent, new DismissPopupEventHandler(OnDismissPopup));
        }

        public event EventHandler DropDownOpened;

        public event EventHandler DropDownClosed;

        public bool IsDropDownOpen
        {
            get => (bool)GetValue(IsDropDownOpenProperty);
            set => SetValue(IsDropDownOpenProperty, value);
        }

        private bool openOnRelease;

        /// <summary>The template's PART_Popup, null when the template has none.</summary>
        public Popup DropDownPopup { get; private set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            DropDownPopup = GetTemplateChild("PART_Popup") as Popup;
            // The popup opens with IsDropDownOpen, and a popup closing itself (StaysOpen false) clears it.
            DropDownPopup?.SetBinding(Popup.IsOpenProperty, new Binding(nameof(IsDropDownOpen)) { Source = this, Mode = BindingMode.TwoWay });
        }

        // Seen on the way down to the open popup (StaysOpen false), which closes itself on a press outside it: a press
        // that closes the drop-down must not open it again on its release.
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            openOnRelease = !IsDropDownOpen;
        }

        // A press on the closed button is held until its release, so the popup opens after it and keeps the capture. A
        // press on the open button closes it where the popup did not (it had lost the capture); presses that come routed
        // from the popup, from its items or from outside it, are not this control's own.
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (openOnRelease) e.Handled = CaptureMouse();
            else if (e.OriginalSource is Visual source && IsAncestorOf(source))
            {
                SetCurrentValue(IsDropDownOpenProperty, false);
                e.Handled = true;
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (!IsMouseCaptured) return;
            ReleaseMouseCapture();
            var position = e.GetPosition(this);
            if (position.X >= 0 && position.Y >= 0 && position.X < ActualWidth && position.Y < ActualHeight)
            {
                SetCurrentValue(IsDropDownOpenProperty, true);
            }

            e.Handled = true;
        }

        private static void OnIsDropDownOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = (DropDownButton)d;
            ((bool)e.NewValue ? button.DropDownOpened : button.DropDownClosed)?.Invoke(button, EventArgs.Empty);
        }

        // Not marked handled, so the event goes on closing the drop-downs further out.
        private static void OnDismissPopup(object sender, DismissPopupEventArgs e)
        {
            if (e.DismissMode == DismissPopupMode.Always) ((DropDownButton)sender).SetCurrentValue(IsDropDownOpenProperty, false);
        }
    }

    /// <summary>
    /// Drop-down button in two halves: the template's PART_Button raises Click, a click anywhere else opens the
    /// drop-down (the button half handles its own presses).
    /// </summary>
    public class SplitButton : DropDownButton
    {
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
            nameof(Click), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SplitButton));

        static SplitButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SplitButton), new FrameworkPropertyMetadata(typeof(SplitButton)));
        }

        public event RoutedEventHandler Click
        {
            add => AddHandler(ClickEvent, value);
            remove => RemoveHandler(ClickEvent, value);
        }

        /// <summary>Whether the button may be copied to a ribbon's quick access toolbar.</summary>
        public bool CanAddToQuickAccessToolBar { get; set; } = true;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (GetTemplateChild("PART_Button") is ButtonBase button)
            {
                button.Click += (sender, e) =>
                {
                    e.Handled = true;
                    // The button half is a ToggleButton (as in Fluent) but acts as a plain button: it does not stay checked.
                    (button as ToggleButton)?.SetCurrentValue(ToggleButton.IsCheckedProperty, false);
                    RaiseEvent(new RoutedEventArgs(ClickEvent, this));
                };
            }
        }

        protected override AutomationPeer OnCreateAutomationPeer() => new RibbonSplitButtonAutomationPeer(this);
    }
}
