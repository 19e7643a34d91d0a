/*
 * Reads a publisher element in the Zune catalog namespace from a forward-only XML reader into an
 * object with an ID and a name. GetPublisher returns null without moving the reader when the
 * reader is not on such a start element. Otherwise it consumes the id and name children until the
 * matching end tag or the end of input.
 */
using System.Xml;

namespace XapDeploymentTool.Marketplace.Zune
{
    public class ItemPublisher
    {
        #region ctor

        public ItemPublisher()
        {

        }

        #endregion ctor

        #region Methods
        internal static ItemPublisher GetPublisher(XmlReader xmlReader)
        {
            // Local name and namespace are both compared without regard to case.
            if ((string.Compare(xmlReader.LocalName, "publisher", true) == 0) && (string.Compare(xmlReader.NamespaceURI, "http://schemas.zune.net/catalog/apps/2008/02", true) == 0) && (xmlReader.NodeType == XmlNodeType.Element))
            {
                ItemPublisher publisher = new ItemPublisher();

                // Steps past the opening tag so the loop sees the children. A self-closing
                // publisher has none and no end tag, so the reader only steps past it.
                bool isEmptyElement = xmlReader.IsEmptyElement;
                xmlReader.Read();

                while (!isEmptyElement && !xmlReader.EOF)
                {
                    if (string.Compare(xmlReader.NamespaceURI, "http://schemas.zune.net/catalog/apps/2008/02", true) == 0)
                    {
                        if ((string.Compare(xmlReader.LocalName, "id", true) == 0) && (xmlReader.NodeType == XmlNodeType.Element))
                        {
                            // ReadElementContentAsString leaves the reader on the node after the
                            // element, so continue re-checks that node without another Read; a
                            // repeated id keeps the last value.
                            publisher.ID = xmlReader.ReadElementContentAsString();
                            continue;
                        }
                        if ((string.Compare(xmlReader.LocalName, "name", true) == 0) && (xmlReader.NodeType == XmlNodeType.Element))
                        {
                            publisher.Name = xmlReader.ReadElementContentAsString();
                            continue;
                        }
                        // The method returns with the reader still on the publisher end tag, so
                        // the caller sees that end tag next.
                        if ((string.Compare(xmlReader.LocalName, "publisher", true) == 0) && (xmlReader.NodeType == XmlNodeType.EndElement))
                            break;
                    }
                    // Any other node is stepped over, up to the end of the input.
                    xmlReader.Read();
                }
                return publisher;
            }
            return null;
        }

        #endregion Methods

        #region Properties
        public string ID { get; set; }
        public string Name { get; set; }
        #endregion Properties
    }
}
