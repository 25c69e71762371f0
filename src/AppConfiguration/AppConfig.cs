/*
 * Keeps the application's settings in the executable's appSettings section. Each key is read
 * through GetAppSetting, which falls back to a default, and written through UpdateAppSettings,
 * which saves the config file and refreshes the section so the next read sees the new value. Proxy
 * values and the temporary templates folder are read again on every get. The recent templates
 * list, the marketplace list and three of the directory paths are cached in static fields after
 * their first load. Lists are stored as one string joined with '|', and relative directory
 * settings are resolved against the executable's path.
 */
using System;
using System.IO;
using System.Reflection;
using System.Configuration;
using System.Collections.Generic;
using LormeRia.Utilities;
using System.Linq;

namespace LormeRia.AppConfiguration
{
    public static class AppConfig
    {
        /// <summary>
        /// Cached after the first non-empty load; the getter loads it again from the setting
        /// whenever the list is empty.
        /// </summary>
        private static List<string> _recentTemplates = new List<string>();
        private static List<string> _marketplaceUrls = new List<string>();
        /// <summary>
        /// These proxy fields are overwritten on every get from the stored setting, so they only
        /// mirror the last read or write.
        /// </summary>
        private static bool _useCustomProxy;
        private static string _proxyAddress;
        private static string _proxyPort;

        public const string EngineFile = "CtxOptimizerEngine.ps1";
        /// <summary>
        /// Directory of the executing assembly, computed once when the class is first used;
        /// TmpTemplates resolves dot-prefixed settings against it.
        /// </summary>
        public static readonly string AppFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        /// <summary>
        /// These cached paths stay empty until their getter first runs, and an empty value makes
        /// the getter resolve them again from the settings.
        /// </summary>
        private static string _localTemplatesDir;
        private static string _engineDir = null;
        private static string _marketplacesDir;
        private static string _tmpTemplates;

        public static string TplFile { get; set; }

        public static bool UseCustomProxy {
            get {
                // Boolean.Parse accepts only "true" or "false" in any case; other stored text
                // throws FormatException, while a missing key parses the "false" default.
                _useCustomProxy = Boolean.Parse(GetAppSetting("UseCustomProxy", "false"));
                return _useCustomProxy;
            }
            set {
                _useCustomProxy = value;
                UpdateAppSettings("UseCustomProxy", _useCustomProxy.ToString());
            }
        }

        public static string ProxyAddress {
            get {
                _proxyAddress = GetAppSetting("ProxyAddress", "");
                return _proxyAddress;
            }
            set {
                _proxyAddress = value;
                UpdateAppSettings("ProxyAddress", _proxyAddress);
            }
        }

        public static string ProxyPort {
            get {
                _proxyPort = GetAppSetting("ProxyPort", "");
                return _proxyPort;
            }
            set {
                _proxyPort = value;
                UpdateAppSettings("ProxyPort", _proxyPort);
            }
        }

        public static List<string> RecentTemplates
        {
            get
            {
                // Only an empty cache triggers a reload, so a list that was set empty reads the
                // setting again on the next get.
                if (_recentTemplates == null || _recentTemplates.Count == 0)
                {
                    string recentTemplates = GetAppSetting("RecentTemplates", "");

                    if (!String.IsNullOrEmpty(recentTemplates))
                    {
                        // Entries are split on '|' and kept only if the file still exists; for
                        // "a.xml|b.xml" with only a.xml on disk the list becomes [a.xml].
                        List<string> keyList = new List<string>(recentTemplates.Split('|'));

                        foreach (string key in keyList)
                        {
                            if (File.Exists(key))
                            {
                                _recentTemplates.Add(key);
                            }
                        }
                    }
                }

                return _recentTemplates;
            }
            set
            {
                _recentTemplates = value;
                // Persists the whole list joined by '|', the same form the getter splits.
                UpdateAppSettings("RecentTemplates", String.Join("|", _recentTemplates));
            }
        }

        public static List<string> MarketplaceUrls
        {
            get
            {
                if (_marketplaceUrls == null || _marketplaceUrls.Count == 0)
                {
                    // Unlike RecentTemplates, entries are not checked against the disk.
                    _marketplaceUrls = GetMarketplaceUrls();
                }
                return _marketplaceUrls;
            }
            set
            {
                _marketplaceUrls = value;
                UpdateAppSettings("Marketplaces", String.Join("|", _marketplaceUrls));
            }
        }

        #region UpdateAppSettings

        /// <summary>
        /// Returns the default both when the key is missing and when the configuration section
        /// cannot be read.
        /// </summary>
        internal static string GetAppSetting(string key, string defaultValue)
        {
            try
            {
                return ConfigurationManager.AppSettings[key] ?? defaultValue;
            }
            catch (ConfigurationErrorsException)
            {
                return defaultValue;
            }
        }

        internal static void UpdateAppSettings(string key, string value)
        {
            try
            {
                // Writing needs an opened Configuration object, because the AppSettings collection
                // used by GetAppSetting is read-only.
                var configFile = ConfigurationManager.OpenExeConfiguration(System.Reflection.Assembly.GetExecutingAssembly().Location);
                var settings = configFile.AppSettings.Settings;
                // Adds the key when it is absent, otherwise overwrites its value.
                if (settings[key] == null)
                {
                    settings.Add(key, value);
                }
                else
                {
                    settings[key].Value = value;
                }

                configFile.Save(ConfigurationSaveMode.Modified);
                // Without the refresh, ConfigurationManager.AppSettings would keep returning the
                // previously loaded value to GetAppSetting.
                ConfigurationManager.RefreshSection(configFile.AppSettings.SectionInformation.Name);
            }
            catch (ConfigurationErrorsException ex)
            {
                // Configuration errors are logged and not rethrown, so callers cannot tell that
                // the value was not written.
                Tracing.Instance.Logger.TraceException(ex);
            }
        }

        #endregion

        public static string LocalTemplatesDir
        {
            get
            {
                if (String.IsNullOrEmpty(_localTemplatesDir))
                {
                    // Relative paths are joined to the path from StaticMethods.GetExePath; with
                    // the default and an exe path of C:\App\bin this gives
                    // C:\App\bin\..\Templates, since Path.Combine does not collapse the ".."
                    // segment.
                    _localTemplatesDir = GetAppSetting("PredefinedTemplates", @"..\Templates");
                    if (!Path.IsPathRooted(_localTemplatesDir))
                    {
                        _localTemplatesDir = Path.Combine(StaticMethods.GetExePath(Assembly.GetExecutingAssembly()), _localTemplatesDir);
                    }
                    Tracing.Instance.Logger.TraceVerbose("Local Templates Directory: " + _localTemplatesDir);
                }

                return _localTemplatesDir;
            }
            set
            {
                if (Directory.Exists(value))
                {
                    _localTemplatesDir = value;
                }
                // The setting is written even when value is not an existing directory; in that
                // case the current cached path is written back.
                UpdateAppSettings("PredefinedTemplates", _localTemplatesDir);
            }
        }

        public static string EngineDir
        {
            get
            {
                if (String.IsNullOrEmpty(_engineDir))
                {
                    // A stored "." stands for the executable's path itself, other relative values
                    // are joined to it, and rooted values are used as given.
                    _engineDir = GetAppSetting("EnginePath", ".");

                    var defaultDir = StaticMethods.GetExePath(Assembly.GetExecutingAssembly());
                    if (_engineDir == ".")
                    {
                        _engineDir = defaultDir;
                    }
                    else if (!Path.IsPathRooted(_engineDir))
                    {
                        _engineDir = Path.Combine(defaultDir, _engineDir);
                    }
                }

                return _engineDir;
            }
            set
            {
                // A directory that does not exist is ignored entirely, leaving both the cache and
                // the setting untouched.
                if (Directory.Exists(value))
                {
                    _engineDir = value;
                    UpdateAppSettings("EnginePath", _engineDir);
                }
            }
        }

        public static string MarketplacesDir
        {
            get
            {
                if (String.IsNullOrEmpty(_marketplacesDir))
                {
                    _marketplacesDir = GetAppSetting("MarketplaceDirectory", @"..\Marketplace");
                    if (!Path.IsPathRooted(_marketplacesDir))
                    {
                        _marketplacesDir = Path.Combine(StaticMethods.GetExePath(Assembly.GetExecutingAssembly()), _marketplacesDir);
                    }
                    Tracing.Instance.Logger.TraceVerbose("Marketplace Directory: " + _marketplacesDir);
                }

                return _marketplacesDir;
            }
            set
            {
                if (Directory.Exists(value))
                {
                    _marketplacesDir = value;
                }
                // As with LocalTemplatesDir, the setting is saved even when value is rejected,
                // storing the current cached path.
                UpdateAppSettings("MarketplaceDirectory", _marketplacesDir);
            }
        }

        public static string TmpTemplates
        {
            get
            {
                // Only values starting with "." are resolved, so ".\CTXOE.tmp" becomes the full
                // path of CTXOE.tmp inside AppFolder, while the default "CTXOE.tmp" is returned
                // unchanged.
                var tmpTemplates = GetAppSetting("TmpTemplatesFolder", "CTXOE.tmp");
                if (tmpTemplates.StartsWith("."))
                {
                    tmpTemplates = Path.GetFullPath(Path.Combine(AppFolder, tmpTemplates));
                }

                return tmpTemplates;
            }
            set
            {
                _tmpTemplates = value;
                UpdateAppSettings("TmpTemplatesFolder", _tmpTemplates);
            }
        }

        public static string GetDefaultMarketplaceURL()
        {
            // Reads the stored setting rather than the MarketplaceUrls cache, returning the first
            // entry or "" when none is stored.
            var marketplaceURLs = GetMarketplaceUrls();
            if (marketplaceURLs != null && marketplaceURLs.Count > 0)
            {
                return marketplaceURLs.ElementAt(0);
            }
            else
            {
                return "";
            }
        }

        public static List<string> GetMarketplaceUrls()
        {
            var marketplaceUrls = GetAppSetting("Marketplaces", "");
            if (!String.IsNullOrEmpty(marketplaceUrls))
            {
                // Splitting a non-empty string yields at least one element, so a non-empty setting
                // returns its split list; each call builds a new list.
                var marketplaceUrlList = new List<string>(marketplaceUrls.Split('|'));
                if (marketplaceUrlList != null && marketplaceUrlList.Count > 0)
                {
                    return marketplaceUrlList;
                }
            }
            return new List<string>();
        }

        public static void AddMarketplaceFile(string file)
        {
            // Adds the full path to the cached list, then assigns a de-duplicated copy so the
            // setter persists it; adding an existing path A gives [A, A], which Distinct reduces
            // to [A], keeping first-seen order.
            MarketplaceUrls.Add(System.IO.Path.GetFullPath(file));
            MarketplaceUrls = new List<string>(MarketplaceUrls.Distinct());
        }

        public static void AddMarketplaceUrl(string url)
        {
            // Follows the same add, de-duplicate and save sequence as AddMarketplaceFile, but
            // stores the URL exactly as passed.
            MarketplaceUrls.Add(url);
            MarketplaceUrls = new List<string>(MarketplaceUrls.Distinct());
        }

        public static void RemoveMarketplaceFile(string file)
        {
            // The exact string is tried first, then its full-path form, so a relative path also
            // removes an entry stored by AddMarketplaceFile; List.Remove drops only the first
            // match.
            if (MarketplaceUrls.Contains(file))
            {
                MarketplaceUrls.Remove(file);
                MarketplaceUrls = MarketplaceUrls; //Update concatenated string
            }
            else if (MarketplaceUrls.Contains(System.IO.Path.GetFullPath(file)))
            {
                MarketplaceUrls.Remove(System.IO.Path.GetFullPath(file));
                MarketplaceUrls = MarketplaceUrls; //Update concatenated string
            }
        }
    }
}
