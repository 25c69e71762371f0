/*
 * Drives a template-editing page: it loads an XML template file, validating it against an embedded
 * schema, into a tree of group and entry view models, keeps summary counters and header checkbox
 * states in step with edits, and writes the template back to disk. The class is a single shared
 * instance whose constructor subscribes to messenger notifications. Saving sends
 * "TemplateBuilderXMLFileChanged", and the handler for that message reassigns TemplateXMLFile, so
 * every save ends in a reload from disk. Loading assigns XmlTemplate and then TemplateGroups, and
 * both setters compute summary counts, so the later assignment wins. Navigation back to the main
 * page is requested by sending "MainPageSourceChanged" through the messenger.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using LormeRia.AppConfiguration;
using LormeRia.Content;
using LormeRia.Models;
using LormeRia.Resources;
using LormeRia.Utilities;
using Microsoft.Win32;

namespace LormeRia.Pages
{
#pragma warning disable CA1708 // Identifiers should differ by more than case
    /// <summary>
    /// Page view model for building and editing templates, reachable only through the static
    /// Instance property because its constructor is private.
    /// </summary>
    public sealed class TemplateBuilderPageViewModel : ViewModelBase
#pragma warning restore CA1708 // Identifiers should differ by more than case
    {
        #region Interface

        /// <summary>
        /// Schema-validating reader settings, built once in the constructor and passed to
        /// XmlReader.Create on every template load.
        /// </summary>
        readonly XmlReaderSettings mTemplateReaderSettings;
        /// <summary>
        /// Filled once when the instance is constructed, so templates that appear in LocalTemplates
        /// later are not in this list until the application restarts.
        /// </summary>
        private List<string> obrotroTemplateDisplayNames;

        /// <summary>
        /// Runs once, on first access to Instance. It registers two messenger handlers, snapshots
        /// the display names used for the Obrotro check, and prepares the validation settings that
        /// TemplateXMLFile uses.
        /// </summary>
        private TemplateBuilderPageViewModel()
        {
            // Raised by SaveTemplateFile after a successful write, with the saved path as the
            // parameter. Assigning TemplateXMLFile below reloads that file, which resets the
            // counters, selection and hash baseline.
            Messenger.Instance.Register("TemplateBuilderXMLFileChanged", parameter =>
            {
                LocalTemplates.Instance.GetFiles(true);
                // The recent-templates list is reloaded only when the changed file is already one
                // of the recent templates in the app configuration.
                if (AppConfig.RecentTemplates.Contains(parameter))
                {
                    RecentOptimizerTemplates.Instance.Reload();
                }
                // The flag is cleared before the reload; the setter clears it too.
                IsObrotroTemplate = false;
                // With a null parameter only the template lists are refreshed, and the currently
                // loaded template is not reloaded.
                if (parameter != null)
                {
                    TemplateXMLFile = parameter;
                }
            });

            // The parameter is ignored, and the count is rebuilt from scratch over every entry of
            // the selected group only.
            Messenger.Instance.Register("TemplateBuilderEntryChanged", parameter =>
            {
                // Update the check count every time an entry's 'Checked' value changes.
                if (SelectedGroup != null)
                {
                    SelectedGroup.CheckCount = SelectedGroup.Entry.Count(e => e.Checked);
                }
            });

            // Display names are lowercased and trimmed once here, and a loaded template is matched
            // against this list by its lowercased, trimmed display name. The author check is a
            // case-insensitive substring match on "obrotro".
            obrotroTemplateDisplayNames =
                new List<string>(LocalTemplates.Instance
                    .GetMetaDataList(false)
                    .Where(x => x.Author.ToLower().Contains("obrotro"))
                    .Select(x => x.DisplayName.ToLower().Trim())
                );

            // The schema text comes from the embedded resource string, not from a file on disk.
            var schemaReader = XmlReader.Create(new StringReader(Resources.Resources.TemplateSchema));
            var templateReaderSettings =
                new XmlReaderSettings
                {
                    ValidationType = ValidationType.Schema
                };
            // Warnings are reported as well as errors, and the handler below treats the two
            // severities the same way.
            templateReaderSettings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
            templateReaderSettings.Schemas.Add(null, schemaReader);
            // Both warnings and errors rethrow the validation exception after logging it. The
            // exception escapes Deserialize inside the TemplateXMLFile setter and ends in that
            // setter's catch block, so any schema warning rejects the file just as an error does.
            templateReaderSettings.ValidationEventHandler += (sender, args) =>
                                                            {
                                                                if (args.Severity == XmlSeverityType.Warning)
                                                                {
                                                                    Tracing.Instance.Logger.TraceWarning(
                                                                        MethodBase.GetCurrentMethod().Name,
                                                                        "Xml Validation warning: {0}", args.Message);
                                                                    throw args.Exception;
                                                                }
                                                                else if (args.Severity == XmlSeverityType.Error)
                                                                {
                                                                    Tracing.Instance.Logger.TraceError(
                                                                        MethodBase.GetCurrentMethod().Name,
                                                                        "Xml Validation error: {0}", args.Message);
                                                                    throw args.Exception;
                                                                }
                                                            };

            mTemplateReaderSettings = templateReaderSettings;
        }

        /// <summary>
        /// The Nested static field is initialised the first time it is touched, so the constructor
        /// runs at most once, on the first read of this property.
        /// </summary>
        public static TemplateBuilderPageViewModel Instance => Nested.mInstance;

        #endregion

        #region Commands

        /// <summary>
        /// Each read of a command property builds a new RelayCommand. SelectedGroup must be
        /// non-null here, or clearing the filter throws.
        /// </summary>
        public RelayCommand ClearFilterCommand =>
            new RelayCommand(() =>
            {
                Logger.TraceVerbose("'Clear Filter' button clicked");
                SelectedGroup.FilterString = "";
            }, true);

        public RelayCommand EscKeyClickCommand =>
            new RelayCommand(() =>
            {
                Logger.TraceVerbose("'Esc' key clicked");
                SelectedGroup.FilterString = "";
            }, true);

        public RelayCommand BackCommand =>
            new RelayCommand(() =>
            {
                // Compares a fresh hash of the in-memory template with the hash taken at load
                // time. If they match, the user leaves without a prompt. If they differ, the user
                // must confirm, and the template state is then cleared so a later visit does not
                // see stale edits.
                if (!HashHelper.GetObjectSHA256(this.XmlTemplate).Equals(this.CurrentXmlTemplateSHA256))
                {
                    var confirmation = new ConfirmationWindow(Assembly.GetExecutingAssembly().GetName().Name, "You will lose all progress with this template.",
                        StaticMethods.MessageTypeEnum.WARNING, "Continue", "Cancel")
                    { Owner = Application.Current.MainWindow };
                    if (!confirmation.ShowDialog().Value)
                    {
                        return;
                    }
                    // Clearing XmlTemplate and TemplateGroups to null skips the count
                    // recalculation in both setters, because each one checks for null first.
                    this.XmlTemplate = null;
                    this.TemplateGroups = null;
                    this.CurrentXmlTemplateSHA256 = "";
                }
                // The page does not navigate itself; it asks the main window through the messenger
                // to switch its content source.
                Messenger.Instance.Send("MainPageSourceChanged", "Pages/MainPage.xaml");
                Logger.TraceVerbose("Navigating to 'Pages/MainPage.xaml'");
            }, true);

        /// <summary>
        /// The group is only added when the dialog returns true; a false or null result leaves the
        /// collection unchanged. The new group is appended at the end and becomes the selection.
        /// </summary>
        public RelayCommand AddNewGroupClicked =>
            new RelayCommand(() =>
            {
                var newGroupWindow =
                    new CreateTemplateGroupWindow { Owner = Application.Current.MainWindow };
                var dialogResult = newGroupWindow.ShowDialog();

                if (dialogResult.HasValue && dialogResult.Value)
                {
                    this.TemplateGroups.Add(newGroupWindow.GroupViewModel);
                    this.SelectedGroup = newGroupWindow.GroupViewModel;
                    RaisePropertyChanged("TemplateGroups");
                    RaisePropertyChanged("SelectedGroup");
                }
            }, true);

        /// <summary>
        /// After a confirmed removal, the neighbouring group is selected. With groups A, B, C,
        /// removing C (the last, index 2) selects B (index 1), and removing A (index 0) selects B,
        /// which has moved into index 0.
        /// </summary>
        public RelayCommand RemoveGroupCommand =>
            new RelayCommand(() =>
            {
                if (!StaticMethods.ShowMessageBox(
                        "Are you sure you want to remove group '" + this.SelectedGroup.GroupName + "'?",
                        StaticMethods.MessageTypeEnum.WARNING))
                {
                    return;
                }

                int nextIndex;
                // The index is taken before removal, because the neighbour is chosen by position
                // in the list as it was before the group is removed.
                int currentIndex = this.TemplateGroups.IndexOf(this.SelectedGroup);
                if (currentIndex == this.TemplateGroups.Count - 1)
                {
                    nextIndex = currentIndex - 1;
                }
                else
                {
                    nextIndex = currentIndex;
                }

                // Removal goes through XmlTemplate.Groups. After a load, that is the same
                // collection object as TemplateGroups, so the Count check below sees the group
                // already gone.
                this.XmlTemplate.Groups.Remove(this.SelectedGroup);
                // When the removed group was the only one, Count is 0 and no new selection is
                // made.
                if (this.TemplateGroups.Count > 0)
                {
                    this.SelectedGroup = this.TemplateGroups.ElementAt(nextIndex);
                    RaisePropertyChanged("SelectedGroup");
                }
                RaisePropertyChanged("TemplateGroups");
            }, true);

        /// <summary>
        /// The dialog is seeded with the selected group's four editable values. On OK they are
        /// copied back onto the same GroupViewModel object, so its position and identity in
        /// TemplateGroups stay the same.
        /// </summary>
        public RelayCommand EditGroupCommand =>
            new RelayCommand(() =>
            {
                var editGroupWindow =
                    new CreateTemplateGroupWindow(this.SelectedGroup.GroupName, this.SelectedGroup.GroupId,
                        this.SelectedGroup.GroupDescription, this.SelectedGroup.GroupCondition)
                    { Owner = Application.Current.MainWindow };

                var dialogResult = editGroupWindow.ShowDialog();

                if (dialogResult.HasValue && dialogResult.Value)
                {
                    int currentGroupIndex = this.TemplateGroups.IndexOf(this.SelectedGroup);

                    this.SelectedGroup.GroupName = editGroupWindow.GroupViewModel.GroupName;
                    this.SelectedGroup.GroupId = editGroupWindow.GroupViewModel.GroupId;
                    this.SelectedGroup.GroupDescription = editGroupWindow.GroupViewModel.GroupDescription;
                    this.SelectedGroup.GroupCondition = editGroupWindow.GroupViewModel.GroupCondition;

                    RaisePropertyChanged("SelectedGroup");
                }
            }, true);

        #endregion

        #region Bindings

        private bool _isObrotroTemplate;

        /// <summary>
        /// Set to true only by the TemplateXMLFile setter, when the loaded template's display name
        /// matches an entry in the Obrotro name list. Every new file assignment resets it first.
        /// </summary>
        public bool IsObrotroTemplate
        {
            get => _isObrotroTemplate;
            set
            {
                _isObrotroTemplate = value;
                RaisePropertyChanged("IsObrotroTemplate");
            }
        }

        private bool _isExistingTemplate;

        /// <summary>
        /// Raises IsBlankTemplate as well, because that property is derived from this one and has
        /// no setter of its own.
        /// </summary>
        public bool IsExistingTemplate
        {
            get => _isExistingTemplate;
            set
            {
                _isExistingTemplate = value;
                RaisePropertyChanged("IsExistingTemplate");
                RaisePropertyChanged("IsBlankTemplate");
            }
        }

        /// <summary>
        /// True when no file path is set, which SaveTemplateCommand uses to choose save-as over
        /// overwriting.
        /// </summary>
        public bool IsBlankTemplate => !this.IsExistingTemplate;

        public string XmlFileName { get; set; }
        public string XmlFileDescription { get; set; }

        /// <summary>
        /// Path.GetFullPath throws for a null or empty path, so this value only makes sense once
        /// TemplateXMLFile holds a path.
        /// </summary>
        public string XmlFilePath => Path.GetFullPath(this.TemplateXMLFile);

        private string _templateXmlFile;

        /// <summary>
        /// Main load path. The setter resets state, marks the template as existing, deserializes
        /// with schema validation, checks the Obrotro name, records the hash baseline, initialises
        /// the per-group counters, and publishes the groups. It then records the file as last
        /// loaded and recent. Any failure undoes the file references and navigates back to the main
        /// page.
        /// </summary>
        public string TemplateXMLFile
        {
            get => _templateXmlFile;
            set
            {
                _templateXmlFile = value;
                // The counters, the shared modification count and the Obrotro flag are reset
                // before any load attempt, so nothing is left from the previous template.
                _totalGroups = 0;
                _totalEntries = 0;
                Constants.TplModifications = 0;
                IsObrotroTemplate = false;
                // A null or empty path marks a blank template and returns before the try block, so
                // the finally block does not run and no "RecentFilesUpdate" message is sent on
                // this path.
                if (string.IsNullOrEmpty(_templateXmlFile))
                {
                    IsExistingTemplate = false;
                    return;
                }
                IsExistingTemplate = true;
                try
                {
                    var serializer = new XmlSerializer(typeof(XmlTemplateViewModel));
                    // Validation happens while the serializer reads, so a schema problem aborts
                    // Deserialize through the handler built in the constructor.
                    using (XmlReader reader = XmlReader.Create(_templateXmlFile, mTemplateReaderSettings))
                    {
                        // Assigning XmlTemplate runs its setter, which reads TemplateXMLFile for
                        // the file-name fallback. That works because the backing field was already
                        // updated above.
                        XmlTemplate = (XmlTemplateViewModel)serializer.Deserialize(reader);
                        // DisplayName is lowercased and trimmed here, as the list entries are.
                        if (obrotroTemplateDisplayNames.Contains(XmlTemplate.Metadata.DisplayName.ToLower().Trim()))
                        {
                            IsObrotroTemplate = true;
                        }

                        // The baseline hash is taken right after deserialization, before any
                        // edits. BackCommand compares against it to detect unsaved changes.
                        CurrentXmlTemplateSHA256 = HashHelper.GetObjectSHA256(XmlTemplate);
                    }

                    // Calculate initial values for Selected count for all groups
                    foreach (GroupViewModel group in XmlTemplate.Groups)
                    {
                        // Groups with no entries keep whatever SelectedEntries value they
                        // deserialized with.
                        if (group.Entry.Count > 0)
                        {
                            group.SelectedEntries = group.Entry.Count(e => e.Execute.Equals("1"));
                        }

                        foreach (var e in group.Entry)
                        {
                            // Each entry's Execute value at load time is kept in OriginalExecute,
                            // which gives a reference point for later changes to that value.
                            e.OriginalExecute = e.Execute;
                        }
                        group.DefaultChanged = false;
                    }

                    // Calculate initial values for Selected and Deselected count for all groups and template
                    TotalGroups += XmlTemplate.Groups.Count();
                    // TotalGroups was reset to 0 earlier in this setter, so the result is the
                    // group count minus one, never below zero. For example, 5 groups give 4 and 0
                    // groups give 0.
                    if (TotalGroups > 0)
                    {
                        TotalGroups--;
                    }

                    // This stores a reference to the same collection as XmlTemplate.Groups, so
                    // adding or removing through either name affects both. Its setter recomputes
                    // the summary counts and replaces the values the XmlTemplate setter just set.
                    TemplateGroups = XmlTemplate.Groups;
                    // The first group becomes the selection, which also sets the SelectAll and
                    // CheckAll header states from that group's entries.
                    this.SelectedGroup = TemplateGroups?.FirstOrDefault();

                    // Recorded only after the load succeeds; the catch block sets it back to null.
                    AppConfig.TplFile = _templateXmlFile; // Save last loaded TPL

                    RecentOptimizerTemplates.Instance.AddTemplate(_templateXmlFile);

                    RaisePropertyChanged("TemplateXMLFile");
                    RaisePropertyChanged("XmlFileName");
                    RaisePropertyChanged("XmlFilePath");
                    RaisePropertyChanged("XmlFileDescription");
                    RaisePropertyChanged("XmlFileLastModifiedDate");
                }
                catch (Exception e)
                {
                    // Reached for a missing file, a schema warning or error, or a deserialization
                    // failure. The backing field is cleared directly rather than through the
                    // setter, so clearing it does not trigger another load.
                    Logger.TraceException(e);
                    StaticMethods.ShowMessageBox("Error: " + e.Message + "\nFile: " + _templateXmlFile,
                        StaticMethods.MessageTypeEnum.ERROR);

                    // The path is made absolute to match how recent templates are stored, so a
                    // broken entry can be dropped from the list.
                    RecentOptimizerTemplates.Instance
                        .RemoveTemplate(System.IO.Path
                                .GetFullPath(_templateXmlFile)); /* for catching errors with template fle directory not existing */
                    AppConfig.TplFile = null;
                    _templateXmlFile = null;
                    Messenger.Instance.Send("MainPageSourceChanged", "Pages/MainPage.xaml");
                    Logger.TraceVerbose("Navigating to 'Pages/MainPage.xaml'");
                }
                finally
                {
                    // Sent after both success and failure, but not on the blank-template path,
                    // which returns before the try block.
                    Messenger.Instance.Send("RecentFilesUpdate", null);
                }
            }
        }

        private string _currentXmlTemplateSHA256;

        /// <summary>
        /// No change notification is raised. The value is read only by BackCommand and is rewritten
        /// on each load and when BackCommand discards changes.
        /// </summary>
        public string CurrentXmlTemplateSHA256
        {
            get => _currentXmlTemplateSHA256;
            set => _currentXmlTemplateSHA256 = value;
        }

        private XmlTemplateViewModel _xmlTemplate;

        /// <summary>
        /// Besides storing the template, the setter computes summary counts (only for templates
        /// loaded from a file) and fills XmlFileName and XmlFileDescription from the metadata. When
        /// either is empty, it falls back to the file name of TemplateXMLFile, so a template
        /// without a description shows its file name in both places.
        /// </summary>
        public XmlTemplateViewModel XmlTemplate
        {
            get => _xmlTemplate;
            set
            {
                _xmlTemplate = value;
                RaisePropertyChanged("XmlTemplate");
                if (value != null)
                {
                    // Get initial usage values from template
                    if (IsExistingTemplate)
                    {
                        // An entry counts as selected only when its Execute string is exactly "1".
                        TotalEntriesSelected = value.Groups
                            .SelectMany(g => g.Entry.Where(e => e.Execute.Equals("1"))).Count();

                        GroupsCount = value.Groups.Any() ? value.Groups.Count : 0;

                        TotalEntriesCount = value.Groups.SelectMany(g => g.Entry).Count();
                    }

                    // When Metadata is null, XmlFileName and XmlFileDescription keep their
                    // previous values unless those are empty, in which case the file-name fallback
                    // below applies.
                    if (value.Metadata != null)
                    {
                        XmlFileName = value.Metadata.DisplayName;
                        XmlFileDescription = value.Metadata.Description;
                    }
                    XmlFileName = string.IsNullOrEmpty(XmlFileName)
                        ? Path.GetFileName(this.TemplateXMLFile)
                        : XmlFileName;
                    XmlFileDescription = string.IsNullOrEmpty(XmlFileDescription)
                        ? Path.GetFileName(this.TemplateXMLFile)
                        : XmlFileDescription;
                }
            }
        }

        private int _totalGroups;

        public int TotalGroups
        {
            get => _totalGroups;
            set
            {
                _totalGroups = value;
                RaisePropertyChanged("TotalGroups");
            }
        }

        private int _totalEntries;

        public int TotalEntries
        {
            get => _totalEntries;
            set
            {
                _totalEntries = value;
                RaisePropertyChanged("TotalEntries");
            }
        }

        #region Summary Count

        private int _groupsCount;

        public int GroupsCount
        {
            get => _groupsCount;
            set
            {
                _groupsCount = value;
                RaisePropertyChanged("GroupsCount");
            }
        }

        private int _totalEntriesCount;

        public int TotalEntriesCount
        {
            get => _totalEntriesCount;
            set
            {
                _totalEntriesCount = value;
                RaisePropertyChanged("TotalEntriesCount");
            }
        }

        private int _totalSelected;

        public int TotalEntriesSelected
        {
            get => _totalSelected;
            set
            {
                _totalSelected = value;
                RaisePropertyChanged("TotalEntriesSelected");
            }
        }

        /// <summary>
        /// Backed by the shared static Constants.TplModifications instead of a field, so writes
        /// made elsewhere to that static show up here. They raise no notification unless they go
        /// through this setter.
        /// </summary>
        public int TotalEntriesModified
        {
            get => Constants.TplModifications;
            set
            {
                Constants.TplModifications = value;
                RaisePropertyChanged("TotalEntriesModified");
            }
        }

        private ObservableCollection<GroupViewModel> _templateGroups;

        /// <summary>
        /// The counts here are recomputed from the groups every time the collection is replaced.
        /// For example, 3 groups holding 10 entries, 4 of them with Execute "1", give
        /// TotalEntriesSelected 2, GroupsCount 2 and TotalEntriesCount 5, by integer division and
        /// subtraction.
        /// </summary>
        public ObservableCollection<GroupViewModel> TemplateGroups
        {
            get => _templateGroups;
            set
            {
                _templateGroups = value;
                RaisePropertyChanged("TemplateGroups");
                if (_templateGroups != null)
                {
                    TotalEntriesSelected =
                        _templateGroups.SelectMany(g => g.Entry.Where(e => e.Execute.Equals("1")))
                            .Count() / 2;
                    GroupsCount = _templateGroups.Any() ? _templateGroups.Count - 1 : 0;
                    TotalEntriesCount = _templateGroups.SelectMany(g => g.Entry).Count() / 2;
                }
            }
        }

        #endregion

        /// <summary>
        /// Collection of SELECTED groups, to allow user to select a Group and All to see options from ALL groups
        /// </summary>
        private ObservableCollection<GroupViewModel> _selectedGroups;

        /// <summary>
        /// SelectAll is derived as true only when every entry in every chosen group has Execute
        /// "1". It is written to the backing field so the SelectAll setter does not push a value
        /// into the entries. An empty collection leaves SelectAll unchanged.
        /// </summary>
        public ObservableCollection<GroupViewModel> SelectedGroups
        {
            get => _selectedGroups;
            set
            {
                _selectedGroups = value;
                RaisePropertyChanged("SelectedGroups");
                if (_selectedGroups.Count > 0)
                {
                    _selectAll = _selectedGroups.All(g => g.Entry.All(e => e.Execute == "1"));
                    RaisePropertyChanged("SelectAll");
                }
            }
        }

        private GroupViewModel _selectedGroup;

        /// <summary>
        /// The two header checkboxes are recalculated from the new group's entries through their
        /// backing fields. Going through the setters would overwrite every entry's Execute and
        /// Checked values. A group with no entries yields true for both, because All is true on an
        /// empty sequence.
        /// </summary>
        public GroupViewModel SelectedGroup
        {
            get => _selectedGroup;
            set
            {
                _selectedGroup = value;
                RaisePropertyChanged("SelectedGroup");

                if (_selectedGroup != null)
                {
                    _selectAll = _selectedGroup.Entry.All(e => e.Execute == "1");

                    _checkAll = _selectedGroup.Entry.All(e => e.Checked);

                    RaisePropertyChanged("SelectAll");
                    RaisePropertyChanged("CheckAll");
                }
            }
        }

        private bool _selectAll;

        /// <summary>
        /// Setting this from the UI writes "1" or "0" into Execute for the entries enumerated
        /// through the group's EntriesCollectionView, not through Entry, so only the items that
        /// view yields are changed. SelectedEntries is not recounted here.
        /// </summary>
        public bool SelectAll
        {
            get => _selectAll;
            set
            {
                _selectAll = value;
                RaisePropertyChanged("SelectAll");

                if (this.SelectedGroup != null)
                {
                    var entries = this.SelectedGroup.EntriesCollectionView.Cast<EntryViewModel>();
                    foreach (var e in entries)
                    {
                        e.Execute = (value) ? "1" : "0";
                    }
                    this.SelectedGroup.EntriesCollectionView.Refresh();
                }
            }
        }

        private bool _checkAll;

        /// <summary>
        /// Works like SelectAll but sets each entry's Checked flag, which drives
        /// CloneEntriesCommand and RemoveEntriesCommand. It also enumerates the collection view,
        /// not Entry.
        /// </summary>
        public bool CheckAll
        {
            get => _checkAll;
            set
            {
                _checkAll = value;
                RaisePropertyChanged("CheckAll");

                if (this.SelectedGroup != null)
                {
                    var entries = this.SelectedGroup.EntriesCollectionView.Cast<EntryViewModel>();
                    foreach (var e in entries)
                    {
                        e.Checked = value;
                    }
                    this.SelectedGroup.EntriesCollectionView.Refresh();
                }
            }
        }

        #endregion

        #region Root Commands

        /// <summary>
        /// The dialog is seeded with the current metadata and template condition, and each field is
        /// copied back only when it returns true. XmlFileName is updated along with DisplayName and
        /// notified by hand, because XmlFileName is an auto-property without change notification.
        /// </summary>
        public RelayCommand EditMetadataCommand =>
            new RelayCommand(() =>
            {
                Logger.TraceVerbose("'Save as new template' option selected");
                var view = new CreateTemplateMetadataWindow(this.XmlTemplate.Metadata, this.XmlTemplate.Condition) {Owner = Application.Current.MainWindow};
                var dialogResult = view.ShowDialog();
                if (dialogResult.HasValue && dialogResult.Value)
                {
                    XmlTemplate.Metadata.Version = view.VersionTextBox.Text;
                    XmlTemplate.Metadata.TemplateId = view.IDTextBox.Text;
                    XmlTemplate.Metadata.Category = view.categoryType.SelectedValue.ToString();
                    XmlFileName = XmlTemplate.Metadata.DisplayName = view.DisplayNameTextBox.Text;
                    RaisePropertyChanged(nameof(this.XmlFileName));
                    XmlTemplate.Metadata.Description = view.DescriptionTextBox.Text;
                    XmlTemplate.Metadata.Author = view.AuthorTextBox.Text;
                    XmlTemplate.Metadata.IsAnalyzeNotSupported = view.analyze.IsChecked.Value;
                    XmlTemplate.Metadata.IsExecuteNotSupported = view.execute.IsChecked.Value;
                    XmlTemplate.Metadata.IsRollbackNotSupported = view.rollback.IsChecked.Value;
                    XmlTemplate.Condition = view.ConditionObject;
                }
            }, true);

        /// <summary>
        /// A blank condition script removes the template-level condition entirely and returns.
        /// Otherwise an existing Condition object is updated in place, or a new one is created. The
        /// script is stored trimmed, and a blank failure message is stored as null.
        /// </summary>
        public RelayCommand EditConditionCommand =>
          new RelayCommand(() =>
          {
              var view = new CreateConditionWindow(this.XmlTemplate.Condition) { Owner = Application.Current.MainWindow };
              var dialogResult = view.ShowDialog();
              if (dialogResult.HasValue && dialogResult.Value)
              {
                  if (string.IsNullOrWhiteSpace(view.ConditionPowershellTextBox.Text))
                  {
                      XmlTemplate.Condition = null;
                      return;
                  }

                  if (this.XmlTemplate.Condition == null)
                  {
                      this.XmlTemplate.Condition = new Condition();
                  }
                  this.XmlTemplate.Condition.ConditionCode = view.ConditionPowershellTextBox.Text.Trim();
                  this.XmlTemplate.Condition.ConditionFailedMessage = string.IsNullOrWhiteSpace(view.ConditionFailedMessageTextBox.Text) ? null : view.ConditionFailedMessageTextBox.Text.Trim();
              }
          }, true);

        /// <summary>
        /// The dialog starts empty, and its values overwrite the current template's metadata,
        /// including a fixed SchemaVersion of "2.0", before the file dialog opens. Cancelling the
        /// file dialog afterwards keeps the new metadata in memory without writing it.
        /// </summary>
        public RelayCommand SaveAsNewTemplateCommand =>
            new RelayCommand(() =>
            {
                Logger.TraceVerbose("'Save as new template' option selected");
                var view = new CreateTemplateMetadataWindow(null, null) { Owner = Application.Current.MainWindow };
                var dialogResult = view.ShowDialog();
                if (dialogResult.HasValue && dialogResult.Value)
                {
                    XmlTemplate.Metadata.Version = view.VersionTextBox.Text;
                    XmlTemplate.Metadata.TemplateId = view.IDTextBox.Text;
                    XmlTemplate.Metadata.DisplayName = view.DisplayNameTextBox.Text;
                    XmlTemplate.Metadata.Description = view.DescriptionTextBox.Text;
                    XmlTemplate.Metadata.Author = view.AuthorTextBox.Text;
                    XmlTemplate.Metadata.SchemaVersion = "2.0";
                    XmlTemplate.Metadata.IsAnalyzeNotSupported = view.analyze.IsChecked.Value;
                    XmlTemplate.Metadata.IsExecuteNotSupported = view.execute.IsChecked.Value;
                    XmlTemplate.Metadata.IsRollbackNotSupported = view.rollback.IsChecked.Value;
                    XmlTemplate.Condition = view.ConditionObject;
                    this.SaveAsNewTemplateFile();
                }
            }, true);

        /// <summary>
        /// Command to save the template contents to file
        /// </summary>
        public RelayCommand SaveTemplateCommand =>
            new RelayCommand(() =>
            {
                Logger.TraceVerbose("'Save template' option selected");

                // A template loaded from a file is overwritten in place. A blank template goes
                // straight to the save-as file dialog without the metadata dialog.
                if (this.IsExistingTemplate)
                {
                    SaveTemplateFile(this.TemplateXMLFile);
                }
                else
                {
                    SaveAsNewTemplateFile();
                }
            }, true);

        /// <summary>
        /// Saves the template contents in the file specified
        /// </summary>
        /// <param name="fileName">File name and path to save the template</param>
        private void SaveTemplateFile(string fileName)
        {
            // Writes the template, then sends "TemplateBuilderXMLFileChanged" with the path. That
            // message makes the constructor's handler reload the file, resetting counts, selection
            // and the unsaved-changes hash. Errors are logged and shown, and no reload message is
            // sent.
            var serializer = new XmlSerializer(typeof(XmlTemplateViewModel));

            try
            {
                // Only the first group whose name is exactly "All" (case-sensitive) is removed. It
                // is removed from the live collection, so it also disappears from TemplateGroups
                // in the UI.
                var allGroup = this.XmlTemplate.Groups.Where(g => g.GroupName.Equals("All"));

                if (allGroup.Any())
                {
                    //While saving the template, and the All group was left behind, remove it from the serialized output 
                    this.XmlTemplate.Groups.Remove(allGroup.First());
                }

                // The custom format gives the month without a leading zero, a two-digit day and a
                // four-digit year. The "/" is replaced by the current culture's date separator.
                this.XmlTemplate.Metadata.LastUpdateDate = DateTime.Now.ToString("M/dd/yyyy");

                // StreamWriter with only a path creates the file or overwrites an existing one.
                using (TextWriter writer = new StreamWriter(fileName))
                {
                    Logger.TraceVerbose("Saving template '{0}'", fileName);
                    serializer.Serialize(writer, this.XmlTemplate);
                }

                Messenger.Instance.Send("TemplateBuilderXMLFileChanged", fileName);

                StaticMethods.ShowMessageBox($"Template saved: {fileName}",
                    StaticMethods.MessageTypeEnum.INFO);
            }
            catch (Exception ex)
            {
                Logger.TraceException(ex);
                StaticMethods.ShowMessageBox($"Error saving file:\n{ex.Message}",
                    StaticMethods.MessageTypeEnum.ERROR);
            }
        }

        /// <summary>
        /// Show dialog to create a new template file, asking again while the chosen file already exists
        /// </summary>
        private void SaveAsNewTemplateFile()
        {
            // The dialog opens in the current template's folder, or in the configured local
            // templates folder for a blank template. OverwritePrompt is off because existing files
            // are rejected by the loop below instead.
            var dialog = new SaveFileDialog
            {
                Title = "Save Template file",
                Filter = "XML files|*.xml",
                InitialDirectory = string.IsNullOrEmpty(_templateXmlFile) ? AppConfig.LocalTemplatesDir : System.IO.Path.GetDirectoryName(_templateXmlFile),
                OverwritePrompt = false
            };

            // Repeats until the user picks a path that does not exist yet or cancels. A cancel, or
            // a null result, ends the loop without saving.
            while (dialog.ShowDialog().GetValueOrDefault() == true)
            {
                if (File.Exists(dialog.FileName))
                {
                    StaticMethods.ShowMessageBox(
                        @"File already exists. Please specify a unique file for the new template",
                        StaticMethods.MessageTypeEnum.ERROR);
                    // Clearing FileName makes the next ShowDialog start with an empty name field
                    // instead of the rejected one.
                    dialog.FileName = null;
                }
                else
                {
                    SaveTemplateFile(dialog.FileName);
                    break;
                }
            }
        }

        #endregion

        #region Entry commands

        /// <summary>
        /// Adds a new item to the group
        /// </summary>
        public RelayCommand AddEntryCommand =>
            new RelayCommand(() =>
            {
                Logger.TraceVerbose("New entry function was selected");
                // A null entry puts the dialog in add mode for the selected group. On OK, the
                // returned entry is appended at the end of the group.
                var addItemWindow =
                    new AddEditItemWindow(null, this.SelectedGroup)
                    { Owner = Application.Current.MainWindow };
                var dialogResult = addItemWindow.ShowDialog();

                if (dialogResult.HasValue && dialogResult.Value)
                {
                    this.SelectedGroup.Entry.Add(addItemWindow.Entry);
                    // Update CheckCount to add the new entry to the summary count (to maintain parity with the overall count)
                    this.SelectedGroup.SelectedEntries = this.SelectedGroup.Entry.Count(e => e.Execute.Equals("1"));
                }
                else
                {
                    Logger.TraceVerbose("New entry function was cancelled");
                }
            }, true);

        /// <summary>
        /// Edits an existing item
        /// </summary>
        public RelayCommand EditEntryCommand =>
            new RelayCommand(parameter =>
            {
                Logger.TraceVerbose("Edit entry function was selected");
                var entry = parameter as EntryViewModel;

                if (entry != null)
                {
                    var editItemWindow =
                        new AddEditItemWindow(entry, this.SelectedGroup)
                        { Owner = Application.Current.MainWindow };
                    var dialogResult = editItemWindow.ShowDialog();

                    if (dialogResult.HasValue && dialogResult.Value)
                    {
                        // The dialog's Entry may be a different object from the one passed in, so
                        // the original is swapped out at the same index to keep its position in
                        // the list.
                        int index = this.SelectedGroup.Entry.IndexOf(entry);
                        this.SelectedGroup.Entry.RemoveAt(index);
                        this.SelectedGroup.Entry.Insert(index, editItemWindow.Entry);

                        // Update CheckCount to add the new entry to the summary count (to maintain parity with the overall count)
                        this.SelectedGroup.SelectedEntries = this.SelectedGroup.Entry.Count(e => e.Execute.Equals("1"));
                    }
                    else
                    {
                        Logger.TraceVerbose("Edit entry function was cancelled");
                    }
                }
                else
                {
                    Logger.TraceVerbose("The passed parameter is not a valid EntryViewModel");
                }

            }, true);

        /// <summary>
        /// Edits an existing item's condition
        /// </summary>
        public RelayCommand EditEntryConditionCommand =>
            new RelayCommand(parameter =>
            {
                Logger.TraceVerbose("Edit entry condition function was selected");
                var entry = parameter as EntryViewModel;

                if (entry != null)
                {
                    // The index is taken before the dialog opens. The entry is edited in place,
                    // and the remove-and-insert below runs whether or not the dialog was
                    // confirmed.
                    int index = this.SelectedGroup.Entry.IndexOf(entry);

                    var view = new CreateConditionWindow(entry.EntryCondition) { Owner = Application.Current.MainWindow };
                    var dialogResult = view.ShowDialog();

                    if (dialogResult.HasValue && dialogResult.Value)
                    {
                        // Same rule as the template-level condition: a blank script clears the
                        // condition, and a blank failure message is stored as null.
                        if (string.IsNullOrWhiteSpace(view.ConditionPowershellTextBox.Text))
                        {
                            entry.EntryCondition = null;
                        }
                        else
                        {
                            if (entry.EntryCondition == null)
                            {
                                entry.EntryCondition = new Condition();
                            }
                            entry.EntryCondition.ConditionCode = view.ConditionPowershellTextBox.Text.Trim();
                            entry.EntryCondition.ConditionFailedMessage = string.IsNullOrWhiteSpace(view.ConditionFailedMessageTextBox.Text) ? null : view.ConditionFailedMessageTextBox.Text.Trim();
                        }
                    }
                    // Removing and reinserting the same object at the same index raises remove and
                    // add notifications on the collection for that entry.
                    this.SelectedGroup.Entry.RemoveAt(index);
                    this.SelectedGroup.Entry.Insert(index, entry);

                    // Update CheckCount to add the new entry to the summary count (to maintain parity with the overall count)
                    this.SelectedGroup.SelectedEntries = this.SelectedGroup.Entry.Count(e => e.Execute.Equals("1"));
                }
                else
                {
                    Logger.TraceVerbose("The passed parameter is not a valid EntryViewModel");
                }

            }, true);

        /// <summary>
        /// Removes an existing item
        /// </summary>
        public RelayCommand RemoveEntryCommand =>
            new RelayCommand(parameter =>
            {
                var entry = parameter as EntryViewModel;

                if (entry != null)
                {
                    if (!StaticMethods.ShowMessageBox(
                            "Are you sure you want to remove item '" + entry.Name + "'?",
                            StaticMethods.MessageTypeEnum.WARNING))
                    {
                        return;
                    }

                    // Both counters are recounted from the remaining entries, because the removed
                    // entry may have been selected, checked, or both.
                    this.SelectedGroup.Entry.Remove(entry);
                    // Update CheckCount with new number of selected entries
                    this.SelectedGroup.SelectedEntries = this.SelectedGroup.Entry.Count(e => e.Execute.Equals("1"));
                    this.SelectedGroup.CheckCount = this.SelectedGroup.Entry.Count(e => e.Checked);
                }
                else
                {
                    Logger.TraceVerbose("The passed parameter is not a valid EntryViewModel");
                }

            }, true);

        public RelayCommand CloneEntriesCommand =>
            new RelayCommand(() =>
            {
                // The checked entries are captured before the confirmation, in their current order
                // in Entry. With nothing checked, the prompt still appears and nothing is cloned.
                List<EntryViewModel> checkedEntries = this.SelectedGroup.Entry.Where(e => e.Checked).ToList();

                if (!StaticMethods.ShowMessageBox(
                        "Are you sure you want to clone these items?",
                        StaticMethods.MessageTypeEnum.WARNING))
                {
                    return;
                }

                foreach (EntryViewModel entry in checkedEntries)
                {
                    var cloned = entry.DeepCopy();
                    string prefix = "";

                    // A name ending in an underscore and digits loses that suffix. "Foo_2" gives
                    // the prefix "Foo", "Foo_bar_2" gives "Foo_bar", and "Foo" stays "Foo".
                    if (Regex.IsMatch(cloned.Name, @"^.+_\d+$"))
                    {
                        prefix = cloned.Name.Substring(0, cloned.Name.LastIndexOf("_"));
                    }
                    else
                    {
                        prefix = cloned.Name;
                    }

                    // Get the index of the suffix for the cloned entry
                    int index = 0;
                    // The next suffix is one more than the largest numeric suffix among entries
                    // named prefix + "_<digits>". For example, Foo_1 and Foo_3 give Foo_4, and
                    // "Foo_bar" is not counted.
                    var similarEntries = this.SelectedGroup.Entry.Where(e => Regex.IsMatch(e.Name, "^" + Regex.Escape(prefix) + @"_\d+$"));

                    // The search runs after earlier clones in this loop were inserted, so they are
                    // counted too. With Foo and Foo_1 both checked and no other Foo_ names, Foo
                    // becomes Foo_2 and then Foo_1 (prefix Foo) becomes Foo_3.
                    if (similarEntries.Count() > 0)
                    {
                        index = similarEntries.Select(e => e.Name.Substring(e.Name.LastIndexOf("_") + 1))
                            .Select(e => int.Parse(e)).Max();
                    }

                    // Update Entry's Name with this new index
                    cloned.Name = prefix + "_" + (index + 1);
                    // Clones are inserted at the top of the list, unchecked, while the originals
                    // stay checked.
                    cloned.Checked = false;
                    this.SelectedGroup.Entry.Insert(0, cloned);
                }

                this.SelectedGroup.SelectedEntries = this.SelectedGroup.Entry.Count(e => e.Execute.Equals("1"));
            }, true);

        public RelayCommand RemoveEntriesCommand =>
            new RelayCommand(() =>
            {
                // ToList copies the checked entries, so the loop below removes from Entry while
                // iterating a separate list rather than the collection it modifies.
                List<EntryViewModel> checkedEntries = this.SelectedGroup.Entry.Where(e => e.Checked).ToList();

                if (!StaticMethods.ShowMessageBox(
                        "Are you sure you want to remove these items?",
                        StaticMethods.MessageTypeEnum.WARNING))
                {
                    return;
                }

                foreach (EntryViewModel entry in checkedEntries)
                {
                    this.SelectedGroup.Entry.Remove(entry);
                }

                this.SelectedGroup.SelectedEntries = this.SelectedGroup.Entry.Count(e => e.Execute.Equals("1"));
                // Update CheckCount with new number of selected entries
                this.SelectedGroup.CheckCount = this.SelectedGroup.Entry.Count(e => e.Checked);
            }, true);

        #endregion

        // Nested class implementing the singleton pattern
        private class Nested
        {
            // This is the instantiation of the singleton pattern
            internal static readonly TemplateBuilderPageViewModel mInstance = new TemplateBuilderPageViewModel();
        }
    }
}
