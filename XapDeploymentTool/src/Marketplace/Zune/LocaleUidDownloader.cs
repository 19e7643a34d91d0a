/*
 * A URL downloader for requests whose first parameter is a format string. The locale fills
 * placeholder {0} and the second parameter fills {1}, and the built URL then goes through the base
 * class's string download path. Example: parameters "a/{0}/b/{1}" and "x" with locale "en-US" give
 * the URL "a/en-US/b/x".
 */
using System;

namespace XapDeploymentTool.Marketplace.Zune
{
    public class LocaleUidDownloader : URLDownloader
    {
        #region ctor
        /// <summary>
        /// Public and writable; the parameterless constructor keeps "en-US", and the string
        /// constructor rejects a blank locale.
        /// </summary>
        public string _locale = "en-US";
        public LocaleUidDownloader()
        {
        }

        public LocaleUidDownloader(string locale)
            : this()
        {
            if (string.IsNullOrWhiteSpace(locale))
                throw new ArgumentNullException("locale");
            _locale = locale;
        }
        #endregion ctor

        #region Methods

        public override string PerformDownload(IDownloadRequired downloadRequiredObj)
        {
            if (downloadRequiredObj == null)
                throw new ArgumentNullException("downloadRequiredObj");
            if (downloadRequiredObj.DownloadType != DownloadType.FormatedDownload_LocaleUid)
                throw new ArgumentException("downloadRequiredObj is invalid!");
            // At least two parameters are required; any entries after the second are ignored.
            if (downloadRequiredObj.DownloadParams.Length < 2)
                throw new ArgumentException("DownloadParams are not filled completely.");
            // This override has no running-download check of its own; the base string overload
            // throws InvalidOperationException while an async download is under way.
            return base.PerformDownload(string.Format(downloadRequiredObj.DownloadParams[0], _locale, downloadRequiredObj.DownloadParams[1]));
        }

        public override void PerformDownloadAsync(IDownloadRequired downloadRequiredObj, Action<IDownloadAsyncState> progressCallBack)
        {
            if (downloadRequiredObj == null)
                throw new ArgumentNullException("downloadRequiredObj");
            if (downloadRequiredObj.DownloadType != DownloadType.FormatedDownload_LocaleUid)
                throw new ArgumentException("downloadRequiredObj is invalid!");
            if(downloadRequiredObj.DownloadParams.Length < 2)
                throw new ArgumentException("DownloadParams are not filled completely.");
            // The string overload refuses to start while another download is running.
            base.PerformDownloadAsync(string.Format(downloadRequiredObj.DownloadParams[0], _locale, downloadRequiredObj.DownloadParams[1]), progressCallBack);
        }
        #endregion Methods
    }
}
