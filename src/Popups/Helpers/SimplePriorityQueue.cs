using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace QuareFen.Wpf.Controls.Popups.Helpers
{
	/// <summary>
	/// Enumerates its items by ascending priority value and, within one priority, in the order
	/// they were added.
	/// </summary>
	public class SimplePriorityQueue<TItem, TPriority> : IEnumerable<TItem>
	{
		private readonly SortedDictionary<TPriority, List<TItem>> items = new SortedDictionary<TPriority, List<TItem>>();

		public void Add(TItem item, TPriority priority)
		{
			if (!items.TryGetValue(priority, out var sameItems))
			{
				sameItems = new List<TItem>();
				items.Add(priority, sameItems);
			}

			sameItems.Add(item);
		}

		/// <summary>
		/// Removes the item from the given priority only; false when it is not queued there.
		/// </summary>
		public bool Remove(TItem item, TPriority priority)
		{
			return items.TryGetValue(priority, out var sameItems) && sameItems.Remove(item);
		}

		public IEnumerator<TItem> GetEnumerator()
		{
			return items.Values.SelectMany(sameItems => sameItems).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
