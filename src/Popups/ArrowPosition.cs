namespace QuareFen.Wpf.Controls.Popups
{
    /// <summary>
    /// The side of the callout the arrow sits on.
    /// </summary>
    public enum ArrowPosition
    {
        Left,
        Top,
        Right,
        Bottom
    }
}
