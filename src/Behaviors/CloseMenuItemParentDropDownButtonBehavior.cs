/*
 * Behavior for a MenuItem inside a Fluent DropDownButton. A left-button release or the Return key
 * on the item marks the preview event handled, closes the drop-down and then runs the item's
 * command itself. Items with no DropDownButton ancestor are left to their normal handling.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Fluent;
using System.Windows.Interactivity;
using MenuItem = System.Windows.Controls.MenuItem;

namespace QuareFen.Wpf.Controls.Behaviors
{
	public class CloseMenuItemParentDropDownButtonBehavior : Behavior<MenuItem>
	{
		protected override void OnAttached()
		{
			var item = AssociatedObject;
			if (item != null)
			{
				item.PreviewMouseLeftButtonUp += MenuItem_PreviewMouseLeftButtonUp;
				item.PreviewKeyDown += MenuItem_PreviewKeyDown;
			}
			base.OnAttached();
		}

		protected override void OnDetaching()
		{
			var item = AssociatedObject;
			if (item != null)
			{
				item.PreviewMouseLeftButtonUp -= MenuItem_PreviewMouseLeftButtonUp;
				item.PreviewKeyDown -= MenuItem_PreviewKeyDown;
			}
			base.OnDetaching();
		}

		private void MenuItem_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (sender is MenuItem menuItem)
			{
				var parent = menuItem.FindParent<DropDownButton>();
				if (parent != null)
				{
					// The drop-down is closed before the command runs, and the command is executed
					// here directly with the item's CommandParameter.
					e.Handled = true;
					parent.IsDropDownOpen = false;

					ExecuteCommand(menuItem);
				}
			}
		}

		private void MenuItem_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (sender is MenuItem menuItem && e.Key == Key.Return)
			{
				var parent = menuItem.FindParent<DropDownButton>();
				if (parent != null)
				{
					e.Handled = true;
					parent.IsDropDownOpen = false;

					ExecuteCommand(menuItem);
				}
			}
		}

		private void ExecuteCommand(MenuItem menuItem)
		{
			var command = menuItem.Command;
			// A null command is skipped, and CanExecute is checked with the same parameter that
			// Execute receives.
			if (command != null && command.CanExecute(menuItem.CommandParameter))
			{
				command.Execute(menuItem.CommandParameter);
			}
		}
	}
}
