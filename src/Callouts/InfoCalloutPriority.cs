namespace QuareFen.Wpf.Controls.Callouts
{
    /// <summary>
    /// The most urgent first: a lower value is shown sooner.
    /// </summary>
    public enum InfoCalloutPriority
    {
        High,
        Normal,
        Low
    }
}
