/*
 * Reads the metadata element of a template XML file into a plain object, checking the path first
 * and recording where the file came from. ReadTemplateFile loads the document and passes its
 * metadata child to ReadMetaData, which maps each child element by name and leaves missing ones
 * null.
 */
using System;
using System.IO;
using System.Xml.Linq;
using LormeRia.Utilities;

namespace LormeRia.Content
{
    public class TemplateMetaData
    {
        public string SchemaVersion { get; set; }
        public string TemplateVersion { get; set; } = "1.0";
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public string Author { get; set; }
        public DateTime? LastUpdateDate { get; set; }
        public string TemplateFilePath { get; set; }

        public TemplateMetaData() { }

        public static TemplateMetaData ReadTemplateFile(string templateFilePath)
        {
            if (string.IsNullOrEmpty(templateFilePath))
            {
                // Null and empty paths both raise this, with the parameter name given as
                // "templateFile".
                throw new ArgumentNullException("templateFile");
            }
            else if (!File.Exists(templateFilePath))
            {
                throw new FileNotFoundException("Template file not found", templateFilePath);
            }

            var doc = XElement.Load(templateFilePath);
            // A file without a metadata element reaches ReadMetaData with null and throws
            // ArgumentNullException there.
            var metadata = ReadMetaData(doc?.Element("metadata"));
            metadata.TemplateFilePath = templateFilePath;
            return metadata;
        }

        public static TemplateMetaData ReadMetaData(XElement metadata)
        {
            if (metadata == null)
            {
                throw new ArgumentNullException("metadata");
            }

            // The initializer runs after TemplateVersion's "1.0" default, so a missing version
            // element leaves it null; a missing id falls back to the display name, so a lone
            // <displayname>Foo</displayname> gives Id "Foo".
            var result = new TemplateMetaData
            {
                SchemaVersion = metadata.Element("schemaversion")?.Value,
                TemplateVersion = metadata.Element("version")?.Value,
                Id = metadata.Element("id")?.Value ?? metadata.Element("displayname")?.Value,
                DisplayName = metadata.Element("displayname")?.Value,
                Description = metadata.Element("description")?.Value,
                Category = metadata.Element("category")?.Value,
                Author = metadata.Element("author")?.Value,
                LastUpdateDate = DateTimeUtils.Parse(metadata.Element("lastupdatedate")?.Value),
            };

            return result;
        }
    }
}
