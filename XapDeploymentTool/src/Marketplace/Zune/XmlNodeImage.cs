/*
 * Parses a catalog "image" element into an ID and then acts as a download target for that image.
 * DownloadParams gives a URL template plus the bare ID, and DownloadRequired reports whether the
 * local file is still missing. PutDownload records the downloaded file, renaming it to .jpg when
 * needed, and raises change notifications. Image lazily builds a bitmap from LocalFilePath and
 * rebuilds it after the path changes. GetImage expects the reader to be positioned on an image
 * start tag.
 */
namespace XapDeploymentTool.Marketplace.Zune
{
    using System;
    using System.Xml;
    using System.Windows.Media.Imaging;
    using System.IO;

    using Zallano.Foundations.Common.Objects;

    public class XmlNodeImage : ObservableObject, IDownloadRequired
    {
        #region XML Methods
        /// <summary>
        /// Returns null and leaves the reader where it is unless it sits on an image start tag in
        /// the catalog namespace; names and namespace are compared case-insensitively. On success
        /// the reader ends on the image end tag, just past a self-closing image, or at the end of
        /// input.
        /// </summary>
        public static XmlNodeImage GetImage(XmlReader xmlReader)
        {
            // xmlReader should point to node "image"
            if (string.Compare(xmlReader.LocalName, "image", true) == 0 &&
               string.Compare(xmlReader.NamespaceURI, "http://schemas.zune.net/catalog/apps/2008/02", true) == 0 &&
                   xmlReader.NodeType == XmlNodeType.Element)
            {
                XmlNodeImage image = new XmlNodeImage();
                // A self-closing image has no children and no end tag, so the reader only steps
                // past it; the end of the input also ends the loop.
                bool isEmptyElement = xmlReader.IsEmptyElement;
                xmlReader.Read();
                while (!isEmptyElement && !xmlReader.EOF)
                {
                    if (string.Compare(xmlReader.NamespaceURI, "http://schemas.zune.net/catalog/apps/2008/02", true) == 0)
                    {
                        if (string.Compare(xmlReader.LocalName, "id", true) == 0 &&
                            xmlReader.NodeType == XmlNodeType.Element)
                        {
                            // ReadElementContentAsString already moves past the id end tag, so the
                            // loop continues without another Read; a second id element would
                            // overwrite the first.
                            image.ID = xmlReader.ReadElementContentAsString();
                            continue;
                        }
                        if (string.Compare(xmlReader.LocalName, "image", true) == 0 &&
                            xmlReader.NodeType == XmlNodeType.EndElement)
                        {
                            // The reader is left on the image end tag, and the caller steps past
                            // it.
                            break;
                        }
                    }
                    xmlReader.Read();
                }
                return image;
            }
            return null;
        }
        #endregion // XML Methods

        #region Contents
        /// <summary>
        /// The image ID.
        /// ID format: "urn:uuid:ea5fdbc0-fed9-1bda-af80-533c78b770cf".
        /// </summary>
        public string ID { get; set; }

        public string LocalFilePath { get; set; }

        private BitmapImage _image = null;
        public BitmapImage Image
        {
            get
            {
                if (string.IsNullOrWhiteSpace(this.LocalFilePath))
                {
                    return null;
                }
                // Comparing the cached source with a Uri built from the current path makes a path
                // change produce a new bitmap. LocalFilePath must be absolute, since an absolute
                // Uri cannot be built from a relative path.
                if (this._image == null || this._image.UriSource != new Uri(this.LocalFilePath, UriKind.Absolute))
                {
                    this._image = new BitmapImage();
                    // UriSource must be set between BeginInit and EndInit so the bitmap loads from
                    // that source.
                    this._image.BeginInit();
                    this._image.UriSource = new Uri(this.LocalFilePath, UriKind.Absolute);
                    this._image.EndInit();
                }
                return this._image;
            }
        }
        #endregion // Contents

        #region IDownloadRequired Members
        public DownloadType DownloadType
        {
            get { return DownloadType.FormatedDownload_LocaleUid; }
        }

        public string[] DownloadParams
        {
            get
            {
                // The first item is a format string with placeholders {0} and {1}; the second is
                // the ID with its prefix removed, e.g.
                // "urn:uuid:ea5fdbc0-fed9-1bda-af80-533c78b770cf" becomes
                // "ea5fdbc0-fed9-1bda-af80-533c78b770cf". ID must be set before this is read.
                return new string[]
                {
                    "http://catalog.zune.net/v3.2/{0}/image/{1}?width=480&height=480&resize=true&contenttype=image/jpeg",
                    this.ID.Replace("urn:uuid:", "")
                };
            }
        }

        public bool DownloadRequired
        {
            // File.Exists returns false for a null path, so an image that was never downloaded
            // always reports that it needs one.
            get { return !File.Exists(this.LocalFilePath); }
        }

        public void PutDownload(string filePath)
        {
            // The changing notifications carry the incoming path; after a rename the final
            // LocalFilePath has a different extension from the value announced here.
            this.CallPropertyChangingEventHandler("LocalFilePath", filePath);
            this.CallPropertyChangingEventHandler("Image", null);
            // The extension check ignores case, so ".JPG" is kept, while e.g. "a.tmp" is moved to
            // "a.jpg". File.Move throws if a file already exists at the new path.
            if (string.Compare(Path.GetExtension(filePath), ".jpg", true) != 0)
            {
                string newFilePath = Path.ChangeExtension(filePath, "jpg");
                File.Move(filePath, newFilePath);
                filePath = newFilePath;
            }
            this.LocalFilePath = filePath;
            this.CallPropertyChangedEventHandler("LocalFilePath");
            // Raising Image lets bindings read the getter again, which builds a bitmap for the new
            // path.
            this.CallPropertyChangedEventHandler("Image");
        }
        #endregion // IDownloadRequired Members
    }
}
