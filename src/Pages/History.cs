/*
 * Holds an XML-serialized record of an entry's change: an integer systemchanged, start and end
 * times kept as strings, and a nested return result.
 */
using System.Xml.Serialization;

namespace LormeRia.Pages
{
    [XmlRoot(ElementName = "history")]
    public class History
    {

        [XmlElement(ElementName = "systemchanged")]
        public int systemchanged { get; set; }

        [XmlElement(ElementName = "starttime")]
        public string starttime { get; set; }

        [XmlElement(ElementName = "endtime")]
        public string endtime { get; set; }

        [XmlElement(ElementName = "return")]
        public ReturnResult returnResult { get; set; }

    }
}
