using System;
using System.IO;
using System.Net;
using System.Threading;

namespace XapDeploymentTool.Marketplace
{
    /// <summary>
    /// Common downloader that downloads file from the Internet by using the given URL.
    /// </summary>
    public class URLDownloader : IDownloader, IDisposable
    {
        #region Variables

        private string _resultFilePath;
        /// <summary>
        /// Auto-reset, so one Set() stops at most one read loop; the worker clears the signal when
        /// it observes it, and each new async download clears one that came after the last read.
        /// </summary>
        private EventWaitHandle _cancelWaitEventHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
        private Thread _currentThread = null;

        #endregion Variables

        #region ctor, dtor
        /// <summary>
        /// Release all resources used by this object.
        /// </summary>
        ~URLDownloader()
        {
            // The finalizer runs Dispose(true), which also calls GC.SuppressFinalize, and blocks
            // the finalizer thread until any running download thread has finished.
            Dispose();
        }
        #endregion ctor, dtor

        #region IDownloader Members

        

        /// <summary>
        /// Perform the download action synchronously.
        /// </summary>
        /// <param name="url">URL where the download file located at.</param>
        /// <returns>Resulting temp file path.</returns>
        public string PerformDownload(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                throw new ArgumentNullException("url");
            // Refuses to start while an async download is running, because both paths share
            // _resultFilePath and _isCompleted.
            if (_currentThread != null)
                throw new InvalidOperationException("A async download task is under way.");
            // Cleared first so a failed download leaves no stale path from an earlier run.
            _resultFilePath = null;
            _isCompleted = false;
            string targetFilePath = null;
            try
            {
                // GetTempFileName creates an empty file on disk; if the request or read throws,
                // the catch below deletes it.
                targetFilePath = Path.GetTempFileName();
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    using (FileStream targetFileStream = new FileStream(targetFilePath, FileMode.OpenOrCreate))
                    {
                        using (Stream responseStream = response.GetResponseStream())
                        {
                            byte[] dataBuffer = new byte[10240];
                            int len = 0;
                            // The temp file is new and empty, so the position starts at zero and
                            // the bytes are written from the start.
                            targetFileStream.Position = 0;
                            while ((len = responseStream.Read(dataBuffer, 0, dataBuffer.Length)) != 0)
                            {
                                targetFileStream.Write(dataBuffer, 0, len);
                            }
                            // Trims anything past the last byte written, for the case where the
                            // file already held more bytes than the download.
                            if (targetFileStream.Position != targetFileStream.Length)
                            {
                                targetFileStream.SetLength(targetFileStream.Position);
                            }
                            // Rebinds the parameter to the path part of the final response
                            // address, after redirects, so Completed reports that path and not the
                            // address passed in.
                            url = response.ResponseUri.AbsolutePath;
                        }
                    }
                }
                return _resultFilePath = targetFilePath;
            }
            catch
            {
                if (targetFilePath != null)
                    File.Delete(targetFilePath);
                throw;
            }
            finally
            {
                // Runs on success and on failure. On failure _resultFilePath is still null, so the
                // event args constructor throws and the empty catch swallows it, so subscribers
                // are not notified of a failed download.
                if (Completed != null)
                {
                    try
                    {
                        Completed(this, new DownloaderCompletedEventArgs(_resultFilePath, url));
                    }
                    catch
                    {
                    }
                }
                // Set even when the download threw, so IsCompleted means finished, not succeeded.
                _isCompleted = true;
            }
        }

        public virtual string PerformDownload(IDownloadRequired downloadRequiredObj)
        {
            // Refuses to start while an async download is running, because both paths share
            // _resultFilePath and _isCompleted.
            if (_currentThread != null)
                throw new InvalidOperationException("A async download task is under way.");
            if (downloadRequiredObj.DownloadType != DownloadType.URLDonwload)
                throw new ArgumentException("downloadRequiredObj is invalid!");
            if (downloadRequiredObj.DownloadParams.Length < 1)
                throw new ArgumentException("Cannot read URL from target downloadRequiredObj's DownloadParams[0].");
            return PerformDownload(downloadRequiredObj.DownloadParams[0]);   
        }

        protected class AsyncThreadParam
        {
            public WebResponse WebResponse;
            public string TempFilePath;
            public Action<IDownloadAsyncState> ProgressAction;
        }

        private void AsyncThreadExecute(object param)
        {
            AsyncThreadParam threadParam = (AsyncThreadParam)param;
            bool cancelled = false;
            string targetURL = null;
            // Assigned before the try, so the finally block can always delete or report this path.
            threadParam.TempFilePath = Path.GetTempFileName();
            try
            {
                targetURL = threadParam.WebResponse.ResponseUri.AbsolutePath;
                // The worker owns the response from here and disposes it; the caller must not
                // touch it after handing it over.
                using (WebResponse webResponse = threadParam.WebResponse)
                {
                    using (Stream responseStream = webResponse.GetResponseStream())
                    {
                        using (FileStream fileStream = new FileStream(threadParam.TempFilePath, FileMode.OpenOrCreate))
                        {
                            byte[] dataBuffer = new byte[10240];
                            int len = 0;

                            DownloadAsyncState state = new DownloadAsyncState();
                            state.ContentLength = webResponse.ContentLength;
                            state.DownloadedLength = 0;
                            state.TargetFilePath = threadParam.TempFilePath;


                            // Reports once before any data, with DownloadedLength 0, so a listener
                            // can set up using ContentLength. ContentLength is -1 when the server
                            // sends no length.
                            if (threadParam.ProgressAction != null)
                            {
                                try
                                {
                                    threadParam.ProgressAction(state);
                                }
                                catch
                                {
                                }
                            }

                            fileStream.Position = 0;
                            while ((len = responseStream.Read(dataBuffer, 0, dataBuffer.Length)) != 0)
                            {
                                // Checked after each read and before the write, so the chunk just
                                // read is dropped when a cancel arrives.
                                if (_cancelWaitEventHandle.WaitOne(0))
                                {
                                    cancelled = true;
                                    break;
                                }
                                fileStream.Write(dataBuffer, 0, len);
                                if (threadParam.ProgressAction != null)
                                {
                                    // The same state object is reused and changed on every report,
                                    // so a callback that keeps it sees later values.
                                    state.DownloadedLength = fileStream.Length;
                                    try
                                    {
                                        threadParam.ProgressAction(state);
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                            if (fileStream.Length != fileStream.Position)
                                fileStream.SetLength(fileStream.Position);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // A network or disk error ends the download as a cancel does, on this thread
                // rather than the whole process.
                cancelled = true;
            }
            finally
            {
                // A cancelled or failed download deletes its partial file and reports a null path.
                // With a null path Completed does not reach subscribers, because the args constructor
                // throws inside the swallowed catch.
                if (cancelled)
                {
                    File.Delete(threadParam.TempFilePath);
                    threadParam.TempFilePath = null;
                }
                DownloadFileCompleted(threadParam, targetURL);
            }
        }

        public void PerformDownloadAsync(string url, Action<IDownloadAsyncState> progressCallBack)
        {
            if (string.IsNullOrWhiteSpace(url))
                throw new ArgumentNullException("url");
            if (_currentThread != null)
                throw new InvalidOperationException("A async download task is under way.");
            // The request and the response headers are fetched on the calling thread, so
            // connection errors throw here; only the body is read in the background.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();

            AsyncThreadParam threadParam = new AsyncThreadParam();
            
            _isCompleted = false;
            _resultFilePath = null;

            threadParam.WebResponse = response;
            threadParam.ProgressAction = progressCallBack;
            _cancelWaitEventHandle.Reset();
            _currentThread = new Thread(new ParameterizedThreadStart(AsyncThreadExecute));
            _currentThread.Start(threadParam);
        }

        public virtual void PerformDownloadAsync(IDownloadRequired downloadRequiredObj, Action<IDownloadAsyncState> progressCallBack)
        {
            if (_currentThread != null)
                throw new InvalidOperationException("A async download task is under way.");
            if (downloadRequiredObj.DownloadType != DownloadType.URLDonwload)
                throw new ArgumentException("downloadRequiredObj is invalid!");
            if (downloadRequiredObj.DownloadParams.Length < 1)
                throw new ArgumentException("Cannot read URL from target downloadRequiredObj's DownloadParams[0].");
            PerformDownloadAsync(downloadRequiredObj.DownloadParams[0], progressCallBack);   
        }

        private void DownloadFileCompleted(AsyncThreadParam threadParam, string targetURL)
        {
            try
            {
                _resultFilePath = threadParam.TempFilePath;
            }
            finally
            {
                if (Completed != null)
                {
                    try
                    {
                        Completed(this, new DownloaderCompletedEventArgs(_resultFilePath, targetURL));
                    }
                    catch
                    {
                    }
                }
                // Cleared after the Completed handlers and before the completed flag. Cancel and
                // Dispose poll this field, so it marks the moment the worker has finished, and a
                // caller that sees IsCompleted can start the next download.
                _currentThread = null;
                _isCompleted = true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether download already completed.
        /// </summary>
        public bool IsCompleted { get { return _isCompleted; } protected set { _isCompleted = value; } }
        private bool _isCompleted = true;

        /// <summary>
        /// Gets the most recently resulting file path on disk.
        /// </summary>
        public string ResultFilePath { get { return _resultFilePath; } protected set { _resultFilePath = value; } }

        /// <summary>
        /// Cancel current operation.
        /// </summary>
        public virtual void Cancel()
        {
            // Throws when nothing is running, so callers must check before calling Cancel.
            if (_currentThread == null)
                throw new InvalidOperationException("No operation to be cancelled.");
            _cancelWaitEventHandle.Set();
        }

        protected virtual void Dispose(bool dispose)
        {
            if (dispose)
            {
                _resultFilePath = null;
                GC.SuppressFinalize(this);
            }
            if (_currentThread != null)
            {
                // Signals the worker directly: Cancel would throw if the worker cleared the field
                // since the check.
                _cancelWaitEventHandle.Set();
            }
            // Busy-waits until the worker clears _currentThread, so the wait handle is never
            // disposed while the worker may still poll it.
            while (_currentThread != null)
            {
                Thread.Sleep(1);
            }
            if (_cancelWaitEventHandle != null)
            {
                _cancelWaitEventHandle.Dispose();
                _cancelWaitEventHandle = null;
            }
        }

        /// <summary>
        /// Release all resources used by this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        #endregion

        /// <summary>
        /// Occured when download competes.
        /// </summary>
        public event EventHandler<DownloaderCompletedEventArgs> Completed;
    }
}
