/*
 * Pairs an interest point on the placement target with one on the popup child, tagged with a
 * placement mode. Both points stay mutable fields, while Placement is fixed at construction.
 */
using System.Windows.Controls.Primitives;

namespace QuareFen.Wpf.Controls.Popups.Helpers
{
	internal struct PointCombination
	{
		public InterestPoint TargetInterestPoint;

		public InterestPoint ChildInterestPoint;

		public PlacementMode Placement { get; }

		public PointCombination(InterestPoint targetInterestPoint, InterestPoint childInterestPoint, PlacementMode placement)
		{
			TargetInterestPoint = targetInterestPoint;
			ChildInterestPoint = childInterestPoint;
			Placement = placement;
		}
	}
}
