/*
 * When enabled on an MSSplitButton, waits for its Loaded event and then makes the button
 * non-focusable unless it sits inside a ContextMenu; other element types are ignored.
 */
using System.Windows;
using System.Windows.Controls;

namespace QuareFen.Wpf.Controls.Behaviors
{
	public class ColorPickerSplitButtonFocusBehavior
	{
		public static readonly DependencyProperty CustomFocusIsEnabledProperty =
			DependencyProperty.RegisterAttached(
				"CustomFocusIsEnabled",
				typeof(bool),
				typeof(ColorPickerSplitButtonFocusBehavior),
				new PropertyMetadata(false, OnCustomFocusIsEnabledChanged));

		public static bool GetCustomFocusIsEnabled(DependencyObject obj)
		{
			return (bool)obj.GetValue(CustomFocusIsEnabledProperty);
		}

		public static void SetCustomFocusIsEnabled(DependencyObject obj, bool value)
		{
			obj.SetValue(CustomFocusIsEnabledProperty, value);
		}

		private static void OnCustomFocusIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is MSSplitButton split)
			{
				if ((bool)e.NewValue)
				{
					split.Loaded += Split_Loaded;
				}
				else
				{
					split.Loaded -= Split_Loaded;
				}
			}
		}

		private static void Split_Loaded(object sender, RoutedEventArgs e)
		{
			if (sender is MSSplitButton split)
			{
				// Detaches at once, so the check runs on the first load only, even if the button
				// is unloaded and loaded again.
				split.Loaded -= Split_Loaded;

				if (split.FindParent<ContextMenu>() == null)
				{
					split.Focusable = false;
				}
			}
		}
	}
}
