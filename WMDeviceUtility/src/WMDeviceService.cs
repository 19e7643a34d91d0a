/*
 * Backs up and restores a phone's whole OS through the DeviceUpdate device manager, and reads the
 * details of connected phones. A backup acquires the device, runs a full OS backup update, reboots
 * it into the Compact OS and releases it, then zips the newest restore point folder under local
 * application data into one file. A restore reads the manifest inside such a zip, checks its
 * device ID, unpacks it into that same RestorePoint folder and then asks the device to restore.
 * Each operation first closes any Zune processes, and progress goes out through one reused
 * ProgressInfo object whose phase flags are combined.
 */
using Microsoft.WindowsMobile.DeviceUpdate;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using XapDeploymentTool.Utilities;

namespace XapDeploymentTool.WMDeviceUtility
{
    public static class WMDeviceService
    {
        /// <summary>
        /// Carries the IErrorInfo returned by a failed device Update or Restore call; the exception
        /// message is the default one, so callers read ErrorInfo for the details.
        /// </summary>
        public class DeviceException : Exception
        {
            public readonly IErrorInfo ErrorInfo;
            private DeviceException() : base()
            {
            }

            public DeviceException(IErrorInfo errorInfo) : this()
            {
                this.ErrorInfo = errorInfo;
            }
        }

        /// <summary>
        /// Thrown when no device ID is given and GetConnectedDeviceInfo returns an empty array.
        /// </summary>
        public class NoDeviceConnectedException : Exception
        {
            public NoDeviceConnectedException() : base()
            {
            }

            public NoDeviceConnectedException(string message) : base(message)
            {
            }
        }

        /// <summary>
        /// Each value is a single bit, so one report combines an operation (Backingup or Restoring)
        /// with its stage, e.g. Backingup | Zipping while the restore point is being compressed.
        /// </summary>
        [Flags]
        public enum ProgressPhrase
        {
            None = 0,
            Preparing = 1 << 0,
            Backingup = 1 << 1,
            Restoring = 1 << 2,
            Zipping = 1 << 3,
            Unzipping = 1 << 4,
            Completed = 1 << 5
        }

        /// <summary>
        /// A single instance is filled and handed to the callback again and again, so a callback
        /// that keeps it sees later reports overwrite it. Volatile makes each field's latest write
        /// visible across threads, but a reader can still see fields from two different reports
        /// mixed.
        /// </summary>
        public class ProgressInfo
        {
            public volatile ProgressPhrase Phrase;
            public volatile int Value;
            public volatile int Max;
            public volatile int Min;
            public volatile string Title;
            public volatile string Description;

            /// <summary>
            /// Called before every report so that values such as Title or Max from an earlier step
            /// don't carry over into a report that doesn't set them.
            /// </summary>
            public void Clear()
            {
                this.Phrase = ProgressPhrase.None;
                this.Value = 0;
                this.Max = 0;
                this.Min = 0;
                this.Title = null;
                this.Description = null;
            }
        }

        /// <summary>
        /// Holds the raw text of the matching manifest elements; CreationDateTime is not parsed,
        /// and any element the manifest lacks stays null.
        /// </summary>
        public class FullBackupInfo
        {
            public string DeviceID
            {
                get;
                set;
            }
            public string OSVersion
            {
                get;
                set;
            }
            public string CreationDateTime
            {
                get;
                set;
            }
            public FullBackupInfo()
            {
            }
        }

        /// <summary>
        /// Copies every IDeviceInfo property onto the details object; the OS cast between the two
        /// enum types keeps the numeric value, so both enums must list their members with the same
        /// numbers.
        /// </summary>
        private static void FillWithDeviceInfo(this WindowsPhoneUtilities.DeviceInfoDetails deviceInfoDetails, IDeviceInfo deviceInfo)
        {
            if (deviceInfo == null)
            {
                throw new ArgumentNullException("deviceInfo");
            }
            deviceInfoDetails.DeviceConnected = deviceInfo.DeviceConnected;
            deviceInfoDetails.EndpointID = deviceInfo.EndpointID;
            deviceInfoDetails.IsAcquired = deviceInfo.IsAcquired;
            deviceInfoDetails.KITLName = deviceInfo.KITLName;
            deviceInfoDetails.Make = deviceInfo.Make;
            deviceInfoDetails.MobileOperator = deviceInfo.MobileOperator;
            deviceInfoDetails.Model = deviceInfo.Model;
            deviceInfoDetails.ModelId = deviceInfo.ModelId;
            deviceInfoDetails.Name = deviceInfo.Name;
            deviceInfoDetails.OS = (WindowsPhoneUtilities.OSType)deviceInfo.OS;
            deviceInfoDetails.OSVersion = deviceInfo.OSVersion;
            deviceInfoDetails.PnPPath = deviceInfo.PnPPath;
            deviceInfoDetails.UniqueIdentifier = deviceInfo.UniqueIdentifier;
        }

        /// <summary>
        /// Asks each process to close its main window and waits up to five seconds; if that fails
        /// it kills the process and keeps killing it in five second waits until it has exited.
        /// </summary>
        private static void KillZuneProcess()
        {
            // If the Zune process is launched and connected to phone, the full backup will failed. We have no choice but kill it.
            string[] names = { "Zune", "ZuneLauncher" };
            foreach (string name in names)
            {
                foreach (System.Diagnostics.Process p in System.Diagnostics.Process.GetProcessesByName(name))
                {
                    if (!p.CloseMainWindow() || !p.WaitForExit(5000))
                    {
                        p.Kill();
                        while (!p.WaitForExit(5000))
                        {
                            p.Kill();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the name of the most recently created subfolder of the device's RestorePoint
        /// folder, or null when it has none. Because the comparison is strict, the first folder
        /// found wins a tie. EnumerateDirectories throws if the RestorePoint folder does not exist.
        /// </summary>
        private static string GetLatestBackupDir(string deviceID)
        {
            string restorePointPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Microsoft\\Windows Phone Update\\" + deviceID + "\\RestorePoint";
            var dirs = Directory.EnumerateDirectories(restorePointPath, "*", SearchOption.TopDirectoryOnly);
            DateTime latestCreateDateTime = DateTime.MinValue;
            string latestDir = null;
            foreach (string d in dirs)
            {
                var t = Directory.GetCreationTime(d);
                if (latestCreateDateTime < t)
                {
                    latestCreateDateTime = t;
                    latestDir = Path.GetFileNameWithoutExtension(d);
                }
            }
            return latestDir;
        }

        /// <summary>
        /// Zips RestorePoint\targetDirName into backupFilePath, replacing any existing file and
        /// creating its folder if needed. Entry names are relative to RestorePoint, so they begin
        /// with targetDirName, which is the layout that ValidateBackupZipFileAndUnzip extracts back
        /// into RestorePoint. The callback gets (value, max, min); a final (0, 0, 0) marks the end.
        /// </summary>
        private static void ZipUpAllBackedUpFiles(string deviceID, string backupFilePath, string targetDirName, Action<int, int, int> progressAction)
        {
            string restorePointPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Microsoft\\Windows Phone Update\\" + deviceID + "\\RestorePoint\\" + targetDirName;
            if (!Directory.Exists(restorePointPath))
            {
                throw new DirectoryNotFoundException(String.Format("Directory \"{0}\" is not found!", restorePointPath));
            }
            // A bare file name lies in the current folder.
            backupFilePath = Path.GetFullPath(backupFilePath);
            if (File.Exists(backupFilePath))
            {
                File.Delete(backupFilePath);
            }
            if (!Directory.Exists(Path.GetDirectoryName(backupFilePath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(backupFilePath));
            }
            using (ICSharpCode.SharpZipLib.Zip.ZipFile zf = ICSharpCode.SharpZipLib.Zip.ZipFile.Create(backupFilePath))
            {
                // basePath is the RestorePoint folder, so cutting basePath plus its separator off
                // a full path leaves e.g. "abc/sub/f.bin" for RestorePoint\abc\sub\f.bin once
                // backslashes become slashes.
                string basePath = Path.GetDirectoryName(restorePointPath);
                string[] restorePointDirectories = (from d in Directory.EnumerateDirectories(restorePointPath, "*", SearchOption.AllDirectories) select d).ToArray();
                string[] restorePointFiles = (from f in Directory.EnumerateFiles(restorePointPath, "*", SearchOption.AllDirectories) select f).ToArray();
                int progressValue = 0;
                if (progressAction != null)
                {
                    // The total counts every nested folder and file but not the top folder itself;
                    // with 2 subfolders and 3 files the callbacks report 1 through 5 out of 5.
                    progressAction(0, restorePointDirectories.Length + restorePointFiles.Length, 0);
                }
                // Folders are committed in one update batch and files in a second, so all folder
                // entries precede the file entries in the archive.
                zf.BeginUpdate();
                try
                {
                    // add topdirectory
                    zf.AddDirectory(Path.GetFileNameWithoutExtension(restorePointPath));
                    foreach (string dir in restorePointDirectories)
                    {
                        zf.AddDirectory(dir.Remove(0, basePath.Length + 1).Replace("\\", "/"));
                        if (progressAction != null)
                        {
                            progressAction(progressValue += 1, restorePointDirectories.Length + restorePointFiles.Length, 0);
                        }
                    }
                }
                finally
                {
                    zf.CommitUpdate();
                }
                zf.BeginUpdate();
                try
                {
                    foreach (string file in restorePointFiles)
                    {
                        // Files are added without compression and are read from disk only when
                        // CommitUpdate writes the archive.
                        zf.Add(new ICSharpCode.SharpZipLib.Zip.StaticDiskDataSource(file), file.Remove(0, basePath.Length + 1).Replace("\\", "/"), ICSharpCode.SharpZipLib.Zip.CompressionMethod.Stored);
                        if (progressAction != null)
                        {
                            progressAction(progressValue += 1, restorePointDirectories.Length + restorePointFiles.Length, 0);
                        }
                    }
                }
                finally
                {
                    zf.CommitUpdate();
                }
            }
            if (progressAction != null)
            {
                progressAction(0, 0, 0);
            }
        }

        /// <summary>
        /// Returns null on success and the caught exception on failure, except that
        /// NoDeviceConnectedException and any failure of AcquireDevice are thrown to the caller
        /// because they happen before the try. With an empty or blank deviceID the first connected
        /// device is used. The zip is written to backupFilePath from the newest restore point,
        /// after the device has been released.
        /// </summary>
        public static Exception FullOSBackup(string deviceID, string fakeBackupFilePath, string backupFilePath, Action<ProgressInfo> progressAction)
        {
            ProgressInfo progressInfo = new ProgressInfo();
            if (progressAction != null)
            {
                progressInfo.Clear();
                progressInfo.Phrase = ProgressPhrase.Preparing | ProgressPhrase.Backingup;
                progressAction(progressInfo);
            }
            // Closed once before the device manager is used and again just before the update
            // starts.
            KillZuneProcess();
            IDeviceManager deviceManager = DeviceManager.Instance;
            if (String.IsNullOrWhiteSpace(deviceID))
            {
                var connectedDevices = deviceManager.GetConnectedDeviceInfo();
                if (connectedDevices.Length <= 0)
                {
                    throw new NoDeviceConnectedException("No phone device is connected!");
                }
                deviceID = connectedDevices[0].UniqueIdentifier;
            }
            IDevice device = deviceManager.AcquireDevice(deviceID);
            try
            {
                try
                {
                    // The path must be absolute; it becomes a file URI string, and a relative path
                    // throws UriFormatException, which the outer catch returns.
                    fakeBackupFilePath = new Uri(fakeBackupFilePath, UriKind.Absolute).ToString();
                    var deviceInfo = device.DeviceInfo;
                    KillZuneProcess();
                    // The progress callback maps each step's percentage onto a 0 to 100 range and
                    // puts "(step/count) description" in Description.
                    IErrorInfo errorInfo = device.Update(new string[] { fakeBackupFilePath }, UpdateType.FullOSBackup, (updateProgress) =>
                    {
                        if (progressAction != null)
                        {
                            progressInfo.Clear();
                            progressInfo.Phrase = ProgressPhrase.Backingup;
                            progressInfo.Max = 100;
                            progressInfo.Min = 0;
                            progressInfo.Value = updateProgress.CurrentStep.Percentage;
                            progressInfo.Title = updateProgress.CurrentStep.Name;
                            progressInfo.Description = String.Format("({0}/{1}) {2}", updateProgress.CurrentStep.StepNumber, updateProgress.CurrentStep.StepCount, updateProgress.CurrentStep.Description);
                            progressAction(progressInfo);
                        }
                    }, null);
                    // Every error code but this single one is treated as a failure; with that code
                    // the method carries on as if the update had succeeded.
                    if (errorInfo != null && errorInfo.Code != -2145910767)
                    {
                        throw new DeviceException(errorInfo);
                    }
                    // Completed is reported when the device step ends, before the zipping below
                    // reports its own progress.
                    if (progressAction != null)
                    {
                        progressInfo.Clear();
                        progressInfo.Phrase = ProgressPhrase.Backingup | ProgressPhrase.Completed;
                        progressAction(progressInfo);
                    }
                }
                finally
                {
                    // Runs whether or not the update failed, so the device always ends up back in
                    // the Compact OS and released before any exception reaches the outer catch.
                    if (device.DeviceInfo.OS != OSType.Compact)
                    {
                        device.Reboot(OSType.Compact);
                    }
                    deviceManager.ReleaseDevice(device);
                }
                // GetLatestBackupDir picks the restore point by creation time, so the folder just
                // written by the update is taken as long as it is the newest one there.
                ZipUpAllBackedUpFiles(deviceID, backupFilePath, GetLatestBackupDir(deviceID), (value, max, min) =>
                {
                    if (progressAction != null)
                    {
                        progressInfo.Clear();
                        progressInfo.Phrase = ProgressPhrase.Backingup | ProgressPhrase.Zipping;
                        progressInfo.Max = max;
                        progressInfo.Min = min;
                        progressInfo.Value = value;
                        progressAction(progressInfo);
                    }
                });
                return null;
            }
            catch (Exception e)
            {
                return e;
            }
        }
        /// <summary>
        /// Reads DeviceID, OSVersion and CreationDateTime from the first Properties element of the
        /// Manifest.xml inside a backup zip. It throws FileNotFoundException when the zip or the
        /// manifest is missing; those exceptions are not caught here.
        /// </summary>
        public static FullBackupInfo GetZippedBackupInfo(string backupFilePath)
        {
            if (!File.Exists(backupFilePath))
            {
                throw new FileNotFoundException(String.Format("File \"{0}\" is not found.", backupFilePath));
            }
            // The manifest is written to a uniquely named temporary file, because the XML reader
            // needs a seekable stream positioned back at the start. The file goes when the stream
            // closes, whether or not parsing succeeds.
            string tempFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".xml");
            var res = new FullBackupInfo();
            using (FileStream fs = new FileStream(tempFile, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None, 4096, FileOptions.DeleteOnClose))
            {
                using (ICSharpCode.SharpZipLib.Zip.ZipFile zf = new ICSharpCode.SharpZipLib.Zip.ZipFile(backupFilePath))
                {
                    ICSharpCode.SharpZipLib.Zip.ZipEntry manifestZipEntry = null;
                    // The file name is compared after turning zip separators into backslashes and
                    // ignoring case, so "abc/manifest.XML" matches; the loop does not stop, so the
                    // last matching entry wins.
                    foreach (ICSharpCode.SharpZipLib.Zip.ZipEntry entry in zf)
                    {
                        if (String.Compare(Path.GetFileName(entry.Name.Replace('/', '\\')), "Manifest.xml", true) == 0)
                        {
                            manifestZipEntry = entry;
                        }
                    }
                    if (manifestZipEntry == null)
                    {
                        throw new FileNotFoundException("Manifest.xml is not found in the full backup file.");
                    }
                    ZipFileUtility.ExtractFileToStream(zf, manifestZipEntry, fs);
                }
                fs.Position = 0;
                using (var xr = System.Xml.XmlReader.Create(fs))
                {
                    // Moves to the first Properties element and then one node on, to its first
                    // child; if there is no Properties element the reader ends at EOF and the loop
                    // below never runs.
                    xr.ReadToFollowing("Properties");
                    xr.Read();
                    while (!xr.EOF)
                    {
                        switch (xr.LocalName.ToLower())
                        {
                            case ("osversion"):
                                // ReadElementContentAsString moves the reader past the element, onto
                                // the next node, so the loop goes on without another Read. Element
                                // names are matched without regard to case.
                                res.OSVersion = xr.ReadElementContentAsString();
                                continue;
                            case ("deviceid"):
                                res.DeviceID = xr.ReadElementContentAsString();
                                continue;
                            case ("creationdate"):
                                res.CreationDateTime = xr.ReadElementContentAsString();
                                continue;
                        }
                        // Ends the scan at the closing Properties tag, so same-named elements
                        // further on in the document are ignored; any other node is skipped with
                        // Read.
                        if (String.Compare(xr.LocalName, "Properties", true) == 0 && xr.NodeType == System.Xml.XmlNodeType.EndElement)
                        {
                            break;
                        }
                        xr.Read();
                    }
                }
            }
            // Removes the temporary file if it is still there after the stream has closed.
            if (File.Exists(tempFile))
            {
                File.Delete(tempFile);
            }
            return res;
        }

        /// <summary>
        /// Returns false, leaving the disk untouched, when the manifest's DeviceID differs from
        /// deviceID, ignoring case. Otherwise it unpacks the zip into the device's RestorePoint
        /// folder and returns true. The progress callback is handed on to ZipFileUtility.ExtractAll
        /// unchanged.
        /// </summary>
        public static bool ValidateBackupZipFileAndUnzip(string deviceID, string backupFilePath, Action<int, int, int> progressAction)
        {
            FullBackupInfo info = GetZippedBackupInfo(backupFilePath);
            // Remove the backup directory if already has at least one.
            string restorePointPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Microsoft\\Windows Phone Update\\" + deviceID + "\\RestorePoint";
            if (String.Compare(deviceID, info.DeviceID, true) != 0)
            {
                return false;
            }
            // Counts every nested folder, not just top ones: a RestorePoint holding one folder
            // with no subfolders counts 1 and is kept, while one folder with a subfolder counts 2
            // and the whole tree is deleted.
            if (Directory.Exists(restorePointPath) && Directory.EnumerateDirectories(restorePointPath, "*", SearchOption.AllDirectories).Count() > 1)
            {
                Directory.Delete(restorePointPath, true);
            }
            if (!Directory.Exists(restorePointPath))
            {
                Directory.CreateDirectory(restorePointPath);
            }
            // A zip made by ZipUpAllBackedUpFiles has entries starting with the restore point
            // folder name, so extraction recreates RestorePoint\<that name>.
            using (ICSharpCode.SharpZipLib.Zip.ZipFile zf = new ICSharpCode.SharpZipLib.Zip.ZipFile(backupFilePath))
            {
                ZipFileUtility.ExtractAll(zf, restorePointPath, progressAction);
            }
            return true;
        }
        /// <summary>
        /// Mirrors FullOSBackup: the same device choice, the same null or exception result, and
        /// NoDeviceConnectedException or AcquireDevice failures thrown rather than returned.
        /// Validation and unzipping run while the device is already acquired.
        /// </summary>
        public static Exception FullOSRestore(string deviceID, string backupFilePath, Action<ProgressInfo> progressAction)
        {
            ProgressInfo progressInfo = new ProgressInfo();
            if (progressAction != null)
            {
                progressInfo.Clear();
                progressInfo.Phrase = ProgressPhrase.Preparing | ProgressPhrase.Restoring;
                progressAction(progressInfo);
            }
            KillZuneProcess();
            IDeviceManager deviceManager = DeviceManager.Instance;
            if (String.IsNullOrWhiteSpace(deviceID))
            {
                var connectedDevices = deviceManager.GetConnectedDeviceInfo();
                if (connectedDevices.Length <= 0)
                {
                    throw new NoDeviceConnectedException("No phone device is connected!");
                }
                deviceID = connectedDevices[0].UniqueIdentifier;
            }
            IDevice device = deviceManager.AcquireDevice(deviceID);
            try
            {
                try
                {
                    // Unzip progress is reported as Restoring | Unzipping with the value, max and
                    // min passed on from the extraction.
                    if (!ValidateBackupZipFileAndUnzip(deviceID, backupFilePath, (value, max, min) =>
                    {
                        if (progressAction != null)
                        {
                            progressInfo.Clear();
                            progressInfo.Phrase = ProgressPhrase.Restoring | ProgressPhrase.Unzipping;
                            progressInfo.Max = max;
                            progressInfo.Min = min;
                            progressInfo.Value = value;
                            progressAction(progressInfo);
                        }
                    }))
                    {
                        // The outer catch turns this into the returned exception, after the inner
                        // finally has released the device.
                        throw new InvalidDataException("Backup file is invalid: probably because the device id is not the same.");
                    }
                    var deviceInfo = device.DeviceInfo;
                    KillZuneProcess();
                    // Restore is given only a progress callback; the backup it works from is the
                    // one unpacked into RestorePoint just above.
                    IErrorInfo errorInfo = device.Restore((updateProgress) =>
                        {
                            if (progressAction != null)
                            {
                                progressInfo.Clear();
                                progressInfo.Phrase = ProgressPhrase.Restoring;
                                progressInfo.Max = 100;
                                progressInfo.Min = 0;
                                progressInfo.Value = updateProgress.CurrentStep.Percentage;
                                progressInfo.Title = updateProgress.CurrentStep.Name;
                                progressInfo.Description = String.Format("({0}/{1}) {2}", updateProgress.CurrentStep.StepNumber, updateProgress.CurrentStep.StepCount, updateProgress.CurrentStep.Description);
                                progressAction(progressInfo);
                            }
                        });
                    // Unlike the backup, any non-null error counts as a failure here.
                    if (errorInfo != null)
                    {
                        throw new DeviceException(errorInfo);
                    }
                    if (progressAction != null)
                    {
                        progressInfo.Clear();
                        progressInfo.Phrase = ProgressPhrase.Restoring | ProgressPhrase.Completed;
                        progressAction(progressInfo);
                    }
                }
                finally
                {
                    // Runs even when validation fails or Restore returns an error, so the device
                    // is back in the Compact OS and released before the outer catch returns the
                    // exception.
                    if (device.DeviceInfo.OS != OSType.Compact)
                    {
                        device.Reboot(OSType.Compact);
                    }
                    deviceManager.ReleaseDevice(device);
                }
                return null;
            }
            catch (Exception e)
            {
                return e;
            }
        }
        /// <summary>
        /// Writes the details of one device to filePath and returns null, or returns the exception.
        /// Here the device lookup and acquire sit inside the try, so NoDeviceConnectedException is
        /// returned as well. The device is released without being rebooted.
        /// </summary>
        public static Exception QueryDeviceInfo(string deviceID, string filePath)
        {
            WindowsPhoneUtilities.DeviceInfoDetails deviceInfoDetails = new WindowsPhoneUtilities.DeviceInfoDetails();
            KillZuneProcess();
            try
            {
                IDeviceManager deviceManager = DeviceManager.Instance;
                if (String.IsNullOrWhiteSpace(deviceID))
                {
                    var connectedDevices = deviceManager.GetConnectedDeviceInfo();
                    if (connectedDevices.Length <= 0)
                    {
                        throw new NoDeviceConnectedException("No phone device is connected!");
                    }
                    deviceID = connectedDevices[0].UniqueIdentifier;
                }
                IDevice device = deviceManager.AcquireDevice(deviceID);
                try
                {
                    FillWithDeviceInfo(deviceInfoDetails, device.DeviceInfo);
                    deviceInfoDetails.SaveToFile(filePath);
                }
                finally
                {
                    deviceManager.ReleaseDevice(device);
                }
                return null;
            }
            catch (Exception e)
            {
                return e;
            }
        }
        /// <summary>
        /// Reads a snapshot of every connected device without acquiring any of them; with no
        /// devices connected it returns an empty array. Exceptions are not caught.
        /// </summary>
        public static WindowsPhoneUtilities.DeviceInfoDetails[] ListDeviceInfo()
        {
            KillZuneProcess();
            IDeviceManager deviceManager = DeviceManager.Instance;
            IDeviceInfo[] deviceInfos = deviceManager.GetConnectedDeviceInfo();
            WindowsPhoneUtilities.DeviceInfoDetails[] deviceInfoDetailsArray = new WindowsPhoneUtilities.DeviceInfoDetails[deviceInfos.Length];
            for (int i = 0; i < deviceInfos.Length; i++)
            {
                deviceInfoDetailsArray[i] = new WindowsPhoneUtilities.DeviceInfoDetails();
                FillWithDeviceInfo(deviceInfoDetailsArray[i], deviceInfos[i]);
            }
            return deviceInfoDetailsArray;
        }
    }
}
