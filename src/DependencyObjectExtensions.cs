namespace QuareFen.Wpf.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;

    /// <summary>
    /// Searches of the element tree. Upward searches follow visual parents and, where there is
    /// none (the root of a popup, or an element that is not a visual), the logical parent, so
    /// they go on from a popup's content to the element that owns the popup.
    /// </summary>
    public static class DependencyObjectExtensions
    {
        /// <summary>
        /// The nearest ancestor of type T, or null.
        /// </summary>
        /// <param name="reachParentAncestor">
        /// False: the search starts at the element's parent, so an element looking for the
        /// enclosing element of its own type finds that one and not itself. True: the element
        /// itself is the first candidate.
        /// </param>
        public static T FindParent<T>(this DependencyObject element, bool reachParentAncestor = false)
            where T : DependencyObject
        {
            return (T)element.FindParent(typeof(T), reachParentAncestor);
        }

        /// <summary>
        /// The nearest ancestor that is of the given type or derives from it, or null; see
        /// FindParent&lt;T&gt; for reachParentAncestor.
        /// </summary>
        public static DependencyObject FindParent(this DependencyObject element, Type type, bool reachParentAncestor)
        {
            DependencyObject current = reachParentAncestor ? element : GetParent(element);
            while (current != null && !type.IsInstanceOfType(current))
            {
                current = GetParent(current);
            }

            return current;
        }

        /// <summary>
        /// The nearest ancestor of type T, not counting the element itself.
        /// </summary>
        public static T ParentOfType<T>(this DependencyObject element)
            where T : DependencyObject
        {
            return element.FindParent<T>();
        }

        /// <summary>
        /// The visual descendants of type T, parents before their children.
        /// </summary>
        public static IEnumerable<T> ChildrenOfType<T>(this DependencyObject element)
            where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(element, i);
                if (child is T match)
                {
                    yield return match;
                }

                foreach (T descendant in child.ChildrenOfType<T>())
                {
                    yield return descendant;
                }
            }
        }

        /// <summary>
        /// The first visual descendant of type T, or null: for a control, its template root when
        /// that is a T.
        /// </summary>
        public static T FindChildByType<T>(this DependencyObject element)
            where T : DependencyObject
        {
            return element.ChildrenOfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// The root visual of the element's presentation source, or null once the element has left
        /// the tree.
        /// </summary>
        public static Visual GetVisualRoot(this DependencyObject element)
        {
            return element is Visual visual ? PresentationSource.FromVisual(visual)?.RootVisual : null;
        }

        /// <summary>
        /// The element itself when it is a 2D visual, else its nearest ancestor that is one.
        /// </summary>
        public static Visual GetContainingVisual2D(this DependencyObject element)
        {
            while (element != null && !(element is Visual))
            {
                element = GetParent(element);
            }

            return (Visual)element;
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            DependencyObject parent = element is Visual || element is Visual3D ? VisualTreeHelper.GetParent(element) : null;
            return parent ?? LogicalTreeHelper.GetParent(element);
        }
    }
}
