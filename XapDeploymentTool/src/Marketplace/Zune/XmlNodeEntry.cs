/*
 * Holds one catalog entry read from an Atom feed and lets a download component fetch its URL to a
 * local file. GetEntry walks the reader from an Atom entry start tag to its end tag, dispatching
 * on namespace and local name to fill the properties, with helper types parsing publisher,
 * categories, image, client types, languages and capabilities. Through IDownloadRequired the entry
 * requests a URL download and records the resulting local path, with property change notifications
 * around it; through ISupportAutoDownload it hands out its Image as a single child item after each
 * Reset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Zallano.Foundations.Common.Objects;

namespace XapDeploymentTool.Marketplace.Zune
{
    public class XmlNodeEntry : ObservableObject, IDownloadRequired, ISupportAutoDownload
    {
        /// <summary>
        /// GetEntry fills these properties; any element missing from the feed leaves its property
        /// at the default, such as null, 0 or DateTime.MinValue.
        /// </summary>
        public DateTime UpdatedDateTime
        {
            set;
            get;
        }
        

        public string Title
        {
            set;
            get;
        }

        public string ID
        {
            set;
            get;
        }

        public string SortTitle
        {
            set;
            get;
        }
        public DateTime ReleasedDateTime
        {
            set;
            get;
        }
        public Version Version
        {
            set;
            get;
        }
        public double AverageUserRating
        {
            set;
            get;
        }
        public int UserRatingCount
        {
            set;
            get;
        }
        public double AverageLastInstanceUserRating
        {
            set;
            get;
        }
        public int LastInstanceUserRatingCount
        {
            set;
            get;
        }
        public ItemPublisher Publisher
        {
            set;
            get;
        }

        public int PackageSize
        {
            set;
            get;
        }
        public int InstallSize
        {
            set;
            get;
        }
        public string[] Tags
        {
            set;
            get;
        }
        public XmlNodeCategory[] Categories
        {
            set;
            get;
        }
        public XmlNodeImage Image
        {
            set;
            get;
        }
        public XmlNodeClientType[] ClientTypes
        {
            set;
            get;
        }
        public XmlNodeSupportedLanguage[] SupportedLanguages
        {
            set;
            get;
        }
        public XmlNodeCapability[] Capabilities
        {
            set;
            get;
        }

        public string URL
        {
            set;
            get;
        }
        /// <summary>
        /// Set only by PutDownload, so it stays null until a downloaded file has been stored.
        /// </summary>
        private string _url_LocalFilePath;
        public string URL_LocalFilePath
        {
            get
            {
                return _url_LocalFilePath;
            }
        }

        #region IDownloadRequired Implementation

        DownloadType IDownloadRequired.DownloadType
        {
            get
            {
                // Every entry asks for a download of kind URLDonwload.
                return DownloadType.URLDonwload;
            }
        }

        string[] IDownloadRequired.DownloadParams
        {
            get
            {
                // The URL is the only parameter and may be null when the feed had no url element.
                return new string[] { URL };
            }
        }

        void IDownloadRequired.PutDownload(string filePath)
        {
            // A missing file is rejected before any notification, so the property never changes to
            // a path that didn't exist when stored; listeners get the new value in the changing
            // event before the field is replaced, and the changed event after it.
            if (!File.Exists(filePath))
                throw new FileNotFoundException(string.Format("File \"{0}\" is not found!", filePath));
            CallPropertyChangingEventHandler("URL_LocalFilePath", filePath);
            _url_LocalFilePath = filePath;
            CallPropertyChangedEventHandler("URL_LocalFilePath");
        }

        bool IDownloadRequired.DownloadRequired
        {
            get
            {
                // Needs a download when no file exists at the stored path and the URL isn't blank.
                // File.Exists returns false for null, so a fresh entry with a URL reports true;
                // after PutDownload it reports false, and if that file is later deleted it reports
                // true again.
                return (!File.Exists(_url_LocalFilePath)) && (!string.IsNullOrWhiteSpace(URL));
            }
        }
        #endregion


        #region ISupportAutoDownload Implementaion&Members

        /// <summary>
        /// Holds the next child to hand out: Reset loads Image, and GetChildItem returns it once
        /// and then clears it, so a second call yields null until the next Reset.
        /// </summary>
        private object _ISupportAutoDownload_Child;
        
        void ISupportAutoDownload.Reset()
        {
            _ISupportAutoDownload_Child = Image;
        }

        object ISupportAutoDownload.GetChildItem()
        {
            try
            {
                return _ISupportAutoDownload_Child;
            }
            finally
            {
                // Runs after the return value is taken, making each read one-shot.
                _ISupportAutoDownload_Child = null;
            }
        }
        #endregion

        //Format: https://data.it.zune.net/apps/v1/apps/{20170C7C-AF65-4B3F-A7BB-D499200E34DE}?clientType=WPPhone&clientVersion=4.7.0000.0
        internal static XmlNodeEntry GetEntry(XmlReader xmlReader)
        {
            // Parsing starts only at an entry start element in the Atom namespace, with names and
            // namespace compared ignoring case; otherwise the reader is left unmoved and null is
            // returned.
            if (string.Compare(xmlReader.LocalName, "entry", true) == 0 && string.Compare(xmlReader.NamespaceURI, "http://www.w3.org/2005/Atom", true) == 0 && xmlReader.NodeType == XmlNodeType.Element)
            {
                XmlNodeEntry entry = new XmlNodeEntry();
                // Tags repeat as sibling elements, so they are gathered here and turned into an
                // array after the loop.
                List<string> tags = new List<string>();

                xmlReader.Read();
                // Matched elements are read with ReadElementContentAs calls, which move past the
                // end tag, so continue skips the Read at the bottom. The helper calls use continue
                // the same way, so each must leave the reader beyond the element's start tag, or
                // the same element would match again. Whitespace, unknown elements and other
                // namespaces fall through to one Read.
                for (; ; )
                {
                    if (string.Compare(xmlReader.NamespaceURI, "http://www.w3.org/2005/Atom", true) == 0)
                    {
                        if (string.Compare(xmlReader.LocalName, "updated", true) == 0 && xmlReader.NodeType == XmlNodeType.Element)
                        {
                            // ReadElementContentAsDateTime throws when the text isn't an
                            // xs:dateTime value, which aborts the whole entry.
                            entry.UpdatedDateTime = xmlReader.ReadElementContentAsDateTime();
                            continue;
                        }
                        else if (string.Compare(xmlReader.LocalName, "title", true) == 0 && xmlReader.NodeType == XmlNodeType.Element)
                        {
                            entry.Title = xmlReader.ReadElementContentAsString();
                            continue;
                        }
                        else if (string.Compare(xmlReader.LocalName, "id", true) == 0 && xmlReader.NodeType == XmlNodeType.Element)
                        {
                            entry.ID = xmlReader.ReadElementContentAsString();
                            continue;
                        }
                        else if (string.Compare(xmlReader.LocalName, "entry", true) == 0 && xmlReader.NodeType == XmlNodeType.EndElement)
                        {
                            // The loop ends on the entry end tag and leaves the reader there for
                            // the caller.
                            break;
                        } 
                    }
                    else if (string.Compare(xmlReader.NamespaceURI, "http://schemas.zune.net/catalog/apps/2008/02", true) == 0)
                    {
                        if (string.Compare(xmlReader.LocalName, "sortTitle", true) == 0 && xmlReader.NodeType == XmlNodeType.Element)
                        {
                            entry.SortTitle = xmlReader.ReadElementContentAsString();
                            continue;
                        }      
                        else if (string.Compare(xmlReader.LocalName, "releaseDate", true) == 0 && xmlReader.NodeType == XmlNodeType.Element)
                        {
                            entry.ReleasedDateTime = xmlReader.ReadElementContentAsDateTime();
                            continue;
                        }     
                        else if (string.Compare(xmlReader.LocalName, "version", true) == 0 && xmlReader.NodeType == XmlNodeType.Element)
                        {
                            entry.Version = new Version(xmlReader.ReadElementContentAsString());
                            continue;
                        }
                        else if (string.Compare(xmlReader.LocalName, "tag", true) == 0 && xmlReader.NodeType == XmlNodeType.Element)
                        {
                            // Each tag element adds one string in document order; duplicates are
                            // kept.
                            tags.Add(xmlReader.ReadElementContentAsString());
                            continue;
                        }
                        else if (string.Compare(xmlReader.LocalName, "categories", true) == 0 && xmlReader.NodeType == XmlNodeType.Element)
                        {
                            entry.Categories = XmlNodeCategory.GetCategories(xmlReader);
                            continue;
                        }
                        else if (string.Compare(xmlReader.LocalName, "averageUserRating", true) == 0 && xmlReader.NodeType == XmlNodeType.Element)
                        {
                            // Ratings are read as xs:double, so a decimal point is required rather
                            // than a culture-specific comma.
                            entry.AverageUserRating = xmlReader.ReadElementContentAsDouble();
                            continue;
                        }
                        else if (string.Compare(xmlReader.LocalName, "userRatingCount", true) == 0 && xmlReader.NodeType == XmlNodeType.Element)
                        {
                            entry.UserRatingCount = xmlReader.ReadElementContentAsInt();
                            continue;
                        }
                        else if (string.Compare(xmlReader.LocalName, "averageLastInstanceUserRating", true) == 0 && xmlReader.NodeType == XmlNodeType.Element)
                        {
                            entry.AverageLastInstanceUserRating = xmlReader.ReadElementContentAsDouble();
                            continue;
                        }
                        else if (string.Compare(xmlReader.LocalName, "lastInstanceUserRatingCount", true) == 0 && xmlReader.NodeType == XmlNodeType.Element)
                        {
                            entry.LastInstanceUserRatingCount = xmlReader.ReadElementContentAsInt();
                            continue;
                        }
                        else if (string.Compare(xmlReader.LocalName, "publisher", true) == 0 && xmlReader.NodeType == XmlNodeType.Element)
                        {
                            entry.Publisher = ItemPublisher.GetPublisher(xmlReader);
                            continue;
                        }                       
                        else if (string.Compare(xmlReader.LocalName, "url", true) == 0 && xmlReader.NodeType == XmlNodeType.Element)
                        {
                            entry.URL = xmlReader.ReadElementContentAsString();
                            continue;
                        }    
                        else if (string.Compare(xmlReader.LocalName, "packageSize", true) == 0 && xmlReader.NodeType == XmlNodeType.Element)
                        {
                            // Sizes are read as Int32; a value beyond its range fails to parse.
                            entry.PackageSize = xmlReader.ReadElementContentAsInt();
                            continue;
                        }
                        else if (string.Compare(xmlReader.LocalName, "installSize", true) == 0 && xmlReader.NodeType == XmlNodeType.Element)
                        {
                            entry.InstallSize = xmlReader.ReadElementContentAsInt();
                            continue;
                        }
                        else if (string.Compare(xmlReader.LocalName, "image", true) == 0 && xmlReader.NodeType == XmlNodeType.Element)
                        {
                            // Image is the child that ISupportAutoDownload hands out after Reset.
                            entry.Image = XmlNodeImage.GetImage(xmlReader);
                            continue;
                        }  
                        else if (string.Compare(xmlReader.LocalName, "clientTypes", true) == 0 && xmlReader.NodeType == XmlNodeType.Element)
                        {
                            entry.ClientTypes = XmlNodeClientType.GetClientTypes(xmlReader);
                            continue;
                        }                     
                        else if (string.Compare(xmlReader.LocalName, "supportedLanguages", true) == 0 && xmlReader.NodeType == XmlNodeType.Element)
                        {
                            entry.SupportedLanguages = XmlNodeSupportedLanguage.GetSupportedLanguages(xmlReader);
                            continue;
                        }                       
                        else if (string.Compare(xmlReader.LocalName, "deviceCapabilities", true) == 0 && xmlReader.NodeType == XmlNodeType.Element)
                        {
                            // The deviceCapabilities element holds capability markup as its text
                            // content, so that string is parsed again by a second reader in
                            // GetCapabilities.
                            entry.Capabilities = XmlNodeCapability.GetCapabilities(xmlReader.ReadElementContentAsString());
                            continue;
                        }       
                    }
                    
                    xmlReader.Read();
                }
                // Tags is always a non-null array, empty when no tag appeared, while the other
                // array properties stay null if their element is absent.
                entry.Tags = tags.ToArray();
                return entry;
            }
            return null;
        }
        
    }

}
