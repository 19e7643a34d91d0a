/*
 * Runs a caller-supplied handler on a dedicated worker thread and reports its lifecycle through
 * paired events: a plain EventHandler and a generic one carrying BackgroundTaskEventArgs. Execute
 * wraps the caller's parameter together with the task in a BackgroundTaskParameter and starts the
 * thread. ThreadExecute then raises StartExecuting, invokes TaskHandler, stores any exception in
 * CapturedException, and raises Completing and Completed. A finished Thread cannot be restarted,
 * so Execute swaps in a fresh one once the previous run has completed. While the worker is alive,
 * TaskHandler cannot be changed, and only the worker thread may set Result or CapturedException.
 */
using System;
using System.Threading;

namespace XapDeploymentTool.BackgroundTasks
{
    /// <summary>
    /// Thread-safety is still questionable
    /// </summary>
    public class BackgroundTask<TEventArgs>: IBackgroundTaskContext<TEventArgs>, ITaskResult, IBackgroundTask where TEventArgs : class
    {
        public event EventHandler<BackgroundTaskEventArgs<TEventArgs>> GenericStartExecuting;
        public event EventHandler<BackgroundTaskEventArgs<TEventArgs>> GenericExecuting;
        public event EventHandler<BackgroundTaskEventArgs<TEventArgs>> GenericCompleting;
        public event EventHandler<BackgroundTaskEventArgs<TEventArgs>> GenericCompleted;
        public event EventHandler StartExecuting;
        public event EventHandler Executing;
        public event EventHandler Completing;
        public event EventHandler Completed;
        /// <summary>
        /// Execute replaces this after each completed run, because a Thread object can be started
        /// only once.
        /// </summary>
        private Thread _executionThread;
        
        public ParameterizedThreadStart TaskHandler
        {
            get { return _taskHandler; }
            set
            {
                // This check runs on every thread, including the worker, so not even the running
                // handler can swap the handler mid-run.
                if (_executionThread.IsAlive == true)
                    throw new InvalidOperationException("Cannot change the handler when the task is being executed.");

                _taskHandler = value; 
            }
        }
        private ParameterizedThreadStart _taskHandler;
        private volatile bool _isCompleted = false;
        public bool IsCompleted { get { return _isCompleted; } }
        /// <summary>
        /// Goes by the thread's state, not by _isCompleted. While Completed handlers run the thread
        /// is still alive, so IsExecuting and IsCompleted are both true.
        /// </summary>
        public bool IsExecuting { get { return _executionThread.IsAlive; } }

        public BackgroundTask()
        {
            _executionThread = new Thread(ThreadExecute);
        }

        private void ThreadExecute(object param)
        {
            // Execute always passes a BackgroundTaskParameter here, and the handler receives this
            // same wrapper object, not the caller's raw parameter.
            BackgroundTaskParameter<TEventArgs> backgroundTaskParameter = param as BackgroundTaskParameter<TEventArgs>;

            _isCompleted = false;

            // The handler's exception is stored, not rethrown, so callers read CapturedException
            // after completion. An exception in a StartExecuting handler is stored the same way,
            // and the handler is then not run.
            _capturedException = null;
            try
            {
                CallStartExecutingEventHandlers(backgroundTaskParameter);

                // A null handler still gives a full StartExecuting, Completing, Completed cycle
                // with nothing run in between.
                if (_taskHandler != null)
                    _taskHandler.Invoke(param);
            }
            catch (Exception ex)
            {
                _capturedException = ex;
            }

            // Exceptions from Completing and Completed handlers are swallowed and never reach
            // CapturedException.
            try
            {
                CallCompletingEventHandlers(backgroundTaskParameter);
            }
            catch
            { }

            // Set between the two phases, so Completing handlers still see IsCompleted false and
            // Completed handlers see true.
            _isCompleted = true;

            try
            {
                CallCompletedEventHandlers(backgroundTaskParameter);
            }
            catch
            { }
        }

        /// <summary>
        /// Lifecycle events carry event ID 0 and null event data. Only
        /// CallBackgroundTaskExecutingEventHandlers passes caller-chosen values.
        /// </summary>
        protected void CallStartExecutingEventHandlers(BackgroundTaskParameter<TEventArgs> backgroundTaskParameter)
        { CallStartExecutingEventHandlers(new BackgroundTaskEventArgs<TEventArgs>(backgroundTaskParameter, 0, null)); }

        /// <summary>
        /// The method is visible to the message passing system for doing post reception error handling
        /// </summary>
        public void CallBackgroundTaskExecutingEventHandlers(BackgroundTaskParameter<TEventArgs> backgroundTaskParam, uint eventID, TEventArgs eventArgs)
        {
            CallBackgroundTaskExecutingEventHandlers(new BackgroundTaskEventArgs<TEventArgs>(backgroundTaskParam, eventID, eventArgs));
        }

        /// <summary>
        /// Virtual so a subclass can move handler calls to another thread. The ID-and-data overload
        /// above routes through here, so it is redirected too. In this base version both handler
        /// lists run on the calling thread, non-generic first.
        /// </summary>
        public virtual void CallBackgroundTaskExecutingEventHandlers(BackgroundTaskEventArgs<TEventArgs> eventArgs)
        {
            if (this.Executing != null)
                this.Executing(this, eventArgs);

            if (this.GenericExecuting != null)
                this.GenericExecuting(this, eventArgs);
        }

        protected virtual void CallStartExecutingEventHandlers(BackgroundTaskEventArgs<TEventArgs> eventArgs)
        {
            if (StartExecuting != null)
                StartExecuting(this, eventArgs);

            if (GenericStartExecuting != null)
                GenericStartExecuting(this, eventArgs);
        }

        protected void CallCompletingEventHandlers(BackgroundTaskParameter<TEventArgs> backgroundTaskParameter)
        { CallCompletingEventHandlers(new BackgroundTaskEventArgs<TEventArgs>(backgroundTaskParameter, 0, null)); }

        protected void CallCompletedEventHandlers(BackgroundTaskParameter<TEventArgs> backgroundTaskParameter)
        { CallCompletedEventHandlers(new BackgroundTaskEventArgs<TEventArgs>(backgroundTaskParameter, 0, null)); }

        protected virtual void CallCompletingEventHandlers(BackgroundTaskEventArgs<TEventArgs> eventArgs)
        {
            if (Completing != null)
                Completing(this, eventArgs);

            if (GenericCompleting != null)
                GenericCompleting(this, eventArgs);
        }

        protected virtual void CallCompletedEventHandlers(BackgroundTaskEventArgs<TEventArgs> eventArgs)
        {
            if (Completed != null)
                Completed(this, eventArgs);

            if (GenericCompleted != null)
                GenericCompleted(this, eventArgs);
        }


        #region Exception capturing
        public object Result
        {
            get
            {
                return _result;
            }
            set
            {
                // The worker thread itself may write the result while running, but other threads
                // get an exception until the run has finished. Before the first Execute the thread
                // is unstarted, so writes are allowed.
                if (this._executionThread.IsAlive == true && this._executionThread.ManagedThreadId != Thread.CurrentThread.ManagedThreadId)
                    throw new InvalidOperationException("Result should not be modified when the execution is under way.");
                _result = value;
            }
        }
        private object _result = null;
        Exception _capturedException = null;
        public Exception CapturedException
        {
            get
            {
                return _capturedException;
            }
            set
            {
                if (this._executionThread.IsAlive == true && this._executionThread.ManagedThreadId != Thread.CurrentThread.ManagedThreadId)
                    throw new InvalidOperationException("CapturedException should not be modified when the execution is under way.");
                _capturedException = value;
            }
        }
        #endregion

        #region Execution
        public void Execute()
        {
            Execute(null);
        }

        /// <summary>
        /// Calling Execute from a Completed handler throws, because that handler runs on the
        /// still-alive worker thread. A task that was built but never started reuses its
        /// constructor thread; one that has finished gets a new thread.
        /// </summary>
        public virtual void Execute(object parameter)
        {
            if (this._executionThread.IsAlive == true)
                throw new InvalidOperationException("Execution is already under way.");

            if (this._isCompleted == true)
            {
                this._executionThread = new Thread(ThreadExecute);
                this._isCompleted = false;
            }

            BackgroundTaskParameter<TEventArgs> backgroundTaskParameter = new BackgroundTaskParameter<TEventArgs>(this, parameter);
            this._executionThread.Start(backgroundTaskParameter);
        }
        #endregion

        /// <summary>
        /// Both explicit implementations hand back the task itself, typed for each interface.
        /// </summary>
        BackgroundTask<TEventArgs> IBackgroundTaskContext<TEventArgs>.BackgroundTask
        {
            get { return this; }
        }

        object ITaskResult.BackgroundTask
        {
            get { return this; }
        }
    }
}
