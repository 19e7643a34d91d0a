namespace XapDeploymentTool.BackgroundTasks
{
    /// <summary>
    /// What a running task handler sees of its task: the task itself, and the way to raise its
    /// Executing events from the handler.
    /// </summary>
    public interface IBackgroundTaskContext<TEventArgs> where TEventArgs : class
    {
        BackgroundTask<TEventArgs> BackgroundTask
        {
            get;
        }

        /// <summary>
        /// Raises the task's Executing events; eventID is passed on to the handlers as
        /// BackgroundTaskEventArgs.EventID.
        /// </summary>
        void CallBackgroundTaskExecutingEventHandlers(BackgroundTaskParameter<TEventArgs> backgroundTaskParam, uint eventID, TEventArgs eventArgs);
    }
}
