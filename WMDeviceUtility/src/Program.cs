/*
 * Command-line entry point that parses switches into an Arguments record, loads an optional
 * warning level from per-user configuration, then runs one device command and reports its outcome
 * through Environment.ExitCode. Backup and restore each run WMDeviceService work inside a
 * ProgressDialogBlockingTask, whose modal ProgressForm keeps Main blocked until the work ends.
 * Progress callbacks from that work become localized title and description text through
 * GetLocalizedProgressInfo. Failures come back as returned exceptions rather than throws. Main
 * rethrows them after setting the exit code, and one shared catch block turns them into message
 * boxes.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.WindowsMobile.DeviceUpdate;
using XapDeploymentTool.BackgroundTasks;
using XapDeploymentTool.Utilities;
using XapDeploymentTool.WindowsPhoneUtilities;
using XapDeploymentTool.Globalization;

namespace XapDeploymentTool.WMDeviceUtility {
    class Program {
        #region Constants

        /// <summary>
        /// Built once, when the class is initialized, from the working directory at that moment. It
        /// is passed to FullOSBackup as its second path, alongside the user's /filepath value.
        /// </summary>
        private static readonly string FakeBackupPath = string.Concat(
            Directory.GetCurrentDirectory(),
            "\\fakeupdate.cab"
        );

        #endregion

        #region Application Exit Code
        /// <summary>
        /// Negative codes mark argument problems found before any device work; 101 to 104 mark a
        /// failure inside the matching command.
        /// </summary>
        const int ExitCode_Successfully = 0;
        const int ExitCode_NoCommand = -1;
        const int ExitCode_ArgumentsInvalid = -2;
        const int ExitCode_FilePathNotExists = -3;
        const int ExitCode_DeviceIDInvalid = -4;
        const int ExitCode_DeviceIDNotExists = -5;
        const int ExitCode_InfoQueryGeneralException = 101;
        const int ExitCode_BackupGeneralException = 102;
        const int ExitCode_RestoreGeneralException = 103;
        const int ExitCode_ListDevicesGeneralException = 104;
        #endregion

        #region Args
        /// <summary>
        /// Plain holder filled by ParseArgs. Command defaults to None because None is the enum's
        /// first member, and FilePath and DeviceID stay null unless their switches appear.
        /// </summary>
        class Arguments {
            public enum MainCommand {
                None, InfoQuery, Backup, Recovery, ListDevices
            }

            public MainCommand Command;
            // InfoQuery & Backup & Restore Used
            public string FilePath;
            // InfoQuery & Backup & Restore Used
            public string DeviceID;
        }
        #endregion

        #region Main
        [STAThread]
        static void Main(string[] args) {
            #region Parse arguments
            Arguments arguments;
            try {
                // ParseArgs throws when /filepath or /deviceid is the last argument, because it
                // reads args[i + 1]; that failure lands here as exit code -2.
                arguments = ParseArgs(args);
            }
            catch {
                Environment.ExitCode = ExitCode_ArgumentsInvalid;
                return;
            }
            // None means no command switch was given at all, for example only "/filepath x.cab".
            switch (arguments.Command) {
                case Arguments.MainCommand.None:
                    Environment.ExitCode = ExitCode_NoCommand;
                    return;
                default:
                    break;
            }
            switch (arguments.Command) {
                case Arguments.MainCommand.Recovery:
                    // Only restore checks up front that its file exists; the other commands pass
                    // FilePath on unchecked.
                    if (!File.Exists(arguments.FilePath)) {
                        Environment.ExitCode = ExitCode_FilePathNotExists;
                        return;
                    }
                    break;
            }
            #endregion

            #region Configuration Processing
            try {
                // Check Configuration
                string configurationSubDirName = ConfigurationManager.AppSettings.Get("ConfigurationSubDir");
                // With no ConfigurationSubDir setting, or no stored app configuration, the level
                // falls back to WarningLevel.All. Any exception here is swallowed, so
                // configuration problems never stop the command.
                if (!String.IsNullOrWhiteSpace(configurationSubDirName)) {
                    // Redirect Default Configuration Directory
                    AppConfigurationManager.DefaultConfigurationDir = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                        configurationSubDirName
                    );
                    // Check First Run
                    var appConfiguration = AppConfigurationManager.Instance.ObtainAppConfig("WMDeviceUtility.config");
                    if (appConfiguration != null) {
                        // The stored value is converted to int and cast to the flags enum, so 1
                        // selects WithoutInfoQuery. A non-numeric value throws and lands in the
                        // catch below.
                        MsgBoxWarningLevel = (WarningLevel)Convert.ToInt32(AppConfigurationManager.Instance["WMDeviceUtility"]["WarningLevel"]);
                    } else {
                        MsgBoxWarningLevel = WarningLevel.All;
                    }
                }else{
                    MsgBoxWarningLevel = WarningLevel.All;
                }
            }
            catch {
                MsgBoxWarningLevel = WarningLevel.All;
            }
            #endregion
            #region Application Run
            // Both calls must come before any form is created; SetCompatibleTextRenderingDefault
            // throws once a window exists.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            try {
                // Common Command
                switch (arguments.Command) {
                    case Arguments.MainCommand.InfoQuery:
                        var infoQueryException = WMDeviceService.QueryDeviceInfo(arguments.DeviceID, arguments.FilePath);
                        if (infoQueryException != null) {
                            // The exit code is set even when the failure is kept quiet, so callers
                            // still see 101.
                            Environment.ExitCode = ExitCode_InfoQueryGeneralException;
                            // A quiet info query does not throw
                            if (!MsgBoxWarningLevel.HasFlag(WarningLevel.WithoutInfoQuery))
                                throw infoQueryException;
                        }
                        break;
                    case Arguments.MainCommand.Backup:
                        // Blocks until the progress dialog closes, then returns the worker's
                        // exception or null.
                        var backupException = PhoneBackup(arguments);
                        if (backupException != null) {
                            Environment.ExitCode = ExitCode_BackupGeneralException;
                            throw backupException;
                        }
                        break;
                    case Arguments.MainCommand.Recovery:
                        var restoreException = PhoneRestore(arguments);
                        if (restoreException != null) {
                            Environment.ExitCode = ExitCode_RestoreGeneralException;
                            throw restoreException;
                        }
                        break;
                    case Arguments.MainCommand.ListDevices:
                        // Writes one block per device to standard output; an empty list prints
                        // nothing and leaves the exit code at 0.
                        var devices = WMDeviceService.ListDeviceInfo();
                        foreach (var deviceInfo in devices) {
                            Console.WriteLine();
                            Console.WriteLine("Device Name: " + deviceInfo.Name);
                            Console.WriteLine("UniqueIdentifier: " + deviceInfo.UniqueIdentifier);
                            Console.WriteLine("PNP Path: " + deviceInfo.PnPPath);
                            Console.WriteLine("OS Type: " + deviceInfo.OS);
                            Console.WriteLine("OS Version: " + deviceInfo.OSVersion);
                            Console.WriteLine("------------------------------------------------------");
                        }
                        break;
                }
            } catch (Exception generalEx) {
                // Unauthorized access and no-device failures get localized messages; the exit code
                // already set by the command is left unchanged. Listing sets none before it throws.
                if (arguments.Command == Arguments.MainCommand.ListDevices)
                    Environment.ExitCode = ExitCode_ListDevicesGeneralException;
                // A failed info query arrives here only when the warning level lacks
                // WithoutInfoQuery, while backup and restore failures always do.
                if (generalEx is UnauthorizedAccessException) {
                    MessageBox.Show(
                        LocalizationManager.CurrentLocalization.GetLocalizedString("WMDeviceUtility.MsgBox.UnauthorizedAccessException.Text", null),
                        LocalizationManager.CurrentLocalization.GetLocalizedString("WMDeviceUtility.MsgBox.UnauthorizedAccessException.Caption", null),
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                } else if (generalEx is WMDeviceService.NoDeviceConnectedException) {
                    MessageBox.Show(
                        LocalizationManager.CurrentLocalization.GetLocalizedString("WMDeviceUtility.MsgBox.NoDeviceConnectedException.Text", null),
                        LocalizationManager.CurrentLocalization.GetLocalizedString("WMDeviceUtility.MsgBox.NoDeviceConnectedException.Caption", null),
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                } else
                    // Show exception by default
                    ExceptionProcessing.WinForms_ShowExceptionMsgBox(generalEx);
            }
            #endregion
        }

        #region MessageBox
        /// <summary>
        /// Flags enum whose zero member All means every message is shown; HasFlag(WithoutInfoQuery)
        /// is true only when bit 1 is set.
        /// </summary>
        [Flags]
        private enum WarningLevel {
            All = 0,
            WithoutInfoQuery = 1,
        }


        /// <summary>
        /// Shared between the configuration step and the info-query branch of Main; it stays All
        /// unless configuration supplies another level.
        /// </summary>
        private static WarningLevel MsgBoxWarningLevel = WarningLevel.All;
        #endregion

        #region Parsing Arguments
        /// <summary>
        /// Reads switches case-insensitively in one pass. Unknown tokens are skipped, the last
        /// command switch wins, and /filepath or /deviceid take the next token as their value. For
        /// example, "/BACKUP /deviceid 42 /filepath out.cab" yields Backup with DeviceID "42" and
        /// FilePath "out.cab".
        /// </summary>
        private static Arguments ParseArgs(string[] args) {
            int i = 0;
            string arg = null;
            Arguments procArgs = new Arguments();
            while (i < args.Length) {
                arg = args[i].ToLower();
                switch (arg) {
                    case "/infoquery":
                        procArgs.Command = Arguments.MainCommand.InfoQuery;
                        break;
                    case "/backup":
                        procArgs.Command = Arguments.MainCommand.Backup;
                        break;
                    case "/restore":
                        procArgs.Command = Arguments.MainCommand.Recovery;
                        break;
                    case "/listdevices":
                        procArgs.Command = Arguments.MainCommand.ListDevices;
                        break;
                    case "/filepath":
                        // This i++ plus the one after the switch skips the value token, so a value
                        // that looks like a switch is still taken as data.
                        procArgs.FilePath = args[i + 1]; i++;
                        break;
                    case "/deviceid":
                        procArgs.DeviceID = args[i + 1]; i++;
                        break;
                }
                i++;
            }
            return procArgs;
        }
        #endregion
        #endregion
        #region Execution
        #region PhoneBackup
        /// <summary>
        /// Runs on the background task. Each progress report is translated to localized text and
        /// passed to the form's Executing handler with event ID 0.
        /// </summary>
        private static void PhoneBackup_Execute(object parameter) {
            // Both as-casts give null on a mismatched type, and the member accesses that follow
            // would then throw. ExecutionParameter is expected to be the Arguments that
            // PhoneBackup passes to Execute.
            var btpParam = parameter as BackgroundTaskParameter<ProgressDialogBlockingTaskEventArgs>;
            var executionParameter = btpParam.ExecutionParameter as Arguments;
            // FullOSBackup reports failure by returning an exception, which is stored on the task
            // context instead of being thrown.
            var wmBackupException = WMDeviceService.FullOSBackup(
                executionParameter.DeviceID,
                FakeBackupPath,
                executionParameter.FilePath,
                progressInfo => {
                    string pTitle, pDescription;
                    GetLocalizedProgressInfo(progressInfo, out pTitle, out pDescription);
                    btpParam.BackgroundTaskContext.CallBackgroundTaskExecutingEventHandlers(
                        backgroundTaskParam: btpParam,
                        eventID: 0,
                        eventArgs: new ProgressDialogBlockingTaskEventArgs(
                                value: progressInfo.Value,
                                max: progressInfo.Max,
                                min: progressInfo.Min,
                                title: pTitle,
                                description: pDescription
                            )
                    );
                }
            );
            ((ITaskResult)btpParam.BackgroundTaskContext).CapturedException = wmBackupException;
        }

        private static Exception PhoneBackup(Arguments args) {
            // The using block disposes the form once the modal dialog returns, so each command
            // gets a fresh ProgressForm.
            using (ProgressForm form = new ProgressForm()) {
                var dialogTask = new ProgressDialogBlockingTask(form);
                dialogTask.TaskHandler = PhoneBackup_Execute;
                dialogTask.Execute(args);
                // Null means the backup succeeded; otherwise Main sets exit code 102 and rethrows
                // it.
                return dialogTask.CapturedException;
            }
        }
        #endregion
        #region Misc Methods
        /// <summary>
        /// Maps phrase flags to a title and description. Checks run in order and later matches
        /// overwrite earlier ones, so Restoring beats Backingup for the title, and Completed beats
        /// Zipping or Unzipping for the description. With neither Backingup nor Restoring set, the
        /// title falls back to Processing. The description can stay empty, and SetText then keeps
        /// the previous text.
        /// </summary>
        private static void GetLocalizedProgressInfo(
            WMDeviceService.ProgressInfo progressInfo,
            out string title,
            out string description) {
            title = "";
            description = "";
            if (progressInfo.Phrase.HasFlag(WMDeviceService.ProgressPhrase.Backingup)) {
                title = LocalizationManager.CurrentLocalization.GetLocalizedString("WMDeviceUtility.Progress.Title.BackingUp", "Backing up ...");
            }
            if (progressInfo.Phrase.HasFlag(WMDeviceService.ProgressPhrase.Restoring)) {
                title = LocalizationManager.CurrentLocalization.GetLocalizedString("WMDeviceUtility.Progress.Title.Restoring", "Restoring ...");
            }
            if (string.IsNullOrWhiteSpace(title))
                title = LocalizationManager.CurrentLocalization.GetLocalizedString("WMDeviceUtility.Progress.Title.Processing", "Processing ...");

            if (progressInfo.Phrase.HasFlag(WMDeviceService.ProgressPhrase.None) ||
                progressInfo.Phrase.HasFlag(WMDeviceService.ProgressPhrase.Preparing)) {
                description = LocalizationManager.CurrentLocalization.GetLocalizedString("WMDeviceUtility.Progress.Description.Preparing", "Preparing ...");
            }
            if (progressInfo.Phrase.HasFlag(WMDeviceService.ProgressPhrase.Backingup) ||
                progressInfo.Phrase.HasFlag(WMDeviceService.ProgressPhrase.Restoring)) {
                // During backup or restore, the service's own Description text is shown as is,
                // without localization.
                description = progressInfo.Description;
            }
            if (progressInfo.Phrase.HasFlag(WMDeviceService.ProgressPhrase.Zipping)) {
                description = LocalizationManager.CurrentLocalization.GetLocalizedString("WMDeviceUtility.Progress.Description.Zipping", "Zipping ...");
            }
            if (progressInfo.Phrase.HasFlag(WMDeviceService.ProgressPhrase.Unzipping)) {
                description = LocalizationManager.CurrentLocalization.GetLocalizedString("WMDeviceUtility.Progress.Description.Unzipping", "Unzipping ...");
            }
            if (progressInfo.Phrase.HasFlag(WMDeviceService.ProgressPhrase.Completed)) {
                description = LocalizationManager.CurrentLocalization.GetLocalizedString("WMDeviceUtility.Progress.Description.Completed", "Completed.");
            }
        }
        #endregion
        #region PhoneRestore
        private static void PhoneRestore_Execute(object parameter) {
            var btpParam = parameter as BackgroundTaskParameter<ProgressDialogBlockingTaskEventArgs>;
            var executionParameter = btpParam.ExecutionParameter as Arguments;
            // Mirrors PhoneBackup_Execute, but FullOSRestore takes only the device ID and the
            // restore file, which Main has already checked exists.
            var wmRestoreException = WMDeviceService.FullOSRestore(
                executionParameter.DeviceID,
                executionParameter.FilePath,
                 progressInfo => {
                     string pTitle, pDescription;
                     GetLocalizedProgressInfo(progressInfo, out pTitle, out pDescription);
                     btpParam.BackgroundTaskContext.CallBackgroundTaskExecutingEventHandlers(
                         backgroundTaskParam: btpParam,
                         eventID: 0,
                         eventArgs: new ProgressDialogBlockingTaskEventArgs(
                                 value: progressInfo.Value,
                                 max: progressInfo.Max,
                                 min: progressInfo.Min,
                                 title: pTitle,
                                 description: pDescription
                             )
                     );
                 }
            );
            ((ITaskResult)btpParam.BackgroundTaskContext).CapturedException = wmRestoreException;
        }

        private static Exception PhoneRestore(Arguments args) {
            using (ProgressForm form = new ProgressForm()) {
                var dialogTask = new ProgressDialogBlockingTask(form);
                dialogTask.TaskHandler = PhoneRestore_Execute;
                dialogTask.Execute(args);
                // Null means the restore succeeded; otherwise Main sets exit code 103 and rethrows
                // it.
                return dialogTask.CapturedException;
            }
        }
        #endregion
        #endregion

    }
}
