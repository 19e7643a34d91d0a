/*
 * Parses an Atom feed from the Zune catalog into an object holding OpenSearch paging counts, Atom
 * metadata and entries, and catalog fields such as ratings, image, screenshots and categories.
 * GetFeed walks the reader from the feed start tag to its end tag and hands nested elements to the
 * child types' own readers. Through ISupportAutoDownload, Reset builds a flat list of entries
 * followed by screenshots, and GetChildItem returns one item from it per call, so Reset has to run
 * first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace XapDeploymentTool.Marketplace.Zune
{
    public class XmlNodeFeed : ISupportAutoDownload
    {
        #region ctor

        #endregion ctor

        #region Methods

        /// <summary>
        /// Returns null without moving the reader unless it is on an Atom feed start element. Each
        /// recognised element is read by a method that leaves the reader on the following node, so
        /// its branch continues without calling Read.
        /// </summary>
        internal static XmlNodeFeed GetFeed(XmlReader xmlReader)
        {
            if ((string.Compare(xmlReader.LocalName, "feed", true) == 0) && (string.Compare(xmlReader.NamespaceURI, "http://www.w3.org/2005/Atom", true) == 0) && (xmlReader.NodeType == XmlNodeType.Element))
            {
                XmlNodeFeed feed = new XmlNodeFeed();
                List<XmlNodeEntry> entryList = new List<XmlNodeEntry>();

                // Steps past the feed start tag onto its first child node.
                xmlReader.Read();

                while (true)
                {
                    // The three branches pick OpenSearch paging, Atom, or Zune catalog elements,
                    // with namespaces compared ignoring case. Example: an OpenSearch totalResults
                    // element with text 120 sets TotalResult to 120; text that is not an integer
                    // throws.
                    if (string.Compare(xmlReader.NamespaceURI, "http://a9.com/-/spec/opensearch/1.1/", true) == 0)
                    {
                        if ((string.Compare(xmlReader.LocalName, "startIndex", true) == 0) && (xmlReader.NodeType == XmlNodeType.Element))
                        {
                            feed.StartIndex = xmlReader.ReadElementContentAsInt();
                            continue;
                        }
                        if ((string.Compare(xmlReader.LocalName, "totalResults", true) == 0) && (xmlReader.NodeType == XmlNodeType.Element))
                        {
                            feed.TotalResult = xmlReader.ReadElementContentAsInt();
                            continue;
                        }
                        if ((string.Compare(xmlReader.LocalName, "itemsPerPage", true) == 0) && (xmlReader.NodeType == XmlNodeType.Element))
                        {
                            feed.ItemsPerPage = xmlReader.ReadElementContentAsInt();
                            continue;
                        }
                    }
                    else if (string.Compare(xmlReader.NamespaceURI, "http://www.w3.org/2005/Atom", true) == 0)
                    {
                        if ((string.Compare(xmlReader.LocalName, "updated", true) == 0) && (xmlReader.NodeType == XmlNodeType.Element))
                        {
                            // The text must parse as an XML dateTime, or this throws.
                            feed.UpdatedDateTime = xmlReader.ReadElementContentAsDateTime();
                            continue;
                        }
                        if ((string.Compare(xmlReader.LocalName, "title", true) == 0) && (xmlReader.NodeType == XmlNodeType.Element))
                        {
                            feed.Title = xmlReader.ReadElementContentAsString();
                            continue;
                        }
                        if ((string.Compare(xmlReader.LocalName, "id", true) == 0) && (xmlReader.NodeType == XmlNodeType.Element))
                        {
                            feed.ID = xmlReader.ReadElementContentAsString();
                            continue;
                        }
                        if ((string.Compare(xmlReader.LocalName, "entry", true) == 0) && (xmlReader.NodeType == XmlNodeType.Element))
                        {
                            // GetEntry must move the reader off the entry start tag, or this
                            // branch would match the same node again; entries keep their document
                            // order.
                            entryList.Add(XmlNodeEntry.GetEntry(xmlReader));
                            continue;
                        }
                        if ((string.Compare(xmlReader.LocalName, "content", true) == 0) && (xmlReader.NodeType == XmlNodeType.Element))
                        {
                            feed.Content = xmlReader.ReadElementContentAsString();
                            continue;
                        }
                        // Returns with the reader on the feed end tag; this is the loop's only
                        // exit.
                        if ((string.Compare(xmlReader.LocalName, "feed", true) == 0) && (xmlReader.NodeType == XmlNodeType.EndElement))
                            break;
                    }
                    else if (string.Compare(xmlReader.NamespaceURI, "http://schemas.zune.net/catalog/apps/2008/02", true) == 0)
                    {
                        if ((string.Compare(xmlReader.LocalName, "image", true) == 0) && (xmlReader.NodeType == XmlNodeType.Element))
                        {
                            // Scalar fields take the last occurrence, so a repeated image or title
                            // overwrites the earlier one.
                            feed.Image = XmlNodeImage.GetImage(xmlReader);
                            continue;
                        }
                        if ((string.Compare(xmlReader.LocalName, "sortTitle", true) == 0) && (xmlReader.NodeType == XmlNodeType.Element))
                        {
                            feed.SortTitle = xmlReader.ReadElementContentAsString();
                            continue;
                        }
                        if ((string.Compare(xmlReader.LocalName, "releaseDate", true) == 0) && (xmlReader.NodeType == XmlNodeType.Element))
                        {
                            feed.ReleasedDateTime = xmlReader.ReadElementContentAsDateTime();
                            continue;
                        }
                        if ((string.Compare(xmlReader.LocalName, "visibilityStatus", true) == 0) && (xmlReader.NodeType == XmlNodeType.Element))
                        {
                            feed.VisibilityStatus = xmlReader.ReadElementContentAsString();
                            continue;
                        }
                        if ((string.Compare(xmlReader.LocalName, "publisher", true) == 0) && (xmlReader.NodeType == XmlNodeType.Element))
                        {
                            // Here publisher is read as text content, unlike ItemPublisher, which
                            // reads id and name children.
                            feed.Publisher = xmlReader.ReadElementContentAsString();
                            continue;
                        }
                        if ((string.Compare(xmlReader.LocalName, "publisherId", true) == 0) && (xmlReader.NodeType == XmlNodeType.Element))
                        {
                            feed.PublisherId = xmlReader.ReadElementContentAsString();
                            continue;
                        }
                        if ((string.Compare(xmlReader.LocalName, "averageUserRating", true) == 0) && (xmlReader.NodeType == XmlNodeType.Element))
                        {
                            // XML number rules apply, so "4.5" gives 4.5 whatever the current
                            // culture's decimal separator.
                            feed.AverageUserRating = xmlReader.ReadElementContentAsDouble();
                            continue;
                        }
                        if ((string.Compare(xmlReader.LocalName, "userRatingCount", true) == 0) && (xmlReader.NodeType == XmlNodeType.Element))
                        {
                            feed.UserRatingCount = xmlReader.ReadElementContentAsInt();
                            continue;
                        }
                        if ((string.Compare(xmlReader.LocalName, "averageLastInstanceUserRating", true) == 0) && (xmlReader.NodeType == XmlNodeType.Element))
                        {
                            feed.AverageLastInstanceUserRating = xmlReader.ReadElementContentAsDouble();
                            continue;
                        }
                        if ((string.Compare(xmlReader.LocalName, "lastInstanceUserRatingCount", true) == 0) && (xmlReader.NodeType == XmlNodeType.Element))
                        {
                            feed.LastInstanceUserRatingCount = xmlReader.ReadElementContentAsInt();
                            continue;
                        }
                        if ((string.Compare(xmlReader.LocalName, "offers", true) == 0) && (xmlReader.NodeType == XmlNodeType.Element))
                        {
                            // Skip moves past the whole offers element, children included, so
                            // offers are not stored.
                            xmlReader.Skip();
                            continue;
                        }
                        if ((string.Compare(xmlReader.LocalName, "screenshots", true) == 0) && (xmlReader.NodeType == XmlNodeType.Element))
                        {
                            // When the feed has no screenshots element, Screenshots stays null;
                            // Reset allows for that. Categories likewise stays null.
                            feed.Screenshots = XmlNodeScreenshot.GetScreenshots(xmlReader);
                            continue;
                        }
                        if ((string.Compare(xmlReader.LocalName, "categories", true) == 0) && (xmlReader.NodeType == XmlNodeType.Element))
                        {
                            feed.Categories = XmlNodeCategory.GetCategories(xmlReader);
                            continue;
                        }
                    }
                    // Unmatched nodes, including whitespace and end tags, are stepped over one at
                    // a time. The children of an unknown element are therefore still visited, so a
                    // known name nested inside one is picked up as well.
                    xmlReader.Read();
                }
                // For a feed built by GetFeed, ItemEntries is always an array, and is empty when
                // there are no entries.
                feed.ItemEntries = entryList.ToArray();
                return feed;
            }
            return null;
        }
        #endregion Methods
        
        #region Properties
        /// <summary>
        /// Paging counts stay 0 when their elements are absent.
        /// </summary>
        public int StartIndex { get; set; }
        public int TotalResult { get; set; }
        /// <summary>
        /// Number of items per page.
        /// </summary>
        public int ItemsPerPage { get; set; }
        public XmlNodeImage Image { get; set; }
        /// <summary>
        /// Date fields stay default(DateTime) when their elements are absent.
        /// </summary>
        public DateTime UpdatedDateTime { get; set; }
        public string Title { get; set; }
        public string ID { get; set; }
        public string Content { get; set; }
        public XmlNodeEntry[] ItemEntries { get; set; }
        public int LastInstanceUserRatingCount { get; set; }
        public string Publisher { get; set; }
        public string PublisherId { get; set; }
        public double AverageLastInstanceUserRating { get; set; }
        public int UserRatingCount { get; set; }
        public double AverageUserRating { get; set; }
        public string VisibilityStatus { get; set; }
        public DateTime ReleasedDateTime { get; set; }
        public string SortTitle { get; set; }
        /// <summary>
        /// Null when the feed had no screenshots element.
        /// </summary>
        public XmlNodeScreenshot[] Screenshots { get; set; }
        public XmlNodeCategory[] Categories { get; set; }
        #endregion Properties

        #region ISupportAutoDownload Members

        /// <summary>
        /// Rebuilds the child list each time: entries first, then screenshots, if the feed had
        /// any.
        /// </summary>
        void ISupportAutoDownload.Reset()
        {
            // Clearing the field first makes the check always true, so every Reset rebuilds the
            // list from the current ItemEntries and Screenshots. Example: 3 entries and 2
            // screenshots give five children, entries first. ItemEntries is iterated without a
            // null check, so it has to be set before Reset.
            _childListEnumerator = null;
            if (_childListEnumerator == null)
            {
                List<object> childList = new List<object>();
                foreach (XmlNodeEntry entry in this.ItemEntries)
                {
                    childList.Add(entry);
                }
                foreach (XmlNodeScreenshot screenshot in this.Screenshots ?? new XmlNodeScreenshot[0])
                {
                    childList.Add(screenshot);
                }
                // The list is a fresh local copy, so later changes to ItemEntries or Screenshots
                // take effect only at the next Reset; Reset on a new enumerator leaves it before
                // the first item.
                _childListEnumerator = childList.GetEnumerator();
                _childListEnumerator.Reset();
            }
        }

        /// <summary>
        /// Keeps the position between GetChildItem calls and is null until the first Reset.
        /// </summary>
        private IEnumerator _childListEnumerator;
        object ISupportAutoDownload.GetChildItem()
        {
            // The MoveNext result is ignored. Past the last child, Current throws
            // InvalidOperationException, so callers have to stop after the child count; before any
            // Reset the null enumerator throws NullReferenceException.
            _childListEnumerator.MoveNext();
            return _childListEnumerator.Current;
        }

        #endregion
    }
}
