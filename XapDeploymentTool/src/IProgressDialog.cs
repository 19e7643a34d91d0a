namespace XapDeploymentTool
{
    /// <summary>
    /// A progress dialog as a running task drives it: texts, bar and the user's cancel request.
    /// Its members touch the window, so they are used on the dialog's UI thread.
    /// </summary>
    public interface IProgressDialog
    {
        string StatusTitle { get; set; }

        string StatusDescription { get; set; }

        bool ProgressBarIsIndeterminate { get; set; }

        double ProgressBarMin { get; set; }

        double ProgressBarMax { get; set; }

        double ProgressBarValue { get; set; }

        /// <summary>
        /// Set once the user has asked to cancel; the task stops at its next check.
        /// </summary>
        bool Canceled { get; }
    }
}
