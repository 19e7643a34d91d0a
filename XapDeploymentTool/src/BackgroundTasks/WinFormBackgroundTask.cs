using System;
using System.Threading;
using System.Windows.Forms;

namespace XapDeploymentTool.BackgroundTasks
{
    /// <summary>
    /// Sends every task event to the form's UI thread with a blocking Invoke, so handlers may touch
    /// controls.
    /// </summary>
    public class WinFormBackgroundTask<TEventArgs> :
        BackgroundTask<TEventArgs>
        where TEventArgs : class
    {

        private Form _form;

        protected Form WinForm
        {
            get
            {
                return _form;
            }
        }

        public WinFormBackgroundTask(Form form)
        {
            if (form == null)
            {
                throw new ArgumentNullException("form");
            }
            _form = form;
        }

        void WinForm_CallExecutingHandlers(object sender, BackgroundTaskEventArgs<TEventArgs> e)
        {
            base.CallBackgroundTaskExecutingEventHandlers(e);
        }

        void WinForm_CallCompletedHandlers(object sender, BackgroundTaskEventArgs<TEventArgs> e)
        {
            base.CallCompletedEventHandlers(e);
        }

        void WinForm_CallStartExecutingHandlers(object sender, BackgroundTaskEventArgs<TEventArgs> e)
        {
            base.CallStartExecutingEventHandlers(e);
        }

        protected override void CallStartExecutingEventHandlers(BackgroundTaskEventArgs<TEventArgs> eventArgs)
        {
            // Invoke needs a window handle, so this spins until the form is shown. If the form is
            // never shown, the worker waits forever; if it is called on the UI thread before the
            // handle exists, it deadlocks. A closed and disposed form ends the wait, and Invoke
            // then throws, which the task captures.
            while (!WinForm.IsHandleCreated && !WinForm.IsDisposed)
            {
                Thread.Sleep(1);
            }
            // Runs the base class handlers on the UI thread; the worker blocks until they return.
            _form.Invoke(new EventHandler<BackgroundTaskEventArgs<TEventArgs>>(WinForm_CallStartExecutingHandlers), new object[] { this, eventArgs });
        }


        protected override void CallCompletedEventHandlers(BackgroundTaskEventArgs<TEventArgs> eventArgs)
        {
            while (!WinForm.IsHandleCreated && !WinForm.IsDisposed)
            {
                Thread.Sleep(1);
            }
            _form.Invoke(new EventHandler<BackgroundTaskEventArgs<TEventArgs>>(WinForm_CallCompletedHandlers), new object[] { this, eventArgs });
        }

        public override void CallBackgroundTaskExecutingEventHandlers(BackgroundTaskEventArgs<TEventArgs> eventArgs)
        {
            while (!WinForm.IsHandleCreated && !WinForm.IsDisposed)
            {
                Thread.Sleep(1);
            }
            _form.Invoke(new EventHandler<BackgroundTaskEventArgs<TEventArgs>>(WinForm_CallExecutingHandlers), new object[] { this, eventArgs });
        }
    }

    /// <summary>
    /// Version for tasks whose event data is a plain object.
    /// </summary>
    public class WinFormBackgroundTask : WinFormBackgroundTask<object>
    {
        public WinFormBackgroundTask(Form form)
            : base(form)
        {

        }
    }
}
