namespace QuareFen.Wpf.Controls.Popups
{
    public enum PopupOpenClose
    {
        /// <summary>
        /// The popup stays open until it is closed by code.
        /// </summary>
        Manual,

        /// <summary>
        /// A click outside the popup closes it; such a close is not graceful.
        /// </summary>
        CloseOnOutsideClick
    }
}
