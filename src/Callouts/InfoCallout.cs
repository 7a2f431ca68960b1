/*
 * Adds a title, text, popup id and help link to Callout, and exposes Prism commands for closing,
 * learn more, got it and next. Each command raises its event with FeatureId set to PopupId. The
 * got-it and next commands then call Close, which raises Closed at most once. The learn-more
 * command raises its event before opening the link, and opens only absolute http or https
 * addresses. The parameterless constructor takes its ILogger from CommonServiceLocator, so a
 * locator must be configured before this control is created without arguments.
 */
using System;
using System.Diagnostics;
using System.Windows;

using QuareFen.Core.Contracts.Interfaces;
using QuareFen.Wpf.Controls.Popups;

using Prism.Commands;

namespace QuareFen.Wpf.Controls.Callouts
{
    /// <summary>
    /// Supports rich formatted information. Extends from <see cref="Callout"/> 
    /// and adds a title, a text body, an action button, a learn more link, a close button
    /// </summary>
    public class InfoCallout : Callout
    {
        #region Instance fields

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(InfoCallout), new PropertyMetadata(null));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(InfoCallout), new PropertyMetadata(null));

        public static readonly DependencyProperty PopupIdProperty =
            DependencyProperty.Register("PopupId", typeof(string), typeof(InfoCallout), new PropertyMetadata(null));

        public static readonly DependencyProperty HelpUrlProperty =
            DependencyProperty.Register("HelpUrl", typeof(string), typeof(InfoCallout), new PropertyMetadata(null));

        readonly ILogger logger;
        #endregion

        #region Public Events

        public event EventHandler<InfoCalloutEventArgs> Closed;
        public event EventHandler<InfoCalloutEventArgs> LearnMoreClicked;
        public event EventHandler<InfoCalloutEventArgs> GotItClicked;
        public event EventHandler<InfoCalloutEventArgs> NextClicked;

        #endregion

        static InfoCallout()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(InfoCallout),
                new FrameworkPropertyMetadata(typeof(InfoCallout)));
        }

        public InfoCallout(ILogger logger)
        {
            this.logger = logger;
            // The address opened is the command parameter. A null or empty parameter makes
            // CanExecute return false.
            LearnMoreCommand = new DelegateCommand<string>(OnLearnMoreCommandExecuted, OnLearnMoreCommandCanExecute);
            GotItCommand = new DelegateCommand(GotIt);
            CloseCommand = new DelegateCommand(Close);
            NextCommand = new DelegateCommand(Next);
        }

        public InfoCallout() : this(CommonServiceLocator.ServiceLocator.Current.GetInstance<ILogger>())
        {
        }

        #region .NET Properties

        /// <summary>
        /// Set only after OnClose returns, so Closed handlers still see false. If a handler throws,
        /// the flag stays false and a later Close raises Closed again.
        /// </summary>
        public bool IsClosed { get; private set; }

        #endregion

        #region Dependency properties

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

        public string HelpUrl
        {
            get => (string)GetValue(HelpUrlProperty);
            set => SetValue(HelpUrlProperty, value);
        }

        public string PopupId
        {
            get => (string)GetValue(PopupIdProperty);
            set => SetValue(PopupIdProperty, value);
        }

        #region Commands

        public DelegateCommand CloseCommand { get; set; }

        public DelegateCommand<string> LearnMoreCommand { get; set; }

        public DelegateCommand GotItCommand { get; set; }
        public DelegateCommand NextCommand { get; set; }

        #endregion

        #endregion

        #region Instance methods

        public void Close()
        {
            if (!IsClosed)
            {
                OnClose();

                IsClosed = true;
            }
        }

        #endregion

        #region Virtual methods

        /// <summary>
        /// Overrides run in place of the event raise, so skipping the base call suppresses Closed.
        /// </summary>
        protected virtual void OnClose()
        {
            Closed?.Invoke(this, new InfoCalloutEventArgs { FeatureId = PopupId });
        }

        #endregion

        #region Command handlers

        protected void OnLearnMoreCommandExecuted(string helpUrl)
        {
            try
            {
                LearnMoreClicked?.Invoke(this, new InfoCalloutEventArgs { FeatureId = PopupId });
                // LearnMoreClicked fires even when the address is then rejected: a relative path,
                // an unparsable string or a file scheme returns without starting anything.
                if (!Uri.TryCreate(helpUrl, UriKind.Absolute, out var helpUri) ||
                    (helpUri.Scheme != Uri.UriSchemeHttp && helpUri.Scheme != Uri.UriSchemeHttps))
                    return;
                Process.Start(helpUri.AbsoluteUri);
            }
            catch (Exception ex)
            {
                // Any failure, including one from a LearnMoreClicked handler, is logged and then
                // rethrown with its original stack.
                logger.LogError(ex);
                throw;
            }
        }

        bool OnLearnMoreCommandCanExecute(string arg)
        {
            return !string.IsNullOrEmpty(arg);
        }

        void GotIt()
        {
            // The event is raised before Close, so GotItClicked handlers run while IsClosed is
            // still false.
            GotItClicked?.Invoke(this, new InfoCalloutEventArgs { FeatureId = PopupId });
            Close();
        }

        void Next()
        {
            // Same order as GotIt. Close raises Closed only if the callout was not already closed.
            NextClicked?.Invoke(this, new InfoCalloutEventArgs() {FeatureId = PopupId});
            Close();
        }
        #endregion
    }
}
