/*
 * Maps a deployment manifest to and from XML under a Deployment root, in the namespace given on
 * XmlRoot. It holds the entry point assembly name and type, the runtime version and the list of
 * assembly parts. EntryPointAssembly is found by matching the entry name against those parts.
 */
using System;
using System.Collections.Generic;
using Zallano.Foundations.Common.Objects;
using System.Xml.Serialization;

namespace XapDeploymentTool.XapUtilities
{
	[XmlRoot("Deployment", Namespace="http://schemas.microsoft.com/client/2007/deployment")]
	public class AppManifest : XmlSerializableObject
	{
		private string _entryPointAssemblyName, _entryPointType;
		private Version _runtimeVersion;
		private List<AssemblyPart> _deploymentPartList;
		private AssemblyPart _entryPointAssembly;

		public AppManifest()
		{
			_runtimeVersion = new Version();
			_deploymentPartList = new List<AssemblyPart>();
		}


		[XmlAttribute("EntryPointAssembly")]
		public string EntryPointAssemblyName
		{
			get { return _entryPointAssemblyName; }
			set
			{
				_entryPointAssemblyName = value;
			}
		}

		[XmlIgnore]
		public AssemblyPart EntryPointAssembly
		{
			get
			{
				// Looks up the part lazily, matching names without regard to case, and caches the
				// first hit. Once a part is found, later changes to EntryPointAssemblyName or
				// DeploymentParts do not change the result. A miss leaves the field null, so the
				// next call searches again.
				if (_entryPointAssembly == default(AssemblyPart))
				{
					foreach (AssemblyPart part in _deploymentPartList)
					{
						if (String.Compare(part.Name, _entryPointAssemblyName, true) == 0)
						{
							_entryPointAssembly = part;
							break;
						}
					}
				}
				return _entryPointAssembly;
			}
		}


		[XmlAttribute]
		public string EntryPointType
		{
			get { return _entryPointType; }
			set
			{
				_entryPointType = value;
			}
		}


		[XmlAttribute(AttributeName = "RuntimeVersion")]
		public string RuntimeVersionString
		{
			// Writes only the parts the version defines, so a default Version gives "0.0".
			get { return _runtimeVersion.ToString(); }
			// Version.Parse needs two to four numeric parts, such as "4.7.50308.0"; other text
			// throws.
			set { _runtimeVersion = Version.Parse(value); }
		}

		[XmlIgnore]
		public Version RuntimeVersion
		{
			get { return _runtimeVersion; }
			set
			{
				_runtimeVersion = value;
			}
		}

		[XmlArray("Deployment.Parts")]
		[XmlArrayItem("AssemblyPart")]
		public AssemblyPart[] DeploymentParts
		{
			get { return _deploymentPartList.ToArray(); }
			set
			{
				_deploymentPartList.Clear();
				// A null array makes AddRange throw, which leaves the list already cleared.
				_deploymentPartList.AddRange(value);
			}
		}
	}
}
