/*
 * When IsEnabled is set to true on a UIElement, each mouse press on it, caught in the tunnelling
 * preview phase, raises Fluent's dismiss-popup event from that element with mode Always; setting
 * it back to false detaches the handler.
 */
using System.Windows;
using System.Windows.Input;
using Fluent;

namespace QuareFen.Wpf.Controls.Behaviors
{
	public class CloseDropDownButtonOnMouseDownBehavior
	{
		public static readonly DependencyProperty IsEnabledProperty =
			DependencyProperty.RegisterAttached(
				"IsEnabled",
				typeof(bool),
				typeof(CloseDropDownButtonOnMouseDownBehavior),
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
			// The callback fires only when the value actually changes, so repeated true
			// assignments cannot add the handler twice.
			if (d is UIElement element && e.NewValue is bool isEnabled && isEnabled)
			{
				element.PreviewMouseDown += Element_PreviewMouseDown;
			}
			else if (d is UIElement otherElement)
			{
				otherElement.PreviewMouseDown -= Element_PreviewMouseDown;
			}
		}

		private static void Element_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Raise DismissPopupEvent
			PopupService.RaiseDismissPopupEvent(sender, DismissPopupMode.Always, DismissPopupReason.Undefined);
		}
	}
}
