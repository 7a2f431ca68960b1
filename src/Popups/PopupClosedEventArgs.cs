namespace QuareFen.Wpf.Controls.Popups
{
    /// <summary>
    /// Event data with one settable flag, IsGraceful, for a popup that has closed.
    /// </summary>
    public class PopupClosedEventArgs
    {
        public bool IsGraceful { get; set; }
    }
}
