using System.Linq;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Data;
using System.ComponentModel;
using System.Collections.Specialized;
using LormeRia.Content;
using LormeRia.Utilities;
using LormeRia.Pages;

namespace LormeRia.Pages
{
    /// <summary>
    /// The group view model is the data context defining the presentation logic
    /// of a group.
    /// </summary>
    [XmlRoot(ElementName = "group")]
    public class GroupViewModel : PropertyChangedNotifier
    {
        #region local variables

        private int _modifiedEntries = 0;
        private bool _defaultChanged;
        private string _groupid;
        private string _groupname;
        private string _groupdesc;
        private Condition _groupcondition;
        private ObservableCollection<EntryViewModel> _entry;
        private int _selectedEntries;
        private double _selectedEntriesPercent;
        private int _checkCount;
        private string _filterString;
        

        #endregion

        /// <summary>
        /// Gets or sets the amount of entries modified(Executed) in this group.
        /// </summary>
        [XmlIgnore]
        public int ModifiedEntries
        {
            get
            {
                return _modifiedEntries;
            }
            set
            {
                _modifiedEntries = value;
                RaisePropertyChanged("ModifiedEntries");
            }
        }

        /// <summary>
        /// Hold whether entries in the group have changed from their default.
        /// </summary>
        [XmlIgnore]
        public bool DefaultChanged
        {
            get
            {
                return _defaultChanged;
            }
            set
            {
                _defaultChanged = value;
                RaisePropertyChanged("DefaultChanged");
            }
        }

        /// <summary>
        /// Gets or sets the guid of the group
        /// </summary>
        [XmlElement(ElementName = "id")]
        public string GroupId
        {
            get
            {
                return _groupid;
            }
            set
            {
                _groupid = value;
                RaisePropertyChanged("GroupId");
            }
        }

        /// <summary>
        /// Gets or sets the name of the group
        /// </summary>
        [XmlElement(ElementName = "displayname")]
        public string GroupName
        {
            get
            {
                return _groupname;
            }
            set
            {
                _groupname = value;
                RaisePropertyChanged("GroupName");
            }
        }

        /// <summary>
        /// Gets or sets the description of the group
        /// </summary>
        [XmlElement(ElementName = "description")]
        public string GroupDescription
        {
            get
            {
                return _groupdesc;
            }
            set
            {
                _groupdesc = value;
                RaisePropertyChanged("GroupDescription");
            }
        }

        /// <summary>
        /// Gets or sets the condition of the group
        /// </summary>
        [XmlElement(ElementName = "condition")]
        public Condition GroupCondition 
        {
            get
            {
                return _groupcondition;
            }
            set
            {
                _groupcondition = value;
                RaisePropertyChanged("GroupCondition");
            }
        }

        /// <summary>
        /// Gets or sets the entries of the group.
        /// </summary>
        [XmlElement(ElementName = "entry")]
        public ObservableCollection<EntryViewModel> Entry
        {
            get
            {
                return _entry;
            }
            set
            {
                _entry = value;
                // Assigning a new collection subscribes to it without unsubscribing from the
                // previous one.
                _entry.CollectionChanged += entries_CollectionChanged;
                RaisePropertyChanged("Entry");

                // The filter is applied to the default view, so every binding to this collection
                // sees the same filter.
                EntriesCollectionView = CollectionViewSource.GetDefaultView(_entry);
            }
        }

        /// <summary>
        /// Gets the entries count of the entire group.
        /// </summary>
        [XmlIgnore]
        public int EntriesCount
        {
            get
            {
                return Entry.Count;
            }
        }

        /// <summary>
        /// Gets or sets the count of entries selected.
        /// </summary>
        [XmlIgnore]
        public int SelectedEntries
        {
            get
            {
                return _selectedEntries;
            }
            set
            {
                _selectedEntries = value;

                // Update SelectedEntriesPercent
                if (Entry.Count > 0)
                {
                    // The integer division truncates before the final division by 6d, so the
                    // result is a whole number of sixths. For example, 5 of 12 selected gives
                    // 30/12 = 2, and 2/6 ≈ 0.33 rather than 0.42.
                    SelectedEntriesPercent = _selectedEntries * 6 / Entry.Count / 6d;
                }
                else
                {
                    SelectedEntriesPercent = 0;
                }
                RaisePropertyChanged("SelectedEntries");
            }
        }

        /// <summary>
        /// Gets or sets the percentage of entries selected. Used for ProgressBar.
        /// </summary>
        [XmlIgnore]
        public double SelectedEntriesPercent
        {
            get
            {
                return _selectedEntriesPercent;
            }
            set
            {
                _selectedEntriesPercent = value;
                RaisePropertyChanged("SelectedEntriesPercent");
            }
        }

        /// <summary>
        /// Gets or sets the amount of number of entries checked.
        /// </summary>
        [XmlIgnore]
        public int CheckCount
        {
            get
            {
                return _checkCount;
            }
            set
            {
                _checkCount = value;
                RaisePropertyChanged("CheckCount");
            }
        }

        /// <summary>
        /// Gets or sets the Filter string to store Filter Message
        /// </summary>
        [XmlIgnore]
        public string FilterString
        {
            get
            {
                return _filterString;
            }
            set
            {
                _filterString = value;
                RaisePropertyChanged("FilterString");
                // Each set replaces the filter predicate, which captures the new value. A null
                // value or an entry with a null Name throws while filtering, and an empty string
                // matches every entry.
                EntriesCollectionView.Filter = o =>
                {
                    EntryViewModel e = o as EntryViewModel;
                    return (e != null && e.Name.ToLower().Contains(value.ToLower()));
                };
            }
        }

        /// <summary>
        /// Gets the collection view used to filter the entries.
        /// </summary>
        [XmlIgnore]
        public ICollectionView EntriesCollectionView { get; private set; }

        #region help methods

        /// <summary>
        /// Updates group's entries count after any entry is added(non-imported) or removed.
        /// </summary>
        private void entries_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any add or remove changes the count; HasCondition is re-raised on every change,
            // including moves and resets.
            if (e.NewItems != null || e.OldItems != null)
            {
                RaisePropertyChanged("EntriesCount");
            }
            RaisePropertyChanged("HasCondition");
        }

        [XmlIgnore]
        public bool HasCondition
        {
            get
            {
                // Scans the entries on every read; it is true if at least one entry carries a
                // condition.
                return Entry.Any(o => o.EntryCondition!=null);
            }
        }


        /// <summary>
        /// Gets the command to edit the group condition
        /// </summary>
        public RelayCommand EditGroupConditionCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        var conditionBox = new CreateConditionWindow(GroupCondition) { Owner = Application.Current.MainWindow };
                        bool? result = conditionBox.ShowDialog();
                        if (result.HasValue && result.Value)
                        {
                            // A blank condition code means the condition is removed rather than
                            // saved as empty.
                            if (string.IsNullOrWhiteSpace(conditionBox.ConditionPowershellTextBox.Text))
                            {
                                // Empty condition code, remove the condition by setting it to null.
                                GroupCondition = null;
                            }
                            else
                            {
                                // An existing condition object is edited in place, so references
                                // held elsewhere see the new text.
                                if (GroupCondition == null)
                                {
                                    GroupCondition = new Condition();
                                }
                                GroupCondition.ConditionCode = conditionBox.ConditionPowershellTextBox.Text.Trim();
                                // A blank failure message is stored as null so it is left out of
                                // the XML.
                                GroupCondition.ConditionFailedMessage = string.IsNullOrWhiteSpace(conditionBox.ConditionFailedMessageTextBox.Text) ? null : conditionBox.ConditionFailedMessageTextBox.Text.Trim();
                            }
                        }
                    }
                    ,true);
            }
        }

        #endregion
    }  
}
