/*
 * Provides a modeless progress window behind IProgressDialog, opened and closed only through two
 * static methods. ShowProgressDialog builds the window, sets its owner, cancel button and texts,
 * shows it and returns at once. The caller then drives the bar and texts through the interface
 * properties, which write straight to WPF controls and so must run on the window's UI thread.
 * Every close request is vetoed until CloseProgressDialog sets _allowClose first. The cancel
 * button only raises a flag that the running work reads through Canceled. The window title, button
 * text and "Canceling" text come from the current localization.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using XapDeploymentTool.BackgroundTasks;
using XapDeploymentTool.Globalization;
using XapDeploymentTool.UI;
using XapDeploymentTool.Utilities;

namespace XapDeploymentTool
{
    /// <summary>
    /// Interaction logic for ProgressDialog.xaml
    /// </summary>
    public partial class ProgressDialog : Window, IProgressDialog
    {
        /// <summary>
        /// Only CloseProgressDialog sets this; while it is false, Window_Closing cancels every
        /// close, including the title-bar button.
        /// </summary>
        private bool _allowClose = false;
        /// <summary>
        /// Never reset once set; the work itself is not stopped here, it can only see this through
        /// Canceled.
        /// </summary>
        private bool _progressCanceled = false;

        /// <summary>
        /// Shows the progress dialog.
        /// This function should only be called in main application thread. It returns immediately.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="statusTitle">The status title.</param>
        /// <param name="statusDescription">The status description.</param>
        /// <param name="allowCancel">if set to <c>true</c> to allow cancel.</param>
        /// <returns><see cref="IProgressDialog"/> instance.</returns>
        public static IProgressDialog ShowProgressDialog(Window owner, string statusTitle, string statusDescription, bool allowCancel = false)
        {
            var progressDialog = new ProgressDialog();
            // With no owner given, the main window becomes the owner, so the dialog stays in front
            // of it.
            if (owner != null)
            {
                progressDialog.Owner = owner;
            }
            else
            {
                progressDialog.Owner = Application.Current.MainWindow;
            }
            // Hidden, unlike Collapsed, keeps the button's layout space, so the layout does not
            // shift between the two modes.
            progressDialog.CancelBtn.Visibility = allowCancel ? Visibility.Visible : Visibility.Hidden;
            progressDialog.StatusTitleTextBlock.Text = statusTitle;
            progressDialog.StatusDescriptionTextBlock.Text = statusDescription;
            // Show rather than ShowDialog, so this returns immediately and the caller keeps the UI
            // thread.
            progressDialog.Show();
            progressDialog.Focus();
            return progressDialog;
        }

        /// <summary>
        /// Closes the progress dialog.
        /// This function should only be called in main application thread. It returns immediately.
        /// </summary>
        /// <param name="progressDialog">The progress dialog.</param>
        public static void CloseProgressDialog(IProgressDialog progressDialog)
        {
            ((ProgressDialog)progressDialog)._allowClose = true;
            ((ProgressDialog)progressDialog).Close();
        }

        private XapDeploymentTool.Globalization.Localization _localizationMgr;
        private XapDeploymentTool.Globalization.Localization LocalizationMgr
        {
            get
            {
                // Re-reads LocalizationManager on each access, so lookups follow a language change
                // made after this window was created.
                if (_localizationMgr != LocalizationManager.CurrentLocalization)
                {
                    _localizationMgr = LocalizationManager.CurrentLocalization;
                }
                return _localizationMgr;
            }
        }

        private ProgressDialog()
        {
            this.InitializeComponent();

            // The title from XAML is passed as the default text for the lookup.
            this.Title = WPFUILocalization.GetLocalizedString(this.LocalizationMgr, this, "Title", this.Title);

            this.CancelBtn.Content = WPFUILocalization.GetLocalizedString(this.LocalizationMgr, this.CancelBtn, "Content", this.CancelBtn.Content.ToString());
        }

        #region IProgressDialog Members
        public string StatusTitle
        {
            get { return this.StatusTitleTextBlock.Text; }
            set { this.StatusTitleTextBlock.Text = value; }
        }

        public string StatusDescription
        {
            get { return this.StatusDescriptionTextBlock.Text; }
            set { this.StatusDescriptionTextBlock.Text = value; }
        }

        /// <summary>
        /// While true, the bar animates on its own and Min, Max and Value are not shown.
        /// </summary>
        public bool ProgressBarIsIndeterminate
        {
            get { return this.ProgressBar.IsIndeterminate; }
            set { this.ProgressBar.IsIndeterminate = value; }
        }

        public double ProgressBarMin
        {
            get { return this.ProgressBar.Minimum; }
            set { this.ProgressBar.Minimum = value; }
        }

        public double ProgressBarMax
        {
            get { return this.ProgressBar.Maximum; }
            set { this.ProgressBar.Maximum = value; }
        }

        /// <summary>
        /// WPF coerces Value into the Min..Max range: with 0..10, setting 15 shows 10.
        /// </summary>
        public double ProgressBarValue
        {
            get { return this.ProgressBar.Value; }
            set { this.ProgressBar.Value = value; }
        }

        public bool Canceled
        {
            get
            {
                return _progressCanceled;
            }
        }
        #endregion

        #region control events

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Cancel is the inverse of _allowClose, so a close is vetoed unless it comes through
            // CloseProgressDialog.
            e.Cancel = !_allowClose;
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // Disabling the button makes further clicks do nothing; the window stays open until
            // CloseProgressDialog is called.
            this.CancelBtn.IsEnabled = false;
            _progressCanceled = true;
            // Looks up the resource key "Strings.Canceling" and passes "Canceling" as its default.
            this.StatusDescriptionTextBlock.Text = WPFUILocalization.GetLocalizedString(this.LocalizationMgr, this, @"Strings.Canceling", "Canceling");

        }

        /// <summary>
        /// Each glass margin is as large as the window's larger side, so the margins reach across
        /// the whole window.
        /// </summary>
        private void ProcessingWindow_SourceInitialized(object sender, EventArgs e)
        {
            //Extend glass frame to accentuate aero glass 
            AeroGlassWndEffectHelper.ExtendGlassFrame(this, new Thickness(this.Width > this.Height ? this.Width : this.Height), AppConfigurationManager.Instance["Settings"]);
        }
        #endregion
    }
}
