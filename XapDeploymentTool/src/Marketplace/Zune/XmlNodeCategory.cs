/*
 * Parses category elements of the Zune app catalog namespace from a forward-only XmlReader into
 * XmlNodeCategory objects holding ID, Title and IsRoot. GetCategories expects the reader on a
 * categories start tag and calls GetCategory for each category start tag below it; each call
 * consumes up to its own end tag. Both methods return null when the reader is not on the expected
 * start element. Name and namespace comparisons ignore case.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace XapDeploymentTool.Marketplace.Zune
{
    public class XmlNodeCategory
    {
        public string ID { get; set; }
        public string Title { get; set; }
        public bool IsRoot { get; set; }

        internal static XmlNodeCategory GetCategory(XmlReader xmlReader)
        {
            if ((string.Compare(xmlReader.LocalName, "category", true) == 0) &&
                (string.Compare(xmlReader.NamespaceURI, "http://schemas.zune.net/catalog/apps/2008/02", true) == 0) &&
                (xmlReader.NodeType == XmlNodeType.Element))
            {
                XmlNodeCategory category = new XmlNodeCategory();

                // Steps into the element's content. The loop then scans node by node until the
                // category end tag and leaves the reader on it.
                xmlReader.Read();

                while (true)
                {
                    if (string.Compare(xmlReader.NamespaceURI, "http://schemas.zune.net/catalog/apps/2008/02", true) == 0)
                    {
                        // ReadElementContentAsString moves the reader past the child's end tag, so
                        // continue skips the Read at the bottom to avoid losing the next node. For
                        // isRoot, bool.Parse accepts only true or false, in any case, and throws
                        // on anything else, including empty content.
                        if ((string.Compare(xmlReader.LocalName, "id", true) == 0) && (xmlReader.NodeType == XmlNodeType.Element))
                        { category.ID = xmlReader.ReadElementContentAsString(); continue; }
                        else if ((string.Compare(xmlReader.LocalName, "title", true) == 0) && (xmlReader.NodeType == XmlNodeType.Element))
                        { category.Title = xmlReader.ReadElementContentAsString(); continue; }
                        else if ((string.Compare(xmlReader.LocalName, "isRoot", true) == 0) && (xmlReader.NodeType == XmlNodeType.Element))
                        { category.IsRoot = bool.Parse(xmlReader.ReadElementContentAsString()); continue; }
                        else if ((string.Compare(xmlReader.LocalName, "category", true) == 0) && (xmlReader.NodeType == XmlNodeType.EndElement))
                        { break; }//Finish
                    }

                    // Nodes in other namespaces, unknown children and text are stepped over one
                    // node at a time, so an id element nested anywhere below the category is also
                    // read.
                    xmlReader.Read();
                }

                return category;
            }
            return null;
        }

        internal static XmlNodeCategory[] GetCategories(XmlReader xmlReader)
        {
            if ((string.Compare(xmlReader.LocalName, "categories", true) == 0) &&
                (string.Compare(xmlReader.NamespaceURI, "http://schemas.zune.net/catalog/apps/2008/02", true) == 0) &&
                (xmlReader.NodeType == XmlNodeType.Element))
            {
                List<XmlNodeCategory> categories = new List<XmlNodeCategory>();

                // The Read in the loop header moves past each category end tag that GetCategory
                // leaves the reader on. End of input leaves the loop and returns what was
                // collected so far. A self-closing list has no end tag: the reader only steps past
                // it.
                bool isEmptyElement = xmlReader.IsEmptyElement;
                while (xmlReader.Read() && !isEmptyElement)//Next node
                {
                    if ((string.Compare(xmlReader.NamespaceURI, "http://schemas.zune.net/catalog/apps/2008/02", true) == 0))
                    {
                        if ((string.Compare(xmlReader.LocalName, "category", true) == 0) && (xmlReader.NodeType == XmlNodeType.Element))
                        {
                            // For example, a list with two category children yields a two-element
                            // array in document order.
                            categories.Add(XmlNodeCategory.GetCategory(xmlReader));
                        }
                        if ((string.Compare(xmlReader.LocalName, "categories", true) == 0) && (xmlReader.NodeType == XmlNodeType.EndElement))
                        { break; }//Finish
                    }
                }


                return categories.ToArray();
            }
            return null;
        }
    }
}
