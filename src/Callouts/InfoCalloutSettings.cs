/*
 * Callout settings extended with the id, title, text, priority and help link that
 * InfoCalloutService uses to queue, deduplicate and display info callouts.
 */
using System.Windows.Controls.Primitives;

namespace QuareFen.Wpf.Controls.Callouts
{
	public class InfoCalloutSettings : CalloutSettings
	{
		public string Id { get; set; }
		public string Title { get; set; }
		public string Text { get; set; }
		public InfoCalloutPriority Priority { get; set; }

		public bool TrackPlacementTargetVisibility { get; set; }

		public string HelpUrl { get; set; }
	}
}
