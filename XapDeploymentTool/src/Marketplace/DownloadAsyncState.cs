/*
 * Reports a download's total size, bytes received so far and target file path; only code in this
 * assembly can set them.
 */
namespace XapDeploymentTool.Marketplace
{
	public class DownloadAsyncState : IDownloadAsyncState
	{
		public long ContentLength
		{
			get;
			internal set;
		}

		public long DownloadedLength
		{
			get;
			internal set;
		}

		public string TargetFilePath
		{
			get;
			internal set;
		}
	}
}
