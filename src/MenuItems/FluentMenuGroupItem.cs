/*
 * Builds a menu group whose Fluent menu item children each get a behavior that opens submenus,
 * plus a behavior that closes the parent drop-down button when CloseMenuItemParentDropDownButton
 * is set. Behaviors are attached at three points: containers generated for data items, children
 * added as content, and items already present once initialization finishes. The check for an
 * existing OpenSubMenuItemBehavior stops repeated calls from attaching duplicates.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Interactivity;
using QuareFen.Wpf.Controls.Behaviors;

namespace QuareFen.Wpf.Controls.MenuItems
{
	public class FluentMenuGroupItem : MenuGroupItem
	{
		public bool CloseMenuItemParentDropDownButton { get; set; }

		protected override DependencyObject GetContainerForItemOverride()
		{
			Fluent.MenuItem menuItem = new Fluent.MenuItem();
			AddBehaviorsIfNeeded(menuItem);
			return menuItem;
		}

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			foreach (Fluent.MenuItem item in Items.OfType<Fluent.MenuItem>())
			{
				AddBehaviorsIfNeeded(item);
			}
		}

		protected override void AddChild(object value)
		{
			if (value is Fluent.MenuItem menuItem)
			{
				AddBehaviorsIfNeeded(menuItem);
			}
			base.AddChild(value);
		}

		protected override bool IsItemItsOwnContainerOverride(object item)
		{
			return item is Fluent.MenuItem;
		}

		private void AddBehaviorsIfNeeded(Fluent.MenuItem menuItem)
		{
			BehaviorCollection behaviors = Interaction.GetBehaviors(menuItem);
			if (!behaviors.OfType<OpenSubMenuItemBehavior>().Any())
			{
				behaviors.Add(new OpenSubMenuItemBehavior());
				// The flag is read only when an item first gets its behaviors, so changing it
				// later has no effect on items that already have them.
				if (CloseMenuItemParentDropDownButton)
				{
					behaviors.Add(new CloseMenuItemParentDropDownButtonBehavior());
				}
			}
		}
	}
}
