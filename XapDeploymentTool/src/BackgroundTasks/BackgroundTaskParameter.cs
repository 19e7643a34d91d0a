/*
 * Bundles a background task's context with an optional execution parameter, so that one object can
 * carry both into the task's work. The context is required and is fixed at construction, while the
 * parameter may be null.
 */
using System;

namespace XapDeploymentTool.BackgroundTasks
{
    public class BackgroundTaskParameter
        <
            TEventArgs
        > where TEventArgs : class
    {
        private IBackgroundTaskContext<TEventArgs> _backgroundTaskContext;
        private object _executionParameter;
        /// <summary>
        /// With only this private constructor and an internal one, code outside the assembly cannot
        /// create an instance, and none can exist without a context.
        /// </summary>
        private BackgroundTaskParameter()
        {

        }

        internal BackgroundTaskParameter(IBackgroundTaskContext<TEventArgs> backgroundTaskContext, object executionParameter)
        {
            if (backgroundTaskContext == null)
            {
                throw new ArgumentNullException("backgroundTaskContext");
            }
            _backgroundTaskContext = backgroundTaskContext;
            _executionParameter = executionParameter;
        }

        public IBackgroundTaskContext<TEventArgs> BackgroundTaskContext
        {
            get
            {
                return _backgroundTaskContext;
            }
        }

        public object ExecutionParameter
        {
            get
            {
                return _executionParameter;
            }
        }
    }
}
