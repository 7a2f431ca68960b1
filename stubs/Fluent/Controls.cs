// Stand-in for Fluent.Ribbon's ToggleButton, MenuItem, ScreenTip, Ribbon, RibbonTabControl, InRibbonGallery and
// IconPresenter, written from what QuareFen.Wpf.Controls calls: the types themselves (derived from, created, looked
// up as template parts or ancestors), ScreenTip's Title, Text, Image and IsRibbonAligned, a menu item that closes the
// drop-downs around it (PopupService), OnApplyTemplate and OnCreateAutomationPeer.
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Fluent.Automation.Peers;

namespace Fluent
{
    /// <summary>Ribbon toggle button; the button half of a SplitButton.</summary>
    public class ToggleButton : System.Windows.Controls.Primitives.ToggleButton
    {
    }

    /// <summary>
    /// Ribbon menu item. WPF's MenuItem closes nothing on a click outside a Menu or ContextMenu and opens its submenu
    /// only under a MenuItem or MenuBase; this one works wherever it sits: a click on an item without sub-items
    /// dismisses the drop-downs around it, a press on one with sub-items opens them.
    /// </summary>
    public class MenuItem : System.Windows.Controls.MenuItem
    {
        static MenuItem()
        {
            EventManager.RegisterClassHandler(typeof(MenuItem), PopupService.DismissPopupEvent, new DismissPopupEventHandler(OnDismissPopup));
        }

        protected override void OnClick()
        {
            base.OnClick();
            if (!HasItems) PopupService.RaiseDismissPopupEvent(this, DismissPopupMode.Always, DismissPopupReason.Undefined);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (HasItems) SetCurrentValue(IsSubmenuOpenProperty, true);
        }

        // A submenu closes with the drop-downs around the item clicked in it; the event goes on outwards.
        private static void OnDismissPopup(object sender, DismissPopupEventArgs e)
        {
            if (e.DismissMode == DismissPopupMode.Always) ((MenuItem)sender).SetCurrentValue(IsSubmenuOpenProperty, false);
        }
    }

    /// <summary>The ribbon; the library looks for it among an element's ancestors.</summary>
    public class Ribbon : Control
    {
    }

    /// <summary>Presents a ribbon control's icon.</summary>
    public class IconPresenter : Control
    {
    }

    /// <summary>Tab control holding a ribbon's tabs.</summary>
    public class RibbonTabControl : TabControl
    {
        static RibbonTabControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RibbonTabControl), new FrameworkPropertyMetadata(typeof(RibbonTabControl)));
        }

        protected override AutomationPeer OnCreateAutomationPeer() => new RibbonTabControlAutomationPeer(this);
    }

    /// <summary>Gallery of selectable items shown inside the ribbon.</summary>
    public class InRibbonGallery : ListBox
    {
        static InRibbonGallery()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(InRibbonGallery), new FrameworkPropertyMetadata(typeof(InRibbonGallery)));
        }

        protected override AutomationPeer OnCreateAutomationPeer() => new RibbonInRibbonGalleryAutomationPeer(this);
    }

    /// <summary>Tooltip showing a title, a text and an image.</summary>
    public class ScreenTip : ToolTip
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(string), typeof(ScreenTip));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(nameof(Text), typeof(string), typeof(ScreenTip));

        public static readonly DependencyProperty ImageProperty =
            DependencyProperty.Register(nameof(Image), typeof(ImageSource), typeof(ScreenTip));

        /// <summary>Whether the tip is placed in line with the ribbon (true by default) rather than at the mouse.</summary>
        public static readonly DependencyProperty IsRibbonAlignedProperty =
            DependencyProperty.Register(nameof(IsRibbonAligned), typeof(bool), typeof(ScreenTip), new PropertyMetadata(true));

        static ScreenTip()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ScreenTip), new FrameworkPropertyMetadata(typeof(ScreenTip)));
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public ImageSource Image
        {
            get => (ImageSource)GetValue(ImageProperty);
            set => SetValue(ImageProperty, value);
        }

        public bool IsRibbonAligned
        {
            get => (bool)GetValue(IsRibbonAlignedProperty);
            set => SetValue(IsRibbonAlignedProperty, value);
        }
    }
}
