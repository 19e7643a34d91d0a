namespace XapDeploymentTool
{
    /// <summary>
    /// The texts a progress report carries to the <see cref="ProgressDialogTask"/> dialog; a blank
    /// one leaves the dialog's text as it is.
    /// </summary>
    public class ProgressDialogTaskAdditionalInfo
    {
        public string StatusTitle { get; private set; }

        public string StatusDescription { get; private set; }

        /// <summary>
        /// Gets the additional info for a progress report.
        /// </summary>
        /// <param name="statusTitle">The status title.</param>
        /// <param name="statusDescription">The status description.</param>
        public static ProgressDialogTaskAdditionalInfo GetAdditionalInfo(string statusTitle, string statusDescription)
        {
            return new ProgressDialogTaskAdditionalInfo { StatusTitle = statusTitle, StatusDescription = statusDescription };
        }
    }
}
