namespace QuareFen.Wpf.Controls.Popups.Helpers
{
	/// <summary>
	/// An anchor point of a rectangle. PopupEx indexes the arrays of InterestPointsFromRect with
	/// these values, so the order must stay as it is.
	/// </summary>
	internal enum InterestPoint
	{
		TopLeft,
		TopRight,
		BottomLeft,
		BottomRight,
		Center
	}
}
