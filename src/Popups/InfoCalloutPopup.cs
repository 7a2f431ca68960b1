namespace QuareFen.Wpf.Controls.Popups
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using QuareFen.Wpf.Controls.Callouts;

    /// <summary>
    /// A wrapper popup for the InfoCallout that allows custom content to be hosted in the callout.
    /// </summary>
    [DefaultProperty("Child")]
    [System.Windows.Markup.ContentProperty("Child")]
    public class InfoCalloutPopup : CalloutPopup
    {
        /// <summary>
        /// Identifies the <see cref="Title"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(
                "Title",
                typeof(string),
                typeof(InfoCalloutPopup),
                new PropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="Text"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(
                "Text",
                typeof(string),
                typeof(InfoCalloutPopup),
                new PropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="PopupId"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PopupIdProperty =
            DependencyProperty.Register(
                "PopupId",
                typeof(string),
                typeof(InfoCalloutPopup),
                new PropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="HelpUrl"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HelpUrlProperty =
            DependencyProperty.Register(
                "HelpUrl",
                typeof(string),
                typeof(InfoCalloutPopup),
                new PropertyMetadata(null));

        /// <summary>
        /// Set on Unloaded and cleared on the next Loaded, so the reopen check runs only on a
        /// reload, never on the first load.
        /// </summary>
        private bool unloaded;
        /// <summary>
        /// The same instance the base holds in Callout, typed as InfoCallout. It is assigned from
        /// the base constructor through the overridden CreateCallout, before this class's
        /// constructor body runs.
        /// </summary>
        private InfoCallout callout;

        /// <summary>
        /// Initializes a new instance of the <see cref="InfoCalloutPopup"/> class.
        /// </summary>
        public InfoCalloutPopup()
        {
            this.Loaded += this.CalloutPopup_Loaded;
            this.Unloaded += this.CalloutPopup_Unloaded;
        }

        /// <summary>
        /// Gets or sets the title of the callout.
        /// </summary>
        /// <remarks>
        /// This is included in title bar of the callout. If this property is not set (left
        /// to an empty value), only the content will be displayed without any title bar.
        /// </remarks>
        public string Title
        {
            get { return (string)this.GetValue(InfoCalloutPopup.TitleProperty); }
            set { this.SetValue(InfoCalloutPopup.TitleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the text displayed in the callout.
        /// </summary>
        /// <remarks>
        /// If this property is set, its content is displayed in a default manner.
        /// Setting the Content property too will supersede this property and it will
        /// not be used.
        /// </remarks>
        public string Text
        {
            get { return (string)this.GetValue(InfoCalloutPopup.TextProperty); }
            set { this.SetValue(InfoCalloutPopup.TextProperty, value); }
        }

        /// <summary>
        /// Gets or sets the identifier string for the popup.
        /// </summary>
        /// <value>The identifier of the popup.</value>
        /// <remarks>
        /// When set (to a non null value), the popup's visibility changes are tracked
        /// and available in the <see cref="InfoCallout.WasClosedGracefully(string)"/> method.
        /// </remarks>
        public string PopupId
        {
            get { return (string)this.GetValue(InfoCalloutPopup.PopupIdProperty); }
            set { this.SetValue(InfoCalloutPopup.PopupIdProperty, value); }
        }

        /// <summary>
        /// Gets or sets the URL to navigate to for getting help.
        /// </summary>
        public string HelpUrl
        {
            get { return (string)this.GetValue(InfoCalloutPopup.HelpUrlProperty); }
            set { this.SetValue(InfoCalloutPopup.HelpUrlProperty, value); }
        }

        /// <summary>
        /// Creates an instance of the callout.
        /// Deriving implementations can override this to construct a more specialized instance.
        /// </summary>
        /// <returns>A <see cref="Callout"/> instance.</returns>
        public override Callout CreateCallout()
        {
            this.callout = new InfoCallout();
            return this.callout;
        }

        /// <summary>
        /// Configures the callout object by initializing its properties to proper values.
        /// </summary>
        public override void ConfigureCallout()
        {
            // Callout_Closed detaches itself when Closed fires, so only a later ConfigureCallout
            // lets the next close be observed.
            this.callout.Closed += this.Callout_Closed;
            // These are copied only at configuration time. The properties have no change
            // callbacks, so later changes do not reach the callout.
            this.callout.PopupId = this.PopupId;
            this.callout.Title = this.Title;
            this.callout.Text = this.Text;
            this.callout.HelpUrl = this.HelpUrl;

            // The info properties are set first, then the base copies content, arrow, offsets,
            // template and style.
            base.ConfigureCallout();
        }

        private void CalloutPopup_Unloaded(object sender, RoutedEventArgs e)
        {
            this.unloaded = true;
        }

        private void CalloutPopup_Loaded(object sender, RoutedEventArgs e)
        {
            // After a reload, the popup reopens only when the callout itself was not closed and
            // the popup is not already open. A callout that has been closed stays closed across
            // reloads.
            if (this.unloaded)
            {
                if (!this.callout.IsClosed && !this.IsOpen)
                {
                    this.IsOpen = true;
                }

                this.unloaded = false;
            }
        }

        private void Callout_Closed(object sender, EventArgs e)
        {
            this.callout.Closed -= this.Callout_Closed;
            // Closing the callout also closes the hosting popup.
            this.Close(true, false);
        }
    }
}
