/*
 * Reads and writes the public fields X, Y, ChildSize and MouseRect of Popup's private nested
 * PositionInfo type. It uses FieldInfo handles resolved once in the static constructor. A wrapper
 * either wraps an existing instance or creates a fresh one through Activator, and Instance exposes
 * the underlying object. Setters write straight into that object, so every wrapper sharing it sees
 * the change.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace QuareFen.Wpf.Controls.Popups.Wrappers
{
	internal class PositionInfo
	{
		private static readonly Type positionInfoType;

		private readonly static FieldInfo xFieldInfo;

		private readonly static FieldInfo yFieldInfo;

		private readonly static FieldInfo childSizeFieldInfo;

		private readonly static FieldInfo mouseRectFieldInfo;

		private readonly object instance;

		public int X
		{
			get
			{
				// The unboxing cast needs the field to hold exactly an int; any other type throws
				// InvalidCastException.
				return (int)xFieldInfo.GetValue(instance);
			}
			set
			{
				xFieldInfo.SetValue(instance, value);
			}
		}

		public int Y
		{
			get
			{
				return (int)yFieldInfo.GetValue(instance);
			}
			set
			{
				yFieldInfo.SetValue(instance, value);
			}
		}

		public Size ChildSize
		{
			get
			{
				return (Size)childSizeFieldInfo.GetValue(instance);
			}
			set
			{
				childSizeFieldInfo.SetValue(instance, value);
			}
		}

		public Rect MouseRect
		{
			get
			{
				return (Rect)mouseRectFieldInfo.GetValue(instance);
			}
			set
			{
				mouseRectFieldInfo.SetValue(instance, value);
			}
		}

		public object Instance => instance;

		public PositionInfo(object instance)
		{
			this.instance = instance;
		}

		public PositionInfo()
		{
			// Creates a new default PositionInfo through its parameterless constructor.
			instance = Activator.CreateInstance(positionInfoType);
		}

		static PositionInfo()
		{
			positionInfoType = typeof(Popup).GetTypeInfo().GetDeclaredNestedType("PositionInfo");
			xFieldInfo = positionInfoType.GetField("X", BindingFlags.Instance | BindingFlags.Public);
			yFieldInfo = positionInfoType.GetField("Y", BindingFlags.Instance | BindingFlags.Public);
			childSizeFieldInfo = positionInfoType.GetField("ChildSize", BindingFlags.Instance | BindingFlags.Public);
			mouseRectFieldInfo = positionInfoType.GetField("MouseRect", BindingFlags.Instance | BindingFlags.Public);
		}
	}
}
