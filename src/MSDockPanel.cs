namespace QuareFen.Wpf.Controls
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    ///     Defines an area in which you can arrange child elements either horizontally or vertically, relative to each other.
    /// </summary>
    [DefaultProperty(nameof(LastChildFill))]
    public class MSDockPanel : Panel
    {
        /// <summary>
        ///     Identifies the <see cref="DockProperty" /> dependency property. The value of this member is the dependency property
        ///     descriptor that represents the Dock property.
        /// </summary>
        public static readonly DependencyProperty DockProperty = DependencyProperty.RegisterAttached(nameof(Dock),
            typeof(Dock), typeof(MSDockPanel), new PropertyMetadata(Dock.Left, OnDockPropertyChanged));

        /// <summary>
        ///     Identifies the LastChildFill dependency property.
        /// </summary>
        public static readonly DependencyProperty LastChildFillProperty =
            DependencyProperty.Register(nameof(LastChildFill), typeof(bool), typeof(MSDockPanel),
                new PropertyMetadata(true, OnLastChildFillChanged));

        /// <summary>
        ///     Initializes a new instance of the <see cref="MSDockPanel" /> class.
        /// </summary>
        public MSDockPanel()
        {
        }

        public bool LastChildFill
        {
            get => (bool) GetValue(LastChildFillProperty);
            set => SetValue(LastChildFillProperty, value);
        }

        /// <summary>
        ///     Returns the edge of the <see cref="MSDockPanel" /> that a child element is aligned to.
        /// </summary>
        /// <param name="obj">
        ///     The <see cref="DependencyObject" /> on the <see cref="MSDockPanel" /> that the child element is
        ///     aligned to.
        /// </param>
        /// <returns>
        ///     A <see cref="Dock" /> enumeration value that indicates the edge of the parent <see cref="MSDockPanel" />
        ///     that the child element is aligned to.The default value is <see cref="Dock.Left" />.
        /// </returns>
        public static Dock GetDock(DependencyObject obj)
        {
            return (Dock) obj.GetValue(DockProperty);
        }

        /// <summary>
        ///     Sets the edge of the parent <see cref="MSDockPanel" /> that a child element is aligned to when the child is
        ///     arranged by the <see cref="MSDockPanel.ArrangeOverride(Size)" /> method of a <see cref="MSDockPanel" />.
        /// </summary>
        /// <param name="obj">
        ///     The <see cref="DependencyObject" /> on the <see cref="MSDockPanel" /> that the child element is
        ///     aligned to.
        /// </param>
        /// <param name="value">The <see cref="Dock" /> value to set the edge alignment of the child element to.</param>
        public static void SetDock(DependencyObject obj, Dock value)
        {
            obj.SetValue(DockProperty, value);
        }

        /// <summary>
        ///     When overridden in a derived class, measures the size in layout required for child elements and determines a size
        ///     for the <see cref="T:System.Windows.FrameworkElement" />-derived class.
        /// </summary>
        /// <param name="availableSize">
        ///     The available size that the parent <see cref="MSDockPanel" /> can give to the child. Infinity can
        ///     be specified as a value to indicate that the <see cref="MSDockPanel" /> will size to whatever content is available.
        /// </param>
        /// <returns>The size that the <see cref="MSDockPanel" /> determines it needs during layout, based on its calculations of child object allocated sizes.</returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            // Each child is measured against whatever space the children before it leave over, so
            // the order of the children determines the layout.
            var childrenCount = InternalChildren.Count;
            var layoutSlotSize = availableSize;
            var width = 0.0;
            var height = 0.0;
            var usedWidth = 0.0;
            var usedHeight = 0.0;

            for (var i = 0; i < childrenCount; ++i)
            {
                var child = InternalChildren[i];
                // Every child is measured, collapsed ones included. A collapsed child reports zero
                // desired size, so it takes no space.
                child.Measure(layoutSlotSize);

                var childDesiredSize = child.DesiredSize;

                switch (GetDock(child))
                {
                    case Dock.Left:
                    case Dock.Right:
                    {
                        // The slot is clamped at zero so that an oversized child never passes a
                        // negative size to the children after it.
                        layoutSlotSize.Width = Math.Max(0.0, layoutSlotSize.Width - childDesiredSize.Width);
                        width += childDesiredSize.Width;
                        // A side-docked child spans the height left below the top and bottom
                        // children, so its height is added to usedHeight. Example: usedHeight 30
                        // and a child 50 tall give height 80.
                        height = Math.Max(height, usedHeight + childDesiredSize.Height);
                        break;
                    }

                    case Dock.Top:
                    case Dock.Bottom:
                    {
                        layoutSlotSize.Height = Math.Max(0.0, layoutSlotSize.Height - childDesiredSize.Height);
                        usedHeight += childDesiredSize.Height;
                        // A top or bottom child spans the width left after the side children
                        // docked before it.
                        usedWidth = Math.Max(usedWidth, width + childDesiredSize.Width);
                        break;
                    }
                }
            }

            // An empty panel falls back to the base measure, which ignores the zero totals.
            if (childrenCount == 0)
            {
                return base.MeasureOverride(availableSize);
            }

            // The result is clamped to Min/Max on each axis. If Min exceeds Max, Clamp returns Min
            // because the max comparison runs first.
            usedHeight = Math.Max(usedHeight, height);
            usedHeight = MathUtilities.Clamp(usedHeight, MinHeight, MaxHeight);

            width = Math.Max(width, usedWidth);
            width = MathUtilities.Clamp(width, MinWidth, MaxWidth);

            return new Size(width, usedHeight);
        }

        /// <summary>
        ///     When overridden in a derived class, positions child elements and determines a size for a
        ///     <see cref="T:System.Windows.FrameworkElement" />-derived class.
        /// </summary>
        /// <param name="finalSize">
        ///     The final area within the parent <see cref="MSDockPanel" /> that this object should use to arrange
        ///     itself and its child objects.
        /// </param>
        /// <returns>The actual size that is used after the element is arranged in layout.</returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            var childrenCount = InternalChildren.Count;
            // The fill target is the last child that is not collapsed, so a trailing collapsed
            // child does not stop the visible one before it from filling.
            var lastChild = InternalChildren.OfType<UIElement>().LastOrDefault(e => e.Visibility != Visibility.Collapsed);
            // Without fill, or when every child is collapsed, the last index is used, but the fill
            // branch below also checks LastChildFill.
            var lastChildIndex = childrenCount - 1;

            if (LastChildFill && lastChild != null)
            {
                lastChildIndex = InternalChildren.IndexOf(lastChild);
            }

            var layoutSlotSize = finalSize;
            var accumulatedLeft = 0.0;
            var accumulatedTop = 0.0;
            // Right and Bottom children grow inward from these far edges, while Left and Top
            // children grow from the accumulated near edges.
            var remainingHeight = layoutSlotSize.Height;
            var remainingWidth = layoutSlotSize.Width;

            var x = 0.0;
            var y = 0.0;
            var width = layoutSlotSize.Width;
            var height = layoutSlotSize.Height;

            for (var i = 0; i < childrenCount; ++i)
            {
                var child = InternalChildren[i];
                var childDesiredSize = child.DesiredSize;

                // The fill child takes the whole remaining slot at the current near corner and
                // ignores its Dock value.
                if (i == lastChildIndex && LastChildFill)
                {
                    x = accumulatedLeft;
                    y = accumulatedTop;
                    width = layoutSlotSize.Width;
                    height = layoutSlotSize.Height;
                }
                else
                {
                    switch (GetDock(child))
                    {
                        case Dock.Left:
                        {
                            x = accumulatedLeft;
                            y = accumulatedTop;
                            width = childDesiredSize.Width;
                            height = layoutSlotSize.Height;
                            accumulatedLeft += width;
                            layoutSlotSize.Width = Math.Max(0.0, layoutSlotSize.Width - width);
                            break;
                        }

                        case Dock.Top:
                        {
                            x = accumulatedLeft;
                            y = accumulatedTop;
                            width = layoutSlotSize.Width;
                            height = childDesiredSize.Height;
                            accumulatedTop += height;
                            layoutSlotSize.Height = Math.Max(0.0, layoutSlotSize.Height - height);
                            break;
                        }

                        case Dock.Right:
                        {
                            // Example: finalSize width 500 with two right-docked children of 100
                            // gives x values of 400 and then 300.
                            x = Math.Max(0.0, remainingWidth - childDesiredSize.Width);
                            y = accumulatedTop;
                            width = childDesiredSize.Width;
                            height = layoutSlotSize.Height;
                            remainingWidth = Math.Max(0.0, remainingWidth - width);
                            layoutSlotSize.Width = Math.Max(0.0, layoutSlotSize.Width - width);
                            break;
                        }

                        case Dock.Bottom:
                        {
                            x = accumulatedLeft;
                            // Bottom-docked children stack upward from the bottom edge in the same
                            // way as right-docked ones.
                            y = Math.Max(0.0, remainingHeight - childDesiredSize.Height);
                            width = layoutSlotSize.Width;
                            height = childDesiredSize.Height;
                            remainingHeight = Math.Max(0.0, remainingHeight - height);
                            layoutSlotSize.Height = Math.Max(0.0, layoutSlotSize.Height - height);
                            break;
                        }
                    }
                }

                var rect = new Rect(x, y, width, height);
                child.Arrange(rect);
            }

            // With no children the loop did nothing, so the base arrange result is returned.
            if (childrenCount == 0)
            {
                return base.ArrangeOverride(finalSize);
            }

            return finalSize;
        }

        /// <summary>
        /// Changing which child fills only affects arrangement, because the measured sizes do not
        /// depend on LastChildFill.
        /// </summary>
        private static void OnLastChildFillChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MSDockPanel dockPanel)
            {
                dockPanel.InvalidateArrange();
            }
        }

        /// <summary>
        /// Dock is attached to a child, so the change invalidates the parent's measure. A child
        /// without a visual parent is ignored.
        /// </summary>
        private static void OnDockPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (VisualTreeHelper.GetParent(d) is UIElement parent)
            {
                parent.InvalidateMeasure();
            }
        }

        private static class MathUtilities
        {
            static MathUtilities()
            {
                // The distance below which AreClose treats two points as the same.
                PointDifferenceThreshold = 5;
            }

            internal static double PointDifferenceThreshold { get; set; }

            /// <summary>
            ///     Gets the bounded value between the provided minimum and maximum.
            /// </summary>
            /// <param name="value">The value.</param>
            /// <param name="min">The minimum.</param>
            /// <param name="max">The maximum.</param>
            /// <returns>The bounded value.</returns>
            public static int Clamp(int value, int min, int max)
            {
                var result = value > max ? max : value;
                return result < min ? min : result;
            }

            /// <summary>
            ///     Gets the bounded value between the provided minimum and maximum.
            /// </summary>
            /// <param name="value">The value.</param>
            /// <param name="min">The minimum.</param>
            /// <param name="max">The maximum.</param>
            /// <returns>The bounded value.</returns>
            public static double Clamp(double value, double min, double max)
            {
                var result = value > max ? max : value;
                return result < min ? min : result;
            }

            /// <summary>
            ///     Rounds and clamps a value between the provided minimum and maximum.
            /// </summary>
            /// <param name="value">The value.</param>
            /// <param name="minimum">The minimum value.</param>
            /// <param name="maximum">The maximum value.</param>
            /// <param name="precision">The precision.</param>
            /// <returns>The rounded and bounded value.</returns>
            public static double Clamp(double value, double minimum, double maximum, int precision)
            {
                return Math.Round(Clamp(value, minimum, maximum), precision);
            }

            /// <summary>
            ///     Checks whether the specified value is within the specified range.
            /// </summary>
            /// <param name="value">The value.</param>
            /// <param name="min">The min.</param>
            /// <param name="max">The max.</param>
            /// <returns>
            ///     true if the specified value is within the specified range; otherwise, false.
            /// </returns>
            public static bool IsInRange(int value, int min, int max)
            {
                if (value < min || value > max)
                {
                    return false;
                }

                return true;
            }

            internal static Tuple<double, double> ToPolarCoordinates(Point point, Point centerPoint, bool reverse = false)
            {
                var dx = point.X - centerPoint.X;
                var dy = Math.Abs(point.Y - centerPoint.Y);
                var r = Math.Sqrt((dx * dx) + (dy * dy));
                // dy is an absolute value, so theta starts in 0-90 and is then moved into the
                // right quadrant. If the two points coincide, r is zero and theta becomes NaN.
                var theta = Math.Asin(dy / r) * 180 / Math.PI;

                // Y grows downward, so a point above and to the right of the centre maps to
                // 270-360.
                if (centerPoint.X < point.X && centerPoint.Y > point.Y)
                {
                    theta = 360.0 - theta;
                }
                else if (centerPoint.X >= point.X && centerPoint.Y > point.Y)
                {
                    theta += 180;
                }
                else if (centerPoint.X >= point.X && centerPoint.Y <= point.Y)
                {
                    theta = 180 - theta;
                }

                if (reverse)
                {
                    // Reverse mirrors the angle, so it turns the other way.
                    theta = 360.0 - theta;
                }

                return new Tuple<double, double>(r, theta);
            }

            internal static Point ToCartesianCoordinates(double radius, double angleDeg)
            {
                // angleDeg is in degrees and is converted to radians before the call.
                var x = radius * Math.Cos(angleDeg / 180 * Math.PI);
                var y = radius * Math.Sin(angleDeg / 180 * Math.PI);

                return new Point(x, y);
            }

            internal static bool AreClose(Point point1, Point point2)
            {
                var difference = new Vector(point1.X - point2.X, point1.Y - point2.Y);
                return Math.Sqrt((difference.X * difference.X) + (difference.Y * difference.Y)) <
                       PointDifferenceThreshold;
            }

            internal static bool AreAllPositive(params int[] values)
            {
                foreach (var value in values)
                {
                    if (value < 0)
                    {
                        return false;
                    }
                }

                return true;
            }
        }
    }
}
