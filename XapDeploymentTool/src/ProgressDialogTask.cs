using System;
using System.Windows;
using System.Windows.Threading;
using XapDeploymentTool.BackgroundTasks;

namespace XapDeploymentTool
{
    /// <summary>
    /// A special background task that will display a progress dialog automatically
    /// </summary>
    public class ProgressDialogTask : WPFProgressBackgroundTask
    {
        /// <summary>
        /// Shown by the Dispatcher constructor, owned by the main window unless the Window
        /// constructor names another owner.
        /// </summary>
        private IProgressDialog _progressDialog = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressDialogTask"/> class.
        /// </summary>
        /// <param name="wpfDispatcher">The WPF dispatcher.</param>
        /// <param name="statusTitle">The status title.</param>
        /// <param name="statusDescription">The status description.</param>
        /// <param name="allowCancel">if set to <c>true</c> [allow cancel].</param>
        public ProgressDialogTask(Dispatcher wpfDispatcher, string statusTitle, string statusDescription, bool allowCancel)
            : base(wpfDispatcher)
        {
            // The handlers must be attached here, because both constructors rely on this one to
            // subscribe them before any progress event is raised.
            this.ProgressInitializing += new EventHandler<WPFProgressBackgroundTaskEventArgs>(ProgressDialogTask_ProgressInitializing);
            this.ProgressFinalizing += new EventHandler<WPFProgressBackgroundTaskEventArgs>(ProgressDialogTask_ProgressFinalizing);
            this.ProgressStep += new EventHandler<WPFProgressBackgroundTaskEventArgs>(ProgressDialogTask_ProgressStep);
            // ShowProgressDialog must be called on the main application thread, so build the task
            // there.
            _progressDialog = ProgressDialog.ShowProgressDialog(null, statusTitle, statusDescription, allowCancel);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressDialogTask"/> class.
        /// </summary>
        /// <param name="wpfWnd">The WPF wnd.</param>
        /// <param name="statusTitle">The status title.</param>
        /// <param name="statusDescription">The status description.</param>
        /// <param name="allowCancel">if set to <c>true</c> [allow cancel].</param>
        public ProgressDialogTask(Window wpfWnd, string statusTitle, string statusDescription, bool allowCancel)
            : this(wpfWnd.Dispatcher, statusTitle, statusDescription, allowCancel)
        {
            // This runs after this(...) has subscribed the handlers and shown the dialog, which
            // then belongs to the given window.
            ((Window)_progressDialog).Owner = wpfWnd;
        }

        void ProgressDialogTask_ProgressStep(object sender, WPFProgressBackgroundTaskEventArgs e)
        {
            // The bar is indeterminate only when min, max and value are all zero. For example,
            // (0,0,0) gives a moving bar, while (0,100,0) gives an empty determinate bar.
            _progressDialog.ProgressBarIsIndeterminate = e.MaxValue == e.MinValue && e.MinValue == e.Value && e.Value == 0;
            _progressDialog.ProgressBarMax = e.MaxValue;
            _progressDialog.ProgressBarMin = e.MinValue;
            _progressDialog.ProgressBarValue = e.Value;

            if (e.AdditionalInfo != null)
            {
                ProgressDialogTaskAdditionalInfo info = e.AdditionalInfo as ProgressDialogTaskAdditionalInfo;
                // A blank title or description keeps the current text, so a step can update just
                // one of them. AdditionalInfo is expected to be a
                // ProgressDialogTaskAdditionalInfo.
                if (!string.IsNullOrWhiteSpace(info.StatusTitle))
                {
                    _progressDialog.StatusTitle = info.StatusTitle;
                }
                if (!string.IsNullOrWhiteSpace(info.StatusDescription))
                {
                    _progressDialog.StatusDescription = info.StatusDescription;
                }
            }
        }

        void ProgressDialogTask_ProgressFinalizing(object sender, WPFProgressBackgroundTaskEventArgs e)
        {
            // This must go through CloseProgressDialog, which lifts the close guard; a plain Close
            // would be cancelled by the dialog's Closing handler.
            ProgressDialog.CloseProgressDialog(_progressDialog);
        }

        void ProgressDialogTask_ProgressInitializing(object sender, WPFProgressBackgroundTaskEventArgs e)
        {
            // Uses the same mapping as ProgressStep, applied to the first report.
            _progressDialog.ProgressBarIsIndeterminate = e.MaxValue == e.MinValue && e.MinValue == e.Value && e.Value == 0;
            _progressDialog.ProgressBarMax = e.MaxValue;
            _progressDialog.ProgressBarMin = e.MinValue;
            _progressDialog.ProgressBarValue = e.Value;
            if (e.AdditionalInfo != null)
            {
                ProgressDialogTaskAdditionalInfo info = e.AdditionalInfo as ProgressDialogTaskAdditionalInfo;
                if (!string.IsNullOrWhiteSpace(info.StatusTitle))
                {
                    _progressDialog.StatusTitle = info.StatusTitle;
                }
                if (!string.IsNullOrWhiteSpace(info.StatusDescription))
                {
                    _progressDialog.StatusDescription = info.StatusDescription;
                }
            }
        }

        /// <summary>
        /// Executes the task. Called only by base.Execute in a global exception catch wrapper
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        public override void Execute(object parameter)
        {
            // The dialog travels with the caller's parameter so the work can read Canceled and
            // update the text. The caller's own value is kept as ExecutionParameter.
            parameter = new ProgressDialogTaskParameter(_progressDialog, parameter);
            base.Execute(parameter);
        }
    }
}
