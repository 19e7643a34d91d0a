/*
 * Checks that an AppManifest writes RuntimeVersion as "0.0" when none was set, and that a set
 * version and entry point survive a save and load.
 */
using System;
using XapDeploymentTool.XapUtilities;
using Zallano.Foundations.Common.Objects;
using Xunit;

namespace XapDeploymentTool.Tests
{
    public class AppManifestTests
    {
        [Fact]
        public void ManifestsSaveTheRuntimeVersionTheyHold()
        {
            Assert.Contains("RuntimeVersion=\"0.0\"", new AppManifest().GenerateXmlText());
            var manifest = new AppManifest { EntryPointAssemblyName = "App", RuntimeVersion = new Version(3, 0, 40624, 0) };
            var loaded = XmlSerializableObject.LoadFromXmlText<AppManifest>(manifest.GenerateXmlText());
            Assert.Equal(new Version(3, 0, 40624, 0), loaded.RuntimeVersion);
            Assert.Equal("App", loaded.EntryPointAssemblyName);
        }
    }
}
