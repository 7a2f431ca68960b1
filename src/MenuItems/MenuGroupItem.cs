/*
 * Makes a non-focusable MenuItem whose arrow and Tab keys move focus among the items inside the
 * group, with directional navigation kept Local. OnKeyDown maps the key to a traversal direction
 * and moves focus from the currently focused element, swapping Left and Right under RightToLeft
 * flow. Only a successful move marks the event handled, and a resulting Left move also closes an
 * open parent MenuItem submenu. Other keys and failed moves fall through to MenuItem's own
 * handling.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QuareFen.Wpf.Controls.MenuItems
{
	public class MenuGroupItem : System.Windows.Controls.MenuItem
	{
		static MenuGroupItem()
		{
			KeyboardNavigation.DirectionalNavigationProperty.OverrideMetadata(typeof(MenuGroupItem), new FrameworkPropertyMetadata(KeyboardNavigationMode.Local));
			UIElement.FocusableProperty.OverrideMetadata(typeof(MenuGroupItem), new FrameworkPropertyMetadata(false));
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			bool focusMoved = false;
			if (!e.Handled)
			{
				focusMoved = KeyPressed(e.Key);
			}
			if (focusMoved)
			{
				e.Handled = true;
				CloseParentSubMenuIfNeeded(e.Key);
			}
			else
			{
				base.OnKeyDown(e);
			}
		}

		private void CloseParentSubMenuIfNeeded(Key key)
		{
			// The original key is switched again here, matching the direction KeyPressed used.
			key = SwitchKeyIfNecessary(key);
			if (key == Key.Left)
			{
				System.Windows.Controls.MenuItem parentMenuItem = DependencyObjectExtensions.FindParent<System.Windows.Controls.MenuItem>(this, reachParentAncestor: false);
				if (parentMenuItem != null && parentMenuItem.IsSubmenuOpen)
				{
					parentMenuItem.IsSubmenuOpen = false;
				}
			}
		}

		private FocusNavigationDirection KeyToTraversalDirection(Key key)
		{
			// KeyPressed passes only the five listed keys, so the throwing arm is not reached from
			// there.
			return key switch
			{
				Key.Left => FocusNavigationDirection.Left, 
				Key.Up => FocusNavigationDirection.Up, 
				Key.Right => FocusNavigationDirection.Right, 
				Key.Down => FocusNavigationDirection.Down, 
				Key.Tab => (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift ? FocusNavigationDirection.Previous : FocusNavigationDirection.Next, 
				_ => throw new NotSupportedException(), 
			};
		}

		private bool KeyPressed(Key key)
		{
			key = SwitchKeyIfNecessary(key);
			switch (key)
			{
			case Key.Left:
			case Key.Right:
			case Key.Up:
			case Key.Down:
			case Key.Tab:
			{
				FocusNavigationDirection direction = KeyToTraversalDirection(key);
				// Falls back to this group when the focused element is not a UIElement, including
				// when nothing is focused.
				if ((Keyboard.FocusedElement as UIElement ?? this).MoveFocus(new TraversalRequest(direction)))
				{
					return true;
				}
				break;
			}
			}
			return false;
		}

		private Key SwitchKeyIfNecessary(Key key)
		{
			// Under RightToLeft, Right becomes Left: focus moves Left and the parent submenu
			// closes. Left becomes Right.
			if (base.FlowDirection == FlowDirection.RightToLeft)
			{
				switch (key)
				{
				case Key.Left:
					key = Key.Right;
					break;
				default:
					if (key == Key.Right)
					{
						key = Key.Left;
					}
					break;
				}
			}
			return key;
		}
	}
}
