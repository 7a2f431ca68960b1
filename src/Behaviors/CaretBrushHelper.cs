/*
 * Attached property that copies a brush onto the CaretBrush of a TextBox or PasswordBox whenever
 * the value changes; on other elements it is stored but has no effect.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace QuareFen.Wpf.Controls.Behaviors
{
	public static class CaretBrushHelper
	{
		public static readonly DependencyProperty CaretBrushProperty =
			DependencyProperty.RegisterAttached("CaretBrush", typeof(Brush), typeof(CaretBrushHelper), new PropertyMetadata(OnCaretBrushChanged));

		public static Brush GetCaretBrush(DependencyObject obj)
		{
			return (Brush)obj.GetValue(CaretBrushProperty);
		}

		public static void SetCaretBrush(DependencyObject obj, Brush value)
		{
			obj.SetValue(CaretBrushProperty, value);
		}

		private static void OnCaretBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// The callback runs only on a change, so clearing the value pushes null to the
			// control.
			if (d is TextBox)
			{
				(d as TextBox).CaretBrush = GetCaretBrush(d);
			}
			else if (d is PasswordBox)
			{
				(d as PasswordBox).CaretBrush = GetCaretBrush(d);
			}
		}
	}
}
