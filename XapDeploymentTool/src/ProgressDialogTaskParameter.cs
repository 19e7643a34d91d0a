using System;
using System.Windows;

namespace XapDeploymentTool
{
    /// <summary>
    /// Parameter for <see cref="ProgressDialogTask"/>
    /// </summary>
    internal class ProgressDialogTaskParameter
    {
        private object _executionParameter;
        private IProgressDialog _progressDialog;

        /// <summary>
        /// Gets the execution parameter.
        /// </summary>
        /// <value>The execution parameter.</value>
        public object ExecutionParameter
        {
            get { return _executionParameter; }
        }

        /// <summary>
        /// Gets the progress dialog.
        /// </summary>
        /// <value>The progress dialog.</value>
        public IProgressDialog ProgressDialog
        {
            get { return _progressDialog; }
        }

        /// <summary>
        /// Private so that an instance can only be created together with a dialog.
        /// </summary>
        private ProgressDialogTaskParameter()
            : base() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressDialogTaskParameter"/> class.
        /// </summary>
        /// <param name="progressDialog">The window to run in progress dialog.</param>
        /// <param name="executionParameter">The execution parameter that will be passed to actual execution.</param>
        public ProgressDialogTaskParameter(IProgressDialog progressDialog, object executionParameter)
            : this()
        {
            // The dialog is required, but the execution parameter may be null and is passed on as
            // given.
            if (progressDialog == null)
                throw new ArgumentNullException("progressDialog");
            _progressDialog = progressDialog;
            _executionParameter = executionParameter;
        }
    }
}
