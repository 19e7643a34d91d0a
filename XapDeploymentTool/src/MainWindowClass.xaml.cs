/*
 * The main window lets the user pick a platform and a phone, build a list of .xap packages, and
 * run install, backup, restore, phone-details and isolated-store jobs on the chosen phone. Each
 * button handler first reads the selected phone, a snapshot of the package list and the settings
 * on the UI thread. It then passes a job lambda to RunProgressDialogTask, which disables the
 * window, runs the job as the task handler, and re-enables the window when the task completes.
 * Jobs report progress through GetProgressAction and hand back a value or an exception with
 * SetResult or SetCapturedException, both through the task context's ITaskResult. Loading the
 * window also starts an asynchronous version check that can open the upgrade web page.
 */
namespace XapDeploymentTool
{
    using Microsoft.SmartDevice.Connectivity;
    using System;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using XapDeploymentTool.BackgroundTasks;
    using XapDeploymentTool.Globalization;
    using XapDeploymentTool.UI;
    using XapDeploymentTool.Utilities;
    using XapDeploymentTool.WindowsPhoneUtilities;
    using XapDeploymentTool.XapUtilities;
    using Microsoft.Win32;

    /// <summary>
    /// Interaction logic for MainWindowClass.xaml: the phone pickers, the package list and the
    /// jobs on the chosen phone. Long jobs run on a <see cref="ProgressDialogTask"/>.
    /// </summary>
    public partial class MainWindowClass : Window
    {
        #region Private Members

        /// <summary>
        /// Bound to PackageList in the constructor, so adding or removing here updates the list on
        /// screen; jobs get a ToArray snapshot of it, not the live collection.
        /// </summary>
        private readonly ObservableCollection<XapFileInfo> _packages = new ObservableCollection<XapFileInfo>();
        /// <summary>
        /// Created in MainWindow_Loaded and null before that; it is kept so the page-address
        /// request can follow the version answer.
        /// </summary>
        private WPFUpgrade _upgrade;
        /// <summary>
        /// Cache behind LocalizationMgr; replaced whenever LocalizationManager.CurrentLocalization
        /// changes.
        /// </summary>
        private Globalization.Localization _localizationMgr;

        #endregion Private Members

        #region Contructors

        public MainWindowClass()
        {
            InitializeComponent();

            // Localization, with the XAML texts as fallback.
            this.Title = WPFUILocalization.GetLocalizedString(this.LocalizationMgr, this, "Title", this.Title);
            foreach (TextBlock label in new[] { PlatformLabel, PhoneLabel })
            {
                label.Text = WPFUILocalization.GetLocalizedString(this.LocalizationMgr, label, "Text", label.Text);
            }
            foreach (Button button in new[] { AddPackagesBtn, InstallBtn, BackupBtn, RestoreBtn, AppStoreBtn, PhoneDetailsBtn })
            {
                // Each button needs Content set in XAML, because its ToString() supplies the
                // fallback text.
                button.Content = WPFUILocalization.GetLocalizedString(this.LocalizationMgr, button, "Content", button.Content.ToString());
            }

            this.PackageList.ItemsSource = _packages;
        }

        #endregion Contructors

        #region Private Methods

        private Globalization.Localization LocalizationMgr
        {
            get
            {
                // The reference comparison picks up a change of the current localization on the
                // next read. Texts that were already set in the constructor keep the old language.
                if (_localizationMgr != LocalizationManager.CurrentLocalization)
                {
                    _localizationMgr = LocalizationManager.CurrentLocalization;
                }

                return _localizationMgr;
            }
        }

        private static AppConfiguration Settings
        {
            // Looked up anew on each read; button handlers copy it into a local, and the job
            // lambda captures that local.
            get { return AppConfigurationManager.Instance["Settings"]; }
        }

        private Device SelectedPhone
        {
            get { return (this.PhonePicker.SelectedItem as DisplayItem_Device).ToDevice(); }
        }

        /// <summary>
        /// Runs a job on a progress dialog task. An exception of the job is shown; otherwise
        /// completed, if any, runs on the UI thread with the task.
        /// </summary>
        private void RunProgressDialogTask(string titleName, string titleFallback, bool allowCancel,
            ParameterizedThreadStart job, Action<ProgressDialogTask> completed = null)
        {
            var task = new ProgressDialogTask(
                this, WPFUILocalization.GetLocalizedString(this.LocalizationMgr, this, titleName, titleFallback), null, allowCancel);
            // Attached before Execute, so the completion of even a quick job still runs this
            // handler.
            task.GenericCompleted += (sender, e) =>
            {
                // Re-enabling comes first, so the window becomes usable again whether the job
                // failed or not.
                this.IsEnabled = true;
                // A captured exception takes precedence, so completed is skipped; it only ever
                // sees tasks that finished without one.
                if (task.CapturedException != null)
                {
                    ExceptionProcessing.WPF_ShowExceptionMsgBox(task.CapturedException);
                }
                else if (completed != null)
                {
                    completed(task);
                }
            };
            task.TaskHandler = job;
            this.IsEnabled = false;
            task.Execute();
        }

        /// <summary>
        /// The progress callback of the WindowsPhoneUtility jobs, (0, total, done), drives the
        /// dialog; it answers false, to stop the job, once the user has canceled.
        /// </summary>
        private static Func<double, double, double, bool> GetProgressAction(object param)
        {
            // param is the BackgroundTaskParameter that the task gives its handler; its
            // ExecutionParameter carries the dialog whose Canceled flag is checked.
            var btParam = (BackgroundTaskParameter<WPFProgressBackgroundTaskEventArgs>)param;
            var progTaskParam = (ProgressDialogTaskParameter)btParam.ExecutionParameter;
            return (current, total, done) =>
            {
                // The current argument is dropped and 0 is sent as the minimum. Example: loading 3
                // files calls this with (0,3,0), (0,3,1) and (0,3,2) before each file, so the bar
                // shows 0, 1 and 2 of 3.
                btParam.BackgroundTaskContext.CallBackgroundTaskExecutingEventHandlers(
                    btParam, WPFProgressBackgroundTask.EventID_ProgressStep, new WPFProgressBackgroundTaskEventArgs(0, total, done, null));
                // Returning false tells the calling loop to stop before its next item.
                return !progTaskParam.ProgressDialog.Canceled;
            };
        }

        /// <summary>
        /// Stores the job's value on the task context, where the completion lambda reads it back as
        /// task.Result.
        /// </summary>
        private static void SetResult(object param, object result)
        {
            ((ITaskResult)((BackgroundTaskParameter<WPFProgressBackgroundTaskEventArgs>)param).BackgroundTaskContext).Result = result;
        }

        /// <summary>
        /// The backup and restore jobs return their failure as an Exception instead of throwing it.
        /// Storing it here lets RunProgressDialogTask show it like a thrown one and skip completed.
        /// </summary>
        private static void SetCapturedException(object param, Exception exception)
        {
            ((ITaskResult)((BackgroundTaskParameter<WPFProgressBackgroundTaskEventArgs>)param).BackgroundTaskContext).CapturedException = exception;
        }

        /// <summary>
        /// The backup file the user chose in the dialog, or null.
        /// </summary>
        private string AskForBackupFile(FileDialog fileDlg)
        {
            // The same filter serves saving a backup and opening one for restore.
            fileDlg.Filter = this.LocalizationMgr.GetLocalizedString("OpenDialog.FilterName.BackupFile", "App Backups (*.zip)") + "|*.zip";
            // ShowDialog returns bool?, so a canceled or closed dialog (false or null) gives null.
            return fileDlg.ShowDialog(this) == true ? fileDlg.FileName : null;
        }

        #endregion Private Methods

        #region Window Events

        /// <summary>
        /// Fills the pickers, then asks the upgrade service for the current version.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // A failure here, including the platform query, is shown in a message box and the
            // window stays open.
            try
            {
                this.PlatformPicker.ItemsSource = WindowsPhoneUtility.GetAllPlatforms().ToDisplayItems();
                // Selecting the first platform raises PlatformPicker_SelectionChanged, which fills
                // the phone picker.
                this.PlatformPicker.SelectedIndex = 0;

                _upgrade = new WPFUpgrade(this.Dispatcher);
                // Both handlers are attached before the request is made.
                _upgrade.WPF_GetCurrentVersionCompleted += Upgrade_GetCurrentVersionCompleted;
                _upgrade.WPF_GetUpgradeWebPageURLCompleted += Upgrade_GetUpgradeWebPageURLCompleted;
                _upgrade.AsyncGetCurrentVersion();
            }
            catch (Exception ex)
            {
                ExceptionProcessing.WPF_ShowExceptionMsgBox(ex);
            }
        }

        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            // Every edge gets the window's larger side, so the glass covers the whole client area;
            // for example, an 800 by 600 window gives 800 on all four sides.
            AeroGlassWndEffectHelper.ExtendGlassFrame(this,
                new Thickness(this.Width > this.Height ? this.Width : this.Height), Settings);
        }

        private void PlatformPicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var platform = this.PlatformPicker.SelectedItem as DisplayItem_Platform;
            // With no platform selected, the phone picker is emptied instead of queried.
            this.PhonePicker.ItemsSource = platform == null ? null : WindowsPhoneUtility.GetAllDevices(platform.ToPlatform()).ToDisplayItems();
            this.PhonePicker.SelectedIndex = 0;
        }

        /// <summary>
        /// A version above the program's own offers to open the upgrade page.
        /// </summary>
        private void Upgrade_GetCurrentVersionCompleted(object sender, Upgrade.GetCurrentVersionEventArgs e)
        {
            // Thanks to the && short-circuit, the message box only appears for a newer version.
            // Answering Yes requests the page address, which arrives in
            // Upgrade_GetUpgradeWebPageURLCompleted.
            if (e.CurrentVersion > typeof(MainWindowClass).Assembly.GetName().Version &&
                MessageBox.Show(
                    WPFUILocalization.GetFormatedLocalizedString(this.LocalizationMgr, this, "MsgBox.NewVersion.Text", e.CurrentVersion.ToString()),
                    WPFUILocalization.GetLocalizedString(this.LocalizationMgr, this, "MsgBox.NewVersion.Caption", null),
                    MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                _upgrade.AsyncGetUpgradeWebPageURL();
            }
        }

        private void Upgrade_GetUpgradeWebPageURLCompleted(object sender, Upgrade.GetUpgradeWebPageURLEventArgs e)
        {
            // The returned Process, possibly null, is disposed at once; the page itself stays
            // open.
            using (Process.Start(e.UpgradeWebPageURL))
            {
            }
        }

        #endregion Window Events

        #region Button Events

        /// <summary>
        /// Reads the chosen .xap files into the package list; a file that cannot be read is
        /// reported and the others are still added.
        /// </summary>
        private void AddPackagesBtn_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openDlg = new OpenFileDialog();
            openDlg.Filter = this.LocalizationMgr.GetLocalizedString("OpenDialog.FilterName.XapFile", "XAP Packages (*.xap)") + "|*.xap";
            openDlg.Multiselect = true;
            if (openDlg.ShowDialog(this) != true)
            {
                return;
            }

            // Copied to locals on the UI thread, because the job lambda runs on the task and must
            // not read the dialog or the settings manager.
            string[] fileNames = openDlg.FileNames;
            AppConfiguration settings = Settings;
            RunProgressDialogTask("Progress.AddPackages.Title", "Loading packages", true,
                param => SetResult(param, XapFileInfoUtility.GetXapFileInfoList(fileNames, GetProgressAction(param),
                    (fileName, ex) =>
                    {
                        // Invoke blocks the loader until the message box is closed. Returning true
                        // then moves on to the next file, and the failed file's entry stays null.
                        this.Dispatcher.Invoke(new Action<Exception>(ExceptionProcessing.WPF_ShowExceptionMsgBox), ex);
                        return true;
                    }, settings)),
                task =>
                {
                    // Null entries stand for unreadable files and for files after a cancel; they
                    // are filtered out so only loaded packages reach the list.
                    foreach (XapFileInfo xapFileInfo in ((XapFileInfo[])task.Result).Where(x => x != null))
                    {
                        _packages.Add(xapFileInfo);
                    }
                });
        }

        private void RemovePackageBtn_Click(object sender, RoutedEventArgs e)
        {
            // The remove button sits in a package row, so its DataContext is that row's package.
            _packages.Remove((XapFileInfo)((FrameworkElement)sender).DataContext);
        }

        /// <summary>
        /// Installs the listed packages on the chosen phone; Cancel stops before the next package.
        /// </summary>
        private void InstallBtn_Click(object sender, RoutedEventArgs e)
        {
            Device device = SelectedPhone;
            // The install and the completion loop both work on this snapshot.
            XapFileInfo[] xapFiles = _packages.ToArray();
            AppConfiguration settings = Settings;
            RunProgressDialogTask("Progress.Install.Title", "Installing", true,
                param => WindowsPhoneUtility.InstallXapFileIntoPhone(device, xapFiles, GetProgressAction(param), settings),
                task =>
                {
                    foreach (XapFileInfo xapFile in xapFiles)
                    {
                        // Runs only when no exception was captured; each package's Installed flag
                        // is set from the Status it has after the install.
                        xapFile.Installed = xapFile.Status == StatusType.Installed;
                    }
                });
        }

        private void BackupBtn_Click(object sender, RoutedEventArgs e)
        {
            // Backup uses a save dialog and restore an open dialog; null means the user canceled,
            // and no job starts.
            string backupFilePath = AskForBackupFile(new SaveFileDialog());
            if (backupFilePath == null)
            {
                return;
            }

            Device device = SelectedPhone;
            XapFileInfo[] xapFiles = _packages.ToArray();
            AppConfiguration settings = Settings;
            RunProgressDialogTask("Progress.Backup.Title", "Backing up", true,
                param => SetCapturedException(param, WindowsPhoneUtility.AppBackup(device, backupFilePath, xapFiles, GetProgressAction(param), settings)));
        }

        private void RestoreBtn_Click(object sender, RoutedEventArgs e)
        {
            string backupFilePath = AskForBackupFile(new OpenFileDialog());
            if (backupFilePath == null)
            {
                return;
            }

            Device device = SelectedPhone;
            AppConfiguration settings = Settings;
            RunProgressDialogTask("Progress.Restore.Title", "Restoring", true,
                param => SetCapturedException(param, WindowsPhoneUtility.AppRecovery(device, backupFilePath, GetProgressAction(param), settings)));
        }

        /// <summary>
        /// Opens the isolated store of the selected package once the phone says it is installed.
        /// </summary>
        private void AppStoreBtn_Click(object sender, RoutedEventArgs e)
        {
            var xapFile = this.PackageList.SelectedItem as XapFileInfo;
            if (xapFile == null)
            {
                return;
            }

            try
            {
                Device device = SelectedPhone;
                // ConnectToDevice returns its failure instead of throwing it, so it is rethrown
                // here and shown by the catch below.
                Exception connectException = WindowsPhoneUtility.ConnectToDevice(device, Settings);
                if (connectException != null)
                {
                    throw connectException;
                }
                // The finally disconnects even when the query throws. The store window opens only
                // after the disconnect and is given the device itself.
                try
                {
                    xapFile.Installed = device.IsApplicationInstalled(xapFile.AppGuid);
                }
                finally
                {
                    WindowsPhoneUtility.DisconnectDevice(device);
                }
                new AppIsolatedStore(this, device, xapFile).Show();
            }
            catch (Exception ex)
            {
                ExceptionProcessing.WPF_ShowExceptionMsgBox(ex);
            }
        }

        private void PhoneDetailsBtn_Click(object sender, RoutedEventArgs e)
        {
            Device device = SelectedPhone;
            AppConfiguration settings = Settings;
            // Cancel is off here, since QueryPhoneDetails gets no progress callback that could see
            // it.
            RunProgressDialogTask("Progress.PhoneDetails.Title", "Querying the phone", false,
                param => SetResult(param, WindowsPhoneUtility.QueryPhoneDetails(device, device.Id.ToString(), settings)),
                task =>
                {
                    // The cast relies on the job having stored a PhoneDetails through SetResult.
                    var details = (PhoneDetails)task.Result;
                    MessageBox.Show(this,
                        WPFUILocalization.GetFormatedLocalizedString(this.LocalizationMgr, this, "Strings.PhoneDetails",
                            details.DeviceInfo.Name, details.DeviceInfo.Make, details.DeviceInfo.Model, details.OSVersion,
                            details.SystemInfo.BatteryLifePercent.ToString()),
                        WPFUILocalization.GetLocalizedString(this.LocalizationMgr, this, "Strings.PhoneDetails.Caption", null),
                        MessageBoxButton.OK, MessageBoxImage.Information);
                });
        }

        #endregion Button Events
    }
}
