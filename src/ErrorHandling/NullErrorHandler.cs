using System;
using QuareFen.Core.Contracts.Interfaces;

namespace QuareFen.ErrorHandling
{
    /// <summary>
    /// A logger that drops every error, for fire-and-forget work whose failure needs no record.
    /// </summary>
    public sealed class NullErrorHandler : ILogger
    {
        public static readonly NullErrorHandler Instance = new NullErrorHandler();

        private NullErrorHandler()
        {
        }

        public void LogError(Exception exception)
        {
        }
    }
}
