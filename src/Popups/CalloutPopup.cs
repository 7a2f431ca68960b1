namespace QuareFen.Wpf.Controls.Popups
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using QuareFen.Wpf.Controls.Callouts;
    using OfficeSuite.Framework.Wpf.Controls.Popups;

    /// <summary>
    /// A wrapper popup for the callout that allows custom content to be hosted in the callout.
    /// </summary>
    [DefaultProperty("Child")]
    [System.Windows.Markup.ContentProperty("Child")]
    public class CalloutPopup : OfficeSuitePopup
    {
        /// <summary>
        /// Identifies the <see cref="Child"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ChildProperty =
            DependencyProperty.Register(
                "Child",
                typeof(UIElement),
                typeof(CalloutPopup),
                new PropertyMetadata(null, OnChildChanged));

        /// <summary>
        /// Identifies the <see cref="CalloutStyle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CalloutStyleProperty =
            DependencyProperty.Register(
                "CalloutStyle",
                typeof(Style),
                typeof(CalloutPopup),
                new PropertyMetadata(null));

        /// <summary>
        /// A template set here is passed straight to the callout, and is also copied again in
        /// ConfigureCallout.
        /// </summary>
        public static readonly DependencyProperty ContentTemplateProperty =
            DependencyProperty.Register(
                "ContentTemplate",
                typeof(DataTemplate),
                typeof(CalloutPopup),
                new PropertyMetadata(null, OnContentTemplateChanged));

        /// <summary>
        /// Initializes a new instance of the <see cref="CalloutPopup"/> class.
        /// </summary>
        public CalloutPopup()
        {
            // CreateCallout is virtual, so a derived override runs here, before the derived
            // constructor body. The callout must exist from now on because the offset, placement
            // and template handlers write to it. It is only configured and shown once Initialized
            // fires, when properties set in XAML are available.
            this.Callout = this.CreateCallout();
            this.Initialized += this.CalloutPopup_Initialized;

            // Allows the popup window to make out side (non-child) of the parent window
            this.AllowsTransparency = true;
        }

        /// <summary>
        /// Gets the callout configured in the popup.
        /// </summary>
        /// <value>The <see cref="Callout"/> configured in the popup.</value>
        public Callout Callout { get; private set; }

        /// <summary>
        /// Gets or sets the content of the callout popup.
        /// </summary>
        /// <value>The content of the callout popup.</value>
        public UIElement Child
        {
            get { return (UIElement)this.GetValue(CalloutPopup.ChildProperty); }
            set { this.SetValue(CalloutPopup.ChildProperty, value); }
        }

        /// <summary>
        /// Gets or sets the style applied to the callout.
        /// </summary>
        /// <value>The style applied to the callout.</value>
        public Style CalloutStyle
        {
            get { return (Style)this.GetValue(CalloutPopup.CalloutStyleProperty); }
            set { this.SetValue(CalloutPopup.CalloutStyleProperty, value); }
        }

        public DataTemplate ContentTemplate
        {
            get { return (DataTemplate)this.GetValue(ContentTemplateProperty); }
            set { this.SetValue(ContentTemplateProperty, value); }
        }

        public void InitializeCallout()
        {
            this.Callout = this.CreateCallout();
            this.ConfigureCallout();
            base.Child = this.Callout;
        }

        /// <summary>
        /// Creates an instance of the callout.
        /// Deriving implementations can override this to construct a more specialized instance.
        /// </summary>
        /// <returns>A <see cref="Callout"/> instance.</returns>
        public virtual Callout CreateCallout()
        {
            return new Callout();
        }

        /// <summary>
        /// Configures the callout object by initializing its properties to proper values.
        /// </summary>
        public virtual void ConfigureCallout()
        {
            // Values are copied as they are at call time. Only the offsets, placement, nudge and
            // ContentTemplate are passed on again when they change later.
            this.Callout.Content = this.Content;
            this.Callout.ArrowPosition = this.CurrentPlacement.ToArrowPosition();
            this.Callout.HorizontalOffset = this.HorizontalOffset;
            this.Callout.VerticalOffset = this.VerticalOffset;
            // ContentTemplate and CalloutStyle are copied only when non-null, so a null here never
            // clears a template or style already on the callout.
            if (this.ContentTemplate != null)
            {
                this.Callout.ContentTemplate = this.ContentTemplate;
            }

            if (this.CalloutStyle != null)
            {
                this.Callout.Style = this.CalloutStyle;
            }
        }

        /// <summary>
        /// Handles changes to the callout horizontal offset within the internal dependency system.
        /// </summary>
        /// <param name="newValue">The  new value.</param>
        protected override void OnHorizontalOffsetChanged(double newValue)
        {
            // Callout is null until the constructor's CreateCallout call returns, so earlier
            // changes are skipped. ConfigureCallout copies the offsets later.
            if (this.Callout != null)
            {
                this.Callout.HorizontalOffset = newValue;
            }
        }

        /// <summary>
        /// Handles changes to the callout vertical offset within the internal dependency system.
        /// </summary>
        /// <param name="newValue">The  new value.</param>
        protected override void OnVerticalOffsetChanged(double newValue)
        {
            if (this.Callout != null)
            {
                this.Callout.VerticalOffset = newValue;
            }
        }

        /// <summary>
        /// While a placement is being probed, the size includes the arrow for the position that
        /// placement would give, not the current one.
        /// </summary>
        protected override Size GetChildSize(PlacementMode probingPlacement)
        {
            return this.GetCalloutSize(probingPlacement.ToArrowPosition());
        }

        /// <summary>
        /// The arrow position and nudge are updated on the callout before base.OnPlacementChanged
        /// runs.
        /// </summary>
        protected override void OnPlacementChanged()
        {
           this.Callout.ArrowPosition = this.CurrentPlacement.ToArrowPosition();
           this.Callout.NudgedTranslation = this.NudgedTranslation;

           base.OnPlacementChanged();
        }

        protected override void OnNudgedTranslationChanged()
        {
            this.Callout.NudgedTranslation = this.NudgedTranslation;
            base.OnNudgedTranslationChanged();
        }

        private static void OnChildChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Unlike ConfigureCallout, this passes a null template through and clears the callout's
        /// template.
        /// </summary>
        private static void OnContentTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CalloutPopup calloutPopup = (CalloutPopup)d;
            var template = e.NewValue as DataTemplate;
            calloutPopup.Callout.ContentTemplate = template;
        }

        /// <summary>
        /// Returns the callout's DesiredSize, which is 0x0 before it has been measured. With
        /// MeasurePathWithInfinity set, arrow height plus shadow depth is added along the arrow's
        /// axis. For example, 200x100 with arrow 10 and shadow 4 gives 214x100 for Left or Right,
        /// and 200x114 for Top or Bottom.
        /// </summary>
        private Size GetCalloutSize(ArrowPosition arrowPosition)
        {
            Size size;
            if (this.Callout.DesiredSize.Width != 0 || this.Callout.DesiredSize.Height != 0)
            {
                size = this.Callout.DesiredSize;
            }
            else
            {
                size = new Size(0, 0);
            }

            if (this.Callout.MeasurePathWithInfinity)
            {
                double width = size.Width;
                double height = size.Height;

                if (arrowPosition == ArrowPosition.Left ||
                    arrowPosition == ArrowPosition.Right)
                {
                    double arrowHeight = this.Callout.ArrowHeight;
                    width += arrowHeight + this.Callout.ShadowDepth;
                }

                if (arrowPosition == ArrowPosition.Top ||
                    arrowPosition == ArrowPosition.Bottom)
                {
                    double arrowHeight = this.Callout.ArrowHeight;
                    height += arrowHeight + this.Callout.ShadowDepth;
                }

                return new Size(width, height);
            }

            return size;
        }

        private void CalloutPopup_Initialized(object sender, EventArgs e)
        {
            // Unsubscribing first ensures configuration and child assignment happen only once per
            // instance.
            this.Initialized -= this.CalloutPopup_Initialized;
            this.ConfigureCallout();
            // base.Child is the popup's own child slot, which the Child property here hides. The
            // popup always displays the callout, which holds the content.
            base.Child = this.Callout;
        }
    }
}
