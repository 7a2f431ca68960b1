/*
 * Provides a bool IsChecked attached property, default false and without a change callback, so it
 * only stores a checked flag on any element for styles or bindings to read.
 */
using System.Windows;

namespace QuareFen.Wpf.Controls.Behaviors
{
	public static class CheckedButtonBehavior
	{
		public static readonly DependencyProperty IsCheckedProperty =
			DependencyProperty.RegisterAttached("IsChecked", typeof(bool), typeof(CheckedButtonBehavior), new PropertyMetadata(false));

		public static bool GetIsChecked(DependencyObject obj)
		{
			return (bool)obj.GetValue(IsCheckedProperty);
		}

		public static void SetIsChecked(DependencyObject obj, bool value)
		{
			obj.SetValue(IsCheckedProperty, value);
		}
	}
}
