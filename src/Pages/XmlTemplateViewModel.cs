using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace LormeRia.Pages
{
    /// <summary>
    /// Root of a template file: its metadata, an optional condition and the groups of entries.
    /// </summary>
    [XmlRoot(ElementName = "root")]
    public class XmlTemplateViewModel
    {
        [XmlElement(ElementName = "metadata")]
        public TemplateMetadata Metadata { get; set; }

        [XmlElement(ElementName = "condition")]
        public Condition Condition { get; set; }

        [XmlElement(ElementName = "group")]
        public ObservableCollection<GroupViewModel> Groups { get; set; }
    }
}
