using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using LormeRia.AppConfiguration;
using LormeRia.Models;
using LormeRia.Resources;
using LormeRia.Utilities;
using Microsoft.Win32;

namespace LormeRia.Pages
{   
    /// <summary>
    /// The private constructor leaves Instance as the only way to obtain this view model.
    /// </summary>
    public sealed class XMLViewerPageViewModel : ViewModelBase
    {
        #region Nested class to support eager singleton pattern

        /// <summary>
        /// Holds the instance in a nested class with a static constructor, so the view model is
        /// created, and its message handlers registered, on the first access to Instance.
        /// </summary>
        private class Nested
        {
            internal static readonly XMLViewerPageViewModel mInstance;

            static Nested()
            {
                mInstance = new XMLViewerPageViewModel();
            }
        }

        #endregion // Nested

        /// <summary>
        /// Folder reported by the script through a "logfolder" record; InvocationComplete searches
        /// it for the HTML report. Reset to null at the start of each run.
        /// </summary>
        private string mLogFolder = null;
        /// <summary>
        /// First HTML file found in mLogFolder after a run; null means no report, which
        /// InvocationComplete treats as failure. ViewResultsCommand opens it.
        /// </summary>
        private string mOutputHtmlPath = null;
        /// <summary>
        /// Temp copy of the template handed to the script; after a successful run it is copied into
        /// the log folder and its folder deleted.
        /// </summary>
        private string mTemplatePath = null;
        /// <summary>
        /// Console command line for the current run, offered to the user when no report is found.
        /// </summary>
        private string mCommandLine = null;
        /// <summary>
        /// Set after the first run, so engine script files are unblocked once per lifetime of the
        /// instance.
        /// </summary>
        private bool mUnblockFiles = false;

        /// <summary>
        /// Schema-validating settings built in the constructor; XMLFile reads every template
        /// through them.
        /// </summary>
        private readonly XmlReaderSettings mTemplateReaderSettings;

        #region Singleton 

        /// <summary>        
        /// Public Singleton Instance
        /// </summary>
        /// <value>The instance.</value>
        public static XMLViewerPageViewModel Instance
        {
            get { return Nested.mInstance; }
        }

        #endregion // Singleton

        /// <summary>
        /// Clears the filter text of the current group; with no group selected it re-raises
        /// SelectedGroup so bindings re-read it. A new RelayCommand is created on each get.
        /// </summary>
        public RelayCommand ClearFilterCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    Logger.TraceVerbose("'Clear Filter' button clicked");

                    if (SelectedGroup != null)
                    {
                        SelectedGroup.FilterString = "";
                    }
                    else
                    {
                        RaisePropertyChanged("SelectedGroup");
                    }
                });
            }
        }

        /// <summary>
        /// Behaves the same as ClearFilterCommand, for the Esc key.
        /// </summary>
        public RelayCommand EscKeyClickCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    Logger.TraceVerbose("'Esc' key clicked");

                    if (SelectedGroup != null)
                    {
                        SelectedGroup.FilterString = "";
                    }
                    else
                    {
                        RaisePropertyChanged("SelectedGroup");
                    }
                });
            }
        }

        public RelayCommand BackCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Navigation goes through the messenger; the host page switches its source on
                    // "MainPageSourceChanged".
                    Messenger.Instance.Send("MainPageSourceChanged", "Pages/MainPage.xaml");
                    Logger.TraceVerbose("Navigating to 'Pages/MainPage.xaml'");
                });
            }
        }

        private string _xmlFile;
        /// <summary>
        /// Setting this loads a template. On any failure the path is dropped from the recent list
        /// and from the config, the field is set to null and the UI is sent back to the main page.
        /// </summary>
        public string XMLFile
        {
            get { return _xmlFile; }
            set
            {
                _xmlFile = value;
                // Counters are reset before loading because TotalGroups and TotalEntries are added
                // to below, not assigned.
                _totalGroups = 0;
                _totalEntries = 0;
                Constants.TplModifications = 0;

                try
                {
                    XmlSerializer deserializer = new XmlSerializer(typeof(XmlTemplateViewModel));
                    // Reading through mTemplateReaderSettings makes schema errors and warnings
                    // throw during Deserialize, which lands in the catch below.
                    using (var tplFile = XmlReader.Create(value, mTemplateReaderSettings))
                    {
                        // The XmlTemplate setter also fills the count properties, display name and
                        // description, at a point where "All" does not exist yet.
                        XmlTemplate = (XmlTemplateViewModel)deserializer.Deserialize(tplFile);
                    }

                    // Without metadata the three Is*Supported flags keep whatever values the
                    // previous template left.
                    if (XmlTemplate.Metadata != null)
                    {
                        IsAnalyzeSupported = !XmlTemplate.Metadata.IsAnalyzeNotSupported;
                        IsExecuteSupported = !XmlTemplate.Metadata.IsExecuteNotSupported;
                        IsRollbackSupported = !XmlTemplate.Metadata.IsRollbackNotSupported;
                    }

                    // "All" is added only when there is at least one real group. Example: groups
                    // of 3 and 2 entries give an "All" group of 5, and TotalEntries becomes 5.
                    if (XmlTemplate.Groups.Any())
                    {
                        // Insert 'All' group
                        XmlTemplate.Groups.Insert(0, new GroupViewModel()
                        {
                            GroupName = "All",
                            Entry = new ObservableCollection<EntryViewModel>(XmlTemplate.Groups.SelectMany(g => g.Entry))
                        });
                        TotalEntries += XmlTemplate.Groups[0].Entry.Count();
                    }

                    foreach (GroupViewModel grp in XmlTemplate.Groups)
                    {
                        if (grp.Entry.Count > 0)
                        {
                            // Counts entries whose Execute is "1"; a group with no entries keeps
                            // its existing SelectedEntries.
                            grp.SelectedEntries = grp.Entry.Count(e => e.Execute.Equals("1"));
                        }

                        foreach (EntryViewModel entry in grp.Entry)
                        {
                            // Keep track of the original setting - needed to identify user modifications
                            entry.OriginalExecute = entry.Execute;
                        }

                        // A freshly loaded group starts unmodified; the "EntryChanged" handler
                        // sets this once any entry differs from its snapshot.
                        grp.DefaultChanged = false;
                    }

                    // Includes "All", hence the decrement; e.g. two real groups plus "All" give 3,
                    // reduced to 2.
                    TotalGroups += XmlTemplate.Groups.Count();
                    if (TotalGroups > 0)
                    {
                        // Subtract the 'All' group
                        --TotalGroups;
                    }

                    // The TemplateGroups setter recomputes the counts, replacing the ones the
                    // XmlTemplate setter produced.
                    TemplateGroups = XmlTemplate.Groups;
                    // Selects the first group, which is "All" when groups exist, and that also
                    // syncs SelectAll from its entries.
                    SelectedGroup = TemplateGroups?.FirstOrDefault();

                    // Save the newest valid choice. 
                    AppConfig.TplFile = _xmlFile;

                    //save the file to memory to display in the Recent Templates List
                    RecentOptimizerTemplates.Instance.AddTemplate(_xmlFile);

                    // Name, path, description and date derive from XMLFile, so all of them are
                    // re-announced after a successful load.
                    RaisePropertyChanged("XMLFile");
                    RaisePropertyChanged("XmlFileName");
                    RaisePropertyChanged("XmlFilePath");
                    RaisePropertyChanged("XmlFileDescription");
                    RaisePropertyChanged("XmlFileLastModifiedDate");
                }
                catch (Exception exc)
                {
                    // Any exception from loading comes here, including schema validation warnings,
                    // since the validation handler throws on those too.
                    Logger.TraceException(exc);
                    StaticMethods.ShowMessageBox("Error: " + exc.Message + "\nFile: " + _xmlFile,
                        StaticMethods.MessageTypeEnum.ERROR);

                    RecentOptimizerTemplates.Instance.RemoveTemplate(Path.GetFullPath(_xmlFile)); // remove the bad file from recent documents list.
                    AppConfig.TplFile = null; // Don't start next time with the bad template.

                    _xmlFile = null;    // prevent re-entry since the error prompt will block us until he's done.
                    Messenger.Instance.Send("MainPageSourceChanged", "Pages/MainPage.xaml");
                    Logger.TraceVerbose("Navigating to 'Pages/MainPage.xaml'");
                }
                finally
                {
                    // Sent on success and on failure, since the recent templates list changes
                    // either way.
                    Messenger.Instance.Send("RecentFilesUpdate", null);
                }
            }
        }

        /// <summary>
        /// Filled by the XmlTemplate setter from metadata, falling back to the file name.
        /// </summary>
        public string XmlFileName { get; set; }

        public string XmlFileDescription { get; set; }

        /// <summary>
        /// Computed on each read; a relative XMLFile resolves against the current working
        /// directory.
        /// </summary>
        public string XmlFilePath
        {
            get
            {
                return Path.GetFullPath(XMLFile);
            }
        }

        /// <summary>
        /// Reads the file's last write time from disk on every get.
        /// </summary>
        public DateTime XmlFileLastModifiedDate
        {
            get
            {
                return File.GetLastWriteTime(XMLFile);
            }
        }

        private XmlTemplateViewModel _xmlTemplate;
        /// <summary>
        /// Recomputes counts and the display texts from the template as deserialized, so these
        /// counts cover real groups only.
        /// </summary>
        public XmlTemplateViewModel XmlTemplate
        {
            get { return _xmlTemplate; }
            set
            {
                _xmlTemplate = value;
                RaisePropertyChanged("XmlTemplate");
                // The value must not be null, as its Groups are read directly.
                TotalEntriesSelected = value.Groups.SelectMany(g => g.Entry.Where(e => e.Execute.Equals("1"))).Count();
                GroupsCount = (value.Groups.Any()) ? value.Groups.Count() : 0;
                TotalEntriesCount = value.Groups.SelectMany(g => g.Entry).Count();
                XmlFileName = value.Metadata?.DisplayName;
                XmlFileDescription = value.Metadata?.Description;
                // Empty or missing metadata text falls back to the file name, for both the name
                // and the description.
                XmlFileName = (String.IsNullOrEmpty(XmlFileName)) ? Path.GetFileName(XMLFile) : XmlFileName;
                XmlFileDescription = (String.IsNullOrEmpty(XmlFileDescription)) ? Path.GetFileName(XMLFile) : XmlFileDescription;
            }
        }

        private int _totalGroups;
        /// <summary>
        /// Number of real groups, excluding "All"; set only while XMLFile loads.
        /// </summary>
        public int TotalGroups
        {
            get { return _totalGroups; }
            set
            {
                _totalGroups = value;
                RaisePropertyChanged("TotalGroups");
            }
        }

        private int _totalEntries;
        /// <summary>
        /// Number of entries in "All" at load time.
        /// </summary>
        public int TotalEntries
        {
            get { return _totalEntries; }
            set
            {
                _totalEntries = value;
                RaisePropertyChanged("TotalEntries");
            }
        }

        private int _groupsCount;
        /// <summary>
        /// Set by both XmlTemplate and TemplateGroups; the later TemplateGroups call subtracts one
        /// for "All".
        /// </summary>
        public int GroupsCount
        {
            get { return _groupsCount; }
            set
            {
                _groupsCount = value;
                RaisePropertyChanged("GroupsCount");
            }
        }

        private int _totalEntriesCount;
        public int TotalEntriesCount
        {
            get { return _totalEntriesCount; }
            set
            {
                _totalEntriesCount = value;
                RaisePropertyChanged("TotalEntriesCount");
            }
        }

        private int _totalSelected;
        public int TotalEntriesSelected
        {
            get { return _totalSelected; }
            set
            {
                _totalSelected = value;
                RaisePropertyChanged("TotalEntriesSelected");
            }
        }

        /// <summary>
        /// Backed by the shared Constants.TplModifications, which XMLFile resets to 0 on each load.
        /// </summary>
        public int TotalEntriesModified
        {
            get { return Constants.TplModifications; }
            set
            {
                Constants.TplModifications = value;
                RaisePropertyChanged("TotalEntriesModified");
            }
        }

        private ObservableCollection<GroupViewModel> _templateGroups;
        /// <summary>
        /// Publishing a group list recomputes the selected, group and entry totals.
        /// </summary>
        public ObservableCollection<GroupViewModel> TemplateGroups
        {
            get { return _templateGroups; }
            set
            {
                _templateGroups = value;
                RaisePropertyChanged("TemplateGroups");

                if (_templateGroups != null)
                {
                    // Each Entry item has 2 corresponding Policy and Defaults 
                    TotalEntriesSelected = (_templateGroups.SelectMany(g => g.Entry.Where(e => e.Execute.Equals("1")))).Count() / 2;
                    // Example: "All" plus 3 real groups gives 4 - 1 = 3.
                    GroupsCount = (_templateGroups.Any()) ? (_templateGroups.Count() - 1) : 0;
                    // With "All" present, each entry is counted once in its own group and once in
                    // "All"; e.g. 3 entries give 6, halved to 3.
                    TotalEntriesCount = (_templateGroups.SelectMany(g => g.Entry)).Count() / 2;
                }
            }
        }

        private ObservableCollection<GroupViewModel> _selectedGroups;
        /// <summary>
        /// Writes SelectAll's field directly rather than through its setter, so no entry is
        /// rewritten; it is true only when every entry of every selected group is "1". An empty
        /// selection leaves it unchanged.
        /// </summary>
        public ObservableCollection<GroupViewModel> SelectedGroups
        {
            get { return _selectedGroups; }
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
        /// Syncs the checkbox from the group's entries without touching them; a group with no
        /// entries gives true, since All over nothing is true.
        /// </summary>
        public GroupViewModel SelectedGroup
        {
            get { return _selectedGroup; }
            set
            {
                _selectedGroup = value;
                RaisePropertyChanged("SelectedGroup");

                if (_selectedGroup != null)
                {
                    _selectAll = _selectedGroup.Entry.All(e => e.Execute == "1");
                    RaisePropertyChanged("SelectAll");
                }
            }
        }

        private bool _selectAll = false;
        /// <summary>
        /// A write from the UI sets Execute to "1" or "0" on the entries yielded by the group's
        /// EntriesCollectionView, not by its Entry list.
        /// </summary>
        public bool SelectAll
        {
            get { return _selectAll; }
            set
            {
                _selectAll = value;
                RaisePropertyChanged("SelectAll");

                if (SelectedGroup != null)
                {
                    foreach (EntryViewModel entry in SelectedGroup.EntriesCollectionView)
                    {
                        entry.Execute = (value == true) ? "1" : "0";
                    }

                    // Refresh makes the view re-read the changed Execute values.
                    SelectedGroup.EntriesCollectionView.Refresh();
                }
            }
        }

        /// <summary>
        /// Writes the template to a file the user picks, then sends "XMLFileChanged" with that
        /// path, so the saved file is reloaded and becomes the current template.
        /// </summary>
        public RelayCommand SaveCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    Logger.TraceVerbose("'Save template' option selected");

                    XmlSerializer serializer = new XmlSerializer(typeof(XmlTemplateViewModel));
                    try
                    {
                        // The dialog opens in the current template's folder with its file name
                        // preselected.
                        SaveFileDialog dialog = new SaveFileDialog()
                        {
                            Title = "Save Template file",
                            Filter = "XML files|*.xml",
                            InitialDirectory = Path.GetDirectoryName(Path.GetFullPath(XMLFile)),
                            FileName = Path.GetFileName(XMLFile)
                        };

                        if (dialog.ShowDialog() == true)
                        {
                            // First remove the 'All' group so that it doesn't get saved in the serialized file.
                            IEnumerable<GroupViewModel> allGroup = XmlTemplate.Groups.Where(g => g.GroupName.Equals("All"));
                            if (allGroup.Any())
                            {
                                XmlTemplate.Groups.Remove(allGroup.First());
                            }

                            using (StreamWriter sw = new StreamWriter(dialog.FileName))
                            {
                                Logger.TraceVerbose("Saving template as '{0}'", dialog.FileName);

                                // Appends the current UTC tick count so each saved copy gets a
                                // distinct TemplateId. Saving twice appends twice. A template
                                // without metadata has no TemplateId and is saved as it is.
                                if (XmlTemplate.Metadata != null)
                                {
                                    XmlTemplate.Metadata.TemplateId += "_" + DateTime.UtcNow.Ticks;
                                }
                                serializer.Serialize(sw, XmlTemplate);
                            }

                            // The reload re-runs the XMLFile setter, which rebuilds the "All"
                            // group removed above and takes a new OriginalExecute snapshot.
                            Messenger.Instance.Send("XMLFileChanged", dialog.FileName);

                            StaticMethods.ShowMessageBox("Template saved: " + dialog.FileName, StaticMethods.MessageTypeEnum.INFO);
                        }

                    } catch (Exception e)
                    {
                        // Serialization and file errors are logged and shown; cancelling the
                        // dialog does nothing.
                        Logger.TraceException(e);
                        StaticMethods.ShowMessageBox("Error saving file:\n" + e.Message, StaticMethods.MessageTypeEnum.ERROR);
                    }
                });
            }
        }

        public RelayCommand ViewResultsCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    Logger.TraceVerbose("'View results' option selected");
                    // Opens the report from the last run through explorer; mOutputHtmlPath is null
                    // until a run finds one.
                    System.Diagnostics.Process.Start("explorer", mOutputHtmlPath);
                });
            }
        }

        /// <summary>
        /// Writes the template for the script to read. "All" is removed so the file holds only real
        /// groups, the folder is created if needed, and "All" is rebuilt afterwards so the UI keeps
        /// it.
        /// </summary>
        private void SerializeXMLTemplate(string tplPath)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(XmlTemplateViewModel));

            // First remove the 'All' group so that it doesn't get saved in the serialized file.
            IEnumerable<GroupViewModel> allGroup = XmlTemplate.Groups.Where(g => g.GroupName.Equals("All"));
            if (allGroup.Any())
            {
                XmlTemplate.Groups.Remove(allGroup.First());
            }

            if (!Directory.Exists(Path.GetDirectoryName(tplPath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(tplPath));
            }

            // Passing false overwrites any existing file rather than appending.
            using (StreamWriter sw = new StreamWriter(tplPath, false))
            {
                serializer.Serialize(sw, XmlTemplate);
            }

            // Rebuilt only when real groups remain, the same rule XMLFile uses.
            if (XmlTemplate.Groups.Any())
            {
                XmlTemplate.Groups.Insert(0, new GroupViewModel()
                {
                    GroupName = "All",
                    Entry = new ObservableCollection<EntryViewModel>(XmlTemplate.Groups.SelectMany(g => g.Entry))
                });

                if (XmlTemplate.Groups[0].Entry.Count > 0)
                {
                    // The rebuilt "All" group takes its selected count from the entries' current
                    // Execute values.
                    XmlTemplate.Groups[0].SelectedEntries = XmlTemplate.Groups[0].Entry.Count(e => e.Execute.Equals("1"));
                }

                // Update selected group to point to 'All'
                if (SelectedGroup == null)
                {
                    SelectedGroup = TemplateGroups?.FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Clears History on each entry of "All" before a run, so DataAdded can match result
        /// records to entries that have no result yet.
        /// </summary>
        private void ClearHistory()
        {
            IEnumerable<GroupViewModel> allGroup = XmlTemplate.Groups.Where(g => g.GroupName.Equals("All"));
            if (allGroup.Any())
            {
                foreach (EntryViewModel entry in allGroup.First().Entry)
                {
                    entry.History = null;
                }
            }
        }

        /// <summary>
        /// Called for each object the script emits. "history" records carry GroupID, EntryName,
        /// Result and Details; "logfolder" records carry Location; other types are ignored.
        /// </summary>
        private void DataAdded(PSObject data)
        {
            if (data.TypeNames.Contains("history"))
            {
                string groupId = Convert.ToString(data.Properties["GroupID"].Value);
                string entryName = Convert.ToString(data.Properties["EntryName"].Value);
                int result = Convert.ToInt32(data.Properties["Result"].Value);
                string details = Convert.ToString(data.Properties["Details"].Value);

                Logger.TraceVerbose("Data received: group = {0}, entry = {1}, result = {2}, message: {3}",
                    groupId, entryName, result, details);

                IEnumerable<GroupViewModel> allGroup = XmlTemplate.Groups.Where(g => g.GroupName.Equals("All"));
                if (allGroup.Any())
                {
                    // Matches by name among entries still without History, so several records with
                    // the same EntryName fill successive entries of that name. GroupID is only
                    // logged, not used for matching.
                    IEnumerable<EntryViewModel> entryList = allGroup.First().Entry.Where(e => e.Name.Equals(entryName)
                        && e.History == null);
                    EntryViewModel entry = entryList?.FirstOrDefault();
                    // Results for entries not marked "1", or with no match, are dropped and not
                    // counted.
                    if (entry != null && entry.Execute.Equals("1"))
                    {
                        History history = new History();
                        history.returnResult = new ReturnResult() { result = result };
                        entry.History = history;
                        ++ProcessedItemsCount;
                    }
                }
            }
            else if (data.TypeNames.Contains("logfolder"))
            {
                mLogFolder = Convert.ToString(data.Properties["Location"].Value);
            }
        }

        /// <summary>
        /// Logs each record added to the script's error stream; e.Index points at the newly added
        /// item.
        /// </summary>
        private void PowerShellErrorHandler(object sender, DataAddedEventArgs e)
        {
            PSDataCollection<ErrorRecord> output = sender as PSDataCollection<ErrorRecord>;

            if ((output != null) && (e != null))
            {
                ErrorRecord error = output[e.Index];
                if (error != null)
                {
                    Logger.TraceError("PS Invoke Error: {0}", error);
                }
            }
        }

        /// <summary>
        /// Runs after the script ends. Success is judged only by finding an HTML file in
        /// mLogFolder.
        /// </summary>
        private void InvocationComplete()
        {
            try
            {
                // If no "logfolder" record arrived, mLogFolder is null, GetFiles throws, the
                // exception is logged and the no-report branch runs.
                string[] htmlFile = Directory.GetFiles(mLogFolder, "*.html");
                if (htmlFile != null && htmlFile.Length > 0)
                {
                    // With several HTML files, the first one GetFiles returns is used.
                    mOutputHtmlPath = htmlFile[0];
                }
            }
            catch (Exception e)
            {
                Logger.TraceException(e);
            }

            if (mOutputHtmlPath != null) 
            {
                // Counts entries of "All" whose recorded result is 1; e.g. results 1, 0, 1 give 2.
                TotalEntriesOptimized = _templateGroups.Where(g => g.GroupName.Equals("All")).First().Entry.Where(
                    e => e.History != null && e.History.returnResult.result == 1).Count();

                // Moves a running state to its completed counterpart; any other state is left as
                // it is.
                switch (ProcessingState)
                {
                    case ProcessingStateEnum.ANALYZING:
                        ProcessingState = ProcessingStateEnum.ANALYSIS_COMPLETED;
                        break;
                    case ProcessingStateEnum.OPTIMIZING:
                        ProcessingState = ProcessingStateEnum.OPTIMIZATION_COMPLETED;
                        break;
                }

                Logger.TraceInformation("PS invocation complete: ProcessingState = {0}, TotalEntriesOptimized = {1}", ProcessingState, TotalEntriesOptimized);

                try
                {
                    // Keeps the template that was run next to the report, then deletes its random
                    // temp folder. A failure here, such as a file of that name already in the log
                    // folder, is only logged.
                    File.Copy(mTemplatePath, Path.Combine(mLogFolder, Path.GetFileName(mTemplatePath)));
                    Directory.Delete(Path.GetDirectoryName(mTemplatePath), true);
                }
                catch (Exception e)
                {
                    Logger.TraceException(e);
                }
            }
            else
            {
                // With no report the state returns to IDLE and the user is offered a rerun of the
                // same command line in a console.
                ProcessingState = ProcessingStateEnum.IDLE;
                Logger.TraceError("PS invocation failed to produce html report");

                // The prompt goes through the application's dispatcher so it runs on the UI
                // thread.
                Application.Current.Dispatcher.Invoke(() => {
                    if (MessageBoxResult.Yes == MessageBox.Show(
                        "Failed to locate HTML report. This error usually means that PowerShell engine had encountered problems. " +
                        "You can find more details about the error in log file LormeRia.log.\r\n\n" +
                        "More information may be available if you run Optimizer in console mode. Would you like to run from console?",
                        Message.WindowCaption,
                        MessageBoxButton.YesNo, 
                        MessageBoxImage.Hand))
                    {
                        Logger.TraceInformation("Command line option was selected: {0}", mCommandLine);

                        // The -NoExit switch in mCommandLine keeps the console open after the
                        // script ends.
                        SysTools.RunProcessAsync("powershell.exe", mCommandLine, true);
                    }
                });
            }
        }

        /// <summary>
        /// Starts an analysis, or with isOptimizing an execution. State from the previous run is
        /// cleared, the template written to a fresh temp path, history and counters reset and the
        /// state set before the script starts with its callbacks.
        /// </summary>
        private void InvokeScript(bool isOptimizing = false)
        {
            Logger.TraceVerbose("Invoking powershell for '{0}'", (isOptimizing) ? "OPTIMIZATION" : "ANALYSIS");

            mLogFolder = null;
            mOutputHtmlPath = null;
            mTemplatePath = null;
            mCommandLine = null;

            try
            {
                // A missing engine script stops the run here, with only the four fields above
                // cleared.
                string engineFile = Path.Combine(AppConfig.EngineDir, AppConfig.EngineFile);

                if (!File.Exists(engineFile))
                {
                    Logger.TraceError("Could not locate Engine files in '{0}'", AppConfig.EngineDir);
                    StaticMethods.ShowMessageBox("Could not locate Engine files in:\n" + AppConfig.EngineDir,
                        StaticMethods.MessageTypeEnum.ERROR);
                    return;
                }

                // save the template file in a random folder under the user's temp folder.
                string secureTmpPath = Path.Combine(Path.GetTempPath(),
                    AppConfig.TmpTemplates, Path.GetRandomFileName());
                // Leading '~' characters are trimmed and one is added back, so the name has
                // exactly one; e.g. "~~a.xml" becomes "~a.xml".
                string fileName = Path.GetFileName(XMLFile).TrimStart(new[] { '~' });
                string tplPath = Path.Combine(secureTmpPath, "~" + fileName);

                mTemplatePath = tplPath;

                // The script reads the current Execute choices, including edits not yet saved,
                // from this temp file.
                SerializeXMLTemplate(tplPath);

                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters["Mode"] = (isOptimizing) ? "Execute" : "Analyze";
                parameters["Source"] = tplPath;
                // OptimizerUI is passed only to the in-process run, not to the console command
                // line built below.
                parameters["OptimizerUI"] = true;

                // The console command line repeats Mode and Source so the fallback in
                // InvocationComplete runs the same template; 512 is only the initial buffer
                // capacity.
                StringBuilder sb = new StringBuilder(" -ExecutionPolicy ByPass -NoProfile -NoExit -File ", 512);
                sb.Append("\"" + engineFile + "\" -Mode " + parameters["Mode"]);
                sb.Append(" -Source \"" + parameters["Source"] + "\"");

                mCommandLine = sb.ToString();
                Logger.TraceVerbose("Command line = {0}", mCommandLine);

                ClearHistory();
                ProcessedItemsCount = 0;

                if (isOptimizing)
                    ProcessingState = ProcessingStateEnum.OPTIMIZING;
                else
                    ProcessingState = ProcessingStateEnum.ANALYZING;

                Logger.TraceVerbose("Running script '{0}' with parameters: {1}", engineFile,
                    string.Join(";", parameters.Select(kv => kv.Key + "=" + kv.Value).ToArray()));

                // Unblocks engine files matching "*.ps*1" in all subfolders; the flag is set even
                // when some files were not unblocked.
                if (!mUnblockFiles)
                {
                    var files = Directory.GetFiles(AppConfig.EngineDir, "*.ps*1", SearchOption.AllDirectories);
                    foreach (string file in files)
                    {
                        if (NativeMethods.FileUnblocker.Unblock(file))
                            Logger.TraceVerbose("File {0} unblocked", Path.GetFileName(file));
                    }

                    //Don't do it again.
                    mUnblockFiles = true;
                }

                // Results and completion come back through the three callbacks passed here.
                PSInvoker.Instance.RunScriptAsync(engineFile, parameters, DataAdded,
                    InvocationComplete, PowerShellErrorHandler);
            }
            catch (Exception exc)
            {
                Logger.TraceException(exc);
                // Exceptions are logged and shown with their full text, including the stack trace.
                StaticMethods.ShowMessageBox(exc.ToString(), StaticMethods.MessageTypeEnum.ERROR);
            }
        }

        /// <summary>
        /// IDLE until a run starts, ANALYZING or OPTIMIZING while the script runs, a COMPLETED
        /// value once a report is found; DoneCommand or a run without a report returns to IDLE.
        /// </summary>
        public enum ProcessingStateEnum
        {
            IDLE,
            ANALYZING,
            OPTIMIZING,
            ANALYSIS_COMPLETED,
            OPTIMIZATION_COMPLETED
        }

        ProcessingStateEnum _processingState;
        public ProcessingStateEnum ProcessingState
        {
            get
            {
                return _processingState;
            }

            set
            {
                // Change notification is raised only when the value actually changes.
                if (_processingState != value)
                {
                    _processingState = value;
                    RaisePropertyChanged("ProcessingState");
                }
            }
        }

        int _processedItemsCount;
        public int ProcessedItemsCount
        {
            get
            {
                return _processedItemsCount;
            }

            set
            {
                if (_processedItemsCount != value)
                {
                    _processedItemsCount = value;
                    RaisePropertyChanged("ProcessedItemsCount");
                }
            }
        }

        int _totalEntriesOptimized;
        public int TotalEntriesOptimized
        {
            get
            {
                return _totalEntriesOptimized;
            }

            set
            {
                if (_totalEntriesOptimized != value)
                {
                    _totalEntriesOptimized = value;
                    RaisePropertyChanged("TotalEntriesOptimized");
                }
            }
        }

        private bool _isanalyzesupported;
        /// <summary>
        /// Set from the inverted "not supported" metadata flag; false until a template with
        /// metadata is loaded.
        /// </summary>
        public bool IsAnalyzeSupported
        {
            get { return _isanalyzesupported; }

            set
            {
                if (_isanalyzesupported != value)
                {
                    _isanalyzesupported = value;
                    RaisePropertyChanged("IsAnalyzeSupported");
                }
            }
        }

        private bool _isexecutesupported;
        public bool IsExecuteSupported
        {
            get { return _isexecutesupported; }

            set
            {
                if (_isexecutesupported != value)
                {
                    _isexecutesupported = value;
                    RaisePropertyChanged("IsExecuteSupported");
                }
            }
        }

        private bool _isrollbacksupported;
        public bool IsRollbackSupported
        {
            get { return _isrollbacksupported; }

            set
            {
                if (_isrollbacksupported != value)
                {
                    _isrollbacksupported = value;
                    RaisePropertyChanged("IsRollbackSupported");
                }
            }
        }

        /// <summary>
        /// Starts an analysis run, script Mode "Analyze".
        /// </summary>
        public RelayCommand AnalyzeCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    InvokeScript();
                });
            }
        }

        /// <summary>
        /// Starts an execution run, script Mode "Execute".
        /// </summary>
        public RelayCommand ExecutePSCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    InvokeScript(true);
                });
            }
        }

        public RelayCommand DoneCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    Logger.TraceVerbose("'Done' option selected");
                    // Leaves the completed state; recorded results and counts stay until the next
                    // run clears them.
                    ProcessingState = ProcessingStateEnum.IDLE;
                });
            }
        }

        #region Constructor

        /// <summary>
        /// Runs once, through Nested: registers the two message handlers and builds the validating
        /// reader settings.
        /// </summary>
        private XMLViewerPageViewModel()
        {
            // Handle Messages
            Messenger.Instance.Register("XMLFileChanged", param =>
            {
                // All loading work happens in the XMLFile setter.
                XMLFile = param;
            });

            // Sent after an entry changes; recounts selected and modified entries.
            Messenger.Instance.Register("EntryChanged", param =>
            {
                if (_templateGroups != null)
                {
                    // Each Entry item has 2 corresponding Policy and Defaults 
                    TotalEntriesSelected = (_templateGroups.SelectMany(g => g.Entry.Where(e => e.Execute.Equals("1")))).Count() / 2;
                    RaisePropertyChanged("TotalEntriesModified");
                }

                if (SelectedGroup != null)
                {
                    // Also updates the 'All' group info when any entry changes
                    foreach (GroupViewModel grp in XmlTemplate.Groups.Where(
                        g => SelectedGroup.GroupName.Equals("All") || SelectedGroup == g || g.GroupName.Equals("All")))
                    {
                        if (grp.Entry.Count > 0)
                        {
                            grp.SelectedEntries = grp.Entry.Count(e => e.Execute.Equals("1"));
                            grp.ModifiedEntries = grp.Entry.Count(e => !e.Execute.Equals(e.OriginalExecute));
                            grp.DefaultChanged = grp.ModifiedEntries > 0;
                        }
                    }
                }
            });

            XmlReader schemaReader = XmlReader.Create(new StringReader(Resources.Resources.TemplateSchema));
            XmlReaderSettings settings = new XmlReaderSettings();
            // A null target namespace takes the namespace declared by the schema itself.
            settings.Schemas.Add(null, schemaReader);
            settings.ValidationType = ValidationType.Schema;
            // Warnings are reported as well, so they reach the handler below.
            settings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;

            settings.ValidationEventHandler +=
                (sender, args) =>
                {
                    // Warnings and errors both throw, so any validation issue fails the load
                    // inside XMLFile's catch.
                    if (args.Severity == XmlSeverityType.Warning)
                    {
                        Logger.TraceWarning("Xml Validation warning: {0}", args.Message);
                        throw args.Exception;
                    }

                    if (args.Severity == XmlSeverityType.Error)
                    {
                        Logger.TraceError("Xml Validation error: {0}", args.Message);
                        throw args.Exception;
                    }
                };

            mTemplateReaderSettings = settings;
        }

        #endregion
    }
}
