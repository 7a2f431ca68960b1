/*
 * Reads the non-public Value of a WPF internal generic wrapper closed over the internal PopupRoot
 * type, through reflection. Each Value access builds a new PopupRootWrapper around the result.
 */
using System;
using System.Collections.Specialized;
using System.Reflection;
using System.Windows.Controls.Primitives;

namespace QuareFen.Wpf.Controls.Popups.Wrappers
{
	internal class PopupRootSecurityCriticalDataForSetWrapper
	{
		private static readonly PropertyInfo ValuePropertyInfo;

		private readonly object instance;

		public PopupRootSecurityCriticalDataForSetWrapper(object instance)
		{
			this.instance = instance;
		}

		public PopupRootWrapper Value => new PopupRootWrapper(ValuePropertyInfo.GetValue(instance));

		static PopupRootSecurityCriticalDataForSetWrapper()
		{
			Type wrapperType = typeof(CollectionChangedEventManager).Assembly.GetType("MS.Internal.SecurityCriticalDataForSet`1");
			// The generic wrapper type comes from CollectionChangedEventManager's assembly, while
			// PopupRoot is looked up in Popup's assembly.
			Type popupRootType = typeof(Popup).Assembly.GetType("System.Windows.Controls.Primitives.PopupRoot");
			ValuePropertyInfo = wrapperType.MakeGenericType(popupRootType).GetProperty("Value", BindingFlags.Instance | BindingFlags.NonPublic);
		}
	}
}
