/*
 * Event data for a placement change. It adds the desired and the current placement mode to the
 * nudged translation it inherits, and all three are read-only after construction.
 */
namespace QuareFen.Wpf.Controls.Popups
{
    using System.Windows;
    using System.Windows.Controls.Primitives;

    public class PlacementChangedEventArgs : NudgedTranslationChangedEventArgs
    {
        public PlacementChangedEventArgs(PlacementMode desiredPlacement, PlacementMode currentPlacement, Vector nudgedTranslation)
        : base(nudgedTranslation)
        {
            DesiredPlacement = desiredPlacement;
            CurrentPlacement = currentPlacement;
        }

        public PlacementMode DesiredPlacement { get; }

        public PlacementMode CurrentPlacement { get; }
    }
}
