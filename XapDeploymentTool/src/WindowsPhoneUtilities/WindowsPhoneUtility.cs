/*
 * Backs up, restores, installs and inspects apps on Windows Phone devices through the SmartDevice
 * Connectivity API, with SharpZipLib for the backup archive. A backup zips each installed app's
 * isolated-store files and, when one is known, its XAP, along with a Recovery.xml index of app
 * records. A recovery extracts that archive, reinstalls the apps and pushes their data back.
 * Device work is bracketed by ConnectToDevice and DisconnectDevice, which share one static
 * reference count, so nested operations keep a single connection open. Device paths are given in
 * absolute form under each app's data folder and turned into store-relative paths by cutting that
 * prefix off by length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Microsoft.SmartDevice.Connectivity;
using System.IO;
using Zallano.Foundations.Common;
using Zallano.Foundations.Common.Objects;
using XapDeploymentTool.Utilities;
using XapDeploymentTool.Marketplace;
using XapDeploymentTool.Marketplace.Zune;
using XapDeploymentTool.XapUtilities;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;

namespace XapDeploymentTool.WindowsPhoneUtilities
{
    public static class WindowsPhoneUtility
    {
        //Files for helping manage Windows Phone App Data
        private const string AppStoreDirPathFormat = "\\Applications\\Data\\{0}\\Data\\IsolatedStore\\";
        /// <summary>
        /// File name of the record index at the root of a backup archive. AppBackup writes it there
        /// and AppRecovery looks for it at the root of the extracted folder.
        /// </summary>
        private const string RecoveryConfigXml = "Recovery.xml";

        /// <summary>
        /// Built once in the static constructor with the current thread's culture LCID and used for
        /// every platform lookup.
        /// </summary>
        private static DatastoreManager deviceManager;
        /// <summary>
        /// Working directory captured once when the class is first used. WPConnect and
        /// WMDeviceUtility are looked up there, so changing the working directory later does not
        /// move them.
        /// </summary>
        static readonly string _currentDir;
        /// <summary>
        /// Open-connection count shared by every device and caller. ConnectToDevice raises it and
        /// DisconnectDevice lowers it, and the device is dropped only when it reaches zero.
        /// </summary>
        private static int _connectionCount = 0;
        
        /// <summary>
        /// Backup all apps installed in the Phone
        /// </summary>
        /// <param name="device">The specified WP device</param>
        /// <param name="backupFilePath">Backup file saving path</param>
        /// <param name="xapFileInfoArray">xap file info of the backup apps, could be obtained by OpenFileDialog</param>
        /// <param name="progressAction">ProgressAction with Func(double currentProgress, double totalProgress, double progressDiff)</param>
        /// <param name="appConfig">AppConfig which describs basic behaviors</param>
        /// <returns>Returns null or Exception</returns>
        public static Exception AppBackup(Device device, string backupFilePath, XapFileInfo[] xapFileInfoArray, Func<double, double, double, bool> progressAction = null, AppConfiguration appConfig = null)
        {
            // Null arguments throw, while device and archive failures come back as the returned
            // Exception.
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            if (xapFileInfoArray == null)
            {
                throw new ArgumentNullException("xapFileInfoArray");
            }

            // The progress callback returns false to cancel. Its arguments are (0, total, done).
            // The opening (0, 0, 0) call can stop the backup before any connection is made.
            if (progressAction != null && !progressAction.Invoke(0, 0, 0))
            {
                return null;
            }

            // A failed connection returns its exception without entering the try, so
            // DisconnectDevice is not called for a count that ConnectToDevice has already given
            // back.
            Exception connectException = ConnectToDevice(device, appConfig);
            if (connectException != null)
            {
                return connectException;
            }

            try
            {
                var installedApps = device.GetInstalledApplications();
                List<XapFileInfo> xapFileInfoList = new List<XapFileInfo>();

                // Finds the caller's XapFileInfo whose AppGuid text matches the product ID,
                // ignoring case, by linear search. The first match wins and null means no XAP is
                // known for that app. It reads xapFileInfoList, which is filled further down but
                // before any call.
                Func<string, XapFileInfo> queryXapFileInfo = (string productID) =>
                {
                    foreach (XapFileInfo xapInfo in xapFileInfoList)
                    {
                        if (string.Compare(xapInfo.AppGuid.ToString(), productID, true) == 0)
                        {
                            return xapInfo;
                        }
                    }
                    return null;
                };

                // Creates the destination folder so ZipFile.Create can write the archive there. A
                // bare file name lies in the current folder.
                string sharedDir = Path.GetDirectoryName(Path.GetFullPath(backupFilePath));
                // Path.GetFullPath resolves a relative path against the working directory, so
                // GetDirectoryName never returns null here. For example, "backup.zip" resolves to
                // the current folder.
                if (!Directory.Exists(sharedDir))
                {
                    Directory.CreateDirectory(sharedDir);
                }

                // Only references are copied, so a XapFileInfo whose path is replaced by a
                // download below is the caller's own object.
                xapFileInfoList.AddRange(xapFileInfoArray);

                AppRecoveryConfig recovery = new AppRecoveryConfig();
                // This second call passes the installed-app count as the third argument. A false
                // return ends the run before the archive file is created.
                if (progressAction != null && !progressAction(0, 0, installedApps.Count))
                {
                    return null;
                }

                ZuneMarketplaceAppQuery zune = null;
                URLDownloader downloader = null;
                // The marketplace query and downloader are created only when there is no
                // configuration or AutoDownloadFromQualifiedMarketplace is on. Otherwise zune
                // stays null, and apps whose XAP is missing locally are backed up with data only.
                if (appConfig == null || appConfig.ObtainAppConfigurationItemAsBool(ConfigKeyNames.AutoDownloadFromQualifiedMarketplace, false))
                {
                    zune = new ZuneMarketplaceAppQuery();
                    downloader = new URLDownloader();
                }

                try
                {
                    // ZipFile.Create makes a new archive at the path. Each app is then written in
                    // its own BeginUpdate and CommitUpdate pair, so apps finished before a failure
                    // or cancel are already committed.
                    using (var zip = ZipFile.Create(backupFilePath))
                    {
                        for (int i = 0; i < installedApps.Count; i++)
                        {
                            //Prepare
                            zip.BeginUpdate();

                            RemoteApplication packagedApp = installedApps[i];
                            // Each app gets its own empty temp folder for the files pulled from
                            // the device. A new GUID is drawn until the name is unused.
                            string tempDir = System.IO.Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                            while (System.IO.Directory.Exists(tempDir))
                            {
                                tempDir = System.IO.Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                            }
                            System.IO.Directory.CreateDirectory(tempDir);

                            AppRecoveryConfig.AppRecord ar = new AppRecoveryConfig.AppRecord();

                            // The record keeps the product ID as text. AppRecovery later parses it
                            // back with Guid.Parse and uses it as the data folder name.
                            XapFileInfo xapFileInfo = queryXapFileInfo.Invoke(packagedApp.ProductID.ToString());
                            string dataPath = string.Format(AppStoreDirPathFormat, packagedApp.ProductID.ToString());
                            ar.ProductID = packagedApp.ProductID.ToString();

                            //Zip Backup
                            RemoteIsolatedStorageFile appStorage = packagedApp.GetIsolatedStore();

                            List<RemoteFileInfo> listDevInfo = new List<RemoteFileInfo>();
                            // A listing failure backs the app up with no data files instead of
                            // aborting the whole backup. Its folder entry and record are still
                            // written.
                            try
                            {
                                GetAllDeviceFilesAndFolders(listDevInfo, appStorage, dataPath, "");
                            }
                            catch
                            {
                                listDevInfo = new List<RemoteFileInfo>();
                            }

                            // The XAP entry is named after the product ID, not the local file
                            // name, so the archive root holds "<productID>.xap" next to the
                            // "<productID>" data folder.
                            if (xapFileInfo != null)
                            {
                                ar.XapPath = packagedApp.ProductID.ToString() + ".xap";
                                // Downloading is tried only when the local XAP path no longer
                                // exists and marketplace use is enabled. A successful download
                                // replaces the XapPath stored on the caller's object.
                                if (!File.Exists(xapFileInfo.XapPath))
                                {
                                    if (zune != null)
                                    {
                                        try
                                        {
                                            XmlNodeFeed appFeed = zune.QueryByAppID("en-US", xapFileInfo.AppGuid);

                                            if (appFeed != null)
                                            {
                                                xapFileInfo.XapPath = downloader.PerformDownload(appFeed.ItemEntries[0]);
                                            }
                                        }
                                        catch
                                        {
                                            // A failed query or download clears both paths, so the
                                            // check below skips adding a XAP entry for this app.
                                            ar.XapPath = string.Empty;
                                            xapFileInfo.XapPath = string.Empty;
                                        }
                                    }
                                }
                                // Zip entry names use forward slashes, so backslashes from Windows
                                // paths are converted before each Add.
                                if (!string.IsNullOrWhiteSpace(xapFileInfo.XapPath) && File.Exists(xapFileInfo.XapPath))
                                {
                                    zip.Add(xapFileInfo.XapPath, ar.XapPath.Replace("\\", "/"));
                                }
                            }

                            ar.DataDir = packagedApp.ProductID.ToString();
                            // The record is added even when no XAP was found. AppRecovery then
                            // treats it as data-only and looks for an installed app or another XAP
                            // source.
                            recovery.AddAppRecord(ar);

                            // Records an entry for the app's data folder even when the app has no
                            // files, so the DataDir named in the record exists in the archive.
                            zip.AddDirectory(packagedApp.ProductID.ToString());

                            // GetAllDeviceFilesAndFolders adds a folder's entries before it
                            // descends, so each folder comes ahead of its contents. Local
                            // subfolders therefore exist before files are received into them.
                            for (int j = 0; j < listDevInfo.Count; j++)
                            {
                                RemoteFileInfo rfi = listDevInfo[j];
                                // Doubled backslashes are collapsed, then the data prefix is cut
                                // off. For example, a device name of the prefix plus
                                // "Shared\a.txt" gives abbrevPath "Shared\a.txt", the entry
                                // "<productID>/Shared/a.txt" and the local file
                                // "<tempDir>\Shared\a.txt".
                                string zipEntryName = Path.Combine(packagedApp.ProductID.ToString(), rfi.Name.Replace("\\\\", "\\").Remove(0, dataPath.Length));
                                string abbrevPath = rfi.Name.Replace("\\\\", "\\").Remove(0, dataPath.Length);
                                string fileName = Path.Combine(tempDir, abbrevPath);
                                if (rfi.IsDirectory())
                                {
                                    if (!Directory.Exists(fileName))
                                    {
                                        Directory.CreateDirectory(fileName);
                                    }
                                    zip.AddDirectory(zipEntryName.Replace("\\", "/"));

                                }
                                else
                                {
                                    // ReceiveFile takes the store-relative path, and the local
                                    // copy is queued for the archive under the mirrored entry
                                    // name.
                                    appStorage.ReceiveFile(abbrevPath, fileName, true);
                                    zip.Add(fileName, zipEntryName.Replace("\\", "/"));
                                }
                            }

                            // SharpZipLib reads added files when the update is committed, which is
                            // why the temp folder is deleted only after this call.
                            zip.CommitUpdate();

                            Directory.Delete(tempDir, true);

                            // A false return after app i + 1 cancels by throwing a marker message.
                            // The catch below recognises it, deletes the partial archive and
                            // returns null.
                            if (progressAction != null && !progressAction.Invoke(0, installedApps.Count, i + 1))
                            {
                                throw new Exception("{BDEF0F0E-0C64-41D0-ACA8-38207A4A0ECA}");
                            }
                        }

                        //Finish the Zip file
                        string recoveryConfigFile = System.IO.Path.Combine(Path.GetTempPath(), RecoveryConfigXml);
                        if (System.IO.File.Exists(recoveryConfigFile))
                        {
                            System.IO.File.Delete(recoveryConfigFile);
                        }
                        recovery.SaveToFile(recoveryConfigFile);
                        zip.BeginUpdate();
                        zip.Add(recoveryConfigFile, Path.GetFileName(recoveryConfigFile).Replace("\\", "/"));
                        zip.CommitUpdate();
                    }
                }
                finally
                {
                    // The marketplace query object is disposed whether the zip step ends normally
                    // or by an exception.
                    if (zune != null)
                    {
                        zune.Dispose();
                    }
                }

                // A final (0, 0, 0) call signals completion after the archive has been closed.
                if (progressAction != null && !progressAction.Invoke(0, 0, 0))
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Only the cancel marker is absorbed, and it leads to the null return below. Any
                // other failure is returned to the caller, and the archive written so far is left
                // in place.
                if (string.Compare("{BDEF0F0E-0C64-41D0-ACA8-38207A4A0ECA}", ex.Message) == 0)
                {
                    if(File.Exists(backupFilePath))
                    {
                        File.Delete(backupFilePath);
                    }
                }
                else
                {
                    return ex;
                }
            }
            finally
            {
                // Runs on every path past a successful connect, including cancellation and errors,
                // balancing the ConnectToDevice call above.
                DisconnectDevice(device);
            }

            return null;
        }

        /// <summary>
        /// App recovery from a previous app Backup, the #backupFilePath should be generated by #AppBackup
        /// </summary>
        /// <param name="device">The specified WP device</param>
        /// <param name="backupFilePath">backup file generated by #AppBackup</param>
        /// <param name="progressAction">ProgressAction with Func(double currentProgress, double totalProgress, double progressDiff)</param>
        /// <param name="appConfig">AppConfig which describs basic behaviors</param>
        /// <returns>Returns null or Exception</returns>
        public static Exception AppRecovery(Device device, string backupFilePath, Func<double, double, double, bool> progressAction = null, AppConfiguration appConfig = null)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            // A missing archive throws instead of being returned, unlike failures that occur after
            // connecting.
            if (string.IsNullOrWhiteSpace(backupFilePath) || !File.Exists(backupFilePath))
            {
                throw new ArgumentException("backupFilePath parameter should point to a exsiting file.");
            }

            // Same callback protocol as AppBackup: false cancels, and the arguments are (0, total,
            // done).
            if (progressAction != null && !progressAction.Invoke(0.0, 0.0, 0.0))
            {
                return null;
            }

            Exception connectException = ConnectToDevice(device, appConfig);
            if (connectException != null)
            {
                return connectException;
            }

            // The backup is extracted here; the folder is deleted when recovery ends, however it
            // ends.
            string tempDir = null;
            try
            {
                // A fresh, unused temp folder receives the whole archive. The finally below
                // removes it on every exit.
                tempDir = System.IO.Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                while (System.IO.Directory.Exists(tempDir))
                {
                    tempDir = System.IO.Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                }
                System.IO.Directory.CreateDirectory(tempDir);

                using (ZipFile zipFile = new ZipFile(backupFilePath))
                {
                    ZipFileUtility.ExtractAll(zipFile, tempDir);
                }

                // Without the index there is nothing to restore. The FileNotFoundException is
                // caught below and returned as the result.
                if (!File.Exists(Path.Combine(tempDir, RecoveryConfigXml)))
                {
                    throw new FileNotFoundException();
                }
                AppRecoveryConfig recovery = XmlSerializableObject.LoadFromFile<AppRecoveryConfig>(Path.Combine(tempDir, RecoveryConfigXml));

                var records = recovery.AppRecords;
                // This array runs parallel to records. An entry stays null when the record has no
                // XAP name or the named file was not in the archive, and the loop below uses that
                // null to choose the data-only branch.
                string[] candidateXapFilePaths = new string[records.Length];
                for (int i = 0; i < records.Length; i++)
                {
                    var record = records[i];
                    if (!string.IsNullOrWhiteSpace(record.XapPath) && File.Exists(Path.Combine(tempDir, record.XapPath)))
                    {
                        candidateXapFilePaths[i] = Path.Combine(tempDir, record.XapPath);
                    }
                }
                var xapFileInfoArray = XapFileInfoUtility.GetXapFileInfoList(candidateXapFilePaths, null, null, appConfig);

                // The total is the number of records, and each record later reports i + 1 from the
                // finally block.
                if ((progressAction != null && !progressAction.Invoke(0, records.Length, 0)))
                {
                    return null;
                }

                for (int i = 0; i < records.Length; i++)
                {
                    try
                    {
                        var record = records[i];
                        // This branch is for records whose XAP came from the archive. Any
                        // installed copy is uninstalled first, so the archived XAP is installed
                        // fresh rather than compared by version.
                        if (!string.IsNullOrWhiteSpace(record.XapPath) && !string.IsNullOrWhiteSpace(candidateXapFilePaths[i]))
                        {
                            if (device.IsApplicationInstalled(xapFileInfoArray[i].AppGuid))
                            {
                                device.GetApplication(xapFileInfoArray[i].AppGuid).Uninstall();
                            }
                            try
                            {
                                InstallXapFileIntoPhone(device, xapFileInfoArray[i], appConfig);
                            }
                            catch
                            {
                                // With no configuration the failure is skipped and the next record
                                // is tried. With a configuration,
                                // AppRecoveryContinueWhenExceptionHappened must be on to continue,
                                // or else the exception ends the recovery. The same rule is
                                // applied to each install attempt below.
                                if (appConfig != null && !appConfig.ObtainAppConfigurationItemAsBool(ConfigKeyNames.AppRecoveryContinueWhenExceptionHappened, false))
                                {
                                    throw;
                                }
                                continue;
                            }
                        }
                        else
                        {
                            // This branch is for data-only records. An app already on the device
                            // keeps its installed copy and goes straight to the data restore. A
                            // missing app is installed from a search folder or the marketplace,
                            // and the record is skipped if neither source yields it.
                            if (!device.IsApplicationInstalled(Guid.Parse(record.ProductID)))
                            {
                                string innerXapFile = null;
                                // Search folders are tried in order, and the first one holding
                                // "<productID>.xap" is used.
                                foreach (var p in XapFileInfoUtility.XapFilePaths)
                                {
                                    if (!string.IsNullOrWhiteSpace(p) && File.Exists(Path.Combine(p, (record.ProductID + ".xap"))))
                                    {
                                        innerXapFile = Path.Combine(p, (record.ProductID + ".xap"));
                                        break;
                                    }
                                }
                                if (!string.IsNullOrWhiteSpace(innerXapFile))
                                {
                                    var xapFileInfo = XapFileInfoUtility.GetXapFileInfo(innerXapFile);
                                    try
                                    {
                                        device.InstallApplication(xapFileInfo.AppGuid, xapFileInfo.AppGuid, xapFileInfo.AppGenre, xapFileInfo.OriginalIconFilePath, xapFileInfo.XapPath);
                                    }
                                    catch
                                    {
                                        if (appConfig != null && !appConfig.ObtainAppConfigurationItemAsBool(ConfigKeyNames.AppRecoveryContinueWhenExceptionHappened, false))
                                        {
                                            throw;
                                        }
                                        continue;
                                    }
                                    // The install is checked afterwards by product ID. If the app
                                    // is still absent, its data is not pushed.
                                    if (!device.IsApplicationInstalled(Guid.Parse(record.ProductID)))
                                    {
                                        continue;
                                    }
                                }
                                else if (appConfig != null && appConfig.ObtainAppConfigurationItemAsBool(ConfigKeyNames.AutoDownloadFromQualifiedMarketplace, false))
                                {
                                    try
                                    {
                                        using (var zuneQueryTool = new ZuneMarketplaceAppQuery())
                                        {
                                            XmlNodeFeed appFeed = zuneQueryTool.QueryByAppID("en-US", Guid.Parse(record.ProductID));

                                            URLDownloader downloader = new URLDownloader();
                                            string xapPath = downloader.PerformDownload(appFeed.ItemEntries[0]);
                                            var xapFileInfo = XapFileInfoUtility.GetXapFileInfo(xapPath);
                                            try
                                            {
                                                device.InstallApplication(xapFileInfo.AppGuid, xapFileInfo.AppGuid, xapFileInfo.AppGenre, xapFileInfo.OriginalIconFilePath, xapFileInfo.XapPath);
                                            }
                                            catch
                                            {
                                                if (appConfig != null && !appConfig.ObtainAppConfigurationItemAsBool(ConfigKeyNames.AppRecoveryContinueWhenExceptionHappened, false))
                                                {
                                                    throw;
                                                }
                                                continue;
                                            }
                                            if (!(device.IsApplicationInstalled(Guid.Parse(record.ProductID))))
                                            {
                                                continue;
                                            }
                                        }
                                    }
                                    catch
                                    {
                                        // Query, download and parse failures land here and follow
                                        // the same continue-or-rethrow rule as the install
                                        // failures.
                                        if (appConfig != null && !appConfig.ObtainAppConfigurationItemAsBool(ConfigKeyNames.AppRecoveryContinueWhenExceptionHappened, false))
                                        {
                                            throw;
                                        }
                                        continue;
                                    }

                                }
                                else
                                {
                                    // With no XAP source and no download allowed, the data cannot
                                    // be restored because the app is missing. Skipping still
                                    // reports progress through the finally.
                                    continue;
                                }
                            }
                        }
                        // The data restore is reached only when the app is on the device. The
                        // archive's "<productID>" folder is mirrored into its isolated store.
                        RemoteIsolatedStorageFile appStorage = device.GetApplication(Guid.Parse(record.ProductID)).GetIsolatedStore();
                        // The trailing separator makes the prefix cut yield relative paths. For
                        // example, "<tempDir>\<id>\Shared\a.txt" becomes "Shared\a.txt".
                        string dataPath = Path.Combine(tempDir, record.DataDir) + "\\";
                        var files = Directory.EnumerateFiles(dataPath, "*", SearchOption.AllDirectories);
                        var folders = Directory.EnumerateDirectories(dataPath, "*", SearchOption.AllDirectories);

                        // Folders are created before files so each SendFile has its target folder.
                        // Folders that already exist are kept.
                        foreach (string dir in folders)
                        {
                            string dirPath = dir.Remove(0, dataPath.Length);
                            if (!appStorage.DirectoryExists(dirPath))
                            {
                                appStorage.CreateDirectory(dirPath);
                            }
                        }

                        foreach (string file in files)
                        {
                            string filePath = file.Remove(0, dataPath.Length);
                            string parentDir = Path.GetDirectoryName(filePath);
                            if (!appStorage.DirectoryExists(parentDir))
                            {
                                appStorage.CreateDirectory(parentDir);
                            }
                            // An existing device file is deleted and then replaced. Device files
                            // that are absent from the backup are left as they are.
                            if (appStorage.FileExists(filePath))
                            {
                                appStorage.DeleteFile(filePath);
                            }
                            appStorage.SendFile(file, filePath, true);
                        }
                    }
                    finally
                    {
                        // This runs for every record, including ones left by continue or by an
                        // exception, so the progress count always advances. A false return throws
                        // the recovery cancel marker.
                        if (progressAction != null && !progressAction.Invoke(0.0, records.Length, i + 1))
                        {
                            throw new Exception("{E5908617-2A52-4ADC-A62B-99574D5DDF96}");
                        }
                    }
                }
                if (progressAction != null)
                {
                    progressAction(0, 0, 0);
                }
            }
            catch (Exception ex)
            {
                // The cancel marker gives a null result. Any other exception is returned to the
                // caller.
                if (string.Compare("{E5908617-2A52-4ADC-A62B-99574D5DDF96}", ex.Message) != 0)
                {
                    return ex;
                }
            }
            finally
            {
                DisconnectDevice(device);
                // tempDir is null only if building the path threw. Otherwise the extracted backup
                // is removed after the disconnect.
                if (tempDir != null && Directory.Exists(tempDir))
                {
                    Directory.Delete(tempDir, true);
                }
            }
            return null;
        }

        /// <summary>
        /// Fill SystemInfoDetails with Microsoft.SmartDevice.Connectivity.SystemInfo
        /// </summary>
        /// <param name="sysInfoDetails">XapDeploymentTool SystemInfoDetails</param>
        /// <param name="sysInfo">Microsoft.SmartDevice.Connectivity.SystemInfo</param>
        private static void FillWithSystemInfo(this SystemInfoDetails sysInfoDetails, SystemInfo sysInfo)
        {
            if (sysInfo == null)
            {
                throw new ArgumentNullException("sysInfo");
            }

            // Copies each SystemInfo value into the tool's own details object. Instruction set and
            // processor architecture are converted by cast into the tool's enums.
            sysInfoDetails.ACLineStatus = sysInfo.ACLineStatus;
            sysInfoDetails.AvailPageFile = sysInfo.AvailPageFile;
            sysInfoDetails.AvailPhys = sysInfo.AvailPhys;
            sysInfoDetails.AvailVirtual = sysInfo.AvailVirtual;
            sysInfoDetails.BackupBatteryFlag = sysInfo.BackupBatteryFlag;
            sysInfoDetails.BackupBatteryFullLifetime = sysInfo.BackupBatteryFullLifetime;
            sysInfoDetails.BackupBatteryLifePercent = sysInfo.BackupBatteryLifePercent;
            sysInfoDetails.BackupBatteryLifetime = sysInfo.BackupBatteryLifetime;
            sysInfoDetails.BatteryFlag = sysInfo.BatteryFlag;
            sysInfoDetails.BatteryFullLifetime = sysInfo.BatteryFullLifetime;
            sysInfoDetails.BatteryLifePercent = sysInfo.BatteryLifePercent;
            sysInfoDetails.BatteryLifetime = sysInfo.BatteryLifetime;
            sysInfoDetails.CurrentTime = sysInfo.CurrentTime;
            sysInfoDetails.InstructionSet = (InstructionSetType)sysInfo.InstructionSet;
            sysInfoDetails.NumberOfProcessors = sysInfo.NumberOfProcessors;
            sysInfoDetails.OSBuildNo = sysInfo.OSBuildNo;
            sysInfoDetails.OSMajor = sysInfo.OSMajor;
            sysInfoDetails.OSMinor = sysInfo.OSMinor;
            sysInfoDetails.PageSize = sysInfo.PageSize;
            sysInfoDetails.ProcessorArchitecture = (ProcessorArchitectureType)sysInfo.ProcessorArchitecture;
            sysInfoDetails.SystemDefaultLocaleId = sysInfo.SystemDefaultLocaleId;
            sysInfoDetails.TotalPageFile = sysInfo.TotalPageFile;
            sysInfoDetails.TotalPhys = sysInfo.TotalPhys;
            sysInfoDetails.TotalVirtual = sysInfo.TotalVirtual;
        }

        /// <summary>
        /// Fill PhoneDetails with Microsoft.SmartDevice.Connectivity.SystemInfo
        /// </summary>
        private static void FillWithSystemInfo(this PhoneDetails phoneDetails, SystemInfo sysInfo)
        {
            if (sysInfo == null)
            {
                throw new ArgumentNullException("sysInfo");
            }
            // Fills the nested SystemInfo object of the PhoneDetails with the same field copy.
            FillWithSystemInfo(phoneDetails.SystemInfo, sysInfo);
        }

        /// <summary>
        /// Call WPConnect.exe and optionally wait up to 20 seconds for it to exit.
        /// </summary>
        private static bool RunWPConnect(bool waitForExit)
        {
            // The helper is chosen by operating system bitness, for example "WPConnect.x64.exe" in
            // the captured directory. A missing file returns false instead of throwing.
            string wpConnect = _currentDir + "\\WPConnect.{0}.exe";
            if (Environment.Is64BitOperatingSystem)
            {
                wpConnect = string.Format(wpConnect, "x64");
            }
            else
            {
                wpConnect = string.Format(wpConnect, "x86");
            }
            if (!File.Exists(wpConnect))
            {
                return false;
            }

            ProcessStartInfo psi = new ProcessStartInfo(wpConnect);
            using (Process p = new Process())
            {
                psi.CreateNoWindow = true;
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                p.StartInfo = psi;
                if (!p.Start())
                {
                    return false;
                }

                if (waitForExit)
                {
                    // The wait is capped at 20000 ms. On timeout the process is killed and false
                    // is returned, so callers still attempt a connection without knowing whether
                    // the helper finished.
                    if(!p.WaitForExit(20000))
                    {
                        p.Kill();
                        return false;
                    }
                    return true;
                }
                else
                {
                    // Without waiting, true only means the process started. Disposing the Process
                    // object releases the handle, and the helper keeps running.
                    return true;
                }
            }
        }

        private static bool IsZuneLaunched()
        {
            // GetProcessesByName already filters by name. The loop still confirms a
            // case-insensitive "zune" match and returns true on the first one.
            var zuneProcesses = Process.GetProcessesByName("zune");
            foreach (var p in zuneProcesses)
            {
                if (string.Compare("zune", p.ProcessName, true) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// This could by used by RemoteApplication.GetIsolatedStore().GetDirectoryListing(), but when doing recursively operations, always raise a COMException.
        /// </summary>
        /// <param name="list">Result list</param>
        public static void GetAllDeviceFilesAndFolders(List<RemoteFileInfo> list, RemoteIsolatedStorageFile appStorage, string rootDirPath, string dirName)
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }

            // rootDirPath is the absolute data prefix of the store. Listed names are assumed to
            // begin with it, because its length is cut off to form the relative folder for the
            // recursive listing.
            if (string.IsNullOrWhiteSpace(rootDirPath))
            {
                throw new ArgumentNullException("rootDirPath");
            }

            if (appStorage == null)
            {
                throw new ArgumentNullException("appStorage");
            }

            List<RemoteFileInfo> devList;
            try
            {
                // A folder that cannot be listed ends that branch quietly, so the result can be
                // partial rather than failing.
                devList = appStorage.GetDirectoryListing(dirName);
            }
            catch
            {
                return;
            }
            // Entries are added before recursing, so each folder's own entries come ahead of its
            // subfolders' contents.
            list.AddRange(devList);
            foreach (var file in devList)
            {
                if (file.IsDirectory())
                {
                    GetAllDeviceFilesAndFolders(list, appStorage, rootDirPath, file.Name.Remove(0, rootDirPath.Length));
                }
            }
        }

        /// <summary>
        /// This could by used by RemoteApplication.GetIsolatedStore().GetDirectoryListing(), but when doing recursively operations, always raise a COMException.
        /// </summary>
        public static List<RemoteFileInfo> GetAllDeviceFilesAndFolders(RemoteApplication remoteApp)
        {
            if (remoteApp == null)
            {
                throw new ArgumentNullException("remoteApp");
            }
            
            List<RemoteFileInfo> list = new List<RemoteFileInfo>();
            // Starts from the store root, given as an empty relative folder name, and returns all
            // files and folders found beneath it.
            string dirPath = string.Format(AppStoreDirPathFormat, remoteApp.ProductID.ToString());
            GetAllDeviceFilesAndFolders(list, remoteApp.GetIsolatedStore(), dirPath, "");
            return list;
        }

        public static void TryToEstablishHardwareConnection()
        {
            // When the Zune process is running, nothing is started. Otherwise WPConnect is
            // launched without waiting for it to finish.
            if (IsZuneLaunched())
            {
                return;
            }
            RunWPConnect(false);
        }
        
        /// <summary>
        /// Establish a Hardware connection to the device
        /// </summary>
        /// <param name="device">target device</param>
        /// <returns>Error message if any</returns>
        public static Exception ConnectToDevice(Device device, AppConfiguration appConfig = null)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }
            // Reference count shared by all callers and all devices. Nested calls, such as
            // AppRecovery calling InstallXapFileIntoPhone, each connect and disconnect, and the
            // device is only dropped when the count falls to zero. It is raised before the early
            // return, so an already-connected device still needs a matching DisconnectDevice. A
            // failed connection gives its count back, so callers that get an error do not
            // disconnect.
            _connectionCount++;
            // An already-connected device returns success at once, with the count still raised as
            // the comment above describes.
            if (device.IsConnected())
            {
                return null;
            }
            bool shouldConnectAgain = false;
            try
            {
                device.Connect();
            }
            catch(Exception x)
            {
                // A Connect that threw but left the device connected counts as success.
                if (!device.IsConnected())
                {
                    shouldConnectAgain = true;
                    // With Zune running, the connect is simply tried once more. Without Zune,
                    // WPConnect runs first, waiting up to 20 seconds, when there is no
                    // configuration or ConnectWithZuneNotRunning is on. Otherwise the first error
                    // is returned.
                    if (!IsZuneLaunched())
                    {
                        if (appConfig == null || appConfig.ObtainAppConfigurationItemAsBool(ConfigKeyNames.ConnectWithZuneNotRunning, false))
                        {
                            RunWPConnect(true);
                        }
                        else
                        {
                            _connectionCount--;
                            return x;
                        }
                    }
                }
                else
                {
                    return null;
                }
            }
            if (!shouldConnectAgain)
            {
                return null;
            }

            // The second attempt is final. Its failure gives the count back and returns the
            // exception.
            try
            {
                device.Connect();
                return null;
            }
            catch (Exception x)
            {
                _connectionCount--;
                return x;
            }
        }

        public static void DisconnectDevice(Device device)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }
            // Every call lowers the count, and the device is disconnected only when it is
            // connected and no other holder remains.
            _connectionCount--;
            if (device.IsConnected() && _connectionCount <= 0)
            {
                device.Disconnect();
            }
        }

        public static string GetDeviceAbsolutePath(RemoteApplication remoteApp, string relativeDevicePath)
        {
            if (remoteApp == null)
            {
                throw new ArgumentNullException("remoteApp");
            }
            // Joins the app's absolute data prefix with a store-relative path, for example
            // "Shared\a.txt" to the prefix plus "Shared\a.txt".
            string appDataPath = string.Format(AppStoreDirPathFormat, remoteApp.ProductID.ToString());
            return Path.Combine(appDataPath, relativeDevicePath);
        }

        public static string GetDeviceRelativePath(RemoteApplication remoteApp, string absoluteDevicePath)
        {
            if (remoteApp == null)
            {
                throw new ArgumentNullException("remoteApp");
            }
            // Both strings are lowercased before the prefix test, so the match ignores case and
            // the returned relative path is always lowercase. A path outside the app's folder
            // throws.
            string appDataPath = string.Format(AppStoreDirPathFormat, remoteApp.ProductID.ToString()).ToLower();
            absoluteDevicePath = absoluteDevicePath.ToLower();
            if (absoluteDevicePath.StartsWith(appDataPath))
            {
                return absoluteDevicePath.Remove(0, appDataPath.Length);
            }
            throw new ArgumentException("absoluteDevicePath is not related to the remoteApp.");
        }

        /// <summary>
        /// Create a directory in the isolated store of the remote application
        /// </summary>
        /// <param name="remoteApp">Remote application</param>
        /// <param name="deviceDirPath">the absolute path of dir in remote</param>
        /// <param name="createNew">Check whether the specified directory needs to be created as a new one</param>
        public static void CreateDeviceDirectory(RemoteApplication remoteApp, string deviceDirPath, bool createNew = false)
        {
            if (remoteApp == null)
            {
                throw new ArgumentNullException("remoteApp");
            }
            CreateDeviceDirectory(remoteApp.GetIsolatedStore(), remoteApp.ProductID.ToString(), deviceDirPath, createNew);
        }

        public static void CreateDeviceDirectory(RemoteIsolatedStorageFile remoteFileStorage, string productID, string deviceDirPath, bool createNew = false)
        {
            if (remoteFileStorage == null)
            {
                throw new ArgumentNullException("remoteFileStorage");
            }

            Guid appGuid;
            if (!Guid.TryParse(productID, out appGuid))
            {
                throw new ArgumentException("productID is not valid.");
            }

            if (string.IsNullOrWhiteSpace(deviceDirPath))
            {
                throw new ArgumentNullException("deviceDirPath");
            }

            string dataPath = string.Format(AppStoreDirPathFormat, productID);
            // The first dataPath.Length characters are dropped without checking that they match,
            // so callers must pass an absolute path under this app's data folder. A shorter string
            // makes Remove throw.
            deviceDirPath = deviceDirPath.Remove(0, dataPath.Length);
            if (remoteFileStorage.DirectoryExists(deviceDirPath))
            {
                // For an existing folder, createNew asks for an IOException, and otherwise the
                // call quietly does nothing.
                if (createNew)
                {
                    throw new IOException("Duplicated directory.");
                }
                else
                {
                    return;
                }
            }
            else
            {
                remoteFileStorage.CreateDirectory(deviceDirPath);
            }
        }

        public static void RemoveDeviceDirectory(RemoteApplication remoteApp, string deviceDirPath)
        {
            if (remoteApp == null)
            {
                throw new ArgumentNullException("remoteApp");
            }
            RemoveDeviceDirectory(remoteApp.GetIsolatedStore(), remoteApp.ProductID.ToString(), deviceDirPath);
        }

        public static void RemoveDeviceDirectory(RemoteIsolatedStorageFile remoteFileStorage, string productID, string deviceDirPath)
        {
            if (remoteFileStorage == null)
            {
                throw new ArgumentNullException("remoteFileStorage");
            }

            Guid appGuid;
            if (!Guid.TryParse(productID, out appGuid))
            {
                throw new ArgumentException("productID is not valid.");
            }

            if (string.IsNullOrWhiteSpace(deviceDirPath))
            {
                throw new ArgumentNullException("deviceDirPath");
            }

            string dataPath = string.Format(AppStoreDirPathFormat, productID);
            // A missing folder is not an error, so the call does nothing in that case.
            deviceDirPath = deviceDirPath.Remove(0, dataPath.Length);
            if (remoteFileStorage.DirectoryExists(deviceDirPath))
            {
                remoteFileStorage.DeleteDirectory(deviceDirPath);
                return;
            }
        }

        public static bool DeviceFileExists(RemoteApplication remoteApp, string deviceFilePath)
        {
            if (remoteApp == null)
            {
                throw new ArgumentNullException("remoteApp");
            }
            return DeviceFileExists(remoteApp.GetIsolatedStore(), remoteApp.ProductID.ToString(), deviceFilePath);
        }

        public static bool DeviceFileExists(RemoteIsolatedStorageFile remoteFileStorage, string productID, string deviceFilePath)
        {
            if (remoteFileStorage == null)
            {
                throw new ArgumentNullException("remoteFileStorage");
            }

            Guid appGuid;
            if (!Guid.TryParse(productID, out appGuid))
            {
                throw new ArgumentException("productID is not valid.");
            }

            if (string.IsNullOrWhiteSpace(deviceFilePath))
            {
                throw new ArgumentNullException("deviceFilePath");
            }

            string dataPath = string.Format(AppStoreDirPathFormat, productID);
            try
            {
                // The absolute path is cut to store-relative as in CreateDeviceDirectory. Any
                // failure, including a path shorter than the prefix, is reported as false.
                return remoteFileStorage.FileExists(deviceFilePath.Remove(0, dataPath.Length));
            }
            catch
            {
                return false;
            }
        }

        public static void DeleteDeviceFile(RemoteApplication remoteApp, string deviceFilePath)
        {
            if (remoteApp == null)
            {
                throw new ArgumentNullException("remoteApp");
            }
            DeleteDeviceFile(remoteApp.GetIsolatedStore(), remoteApp.ProductID.ToString(), deviceFilePath);
        }

        public static void DeleteDeviceFile(RemoteIsolatedStorageFile remoteFileStorage, string productID, string deviceFilePath)
        {
            if (remoteFileStorage == null)
            {
                throw new ArgumentNullException("remoteFileStorage");
            }

            Guid appGuid;
            if (!Guid.TryParse(productID, out appGuid))
            {
                throw new ArgumentException("productID is not valid.");
            }

            if (string.IsNullOrWhiteSpace(deviceFilePath))
            {
                throw new ArgumentNullException("deviceFilePath");
            }

            string dataPath = string.Format(AppStoreDirPathFormat, productID);
            try
            {
                // Errors from the existence check or the delete are swallowed, so a failed delete
                // goes unnoticed by the caller.
                if (remoteFileStorage.FileExists(deviceFilePath.Remove(0, dataPath.Length)))
                {
                    remoteFileStorage.DeleteFile(deviceFilePath.Remove(0, dataPath.Length));
                }
            }
            catch
            {
            }
        }

        public static void SendDeviceFile(RemoteApplication remoteApp, string deviceFilePath, string targetFilePath, bool createNew = false)
        {
            if (remoteApp == null)
            {
                throw new ArgumentNullException("remoteApp");
            }
            SendDeviceFile(remoteApp.GetIsolatedStore(), remoteApp.ProductID.ToString(), deviceFilePath, targetFilePath, createNew);
        }

        public static void SendDeviceFile(RemoteIsolatedStorageFile remoteFileStorage, string productID, string deviceFilePath, string targetFilePath, bool createNew = false)
        {
            if (remoteFileStorage == null)
            {
                throw new ArgumentNullException("remoteFileStorage");
            }

            Guid appGuid;
            if (!Guid.TryParse(productID, out appGuid))
            {
                throw new ArgumentException("productID is not valid.");
            }

            if (string.IsNullOrWhiteSpace(deviceFilePath))
            {
                throw new ArgumentNullException("deviceFilePath");
            }

            if (string.IsNullOrWhiteSpace(targetFilePath))
            {
                throw new ArgumentNullException("targetFilePath");
            }

            // The local source is checked before the device is touched, so a missing file throws
            // without changing the device.
            if(!File.Exists(targetFilePath))
            {
                throw new FileNotFoundException(string.Format("File \"{0}\" is not found!", targetFilePath));
            }

            string dataPath = string.Format(AppStoreDirPathFormat, productID);
            deviceFilePath = deviceFilePath.Remove(0, dataPath.Length);

            try
            {
                // The parent folder is created on a best-effort basis and errors are ignored. A
                // real problem then surfaces from SendFile, which is not guarded.
                if (!remoteFileStorage.DirectoryExists(Path.GetDirectoryName(deviceFilePath)))
                {
                    remoteFileStorage.CreateDirectory(Path.GetDirectoryName(deviceFilePath));
                }
            }
            catch
            {
            }

            // createNew is passed straight through to the connectivity API, and
            // WriteXapFileMobileInfoIntoPhone passes true.
            remoteFileStorage.SendFile(targetFilePath, deviceFilePath, createNew);
        }

        public static void ReceiveDeviceFile(RemoteIsolatedStorageFile remoteFileStorage, string productID, string deviceFilePath, string targetFilePath, bool createNew = false)
        {
            if (remoteFileStorage == null)
            {
                throw new ArgumentNullException("remoteFileStorage");
            }

            Guid appGuid;
            if (!Guid.TryParse(productID, out appGuid))
            {
                throw new ArgumentException("productID is not valid.");
            }

            if (string.IsNullOrWhiteSpace(deviceFilePath))
            {
                throw new ArgumentNullException("deviceFilePath");
            }

            if (string.IsNullOrWhiteSpace(targetFilePath))
            {
                throw new ArgumentNullException("targetFilePath");
            }

            // The local target folder is created first, so the target can point into a folder that
            // does not exist yet.
            if (!Directory.Exists(Path.GetDirectoryName(targetFilePath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(targetFilePath));
            }

            string dataPath = string.Format(AppStoreDirPathFormat, productID);
            try
            {
                // Unlike the other helpers, this accepts either form. The path is first tried as
                // given, and the prefix is cut only when the file is not found or the check
                // throws.
                if (!remoteFileStorage.FileExists(deviceFilePath))
                {
                    deviceFilePath = deviceFilePath.Remove(0, dataPath.Length);
                }
            }
            catch
            {
                deviceFilePath = deviceFilePath.Remove(0, dataPath.Length);
            }
            if (!remoteFileStorage.FileExists(deviceFilePath))
            {
                throw new FileNotFoundException(string.Format("Device file \"{0}\" is not found!", deviceFilePath));
            }
            remoteFileStorage.ReceiveFile(deviceFilePath, targetFilePath, createNew);
        }

        public static void ReceiveDeviceFile(RemoteApplication remoteApp, string deviceFilePath, string targetFilePath, bool createNew = false)
        {
            if (remoteApp == null)
            {
                throw new ArgumentNullException("remoteApp");
            }
            ReceiveDeviceFile(remoteApp.GetIsolatedStore(), remoteApp.ProductID.ToString(), deviceFilePath, targetFilePath, createNew);
        }

        public static void WriteXapFileMobileInfoIntoPhone(RemoteApplication remoteApp, XapFileInfo xapFileInfo, AppConfiguration appConfig = null)
        {
            // Writing is on by default: without a configuration it always happens, and with one it
            // needs WriteXapFileInfoIntoPhone.
            if (appConfig != null && !appConfig.ObtainAppConfigurationItemAsBool(ConfigKeyNames.WriteXapFileInfoIntoPhone, false))
            {
                return;
            }

            XapFileMobileInfo mobileInfo = XapFileInfoUtility.ToXapFileMobileInfo(xapFileInfo);
            // The device path is the app's absolute data prefix plus XapMobileInfo.xml. The device
            // helpers strip that prefix again to reach the store-relative name.
            string infoXmlPath = string.Format("\\Applications\\Data\\{0}\\Data\\IsolatedStore\\XapMobileInfo.xml", remoteApp.ProductID.ToString());
            string infoXmlTempPath = Path.GetTempFileName();
            mobileInfo.SaveToFile(infoXmlTempPath);
            try
            {
                // Any older info file is removed before the new one is sent. The local temp XML is
                // deleted in the finally whether or not sending succeeds.
                if (DeviceFileExists(remoteApp, infoXmlPath))
                {
                    DeleteDeviceFile(remoteApp, infoXmlPath);
                }
                SendDeviceFile(remoteApp, infoXmlPath, infoXmlTempPath, true);
            }
            finally
            {
                File.Delete(infoXmlTempPath);
            }
        }


        public static XapFileMobileInfo ReadXapFileMobileInfoFromPhone(RemoteApplication remoteApp, AppConfiguration appConfig = null)
        {
            // Reading is on by default like writing. A null result makes InstallXapFileIntoPhone
            // update without a version check.
            if (appConfig != null && !appConfig.ObtainAppConfigurationItemAsBool(ConfigKeyNames.ReadXapFileInfoFromPhone, false))
            {
                return null;
            }

            string infoXmlPath = string.Format("\\Applications\\Data\\{0}\\Data\\IsolatedStore\\XapMobileInfo.xml", remoteApp.ProductID.ToString());
            string infoXmlTempPath = Path.GetTempFileName();
            try
            {
                if (DeviceFileExists(remoteApp, infoXmlPath))
                {
                    // Path.GetTempFileName has already created an empty file, so it is deleted
                    // before the device copy is received into its place.
                    if (File.Exists(infoXmlTempPath))
                    {
                        File.Delete(infoXmlTempPath);
                    }
                    ReceiveDeviceFile(remoteApp, infoXmlPath, infoXmlTempPath, true);
                    return XmlSerializableObject.LoadFromFile<XapFileMobileInfo>(infoXmlTempPath);
                }
                else
                {
                    return null;
                }
            }
            finally
            {
                File.Delete(infoXmlTempPath);
            }
        }

        public static void InstallXapFileIntoPhone(Device device, XapFileInfo xapFile, AppConfiguration appConfig = null)
        {
            Exception ex;
            // Each install takes its own connection reference. Inside the batch overload and
            // AppRecovery the device therefore stays connected between apps.
            if ((ex = ConnectToDevice(device, appConfig)) == null)
            {
                xapFile.Status = StatusType.Checking;
                try
                {
                    RemoteApplication remoteApp;
                    // OnlyInstallHigherVersion defaults to true. Only a configuration that sets it
                    // to false uninstalls the current copy first, which forces a fresh install and
                    // skips the version comparison.
                    if (appConfig != null && !appConfig.ObtainAppConfigurationItemAsBool(ConfigKeyNames.OnlyInstallHigherVersion, true))
                    {
                        if (device.IsApplicationInstalled(xapFile.AppGuid))
                        {
                            xapFile.Status = StatusType.Uninstalling;
                            remoteApp = device.GetApplication(xapFile.AppGuid);
                            remoteApp.Uninstall();
                        }
                    }
                    if (device.IsApplicationInstalled(xapFile.AppGuid))
                    {
                        remoteApp = device.GetApplication(xapFile.AppGuid);
                        XapFileMobileInfo mobileInfo = ReadXapFileMobileInfoFromPhone(remoteApp, appConfig);
                        bool updateSuccess = true;

                        // Versions are compared part by part, so 10.0 is above 9.0. When the device
                        // copy is equal or greater, nothing is sent, and the finally still
                        // disconnects.
                        if (mobileInfo != null && new Version(mobileInfo.Version) >= new Version(xapFile.Version))
                        {
                            //App is higher than should be, no need to update.
                            xapFile.Status = StatusType.Installed;
                            return;
                        }

                        try
                        {
                            xapFile.Status = StatusType.Updating;
                            remoteApp.UpdateApplication(xapFile.AppGenre, xapFile.OriginalIconFilePath, xapFile.XapPath);
                        }
                        catch
                        {
                            updateSuccess = false;
                        }
                        // A failed in-place update uninstalls the app and falls through to a fresh
                        // install below.
                        if (!updateSuccess)
                        {
                            xapFile.Status = StatusType.Uninstalling;
                            remoteApp.Uninstall();
                        }
                        else
                        {
                            WriteXapFileMobileInfoIntoPhone(remoteApp, xapFile, appConfig);
                            xapFile.Status = StatusType.Installed;
                            return;
                        }
                    }
                    xapFile.Status = StatusType.Installing;
                    // The recorded info is written only after a successful install or update, so
                    // the next version check reads the XAP version that was actually sent.
                    if ((remoteApp = device.InstallApplication(xapFile.AppGuid, xapFile.AppGuid, xapFile.AppGenre, xapFile.OriginalIconFilePath, xapFile.XapPath)) != null)
                    {
                        WriteXapFileMobileInfoIntoPhone(remoteApp, xapFile, appConfig);
                        xapFile.Status = StatusType.Installed;
                    }
                    else
                    {
                        xapFile.Status = StatusType.Failed;
                    }
                }
                catch (Exception x)
                {
                    // The status and exception are stored on the XapFileInfo before rethrowing, so
                    // callers can show which file failed.
                    xapFile.Status = StatusType.Failed;
                    xapFile.Exception = x;
                    throw x;
                }
                finally
                {
                    DisconnectDevice(device);
                }
            }
            else
            {
                throw ex;
            }
        }
        
        public static void InstallXapFileIntoPhone(Device device, XapFileInfo[] xapFileArray, Func<double, double, double, bool> progressAction = null, AppConfiguration appConfig = null)
        {
            Exception ex;
            // The batch holds one connection across all files. Each nested install connects and
            // disconnects again without dropping the device.
            if ((ex = ConnectToDevice(device, appConfig)) == null)
            {
                try
                {
                    if (progressAction != null && !progressAction(0, xapFileArray.Length, 0))
                    {
                        return;
                    }

                    XapFileInfo xapFile;
                    bool progressActionStatus = true;
                    // Progress is reported after each file, even a failed one. A false return
                    // stops before the next file, and the first install exception ends the batch.
                    for (int i = 0; i < xapFileArray.Length; i++)
                    {
                        if (!progressActionStatus)
                        {
                            return;
                        }

                        xapFile = xapFileArray[i];
                        try
                        {
                            InstallXapFileIntoPhone(device, xapFile, appConfig);
                        }
                        catch(Exception x)
                        {
                            throw x;
                        }
                        finally 
                        {
                            if (progressAction != null)
                            {
                                progressActionStatus = progressAction(0, xapFileArray.Length, i + 1);
                            }
                        }
                    }

                    if (progressAction != null && !progressAction(0, 0, 0))
                    {
                        return;
                    }
                }
                finally
                {
                    DisconnectDevice(device);
                }
            }
            else
            {
                throw ex;
            }
        }

        public static Device[] GetAllDevices(Platform platform)
        {
            // Lists the devices the connectivity datastore knows for the platform, returned as an
            // array.
            return platform.GetDevices().ToArray();
        }

        public static Device[] GetAllDevices(string platformId)
        {
            return GetAllDevices(GetPlatform(platformId));
        }

        public static Platform[] GetAllPlatforms()
        {
            return deviceManager.GetPlatforms().ToArray();
        }

        public static Platform GetPlatform(string platformId)
        {
            // The string ID is wrapped in an ObjectId for lookup in the shared datastore manager.
            return deviceManager.GetPlatform(new ObjectId(platformId));
        }

        public static Device GetDevice(Platform platform, string deviceId)
        {
            return platform.GetDevice(new ObjectId(deviceId));
        }

        static WindowsPhoneUtility()
        {
            // Runs once before first use, capturing the helper directory and creating the
            // datastore manager that the platform lookups share.
            _currentDir = Directory.GetCurrentDirectory();
            deviceManager = new DatastoreManager(Thread.CurrentThread.CurrentCulture.LCID);
        }


        /// <summary>
        /// Detailed phone info. using WPConnect from Microsoft.SmartDevice.Connectivity.Device directly, and querying with phone device.
        /// </summary>
        private static void QuerySmartDeviceConnectivityDeviceInfo(Device device, PhoneDetails phoneDetails, AppConfiguration appConfig = null)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            if (phoneDetails == null)
            {
                throw new ArgumentNullException("phoneDetails");
            }

            Exception ex;
            // The connection error is thrown here, not returned as it is by the backup and
            // recovery methods. The system info read is bracketed by its own connect and
            // disconnect.
            if ((ex = ConnectToDevice(device, appConfig)) == null)
            {
                try
                {
                    phoneDetails.FillWithSystemInfo(device.GetSystemInfo());
                }
                finally
                {
                    DisconnectDevice(device);
                }
            }
            else
            {

                throw ex;
            }
        }

        //Query detailed device info by running WMDeviceUtility and loading the XML file it writes.
        private static void QueryDetailedDeviceInfo(string deviceId, PhoneDetails phoneDetails)
        {
            if (phoneDetails == null)
            {
                throw new ArgumentNullException("phoneDetails");
            }

            string wmDeviceUtility = "WMDeviceUtility.{0}.exe";
            // A fresh, unused XML path is passed to the helper as its output file and deleted
            // after loading.
            string tempPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString() + ".xml");
            while (System.IO.File.Exists(tempPath))
            {
                tempPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString() + ".xml");
            }
            Process p = new Process();
            try
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    wmDeviceUtility = string.Format(wmDeviceUtility, "x64");
                }
                else
                {
                    wmDeviceUtility = string.Format(wmDeviceUtility, "x86");
                }
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = System.IO.Path.Combine(_currentDir, wmDeviceUtility);
                if (string.IsNullOrWhiteSpace(deviceId))
                {
                    psi.Arguments = string.Format(" /InfoQuery /FilePath \"{0}\"", tempPath);
                }
                else
                {
                    // Quotes and backslashes are removed from the ID, so it stays inside its
                    // quoted command-line argument.
                    string safeDeviceId = deviceId.Replace("\"", string.Empty).Replace("\\", string.Empty);
                    psi.Arguments = string.Format(" /InfoQuery /FilePath \"{0}\" /DeviceID \"{1}\"", tempPath, safeDeviceId);
                }
                if (!File.Exists(psi.FileName))
                {
                    throw new FileNotFoundException(string.Format("Module \"{0}\" is not found!", Path.GetFileName(psi.FileName)));
                }
                p.StartInfo = psi;
                if (!p.Start())
                {
                    throw new Exception(string.Format("Process \"{0}\" cannot be started.", Path.GetFileName(psi.FileName)));
                }
                // The helper is waited on with no time limit, and its exit code is not checked.
                // Success is judged only by whether it wrote the XML file.
                p.WaitForExit();
            }
            finally
            {
                if (p != null)
                {
                    p.Dispose();
                }
            }

            // Without output the call throws, and QueryPhoneDetails swallows that failure.
            if (!File.Exists(tempPath))
            {
                throw new FileNotFoundException(string.Format("File \"{0}\" is not found!", Path.GetFileName(tempPath)));
            }
            try
            {
                var deviceDetails = XmlSerializableObject.LoadFromFile<DeviceInfoDetails>(tempPath);
                phoneDetails.DeviceInfo = deviceDetails;
            }
            finally
            {
                File.Delete(tempPath);
            }
        }

        public static PhoneDetails QueryPhoneDetails(Device device = null, string deviceID = null, AppConfiguration appConfig = null)
        {
            // Fills the details in two parts: system info through the connectivity API when a
            // device is given, then device info from the external helper.
            PhoneDetails pd = new PhoneDetails();
            if (device != null)
            {
                // A connection failure thrown by this call is not caught here, so it reaches the
                // caller.
                QuerySmartDeviceConnectivityDeviceInfo(device, pd, appConfig);
            }
            // The detailed query runs for physical devices, or when no device is given. It is on
            // by default without a configuration. It passes the given ID, so with none the helper
            // picks the device, and its failures are swallowed.
            if (device == null || !device.IsEmulator())
            {
                if (appConfig==null || appConfig.ObtainAppConfigurationItemAsBool(ConfigKeyNames.QueryDetailedDeviceInfo, false))
                {
                    try
                    {
                        QueryDetailedDeviceInfo(deviceID, pd);
                    }
                    catch
                    {
                    }
                }
            }
            return pd;
        }
    }
}
