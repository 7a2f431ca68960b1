namespace OfficeSuite.Framework.Wpf.Controls.Popups
{
    using System;
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using QuareFen.Wpf.Controls.Popups;

    /// <summary>
    /// A PopupEx that carries content, centres itself on its target on request and reports
    /// whether each close was graceful.
    /// </summary>
    public class OfficeSuitePopup : PopupEx
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(OfficeSuitePopup), new PropertyMetadata(null));

        /// <summary>
        /// Centres the child on the target along the cross axis of the placement being probed.
        /// </summary>
        public static readonly DependencyProperty AutoCenterProperty =
            DependencyProperty.Register("AutoCenter", typeof(bool), typeof(OfficeSuitePopup), new PropertyMetadata(false));

        /// <summary>
        /// Applied through StaysOpen: only Manual keeps the popup open on an outside click.
        /// </summary>
        public static readonly DependencyProperty PopupOpenCloseProperty =
            DependencyProperty.Register("PopupOpenClose", typeof(PopupOpenClose), typeof(OfficeSuitePopup), new PropertyMetadata(PopupOpenClose.Manual, OnPopupOpenCloseChanged));

        /// <summary>
        /// Set by Close(true, ...) and read by the close that follows it.
        /// </summary>
        private bool isClosingGracefully;

        /// <summary>
        /// Raised after every close. IsGraceful is true only when the close came from
        /// Close(true, ...).
        /// </summary>
        public new event EventHandler<PopupClosedEventArgs> Closed;

        public object Content
        {
            get { return this.GetValue(ContentProperty); }
            set { this.SetValue(ContentProperty, value); }
        }

        public bool AutoCenter
        {
            get { return (bool)this.GetValue(AutoCenterProperty); }
            set { this.SetValue(AutoCenterProperty, value); }
        }

        public PopupOpenClose PopupOpenClose
        {
            get { return (PopupOpenClose)this.GetValue(PopupOpenCloseProperty); }
            set { this.SetValue(PopupOpenCloseProperty, value); }
        }

        /// <summary>
        /// Closes the popup; a graceful close is one the user chose, such as a button in the
        /// popup.
        /// </summary>
        public void Close(bool isGraceful, bool focusPlacementTarget)
        {
            if (this.IsOpen)
            {
                this.isClosingGracefully = isGraceful;
                this.IsOpen = false;
            }

            if (focusPlacementTarget)
            {
                this.PlacementTarget?.Focus();
            }
        }

        /// <summary>
        /// The size the child takes for the placement being probed: its desired size.
        /// </summary>
        protected virtual Size GetChildSize(PlacementMode probingPlacement)
        {
            return this.Child?.DesiredSize ?? new Size();
        }

        /// <summary>
        /// The offsets, and with AutoCenter the centring on the target: for Top and Bottom the
        /// child moves right by half the difference of the widths, for Left and Right down by half
        /// the difference of the heights. Example: target 100 wide and child 60 wide give 20.
        /// </summary>
        protected override Vector GetPlacementOffset(double referenceWidth, double referenceHeight, PlacementMode probingPlacement)
        {
            Vector offset = new Vector(this.HorizontalOffset, this.VerticalOffset);
            if (this.AutoCenter)
            {
                Size childSize = this.GetChildSize(probingPlacement);
                switch (probingPlacement)
                {
                    case PlacementMode.Top:
                    case PlacementMode.Bottom:
                        offset.X += (referenceWidth - childSize.Width) / 2;
                        break;
                    case PlacementMode.Left:
                    case PlacementMode.Right:
                        offset.Y += (referenceHeight - childSize.Height) / 2;
                        break;
                }
            }

            return offset;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            bool isGraceful = this.isClosingGracefully;
            this.isClosingGracefully = false;
            this.Closed?.Invoke(this, new PopupClosedEventArgs { IsGraceful = isGraceful });
        }

        private static void OnPopupOpenCloseChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((OfficeSuitePopup)d).StaysOpen = (PopupOpenClose)e.NewValue == PopupOpenClose.Manual;
        }
    }
}
