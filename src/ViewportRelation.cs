namespace QuareFen.Wpf.Controls
{
    /// <summary>
    /// Where a tab lies relative to the visible part of the tab strip.
    /// </summary>
    public enum ViewportRelation
    {
        InView,
        BeforeViewport,
        AfterViewport
    }
}
