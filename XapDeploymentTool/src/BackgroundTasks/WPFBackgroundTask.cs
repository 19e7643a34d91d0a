/*
 * Moves every BackgroundTask event onto a WPF Dispatcher, so handlers that touch UI elements run
 * on the dispatcher's thread. Each override calls Dispatcher.Invoke synchronously at Background
 * priority, so the worker thread waits until the handlers finish before going on. The private
 * WPFDispatcher_ methods then call the base implementations, which raise the events.
 */
using System;
using System.Windows.Threading;

namespace XapDeploymentTool.BackgroundTasks
{
    public class WPFBackgroundTask<TEventArgs> : BackgroundTask<TEventArgs> where TEventArgs : class
    {
        /// <summary>
        /// Execute WPF operation in WPFDispatcher to make sure all interacting UI element is processed by the same thread
        /// </summary>
        private Dispatcher _wpfDispatcher;

        public WPFBackgroundTask(Dispatcher wpfDispatcher)
        {
            // A null dispatcher is rejected at construction, so the overrides never need to check
            // it.
            if (wpfDispatcher == null)
                throw new ArgumentNullException("wpfDispatcher");
            this._wpfDispatcher = wpfDispatcher;
        }

        protected override void CallStartExecutingEventHandlers(BackgroundTaskEventArgs<TEventArgs> eventArgs)
        {
            // The task is passed as sender and eventArgs as the second argument, matching the
            // EventHandler signature the delegate wraps.
            _wpfDispatcher.Invoke(new EventHandler<BackgroundTaskEventArgs<TEventArgs>>(WPFDispatcher_CallStartExecutingHandlers), DispatcherPriority.Background, this, eventArgs);
        }

        protected override void CallCompletedEventHandlers(BackgroundTaskEventArgs<TEventArgs> eventArgs)
        {
            _wpfDispatcher.Invoke(new EventHandler<BackgroundTaskEventArgs<TEventArgs>>(WPFDispatcher_CallCompletedHandlers), DispatcherPriority.Background, this, eventArgs);
        }

        protected override void CallCompletingEventHandlers(BackgroundTaskEventArgs<TEventArgs> eventArgs)
        {
            _wpfDispatcher.Invoke(new EventHandler<BackgroundTaskEventArgs<TEventArgs>>(WPFDispatcher_CallCompletingHandlers), DispatcherPriority.Background, this, eventArgs);
        }

        public override void CallBackgroundTaskExecutingEventHandlers(BackgroundTaskEventArgs<TEventArgs> eventArgs)
        {
            // The base ID-and-data overload calls this virtual method, so progress reports made
            // from the worker through either overload also reach the UI thread.
            _wpfDispatcher.Invoke(new EventHandler<BackgroundTaskEventArgs<TEventArgs>>(WPFDispatcher_CallExecutingHandlers), DispatcherPriority.Background, this, eventArgs);
        }

        private void WPFDispatcher_CallExecutingHandlers(object sender, BackgroundTaskEventArgs<TEventArgs> e)
        {
            base.CallBackgroundTaskExecutingEventHandlers(e);
        }

        private void WPFDispatcher_CallCompletedHandlers(object sender, BackgroundTaskEventArgs<TEventArgs> e)
        {
            base.CallCompletedEventHandlers(e);
        }

        private void WPFDispatcher_CallCompletingHandlers(object sender, BackgroundTaskEventArgs<TEventArgs> e)
        {
            base.CallCompletingEventHandlers(e);
        }

        private void WPFDispatcher_CallStartExecutingHandlers(object sender, BackgroundTaskEventArgs<TEventArgs> e)
        {
            base.CallStartExecutingEventHandlers(e);
        }
    }
}
