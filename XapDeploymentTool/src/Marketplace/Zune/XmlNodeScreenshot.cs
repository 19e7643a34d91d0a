/*
 * Parses catalog "screenshot" elements, either one at a time or from a "screenshots" container,
 * into objects that hold an ID. Each screenshot then acts as a download target through an
 * explicitly implemented IDownloadRequired, so those members can only be reached through the
 * interface. The download parameters request a resized JPEG by the bare ID. A delivered file path
 * is stored as given, with no rename. GetScreenshots hands each screenshot start tag to
 * GetScreenshot and relies on where that method leaves the reader.
 */
namespace XapDeploymentTool.Marketplace.Zune
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using System.IO;

    using Zallano.Foundations.Common.Objects;

    public class XmlNodeScreenshot : ObservableObject, IDownloadRequired
    {
        #region XML Methods
        /// <summary>
        /// Returns null without moving the reader unless it is on a screenshot start tag in the
        /// catalog namespace, compared case-insensitively. On success the reader ends on the
        /// screenshot end tag, just past a self-closing element, or at the end of input.
        /// </summary>
        internal static XmlNodeScreenshot GetScreenshot(XmlReader xmlReader)
        {
            // xmlReader should point to node "screenshot"
            if (string.Compare(xmlReader.LocalName, "screenshot", true) == 0 &&
               string.Compare(xmlReader.NamespaceURI, "http://schemas.zune.net/catalog/apps/2008/02", true) == 0 &&
                   xmlReader.NodeType == XmlNodeType.Element)
            {
                XmlNodeScreenshot screenshot = new XmlNodeScreenshot();
                // A self-closing screenshot has no children and no end tag, so the reader only
                // steps past it.
                bool isEmptyElement = xmlReader.IsEmptyElement;
                xmlReader.Read();
                while (!isEmptyElement && !xmlReader.EOF)
                {
                    if (string.Compare(xmlReader.NamespaceURI, "http://schemas.zune.net/catalog/apps/2008/02", true) == 0)
                    {
                        if (string.Compare(xmlReader.LocalName, "id", true) == 0 &&
                            xmlReader.NodeType == XmlNodeType.Element)
                        {
                            // The content read already moves past the id end tag, so no further
                            // Read is needed; a later id overwrites an earlier one.
                            screenshot.ID = xmlReader.ReadElementContentAsString();
                            continue;
                        }
                        if (string.Compare(xmlReader.LocalName, "screenshot", true) == 0 &&
                            xmlReader.NodeType == XmlNodeType.EndElement)
                        {
                            break;
                        }
                    }
                    xmlReader.Read();
                }
                return screenshot;
            }
            return null;
        }

        /// <summary>
        /// Returns null if the reader is not on a screenshots start tag. It returns an empty array
        /// for a self-closing or childless container. On success the reader is left on the
        /// container's end tag.
        /// </summary>
        internal static XmlNodeScreenshot[] GetScreenshots(XmlReader xmlReader)
        {
            // xmlReader should point to node "screenshots"
            if (string.Compare(xmlReader.LocalName, "screenshots", true) == 0 &&
               string.Compare(xmlReader.NamespaceURI, "http://schemas.zune.net/catalog/apps/2008/02", true) == 0 &&
                   xmlReader.NodeType == XmlNodeType.Element)
            {
                List<XmlNodeScreenshot> screenshots = new List<XmlNodeScreenshot>();
                // A self-closing screenshots element has no children and no end tag, so the reader
                // only steps past it; the end of the input also ends the loop.
                bool isEmptyElement = xmlReader.IsEmptyElement;
                xmlReader.Read();
                while (!isEmptyElement && !xmlReader.EOF)
                {
                    if (string.Compare(xmlReader.NamespaceURI, "http://schemas.zune.net/catalog/apps/2008/02", true) == 0)
                    {
                        if (string.Compare(xmlReader.LocalName, "screenshot", true) == 0 &&
                            xmlReader.NodeType == XmlNodeType.Element)
                        {
                            // GetScreenshot leaves the reader on that screenshot's end tag. After
                            // continue, that end tag matches neither branch, so the Read at the
                            // bottom of the loop steps past it to the next sibling.
                            screenshots.Add(XmlNodeScreenshot.GetScreenshot(xmlReader));
                            continue;
                        }
                        if (string.Compare(xmlReader.LocalName, "screenshots", true) == 0 &&
                            xmlReader.NodeType == XmlNodeType.EndElement)
                        {
                            // Stopping here leaves the reader on the screenshots end tag for the
                            // caller.
                            break;
                        }
                    }
                    xmlReader.Read();
                }
                return screenshots.ToArray();
            }
            return null;
        }
        #endregion // XML Methods

        #region Contents
        /// <summary>
        /// The screenshot ID.   
        /// </summary>
        public string ID { get; set; }

        public string LocalFilePath { get; set; }

        #endregion // Contents

        #region IDownloadRequired Members
        /// <summary>
        /// Explicit implementation: callers must cast to IDownloadRequired to use the download
        /// members.
        /// </summary>
        DownloadType IDownloadRequired.DownloadType
        {
            get { return DownloadType.FormatedDownload_LocaleUid; }
        }

        string[] IDownloadRequired.DownloadParams
        {
            get
            {
                // Same template and ID handling as for images: "urn:uuid:" is stripped from ID,
                // which must already be set.
                return new string[]
                {
                    "http://catalog.zune.net/v3.2/{0}/image/{1}?width=480&height=480&resize=true&contenttype=image/jpeg",
                    this.ID.Replace("urn:uuid:", "")
                };
            }
        }

        bool IDownloadRequired.DownloadRequired
        {
            // A null LocalFilePath makes File.Exists return false, so a fresh screenshot always
            // needs a download.
            get { return !File.Exists(this.LocalFilePath); }
        }

        void IDownloadRequired.PutDownload(string filePath)
        {
            // The path is stored unchanged, keeping whatever extension the downloader gave the
            // file.
            this.CallPropertyChangingEventHandler("LocalFilePath", filePath);
            this.LocalFilePath = filePath;
            this.CallPropertyChangedEventHandler("LocalFilePath");
        }
        #endregion // IDownloadRequired Members
    }
}
