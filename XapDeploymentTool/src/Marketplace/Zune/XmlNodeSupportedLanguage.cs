/*
 * Reads the supportedLanguages list of the Zune app catalog namespace from a forward-only
 * XmlReader. It produces an array of XmlNodeSupportedLanguage, one per supportedLanguage child,
 * each holding that element's text. Both methods return null unless the reader is on the expected
 * start element, with names compared without regard to case.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace XapDeploymentTool.Marketplace.Zune
{
    public class XmlNodeSupportedLanguage
    {
        public string SupportedLanguage { get; set; }
        internal static XmlNodeSupportedLanguage GetSupportedLanguage(XmlReader xmlReader)
        {
            if ((string.Compare(xmlReader.LocalName, "supportedLanguage", true) == 0) &&
                (string.Compare(xmlReader.NamespaceURI, "http://schemas.zune.net/catalog/apps/2008/02", true) == 0) &&
                (xmlReader.NodeType == XmlNodeType.Element))
            {
                XmlNodeSupportedLanguage supportedLanguage = new XmlNodeSupportedLanguage();

                // Reads the text and moves the reader past this element's end tag, so the caller
                // must not call Read again before examining the next node.
                supportedLanguage.SupportedLanguage = xmlReader.ReadElementContentAsString();

                return supportedLanguage;
            }
            return null;
        }

        internal static XmlNodeSupportedLanguage[] GetSupportedLanguages(XmlReader xmlReader)
        {
            if ((string.Compare(xmlReader.LocalName, "supportedLanguages", true) == 0) &&
                (string.Compare(xmlReader.NamespaceURI, "http://schemas.zune.net/catalog/apps/2008/02", true) == 0) &&
                (xmlReader.NodeType == XmlNodeType.Element))
            {
                List<XmlNodeSupportedLanguage> supportedLanguages = new List<XmlNodeSupportedLanguage>();


                // A self-closing list has no children and no end tag, so the reader only steps
                // past it.
                bool isEmptyElement = xmlReader.IsEmptyElement;
                //Moving to next node
                xmlReader.Read();

                // Stops at the matching end tag, or at the end of the input.
                while (!isEmptyElement && !xmlReader.EOF)
                {
                    if (string.Compare(xmlReader.NamespaceURI, "http://schemas.zune.net/catalog/apps/2008/02", true) == 0)
                    {
                        if ((string.Compare(xmlReader.LocalName, "supportedLanguage", true) == 0) && (xmlReader.NodeType == XmlNodeType.Element))
                        { 
                            // No Read here, since GetSupportedLanguage has already advanced the
                            // reader. Example: children "en" and "fr" give a two-item array in
                            // that order.
                            supportedLanguages.Add(XmlNodeSupportedLanguage.GetSupportedLanguage(xmlReader));
                            continue;
                        }
                        else if ((string.Compare(xmlReader.LocalName, "supportedLanguages", true) == 0) && (xmlReader.NodeType == XmlNodeType.EndElement))
                        { 
                            // Leaves the reader on the list's end tag for the caller to move past.
                            break; 
                        }
                    }

                    // Other nodes, such as whitespace or elements from other namespaces, are
                    // stepped over one at a time.
                    xmlReader.Read();
                }
                return supportedLanguages.ToArray();
            }
            return null;
        }
    }
}
