/*
 * Tests the Forget extension on Task using a logger that records each exception given to LogError.
 * An already completed task and a still pending task log nothing. Once the pending task faults,
 * exactly that exception is logged.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using QuareFen.Core.Contracts.Interfaces;
using QuareFen.ErrorHandling;
using Xunit;

namespace QuareFen.Wpf.Controls.Tests
{
    public class ForgetTests
    {
        private class RecordingLogger : ILogger
        {
            public List<Exception> Errors { get; } = new List<Exception>();

            public void LogError(Exception exception)
            {
                Errors.Add(exception);
            }
        }

        [Fact]
        public void Forget_LogsTheFaultOfAFaultedTask_AndNothingForACompletedOne()
        {
            var logger = new RecordingLogger();
            var failure = new InvalidOperationException("save failed");
            var pending = new TaskCompletionSource<bool>();

            Task.CompletedTask.Forget(logger);
            pending.Task.Forget(logger);
            Assert.Empty(logger.Errors);

            pending.SetException(failure);

            // The assertion runs straight after SetException with no waiting, so it passes only if
            // the fault is logged within that call.
            Assert.Same(failure, Assert.Single(logger.Errors));
        }
    }
}
