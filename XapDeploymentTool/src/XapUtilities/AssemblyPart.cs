/*
 * One assembly entry of a deployment manifest. Name is written in the XAML namespace and Source as
 * a plain attribute. AppManifest matches Name to find its entry assembly.
 */
using Zallano.Foundations.Common.Objects;
using System.Xml.Serialization;

namespace XapDeploymentTool.XapUtilities
{
	[XmlRoot("AssemblyPart")]
	public class AssemblyPart : XmlSerializableObject
	{
		private string _name, _source;

		[XmlAttribute(Namespace = "http://schemas.microsoft.com/winfx/2006/xaml")]
		public string Name
		{
			get { return _name; }
			set
			{
				_name = value;
			}
		}

		[XmlAttribute]
		public string Source
		{
			get { return _source; }
			set
			{
				_source = value;
			}
		}
	}
}
