/*
 * Makes sure a per-user settings file exists at startup, in the roaming application-data folder
 * under the subfolder named by the ConfigurationSubDir app setting. It copies that file from a
 * settings.xml beside the executable, or writes a new configuration named "Settings" if there is
 * none. It then points AppConfigurationManager at that folder, loads the file and, on success,
 * applies the display language. ReloadLocalizationConfig is public, so other code can call it
 * again. Unhandled exceptions are reported in a message box.
 */
using System;
using System.Configuration;
using System.IO;
using System.Threading;
using System.Windows;
using XapDeploymentTool.Globalization;
using XapDeploymentTool.Utilities;
namespace XapDeploymentTool
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        private readonly string _currentAppDir;
        

        public App()
        {
            // The folder that holds the executable and the files shipped beside it, wherever the
            // program is started from.
            _currentAppDir = AppDomain.CurrentDomain.BaseDirectory;

        }

        public string CurrentAppDir
        {
            get { return _currentAppDir; }
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Subscribed before any file work, so exceptions thrown by the rest of startup still
            // reach the message box.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            string configurationSubDir = ConfigurationManager.AppSettings["ConfigurationSubDir"];
            // With ConfigurationSubDir set to "Tool", for example, this yields
            // <ApplicationData>\Tool\Settings.xml.
            string userConfigPath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),configurationSubDir), "Settings.xml");
            // An existing user file is never replaced, so changes the user saved survive a
            // restart.
            if (!File.Exists(userConfigPath))
            {
                if (!Directory.Exists(Path.GetDirectoryName( userConfigPath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(userConfigPath));
                }
                string currentConfigPath=Path.Combine(CurrentAppDir, "settings.xml");
                if (File.Exists(currentConfigPath))
                {
                    File.Copy(currentConfigPath, userConfigPath, true);
                }
                else
                {
                    // Used only when no shipped settings.xml exists; the name "Settings" matches
                    // the key ReloadLocalizationConfig looks up.
                    new AppConfiguration() { ConfiguartionGuid = Guid.Parse("{45909EFF-C152-4DFE-94F7-D0E21632C16A}"), ConfigurationName = "Settings" }.SaveToFile(userConfigPath);
                }
            }
            // Must be set before LoadAppConfig, which is given only a file name and not a full
            // path.
            AppConfigurationManager.DefaultConfigurationDir=Path.GetDirectoryName(userConfigPath);
            // If loading fails, the localization is left as it was.
            if(AppConfigurationManager.Instance.LoadAppConfig("Settings.xml"))
            {
                ReloadLocalizationConfig();
            }
            
        }

        public void ReloadLocalizationConfig()
        {
            var settings = AppConfigurationManager.Instance["Settings"];
            // With no "Settings" configuration loaded, the current localization stays unchanged.
            if (settings == null)
            {
                return;
            }
            //If language configuration is found in settings.xml overwrite system's setting
            string displayLanguageId = settings.ObtainAppConfigurationItemAsString(ConfigKeyNames.DisplayLanguageID, null);
            if (!string.IsNullOrWhiteSpace(displayLanguageId))
            {
                LocalizationManager.SetCurrentLocalization(LocalizationManager.DefaultLangDir, displayLanguageId);
            }
            else
            {
                //If current langueage of system is different with current localization,use system language
                if (string.Compare(Thread.CurrentThread.CurrentUICulture.Name, LocalizationManager.CurrentLocalization.Name, true) != 0)
                {
                    LocalizationManager.SetCurrentLocalization(LocalizationManager.DefaultLangDir, Thread.CurrentThread.CurrentUICulture.Name);
                }
            }
        }

        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Shows the exception's ToString text, which includes its type, message and stack
            // trace.
            MessageBox.Show(e.ExceptionObject.ToString());
        }
    }
}
