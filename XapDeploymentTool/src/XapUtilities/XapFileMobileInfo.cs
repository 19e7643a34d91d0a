/*
 * Property bag of app metadata (genre, name, version, publisher, icon path and GUID) serializable
 * as XML; AppGuid is Guid.Empty until set.
 */
using Zallano.Foundations.Common.Objects;
using System;

namespace XapDeploymentTool.XapUtilities
{
	public class XapFileMobileInfo : XmlSerializableObject
	{
		public string OriginalIconFilePath { get; set; }

		public string AppGenre { get; set; }

		public string SoftwareName { get; set; }

		public string Version { get; set; }

		public string Publisher { get; set; }

		public Guid AppGuid { get; set; }
	}
}
