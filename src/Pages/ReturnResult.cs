/*
 * Holds the XML-serialized result of a change: an integer result and a details string.
 */
using System.Xml.Serialization;

namespace LormeRia.Pages
{
    [XmlRoot(ElementName = "return")]
    public class ReturnResult
    {
        [XmlElement(ElementName = "result")]
        public int result { get; set; }

        [XmlElement(ElementName = "details")]
        public string details { get; set; }
    }
}
