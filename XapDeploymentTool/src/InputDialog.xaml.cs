using System.Windows;
using XapDeploymentTool.Globalization;
using XapDeploymentTool.UI;
using XapDeploymentTool.Utilities;
namespace XapDeploymentTool
{
    /// <summary>
    /// Interaction logic for InputDialog.xaml
    /// InputWindow is a window that is used for receive user's input text.
    /// </summary>
    public partial class InputDialog : Window
    {

        /// <summary>
        /// Stays null unless OK is clicked. Cancel, Esc or the title bar close button all leave
        /// Result null.
        /// </summary>
        InputDialogResult _result;

        public enum InputDialogResponse
        {
            OK,
            Cancel
        }

        /// <summary>
        /// Result of <see cref="XapDeploymentTool.InputDialog"/> instance.
        /// </summary>
        public class InputDialogResult
        {
            public readonly InputDialogResponse Response;
            public readonly string InputValue;

            public InputDialogResult(InputDialogResponse response, string inputValue)
            {
                this.Response = response;
                this.InputValue = inputValue;
            }
        }

        /// <summary>
        /// Result returned by ShowDialog method.
        /// </summary>
        public InputDialogResult Result
        {
            get { return _result; }
        }

        /// <summary>
        /// Private so that the title, description and default value are always supplied.
        /// </summary>
        private InputDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InputDialog"/> class.
        /// </summary>
        /// <param name="title">The title text.</param>
        /// <param name="description">The description text.</param>
        /// <param name="defaultValue">The default value.</param>
        public InputDialog(string title, string description, string defaultValue)
            :this()
        {
            this.Title = title;
            this.DescriptionTextBlock.Text = description;
            this.InputTextBox.Text = defaultValue;
            // The XAML text is used as the fallback when no localized string is found.
            this.OKBtn.Content = WPFUILocalization.GetLocalizedString(LocalizationManager.CurrentLocalization,this.OKBtn, "Content", this.OKBtn.Content.ToString());
            this.CancelBtn.Content = WPFUILocalization.GetLocalizedString(LocalizationManager.CurrentLocalization, this.CancelBtn, "Content", this.CancelBtn.Content.ToString());
        }

        #region Button Events

        void OKBtn_Click(object sender, RoutedEventArgs e)
        {
            // The result is stored before DialogResult is set, because setting it closes the
            // window and returns from ShowDialog.
            this._result = new InputDialogResult(InputDialogResponse.OK, this.InputTextBox.Text);
            this.DialogResult = true;
        }

        void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // No result is stored, so callers must check Result for null before reading Response.
            // Setting DialogResult is only valid when the window was opened with ShowDialog.
            this.DialogResult = false;
        }
        #endregion

        #region Window Events
        private void Window_SourceInitialized(object sender, System.EventArgs e)
        {
            //Extend glass frame to accentuate aero glass 
            AeroGlassWndEffectHelper.ExtendGlassFrame(this, new Thickness(this.Width > this.Height ? this.Width : this.Height), AppConfigurationManager.Instance["Settings"]);
        }
        #endregion
    }
}
