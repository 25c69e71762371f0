/*
 * Holds, in order, the metadata for the template files named in the recent-templates setting. Each
 * entry is taken from the LocalTemplates cache when that cache has the path, and read from the
 * file otherwise, so building the list first makes LocalTemplates scan its directory. Adding or
 * removing an entry writes the full list of paths back to AppConfig.RecentTemplates in list order.
 * Reload rebuilds the list from the setting.
 */
using System.Collections.Generic;
using System.Linq;
using LormeRia.AppConfiguration;
using LormeRia.Content;
using System;
using System.IO;

namespace LormeRia.Models
{
    public class RecentOptimizerTemplates
    {
        private static readonly RecentOptimizerTemplates instance;

        static RecentOptimizerTemplates()
        {
            instance = new RecentOptimizerTemplates();
        }

        /// <summary>
        /// Order follows the setting, and AddTemplate appends new entries at the end.
        /// </summary>
        List<TemplateMetaData> _recentTemplatesMetaData = new List<TemplateMetaData>();

        RecentOptimizerTemplates()
        {
            ReadRecentTemplatesConfiguration();
        }
        public static RecentOptimizerTemplates Instance
        {
            get
            {
                return instance;
            }
        }

        private void ReadRecentTemplatesConfiguration()
        {
            foreach (string templateFile in AppConfig.RecentTemplates)
            {
                // Empty or missing paths are skipped here but stay in the setting until an add or
                // remove rewrites it from this list.
                if (!string.IsNullOrEmpty(templateFile) && File.Exists(templateFile))
                {
                    // Reusing the cached metadata avoids parsing a file that LocalTemplates
                    // already read.
                    var templateMetaData = LocalTemplates.Instance.GetTemplateMetaData(templateFile);
                    if (templateMetaData == null)
                    {
                        templateMetaData = TemplateMetaData.ReadTemplateFile(templateFile);
                    }
                    _recentTemplatesMetaData.Add(templateMetaData);
                }

            }
        }

        public void Reload()
        {
            _recentTemplatesMetaData.Clear();
            ReadRecentTemplatesConfiguration();
        }

        public IEnumerable<string> GetDisplayNames()
        {
            return _recentTemplatesMetaData.Select(x => x.DisplayName);
        }

        public IEnumerable<string> GetFiles()
        {
            return _recentTemplatesMetaData.Select(x => x.TemplateFilePath);
        }

        public string GetTemplateFilePath(string displayName)
        {
            if (string.IsNullOrEmpty(displayName))
            {
                throw new ArgumentNullException("displayName");
            }

            // An unknown name gives a null path, which ends in FileNotFoundException below.
            string templateFilePath = _recentTemplatesMetaData.FirstOrDefault(x => string.Compare(x.DisplayName, displayName, true) == 0)?.TemplateFilePath;
            if (File.Exists(templateFilePath))
            {
                return templateFilePath;
            }
            // Example: a recent file deleted after loading is dropped from the list and the
            // setting, then the exception still reaches the caller.
            RemoveTemplate(displayName);
            throw new FileNotFoundException(string.Format("Template file with path {0} not found", templateFilePath));
        }

        public void RemoveTemplate(string displayName)
        {
            // The viewer and the builder pass the file's full path after a failed load.
            var itemToRemove = _recentTemplatesMetaData.FirstOrDefault(x => string.Compare(x.DisplayName, displayName, true) == 0
                || string.Compare(x.TemplateFilePath, displayName, true) == 0);
            // The setting is rewritten only when an entry was actually removed; the match is on
            // display name or full path, ignoring case.
            if (_recentTemplatesMetaData.Remove(itemToRemove))
            {
                AppConfig.RecentTemplates = _recentTemplatesMetaData.Select(x => x.TemplateFilePath)?.ToList();
            }
        }

        public void AddTemplate(string templatePath)
        {
            // A path already in the list, compared without case, is not added again and the
            // setting is left unchanged.
            if (_recentTemplatesMetaData.Find(x => string.Compare(x.TemplateFilePath, templatePath, true) == 0) == null)
            {
                var template = LocalTemplates.Instance.GetTemplateMetaData(templatePath);

                if (template == null)
                {
                    template = TemplateMetaData.ReadTemplateFile(templatePath);
                }
                _recentTemplatesMetaData.Add(template);
                AppConfig.RecentTemplates = _recentTemplatesMetaData.Select(x => x.TemplateFilePath)?.ToList();
            }
        }

    }
}
