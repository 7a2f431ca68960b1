using System;
using System.Threading.Tasks;
using CommonServiceLocator;
using QuareFen.Utils;
using QuareFen.Wpf.Controls.Callouts;

namespace QuareFen.Wpf.Controls.Behaviors
{
    /// <summary>
    /// Shows a "what's new" info callout on its associated object, but only while the running
    /// application's major and minor version match the target.
    /// </summary>
    public class InfoCalloutBehavior : CalloutBehavior
    {
        protected readonly ICalloutService<InfoCalloutSettings> infoCalloutService;

        /// <summary>
        /// Parameterless constructor for XAML use; it gets the service from the global service
        /// locator, so a locator must be configured before the behavior is created.
        /// </summary>
        public InfoCalloutBehavior() : this(ServiceLocator.Current.GetInstance<IInfoCalloutService>())
        {
            
        }

        public InfoCalloutBehavior(IInfoCalloutService infoCalloutService)
        {
            this.infoCalloutService = infoCalloutService;
        }

        /// <summary>
        /// The identifier of the info popup.
        /// </summary>
        public string InfoPopupId { get; set; }
        /// <summary>
        /// The target major verion of the application.
        /// </summary>
        public int TargetMajorVersion { get; set; }
        /// <summary>
        /// The target minor verion of the application.
        /// </summary>
        public int TargetMinorVersion { get; set; }
        /// <summary>
        /// The priority of the infopopup.
        /// </summary>
        public InfoCalloutPriority Priority { get; set; }
        /// <summary>
        /// The title of the info callout
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// The text of the info callout
        /// </summary>
        public string Text { get; set; }
        /// <summary>
        /// The link to the help document
        /// </summary>
        public string HelpUrl { get; set; }
        /// <summary>
        /// Do we track the visibility of the placement target to decide if we re-show the popup - default is <c>false</c>
        /// </summary>
        public bool TrackPlacementTargetVisibility { get; set; }

        /// <summary>
        /// Build and revision numbers are ignored. For example, a target of 5.2 matches 5.2.0 and
        /// 5.2.7 but not 5.3.0.
        /// </summary>
        protected override bool CanShowPopup()
        {
            bool canShow = false;
            var currentAppVersion = ApplicationUtils.GetCurrentApplicationVersion();
            if (currentAppVersion.Major == TargetMajorVersion && currentAppVersion.Minor == TargetMinorVersion)
            {
                // we're in the desired version
                canShow = true;
            }

            return canShow;
        }

        /// <summary>
        /// The popup is prepared with the current settings and target before the show attempt. The
        /// returned task is the show attempt itself.
        /// </summary>
        protected override Task ShowCallout()
        {
            InfoCalloutSettings settings = CreateSettings();

            infoCalloutService.PreparePopup(settings, AssociatedObject);
            return infoCalloutService.TryShowPopup();
        }

        /// <summary>
        /// Throws when InfoPopupId is null or empty, so every info callout needs an id set.
        /// </summary>
        private InfoCalloutSettings CreateSettings()
        {
            if (String.IsNullOrEmpty(InfoPopupId))
            {
                throw new ArgumentNullException(nameof(InfoPopupId));
            }

            InfoCalloutSettings settings = new InfoCalloutSettings()
            {
                Title = Title,
                Text = Text,
                Id = InfoPopupId,
                Priority = Priority,
                TrackPlacementTargetVisibility = TrackPlacementTargetVisibility,
                HelpUrl = HelpUrl
            };
            // Runs after the behavior's own values are filled in, so whatever it sets is applied
            // on top of them.
            ConfigureSettings(settings);

            return settings;
        }
    }
}
