/*
 * Checks the catalog feed parsers on small XML fragments: what each one reads and where it leaves
 * the shared XmlReader. Each parser runs through Parse under a time limit.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using XapDeploymentTool.Marketplace;
using XapDeploymentTool.Marketplace.Zune;
using Xunit;

namespace XapDeploymentTool.Tests
{
    /// <summary>
    /// The catalog feed's parsers that hold no WPF type, on feed parts as the catalog writes them.
    /// </summary>
    public class CatalogFeedTests
    {
        private const string Catalog = "http://schemas.zune.net/catalog/apps/2008/02";

        /// <summary>
        /// Wraps the fragment in a root in the catalog namespace followed by an after element.
        /// MoveToContent lands on the root, and Read steps onto the fragment's first element, where
        /// the parsers start.
        /// </summary>
        private static XmlReader ReaderOn(string xml)
        {
            XmlReader reader = XmlReader.Create(new StringReader("<root xmlns=\"" + Catalog + "\">" + xml + "<after/></root>"));
            reader.MoveToContent();
            reader.Read();
            return reader;
        }

        /// <summary>
        /// Runs a parser with a time limit, so a parser that never returns fails the test.
        /// </summary>
        private static T Parse<T>(Func<T> parse)
        {
            // The parse runs on the thread pool and the test fails after 10 seconds, so a parser
            // stuck in a loop fails the test instead of hanging the run.
            Task<T> parsing = Task.Run(parse);
            Assert.True(parsing.Wait(10000), "The parser did not return.");
            return parsing.Result;
        }

        [Fact]
        public void ScreenshotsKeepTheirIdsAndTheReaderStopsAtTheirEnd()
        {
            // The second screenshot has newlines between its elements, so whitespace nodes must be
            // skipped; afterwards the reader rests on the closing screenshots tag.
            XmlReader reader = ReaderOn("<screenshots><screenshot><id>urn:uuid:1</id></screenshot>\n<screenshot>\n<id>urn:uuid:2</id>\n</screenshot></screenshots>");
            XmlNodeScreenshot[] screenshots = Parse(() => XmlNodeScreenshot.GetScreenshots(reader));
            Assert.Equal(new[] { "urn:uuid:1", "urn:uuid:2" }, new[] { screenshots[0].ID, screenshots[1].ID });
            Assert.Equal("screenshots", reader.LocalName);

            reader = ReaderOn("<screenshots/>");
            // A self-closing list has no end tag, so the parser must step past it onto after.
            Assert.Empty(Parse(() => XmlNodeScreenshot.GetScreenshots(reader)));
            Assert.Equal("after", reader.LocalName);
        }

        [Fact]
        public void ASelfClosingPublisherTakesNothingFromWhatFollows()
        {
            XmlReader reader = ReaderOn("<publisher/><id>urn:uuid:app</id>");
            ItemPublisher publisher = Parse(() => ItemPublisher.GetPublisher(reader));
            // The id after the self-closing publisher belongs to the outer item, so the publisher
            // must stay empty and leave the reader on that id.
            Assert.Null(publisher.ID);
            Assert.Equal("id", reader.LocalName);

            publisher = ItemPublisher.GetPublisher(ReaderOn("<publisher><id>p1</id><name>Maker</name></publisher>"));
            Assert.Equal("p1", publisher.ID);
            Assert.Equal("Maker", publisher.Name);
        }

        [Fact]
        public void SelfClosingListsAreEmptyAndStepPastThemselves()
        {
            XmlReader reader = ReaderOn("<categories/>");
            Assert.Empty(Parse(() => XmlNodeCategory.GetCategories(reader)));
            Assert.Equal("after", reader.LocalName);
            reader = ReaderOn("<clientTypes/>");
            Assert.Empty(Parse(() => XmlNodeClientType.GetClientTypes(reader)));
            Assert.Equal("after", reader.LocalName);
            reader = ReaderOn("<supportedLanguages/>");
            Assert.Empty(Parse(() => XmlNodeSupportedLanguage.GetSupportedLanguages(reader)));
            Assert.Equal("after", reader.LocalName);
        }

        [Fact]
        public void AFeedWithoutScreenshotsListsItsEntries()
        {
            var entry = new XmlNodeEntry();
            // No screenshots are set, yet the feed must still hand out its entries after Reset.
            ISupportAutoDownload feed = new XmlNodeFeed { ItemEntries = new[] { entry } };
            feed.Reset();
            Assert.Same(entry, feed.GetChildItem());
        }
    }
}
