/*
 * Checks the XML save and load helpers on several types. It covers the events raised around saving
 * and round trips of objects that hold an unset enum or a dictionary field. It also loads files
 * that another stream holds open for reading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using XapDeploymentTool.Globalization;
using XapDeploymentTool.Utilities;
using XapDeploymentTool.WindowsPhoneUtilities;
using Zallano.Foundations.Common;
using Zallano.Foundations.Common.Objects;
using Xunit;

namespace XapDeploymentTool.Tests
{
    public class XmlSerializableTests
    {
        /// <summary>
        /// The dictionary comes before a plain field, so After survives a load only if reading
        /// Counts leaves the reader on the next element.
        /// </summary>
        public class Holder : IXmlSerializableAuto
        {
            public XmlSerializableDictionary<string, int> Counts = new XmlSerializableDictionary<string, int>();
            public string After;
        }

        [Fact]
        public void ObjectsSaveAndLoadWithTheirEvents()
        {
            string file = Path.GetTempFileName();
            var localization = new Localization { Name = "test" };
            localization.AddLocalizedString("A", "1");
            var events = new List<string>();
            localization.Serializing += (s, e) => events.Add("serializing");
            localization.Serialized += (s, e) => events.Add("serialized");

            localization.SaveToFile(file);
            var loaded = XmlSerializableObject.LoadFromFile<Localization>(file);

            Assert.Equal("1", loaded.GetLocalizedString("a"));
            Assert.Equal(new[] { "serializing", "serialized" }, events);
            // The target lies under a file, so its directory cannot exist; the count then reaching
            // 4 shows that both events are raised for the failed save too.
            Assert.Throws<DirectoryNotFoundException>(() => localization.SaveToFile(Path.Combine(file, "no", "such.xml")));
            Assert.Equal(4, events.Count);
            File.Delete(file);
        }

        [Fact]
        public void DeviceDetailsWithoutAnOSSaveAndLoad()
        {
            var loaded = XmlSerializableObject.LoadFromXmlText<DeviceInfoDetails>(new DeviceInfoDetails { Name = "Phone" }.GenerateXmlText());
            Assert.Equal("Phone", loaded.Name);
            // An OS left unset must come back as the enum default rather than fail to load.
            Assert.Equal(default(OSType), loaded.OS);
        }

        [Fact]
        public void FilesOpenForReadingElsewhereStillLoad()
        {
            string itemFile = Path.GetTempFileName();
            string holderFile = Path.GetTempFileName();
            new AppConfigurationItem { Name = "Language", Value = "fr-FR" }.SaveToFile(itemFile);
            new Holder { After = "kept" }.SaveToFile(holderFile);
            // These streams allow other readers only, so the loads succeed only if the loaders ask
            // for read access and share reading.
            using (new FileStream(itemFile, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (new FileStream(holderFile, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                Assert.Equal("fr-FR", XmlSerializableObservableObject.LoadFromFile<AppConfigurationItem>(itemFile).Value);
                Assert.Equal("kept", IXmlSerializableAutoHelper.LoadFromFile<Holder>(holderFile).After);
            }
            File.Delete(itemFile);
            File.Delete(holderFile);
        }

        [Fact]
        public void DictionariesRoundTripInsideOtherObjects()
        {
            var holder = new Holder { After = "kept" };
            holder.Counts.Add("one", 1);
            holder.Counts.Add("two", 2);

            var loaded = IXmlSerializableAutoHelper.LoadFromXmlText<Holder>(holder.GenerateXmlText());

            Assert.Equal(2, loaded.Counts["two"]);
            Assert.Equal("kept", loaded.After);
            // An empty dictionary must still be read past, so the field after it is not lost.
            var empty = IXmlSerializableAutoHelper.LoadFromXmlText<Holder>(new Holder { After = "x" }.GenerateXmlText());
            Assert.Empty(empty.Counts);
            Assert.Equal("x", empty.After);
        }
    }
}
