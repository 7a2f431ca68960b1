/*
 * Tests SimplePriorityQueue keyed by InfoCalloutPriority. Enumeration gives the most urgent
 * priority first and keeps the order of adding among equal priorities. Remove has to match both
 * the item and its priority.
 */
using System.Linq;
using QuareFen.Wpf.Controls.Callouts;
using QuareFen.Wpf.Controls.Popups.Helpers;
using Xunit;

namespace QuareFen.Wpf.Controls.Tests
{
    public class SimplePriorityQueueTests
    {
        [Fact]
        public void MostUrgentFirst_InsertionOrderWithinPriority_RemoveHonoured()
        {
            var queue = new SimplePriorityQueue<string, InfoCalloutPriority>();
            queue.Add("low", InfoCalloutPriority.Low);
            queue.Add("normal 1", InfoCalloutPriority.Normal);
            queue.Add("high", InfoCalloutPriority.High);
            queue.Add("normal 2", InfoCalloutPriority.Normal);
            queue.Add("normal 3", InfoCalloutPriority.Normal);

            // High comes first even though it was added third, and the three Normal items stay in
            // the order they were added.
            Assert.Equal(new[] { "high", "normal 1", "normal 2", "normal 3", "low" }, queue.ToArray());

            // Removal goes by the given priority: the wrong one leaves the item queued.
            Assert.False(queue.Remove("normal 2", InfoCalloutPriority.Low));
            Assert.True(queue.Remove("normal 2", InfoCalloutPriority.Normal));
            // Removing the current head works like removing any other item.
            Assert.True(queue.Remove("high", InfoCalloutPriority.High));

            // The remaining items keep their relative order after removals from the middle and
            // from the head.
            Assert.Equal(new[] { "normal 1", "normal 3", "low" }, queue.ToArray());
        }
    }
}
