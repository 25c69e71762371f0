/*
 * Collects a template's version, ID, display name, description, author, category and three
 * not-supported flags, plus an optional condition. The view model snapshots the lower-cased,
 * trimmed IDs and display names of the local templates to find duplicates, and drops the edited
 * template's own values from those lists. Each validating setter first stores the value and marks
 * it invalid. It then throws ArgumentException for a bad non-empty value. Its finally block raises
 * IsMetadataValid whether or not it threw. The condition is held as a copy on the window and is
 * edited through a modal CreateConditionWindow.
 */
namespace LormeRia.Content
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using LormeRia.Pages;
    using Utilities;

    /// <summary>
    /// Interaction logic for CreateTemplateMetadataWindow.xaml
    /// </summary>
    public partial class CreateTemplateMetadataWindow : Window
    {
        /// <summary>
        /// Null means no condition. It starts as a copy of the constructor argument and is changed
        /// only by EditButton_Click.
        /// </summary>
        public Pages.Condition ConditionObject { get; set; }

        /// <summary>
        /// Both arguments are optional. Without metadata the view model starts a new template and
        /// focus goes to the display name box; with metadata the fields are filled for editing.
        /// </summary>
        public CreateTemplateMetadataWindow(TemplateMetadata metaData = null, Pages.Condition condition = null)
        {
            this.InitializeComponent();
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

            this.DataContext = new CreateTemplateMetadataWindowViewModel(metaData);
            if (metaData == null)
            {
                this.DisplayNameTextBox.Focus();
            }
        }

        /// <summary>
        /// Confirms the dialog with a true result and trims the text of the five text boxes.
        /// </summary>
        private void DoneButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
            this.VersionTextBox.Text = this.VersionTextBox.Text.Trim();
            this.IDTextBox.Text = this.IDTextBox.Text.Trim();
            this.DisplayNameTextBox.Text = this.DisplayNameTextBox.Text.Trim();
            this.DescriptionTextBox.Text = this.DescriptionTextBox.Text.Trim();
            this.AuthorTextBox.Text = this.AuthorTextBox.Text.Trim();
        }

        /// <summary>
        /// Only a true result from the condition window changes the condition: blank code clears
        /// it; otherwise the code is trimmed, and a blank failure message is stored as null.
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
                            this.ConditionObject = new Pages.Condition();
                        }

                        this.ConditionObject.ConditionCode = createConditionWindow.ConditionPowershellTextBox.Text.Trim();
                        this.ConditionObject.ConditionFailedMessage = string.IsNullOrWhiteSpace(createConditionWindow.ConditionFailedMessageTextBox.Text) ? null : createConditionWindow.ConditionFailedMessageTextBox.Text.Trim();
                    }
                }
            }
        }
    }

    internal class CreateTemplateMetadataWindowViewModel : ViewModelBase
    {
        private ObservableCollection<string> _categories;
        /// <summary>
        /// Lower-cased, trimmed IDs of the local templates, built once in the constructor and read
        /// by the Id setter for its duplicate check.
        /// </summary>
        private List<string> _templateIds;
        private List<string> _templateDisplayNames;
        private string _selectedCategory;
        private bool _isEdit;

        private string _version;
        private string _id;
        private string _displayName;
        private string _description;
        private string _author;
        private bool _isanalyzenotsupported;
        private bool _isexecutenotsupported;
        private bool _isrollbacknotsupported;

        /// <summary>
        /// Fetched on first read and held as a reference to the shared collection, so changes made
        /// to that collection show here too.
        /// </summary>
        public ObservableCollection<string> Categories
        {
            get
            {
                if (this._categories == null)
                {
                    this._categories = TemplateBuilderViewModel.Instance.Categories;
                }

                return this._categories;
            }
        }

        /// <summary>
        /// Each flag starts true, so IsMetadataValid stays false until every setter has accepted a
        /// non-empty value.
        /// </summary>
        private bool _isVersionInvalid = true;
        private bool _isIdInvalid = true;
        private bool _isDisplayNameInvalid = true;
        private bool _isDescriptionInvalid = true;
        private bool _isAuthorInvalid = true;

        /// <summary>
        /// For a new template, the ID is a fresh upper-case GUID string and the version is '1.0',
        /// so only display name, description and author still need values. When editing, every
        /// setter runs on the stored values, so a stored value that fails its check throws out of
        /// the constructor.
        /// </summary>
        public CreateTemplateMetadataWindowViewModel(TemplateMetadata metaData)
        {
            // The template's own ID and display name are removed lower-cased and trimmed, as the
            // lists hold them, so an edit may keep them.
            this._templateIds = new List<string>(LormeRia.Models.LocalTemplates.Instance.GetMetaDataList(false).Select(x => x.Id.ToLower().Trim()));
            this._templateDisplayNames = new List<string>(LormeRia.Models.LocalTemplates.Instance.GetMetaDataList(false).Select(x => x.DisplayName.ToLower().Trim()));
            if (metaData != null)
            {
                // Remove deletes only the first match, so the same value held by another template
                // still counts as in use.
                this._templateIds.Remove(metaData.TemplateId.ToLower().Trim());
                this._templateDisplayNames.Remove(metaData.DisplayName.ToLower().Trim());

                this.Version = metaData.Version;
                this.Id = metaData.TemplateId;
                this.DisplayName = metaData.DisplayName;
                this.Description = metaData.Description;
                this.Author = metaData.Author;
                this.SelectedCategory = metaData.Category;
                this.IsEdit = true;
                this.IsAnalyzeNotSupported = metaData.IsAnalyzeNotSupported;
                this.IsExecuteNotSupported = metaData.IsExecuteNotSupported;
                this.IsRollbackNotSupported = metaData.IsRollbackNotSupported;
            }
            else
            {
                this.Id = Guid.NewGuid().ToString().ToUpper();
                this.IsEdit = false;
                this.Version = "1.0";
            }
        }

        public string SelectedCategory
        {
            get
            {
                return this._selectedCategory;
            }

            set
            {
                this._selectedCategory = value;
                this.RaisePropertyChanged("SelectedCategory");
            }
        }

        public bool IsEdit
        {
            get
            {
                return this._isEdit;
            }

            set
            {
                this._isEdit = value;
                this.RaisePropertyChanged("IsEdit");
            }
        }

        public string Version
        {
            get
            {
                return this._version;
            }

            set
            {
                try
                {
                    // The field is stored before parsing, so a rejected value is kept with the
                    // invalid flag set. System.Version.Parse needs two to four dot-separated
                    // numbers: '1.0' and '2.1.3' pass, while '1' or '1.x' fail and are rethrown as
                    // ArgumentException. Null or empty is not an error but stays invalid.
                    this._version = value;
                    this._isVersionInvalid = true;

                    if (!string.IsNullOrEmpty(value))
                    {
                        System.Version.Parse(value);
                        this._isVersionInvalid = false;
                    }
                }
                catch
                {
                    throw new ArgumentException("Version format is invalid. Use major.minor[.build[.revision]]");
                }
                finally
                {
                    this.RaisePropertyChanged("IsMetadataValid");
                }
            }
        }

        public string Id
        {
            get
            {
                return this._id;
            }

            set
            {
                try
                {
                    this._id = value;
                    this._isIdInvalid = true;

                    // Null or empty leaves the ID invalid without an exception; only whitespace or
                    // a duplicate throws. Example: with 'abc' in the list, 'ABC ' throws because
                    // it is lower-cased and trimmed before the lookup.
                    if (!string.IsNullOrEmpty(value))
                    {
                        if (string.IsNullOrWhiteSpace(value))
                        {
                            throw new ArgumentException("'ID' cannot be a whitespace");
                        }
                        if (this._templateIds.Contains(value.ToLower().Trim()))
                        {
                            throw new ArgumentException("'ID' is already in use");
                        }

                        this._isIdInvalid = false;
                    }
                }
                finally
                {
                    this.RaisePropertyChanged("IsMetadataValid");
                }
            }
        }

        public string DisplayName
        {
            get
            {
                return this._displayName;
            }

            set
            {
                try
                {
                    this._displayName = value;
                    this._isDisplayNameInvalid = true;

                    // Same rule as Id, checked against the display name list: ' Report ' is
                    // refused when 'report' already exists.
                    if (!string.IsNullOrEmpty(value))
                    {
                        if (string.IsNullOrWhiteSpace(value))
                        {
                            throw new ArgumentException("'Display Name' cannot be a whitespace");
                        }
                        if (this._templateDisplayNames.Contains(value.ToLower().Trim()))
                        {
                            throw new ArgumentException("'Display Name' is already in use");
                        }

                        this._isDisplayNameInvalid = false;
                    }
                }
                finally
                {
                    this.RaisePropertyChanged("IsMetadataValid");
                }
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
                try
                {
                    this._description = value;
                    this._isDescriptionInvalid = true;

                    // Only whitespace-only text throws here; descriptions have no duplicate check.
                    if (!string.IsNullOrEmpty(value))
                    {
                        if (string.IsNullOrWhiteSpace(value))
                        {
                            throw new ArgumentException("'Description' cannot be a whitespace");
                        }

                        this._isDescriptionInvalid = false;
                    }
                }
                finally
                {
                    this.RaisePropertyChanged("IsMetadataValid");
                }
            }
        }

        public string Author
        {
            get
            {
                return this._author;
            }

            set
            {
                try
                {
                    this._author = value;
                    this._isAuthorInvalid = true;

                    if (!string.IsNullOrEmpty(value))
                    {
                        if (string.IsNullOrWhiteSpace(value))
                        {
                            throw new ArgumentException("'Author' cannot be a whitespace");
                        }

                        // ToLower makes the reserved-word check case-independent, and the word is
                        // matched anywhere in the text, not only as the whole name.
                        if (value.ToLower().Contains("obrotro"))
                        {
                            throw new ArgumentException("'Author' cannot contain 'Obrotro'(case-independent), These author names are reserved.");
                        }

                        this._isAuthorInvalid = false;
                    }
                }
                finally
                {
                    this.RaisePropertyChanged("IsMetadataValid");
                }
            }
        }

        /// <summary>
        /// Reads the five cached flags rather than checking the values again. The category and the
        /// three support flags play no part.
        /// </summary>
        public bool IsMetadataValid
        {
            get
            {
                return !this._isVersionInvalid && !this._isIdInvalid && !this._isDisplayNameInvalid && !this._isDescriptionInvalid && !this._isAuthorInvalid;
            }
        }

        public bool IsAnalyzeNotSupported
        {
            get { return this._isanalyzenotsupported; }
            // Raises only on a real change, unlike the validating setters, which raise
            // IsMetadataValid on every assignment.
            set
            {
                if (this._isanalyzenotsupported != value)
                {
                    this._isanalyzenotsupported = value;
                    this.RaisePropertyChanged("IsAnalyzeNotSupported");
                }
            }
        }

        public bool IsExecuteNotSupported
        {
            get { return this._isexecutenotsupported; }
            set
            {
                if (this._isexecutenotsupported != value)
                {
                    this._isexecutenotsupported = value;
                    this.RaisePropertyChanged("IsExecuteNotSupported");
                }
            }
        }

        public bool IsRollbackNotSupported
        {
            get { return this._isrollbacknotsupported; }
            set
            {
                if (this._isrollbacknotsupported != value)
                {
                    this._isrollbacknotsupported = value;
                    this.RaisePropertyChanged("IsRollbackNotSupported");
                }
            }
        }
    }
}
