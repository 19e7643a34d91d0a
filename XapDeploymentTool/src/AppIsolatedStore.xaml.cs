/*
 * Lets the user browse and change one installed app's isolated storage on a connected Windows
 * Phone device. A refresh lists every entry under the app's store folder on the device, sorts the
 * entries by name and builds them into a tree of DisplayItem_FileInfo nodes. The tree view shows
 * that tree, and the file list shows the files of the selected folder. Adding, removing and
 * exporting files run as progress-dialog tasks. A starter method creates the task, keeps it in
 * _currentProgressTask, wires a Completed handler and passes in a parameter object. The Execute
 * method connects, works through the items while checking for cancel, and disconnects in a finally
 * block. While controls are disabled, the window refuses to close.
 */
namespace XapDeploymentTool
{
    using Microsoft.SmartDevice.Connectivity;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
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
    /// Interaction logic for AppIsolatedStore.xaml
    /// </summary>
    public partial class AppIsolatedStore : Window
    {
        #region Private Methods

        /// <summary>
        /// The installed app's GUID, read from _xapFileInfo. It is used to build _rootDirPath and
        /// to look up the app on the device, so _xapFileInfo must be set before either happens.
        /// </summary>
        private Guid _productID
        {
            get
            {
                return _xapFileInfo.AppGuid;
            }
        }

        /// <summary>
        /// Runs when a refresh task finishes. It reads the task from _currentProgressTask rather
        /// than from the sender. On success it binds the tree to a one-element array holding the
        /// root node, so the tree view shows one top-level item. ExportAllBtn_Click later relies on
        /// that shape. When there is no result (for example, the connection failed), the existing
        /// tree is left as it was.
        /// </summary>
        private void RefreshDeviceFileSystemCompleted(object sender, BackgroundTaskEventArgs<WPFProgressBackgroundTaskEventArgs> e)
        {
            ProgressDialogTask progTask = _currentProgressTask;

            if (progTask.CapturedException == null)
            {
                if (progTask.Result != null)
                {
                    DirectoryView.ItemsSource = new DisplayItem_FileInfo[] { progTask.Result as DisplayItem_FileInfo };
                }
            }
            else
            {
                ExceptionProcessing.WPF_ShowExceptionMsgBox(progTask.CapturedException);
            }

            // Clears the field only if it still refers to this task, so a task started in the
            // meantime keeps its reference.
            if (object.ReferenceEquals(progTask, _currentProgressTask))
            {
                _currentProgressTask = null;
            }

            EnableControls();
        }

        /// <summary>
        /// Returns the tree node for the folder that holds remoteFileInfo, or the folder's own node
        /// when the entry is a directory. It walks down from dirEntry, or from the root when
        /// dirEntry is null, and adds any missing folder nodes as it goes. Example: from the root,
        /// a file "&lt;root&gt;docs\a.txt" gives dirPath "&lt;root&gt;docs". The root path plus a
        /// separator is a prefix of it, so the loop looks for a matching child, creates "docs" if
        /// there is none, and recursion then returns that node through the equality test.
        /// </summary>
        private DisplayItem_FileInfo ObtainRightParentDir(RemoteFileInfo remoteFileInfo, 
                                                          DisplayItem_FileInfo dirEntry,
                                                          DisplayItem_FileInfo rootDirEntry)
        {
            if (remoteFileInfo == null)
            {
                throw new ArgumentNullException("remoteFileInfo");
            }

            if (rootDirEntry == null)
            {
                throw new ArgumentNullException("rootDirEntry");
            }
            
            if (dirEntry == null)
            {
                dirEntry = rootDirEntry;
            }

            string dirPath;
            // A directory entry maps to its own path, so its own node is found or created and
            // later receives its metadata. A file maps to its containing folder.
            if (remoteFileInfo.IsDirectory())
            {
                // Collapses doubled separators in directory names, so the path matches the node
                // paths built from it.
                dirPath = remoteFileInfo.Name.ToLower().Replace(@"\\", @"\");
            }
            else
            {
                dirPath = Path.GetDirectoryName(remoteFileInfo.Name.ToLower());
            }
            
            // The name is lowercased above but node paths may not be, so this equality and the
            // prefix tests below ignore case.
            if (string.Compare(dirPath, dirEntry.Path, true) == 0)
            {
                return dirEntry;    
            }

            // When the target lies under this node, descend into a child folder whose path is a
            // prefix of the target, or create the missing folder node. Otherwise restart from the
            // root. The caller passes the previous parent as a hint, so siblings that sort next to
            // each other are found without walking the tree from the top. The prefix tests end at a
            // separator, so a folder "\a" does not take a target under "\ab".
            if ((dirPath + @"\").StartsWith(dirEntry.Path + @"\", StringComparison.OrdinalIgnoreCase))
            {
                // Takes the first child folder whose path, plus a separator, prefixes the target.
                // Each recursive step then either matches exactly or goes one level deeper.
                foreach (DisplayItem_FileInfo dirChild in dirEntry.FolderChildren)
                {
                    if (dirChild.IsDirectory &&
                        (dirPath + @"\").StartsWith(dirChild.Path + @"\", StringComparison.OrdinalIgnoreCase))
                    {
                        return ObtainRightParentDir(remoteFileInfo, dirChild, rootDirEntry);   
                    }
                }

                // The new node takes the whole remaining target path in one step, not just the
                // next level. The caller's name sort puts a folder's own entry ahead of names that
                // extend it, so folders that are listed get their own nodes before their contents
                // arrive.
                DisplayItem_FileInfo intermediateDirEntry = new DisplayItem_FileInfo(dirEntry);
                intermediateDirEntry.Path = dirPath;
                intermediateDirEntry.Name = Path.GetFileName(dirPath);
                intermediateDirEntry.IsDirectory = true;
                dirEntry.FolderChildren.Add(intermediateDirEntry);
                return ObtainRightParentDir(remoteFileInfo, intermediateDirEntry, rootDirEntry);
            }
            else
            {
                // This recursion ends only if the root path is a prefix of every dirPath. An entry
                // outside the root would recurse on the root forever; every listed entry lies
                // under it.
                return ObtainRightParentDir(remoteFileInfo, rootDirEntry, rootDirEntry);
            }
        }

        /// <summary>
        /// The body of the refresh task. It reports progress through the task context and connects
        /// to the device. It lists every entry under _rootDirPath, sorts the entries, and builds
        /// the node tree. The root node is stored as the task result. If the connection fails, no
        /// result is set.
        /// </summary>
        private void RefreshDeviceFileSystemExecute(object param) 
        {
            BackgroundTaskParameter<WPFProgressBackgroundTaskEventArgs> btParam = (BackgroundTaskParameter<WPFProgressBackgroundTaskEventArgs>)param;
            ProgressDialogTaskParameter progTaskParam = (ProgressDialogTaskParameter)btParam.ExecutionParameter;

            WPFProgressBackgroundTaskEventArgs eventArgs = new WPFProgressBackgroundTaskEventArgs(
                0, 0, 0, ProgressDialogTaskAdditionalInfo.GetAdditionalInfo(
                WPFUILocalization.GetLocalizedString(this.LocalizationMgr, this, "Progress.RefreshDeviceFileSystem.Title", null),
                WPFUILocalization.GetLocalizedString(this.LocalizationMgr, this, "Progress.RefreshDeviceFileSystem.Initializing", null))
                );
            btParam.BackgroundTaskContext.CallBackgroundTaskExecutingEventHandlers(btParam, WPFProgressBackgroundTask.EventID_ProgressInitializing, eventArgs);

            if (ConnectDevice())
            {
                try
                {
                    RemoteIsolatedStorageFile isoStore = _device.GetApplication(_productID).GetIsolatedStore();

                    List<RemoteFileInfo> allDeviceFiles = new List<RemoteFileInfo>();
                    try
                    {
                        // A listing failure is swallowed and replaced by an empty list. The
                        // refresh then still completes with just the root node.
                        WindowsPhoneUtility.GetAllDeviceFilesAndFolders(allDeviceFiles, isoStore, _rootDirPath, "");
                    }
                    catch
                    {
                        allDeviceFiles = new List<RemoteFileInfo>();
                    }

                    // Announces again, this time with the entry count as the range, so the
                    // per-entry steps below fill the bar from 0 to the count.
                    eventArgs = new WPFProgressBackgroundTaskEventArgs(
                        0, allDeviceFiles.Count, 0, ProgressDialogTaskAdditionalInfo.GetAdditionalInfo(
                        WPFUILocalization.GetLocalizedString(this.LocalizationMgr, this, "Progress.RefreshDeviceFileSystem.Title", null),
                        WPFUILocalization.GetLocalizedString(this.LocalizationMgr, this, "Progress.RefreshDeviceFileSystem.Refreshing", null))
                        );
                    btParam.BackgroundTaskContext.CallBackgroundTaskExecutingEventHandlers(btParam, WPFProgressBackgroundTask.EventID_ProgressInitializing, eventArgs);

                    // Sorting by name, ignoring case, places each folder's entries next to each
                    // other and after the folder itself. That lets the previous entry's folder
                    // serve as the starting hint for ObtainRightParentDir.
                    allDeviceFiles.Sort((RemoteFileInfo x, RemoteFileInfo y) =>
                        {
                            return string.Compare(x.Name, y.Name, true);
                        });

                    RemoteFileInfo deviceFileItem;

                    // The root node is created with a null argument. Its name is the localized
                    // title with the app name.
                    DisplayItem_FileInfo rootDirEntry = new DisplayItem_FileInfo(null);
                    DisplayItem_FileInfo currentDirEntry = rootDirEntry;
                    DisplayItem_FileInfo childFileEntry = null;

                    rootDirEntry.Name = WPFUILocalization.GetFormatedLocalizedString(this.LocalizationMgr, this, "Title", new string[] { _xapFileInfo.SoftwareName });
                    // Path.GetDirectoryName drops the trailing separator of _rootDirPath. The root
                    // node's path is therefore one character shorter than _rootDirPath, which is
                    // the check used by the folder buttons to recognise the root.
                    rootDirEntry.Path = Path.GetDirectoryName(_rootDirPath);

                    for (int fileIdx = 0; fileIdx < allDeviceFiles.Count; fileIdx++)
                    {
                        // A cancelled refresh stops here and still publishes the partial tree
                        // built so far.
                        if (progTaskParam.ProgressDialog.Canceled)
                        {
                            break;
                        }

                        try
                        {
                            deviceFileItem = allDeviceFiles[fileIdx];

                            // Passes the previous entry's folder as the hint, so neighbouring
                            // entries in the sorted list avoid a walk from the root.
                            currentDirEntry = ObtainRightParentDir(deviceFileItem, currentDirEntry, rootDirEntry);

                            // A directory entry only copies its times, attributes and length onto
                            // the folder node that was found or created. No separate child is
                            // added for it.
                            if (deviceFileItem.IsDirectory())
                            {
                                currentDirEntry.CreationTime = deviceFileItem.CreationTime;
                                currentDirEntry.FileAttribute = deviceFileItem.FileAttribute;
                                currentDirEntry.LastAccessTime = deviceFileItem.LastAccessTime;
                                currentDirEntry.LastWriteTime = deviceFileItem.LastWriteTime;
                                currentDirEntry.Length = deviceFileItem.Length;
                            }
                            else
                            {
                                // A file node keeps the listed device name, in its original case,
                                // as its Path. Removal and export later strip the _rootDirPath
                                // length from it to get the store-relative path.
                                childFileEntry = new DisplayItem_FileInfo(currentDirEntry);
                                childFileEntry.IsDirectory = false;
                                childFileEntry.Name = Path.GetFileName(deviceFileItem.Name);
                                childFileEntry.Path = deviceFileItem.Name;
                                childFileEntry.CreationTime = deviceFileItem.CreationTime;
                                childFileEntry.FileAttribute = deviceFileItem.FileAttribute;
                                childFileEntry.LastAccessTime = deviceFileItem.LastAccessTime;
                                childFileEntry.LastWriteTime = deviceFileItem.LastWriteTime;
                                childFileEntry.Length = deviceFileItem.Length;
                                currentDirEntry.FileChildren.Add(childFileEntry);
                            }
                        }
                        finally
                        {
                            // Reported in finally, so the step counter advances even when an entry
                            // throws. The exception still leaves the loop, so no result is stored,
                            // and the outer finally disconnects the device.
                            eventArgs = new WPFProgressBackgroundTaskEventArgs(
                                0, allDeviceFiles.Count, fileIdx + 1, null);
                            btParam.BackgroundTaskContext.CallBackgroundTaskExecutingEventHandlers(btParam, WPFProgressBackgroundTask.EventID_ProgressStep, eventArgs);
                        }
                    }

                    eventArgs = new WPFProgressBackgroundTaskEventArgs(
                        0, 0, 0, ProgressDialogTaskAdditionalInfo.GetAdditionalInfo(
                        WPFUILocalization.GetLocalizedString(this.LocalizationMgr, this, "Progress.RefreshDeviceFileSystem.Title", null),
                        WPFUILocalization.GetLocalizedString(this.LocalizationMgr, this, "Progress.RefreshDeviceFileSystem.Finalizing", null))
                        );
                    btParam.BackgroundTaskContext.CallBackgroundTaskExecutingEventHandlers(btParam, WPFProgressBackgroundTask.EventID_ProgressInitializing, eventArgs);

                    ((ITaskResult)btParam.BackgroundTaskContext).Result = rootDirEntry;
                }
                finally
                {
                    // Disconnects even when a transfer throws.
                    DisconnectDevice();
                }
            }
        }

        /// <summary>
        /// Starts a refresh as a new progress task and replaces any reference held in
        /// _currentProgressTask. Controls are disabled before Execute, which also blocks closing
        /// the window until the Completed handler re-enables them.
        /// </summary>
        private void RefreshDeviceFileSystem()
        {
            _currentProgressTask = new ProgressDialogTask(
                this, WPFUILocalization.GetLocalizedString(this.LocalizationMgr, this, "Progress.RefreshDeviceFileSystem.Title", null), null, true);
            _currentProgressTask.GenericCompleted +=
                            new EventHandler<BackgroundTaskEventArgs<WPFProgressBackgroundTaskEventArgs>>(
                                RefreshDeviceFileSystemCompleted);

            _currentProgressTask.TaskHandler = RefreshDeviceFileSystemExecute;
            EnableControls(false);
            _currentProgressTask.Execute();
        }

        /// <summary>
        /// On success, starts a refresh so the tree shows the added files. On failure, it shows the
        /// captured exception and does not refresh.
        /// </summary>
        private void AddFilesIntoDeviceCompleted(object sender, BackgroundTaskEventArgs<WPFProgressBackgroundTaskEventArgs> e)
        {
            ProgressDialogTask progTask = _currentProgressTask;

            if (progTask.CapturedException == null)
            {
                RefreshDeviceFileSystem();
            }
            else
            {
                ExceptionProcessing.WPF_ShowExceptionMsgBox(progTask.CapturedException);
            }

            // RefreshDeviceFileSystem above has already replaced _currentProgressTask with the
            // refresh task. This check keeps that newer reference from being cleared.
            if (object.ReferenceEquals(progTask, _currentProgressTask))
            {
                _currentProgressTask = null;
            }

            EnableControls();
        }

        /// <summary>
        /// Carries the local file paths and the target folder node into the add task.
        /// </summary>
        private class AddFilesIntoDeviceParameter
        {
            public string[] FileNames;
            public DisplayItem_FileInfo DirInfo;
        }

        /// <summary>
        /// The body of the add task. For each local file it builds the store-relative target from
        /// the folder node's path and the file's name. Any existing file at that target is deleted
        /// before the file is sent. Example: the folder path "&lt;root&gt;docs" joined with "a.txt"
        /// gives "&lt;root&gt;docs\a.txt", and removing the _rootDirPath length leaves
        /// "docs\a.txt". For the root node, whose path lacks the trailing separator, the join
        /// supplies it, which leaves "a.txt".
        /// </summary>
        private void AddFilesIntoDeviceExecute(object param) 
        {
            BackgroundTaskParameter<WPFProgressBackgroundTaskEventArgs> btParam = (BackgroundTaskParameter<WPFProgressBackgroundTaskEventArgs>)param;
            ProgressDialogTaskParameter progTaskParam = (ProgressDialogTaskParameter)btParam.ExecutionParameter;
            AddFilesIntoDeviceParameter opParam = (AddFilesIntoDeviceParameter)progTaskParam.ExecutionParameter;

            WPFProgressBackgroundTaskEventArgs eventArgs = new WPFProgressBackgroundTaskEventArgs(
                0, 0, 0, ProgressDialogTaskAdditionalInfo.GetAdditionalInfo(
                WPFUILocalization.GetLocalizedString(this.LocalizationMgr, this, "Progress.AddFilesIntoDevice.Title", null),
                WPFUILocalization.GetLocalizedString(this.LocalizationMgr, this, "Progress.AddFilesIntoDevice.Initializing", null))
                );
            btParam.BackgroundTaskContext.CallBackgroundTaskExecutingEventHandlers(btParam, WPFProgressBackgroundTask.EventID_ProgressInitializing, eventArgs);

            if (ConnectDevice())
            {
                try
                {
                    RemoteIsolatedStorageFile isoStore = _device.GetApplication(_productID).GetIsolatedStore();

                    eventArgs = new WPFProgressBackgroundTaskEventArgs(
                        0, opParam.FileNames.Length, 0, ProgressDialogTaskAdditionalInfo.GetAdditionalInfo(
                        WPFUILocalization.GetLocalizedString(this.LocalizationMgr, this, "Progress.AddFilesIntoDevice.Title", null),
                        WPFUILocalization.GetLocalizedString(this.LocalizationMgr, this, "Progress.AddFilesIntoDevice.Adding", null))
                        );
                    btParam.BackgroundTaskContext.CallBackgroundTaskExecutingEventHandlers(btParam, WPFProgressBackgroundTask.EventID_ProgressStep, eventArgs);

                    string fileName;
                    string targetDeviceFilePath;
                    // Collapses doubled separators in the folder path before the file name is
                    // joined to it.
                    string targetDeviceDirPath = opParam.DirInfo.Path.Replace(@"\\", @"\");

                    for (int fileIdx = 0; fileIdx < opParam.FileNames.Length; fileIdx++)
                    {
                        // Cancel stops between files. Files already sent stay on the device, and
                        // the Completed handler still refreshes when no exception was captured.
                        if (progTaskParam.ProgressDialog.Canceled)
                        {
                            break;
                        }

                        fileName = opParam.FileNames[fileIdx];
                        targetDeviceFilePath = Path.Combine(targetDeviceDirPath, Path.GetFileName(fileName)).Remove(0, _rootDirPath.Length);
                        if (isoStore.FileExists(targetDeviceFilePath))
                        {
                            isoStore.DeleteFile(targetDeviceFilePath);
                        }

                        isoStore.SendFile(fileName, targetDeviceFilePath, true);

                        // Unlike the refresh loop, this step is not in a finally block. A failing
                        // file ends the run without advancing the counter.
                        eventArgs = new WPFProgressBackgroundTaskEventArgs(
                            0, opParam.FileNames.Length, fileIdx + 1, null);
                        btParam.BackgroundTaskContext.CallBackgroundTaskExecutingEventHandlers(btParam, WPFProgressBackgroundTask.EventID_ProgressStep, eventArgs);
                    }

                    eventArgs = new WPFProgressBackgroundTaskEventArgs(
                        0, 0, 0, ProgressDialogTaskAdditionalInfo.GetAdditionalInfo(
                        WPFUILocalization.GetLocalizedString(this.LocalizationMgr, this, "Progress.AddFilesIntoDevice.Title", null),
                        WPFUILocalization.GetLocalizedString(this.LocalizationMgr, this, "Progress.AddFilesIntoDevice.Finalizing", null))
                        );
                    btParam.BackgroundTaskContext.CallBackgroundTaskExecutingEventHandlers(btParam, WPFProgressBackgroundTask.EventID_ProgressStep, eventArgs);
                }
                finally
                {
                    // Disconnects even when a transfer throws.
                    DisconnectDevice();
                }
            }
        }

        /// <summary>
        /// Starts the add task with the files and the target folder node. It does not disable
        /// controls itself; both callers do that before calling it.
        /// </summary>
        private void AddFilesToDevice(string[] fileNames, DisplayItem_FileInfo dirInfo)
        {
            _currentProgressTask = new ProgressDialogTask(
                this, WPFUILocalization.GetLocalizedString(this.LocalizationMgr, this, "Progress.AddFilesIntoDevice.Title", null), null, true);
            _currentProgressTask.GenericCompleted +=
                            new EventHandler<BackgroundTaskEventArgs<WPFProgressBackgroundTaskEventArgs>>(
                                AddFilesIntoDeviceCompleted);

            _currentProgressTask.TaskHandler = AddFilesIntoDeviceExecute;
            _currentProgressTask.Execute(new AddFilesIntoDeviceParameter { FileNames = fileNames, DirInfo = dirInfo });
        }

        /// <summary>
        /// On success, refreshes the tree so removed files disappear. On failure, it shows the
        /// captured exception. It then clears the task reference and re-enables controls, the same
        /// way the add handler does.
        /// </summary>
        private void RemoveFilesFromDeviceCompleted(object sender, BackgroundTaskEventArgs<WPFProgressBackgroundTaskEventArgs> e)
        {
            ProgressDialogTask progTask = _currentProgressTask;

            if (progTask.CapturedException == null)
            {
                RefreshDeviceFileSystem();
            }
            else
            {
                ExceptionProcessing.WPF_ShowExceptionMsgBox(progTask.CapturedException);
            }

            if (object.ReferenceEquals(progTask, _currentProgressTask))
            {
                _currentProgressTask = null;
            }

            EnableControls();
        }

        /// <summary>
        /// The body of the remove task. It deletes each selected file by its node path minus the
        /// _rootDirPath length. For example, "&lt;root&gt;docs\a.txt" becomes "docs\a.txt", and a
        /// root-level "&lt;root&gt;a.txt" becomes "a.txt". Files already deleted before a cancel or
        /// an error stay deleted.
        /// </summary>
        private void RemoveFilesFromDeviceExecute(object param) 
        {
            BackgroundTaskParameter<WPFProgressBackgroundTaskEventArgs> btParam = (BackgroundTaskParameter<WPFProgressBackgroundTaskEventArgs>)param;
            ProgressDialogTaskParameter progTaskParam = (ProgressDialogTaskParameter)btParam.ExecutionParameter;
            DisplayItem_FileInfo[] filesToBeRemoved = (DisplayItem_FileInfo[])progTaskParam.ExecutionParameter;

            WPFProgressBackgroundTaskEventArgs eventArgs = new WPFProgressBackgroundTaskEventArgs(
                0, 0, 0, ProgressDialogTaskAdditionalInfo.GetAdditionalInfo(
                WPFUILocalization.GetLocalizedString(this.LocalizationMgr, this, "Progress.RemoveFilesFromDevice.Title", null),
                WPFUILocalization.GetLocalizedString(this.LocalizationMgr, this, "Progress.RemoveFilesFromDevice.Initializing", null))
                );
            btParam.BackgroundTaskContext.CallBackgroundTaskExecutingEventHandlers(btParam, WPFProgressBackgroundTask.EventID_ProgressInitializing, eventArgs);

            if (ConnectDevice())
            {
                try
                {
                    RemoteIsolatedStorageFile isoStore = _device.GetApplication(_productID).GetIsolatedStore();

                    eventArgs = new WPFProgressBackgroundTaskEventArgs(
                        0, filesToBeRemoved.Length, 0, ProgressDialogTaskAdditionalInfo.GetAdditionalInfo(
                        WPFUILocalization.GetLocalizedString(this.LocalizationMgr, this, "Progress.RemoveFilesFromDevice.Title", null),
                        WPFUILocalization.GetLocalizedString(this.LocalizationMgr, this, "Progress.RemoveFilesFromDevice.Removing", null))
                        );
                    btParam.BackgroundTaskContext.CallBackgroundTaskExecutingEventHandlers(btParam, WPFProgressBackgroundTask.EventID_ProgressStep, eventArgs);

                    DisplayItem_FileInfo fileItem;

                    for (int fileIdx = 0; fileIdx < filesToBeRemoved.Length; fileIdx++)
                    {
                        if (progTaskParam.ProgressDialog.Canceled)
                        {
                            break;
                        }

                        fileItem = filesToBeRemoved[fileIdx];
                        isoStore.DeleteFile(fileItem.Path.Remove(0, _rootDirPath.Length));

                        eventArgs = new WPFProgressBackgroundTaskEventArgs(
                            0, filesToBeRemoved.Length, fileIdx + 1, null);
                        btParam.BackgroundTaskContext.CallBackgroundTaskExecutingEventHandlers(btParam, WPFProgressBackgroundTask.EventID_ProgressStep, eventArgs);
                    }

                    eventArgs = new WPFProgressBackgroundTaskEventArgs(
                        0, 0, 0, ProgressDialogTaskAdditionalInfo.GetAdditionalInfo(
                        WPFUILocalization.GetLocalizedString(this.LocalizationMgr, this, "Progress.RemoveFilesFromDevice.Title", null),
                        WPFUILocalization.GetLocalizedString(this.LocalizationMgr, this, "Progress.RemoveFilesFromDevice.Finalizing", null))
                        );
                    btParam.BackgroundTaskContext.CallBackgroundTaskExecutingEventHandlers(btParam, WPFProgressBackgroundTask.EventID_ProgressStep, eventArgs);
                }
                finally
                {
                    // Disconnects even when a transfer throws.
                    DisconnectDevice();
                }
            }
        }

        /// <summary>
        /// Starts the remove task with the snapshot of file nodes. There is no confirmation step
        /// here, and callers disable the controls first.
        /// </summary>
        private void RemoveFilesFromDevice(DisplayItem_FileInfo[] filesToBeRemoved)
        {
            _currentProgressTask = new ProgressDialogTask(
                this, WPFUILocalization.GetLocalizedString(this.LocalizationMgr, this, "Progress.RemoveFilesFromDevice.Title", null), null, true);
            _currentProgressTask.GenericCompleted +=
                            new EventHandler<BackgroundTaskEventArgs<WPFProgressBackgroundTaskEventArgs>>(
                                RemoveFilesFromDeviceCompleted);

            _currentProgressTask.TaskHandler = RemoveFilesFromDeviceExecute;
            _currentProgressTask.Execute(filesToBeRemoved);
        }

        /// <summary>
        /// Export leaves the device unchanged, so unlike add and remove this handler does not
        /// refresh. It only reports an error, clears the task reference and re-enables controls.
        /// </summary>
        private void ExportFilesFromDeviceCompleted(object sender, BackgroundTaskEventArgs<WPFProgressBackgroundTaskEventArgs> e)
        {
            ProgressDialogTask progTask = _currentProgressTask;

            if (progTask.CapturedException != null)
            {
                ExceptionProcessing.WPF_ShowExceptionMsgBox(progTask.CapturedException);
            }

            if (object.ReferenceEquals(progTask, _currentProgressTask))
            {
                _currentProgressTask = null;
            }

            EnableControls();
        }

        /// <summary>
        /// Carries the export task's inputs. PreserveFolderStructure is true for Export All, which
        /// recreates folders under TargetPath. The selected-files export passes false and writes
        /// every file directly into TargetPath.
        /// </summary>
        private class ExportFilesParameter
        {
            public DisplayItem_FileInfo[] FileToBeExportedArray;
            public string TargetPath;
            public bool PreserveFolderStructure;
        }

        /// <summary>
        /// The body of the export task. It maps each file node to a local target path and deletes
        /// any existing local file there. It then receives the file from the device, using the node
        /// path minus the _rootDirPath length as the store-relative source.
        /// </summary>
        private void ExportFilesFromDeviceExecute(object param)
        {
            BackgroundTaskParameter<WPFProgressBackgroundTaskEventArgs> btParam = (BackgroundTaskParameter<WPFProgressBackgroundTaskEventArgs>)param;
            ProgressDialogTaskParameter progTaskParam = (ProgressDialogTaskParameter)btParam.ExecutionParameter;
            ExportFilesParameter opParam = (ExportFilesParameter)progTaskParam.ExecutionParameter;
            
            WPFProgressBackgroundTaskEventArgs eventArgs = new WPFProgressBackgroundTaskEventArgs(
                0, 0, 0, ProgressDialogTaskAdditionalInfo.GetAdditionalInfo(
                WPFUILocalization.GetLocalizedString(this.LocalizationMgr, this, "Progress.ExportFilesFromDevice.Title", null),
                WPFUILocalization.GetLocalizedString(this.LocalizationMgr, this, "Progress.ExportFilesFromDevice.Initializing", null))
                );
            btParam.BackgroundTaskContext.CallBackgroundTaskExecutingEventHandlers(btParam, WPFProgressBackgroundTask.EventID_ProgressInitializing, eventArgs);

            if (ConnectDevice())
            {
                try
                {
                    RemoteIsolatedStorageFile isoStore = _device.GetApplication(_productID).GetIsolatedStore();

                    eventArgs = new WPFProgressBackgroundTaskEventArgs(
                        0, opParam.FileToBeExportedArray.Length, 0, ProgressDialogTaskAdditionalInfo.GetAdditionalInfo(
                        WPFUILocalization.GetLocalizedString(this.LocalizationMgr, this, "Progress.ExportFilesFromDevice.Title", null),
                        WPFUILocalization.GetLocalizedString(this.LocalizationMgr, this, "Progress.ExportFilesFromDevice.Exporting", null))
                        );
                    btParam.BackgroundTaskContext.CallBackgroundTaskExecutingEventHandlers(btParam, WPFProgressBackgroundTask.EventID_ProgressStep, eventArgs);

                    DisplayItem_FileInfo fileItem;

                    for (int fileIdx = 0; fileIdx < opParam.FileToBeExportedArray.Length; fileIdx++)
                    {
                        if (progTaskParam.ProgressDialog.Canceled)
                        {
                            break;
                        }

                        fileItem = opParam.FileToBeExportedArray[fileIdx];

                        string targetFilePath;

                        if (opParam.PreserveFolderStructure)
                        {
                            // Example: "<root>docs\a.txt" becomes "docs\a.txt", which the join
                            // below turns into "D:\Out\docs\a.txt".
                            targetFilePath = fileItem.Path.Remove(0, _rootDirPath.Length);
                        
                            // A leading separator would make the second argument rooted, and
                            // Path.Combine would then discard TargetPath. Dropping the separator
                            // keeps the file under the chosen folder.
                            if (targetFilePath[0] == '\\')
                            {
                                targetFilePath = targetFilePath.Remove(0, 1);
                            }
                            targetFilePath = Path.Combine(opParam.TargetPath, targetFilePath);

                            // Directory.CreateDirectory creates every missing level, so nested
                            // store folders are rebuilt locally in one call.
                            if (!Directory.Exists(Path.GetDirectoryName(targetFilePath)))
                            {
                                Directory.CreateDirectory(Path.GetDirectoryName(targetFilePath));
                            }
                        }
                        else
                        {
                            // In a flat export, only the file name is kept, and the file goes
                            // straight into the chosen folder.
                            targetFilePath = Path.Combine(opParam.TargetPath, Path.GetFileName(fileItem.Path));
                        }
                    
                        // Any existing local file is removed before the file is received.
                        if (File.Exists(targetFilePath))
                        {
                            File.Delete(targetFilePath);
                        }

                        isoStore.ReceiveFile(fileItem.Path.Remove(0, _rootDirPath.Length), targetFilePath, true);

                        eventArgs = new WPFProgressBackgroundTaskEventArgs(
                            0, opParam.FileToBeExportedArray.Length, fileIdx + 1, null);
                        btParam.BackgroundTaskContext.CallBackgroundTaskExecutingEventHandlers(btParam, WPFProgressBackgroundTask.EventID_ProgressStep, eventArgs);
                    }

                    eventArgs = new WPFProgressBackgroundTaskEventArgs(
                        0, 0, 0, ProgressDialogTaskAdditionalInfo.GetAdditionalInfo(
                        WPFUILocalization.GetLocalizedString(this.LocalizationMgr, this, "Progress.ExportFilesFromDevice.Title", null),
                        WPFUILocalization.GetLocalizedString(this.LocalizationMgr, this, "Progress.ExportFilesFromDevice.Finalizing", null))
                        );
                    btParam.BackgroundTaskContext.CallBackgroundTaskExecutingEventHandlers(btParam, WPFProgressBackgroundTask.EventID_ProgressStep, eventArgs);
                }
                finally
                {
                    // Disconnects even when a transfer throws.
                    DisconnectDevice();
                }
            }
        }

        /// <summary>
        /// Starts the export task. preserveFolderStructure defaults to false, and only
        /// ExportAllBtn_Click passes true.
        /// </summary>
        private void ExportFilesFromDevice(DisplayItem_FileInfo[] filesToBeExported, string targetPath, bool preserveFolderStructure = false)
        {
            _currentProgressTask = new ProgressDialogTask(
                this, WPFUILocalization.GetLocalizedString(this.LocalizationMgr, this, "Progress.ExportFilesFromDevice.Title", null), null, true);
            _currentProgressTask.GenericCompleted +=
                            new EventHandler<BackgroundTaskEventArgs<WPFProgressBackgroundTaskEventArgs>>(
                                ExportFilesFromDeviceCompleted);

            _currentProgressTask.TaskHandler = ExportFilesFromDeviceExecute;
            _currentProgressTask.Execute(new ExportFilesParameter {
                FileToBeExportedArray = filesToBeExported, 
                TargetPath = targetPath,
                PreserveFolderStructure = preserveFolderStructure
            });
        }

        /// <summary>
        /// Re-reads the current localization on every access and caches it when it differs. Strings
        /// looked up through this property therefore follow a change of the current localization.
        /// </summary>
        private Globalization.Localization LocalizationMgr
        {
            get
            {
                if (_localizationMgr != LocalizationManager.CurrentLocalization)
                {
                    _localizationMgr = LocalizationManager.CurrentLocalization;
                }

                return _localizationMgr;
            }
        }
        
        /// <summary>
        /// Forwards the menu click to the Export All button handler.
        /// </summary>
        private void MenuItem_ExportAll_Click(object sender, RoutedEventArgs e)
        {
            this.ExportAllBtn_Click(sender, e);
        }

        #endregion Private Methods

        #region Private Members

        /// <summary>
        /// Cleared by EnableControls(false) and set again by EnableControls(). Window_Closing
        /// cancels any close while it is false, so the window stays open while a task runs.
        /// </summary>
        private bool _allowClose = true;
        private XapFileInfo _xapFileInfo;

        private Device _device;
        /// <summary>
        /// The device path of the app's isolated-store folder, with a trailing separator. Its
        /// length is stripped from node paths to get paths relative to the store.
        /// </summary>
        private string _rootDirPath;
        /// <summary>
        /// The only place the Completed handlers find their task. Each starter method overwrites
        /// it.
        /// </summary>
        private ProgressDialogTask _currentProgressTask;
        private Globalization.Localization _localizationMgr;

        #endregion Private Members

        #region Constructors

        /// <summary>
        /// Loads the XAML and then replaces the label text and menu headers with localized strings,
        /// passing each control and its current text to the lookup.
        /// </summary>
        private AppIsolatedStore()
        {
            InitializeComponent();

            // Localization.

            this.FilesInAppLabelTextBlock.Text = WPFUILocalization.GetLocalizedString(
                this.LocalizationMgr, this.FilesInAppLabelTextBlock,
                "Text", this.FilesInAppLabelTextBlock.Text);
            this.MenuItem_Add.Header = WPFUILocalization.GetLocalizedString(
                this.LocalizationMgr, this.MenuItem_Add,
                "Header", MenuItem_Add.Header.ToString());
            this.MenuItem_Remove.Header = WPFUILocalization.GetLocalizedString(
                this.LocalizationMgr, this.MenuItem_Remove,
                "Header", MenuItem_Remove.Header.ToString());
            this.MenuItem_Export.Header = WPFUILocalization.GetLocalizedString(
                this.LocalizationMgr, this.MenuItem_Export,
                "Header", MenuItem_Export.Header.ToString());
            this.MenuItem_ExportAll.Header = WPFUILocalization.GetLocalizedString(
                this.LocalizationMgr, this.MenuItem_ExportAll,
                "Header", MenuItem_ExportAll.Header.ToString());
        }

        #endregion Constructors
        #region Public Constructors

        /// <summary>
        /// Requires a device and an app that the XAP info reports as installed, and throws
        /// otherwise. It builds the store root path from the app GUID and sets the owner window
        /// when one is given. The title comes from a localized format string filled with the app
        /// name.
        /// </summary>
        public AppIsolatedStore(Window ownerWnd, Device device, XapFileInfo xapFileInfo)
            : this()
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            if (xapFileInfo == null)
            {
                throw new ArgumentNullException("xapFileInfo");
            }

            if (!xapFileInfo.Installed)
            {
                throw new InvalidOperationException("App \"" + xapFileInfo.SoftwareName + "\" isn't installed on the device");
            }

            _xapFileInfo = xapFileInfo;
            // _xapFileInfo is assigned just above because _productID reads it here.
            _rootDirPath = String.Format(@"\Applications\Data\{0}\Data\IsolatedStore\", _productID.ToString());
            _device = device;

            if (ownerWnd != null)
            {
                this.Owner = ownerWnd;
            }
            
            string localizedTitleStr = WPFUILocalization.GetFormatedLocalizedString(
                this.LocalizationMgr, this, "Title", new string[] { _xapFileInfo.SoftwareName });

            // Falls back to a fixed title when the localized lookup returns blank.
            if (string.IsNullOrWhiteSpace(localizedTitleStr))
            {
                this.Title = "App Store";
            }
            else
            {
                this.Title = localizedTitleStr;
            }
        }

        #endregion Public Constructors

        #region Private Methods

        /// <summary>
        /// Connects using the "Settings" configuration section. On failure it shows the error and
        /// returns false, and callers then skip both the work and DisconnectDevice.
        /// </summary>
        private bool ConnectDevice()
        {
            Exception e = WindowsPhoneUtility.ConnectToDevice(_device, AppConfigurationManager.Instance["Settings"]);
            if (e != null)
            {
                ExceptionProcessing.WPF_ShowExceptionMsgBox(e);
                return false;
            }

            return true;
        }

        private void DisconnectDevice()
        {
            WindowsPhoneUtility.DisconnectDevice(_device);
        }

        /// <summary>
        /// With true, the add and folder buttons are enabled only when a folder is selected, and
        /// the remove and export buttons only when files are selected. Otherwise those buttons keep
        /// whatever state they had. With false, all of them are disabled. Export All, both lists,
        /// Refresh and _allowClose follow the flag directly.
        /// </summary>
        private void EnableControls(bool enabled = true)
        {
            if (enabled)
            {
                if (this.DirectoryView.SelectedItem != null)
                { 
                    this.AddFilesBtn.IsEnabled = enabled;
                    this.CreateFolderBtn.IsEnabled = enabled;
                    this.RemoveFolderBtn.IsEnabled = enabled;
                }

                if (this.FileList.SelectedItems.Count > 0)
                { 
                    this.RemoveFilesBtn.IsEnabled = enabled;
                    this.ExportFilesBtn.IsEnabled = enabled; 
                }
            }
            else
            {
                this.AddFilesBtn.IsEnabled = enabled;
                this.RemoveFilesBtn.IsEnabled = enabled;
                this.CreateFolderBtn.IsEnabled = enabled;
                this.RemoveFolderBtn.IsEnabled = enabled;
                this.ExportFilesBtn.IsEnabled = enabled;
            }

            this.ExportAllBtn.IsEnabled = enabled;

            this.FileList.IsEnabled = enabled;
            this.DirectoryView.IsEnabled = enabled;
            this.RefreshBtn.IsEnabled = enabled;

            _allowClose = enabled;
        }

        /// <summary>
        /// The remove and export menu items and buttons follow whether any file is selected. Add
        /// follows whether a folder is selected.
        /// </summary>
        private void FileList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MenuItem_Remove.IsEnabled = FileList.SelectedItems.Count > 0;
            MenuItem_Export.IsEnabled = MenuItem_Remove.IsEnabled;

            RemoveFilesBtn.IsEnabled = MenuItem_Remove.IsEnabled;
            ExportFilesBtn.IsEnabled = MenuItem_Remove.IsEnabled;

            MenuItem_Add.IsEnabled = DirectoryView.SelectedItem != null;
        }

        /// <summary>
        /// Blocks closing while a task has the controls disabled.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = !_allowClose;
        }

        /// <summary>
        /// Handles files dropped onto the file list. A folder must be selected, or a message is
        /// shown. Only paths that exist as files are kept, so dropped folders are skipped. The
        /// remaining files are added to the selected folder. The event is marked handled only when
        /// file-drop data was present.
        /// </summary>
        private void FileList_Drop(object sender, DragEventArgs e)
        {
            if (this.DirectoryView.SelectedItem == null)
            {
                System.Windows.MessageBox.Show(this.LocalizationMgr.GetLocalizedString("MsgBox.NoDirectorySelected.Text"), 
                    this.LocalizationMgr.GetLocalizedString("MsgBox.NoDirectorySelected.Caption"),
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            
            if (e.Data != null && e.Data.GetDataPresent(DataFormats.FileDrop, true) == true)
            {
                string[] fileNames = e.Data.GetData(DataFormats.FileDrop, true) as string[];
                List<string> validFileNames = new List<string>();

                foreach (string fn in fileNames)
                {
                    if (System.IO.File.Exists(fn))
                    {
                        validFileNames.Add(fn);
                    }
                }

                if (validFileNames.Count <= 0)
                {
                    System.Windows.MessageBox.Show(this.LocalizationMgr.GetLocalizedString("MsgBox.NoDroppedFilesValid.Text"),
                        this.LocalizationMgr.GetLocalizedString("MsgBox.NoDroppedFilesValid.Caption"),
                        MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                else
                {
                    this.EnableControls(false);
                    AddFilesToDevice(validFileNames.ToArray(), this.DirectoryView.SelectedItem as DisplayItem_FileInfo);
                }

                e.Handled = true;
            } 
        }
        #endregion Private Methods
        /// <summary>
        /// Starts a refresh when the user clicks Refresh.
        /// </summary>
        private void RefreshBtn_Click(object sender, RoutedEventArgs e)
        {
            RefreshDeviceFileSystem();
        }

        /// <summary>
        /// Refreshes every time the window becomes visible, which is how the tree is first loaded
        /// after the window is shown.
        /// </summary>
        private void AppIsolatedStoreWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                this.RefreshDeviceFileSystem();
            }
        }

        /// <summary>
        /// Extends the glass frame by a uniform margin equal to the window's larger side, so the
        /// margin from every edge reaches across the whole window.
        /// </summary>
        private void AppIsolatedStoreWindow_SourceInitialized(object sender, EventArgs e)
        {
            AeroGlassWndEffectHelper.ExtendGlassFrame(this,
                new Thickness(this.Width > this.Height ? this.Width : this.Height),
                AppConfigurationManager.Instance["Settings"]);
        }

        /// <summary>
        /// Binds the file list to the selected folder node's FileChildren. Because the binding uses
        /// the node's collection, the list shows that folder's direct files only. The folder
        /// buttons and the Remove Folder menu item follow whether anything is selected.
        /// </summary>
        private void DirectoryView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (this.DirectoryView.SelectedItem != null &&
                this.DirectoryView.SelectedItem is DisplayItem_FileInfo)
            {
                this.FileList.ItemsSource = ((DisplayItem_FileInfo)this.DirectoryView.SelectedItem).FileChildren;
            }
            else
            {
                this.FileList.ItemsSource = null;
            }

            this.AddFilesBtn.IsEnabled = this.DirectoryView.SelectedItem != null;
            this.CreateFolderBtn.IsEnabled = this.AddFilesBtn.IsEnabled;
            this.RemoveFolderBtn.IsEnabled = this.AddFilesBtn.IsEnabled;

            this.MenuItem_RemoveFolder.IsEnabled = this.AddFilesBtn.IsEnabled;
        }

        /// <summary>
        /// Creates a folder synchronously on the UI thread rather than as a progress task. For a
        /// subfolder node, the name is joined to its path minus the root prefix; for example,
        /// "&lt;root&gt;docs" gives "docs\New Folder". The root node's path is one character
        /// shorter than _rootDirPath, so it fails the length test, and the name alone is used. A
        /// refresh follows even if the connection failed.
        /// </summary>
        private void CreateFolderBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.DirectoryView.SelectedItem == null)
            {
                return;
            }
            InputDialog inputDlg = new InputDialog("Create a new folder ...", "To create a new folder, please provide the name of the folder first.", "New Folder");

            if (inputDlg.ShowDialog() == true)
            {
                DisplayItem_FileInfo selectedDirInfo = (DisplayItem_FileInfo)this.DirectoryView.SelectedItem;
                
                if (ConnectDevice())
                {
                    try
                    {
                        string deviceDirPath = "";

                        if (selectedDirInfo.Path.Length > _rootDirPath.Length)
                        {
                            deviceDirPath = Path.Combine(selectedDirInfo.Path.Remove(0,_rootDirPath.Length), inputDlg.Result.InputValue);
                        }
                        else
                        {
                            deviceDirPath = inputDlg.Result.InputValue;
                        }

                        RemoteIsolatedStorageFile isoStore = _device.GetApplication(_productID).GetIsolatedStore();
                        if (!isoStore.DirectoryExists(deviceDirPath))
                        {
                            isoStore.CreateDirectory(deviceDirPath);
                        }
                    }
                    finally
                    {
                        DisconnectDevice();
                    }
                }

                RefreshDeviceFileSystem();
            }
        }

        /// <summary>
        /// Deletes the selected folder on the device synchronously, using its path minus the root
        /// prefix. The root node fails the length test and returns from inside the try block. The
        /// finally block still disconnects, but no refresh follows in that case.
        /// </summary>
        private void RemoveFolderBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.DirectoryView.SelectedItem == null)
            {
                return;
            }

            DisplayItem_FileInfo selectedDirInfo = (DisplayItem_FileInfo)this.DirectoryView.SelectedItem;

            if (ConnectDevice())
            {
                try
                {
                    string deviceDirPath = "";

                    if (selectedDirInfo.Path.Length > _rootDirPath.Length)
                    {
                        deviceDirPath = selectedDirInfo.Path.Remove(0, _rootDirPath.Length);
                    }
                    else
                    {
                        return;
                    }

                    RemoteIsolatedStorageFile isoStore = _device.GetApplication(_productID).GetIsolatedStore();
                
                    if (isoStore.DirectoryExists(deviceDirPath))
                    {
                        isoStore.DeleteDirectory(deviceDirPath);
                    }
                }
                finally
                {
                    DisconnectDevice();
                }
            }

            RefreshDeviceFileSystem();
        }

        /// <summary>
        /// Forwards the menu click to the Add Files button handler.
        /// </summary>
        private void MenuItem_Add_Click(object sender, RoutedEventArgs e)
        {
            this.AddFilesBtn_Click(sender, e);
        }

        private void MenuItem_Export_Click(object sender, RoutedEventArgs e)
        {
            this.ExportFilesBtn_Click(sender, e);
        }

        private void MenuItem_Remove_Click(object sender, RoutedEventArgs e)
        {
            this.RemoveFilesBtn_Click(sender, e);
        }

        /// <summary>
        /// Lets the user pick one or more existing local files and adds them to the folder selected
        /// in the tree. Controls are disabled before the task starts.
        /// </summary>
        private void AddFilesBtn_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openDlg = new OpenFileDialog();

            openDlg.DefaultExt = ".*";
            // The filter uses the "label|pattern" form, with a localized label that falls back to
            // "All Files (*.*)".
            openDlg.Filter = this.LocalizationMgr.GetLocalizedString("OpenDialog.FilterName.AnyFile", "All Files (*.*)") + " |*.*";
            openDlg.Multiselect = true;
            openDlg.CheckFileExists = true;
            var result = openDlg.ShowDialog();

            if (result == true && openDlg.FileNames.Length > 0)
            {
                this.EnableControls(false);
                this.AddFilesToDevice(openDlg.FileNames, (DisplayItem_FileInfo)this.DirectoryView.SelectedItem);
            }
        }

        /// <summary>
        /// Copies the selected file nodes into an array before starting the task, so the task works
        /// on a fixed snapshot rather than the live selection.
        /// </summary>
        private void RemoveFilesBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.FileList.SelectedItems.Count > 0)
            {
                this.EnableControls(false);
                DisplayItem_FileInfo[] fileItems = new DisplayItem_FileInfo[this.FileList.SelectedItems.Count];
                this.FileList.SelectedItems.CopyTo(fileItems, 0);
                this.RemoveFilesFromDevice(fileItems);
            }
        }

        /// <summary>
        /// Shows a folder browser owned by this window through a Win32 window wrapper. The selected
        /// files are then exported flat into the chosen folder.
        /// </summary>
        private void ExportFilesBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.FileList.SelectedItems.Count > 0)
            {
                using (var folderDlg = new System.Windows.Forms.FolderBrowserDialog())
                {
                    var result = folderDlg.ShowDialog(WPFWndToWin32Wnd.GetIWin32Window(this));

                    if (result == System.Windows.Forms.DialogResult.OK)
                    {
                        this.EnableControls(false);
                        DisplayItem_FileInfo[] fileItems = new DisplayItem_FileInfo[this.FileList.SelectedItems.Count];
                        this.FileList.SelectedItems.CopyTo(fileItems, 0);
                        this.ExportFilesFromDevice(fileItems, folderDlg.SelectedPath, false);
                    }
                }
            }
        }

        /// <summary>
        /// Collects every file under dirInfo depth-first: the folder's own files first, then each
        /// subfolder's files, recursively. It throws on null.
        /// </summary>
        private DisplayItem_FileInfo[] GetAllFiles(DisplayItem_FileInfo dirInfo)
        {
            if (dirInfo == null)
            {
                throw new ArgumentNullException("dirInfo");
            }

            List<DisplayItem_FileInfo> files = new List<DisplayItem_FileInfo>();
            files.AddRange(dirInfo.FileChildren);

            foreach (DisplayItem_FileInfo subDirInfo in dirInfo.FolderChildren)
            {
                files.AddRange(GetAllFiles(subDirInfo));
            }
            return files.ToArray();
        }

        /// <summary>
        /// Exports every file in the tree into a chosen local folder, recreating the store's folder
        /// layout there. It does nothing until a refresh has bound the tree.
        /// </summary>
        private void ExportAllBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.DirectoryView.ItemsSource != null)
            {
                using (var folderDlg = new System.Windows.Forms.FolderBrowserDialog())
                {
                    var result = folderDlg.ShowDialog(WPFWndToWin32Wnd.GetIWin32Window(this));

                    if (result == System.Windows.Forms.DialogResult.OK)
                    {
                        this.EnableControls(false);
                        // The refresh binds the tree to a one-element array, so element 0 is the
                        // root node and GetAllFiles starts from it.
                        DisplayItem_FileInfo[] fileItems = GetAllFiles((this.DirectoryView.ItemsSource as DisplayItem_FileInfo[])[0]);
                        this.ExportFilesFromDevice(fileItems, folderDlg.SelectedPath, true);
                    }
                }
            }
        }

        /// <summary>
        /// Forwards the menu click to the Remove Folder button handler.
        /// </summary>
        private void MenuItem_RemoveFolder_Click(object sender, RoutedEventArgs e)
        {
            this.RemoveFolderBtn_Click(sender, e);
        }
    }
}
