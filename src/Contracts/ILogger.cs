using System;

namespace QuareFen.Core.Contracts.Interfaces
{
    /// <summary>
    /// Receives the errors the library catches but does not rethrow. The library's caller hands
    /// in the implementation.
    /// </summary>
    public interface ILogger
    {
        void LogError(Exception exception);
    }
}
