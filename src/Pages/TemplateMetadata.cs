/*
 * Maps the metadata element of a template file onto properties for XmlSerializer, each property
 * bound to one lowercase element name. The three bool elements must hold xsd boolean text such as
 * true, false, 1 or 0 when present, and a missing element leaves its property at the default, so
 * an absent flag reads as false.
 */
using System.Xml.Serialization;

namespace LormeRia.Pages
{
    /// <summary>
    /// The metadata element of a template; the element names are the ones
    /// Content.TemplateMetaData reads.
    /// </summary>
    public class TemplateMetadata
    {
        [XmlElement(ElementName = "schemaversion")]
        public string SchemaVersion { get; set; }

        [XmlElement(ElementName = "version")]
        public string Version { get; set; }

        [XmlElement(ElementName = "id")]
        public string TemplateId { get; set; }

        [XmlElement(ElementName = "displayname")]
        public string DisplayName { get; set; }

        [XmlElement(ElementName = "description")]
        public string Description { get; set; }

        [XmlElement(ElementName = "category")]
        public string Category { get; set; }

        [XmlElement(ElementName = "author")]
        public string Author { get; set; }

        /// <summary>
        /// Kept as text, so any date format in the file deserializes without error.
        /// </summary>
        [XmlElement(ElementName = "lastupdatedate")]
        public string LastUpdateDate { get; set; }

        [XmlElement(ElementName = "analyzenotsupported")]
        public bool IsAnalyzeNotSupported { get; set; }

        [XmlElement(ElementName = "executenotsupported")]
        public bool IsExecuteNotSupported { get; set; }

        [XmlElement(ElementName = "rollbacknotsupported")]
        public bool IsRollbackNotSupported { get; set; }
    }
}
