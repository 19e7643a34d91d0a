/*
 * Checks Localization lookups: keys match without regard to case, removal makes lookups fall back,
 * and a duplicate key in another case is refused. The second test loads the shipped default
 * language file through LocalizationManager.
 */
using System.IO;
using XapDeploymentTool.Globalization;
using Xunit;

namespace XapDeploymentTool.Tests
{
    public class LocalizationTests
    {
        [Fact]
        public void LookupsIgnoreCaseAndFollowRemovals()
        {
            var localization = new Localization();
            localization.AddLocalizedString("Greeting.Text", "Hello {0}");
            localization.AddLocalizedString("Other", "Other");

            Assert.Equal("Hello {0}", localization.GetLocalizedString("greeting.text"));
            Assert.Equal("Hello Ann", localization.GetFormatedLocalizedString("GREETING.TEXT", "Ann"));
            localization.RemoveLocalizedString("Greeting.Text");
            // After removal the second argument comes back as the fallback, while the formatting
            // variant returns null.
            Assert.Equal("fallback", localization.GetLocalizedString("Greeting.Text", "fallback"));
            Assert.Null(localization.GetFormatedLocalizedString("Greeting.Text", "Ann"));
            Assert.Equal("Other", localization.GetLocalizedString("other"));
            // "OTHER" collides with "Other" because keys ignore case, so adding it throws.
            Assert.Throws<System.ArgumentException>(() => localization.AddLocalizedString("OTHER", "x"));
        }

        [Fact]
        public void TheShippedLanguageLoadsFromTheLangFolder()
        {
            Assert.NotNull(LocalizationManager.CurrentLocalization);
            Localization english = LocalizationManager.GetLocalization(LocalizationManager.DefaultLangDir, "default");
            Assert.Equal("Backing up ...", english.GetLocalizedString("WMDeviceUtility.Progress.Title.BackingUp"));
            // An unknown culture name has no file in the language folder and throws
            // FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => LocalizationManager.GetLocalization(LocalizationManager.DefaultLangDir, "xx-XX"));
        }
    }
}
