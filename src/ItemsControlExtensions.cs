/*
 * Yields one entry per item: the item itself when it is a T, otherwise its generated container as
 * T, or null when neither applies, such as a container that was never generated.
 */
namespace QuareFen.Wpf.Controls
{
    using System.Collections.Generic;
    using System.Windows.Controls;

    /// <summary>
    /// Contains extension class for <see cref="ItemsControl"/>.
    /// </summary>
    public static class ItemsControlExtensions
    {
        internal static IEnumerable<T> GetContainers<T>(this ItemsControl target) where T : class
        {
            for (var i = 0; i < target.Items.Count; i++)
            {
                yield return (target.Items[i] as T) ?? target.ItemContainerGenerator.ContainerFromIndex(i) as T;
            }
        }
    }
}
