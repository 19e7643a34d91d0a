/*
 * Holds the application-wide current localization and loads or saves localization XML files, each
 * named after its language, inside a language directory. The static constructor tries once to load
 * the file for the UI culture from a "lang" folder under the working directory, and falls back to
 * "default". If neither can be loaded, CurrentLocalization stays null until SetCurrentLocalization
 * replaces it.
 */
using System;
using System.IO;
using System.Threading;
using Zallano.Foundations.Common.Objects;

namespace XapDeploymentTool.Globalization
{
    public static class LocalizationManager
    {
        private static Localization _currentLocalization;
        private static readonly string _currentDir;

        static LocalizationManager()
        {
            _currentLocalization = null;
            // The working directory is captured once, so DefaultLangDir keeps naming the same
            // folder even if the process later changes directory.
            _currentDir = Directory.GetCurrentDirectory();
            string defaultLangDir = Path.Combine(_currentDir, "lang");
            if (!Directory.Exists(defaultLangDir))
                return;
            try
            {
                try
                {
                    // Example: with UI culture "en-US" this reads lang/en-US.xml; if that file is
                    // missing, the catch below reads lang/default.xml instead.
                    _currentLocalization = GetLocalization(defaultLangDir, Thread.CurrentThread.CurrentUICulture.Name);
                }
                catch (FileNotFoundException)
                {
                    _currentLocalization = GetLocalization(defaultLangDir, "default");
                }
            }
            catch (Exception ex)
            {
                // Every exception from loading ends here, so the type initializer never fails
                // because of a bad language file, and the localization stays null.
                if ((ex is DirectoryNotFoundException) || (ex is FileNotFoundException))
                    _currentLocalization = null;
            }
        }

        public static string DefaultLangDir { get { return Path.Combine(_currentDir, "lang"); } }

        public static Localization GetLocalization(string languageDir, string languageName)
        {
            if (!Directory.Exists(languageDir))
                throw new DirectoryNotFoundException(string.Format("Directory \"{0}\" cannot be found!", languageDir));
            if (!File.Exists(Path.Combine(languageDir, languageName + ".xml")))
                throw new FileNotFoundException(string.Format("File \"{0}\" cannot be found!", Path.Combine(languageDir, languageName + ".xml")));
            return XmlSerializableObject.LoadFromFile<Localization>(Path.Combine(languageDir, languageName + ".xml"));
        }

        public static void SaveLocalization(string languageDir, Localization localization)
        {
            if (!Directory.Exists(languageDir))
                throw new DirectoryNotFoundException(string.Format("Directory \"{0}\" cannot be found!", languageDir));
            // The file name comes from localization.Name, so saving overwrites the same file that
            // GetLocalization reads for that language name.
            localization.SaveToFile(Path.Combine(languageDir, localization.Name + ".xml"));
        }

        public static void SetCurrentLocalization(string languageDir, string languageName)
        {
            _currentLocalization = GetLocalization(languageDir, languageName);
        }

        public static Localization CurrentLocalization { get { return _currentLocalization; } }
    }
}
