/*
 * A mutable set of options that CalloutService.CreatePopup copies onto a new CalloutPopup. Values
 * are not validated and start at their type defaults.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

using QuareFen.Wpf.Controls.Popups;

namespace QuareFen.Wpf.Controls.Callouts
{
    /// <summary>
    /// Callout popup settings
    /// </summary>
    public class CalloutSettings
    {
        #region .NET Properties

        public PlacementMode DesiredPlacement { get; set; }
        public PopupOpenClose PopupOpenClose { get; set; }
        public PopupAnimation PopupAnimation { get; set; }
        public bool AutoCenter { get; set; }
        public double HorizontalOffset { get; set; }
        public double VerticalOffset { get; set; }
        public bool UseLegacyOppositePlacementOnly { get; set; }
        public bool SurpassOffScreenNudge { get; set; }
        public bool UseAbsolutePositioning { get; set; }
        /// <summary>
        /// Copied to the popup's CalloutStyle, not to its Style.
        /// </summary>
        public Style Style { get; set; }
        public DataTemplate CalloutTemplate { get; set; }
        public object Content { get; set; }

        #endregion
    }
}
