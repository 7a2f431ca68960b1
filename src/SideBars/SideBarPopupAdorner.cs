/*
 * Adorner that draws one piece of content over an element. It keeps a single ContentPresenter as
 * its only visual child, exposes that presenter's content as Content, and matches the element's
 * height while taking the width it is offered. It ignores hit testing, so mouse input passes
 * through to what lies beneath.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace QuareFen.Wpf.Controls.SideBars
{
    public class SideBarPopupAdorner : Adorner
    {
        private VisualCollection visuals;
        private ContentPresenter contentPresenter;

        public SideBarPopupAdorner(UIElement adornedElement, FrameworkElement visualAdorner) : base(adornedElement)
        {
            // The VisualCollection is parented to this adorner; VisualChildrenCount and
            // GetVisualChild expose it to WPF layout and rendering.
            this.visuals = new VisualCollection(this);

            this.contentPresenter = new ContentPresenter();
            this.visuals.Add(contentPresenter);
            this.Content = visualAdorner;

            // Not hit-testable, so the overlay never takes clicks from the adorned element.
            this.IsHitTestVisible = false;
        }

        public object Content
        {
            get
            {
                return contentPresenter.Content;
            }
            set
            {
                contentPresenter.Content = value;
            }
        }

        protected override int VisualChildrenCount => visuals.Count;

        protected override Visual GetVisualChild(int index)
        {
            return this.visuals[index];
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // The adorned element must be a FrameworkElement. The width is the available width;
            // the height always follows the element's ActualHeight.
            Size newSize = new Size(constraint.Width, (this.AdornedElement as FrameworkElement).ActualHeight);
            return newSize;
        }

        /// <summary>
        /// The presenter fills the full final rectangle from the top-left; the reported size is the
        /// presenter's RenderSize after arranging.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            contentPresenter.Arrange(new Rect(new Point(0,0), finalSize));
            return this.contentPresenter.RenderSize;
        }
    }
}
