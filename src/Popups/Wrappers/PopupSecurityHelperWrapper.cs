/*
 * Wraps an instance of Popup's private nested PopupSecurityHelper type, calling its non-public
 * members through reflection handles resolved once in the static constructor. Window reads the
 * private _window field and unwraps the HwndSource through
 * HwndSourceSecurityCriticalDataClassWrapper, giving null when the field is empty. Handle and
 * IsWindowAlive build on Window. GetTransformToDevice and ClientToScreen invoke the helper's
 * methods directly and unbox their results.
 */
using System;
using System.Reflection;
using System.Security;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;

namespace QuareFen.Wpf.Controls.Popups.Wrappers
{
	internal class PopupSecurityHelperWrapper
	{
		private static readonly MethodInfo getTransformToDeviceMethodInfo;

		private static readonly MethodInfo getClientToScreenMethodInfo;

		private static readonly FieldInfo windowFieldInfo;

		private static readonly PropertyInfo isChildPopupPropertyInfo;

		private readonly object instance;

		public HwndSource Window
		{
			get
			{
				HwndSource result = null;
				object value = windowFieldInfo.GetValue(instance);
				if (value != null)
				{
					result = new HwndSourceSecurityCriticalDataClassWrapper(value).Value;
				}
				return result;
			}
		}

		public bool IsChildPopup => (bool)isChildPopupPropertyInfo.GetValue(instance);

		/// <summary>
		/// Zero when there is no window.
		/// </summary>
		public nint Handle => Window?.Handle ?? IntPtr.Zero;

		public PopupSecurityHelperWrapper(object instance)
		{
			this.instance = instance;
		}

		[SecurityCritical]
		[SecuritySafeCritical]
		public bool IsWindowAlive()
		{
			// Comparing with false makes a missing window give false, so the result is true only
			// for an existing, undisposed window.
			return Window?.IsDisposed == false;
		}

		public Matrix GetTransformToDevice()
		{
			return (Matrix)getTransformToDeviceMethodInfo.Invoke(instance, null);
		}

		public Point ClientToScreen(Visual rootVisual, Point clientPoint)
		{
			// The argument array must match the (Visual, Point) overload chosen in the static
			// constructor.
			return (Point)getClientToScreenMethodInfo.Invoke(instance, new object[2] { rootVisual, clientPoint });
		}

		static PopupSecurityHelperWrapper()
		{
			getTransformToDeviceMethodInfo = typeof(Popup).GetTypeInfo().GetDeclaredNestedType("PopupSecurityHelper").GetMethod("GetTransformToDevice", BindingFlags.Instance | BindingFlags.NonPublic);
			// Passing explicit parameter types selects that specific ClientToScreen overload.
			getClientToScreenMethodInfo = typeof(Popup).GetTypeInfo().GetDeclaredNestedType("PopupSecurityHelper").GetMethod("ClientToScreen", BindingFlags.Instance | BindingFlags.NonPublic, null, new System.Type[2]
			{
				typeof(Visual),
				typeof(Point)
			}, null);
			windowFieldInfo = typeof(Popup).GetTypeInfo().GetDeclaredNestedType("PopupSecurityHelper")
				.GetField("_window", BindingFlags.Instance | BindingFlags.NonPublic);
			isChildPopupPropertyInfo = typeof(Popup).GetTypeInfo().GetDeclaredNestedType("PopupSecurityHelper")
				.GetProperty("IsChildPopup", BindingFlags.Instance | BindingFlags.NonPublic);
		}
	}
}
