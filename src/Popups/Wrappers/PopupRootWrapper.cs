/*
 * Exposes members of WPF's internal PopupRoot through reflection handles resolved once in the
 * static constructor. These are AnimationOffset, a read-write Child, and a measure invalidation
 * that targets the root's private adorner decorator. The decorator is read once at construction
 * and cached. With a null instance it stays null, and InvalidateMeasure does nothing.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Documents;

namespace QuareFen.Wpf.Controls.Popups.Wrappers
{
	internal class PopupRootWrapper
	{
		private static readonly PropertyInfo AnimationOffsetPropertyInfo;

		private static readonly PropertyInfo ChildPropertyInfo;

		private static readonly FieldInfo _adornerDecoratorFieldInfo;

		/// <summary>
		/// Kept internal and static so other types in the assembly can reuse the resolved PopupRoot
		/// type.
		/// </summary>
		internal static Type PopupRootType;

		private readonly object instance;

		private AdornerDecorator _adornerDecorator;

		public Vector AnimationOffset => (Vector)AnimationOffsetPropertyInfo.GetValue(instance);

		public UIElement Child
		{
			get
			{
				return (UIElement)ChildPropertyInfo.GetValue(instance);
			}
			set
			{
				ChildPropertyInfo.SetValue(instance, value);
			}
		}

		public PopupRootWrapper(object instance)
		{
			this.instance = instance;
			if (instance != null)
			{
				_adornerDecorator = (AdornerDecorator)_adornerDecoratorFieldInfo.GetValue(instance);
			}
		}

		/// <summary>
		/// Yields null when the wrapped object is null or not a FrameworkElement.
		/// </summary>
		public static implicit operator FrameworkElement(PopupRootWrapper popupRootWrapper)
		{
			return popupRootWrapper.instance as FrameworkElement;
		}

		public void InvalidateMeasure()
		{
			_adornerDecorator?.InvalidateMeasure();
		}

		static PopupRootWrapper()
		{
			PopupRootType = typeof(System.Windows.Controls.Primitives.Popup).Assembly.GetType("System.Windows.Controls.Primitives.PopupRoot");
			AnimationOffsetPropertyInfo = PopupRootType.GetProperty("AnimationOffset", BindingFlags.Instance | BindingFlags.NonPublic);
			ChildPropertyInfo = PopupRootType.GetProperty("Child", BindingFlags.Instance | BindingFlags.NonPublic);
			_adornerDecoratorFieldInfo = PopupRootType.GetField("_adornerDecorator", BindingFlags.Instance | BindingFlags.NonPublic);
		}
	}
}
