namespace QuareFen.Core.Contracts.Interfaces
{
    /// <summary>
    /// A tip that was never stored is NotSeen.
    /// </summary>
    public enum InfoPopupState
    {
        NotSeen,
        Seen
    }
}
