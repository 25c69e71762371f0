/*
 * Keeps one shared cache of template metadata read from the XML files at the top level of the
 * local templates directory, keyed by template id. The first scan runs when the type is first
 * used, and the getters that take a refresh flag clear the cache and scan again when passed true.
 * Files whose id is already taken are left out of the cache and listed separately with a reported
 * flag, which the two duplicate getters read and set. The lookups by display name or path search
 * the cached values.
 */
using LormeRia.AppConfiguration;
using LormeRia.Content;
using LormeRia.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace LormeRia.Models
{
    public class LocalTemplates
    {
        private static readonly LocalTemplates instance;

        /// <summary>
        /// Runs once at type initialization, so the directory scan happens on first access to
        /// Instance.
        /// </summary>
        static LocalTemplates()
        {
            instance = new LocalTemplates();
        }

        /// <summary>
        /// Key is the template id; when two files share an id, the one read first is kept.
        /// </summary>
        private Dictionary<string, TemplateMetaData> _localTemplatesMetaData = new Dictionary<string, TemplateMetaData>();
        /// <summary>
        /// Key is the path of a file whose id was already taken; the value is false until a
        /// duplicate getter has reported it.
        /// </summary>
        private Dictionary<string, bool> _duplicateIdTemplates = new Dictionary<string, bool>();

        private LocalTemplates()
        {
            ReadLocalTemplatesConfiguration();
        }

        public static LocalTemplates Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Setting false does nothing, while true clears both dictionaries before rescanning, so
        /// every duplicate found again starts unreported.
        /// </summary>
        private bool RefreshConfiguration
        {
            set
            {
                if (true == value)
                {
                    _localTemplatesMetaData.Clear();
                    _duplicateIdTemplates.Clear();
                    ReadLocalTemplatesConfiguration();
                }
            }
        }

        private void ReadLocalTemplatesConfiguration()
        {
            try
            {
                // Only *.xml files directly in the directory are read; subfolders are not
                // searched.
                string[] templateFiles = Directory.GetFiles(AppConfig.LocalTemplatesDir, "*.xml", SearchOption.TopDirectoryOnly);
                foreach (string templateFile in templateFiles)
                {
                    //Ignore if this file is already present in metadata dictionary
                    if (null == _localTemplatesMetaData.Values.FirstOrDefault(x => x.TemplateFilePath == templateFile))
                    {
                        TemplateMetaData templateMetaData = TemplateMetaData.ReadTemplateFile(templateFile);
                        // Example: a.xml and b.xml both have id "X" and a.xml is read first; a.xml
                        // is cached under "X" and b.xml is recorded as an unreported duplicate.
                        if (_localTemplatesMetaData.ContainsKey(templateMetaData.Id))
                        {
                            // duplicate template id found

                            if (_duplicateIdTemplates.ContainsKey(templateFile) == false)
                            {
                                 _duplicateIdTemplates.Add(templateFile, false);
                            }
                            // Skipping keeps the earlier file as the cached entry for this id.
                            continue;
                        }
                        else
                        {
                            // Removes any duplicate entry left for this file once its id has been
                            // accepted.
                            _duplicateIdTemplates.Remove(templateMetaData.TemplateFilePath);
                        }

                        // adding a template to metadata dictionary
                        _localTemplatesMetaData[templateMetaData.Id] = templateMetaData;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the whole scan, so files read before it stay cached and later
                // files are not read.
                Tracing.Instance.Logger.TraceException(ex, "Error reading templates from local templates directory: {0}", AppConfig.LocalTemplatesDir);
                StaticMethods.ShowMessageBox(string.Format("Error reading templates from local templates directory: {0}, Exception: {1}", AppConfig.LocalTemplatesDir, ex.Message), StaticMethods.MessageTypeEnum.ERROR);
            }
        }

        public List<TemplateMetaData> GetMetaDataList(bool refreshList = false)
        {
            RefreshConfiguration = refreshList;
            // Returns a new list, so later refreshes do not change it.
            return _localTemplatesMetaData.Values.ToList();
        }

        public Dictionary<string, TemplateMetaData> GetMetaDataDictionary(bool refreshDictionary = false)
        {
            RefreshConfiguration = refreshDictionary;
            // Returns the cached dictionary itself, not a copy, so it reflects later refreshes.
            return _localTemplatesMetaData;
        }

        public IEnumerable<string> GetDisplayNames(bool refresh = false)
        {
            RefreshConfiguration = refresh;
            // The Select is deferred and reads the dictionary only when enumerated.
            return _localTemplatesMetaData.Select(x => x.Value.DisplayName);
        }

        public List<string> GetUniqueCategoryList()
        {
            List<string> categories = new List<string>();
            // Never refreshes; categories come back in the order they first appear.
            foreach (TemplateMetaData template in GetMetaDataList())
            {
                if (false == categories.Contains(template.Category))
                {
                    categories.Add(template.Category);
                }
            }
            return categories;
        }

        public List<string> GetDisplayNamesByCategoryList(string category)
        {
            List<string> displayNames = new List<string>();
            foreach (TemplateMetaData template in GetMetaDataList())
            {
                // string.Equals is ordinal and case-sensitive here, unlike the case-insensitive
                // display-name lookup.
                if (string.Equals(template.Category, category))
                {
                    displayNames.Add(template.DisplayName);
                }
            }
            return displayNames;
        }

        public IEnumerable<string> GetFiles(bool refresh = false)
        {
            RefreshConfiguration = refresh;
            return _localTemplatesMetaData.Select(x => x.Value.TemplateFilePath);
        }

        public string GetTemplateFilePath(string displayName)
        {
            if (string.IsNullOrEmpty(displayName))
            {
                throw new ArgumentNullException("displayName");
            }

            // Name match ignores case. If no template has this name, the path is null and
            // FileNotFoundException is thrown.
            string templateFilePath = _localTemplatesMetaData.Values.FirstOrDefault(x => string.Compare(x.DisplayName, displayName, true) == 0)?.TemplateFilePath;
            // The disk is checked again, so a cached template whose file was deleted since the
            // scan also ends in FileNotFoundException.
            if (File.Exists(templateFilePath))
            {
                return templateFilePath;
            }
            throw new FileNotFoundException(string.Format("Template file with path {0} not found", templateFilePath));
        }

        public TemplateMetaData GetTemplateMetaData(string templateFilePath)
        {
            if (string.IsNullOrEmpty(templateFilePath))
            {
                throw new ArgumentNullException("templateFilePath");
            }
            // Returns null when no cached template has this path, compared without case;
            // RecentOptimizerTemplates then reads the file itself.
            return _localTemplatesMetaData.Values.FirstOrDefault(x => string.Compare(x.TemplateFilePath, templateFilePath, true) == 0);
        }

        public List<string> GetAllDuplicateIdTemplates(bool markAsProcessed = true)
        {
            if (markAsProcessed)
            {
                // The keys are copied first so the dictionary is not written while its own key
                // collection is being enumerated.
                foreach (var key in _duplicateIdTemplates.Keys.ToList())
                {
                    _duplicateIdTemplates[key] = true; // mark all templates as processed
                }
            }
            return _duplicateIdTemplates.Keys.ToList();
        }

        public List<string> GetNotProcessedDuplicateIdTemplates(bool markAsProcessed = true)
        {
            // ToList takes the unreported keys before any are marked, so marking them does not
            // change the returned list.
            var notProcessed = _duplicateIdTemplates.Where(x => false == x.Value).Select(x => x.Key).ToList();
            if (markAsProcessed)
            {
                foreach (var key in notProcessed)
                {
                    _duplicateIdTemplates[key] = true; // mark not processed templates as processed
                }
            }
            return notProcessed;
        }
    }
}
