/*
 * Carries one event from a background task: the task's parameter object, a numeric event ID and an
 * optional payload of class type TEventArgs. Instances are built only inside this assembly and are
 * read-only afterwards.
 */
using System;

namespace XapDeploymentTool.BackgroundTasks
{
    public class BackgroundTaskEventArgs<TEventArgs> : EventArgs
        where TEventArgs : class
    {
        private BackgroundTaskParameter<TEventArgs> _backgroundTaskParam;
        private UInt32 _eventID;
        private TEventArgs _eventArgs;

        private BackgroundTaskEventArgs()
        {

        }

        internal BackgroundTaskEventArgs(BackgroundTaskParameter<TEventArgs> backgroundTaskParam, UInt32 eventID, TEventArgs eventArgs)
            : this()
        {
            // Only the parameter is required; a null eventArgs is stored and returned as is.
            if (backgroundTaskParam == null)
                throw new ArgumentNullException("backgroundTaskParam");

            _eventID = eventID;
            _eventArgs = eventArgs;
            _backgroundTaskParam = backgroundTaskParam;
        }

        public BackgroundTaskParameter<TEventArgs> BackgroundTaskParameter
        {
            get
            {
                return _backgroundTaskParam;
            }
        }
        public UInt32 EventID
        {
            get
            {
                return _eventID;
            }
        }
        public TEventArgs EventArgs
        {
            get
            {
                return _eventArgs;
            }
        }
    }

}
