/*
 * Turns the generic background task's notifications into three progress events. The constructor
 * subscribes to the base class's GenericExecuting and GenericCompleting events. Executing
 * notifications are routed by their EventID to ProgressStep, ProgressInitializing or
 * ProgressFinalizing. A completion is re-sent through the same router as a finalizing
 * notification, carrying the same parameter and arguments. An event with no subscriber is skipped,
 * and an EventID that matches none of the three raises nothing.
 */
namespace XapDeploymentTool.BackgroundTasks
{
    using System;
    using System.Windows.Threading;

    public class WPFProgressBackgroundTask : WPFBackgroundTask<WPFProgressBackgroundTaskEventArgs>
    {
        /// <summary>
        /// The three IDs are the EventID values a running task reports to choose which progress
        /// event fires.
        /// </summary>
        public const uint EventID_ProgressInitializing = 10;

        public const uint EventID_ProgressStep = 11;

        public const uint EventID_ProgressFinalizing = 12;

        private void WPFProgressBackgroundTask_Executing(
            object sender,
            BackgroundTaskEventArgs<WPFProgressBackgroundTaskEventArgs> e)
        {
            // Only one event is raised per notification, and the null checks skip events nobody
            // has subscribed to.
            if (e.EventID == EventID_ProgressStep && ProgressStep != null)
            {
                ProgressStep(this, e.EventArgs);
            }
            else if (e.EventID == EventID_ProgressInitializing && ProgressInitializing != null)
            {
                ProgressInitializing(this, e.EventArgs);
            }
            else if (e.EventID == EventID_ProgressFinalizing && ProgressFinalizing != null)
            {
                ProgressFinalizing(this, e.EventArgs);
            }
        }

        private void WPFProgressBackgroundTask_Completing(
            object sender,
            BackgroundTaskEventArgs<WPFProgressBackgroundTaskEventArgs> e)
        {
            // A new argument object is built with its EventID forced to finalizing, so
            // ProgressFinalizing subscribers hear of completion whatever ID the completion
            // carried.
            WPFProgressBackgroundTask_Executing(
                this,
                new BackgroundTaskEventArgs<WPFProgressBackgroundTaskEventArgs>(
                    e.BackgroundTaskParameter,
                    EventID_ProgressFinalizing,
                    e.EventArgs));
        }

        public WPFProgressBackgroundTask(Dispatcher wpfDispatcher)
            : base(wpfDispatcher)
        {
            // Subscribing here means the routing is in place for every instance before any
            // notification can arrive.
            GenericExecuting += new EventHandler<BackgroundTaskEventArgs<WPFProgressBackgroundTaskEventArgs>>(
                WPFProgressBackgroundTask_Executing);
            GenericCompleting += new EventHandler<BackgroundTaskEventArgs<WPFProgressBackgroundTaskEventArgs>>(
                WPFProgressBackgroundTask_Completing);
        }

        /// <summary>
        /// The event raised when the progress is initializing.
        /// </summary>
        public event EventHandler<WPFProgressBackgroundTaskEventArgs> ProgressInitializing;

        /// <summary>
        /// The event raised when the progress steps forward. This event will not been raised if the progress is initialized or finalized.
        /// </summary>
        public event EventHandler<WPFProgressBackgroundTaskEventArgs> ProgressStep;

        /// <summary>
        /// The event raised when the progress is finalizing.
        /// </summary>
        public event EventHandler<WPFProgressBackgroundTaskEventArgs> ProgressFinalizing;
    }
}
