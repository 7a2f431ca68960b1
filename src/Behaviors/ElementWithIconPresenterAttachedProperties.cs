/*
 * Defines two Size attached properties, a small and a large icon size, with no change callbacks,
 * so they only carry values for templates or bindings to read.
 */
using System.Windows;

namespace QuareFen.Wpf.Controls.Behaviors
{
	public class ElementWithIconPresenterAttachedProperties
	{
		/// <summary>
		/// Unset elements read 20 by 20, in device-independent units.
		/// </summary>
		public static readonly DependencyProperty SmallIconSizeProperty =
			DependencyProperty.RegisterAttached("SmallIconSize", typeof(Size), typeof(ElementWithIconPresenterAttachedProperties), new PropertyMetadata(new Size(20, 20)));

		/// <summary>
		/// Unset elements read 36 by 36.
		/// </summary>
		public static readonly DependencyProperty LargeIconSizeProperty =
			DependencyProperty.RegisterAttached("LargeIconSize", typeof(Size), typeof(ElementWithIconPresenterAttachedProperties), new PropertyMetadata(new Size(36, 36)));

		public static Size GetLargeIconSize(DependencyObject obj)
		{
			return (Size)obj.GetValue(LargeIconSizeProperty);
		}

		public static void SetLargeIconSize(DependencyObject obj, Size value)
		{
			obj.SetValue(LargeIconSizeProperty, value);
		}

		public static Size GetSmallIconSize(DependencyObject obj)
		{
			return (Size)obj.GetValue(SmallIconSizeProperty);
		}

		public static void SetSmallIconSize(DependencyObject obj, Size value)
		{
			obj.SetValue(SmallIconSizeProperty, value);
		}
	}
}
