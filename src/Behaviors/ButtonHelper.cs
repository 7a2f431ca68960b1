/*
 * Declares five attached properties for styling buttons: a corner radius, an image source, an
 * icon-only flag, a no-states flag and a disabled opacity. None has a change callback, so setting
 * one only stores the value on the element, where styles, templates or bindings can read it
 * through the Get and Set pairs below.
 */
using System.Windows;
using System.Windows.Media;

namespace QuareFen.Wpf.Controls.Behaviors
{
	public static class ButtonHelper
	{
		/// <summary>
		/// Defaults to a CornerRadius with all four corners at zero, that is, square corners.
		/// </summary>
		public static readonly DependencyProperty BorderCornerRadiusProperty =
			DependencyProperty.RegisterAttached("BorderCornerRadius", typeof(CornerRadius), typeof(ButtonHelper), new PropertyMetadata(new CornerRadius()));

		/// <summary>
		/// Registered without metadata, so reading it on an element where it was never set returns
		/// null.
		/// </summary>
		public static readonly DependencyProperty ImageSourceProperty =
			DependencyProperty.RegisterAttached("ImageSource", typeof(ImageSource), typeof(ButtonHelper));

		/// <summary>
		/// Also registered without metadata, so an unset element reads false, the default for bool.
		/// </summary>
		public static readonly DependencyProperty IconOnlyProperty =
			DependencyProperty.RegisterAttached("IconOnly", typeof(bool), typeof(ButtonHelper));

		public static readonly DependencyProperty NoStatesProperty =
			DependencyProperty.RegisterAttached("NoStates", typeof(bool), typeof(ButtonHelper), new PropertyMetadata(false));

		/// <summary>
		/// Unset elements read 0.5; the property type is double, so the cast in the getter always
		/// succeeds.
		/// </summary>
		public static readonly DependencyProperty DisabledOpacityProperty =
			DependencyProperty.RegisterAttached("DisabledOpacity", typeof(double), typeof(ButtonHelper), new PropertyMetadata(0.5));

		public static double GetDisabledOpacity(DependencyObject obj)
		{
			return (double)obj.GetValue(DisabledOpacityProperty);
		}

		public static void SetDisabledOpacity(DependencyObject obj, double value)
		{
			obj.SetValue(DisabledOpacityProperty, value);
		}

		public static bool GetNoStates(DependencyObject obj)
		{
			return (bool)obj.GetValue(NoStatesProperty);
		}

		public static void SetNoStates(DependencyObject obj, bool value)
		{
			obj.SetValue(NoStatesProperty, value);
		}

		public static ImageSource GetImageSource(DependencyObject obj)
		{
			return (ImageSource)obj.GetValue(ImageSourceProperty);
		}

		public static void SetImageSource(DependencyObject obj, ImageSource value)
		{
			obj.SetValue(ImageSourceProperty, value);
		}

		public static CornerRadius GetBorderCornerRadius(DependencyObject obj)
		{
			return (CornerRadius)obj.GetValue(BorderCornerRadiusProperty);
		}

		public static void SetBorderCornerRadius(DependencyObject obj, CornerRadius value)
		{
			obj.SetValue(BorderCornerRadiusProperty, value);
		}

		public static bool GetIconOnly(DependencyObject obj)
		{
			return (bool)obj.GetValue(IconOnlyProperty);
		}

		public static void SetIconOnly(DependencyObject obj, bool value)
		{
			obj.SetValue(IconOnlyProperty, value);
		}
	}
}
