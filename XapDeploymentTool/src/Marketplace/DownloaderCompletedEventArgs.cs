/*
 * Carries the result of a finished download to Completed handlers: the file's path on disk and the
 * URL it came from.
 */
using System;

namespace XapDeploymentTool.Marketplace
{
    public class DownloaderCompletedEventArgs : EventArgs
    {
        private string _resultFilePath;
        private string _targetURL;
        public string ResultFilePath
        {
            get { return _resultFilePath; }
        }

        public string TargetURL
        {
            get { return _targetURL; }
        }

        public DownloaderCompletedEventArgs(string resultFilePath, string targetURL)
        {
            // Both values must be non-blank, so a null path, as after a failed download, throws
            // here instead of reaching handlers.
            if (string.IsNullOrWhiteSpace(resultFilePath))
                throw new ArgumentNullException("resultFilePath");
            if (string.IsNullOrWhiteSpace(targetURL))
                throw new ArgumentNullException("targetURL");
            _resultFilePath = resultFilePath;
            _targetURL = targetURL;
        }
    }
}
