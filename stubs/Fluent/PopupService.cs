// Stand-in for Fluent.Ribbon's PopupService and its DismissPopup event, written from what QuareFen.Wpf.Controls
// calls: PopupService.RaiseDismissPopupEvent(sender, DismissPopupMode.Always, DismissPopupReason.Undefined).
using System;
using System.Windows;

namespace Fluent
{
    /// <summary>Which drop-downs a dismiss request closes.</summary>
    public enum DismissPopupMode
    {
        /// <summary>Every drop-down the request passes through.</summary>
        Always,
    }

    /// <summary>Why a dismiss request was raised.</summary>
    public enum DismissPopupReason
    {
        Undefined,
    }

    public delegate void DismissPopupEventHandler(object sender, DismissPopupEventArgs e);

    public class DismissPopupEventArgs : RoutedEventArgs
    {
        public DismissPopupEventArgs(DismissPopupMode dismissMode, DismissPopupReason dismissReason)
            : base(PopupService.DismissPopupEvent)
        {
            DismissMode = dismissMode;
            DismissReason = dismissReason;
        }

        public DismissPopupMode DismissMode { get; }

        public DismissPopupReason DismissReason { get; }

        protected override void InvokeEventHandler(Delegate genericHandler, object genericTarget)
            => ((DismissPopupEventHandler)genericHandler)(genericTarget, this);
    }

    public static class PopupService
    {
        /// <summary>
        /// Bubbles from the element asking for it, out of popups to their owners, so that each enclosing DropDownButton
        /// closes.
        /// </summary>
        public static readonly RoutedEvent DismissPopupEvent = EventManager.RegisterRoutedEvent(
            "DismissPopup", RoutingStrategy.Bubble, typeof(DismissPopupEventHandler), typeof(PopupService));

        /// <summary>Raises DismissPopupEvent on <paramref name="sender"/>, an input element.</summary>
        public static void RaiseDismissPopupEvent(object sender, DismissPopupMode mode, DismissPopupReason reason)
            => ((IInputElement)sender).RaiseEvent(new DismissPopupEventArgs(mode, reason));
    }
}
