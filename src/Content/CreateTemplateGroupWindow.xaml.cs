/*
 * Collects the display name, unique name and description of a template group, for a new group or
 * an existing one, plus an optional condition. The view model snapshots the lower-cased, trimmed
 * names and IDs of the groups in TemplateBuilderPageViewModel.Instance and marks each field
 * invalid when it is blank or already taken. The condition lives on the window and is changed
 * through a modal CreateConditionWindow. Done packs the text boxes and that condition into a new
 * GroupViewModel and closes with a true result.
 */
namespace LormeRia.Content
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using LormeRia.Pages;

    /// <summary>
    /// Interaction logic for CreateTemplateGroupWindow.xaml
    /// </summary>
    public partial class CreateTemplateGroupWindow : Window
    {
        /// <summary>
        /// Set only by DoneButton_Click, so it stays null if the dialog is closed any other way.
        /// </summary>
        public GroupViewModel GroupViewModel { get; set; }
        /// <summary>
        /// Null means no condition. The editing constructor starts it as a copy, so the caller's
        /// object is never changed here.
        /// </summary>
        public Pages.Condition ConditionObject { get; set; }

        public CreateTemplateGroupWindow()
        {
            this.InitializeComponent();
            this.DataContext = new CreateTemplateGroupWindowViewModel();
        }

        /// <summary>
        /// For editing: the view model leaves the selected group's name and ID out of the duplicate
        /// checks, so SelectedGroup must be set and should be the group passed in.
        /// </summary>
        public CreateTemplateGroupWindow(string groupDisplayName, string groupUniqueName, string groupDescription, Pages.Condition condition)
        {
            this.InitializeComponent();
            var dataContext = new CreateTemplateGroupWindowViewModel(true)
            {
                DisplayName = groupDisplayName,
                UniqueName = groupUniqueName,
                Description = groupDescription,
            };
            if (condition != null)
            {
                this.ConditionObject = new Pages.Condition();
                this.ConditionObject.ConditionCode = condition.ConditionCode;
                this.ConditionObject.ConditionFailedMessage = condition.ConditionFailedMessage;
            }
            else
            {
                this.ConditionObject = null;
            }
            this.DataContext = dataContext;
        }

        private void DoneButton_Click(object sender, RoutedEventArgs e)
        {
            // Text box values are taken untrimmed, and the group starts with an empty entry
            // collection and nothing selected.
            this.GroupViewModel = new GroupViewModel()
            {
                GroupName = this.DisplayNameTextBox.Text,
                GroupId = this.UniqueNameTextBox.Text,
                GroupDescription = this.DescriptionTextBox.Text,
                Entry = new System.Collections.ObjectModel.ObservableCollection<EntryViewModel>(),
                SelectedEntries = 0,
                GroupCondition = this.ConditionObject
            };
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Only a true result changes anything: blank code clears the condition; otherwise the code
        /// is trimmed and stored, and a blank failure message becomes null.
        /// </summary>
        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            var createConditionWindow = new CreateConditionWindow(this.ConditionObject);
            createConditionWindow.Owner = Application.Current.MainWindow;
            var uiResult = createConditionWindow.ShowDialog();

            if (uiResult.HasValue)
            {
                if (uiResult.Value)
                {
                    if (string.IsNullOrWhiteSpace(createConditionWindow.ConditionPowershellTextBox.Text))
                    {
                        this.ConditionObject = null;
                    }
                    else
                    {
                        if (this.ConditionObject == null)
                        {
                            // Created only when none exists, so later edits update the same
                            // object.
                            this.ConditionObject = new Pages.Condition();
                        }
                        this.ConditionObject.ConditionCode = createConditionWindow.ConditionPowershellTextBox.Text.Trim();
                        this.ConditionObject.ConditionFailedMessage = string.IsNullOrWhiteSpace(createConditionWindow.ConditionFailedMessageTextBox.Text) ? null : createConditionWindow.ConditionFailedMessageTextBox.Text.Trim();
                    }
                }
            }
        }
    }

    internal class CreateTemplateGroupWindowViewModel : Utilities.ViewModelBase
    {
        private List<string> _groupDisplayNames;
        private List<string> _groupUniqueNames;
        private string _displayName;
        private string _uniqueName;
        private string _description;

        /// <summary>
        /// Example: with groups 'Alpha' and 'Beta' and 'Alpha' selected, editing leaves ['beta'] as
        /// the taken names, so the group may keep 'Alpha' but may not take 'Beta'.
        /// </summary>
        public CreateTemplateGroupWindowViewModel(bool isEditingExistingGroup = false)
        {
            // get all group data
            this._groupDisplayNames = new List<string>(TemplateBuilderPageViewModel
                .Instance
                .TemplateGroups
                .Select(x => x
                    .GroupName
                    .ToLower()
                    .Trim()));
            this._groupUniqueNames = new List<string>(TemplateBuilderPageViewModel
                .Instance
                .TemplateGroups
                .Select(x => x
                    .GroupId
                    .ToLower()
                    .Trim()));

            if (isEditingExistingGroup)
            {
                // Remove drops only the first match, so a name shared by two groups still counts
                // as taken.
                this._groupDisplayNames.Remove(TemplateBuilderPageViewModel.Instance.SelectedGroup.GroupName.ToLower().Trim());
                this._groupUniqueNames.Remove(TemplateBuilderPageViewModel.Instance.SelectedGroup.GroupId.ToLower().Trim());
            }
        }

        public string DisplayName
        {
            get
            {
                return this._displayName;
            }

            // The derived flags are raised too, since their values are computed from this field.
            set
            {
                this._displayName = value;
                this.RaisePropertyChanged("DisplayName");
                this.RaisePropertyChanged("IsDisplayNameInvalid");
                this.RaisePropertyChanged("IsGroupValid");
            }
        }

        public bool IsDisplayNameInvalid
        {
            get
            {
                // Checked lower-cased and trimmed, so ' Beta ' clashes with 'beta'. The blank test
                // runs first, so ToLower never sees null.
                return string.IsNullOrWhiteSpace(this.DisplayName) || this._groupDisplayNames.Contains(this.DisplayName.ToLower().Trim());
            }
        }

        public string UniqueName
        {
            get
            {
                return this._uniqueName;
            }

            set
            {
                this._uniqueName = value;
                this.RaisePropertyChanged("UniqueName");
                this.RaisePropertyChanged("IsUniqueNameInvalid");
                this.RaisePropertyChanged("IsGroupValid");
            }
        }

        public bool IsUniqueNameInvalid
        {
            get
            {
                return string.IsNullOrWhiteSpace(this.UniqueName) || this._groupUniqueNames.Contains(this.UniqueName.ToLower().Trim());
            }
        }

        public string Description
        {
            get
            {
                return this._description;
            }

            set
            {
                this._description = value;
                this.RaisePropertyChanged("Description");
                this.RaisePropertyChanged("IsDescriptionInvalid");
                this.RaisePropertyChanged("IsGroupValid");
            }
        }

        public bool IsDescriptionInvalid
        {
            get
            {
                return string.IsNullOrWhiteSpace(this.Description);
            }
        }

        /// <summary>
        /// True only when all three checks pass. Every setter raises it, so it is re-read on each
        /// change.
        /// </summary>
        public bool IsGroupValid
        {
            get
            {
                return !this.IsDisplayNameInvalid && !this.IsUniqueNameInvalid && !this.IsDescriptionInvalid;
            }
        }
    }
}
