/*
 * Attached string naming a boolean property of the element; while the name is non-blank, any key
 * press made with either Alt key held sets that property to false by reflection.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QuareFen.Wpf.Controls.Behaviors
{
	public static class ClosePopupOnAltDownBehavior
	{
		public static readonly DependencyProperty ClosablePropertyProperty =
			DependencyProperty.RegisterAttached("ClosableProperty", typeof(string), typeof(ClosePopupOnAltDownBehavior), new PropertyMetadata(string.Empty, OnClosablePropertyChanged));

		public static string GetClosableProperty(DependencyObject obj)
		{
			return (string)obj.GetValue(ClosablePropertyProperty);
		}

		public static void SetClosableProperty(DependencyObject obj, string value)
		{
			obj.SetValue(ClosablePropertyProperty, value);
		}

		private static void OnClosablePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var closableProperty = (string)e.NewValue;

			// Null, empty or whitespace names detach the handler; the default is empty, so nothing
			// is hooked until a name is set.
			if (string.IsNullOrWhiteSpace(closableProperty))
			{
				((UIElement)d).PreviewKeyDown -= AltKeyBehavior_PreviewKeyDown;
				return;
			}

			((UIElement)d).PreviewKeyDown += AltKeyBehavior_PreviewKeyDown;
		}

		private static void AltKeyBehavior_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
			{
				try
				{
					// If the name matches no public property, GetProperty returns null and this
					// call throws, as does SetValue on a non-bool property; the catch swallows
					// both.
					sender.GetType().GetProperty(GetClosableProperty((DependencyObject)sender)).SetValue(sender, false);
				}
				catch
				{
					// Ensure it doesn't fail
				}
			}
		}
	}
}
