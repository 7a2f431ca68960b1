/*
 * Draws a callout body with an arrow on one side of the templated PART_Container, and publishes
 * the arrow as a PathGeometry in the Geometry property, which only this class can set.
 * UpdateGeometry rebuilds the path after the template is applied, on Loaded and on every arrange
 * pass. Changes to properties registered with AffectsMeasure, and size changes of the container,
 * both lead to a new arrange and so to a fresh path. UpdateGeometry does nothing until the control
 * is loaded, so the Loaded handler runs it again. Each rebuild also sets ShadowBottomOffset and
 * ShadowRightOffset to match the arrow's side, and hit testing claims empty space inside the
 * bounds for the callout.
 */
using System;
using System.Windows;
using System.Windows.Media;

using QuareFen.Wpf.Controls.Popups;

namespace QuareFen.Wpf.Controls.Callouts
{
    /// <summary>
    /// Renders a content area with an arrow tip denoting something specific on the UI, usually explaining a feaure or giving information to the user.
    /// </summary>
    public class Callout : OfficeSuitePopupContent
    {
        #region Dependency Properties

        /// <summary>
        /// Registered with plain PropertyMetadata and no layout flags, so assigning the path during
        /// ArrangeOverride does not by itself invalidate layout again.
        /// </summary>
        public static readonly DependencyProperty GeometryProperty =
            DependencyProperty.Register("Geometry", typeof(Geometry), typeof(Callout), new PropertyMetadata(null));

        /// <summary>
        /// Chooses the side of the container that carries the tip; the default is Left. A change
        /// invalidates measure, and the arrange that follows rebuilds the path.
        /// </summary>
        public static readonly DependencyProperty ArrowPositionProperty =
            DependencyProperty.Register("ArrowPosition", typeof(ArrowPosition), typeof(Callout), new FrameworkPropertyMetadata(ArrowPosition.Left, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// An offset subtracted from the tip's centred position. X is used for Top and Bottom
        /// arrows, with its sign flipped in right-to-left flow, and Y is used for Left and Right
        /// arrows.
        /// </summary>
        public static readonly DependencyProperty NudgedTranslationProperty =
            DependencyProperty.Register("NudgedTranslation", typeof(Vector), typeof(Callout), new FrameworkPropertyMetadata(new Vector(0.0, 0.0), FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// How far the tip reaches beyond the container edge. For Bottom and Right arrows it is
        /// also copied into the matching shadow offset.
        /// </summary>
        public static readonly DependencyProperty ArrowHeightProperty =
            DependencyProperty.Register("ArrowHeight", typeof(double), typeof(Callout), new FrameworkPropertyMetadata(8d, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Width of the arrow where it meets the container edge. Half of it is added to the corner
        /// radius when the tip is clamped, so the base stays clear of a rounded corner.
        /// </summary>
        public static readonly DependencyProperty ArrowBaseProperty =
            DependencyProperty.Register("ArrowBase", typeof(double), typeof(Callout), new FrameworkPropertyMetadata(16d, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty MeasurePathWithInfinityProperty =
            DependencyProperty.Register("MeasurePathWithInfinity", typeof(bool), typeof(Callout), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty StretchProperty =
            DependencyProperty.Register("Stretch", typeof(Stretch), typeof(Callout), new FrameworkPropertyMetadata(Stretch.None, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty StrokeDashArrayProperty =
            DependencyProperty.Register("StrokeDashArray", typeof(DoubleCollection), typeof(Callout), new FrameworkPropertyMetadata(new DoubleCollection(), FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty StrokeThicknessProperty =
            DependencyProperty.Register("StrokeThickness", typeof(double), typeof(Callout), new FrameworkPropertyMetadata(1.0d, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Each geometry rebuild overwrites this value: ArrowHeight for a Right arrow, 0 for the
        /// other three sides.
        /// </summary>
        public static readonly DependencyProperty ShadowRightOffsetProperty =
            DependencyProperty.Register("ShadowRightOffset", typeof(double), typeof(Callout), new PropertyMetadata(0d));

        /// <summary>
        /// Each geometry rebuild overwrites this value: ArrowHeight for a Bottom arrow, 0 for the
        /// other three sides.
        /// </summary>
        public static readonly DependencyProperty ShadowBottomOffsetProperty =
            DependencyProperty.Register("ShadowBottomOffset", typeof(double), typeof(Callout), new PropertyMetadata(0d));

        /// <summary>
        /// Subtracted from the tip's x for Top and Bottom arrows. It has no layout flags, so a
        /// change only shows at the next arrange.
        /// </summary>
        public static readonly DependencyProperty HorizontalOffsetProperty =
            DependencyProperty.Register("HorizontalOffset", typeof(double), typeof(Callout), new PropertyMetadata(0.0d));

        /// <summary>
        /// Subtracted from the tip's y for Left and Right arrows. It has no layout flags, so a
        /// change only shows at the next arrange.
        /// </summary>
        public static readonly DependencyProperty VerticalOffsetProperty =
            DependencyProperty.Register("VerticalOffset", typeof(double), typeof(Callout), new PropertyMetadata(0.0d));


        #endregion

        #region Instance fields

        /// <summary>
        /// The template's PART_Container. All arrow coordinates are relative to its ActualWidth and
        /// ActualHeight, and null means an empty arrow.
        /// </summary>
        private FrameworkElement container;

        #endregion

        static Callout()
        {
            // Makes the default style lookup use Callout's own style, whose template must name a
            // PART_Container for an arrow to appear.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Callout),
                new FrameworkPropertyMetadata(typeof(Callout)));
        }

        public Callout()
        {
            // Needed because UpdateGeometry ignores the call that OnApplyTemplate makes before the
            // control is loaded.
            Loaded += OnLoaded;
        }

        #region .NET Properties

        public Geometry Geometry
        {
            get => (Geometry)GetValue(GeometryProperty);
            private set => SetValue(GeometryProperty, value);
        }

        public ArrowPosition ArrowPosition
        {
            get => (ArrowPosition)GetValue(ArrowPositionProperty);
            set => SetValue(ArrowPositionProperty, value);
        }

        public Vector NudgedTranslation
        {
            get => (Vector)GetValue(NudgedTranslationProperty);
            set => SetValue(NudgedTranslationProperty, value);
        }

        public double ArrowHeight
        {
            get => (double)GetValue(ArrowHeightProperty);
            set => SetValue(ArrowHeightProperty, value);
        }

        public double ArrowBase
        {
            get => (double)GetValue(ArrowBaseProperty);
            set => SetValue(ArrowBaseProperty, value);
        }

        public bool MeasurePathWithInfinity
        {
            get => (bool)GetValue(MeasurePathWithInfinityProperty);
            set => SetValue(MeasurePathWithInfinityProperty, value);
        }

        public Stretch Stretch
        {
            get => (Stretch)GetValue(StretchProperty);
            set => SetValue(StretchProperty, value);
        }

        public double ShadowBottomOffset
        {
            get => (double)GetValue(ShadowBottomOffsetProperty);
            set => SetValue(ShadowBottomOffsetProperty, value);
        }

        public double ShadowRightOffset
        {
            get => (double)GetValue(ShadowRightOffsetProperty);
            set => SetValue(ShadowRightOffsetProperty, value);
        }

        public double HorizontalOffset
        {
            get => (double)GetValue(HorizontalOffsetProperty);
            set => SetValue(HorizontalOffsetProperty, value);
        }

        public double VerticalOffset
        {
            get => (double)GetValue(VerticalOffsetProperty);
            set => SetValue(VerticalOffsetProperty, value);
        }

        public DoubleCollection StrokeDashArray
        {
            get => (DoubleCollection)GetValue(StrokeDashArrayProperty);
            set => SetValue(StrokeDashArrayProperty, value);
        }

        public double StrokeThickness
        {
            get => (double)GetValue(StrokeThicknessProperty);
            set => SetValue(StrokeThicknessProperty, value);
        }

        #endregion

        #region Overrides

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // A template without a FrameworkElement named PART_Container leaves this null, so
            // there is no size tracking and no arrow.
            container = GetTemplateChild("PART_Container") as FrameworkElement;
            if (container != null)
            {
                // A weak subscription, so the container's event does not keep this callout alive.
                // The handler only invalidates arrange, and the arrange pass rebuilds the path.
                WeakEventManager<FrameworkElement, SizeChangedEventArgs>.AddHandler(container, nameof(container.SizeChanged), Container_SizeChanged);
            }
            UpdateGeometry();
        }

        /// <summary>
        /// The single place that refreshes Geometry, callable from subclasses and from this
        /// assembly. Before Loaded it returns without touching Geometry.
        /// </summary>
        protected internal void UpdateGeometry()
        {
            if (!IsLoaded)
            {
                return;
            }

            Geometry = GetArrowGeometry();
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            return base.MeasureOverride(availableSize);
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            // At this point the container's ActualWidth and ActualHeight still hold the previous
            // pass's values. If arranging changes them, Container_SizeChanged invalidates arrange
            // and the next pass redraws the path at the new size.
            UpdateGeometry();
            return base.ArrangeOverride(arrangeBounds);
        }

        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            var point = hitTestParameters.HitPoint;
            // A point is claimed for the callout itself when it lies in (0, ActualWidth] by (0,
            // ActualHeight] and no element of the container is under it, or there is no container.
            // Points on container content fall through to the base test. In a 200 by 100 callout,
            // (0, 50) is not claimed here, because both lower bounds are strict.
            if (container?.InputHitTest(hitTestParameters.HitPoint) == null &&
                point.X > 0 && point.Y > 0 &&
                point.X <= ActualWidth &&
                point.Y <= ActualHeight)
            {
                return new PointHitTestResult(this, point);
            }

            return base.HitTestCore(hitTestParameters);
        }

        #endregion

        #region Other methods

        /// <summary>
        /// Returns an open path from one base corner through the tip to the other, in container
        /// coordinates. A template without PART_Container gets an empty geometry, so no arrow.
        /// </summary>
        protected virtual Geometry GetArrowGeometry()
        {
            var geometry = new PathGeometry();
            if (container == null)
            {
                return geometry;
            }

            double width = container.ActualWidth,
                height = container.ActualHeight;

            double x = 0.0, y = 0.0,
                   startX = 0.0, startY = 0.0,
                   endX = 0.0, endY = 0.0;

            // In right-to-left flow the container's x axis is mirrored, so the horizontal nudge is
            // negated to move the tip the same way on screen. The vertical nudge needs no such
            // flip.
            double visualOffset =
                container.FlowDirection == FlowDirection.LeftToRight
                    ? NudgedTranslation.X
                    : -NudgedTranslation.X;

            // If ArrowPosition holds a value other than these four, every point stays at 0, the
            // figure collapses to the origin and the shadow offsets keep their old values.
            switch (ArrowPosition)
            {
                // Example: width 200, ArrowBase 16, bottom corner radii 4, no nudge or offset.
                // Then x = 100, which the clamp to [12, 188] leaves unchanged. With the default
                // ArrowHeight of 8 the tip is at (100, height + 8), and the base runs from (92,
                // height) to (108, height). A nudge of 150 would give -50, which is clamped up to
                // 12.
                case ArrowPosition.Bottom/*Presenter lower side*/:
                    x = width / 2.0;
                    // The Max against the left corner runs before the Min against the right
                    // corner, so on a narrow container the right bound wins. With width 20, radii
                    // 4 and base 16: max(10, 12) = 12, then min(12, 8) = 8.
                    x = Math.Max(x - visualOffset - HorizontalOffset, CornerRadius.BottomLeft + ArrowBase / 2);
                    x = Math.Min(x, width - CornerRadius.BottomRight - ArrowBase / 2);
                    y = height + ArrowHeight;
                    startX = x - ArrowBase / 2;
                    startY = height;
                    endX = x + ArrowBase / 2;
                    endY = height;
                    // Only the Bottom and Right cases push the shadow outward by the arrow height,
                    // because only there does the tip reach past the container's far edges.
                    ShadowBottomOffset = ArrowHeight;
                    ShadowRightOffset = 0;
                    break;
                case ArrowPosition.Top/*Presenter upper side*/:
                    x = width / 2.0;
                    x = Math.Max(x - visualOffset - HorizontalOffset, CornerRadius.TopLeft + ArrowBase / 2);
                    x = Math.Min(x, width - CornerRadius.TopRight - ArrowBase / 2);
                    // A negative y puts the tip above the top edge. Both shadow offsets are reset
                    // because an earlier rebuild for another side may have set them.
                    y = -ArrowHeight;
                    startX = x - ArrowBase / 2;
                    startY = 0.0;
                    endX = x + ArrowBase / 2;
                    endY = 0.0;
                    ShadowBottomOffset = 0;
                    ShadowRightOffset = 0;
                    break;
                case ArrowPosition.Left /*It's Presenter on the left side*/:
                    // The tip sits ArrowHeight to the left of the container, at a negative x. y is
                    // centred, then clamped between the top-left and bottom-left corners, as in
                    // the horizontal cases.
                    x = -ArrowHeight;
                    y = height / 2.0;
                    y = Math.Max(y - NudgedTranslation.Y - VerticalOffset, CornerRadius.TopLeft + ArrowBase / 2);
                    y = Math.Min(y, height - CornerRadius.BottomLeft - ArrowBase / 2);
                    startX = 0.0;
                    startY = y - ArrowBase / 2;
                    endX = 0.0;
                    endY = y + ArrowBase / 2;
                    ShadowBottomOffset = 0;
                    ShadowRightOffset = 0;
                    break;
                case ArrowPosition.Right /*It's Presenter on the right side*/:
                    x = width + ArrowHeight;
                    y = height / 2.0;
                    y = Math.Max(y - NudgedTranslation.Y - VerticalOffset, CornerRadius.TopRight + ArrowBase / 2);
                    y = Math.Min(y, height - CornerRadius.BottomRight - ArrowBase / 2);
                    startX = width;
                    startY = y - ArrowBase / 2;
                    endX = width;
                    endY = y + ArrowBase / 2;
                    ShadowBottomOffset = 0;
                    ShadowRightOffset = ArrowHeight;
                    break;
            }

            // Both segments are stroked, but the figure is not closed, so no line is drawn along
            // the container edge between the two base corners.
            var pathFigure = new PathFigure { StartPoint = new Point(startX, startY) };
            pathFigure.Segments.Add(new LineSegment(new Point(x, y), true));
            pathFigure.Segments.Add(new LineSegment(new Point(endX, endY), true));
            geometry.Figures.Add(pathFigure);

            return geometry;
        }

        #endregion

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            UpdateGeometry();
        }

        #region UI event handlers

        private void Container_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The path is rebuilt in ArrangeOverride on the next layout pass, not here.
            InvalidateArrange();
        }

        #endregion
    }
}
