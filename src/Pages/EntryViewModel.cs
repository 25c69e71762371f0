using System.Linq;
using System.Xml.Serialization;
using LormeRia.Utilities;

namespace LormeRia.Pages
{
    /// <summary>
    /// The class defines the presentation logic for an Entry.
    /// </summary>
    [XmlRoot(ElementName = "entry")]
    public class EntryViewModel : PropertyChangedNotifier
    {
        private string _name;
        private string _description;
        private string _descriptionheader;
        private string _execute;
        private bool _checked;
        private Condition _entrycondition;
        private History _history;
        /// <summary>
        /// Store the original value of the Execute property for comparison
        /// </summary>
        [XmlIgnore]
        public string OriginalExecute { get; set; }

        /// <summary>
        /// Hold whether Execute has changed from its default value.
        /// </summary>
        [XmlIgnore]
        public bool DefaultChanged
        {
            get
            {
                // Plain string comparison, so an entry with both values null counts as unchanged.
                return Execute != OriginalExecute;
            }
        }

        #region template attributes

        /// <summary>
        /// Gets or sets the name of the entry.
        /// </summary>
        [XmlElement(ElementName = "name")]
        public string Name { 
            get { 
                return _name; 
            }
            set 
            { 
                _name = value; 
                RaisePropertyChanged("Name"); 
            }
        }

        /// <summary>
        /// Gets or sets the description of the entry.
        /// </summary>
        [XmlElement(ElementName = "description")]
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
                // Throws if the description is null, so a template entry without a description
                // fails to load.
                DescriptionHeader = _description.Substring(0, Constants.FirstLineIndex(value, 70));
                RaisePropertyChanged("Description");
            }
        }

        /// <summary>
        /// Gets or sets the description header of the entry, which is the first line of
        /// the full description.
        /// </summary>
        [XmlIgnore]
        public string DescriptionHeader
        {
            get
            {
                return _descriptionheader;
            }
            set
            {
                _descriptionheader = value;
                RaisePropertyChanged("DescriptionHeader");
            }
        }

        /// <summary>
        /// Gets or sets the value whether the entry is checked(selected) to be applied.
        /// </summary>
        [XmlIgnore]
        public bool Checked 
        {
            get
            {
                return _checked;
            }
            set
            {
                _checked = value;
                RaisePropertyChanged("Checked");
                // Every toggle is broadcast so listeners can recount selections.
                Messenger.Instance.Send("TemplateBuilderEntryChanged", "");
            }
        }

        /// <summary>
        /// Gets or sets the desired value of the entry to its optimized state.
        /// </summary>
        [XmlElement(ElementName = "execute")]
        public string Execute
        {
            get
            {
                return _execute;
            }
            set
            {
                // The first assignment, made while loading from XML, only stores the value and is
                // not counted as a modification.
                if (_execute != null && _execute != value)
                {
                    bool wasOriginal = _execute == OriginalExecute;
                    _execute = value;
                    
                    // Update count of modifications:
                    if (wasOriginal)
                    {
                        // The shared counter goes up when moving away from the original and down
                        // when moving back to it. Edits that stay away from the original leave it
                        // as it is, so the count is of changed entries.
                        Constants.TplModifications++;
                    }
                    else if (value == OriginalExecute)
                    {
                        Constants.TplModifications--;
                    }
                    
                    // Update UI
                    RaisePropertyChanged("Execute");
                    RaisePropertyChanged("DefaultChanged");
                    RaisePropertyChanged("TotalEntriesModified");
                }
                else
                {
                    _execute = value;
                }
                // Sent on every assignment, including the first load.
                Messenger.Instance.Send("EntryChanged", "");
            }
        }

        /// <summary>
        /// The action that defines the retrieval of value and run command to achieve desired result.
        /// </summary>
        [XmlElement(ElementName = "action")]
        public Action Action { get; set; }

        /// <summary>
        /// The condition that defines whether an optimisation is applicable.
        /// </summary>
        [XmlElement(ElementName = "condition")]
        public Condition EntryCondition
        {
            get
            {
                return _entrycondition;
            }
            set
            {
                _entrycondition = value;
                RaisePropertyChanged("EntryCondition");
            }
        }

        /// <summary>
        /// Gets or sets the history of the entry, the actual change that took place during
        /// the execution of Execute action.
        /// </summary>
        [XmlIgnore]
        public History History
        {
            get
            {
                return _history;
            }
            set
            {
                if (_history != value)
                {
                    _history = value;
                    RaisePropertyChanged("History");
                }
            }
        }

        #endregion

    }
}
