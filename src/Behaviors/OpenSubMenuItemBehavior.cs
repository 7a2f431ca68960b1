using System.Windows.Interactivity;

namespace QuareFen.Wpf.Controls.Behaviors
{
	/// <summary>
	/// Lets its Fluent menu item open its submenu with the Enter key, through
	/// FluentMenuItemBehavior.OpenSubMenuOnEnter.
	/// </summary>
	public class OpenSubMenuItemBehavior : Behavior<Fluent.MenuItem>
	{
		protected override void OnAttached()
		{
			base.OnAttached();
			FluentMenuItemBehavior.SetOpenSubMenuOnEnter(AssociatedObject, true);
		}
	}
}
