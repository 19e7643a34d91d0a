using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace XapDeploymentTool.Marketplace.Zune
{
	public class XmlNodeClientType
	{
		private const string NamespaceUri = "http://schemas.zune.net/catalog/apps/2008/02";

		public string ClientType { get; set; }

		internal static XmlNodeClientType GetClientType(XmlReader xmlReader)
		{
			// Names compare case-insensitively, and only an element in the catalog namespace
			// matches.
			if (string.Compare(xmlReader.LocalName, "clienttype", true) == 0
				&& string.Compare(xmlReader.NamespaceURI, NamespaceUri, true) == 0
				&& xmlReader.NodeType == XmlNodeType.Element
				)
			{
				return new XmlNodeClientType()
				{
					ClientType = xmlReader.ReadElementContentAsString()
				};
			}
			return null;
		}

		internal static XmlNodeClientType[] GetClientTypes(XmlReader xmlReader)
		{
			if (string.Compare(xmlReader.LocalName, "clientTypes", true) == 0
				&& string.Compare(xmlReader.NamespaceURI, NamespaceUri, true) == 0
				&& xmlReader.NodeType == XmlNodeType.Element
				)
			{
				List<XmlNodeClientType> clientTypeList = new List<XmlNodeClientType>();
				// Steps past the opening element before scanning its children. A self-closing
				// list has none and no end tag, so the reader only steps past it.
				bool isEmptyElement = xmlReader.IsEmptyElement;
				xmlReader.Read();

				while (!isEmptyElement && !xmlReader.EOF)
				{
					// Scans until the matching clientTypes end tag or the end of the input.
					if (string.Compare(xmlReader.NamespaceURI, NamespaceUri, true) == 0)
					{
						if (string.Compare(xmlReader.LocalName, "clientType", true) == 0
							&& xmlReader.NodeType == XmlNodeType.Element
							)
						{
							// No Read here because reading the element content already moves past
							// it.
							clientTypeList.Add(GetClientType(xmlReader));
							continue;
						}
						else if (string.Compare(xmlReader.LocalName, "clientTypes", true) == 0
							&& xmlReader.NodeType == XmlNodeType.EndElement
							)
						{
							break;
						}
					}

					xmlReader.Read();
				}

				return clientTypeList.ToArray();
			}

			return null;
		}
	}
}
