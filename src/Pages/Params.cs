/*
 * Holds one XML-serialized parameter set: name, path, value, state, key and value type. Value and
 * IsDeleteValueCheck keep each other in step through Constants.RegistryResetVal.
 */
using System;
using System.Xml.Serialization;
using LormeRia.Utilities;
using System.Windows.Input;
using System.Windows;

namespace LormeRia.Pages
{
    public class Params : PropertyChangedNotifier
    {
        private string _value;
        private bool _isDeleteValueCheck;

        [XmlElement(ElementName = "name")]
        public string Name { get; set; }

        [XmlElement(ElementName = "path")]
        public string Path { get; set; }

        [XmlElement(ElementName = "value")]
        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
                // Assigning the reset value turns the delete flag on. Assigning any other value
                // leaves the flag as it was.
                if (value != null && value.Equals(Constants.RegistryResetVal))
                {
                    IsDeleteValueCheck = true;
                }
                RaisePropertyChanged("Value");
            }
        }

        [XmlElement(ElementName = "state")]
        public string State { get; set; }

        [XmlElement(ElementName = "key")]
        public string Key { get; set; }

        [XmlElement(ElementName = "valuetype")]
        public string Valuetype { get; set; }

        [XmlIgnore]
        public bool IsDeleteValueCheck
        {
            get
            {
                return _isDeleteValueCheck;
            }
            set
            {
                _isDeleteValueCheck = value;
                if (value)
                {
                    // This guard stops the two setters from calling each other without end: the
                    // Value setter sets the flag again, finds Value already equal to the reset
                    // value and stops.
                    if (Value == null || !Value.Equals(Constants.RegistryResetVal))
                    {
                        Value = Constants.RegistryResetVal;
                    }
                }
                else
                {
                    // Clearing the flag also clears Value to an empty string, even if Value held
                    // something other than the reset value.
                    Value = "";
                }
                RaisePropertyChanged("IsDeleteValueCheck");
            }
        }   
    }
}
