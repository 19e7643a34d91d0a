/*
 * Keeps a process-wide registry of configuration objects, each paired with the file it was loaded
 * from or created at. Callers can look entries up, save them or unload them by configuration name,
 * GUID or file path. The list stays sorted by the key AppConfigOrderType selects, so lookups on
 * that key use binary search and the other keys use linear scans. The static constructor fixes the
 * default directory that completes relative file names, taken from app settings or built from the
 * executing assembly's attributes. The single instance comes from Instance, and ObtainAppConfig or
 * LoadAppConfig must add entries before any lookup can find them.
 */
namespace XapDeploymentTool.Utilities
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Configuration;
    using System.Reflection;

    using Zallano.Foundations.Common.Objects;

    #endregion // Using Directives.

    /// <summary>
    /// The AppConfig manager.
    /// </summary>
    public class AppConfigurationManager
    {
        #region Constant Declarations
        private const string DefaultConfigurationDirFormat = @"{0}\{1}\{2}\{3}\Configuration";
        /// <summary>
        /// The appSettings key whose value, if not blank, replaces the assembly-derived directory.
        /// </summary>
        private const string AppConfig_DefaultConfigurationDir = "DefaultConfigurationDir";
        #endregion // Constant Declarations
        #region AppConfig Manager
        public enum OrderType
        {
            ConfigName, ConfigGuid, ConfigFilePath
        }

        #region Static Fields
        /// <summary>
        /// Created on the first read of Instance and reused afterwards.
        /// </summary>
        private static AppConfigurationManager _configMgrInstance;
        /// <summary>
        /// Set once by the static constructor; the setter changes it only for files opened
        /// afterwards, and records already loaded keep their paths.
        /// </summary>
        private static string _defaultConfigurationDir;

        /// <summary>
        /// Gets the default configuration directory.
        /// </summary>
        public static string DefaultConfigurationDir
        {
            get { return AppConfigurationManager._defaultConfigurationDir; }
            set { AppConfigurationManager._defaultConfigurationDir = value; }
        }

        /// <summary>
        /// Gets the default configuration directory from the specified assembly.
        /// </summary>
        /// <param name="assembly">The assembly to inspect.</param>
        /// <returns>The default configuration directory generated from the specified assembly.</returns>
        private static string GetDefaultConfigurationDir(Assembly assembly)
        {
            // Each part stays empty when its attribute is absent, which leaves a doubled separator
            // in the format result.
            string company = string.Empty;
            string product = string.Empty;
            string title = string.Empty;
            string version = string.Empty;

            #region Assembly Inspection
            {
                // Only the first attribute of each kind is used; inherited attributes are
                // included.
                object[] attrs = assembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), true);
                if (attrs.Length > 0)
                {
                    company = (attrs[0] as AssemblyCompanyAttribute).Company;
                }
            }
            {
                object[] attrs = assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), true);
                if (attrs.Length > 0)
                {
                    product = (attrs[0] as AssemblyProductAttribute).Product;
                }
            }
            {
                object[] attrs = assembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), true);
                if (attrs.Length > 0)
                {
                    title = (attrs[0] as AssemblyTitleAttribute).Title;
                }
            }
            {
                // The assembly version is kept in the assembly's name, not as a custom attribute.
                version = assembly.GetName().Version.ToString();
            }
            #endregion // Assembly Inspection

            return string.Format(DefaultConfigurationDirFormat, company, product, title, version).Replace(@"\\", @"\");
        }

        /// <summary>
        /// Gets the AppConfig manager instance.
        /// </summary>
        public static AppConfigurationManager Instance
        {
            get
            {
                // Lazy creation: nothing is allocated until the first caller asks for the manager.
                if (AppConfigurationManager._configMgrInstance == null)
                {
                    AppConfigurationManager._configMgrInstance = new AppConfigurationManager();
                }
                return AppConfigurationManager._configMgrInstance;
            }
        }

        static AppConfigurationManager()
        {
            // AppSettings returns null for a missing key, so an absent, empty or whitespace
            // setting falls back to the assembly-derived directory.
            AppConfigurationManager._defaultConfigurationDir =
                ConfigurationManager.AppSettings[AppConfigurationManager.AppConfig_DefaultConfigurationDir];
            if (string.IsNullOrWhiteSpace(AppConfigurationManager._defaultConfigurationDir))
            {
                // GetExecutingAssembly is the assembly containing this class, so the directory
                // follows its company, product, title and version.
                AppConfigurationManager._defaultConfigurationDir =
                    AppConfigurationManager.GetDefaultConfigurationDir(Assembly.GetExecutingAssembly());
            }
        }
        #endregion // Static Fields

        /// <summary>
        /// Describes a application configuration record.
        /// The purpose of the class is to sort the items in the configuration list and the file path of the configuration.
        /// </summary>
        private class AppConfigRec
        {
            /// <summary>
            /// Pairs a loaded configuration with the full or completed path it is saved to.
            /// </summary>
            public AppConfiguration AppConfig;
            public string FilePath;
        }

        #region Fields
        /// <summary>
        /// Re-sorted after every add and after each change of order type; removals keep the order,
        /// so the list stays sorted without re-sorting.
        /// </summary>
        private List<AppConfigRec> _appConfigList;
        private OrderType _appConfigOrderType;
        #endregion // Fields

        #region Comparer

        /// <summary>
        /// Wraps a Comparison so it can be passed to the ranged List.BinarySearch overload, which
        /// takes an IComparer.
        /// </summary>
        private class AppConfigRecCompare : IComparer<AppConfigRec>
        {
            private Comparison<AppConfigRec> _comparison;

            public AppConfigRecCompare(Comparison<AppConfigRec> comparison)
            {
                // A null comparison is rejected at construction rather than failing later inside a
                // sort or search.
                if (comparison == null)
                {
                    throw new ArgumentNullException("comparison");
                }
                this._comparison = comparison;
            }

            public int Compare(AppConfigRec x, AppConfigRec y)
            {
                return this._comparison(x, y);
            }
        }

        #region Configuration Name
        /// <summary>
        /// Names compare case-insensitively, so "Main" and "main" sort together and match each
        /// other in lookups.
        /// </summary>
        private Comparison<AppConfigRec> _compareWithConfigName = new Comparison<AppConfigRec>(
            (x, y) =>
            {
                return string.Compare(x.AppConfig.ConfigurationName, y.AppConfig.ConfigurationName, true);
            });
        #endregion // Configuration Name

        #region Configuration GUID
        private Comparison<AppConfigRec> _compareWithConfigGuid = new Comparison<AppConfigRec>(
            (x, y) =>
            {
                // Compares by the GUID value alone.
                return x.AppConfig.ConfiguartionGuid.CompareTo(y.AppConfig.ConfiguartionGuid);
            });
        #endregion // Configuration GUID

        #region Configuration File Path
        private Comparison<AppConfigRec> _compareWithConfigFilePath = new Comparison<AppConfigRec>(
            (x, y) =>
            {
                // Paths compare case-insensitively as plain strings, without normalisation, so
                // "a\b" and "a\.\b" count as different.
                return string.Compare(x.FilePath, y.FilePath, true);
            });
        #endregion // Configuration File Path

        #endregion // Comparer

        #region Constructors
        private AppConfigurationManager()
        {
            // A new manager orders by name, so name lookups use binary search until the order type
            // changes.
            this._appConfigOrderType = OrderType.ConfigName;
            this._appConfigList = new List<AppConfigRec>();
        }
        #endregion // Constructors

        #region List Operations
        /// <summary>
        /// List.Sort is not stable, so records with equal keys may change places on any re-sort.
        /// </summary>
        private void SortAppConfigList()
        {
            switch (this._appConfigOrderType)
            {
                case OrderType.ConfigName:
                    this._appConfigList.Sort(_compareWithConfigName);
                    break;
                case OrderType.ConfigGuid:
                    this._appConfigList.Sort(_compareWithConfigGuid);
                    break;
                case OrderType.ConfigFilePath:
                    this._appConfigList.Sort(_compareWithConfigFilePath);
                    break;
            }
        }

        #region Index Of Items
        /// <summary>
        /// A probe record carries only the name, because the comparison reads nothing else.
        /// BinarySearch returns a negative value when the name is absent, which every caller treats
        /// as not found. With duplicate names, the record found is any one of them.
        /// </summary>
        private int GetAppConfigRecIndex(string configName)
        {
            if (this._appConfigOrderType == OrderType.ConfigName)
            {
                // Binary search is valid only because the list is currently sorted by this same
                // comparison.
                return this._appConfigList.BinarySearch(0, this._appConfigList.Count,
                        new AppConfigRec() { AppConfig = new AppConfiguration() { ConfigurationName = configName } },
                        new AppConfigRecCompare(_compareWithConfigName));
            }
            // Under another order the names are unsorted, so a linear scan returns the first
            // case-insensitive match or -1.
            return this._appConfigList.FindIndex(x => (string.Compare(configName, x.AppConfig.ConfigurationName, true) == 0));
        }

        private int GetAppConfigRecIndex(Guid configGuid)
        {
            if (this._appConfigOrderType == OrderType.ConfigGuid)
            {
                return this._appConfigList.BinarySearch(0, this._appConfigList.Count,
                        new AppConfigRec() { AppConfig = new AppConfiguration() { ConfiguartionGuid = configGuid } },
                        new AppConfigRecCompare(_compareWithConfigGuid));
            }
            // Linear GUID scan used when the list is sorted by name or path.
            return this._appConfigList.FindIndex(x => (configGuid.CompareTo(x.AppConfig.ConfiguartionGuid) == 0));
        }

        private int GetAppConfigRecIndexWithConfigFilePath(string configFilePath)
        {
            if (this._appConfigOrderType == OrderType.ConfigFilePath)
            {
                // The probe's AppConfig is null; this is harmless because the path comparison
                // reads only FilePath.
                return this._appConfigList.BinarySearch(0, this._appConfigList.Count,
                        new AppConfigRec() { FilePath = configFilePath },
                        new AppConfigRecCompare(_compareWithConfigFilePath));
            }
            // Path matching here is case-insensitive, consistent with the sorted comparison.
            return this._appConfigList.FindIndex(x => (string.Compare(configFilePath, x.FilePath, true) == 0));
        }
        #endregion // Index Of Items
        #endregion // List Operations
        #endregion // AppConfig Manager


        #region Properties
        /// <summary>
        /// Gets the order type of the AppConfig items (including their names and file paths).
        /// </summary>
        public OrderType AppConfigOrderType
        {
            get { return this._appConfigOrderType; }
            set
            {
                // Setting the current value skips the re-sort.
                if (this._appConfigOrderType != value)
                {
                    this._appConfigOrderType = value;
                    this.SortAppConfigList();
                }
            }
        }
        #endregion // Properties

        #region Accessors

        #region Indexers
        /// <summary>
        /// Returns null rather than throwing when no entry has the name.
        /// </summary>
        public AppConfiguration this[string configName]
        {
            get
            {
                int index = this.GetAppConfigRecIndex(configName);
                if (index >= 0)
                {
                    return this._appConfigList[index].AppConfig;
                }
                return null;
            }
        }

        public AppConfiguration this[Guid configGuid]
        {
            get
            {
                int index = this.GetAppConfigRecIndex(configGuid);
                if (index >= 0)
                {
                    return this._appConfigList[index].AppConfig;
                }
                return null;
            }
        }
        #endregion // Indexers

        #region Indexes by FilePath
        public AppConfiguration GetAppConfigWithConfigFilePath(string configFilePath)
        {
            int index = this.GetAppConfigRecIndexWithConfigFilePath(configFilePath);
            if (index >= 0)
            {
                return this._appConfigList[index].AppConfig;
            }
            return null;
        }
        #endregion // Indexes by FilePath
        #endregion // Accessors

        #region Contains
        /// <summary>
        /// Delegates to the indexer, so it uses binary search or a scan just as lookups do.
        /// </summary>
        public bool Contains(string configName)
        {
            return (this[configName] != null);
        }

        public bool Contains(Guid configGuid)
        {
            return (this[configGuid] != null);
        }

        /// <summary>
        /// Scans every record whatever the order type, since the list is never ordered by object.
        /// </summary>
        public bool Contains(AppConfiguration appConfig)
        {
            foreach (AppConfigRec rec in this._appConfigList)
            {
                if (rec.AppConfig == appConfig)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True only for a path matching a record's stored path, which is the completed path, not
        /// the relative name passed to ObtainAppConfig.
        /// </summary>
        public bool ContainsAppConfig(string configFilePath)
        {
            int index = this.GetAppConfigRecIndexWithConfigFilePath(configFilePath);
            return (index >= 0);
        }

        #endregion // Contains

        #region Operator with AppConfiguration File
        /// <summary>
        /// Obtains the AppConfiguration from the specified file.
        /// If file does not exist, a new AppConfiguration is created, and is saved to the specified file.
        /// If file path is not rooted, the DefaultConfigurationDir property will be used to complete the file path.
        /// </summary>
        /// <param name="fileName">The relative or absolute path to the file to open.</param>
        /// <returns>
        /// The loaded instance.
        /// </returns>
        public AppConfiguration ObtainAppConfig(string fileName)
        {
            // If file path is not rooted, completes it with default configuration directory.
            if (!Path.IsPathRooted(fileName))
            {
                // Stored paths are the combined ones, so later path lookups must use this combined
                // form.
                fileName = Path.Combine(AppConfigurationManager.DefaultConfigurationDir, fileName);
            }
            AppConfigRec rec = new AppConfigRec();
            // A missing file yields a new configuration named after the file, e.g. "Settings.xml"
            // gives "Settings". Its folder is created first so that SaveToFile can write it.
            if (!File.Exists(fileName))
            {
                rec.AppConfig = new AppConfiguration();
                rec.AppConfig.ConfigurationName = Path.GetFileNameWithoutExtension(fileName);
                if (!Directory.Exists(Path.GetDirectoryName(fileName)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                }
                rec.AppConfig.SaveToFile(fileName);
            }
            else
            {
                // Load errors propagate to the caller here, unlike in LoadAppConfig.
                rec.AppConfig = AppConfiguration.LoadFromFile<AppConfiguration>(fileName);
            }
            rec.FilePath = fileName;
            // There is no duplicate check: obtaining the same file twice adds two records, and
            // lookups return one of them.
            this._appConfigList.Add(rec);
            this.SortAppConfigList();
            return rec.AppConfig;
        }

        /// <summary>
        /// Loads the AppConfiguration from the specified file.
        /// If file path is not rooted, the DefaultConfigurationDir property will be used to complete the file path.
        /// </summary>
        /// <param name="fileName">The relative or absolute path to the file to open.</param>
        /// <returns>true if the file has been found, the file is valid and the AppConfig instance is loaded.</returns>
        public bool LoadAppConfig(string fileName)
        {
            // If file path is not rooted, completes it with default configuration directory.
            if (!Path.IsPathRooted(fileName))
            {
                fileName = Path.Combine(AppConfigurationManager.DefaultConfigurationDir, fileName);
            }
            // A missing file returns false without creating anything.
            if (!File.Exists(fileName))
            {
                return false;
            }
            AppConfigRec rec = new AppConfigRec();
            // A load that throws returns false before the record is added.
            try
            {
                rec.AppConfig = AppConfiguration.LoadFromFile<AppConfiguration>(fileName);
                rec.FilePath = fileName;
                this._appConfigList.Add(rec);
                this.SortAppConfigList();
            }
            catch
            {
                return false;
            }
            return true;
        }

        public void SaveAppConfig(string configName)
        {
            // Throws KeyNotFoundException for an unknown name and otherwise writes back to the
            // path the record was loaded from.
            int index = this.GetAppConfigRecIndex(configName);
            AppConfigRec appConfigRec;
            if (index >= 0)
            {
                appConfigRec = this._appConfigList[index];
            }
            else
            {
                throw new KeyNotFoundException(string.Format(@"ConfigName ""{0}"" is not found.", configName));
            }
            appConfigRec.AppConfig.SaveToFile(appConfigRec.FilePath);
        }

        public void SaveAppConfig(Guid configGuid)
        {
            // Same as saving by name, keyed by GUID.
            int index = this.GetAppConfigRecIndex(configGuid);
            AppConfigRec appConfigRec;
            if (index >= 0)
            {
                appConfigRec = this._appConfigList[index];
            }
            else
            {
                throw new KeyNotFoundException(string.Format(@"ConfigGuid ""{0}"" is not found.", configGuid));
            }
            appConfigRec.AppConfig.SaveToFile(appConfigRec.FilePath);
        }

        public void SaveAppConfigByConfigFilePath(string configFilePath)
        {
            // The path must match the stored, completed path.
            int index = this.GetAppConfigRecIndexWithConfigFilePath(configFilePath);
            AppConfigRec appConfigRec;
            if (index >= 0)
            {
                appConfigRec = this._appConfigList[index];
            }
            else
            {
                throw new KeyNotFoundException(string.Format(@"Config file path ""{0}"" is not found.", configFilePath));
            }
            appConfigRec.AppConfig.SaveToFile(appConfigRec.FilePath);
        }

        /// <summary>
        /// Writes every record in current list order; an exception stops the remaining saves.
        /// </summary>
        public void SaveAllAppConfigs()
        {
            foreach (AppConfigRec rec in this._appConfigList)
            {
                rec.AppConfig.SaveToFile(rec.FilePath);
            }
        }

        public void UnloadAppConfig(string configName)
        {
            // Throws KeyNotFoundException when absent; the file on disk is left untouched.
            int index = this.GetAppConfigRecIndex(configName);
            AppConfigRec appConfigRec;
            if (index >= 0)
            {
                appConfigRec = this._appConfigList[index];
            }
            else
            {
                throw new KeyNotFoundException(string.Format(@"ConfigName ""{0}"" is not found.", configName));
            }
            // The record's reference is cleared before removal; RemoveAt keeps the remaining
            // order, so no re-sort follows.
            appConfigRec.AppConfig = null;
            this._appConfigList.RemoveAt(index);
        }

        public void UnloadAppConfig(Guid configGuid)
        {
            int index = this.GetAppConfigRecIndex(configGuid);
            AppConfigRec appConfigRec;
            if (index >= 0)
            {
                appConfigRec = this._appConfigList[index];
            }
            else
            {
                throw new KeyNotFoundException(string.Format(@"ConfigGuid ""{0}"" is not found.", configGuid));
            }
            appConfigRec.AppConfig = null;
            this._appConfigList.RemoveAt(index);
        }

        public void UnloadAppConfigByConfigFilePath(string configFilePath)
        {
            // Same as unloading by name, but matched on the stored file path.
            int index = this.GetAppConfigRecIndexWithConfigFilePath(configFilePath);
            AppConfigRec appConfigRec;
            if (index >= 0)
            {
                appConfigRec = this._appConfigList[index];
            }
            else
            {
                throw new KeyNotFoundException(string.Format(@"Config file path ""{0}"" is not found.", configFilePath));
            }
            appConfigRec.AppConfig = null;
            this._appConfigList.RemoveAt(index);
        }
        #endregion // Operator with AppConfiguration File
    }
}
