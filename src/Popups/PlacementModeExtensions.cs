namespace QuareFen.Wpf.Controls.Popups
{
    using System.Windows.Controls.Primitives;

    public static class PlacementModeExtensions
    {
        /// <summary>
        /// The arrow points back at the target, so it sits on the side facing it: a popup below
        /// the target (Bottom, or at the mouse) has its arrow on top. Other placements give Left.
        /// </summary>
        public static ArrowPosition ToArrowPosition(this PlacementMode placement)
        {
            switch (placement)
            {
                case PlacementMode.Bottom:
                case PlacementMode.Mouse:
                case PlacementMode.MousePoint:
                    return ArrowPosition.Top;
                case PlacementMode.Top:
                    return ArrowPosition.Bottom;
                case PlacementMode.Left:
                    return ArrowPosition.Right;
                case PlacementMode.Right:
                    return ArrowPosition.Left;
                default:
                    return ArrowPosition.Left;
            }
        }
    }
}
