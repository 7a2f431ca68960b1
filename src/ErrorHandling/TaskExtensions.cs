using System.Threading.Tasks;
using QuareFen.Core.Contracts.Interfaces;

namespace QuareFen.ErrorHandling
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Lets the task run unawaited. If it faults, its exception goes to the logger (the single
        /// inner exception, not the AggregateException around it); a task that completes or is
        /// cancelled logs nothing.
        /// </summary>
        public static void Forget(this Task task, ILogger logger)
        {
            task.ContinueWith(
                t => logger.LogError(t.Exception.GetBaseException()),
                TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously);
        }
    }
}
