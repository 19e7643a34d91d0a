/*
 * Checks BackgroundTask<string> from the outside. A handler runs on Execute with the given
 * parameter, raises events in a fixed order and writes its result through the task context. An
 * exception from the handler or from a start event ends up in CapturedException instead of
 * escaping. Execute returns before the handler finishes, so each test polls with WaitFor.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using XapDeploymentTool.BackgroundTasks;
using Xunit;

namespace XapDeploymentTool.Tests
{
    public class BackgroundTaskTests
    {
        /// <summary>
        /// Polls every 10 ms for up to 1000 rounds, about 10 seconds, and keeps waiting while
        /// either flag shows the run unfinished.
        /// </summary>
        private static void WaitFor(BackgroundTask<string> task)
        {
            for (int i = 0; i < 1000 && (!task.IsCompleted || task.IsExecuting); i++)
            {
                Thread.Sleep(10);
            }
            Assert.True(task.IsCompleted);
        }

        [Fact]
        public void EventsFollowTheRunAndTheHandlerSetsTheResult()
        {
            var task = new BackgroundTask<string>();
            var events = new List<string>();
            task.GenericStartExecuting += (s, e) => events.Add("start");
            task.GenericExecuting += (s, e) => events.Add(e.EventID + ":" + e.EventArgs);
            task.GenericCompleting += (s, e) => events.Add("completing " + task.IsCompleted);
            task.GenericCompleted += (s, e) => events.Add("completed " + task.IsCompleted);
            // The handler gets its argument as object and casts it; ExecutionParameter holds the
            // 21 passed to Execute, so the result set through ITaskResult is 42.
            task.TaskHandler = parameter =>
            {
                var taskParameter = (BackgroundTaskParameter<string>)parameter;
                taskParameter.BackgroundTaskContext.CallBackgroundTaskExecutingEventHandlers(taskParameter, 11, "step");
                ((ITaskResult)taskParameter.BackgroundTaskContext).Result = (int)taskParameter.ExecutionParameter * 2;
            };

            task.Execute(21);
            WaitFor(task);

            Assert.Equal(42, task.Result);
            Assert.Null(task.CapturedException);
            // Completing fires while IsCompleted is still false and Completed fires after it turns
            // true; the executing event carries the ID and argument passed to
            // CallBackgroundTaskExecutingEventHandlers.
            Assert.Equal(new[] { "start", "11:step", "completing False", "completed True" }, events);
        }

        [Fact]
        public void AThrowingHandlerIsCapturedAndTheTaskCanRunAgain()
        {
            var task = new BackgroundTask<string>();
            // The gate holds the first run inside its handler, so the second Execute is certain to
            // find the task busy.
            var gate = new ManualResetEvent(false);
            task.TaskHandler = parameter => { gate.WaitOne(); throw new InvalidOperationException("failed"); };

            task.Execute();
            // Starting a task that is still running throws rather than queueing.
            Assert.Throws<InvalidOperationException>(() => task.Execute());
            gate.Set();
            WaitFor(task);
            Assert.Equal("failed", task.CapturedException.Message);

            task.TaskHandler = parameter => { };
            task.Execute();
            WaitFor(task);
            // A later successful run clears the exception left by the failed one.
            Assert.Null(task.CapturedException);

            bool ran = false;
            // An exception from a start handler is captured like one from the task handler, and
            // the task handler never runs, as ran stays false.
            task.GenericStartExecuting += (s, e) => { throw new InvalidOperationException("start failed"); };
            task.TaskHandler = parameter => ran = true;
            task.Execute();
            WaitFor(task);
            Assert.Equal("start failed", task.CapturedException.Message);
            Assert.False(ran);
        }
    }
}
