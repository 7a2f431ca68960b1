/*
 * Reads the non-public Value property of a WPF internal generic wrapper closed over HwndSource,
 * through reflection. The PropertyInfo is resolved once, from the assembly that defines
 * CollectionChangedEventManager. Value returns null when the stored object is not an HwndSource.
 */
using System;
using System.Reflection;
using System.Windows.Interop;

namespace QuareFen.Wpf.Controls.Popups.Wrappers
{
	internal class HwndSourceSecurityCriticalDataClassWrapper
	{
		private static readonly PropertyInfo ValuePropertyInfo;

		private readonly object instance;

		public HwndSourceSecurityCriticalDataClassWrapper(object instance)
		{
			this.instance = instance;
		}

		public HwndSource Value => ValuePropertyInfo.GetValue(instance) as HwndSource;

		static HwndSourceSecurityCriticalDataClassWrapper()
		{
			Type wrapperType = typeof(System.Collections.Specialized.CollectionChangedEventManager).Assembly.GetType("MS.Internal.SecurityCriticalDataClass`1");
			ValuePropertyInfo = wrapperType.MakeGenericType(typeof(HwndSource)).GetProperty("Value", BindingFlags.Instance | BindingFlags.NonPublic);
		}
	}
}
