/*
 * Parses capability records from catalog XML with a forward-only XmlReader. GetCapabilities wraps
 * a markup string in a synthetic Capabilities root, reads it from a UTF-8 memory stream and calls
 * GetCapability at each capability start tag. GetCapability fills ID, String and Disclosure from
 * child elements matched by local name, ignoring case and namespace, until it reaches the
 * capability end tag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace XapDeploymentTool.Marketplace.Zune
{
    public class XmlNodeCapability
    {
        public string ID
        {
            set;
            get;
        }
        public string String
        {
            set;
            get;
        }
        public string Disclosure
        {
            set;
            get;
        }


        //<as:capability xmlns:as="http://schemas.zune.net/catalog/apps/2008/02">
        //  <as:id>ID_CAP_XNA_DEVICEINFORMATION</as:id>
        //  <as:string>your Zune model and version</as:string>
        //  <as:disclosure>45FE8F71-38D9-44F3-BBCC-6CD3FFCBC13A</as:disclosure>
        //</as:capability>
        internal static XmlNodeCapability GetCapability(XmlReader xmlReader)
        {
            // Returns null without moving the reader unless the reader sits on a capability start
            // element.
            if (string.Compare(xmlReader.LocalName, "capability", true) == 0 && xmlReader.NodeType == XmlNodeType.Element)
            {
                XmlNodeCapability capability = new XmlNodeCapability();
                // Child elements are read with ReadElementContentAsString, which already moves
                // past their end tag, so only the fall-through branch calls Read; on the first
                // pass that branch steps off the capability start tag. A repeated child overwrites
                // the earlier value, and the loop stops on the capability end tag, leaving the
                // reader there.
                for (; ; )
                {
                    if (string.Compare(xmlReader.LocalName, "id", true) == 0 && xmlReader.NodeType == XmlNodeType.Element)
                    {
                        capability.ID = xmlReader.ReadElementContentAsString();
                    }
                    else if (string.Compare(xmlReader.LocalName, "string", true) == 0 && xmlReader.NodeType == XmlNodeType.Element)
                    {
                        capability.String = xmlReader.ReadElementContentAsString();
                    }
                    else if (string.Compare(xmlReader.LocalName, "disclosure", true) == 0 && xmlReader.NodeType == XmlNodeType.Element)
                    {
                        capability.Disclosure = xmlReader.ReadElementContentAsString();
                    }
                    else
                    {
                        if (string.Compare(xmlReader.LocalName, "capability", true) == 0 && xmlReader.NodeType == XmlNodeType.EndElement)
                        {
                            break;
                        } 
                        xmlReader.Read();
                    }
                    
                }

                return capability;

            }
            return null;
        }

        internal static XmlNodeCapability[] GetCapabilities(string capabilitiesStr)
        {
            // The fragment may hold several sibling capability elements, so it is wrapped in one
            // root to be well-formed; an empty string yields an empty array.
            using (MemoryStream memStream = new MemoryStream(Encoding.UTF8.GetBytes(string.Format("<Capabilities>{0}</Capabilities>", capabilitiesStr))))
            using (XmlReader xmlReader = XmlReader.Create(memStream))
            {
                List<XmlNodeCapability> capList = new List<XmlNodeCapability>();
                // GetCapability returns with the reader on the end tag, so this Read moves on and
                // each capability is added once.
                while (xmlReader.Read())
                {
                    if (string.Compare(xmlReader.LocalName, "capability", true) == 0 && xmlReader.NodeType == XmlNodeType.Element)
                    {
                        capList.Add(XmlNodeCapability.GetCapability(xmlReader));
                    }
                }
                return capList.ToArray();
            }

        }
    }


}
