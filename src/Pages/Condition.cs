/*
 * Holds an XML-serialized condition: a code string and the message used when the condition fails.
 */
using System.Xml.Serialization;
using LormeRia.Utilities;

namespace LormeRia.Pages
{
    [XmlRoot(ElementName = "condition")]
    public class Condition : PropertyChangedNotifier
    {
        #region ViewModel

        [XmlElement(ElementName = "conditioncode")]
        public string ConditionCode { get; set; }

        [XmlElement(ElementName = "conditionfailedmessage")]
        public string ConditionFailedMessage { get; set; }

        #endregion     

    }  
}
