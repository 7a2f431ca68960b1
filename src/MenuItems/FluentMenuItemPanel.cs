/*
 * Hosts menu items in a plain items control outside a Menu, attaching the same behaviors as
 * FluentMenuGroupItem and using mouse capture to close open submenus when the user clicks or moves
 * focus away. Class handlers for lost capture and for mouse-down outside the captured element lead
 * to ForceCloseAll. ForceCloseAll closes each container's submenu, releases capture held by the
 * panel and clears focus left inside it. When a descendant loses capture and nothing else takes
 * it, the panel takes capture back in SubTree mode, so later outside clicks still reach it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media;
using MahApps.Metro.ValueBoxes;
using QuareFen.Wpf.Controls.Behaviors;

namespace QuareFen.Wpf.Controls.MenuItems
{
	public class FluentMenuItemPanel : ItemsControl
	{
		public bool CloseMenuItemParentDropDownButton { get; set; }

		static FluentMenuItemPanel()
		{
			// The panel is not a focus scope, so focus inside it is tracked by the enclosing
			// scope, which OnIsKeyboardFocusWithinChanged and RestorePreviousFocus query.
			FocusManager.IsFocusScopeProperty.OverrideMetadata(typeof(FluentMenuItemPanel), new FrameworkPropertyMetadata(BooleanBoxes.FalseBox));
			InputMethod.IsInputMethodSuspendedProperty.OverrideMetadata(typeof(FluentMenuItemPanel), new FrameworkPropertyMetadata(BooleanBoxes.TrueBox, FrameworkPropertyMetadataOptions.Inherits));
			EventManager.RegisterClassHandler(typeof(FluentMenuItemPanel), Mouse.LostMouseCaptureEvent, new MouseEventHandler(OnLostMouseCapture));
			// handledEventsToo lets the panel see an outside click even when another handler has
			// already marked it handled.
			EventManager.RegisterClassHandler(typeof(FluentMenuItemPanel), Mouse.PreviewMouseDownOutsideCapturedElementEvent, new MouseButtonEventHandler(OnMouseDown), handledEventsToo: true);
		}

		public FluentMenuItemPanel()
		{
			FocusVisualStyle = null;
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

		protected override DependencyObject GetContainerForItemOverride()
		{
			Fluent.MenuItem menuItem = new Fluent.MenuItem();
			// Generated containers get the same behaviors as items added directly.
			AddBehaviorsIfNeeded(menuItem);
			return menuItem;
		}

		protected override bool IsItemItsOwnContainerOverride(object item)
		{
			// Any WPF MenuItem is used as its own container, but only Fluent.MenuItem items get
			// behaviors, through AddChild and OnInitialized.
			return item is System.Windows.Controls.MenuItem;
		}

		protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnIsKeyboardFocusWithinChanged(e);
			// Finds the panel holding the element now focused in the enclosing scope. If focus has
			// left this panel while it holds capture, capture is released. In OnLostMouseCapture
			// the panel is then the source and nothing is captured, so everything closes.
			FluentMenuItemPanel fluentMenuItemPanel = (FocusManager.GetFocusedElement(FocusManager.GetFocusScope(this)) as Visual)?.ParentOfType<FluentMenuItemPanel>();
			if (fluentMenuItemPanel != this && Mouse.Captured == this)
			{
				Mouse.Capture(null);
			}
		}

		private static void OnMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Acts only while this panel holds capture and is the event's original source.
			if (sender is FluentMenuItemPanel fluentMenuItemPanel && Mouse.Captured == fluentMenuItemPanel && e.OriginalSource == fluentMenuItemPanel)
			{
				fluentMenuItemPanel.ForceCloseAll();
			}
		}

		private static void OnLostMouseCapture(object sender, MouseEventArgs e)
		{
			// Nothing to do while the panel itself still holds capture.
			if (!(sender is FluentMenuItemPanel fluentMenuItemPanel) || Mouse.Captured == fluentMenuItemPanel)
			{
				return;
			}
			// The panel lost capture. It closes unless capture moved to one of its own
			// descendants.
			if (e.OriginalSource == fluentMenuItemPanel)
			{
				bool capturedByDescendant = IsDescendant(fluentMenuItemPanel, Mouse.Captured as DependencyObject);
				if (Mouse.Captured == null || !capturedByDescendant)
				{
					fluentMenuItemPanel.ForceCloseAll();
					e.Handled = true;
				}
			}
			else if (IsDescendant(fluentMenuItemPanel, e.OriginalSource as DependencyObject))
			{
				if (Mouse.Captured == null)
				{
					Mouse.Capture(fluentMenuItemPanel, CaptureMode.SubTree);
					e.Handled = true;
				}
			}
			else
			{
				fluentMenuItemPanel.ForceCloseAll();
			}
		}

		private static bool IsDescendant(FluentMenuItemPanel reference, DependencyObject node)
		{
			// A null node compares unequal to the panel and yields false.
			return node?.FindParent<FluentMenuItemPanel>(reachParentAncestor: true) == reference;
		}

		private void ForceCloseAll()
		{
			CloseAll();
		}

		private void ReleaseCaptureAndRestoreFocus()
		{
			if (Mouse.Captured == this)
			{
				Mouse.Capture(null);
			}
			RestorePreviousFocus();
		}

		private void CloseAll()
		{
			// Submenus are closed before capture is released and focus is cleared.
			CloseSubmenus();
			ReleaseCaptureAndRestoreFocus();
		}

		private void CloseSubmenus()
		{
			foreach (object item in Items)
			{
				if (ItemContainerGenerator.ContainerFromItem(item) is System.Windows.Controls.MenuItem menuItem)
				{
					menuItem.IsSubmenuOpen = false;
				}
			}
		}

		private void RestorePreviousFocus()
		{
			// Clears keyboard focus only when it is inside this panel.
			if (IsKeyboardFocusWithin)
			{
				Keyboard.Focus(null);
				FocusManager.SetFocusedElement(this, null);
			}
			DependencyObject parent = Parent;
			if (parent == null)
			{
				return;
			}
			DependencyObject focusScope = FocusManager.GetFocusScope(parent);
			if (focusScope == null)
			{
				return;
			}
			// A focused element that is not a MenuItem becomes null here, and
			// ElementIsWithin(null) returns false, so the scope is left untouched.
			System.Windows.Controls.MenuItem element = FocusManager.GetFocusedElement(focusScope) as System.Windows.Controls.MenuItem;
			if (ElementIsWithin(element))
			{
				FocusManager.SetFocusedElement(focusScope, null);
			}
		}

		private bool ElementIsWithin(IInputElement element)
		{
			if (element == this)
			{
				return true;
			}
			DependencyObject parent;
			// Climbs from a menu item through its logical parent, or through the generating
			// ItemsControl for generated containers, and stops at the first parent that is not a
			// MenuItem. For example, a submenu item goes to its parent MenuItem and then to this
			// panel, which returns true.
			for (System.Windows.Controls.MenuItem menuItem = element as System.Windows.Controls.MenuItem; menuItem != null; menuItem = parent as System.Windows.Controls.MenuItem)
			{
				parent = menuItem.Parent;
				if (parent == null)
				{
					parent = ItemsControlFromItemContainer(menuItem);
				}
				if (parent == this)
				{
					return true;
				}
			}
			return false;
		}

		private void AddBehaviorsIfNeeded(Fluent.MenuItem menuItem)
		{
			BehaviorCollection behaviors = Interaction.GetBehaviors(menuItem);
			if (!behaviors.OfType<OpenSubMenuItemBehavior>().Any())
			{
				behaviors.Add(new OpenSubMenuItemBehavior());
				if (CloseMenuItemParentDropDownButton)
				{
					behaviors.Add(new CloseMenuItemParentDropDownButtonBehavior());
				}
			}
		}
	}
}
