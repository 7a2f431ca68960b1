namespace QuareFen.Wpf.Controls
{
    /// <summary>
    /// How far one click of an MSTabControl scroll button moves the tab strip.
    /// </summary>
    public enum TabControlScrollMode
    {
        /// <summary>
        /// A fixed number of pixels.
        /// </summary>
        Pixel,

        /// <summary>
        /// One tab.
        /// </summary>
        Item,

        /// <summary>
        /// A whole viewport.
        /// </summary>
        Viewport
    }
}
