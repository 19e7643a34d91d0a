/*
 * Couples a background task to a modal ProgressForm. The constructor subscribes three handlers:
 * the start and executing handlers copy value, range and text from the event args onto the form,
 * and the completion handler unlocks the form and sets its DialogResult, which closes it. Execute
 * starts the base task and then shows the dialog, so the caller stays blocked until completion.
 */
using System;
using System.Windows.Forms;
using XapDeploymentTool.BackgroundTasks;

namespace XapDeploymentTool.WMDeviceUtility {
    /// <summary>
    /// Immutable progress payload. Max and Min default to 0, and all three values being zero tells
    /// SetProgress to switch to marquee mode.
    /// </summary>
    public class ProgressDialogBlockingTaskEventArgs : EventArgs {
        int _value;
        int _max;
        int _min;
        string _title;
        string _description;

        private ProgressDialogBlockingTaskEventArgs() : base() {

        }

        public ProgressDialogBlockingTaskEventArgs(int value, int max = 0, int min = 0, string description = null, string title = null)
            : this() {
            _value = value;
            _max = max;
            _min = min;
            _title = title;
            _description = description;
        }
        public int Value { get { return _value; } }
        public int Max { get { return _max; } }
        public int Min { get { return _min; } }
        public string Title { get { return _title; } }
        public string Description { get { return _description; } }
    }

    public class ProgressDialogBlockingTask : WinFormBackgroundTask<ProgressDialogBlockingTaskEventArgs> {
        /// <summary>
        /// The form shows the task's progress and is closed when the task completes.
        /// </summary>
        public ProgressDialogBlockingTask(ProgressForm form)
            : base(form) {
            GenericStartExecuting += ProgressDialogBlockingTask_StartExecuting;
            GenericExecuting += ProgressDialogBlockingTask_Executing;
            GenericCompleted += ProgressDialogBlockingTask_Completed;
        }

        /// <summary>
        /// AllowClose must be set before DialogResult, because setting DialogResult on a modal form
        /// starts a close that FormClosing would otherwise cancel.
        /// </summary>
        private void ProgressDialogBlockingTask_Completed(object sender, BackgroundTaskEventArgs<ProgressDialogBlockingTaskEventArgs> e) {
            (WinForm as ProgressForm).AllowClose = true;
            WinForm.DialogResult = DialogResult.OK;
        }

        private void ProgressDialogBlockingTask_Executing(object sender, BackgroundTaskEventArgs<ProgressDialogBlockingTaskEventArgs> e) {
            // Null event args are ignored, leaving the form unchanged.
            if (e.EventArgs != null) {
                (WinForm as ProgressForm).SetProgress(e.EventArgs.Value, e.EventArgs.Max, e.EventArgs.Min);
                (WinForm as ProgressForm).SetText(e.EventArgs.Title, e.EventArgs.Description);
            }
        }

        private void ProgressDialogBlockingTask_StartExecuting(object sender, BackgroundTaskEventArgs<ProgressDialogBlockingTaskEventArgs> e) {
            if (e.EventArgs != null) {
                (WinForm as ProgressForm).SetProgress(e.EventArgs.Value, e.EventArgs.Max, e.EventArgs.Min);
                (WinForm as ProgressForm).SetText(e.EventArgs.Title, e.EventArgs.Description);
            }
        }

        public override void Execute(object parameter) {
            base.Execute(parameter);
            // ShowDialog returns only after the Completed handler sets DialogResult.
            WinForm.ShowDialog();
        }
    }
}
