using System;
using System.Windows;
using System.Windows.Media;

namespace QuareFen.Wpf.Windows.FrameworkFork
{
    public static class PointUtil
    {
        public static RECT FromRect(Rect rect)
        {
            return new RECT(
                DoubleUtil.DoubleToInt(rect.Left),
                DoubleUtil.DoubleToInt(rect.Top),
                DoubleUtil.DoubleToInt(rect.Right),
                DoubleUtil.DoubleToInt(rect.Bottom));
        }

        public static Rect ToRect(RECT rect)
        {
            return new Rect(rect.Left, rect.Top, rect.Right - rect.Left, rect.Bottom - rect.Top);
        }

        /// <summary>
        /// The visual's own render transform followed by its offset within its parent.
        /// </summary>
        public static Matrix GetVisualTransform(Visual visual)
        {
            Matrix matrix = VisualTreeHelper.GetTransform(visual)?.Value ?? Matrix.Identity;
            Vector offset = VisualTreeHelper.GetOffset(visual);
            matrix.Translate(offset.X, offset.Y);
            return matrix;
        }
    }

    public static class DoubleUtil
    {
        /// <summary>
        /// Rounds to the nearest int, halves away from zero.
        /// </summary>
        public static int DoubleToInt(double value)
        {
            return (int)Math.Round(value, MidpointRounding.AwayFromZero);
        }
    }
}
