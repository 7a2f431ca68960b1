/*
 * When enabled, the element listens for Click from any button inside it and answers each click by
 * raising a synthetic left-button MouseUp on itself, which then bubbles to its ancestors.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

namespace QuareFen.Wpf.Controls.Behaviors
{
	public class CloseMenuItemOnButtonClickBehavior
	{
		public static readonly DependencyProperty IsEnabledProperty =
			DependencyProperty.RegisterAttached(
				"IsEnabled",
				typeof(bool),
				typeof(CloseMenuItemOnButtonClickBehavior),
				new PropertyMetadata(false, OnIsEnabledChanged));

		public static bool GetIsEnabled(DependencyObject obj)
		{
			return (bool)obj.GetValue(IsEnabledProperty);
		}

		public static void SetIsEnabled(DependencyObject obj, bool value)
		{
			obj.SetValue(IsEnabledProperty, value);
		}

		private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is FrameworkElement element)
			{
				if ((bool)e.NewValue)
				{
					// The final true also delivers clicks already marked handled by an inner
					// button or another handler.
					element.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(RaiseMouseUpEvent), true);
				}
				else
				{
					element.RemoveHandler(ButtonBase.ClickEvent, new RoutedEventHandler(RaiseMouseUpEvent));
				}
			}
		}

		private static void RaiseMouseUpEvent(object sender, RoutedEventArgs e)
		{
			// Clicks from a RepeatButton are skipped, since it raises Click repeatedly while held.
			if (sender is FrameworkElement frameworkElement && !(e.OriginalSource is RepeatButton))
			{
				frameworkElement.RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left)
				{
					RoutedEvent = Mouse.MouseUpEvent,
					Source = frameworkElement
				});
			}
		}
	}
}
