/*
 * Download contracts: an IDownloadRequired supplies flags, parameters and whether a download is
 * needed, and accepts a file path through PutDownload. An IDownloader can download synchronously,
 * returning a string, or asynchronously with progress callbacks. It can be cancelled, exposes a
 * result path and raises Completed.
 */
using System;

namespace XapDeploymentTool.Marketplace
{
    public interface IDownloadRequired
    { 
        DownloadType DownloadType
        {
            get;
        }

        string[] DownloadParams
        {
            get;
        }

        bool DownloadRequired
        {
            get;
        }

        void PutDownload(string filePath);
    }

    public interface IDownloader : IDisposable
    {
        string PerformDownload(IDownloadRequired downloadRequiredObj);

        /// <summary>
        /// Each progress callback receives an IDownloadAsyncState carrying byte counts and the
        /// target path.
        /// </summary>
        void PerformDownloadAsync(IDownloadRequired downloadRequiredObj, Action<IDownloadAsyncState> progressCallBack);

        void Cancel();

        bool IsCompleted
        {
            get;
        }

        string ResultFilePath
        {
            get;
        }

        event EventHandler<DownloaderCompletedEventArgs> Completed;
    }

    public interface IDownloadAsyncState
    {
        /// <summary>
        /// Progress is DownloadedLength over ContentLength, for example 250 of 1000 gives 25%.
        /// </summary>
        long ContentLength
        {
            get;
        }

        long DownloadedLength
        {
            get;
        }

        string TargetFilePath
        {
            get;
        }
    }

    public interface ISupportAutoDownload
    {
        void Reset();

        object GetChildItem();
    }
}
