/*
 * Checks AppConfiguration and its items. Lookups ignore case, typed getters parse the text or add
 * and return a default, and conversions follow the culture they are given. Blank or missing items
 * read an app setting of the same name. AppConfigurationManager creates, saves, unloads and
 * reloads named configuration files.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using XapDeploymentTool.Utilities;
using Xunit;

namespace XapDeploymentTool.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void TypedGettersParseValuesAndFallBackToDefaults()
        {
            var config = new AppConfiguration();
            config.ObtainAppConfigurationItem("Count").Value = "42";
            config.ObtainAppConfigurationItem("flag").Value = "True";

            Assert.Equal(42, config.ObtainAppConfigurationItemAsInt32("count"));
            Assert.True(config.ObtainAppConfigurationItemAsBool("Flag"));
            // A missing item asked for with a default yields that default and is added, so
            // Contains then finds it.
            Assert.Equal(7, config.ObtainAppConfigurationItemAsInt32("Missing", 7));
            Assert.True(config.Contains("Missing"));
            // "42" is not a boolean, and the getter throws instead of falling back.
            Assert.Throws<FormatException>(() => config.ObtainAppConfigurationItemAsBool("Count"));
        }

        [Fact]
        public void ConversionsFollowTheGivenCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var item = new AppConfigurationItem { Name = "Ratio", Value = "1.5" };
                Assert.Equal(1.5, Convert.ToDouble(item, CultureInfo.InvariantCulture));
                // Under de-DE the dot is a group separator, so without a culture "1.5" parses as
                // 15.
                Assert.Equal(15, Convert.ToDouble(item));
            }
            finally
            {
                // The culture is restored in finally, so a failing assert cannot leave de-DE set
                // for later tests.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void BlankItemsReadTheAppSettingOfTheSameName()
        {
            var config = new AppConfiguration();
            // A value of only spaces counts as blank, and TestFallbackNumber is never set at all
            // yet still reads 3.
            config.ObtainAppConfigurationItem("TestFallbackSetting").Value = " ";

            Assert.Equal("from app settings", config["TestFallbackSetting"]);
            Assert.Equal(3, config.ObtainAppConfigurationItemAsInt32("TestFallbackNumber"));
        }

        [Fact]
        public void ManagerObtainsSavesAndLoadsConfigurations()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string name = "Cfg" + Guid.NewGuid().ToString("N");
            // The directory is static, so a fresh folder and a unique configuration name keep this
            // test away from other files.
            AppConfigurationManager.DefaultConfigurationDir = dir;
            AppConfigurationManager manager = AppConfigurationManager.Instance;

            // Loading a file that does not exist returns false instead of throwing.
            Assert.False(manager.LoadAppConfig(name + ".xml"));
            AppConfiguration obtained = manager.ObtainAppConfig(name + ".xml");
            Assert.True(File.Exists(Path.Combine(dir, name + ".xml")));
            // The configuration is registered under its name without the .xml extension, and the
            // lookup ignores case.
            Assert.Same(obtained, manager[name.ToUpperInvariant()]);

            obtained.ObtainAppConfigurationItem("Language").Value = "fr-FR";
            manager.SaveAppConfig(name);
            manager.UnloadAppConfig(name);
            Assert.Null(manager[name]);

            Assert.True(manager.LoadAppConfig(name + ".xml"));
            Assert.Equal("fr-FR", manager[name]["Language"]);
            // Saving a name that was never loaded throws KeyNotFoundException.
            Assert.Throws<KeyNotFoundException>(() => manager.SaveAppConfig("NoSuchConfiguration"));
            Directory.Delete(dir, true);
        }
    }
}
