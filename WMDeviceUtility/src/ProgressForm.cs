/*
 * Fixed-size progress window with no control box, whose bar and labels are driven from outside
 * through SetProgress and SetText. FormClosing cancels every close attempt until AllowClose is
 * true, so the window stays up while work runs. It starts in marquee mode, with a localized window
 * title and preparing text.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace XapDeploymentTool.WMDeviceUtility {
    public class ProgressForm : Form {
        private IContainer components = null;

        #region Construction and Destruction
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Win Form Components Initialization
        private ProgressBar progressBar;
        private PictureBox pictureBox1;
        private Label ProgressTitleLabel;
        private Label DescriptionLabel;

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProgressForm));
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.ProgressTitleLabel = new System.Windows.Forms.Label();
            this.DescriptionLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // progressBar
            // 
            this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar.Location = new System.Drawing.Point(12, 119);
            this.progressBar.MarqueeAnimationSpeed = 20;
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(600, 23);
            this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar.TabIndex = 0;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::XapDeploymentTool.WMDeviceUtility.Properties.Resources.BigIcon;
            this.pictureBox1.Location = new System.Drawing.Point(12, 12);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(32, 32);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 1;
            this.pictureBox1.TabStop = false;
            // 
            // ProgressTitleLabel
            // 
            this.ProgressTitleLabel.AutoSize = true;
            this.ProgressTitleLabel.Font = new System.Drawing.Font("Microsoft YaHei", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ProgressTitleLabel.Location = new System.Drawing.Point(51, 12);
            this.ProgressTitleLabel.Name = "ProgressTitleLabel";
            this.ProgressTitleLabel.Size = new System.Drawing.Size(173, 31);
            this.ProgressTitleLabel.TabIndex = 2;
            this.ProgressTitleLabel.Text = "Processing ...";
            // 
            // DescriptionLabel
            // 
            this.DescriptionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.DescriptionLabel.Font = new System.Drawing.Font("Microsoft YaHei", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.DescriptionLabel.Location = new System.Drawing.Point(53, 56);
            this.DescriptionLabel.Name = "DescriptionLabel";
            this.DescriptionLabel.Size = new System.Drawing.Size(559, 48);
            this.DescriptionLabel.TabIndex = 3;
            this.DescriptionLabel.Text = "Preparing ...";
            // 
            // ProgressForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(624, 154);
            this.ControlBox = false;
            this.Controls.Add(this.DescriptionLabel);
            this.Controls.Add(this.ProgressTitleLabel);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.progressBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProgressForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "My Smart Phone Helper - Processing ...";
            this.FormClosing += new FormClosingEventHandler(ProgressForm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        #region Construction
        public ProgressForm()
            : base() {
            InitializeComponent();
            // Localizations
            this.Text = Globalization.LocalizationManager.CurrentLocalization.GetLocalizedString("WMDeviceUtility.Progress.Title.Window", this.Text);
            DescriptionLabel.Text = Globalization.LocalizationManager.CurrentLocalization.GetLocalizedString("WMDeviceUtility.Progress.Description.Preparing", DescriptionLabel.Text);
        }
        #endregion

        #region Events
        private void ProgressForm_FormClosing(object sender, FormClosingEventArgs e) {
            // While AllowClose is false, this also blocks closes started by Alt+F4 or by setting
            // DialogResult.
            e.Cancel = !_allowClose;
        }
        #endregion

        #region Properties
        private bool _allowClose;
        public bool AllowClose {
            get { return _allowClose; }
            set { _allowClose = value; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// All three arguments being zero resets the bar to its minimum and shows an indeterminate
        /// marquee; any other call switches to a continuous bar. A zero max or min leaves that
        /// bound unchanged, so value 40 with max 100 sets Maximum to 100 and Value to 40. Value
        /// must fall inside the resulting range, or ProgressBar throws.
        /// </summary>
        public void SetProgress(int value, int max = 0, int min = 0) {
            if (value == 0 && max == 0 && min == 0) {
                progressBar.Value = progressBar.Minimum;
                progressBar.Style = ProgressBarStyle.Marquee;
            } else {
                progressBar.Style = ProgressBarStyle.Continuous;
                if (max != 0)
                    progressBar.Maximum = max;
                if (min != 0)
                    progressBar.Minimum = min;
                progressBar.Value = value;
            }
        }

        /// <summary>
        /// Null or blank strings are skipped, so callers can update one label and keep the other's
        /// current text.
        /// </summary>
        public void SetText(string title = null, string description = null) {
            if (!string.IsNullOrWhiteSpace(title))
                ProgressTitleLabel.Text = title;
            if (!string.IsNullOrWhiteSpace(description))
                DescriptionLabel.Text = description;
        }
        #endregion
    }
}
