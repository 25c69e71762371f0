/*
 * Dialog for creating or editing one entry of a group. It edits a fresh EntryViewModel in Entry
 * rather than the passed entry, and on edit it copies the name, description, condition, execute
 * value and action fields across. The ItemName and ItemDescription setters validate their values,
 * set two invalid flags and call UpdateSaveReadiness, so SaveCommand is enabled only with a valid
 * name, a valid description and a chosen action. The chosen action is always one of the template
 * objects kept as keys of Actions. Save trims and prunes the entry before closing with
 * DialogResult true, and EditButton_Click edits the condition through CreateConditionWindow.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using LormeRia.Pages;
using LormeRia.Utilities;
using Action = LormeRia.Pages.Action;
using Condition = LormeRia.Pages.Condition;

namespace LormeRia.Content
{
    /// <summary>
    /// Interaction logic for AddEditItemWindow.xaml
    /// </summary>
    public partial class AddEditItemWindow : Window
    {
        /// <summary>
        /// Lowercased, trimmed names of the entries already in the selected group. ItemName rejects
        /// any name whose normalized form is in this list. Only the two-argument constructor
        /// assigns it.
        /// </summary>
        List<string> _entryNames;

        /// <summary>
        /// Plugin identifiers, compared to Action.Plugin with exact, case-sensitive string equality
        /// in the constructor and in RefineEntry.
        /// </summary>
        const String PLUGIN_POWERSHELL = "PowerShell";
        const String PLUGIN_REGISTRY = "Registry";
        const String PLUGIN_SCHTASKS = "SchTasks";
        const String PLUGIN_SERVICES = "Services";
        const String PLUGIN_UWP = "UWP";
        const String PLUGIN_FEATURES = "Features";


        /// <summary>
        /// Both flags start true, so a new item cannot be saved until a non-blank name and
        /// description have gone through their setters.
        /// </summary>
        private bool _isItemNameInvalid = true;
        private bool _isItemDescriptionInvalid = true;

        public static readonly Uri PowershellActionUri = new Uri("/Content/PowershellActionControl.xaml", UriKind.Relative);
        public static readonly Uri RegistryActionUri = new Uri("/Content/RegistryActionControl.xaml", UriKind.Relative);
        public static readonly Uri ServiceActionUri = new Uri("/Content/ServiceActionControl.xaml", UriKind.Relative);
        public static readonly Uri ScheduledTaskActionUri = new Uri("/Content/ScheduledTaskActionControl.xaml", UriKind.Relative);
        public static readonly Uri UWPActionUri = new Uri("/Content/UWPActionControl.xaml", UriKind.Relative);
        public static readonly Uri FeaturesActionUri = new Uri("/Content/FeatureActionControl.xaml", UriKind.Relative);

        /// <summary>
        /// Template actions offered for selection, keyed by Action, with the display label as the
        /// value. The PowerShell template carries separate analyze, execute and rollback Params,
        /// while every other template uses a single Params. The two-argument constructor replaces
        /// this set with a new set of the same shape.
        /// </summary>
        public Dictionary<Action, String> Actions { get; } = new Dictionary<Action, string>
        {
            {new Action
                {
                    Plugin = PLUGIN_POWERSHELL,
                    AnalyzeParams = new Params(),
                    ExecuteParams = new Params(),
                    RollbackParams = new Params(),

                },
                "Powershell"},
            {new Action
                {
                    Plugin = PLUGIN_REGISTRY,
                    Params = new Params()

                },
                PLUGIN_REGISTRY},
            {new Action
                {
                    Plugin = PLUGIN_SCHTASKS,
                    Params = new Params()
                },
                "Scheduled Task"},
            {new Action
                {
                    Plugin = PLUGIN_SERVICES,
                    Params = new Params()
                },
                "Service"},
            {new Action
                {
                    Plugin = PLUGIN_UWP,
                    Params = new Params()
                },
                PLUGIN_UWP},
            {new Action
                {
                    Plugin = PLUGIN_FEATURES,
                    Params = new Params()
                },
                "Feature"},
        };

        public AddEditItemWindow()
        {

        }

        public AddEditItemWindow(EntryViewModel entry, GroupViewModel selectedGroup)
        {


            Actions = new Dictionary<Action, string>
            {
                {new Action
                    {
                        Plugin = PLUGIN_POWERSHELL,
                        AnalyzeParams = new Params(),
                        ExecuteParams = new Params(),
                        RollbackParams = new Params(),

                    },
                    "Powershell"},
                {new Action
                    {
                        Plugin = PLUGIN_REGISTRY,
                        Params = new Params()

                    },
                    PLUGIN_REGISTRY},
                {new Action
                    {
                        Plugin = PLUGIN_SCHTASKS,
                        Params = new Params()
                    },
                    "Scheduled Task"},
                {new Action
                    {
                        Plugin = PLUGIN_SERVICES,
                        Params = new Params()
                    },
                    "Service"},
                {new Action
                    {
                        Plugin = PLUGIN_UWP,
                        Params = new Params()
                    },
                    PLUGIN_UWP},
                {new Action
                    {
                        Plugin = PLUGIN_FEATURES,
                        Params = new Params()
                    },
                    "Feature"},
            };
            _isItemNameInvalid = true;
            _isItemDescriptionInvalid = true;

            // Built before the entry is loaded. When editing, the entry's own name is removed
            // below, so keeping it unchanged does not count as a duplicate. List.Remove drops only
            // the first match, so if the group holds two entries with the same normalized name,
            // the other one still blocks it.
            _entryNames = new List<string>(
                from x in selectedGroup.Entry
                select x.Name.ToLower().Trim());

            // SaveCommand must exist before any setter below runs, since they all call
            // UpdateSaveReadiness. Entry is still null at the next call. It does not fail only
            // because both invalid flags are true, so the && stops before reading Entry.Action.
            SaveCommand = new RelayCommand(Save, true);
            UpdateSaveReadiness();

            // New entries start with Execute set to "0". An edit overwrites it with the loaded
            // entry's value after the try block.
            Entry = new EntryViewModel { Execute = "0" };
            // Pre-populate everything for edits
            if (entry != null)
            {
                try
                {
                    _entryNames.Remove(entry.Name.ToLower().Trim());

                    // The condition is copied into a new Condition, so later changes made through
                    // EditButton_Click alter this window's copy and not the passed entry's object.
                    if (entry.EntryCondition != null)
                    {
                        Entry.EntryCondition = new Condition();
                        Entry.EntryCondition.ConditionCode = entry.EntryCondition.ConditionCode;
                        Entry.EntryCondition.ConditionFailedMessage = entry.EntryCondition.ConditionFailedMessage;
                    }
                    else
                    {
                        Entry.EntryCondition = null;
                    }

                    // Goes through the validating setters so the flags match the loaded values. An
                    // ArgumentException for a bad name lands in the catch below and leaves the
                    // flag invalid; the setter stores the name first, and the condition and
                    // description are already copied.
                    ItemDescription = entry.Description;
                    ItemName = entry.Name;
                }
                catch (Exception error)
                {
                    Utilities.Tracing.Instance.Logger.TraceException(error, "Failed to set entry");
                }

                // Set outside the try, so the execute value is copied even when the name was
                // rejected.
                Entry.Execute = entry.Execute;
                if (entry.Action != null)
                {
                    // Loaded action data is copied into the matching template key instead of
                    // keeping the loaded object, so ItemAction ends up as one of the Actions keys.
                    // If no template has the same Plugin string, ItemAction stays null and Save
                    // stays disabled.
                    foreach (var key in Actions.Keys)
                    {
                        if (key.Plugin == entry.Action.Plugin)
                        {
                            //If this fails we don't want to display the previous action
                            switch (key.Plugin)
                            {
                                case PLUGIN_POWERSHELL:
                                    // The ?. reads give null for any missing parameter block. The
                                    // template's own Params objects are kept, and only their Value
                                    // is overwritten.
                                    key.AnalyzeParams.Value = entry.Action.AnalyzeParams?.Value;
                                    key.ExecuteParams.Value = entry.Action.ExecuteParams?.Value;
                                    key.RollbackParams.Value = entry.Action.RollbackParams?.Value;
                                    break;
                                case PLUGIN_REGISTRY:
                                    key.Params.Name = entry.Action.Params?.Name;
                                    key.Params.Path = entry.Action.Params?.Path;
                                    key.Params.Value = entry.Action.Params?.Value;
                                    // Parses case-insensitively and writes back the enum's
                                    // spelling, so a stored "dword" becomes "Dword". A null or
                                    // unknown type fails the parse and leaves the template's
                                    // Valuetype as it was.
                                    if (Enum.TryParse(entry.Action.Params?.Valuetype, true, out ValueTypes outValueType))
                                    {
                                        key.Params.Valuetype = outValueType.ToString();
                                    }
                                    break;
                                case PLUGIN_SCHTASKS:
                                    key.Params.Name = entry.Action.Params?.Name;
                                    key.Params.Path = entry.Action.Params?.Path;
                                    key.Params.Value = entry.Action.Params?.Value;
                                    break;
                                case PLUGIN_SERVICES:
                                    key.Params.Name = entry.Action.Params?.Name;
                                    key.Params.Value = entry.Action.Params?.Value;
                                    break;
                                case PLUGIN_UWP:
                                    key.Params.Name = entry.Action.Params?.Name;
                                    break;
                                case PLUGIN_FEATURES:
                                    key.Params.Name = entry.Action.Params?.Name;
                                    key.Params.Value = entry.Action.Params?.Value;
                                    break;
                            }
                            try
                            {
                                // Assigning through the property also recomputes save readiness.
                                // The loop breaks after the first template whose Plugin matches.
                                ItemAction = key;
                            }
                            catch (Exception exc)
                            {
                                Utilities.Tracing.Instance.Logger.TraceException(exc, "Failed to set ItemAction.");
                            }
                            break;
                        }
                    }
                }
            }
            // DataContext is set only after Entry and ItemAction are populated, so bindings see
            // the loaded values when they first resolve.
            InitializeComponent();
            DataContext = this;
        }

        enum ValueTypes
        {
            Binary,
            ExpandString,
            Dword,
            MultiString,
            String,
            Qword
        };

        public EntryViewModel Entry { get; set; }

        public Action ItemAction
        {
            get
            {
                return Entry.Action;
            }
            set
            {
                Entry.Action = value;
                UpdateSaveReadiness();
            }
        }

        /// <summary>
        /// Stores the value in Entry.Name before validating, so a rejected name still stays in the
        /// entry. Null or empty leaves the flag invalid without an exception. Whitespace only, or a
        /// name whose trimmed lowercase form is in _entryNames, throws ArgumentException: with
        /// "backup" in the group, " Backup " is rejected. The finally block updates save readiness
        /// on every path, including the throwing ones.
        /// </summary>
        public string ItemName
        {
            get
            {
                return Entry.Name;
            }
            set
            {
                try
                {
                    Entry.Name = value;
                    _isItemNameInvalid = true;
                    if (!string.IsNullOrEmpty(value))
                    {
                        if (string.IsNullOrWhiteSpace(value))
                        {
                            throw new ArgumentException("'Name' cannot be a whitespace");
                        }
                        if (_entryNames.Contains(value.ToLower().Trim()))
                        {
                            throw new ArgumentException("'Name' is already in use in this group");
                        }
                        _isItemNameInvalid = false;
                    }
                }
                finally
                {
                    UpdateSaveReadiness();
                }
            }
        }

        /// <summary>
        /// Same pattern as ItemName without the duplicate check. The value is stored first, null or
        /// empty stays invalid without an exception, whitespace only throws, and readiness is
        /// recomputed in finally.
        /// </summary>
        public string ItemDescription
        {
            get
            {
                return Entry.Description;
            }
            set
            {
                try
                {
                    Entry.Description = value;
                    _isItemDescriptionInvalid = true;
                    if (!string.IsNullOrEmpty(value))
                    {
                        if (string.IsNullOrWhiteSpace(value))
                        {
                            throw new ArgumentException("'Description' cannot be a whitespace");
                        }
                        _isItemDescriptionInvalid = false;
                    }
                }
                finally
                {
                    UpdateSaveReadiness();
                }
            }
        }

        private void frame_LoadCompleted(object sender, NavigationEventArgs e)
        {
            UpdateFrameDataContext(sender);
        }

        /// <summary>
        /// Content loaded into a WPF Frame does not inherit the frame's DataContext, so it is
        /// copied across after each load. Content that is not a FrameworkElement is left alone.
        /// </summary>
        private void UpdateFrameDataContext(object sender)
        {
            var owner = frame.Content as FrameworkElement;

            if (owner == null)
            {
                return;
            }

            owner.DataContext = frame.DataContext;
        }

        public RelayCommand SaveCommand { get; private set; }

        private void Save()
        {
            RefineEntry();
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Depends on the conditions UpdateSaveReadiness checks before enabling SaveCommand: a
        /// validated name, a validated description and a non-null action. The Trim calls and
        /// action.Plugin need exactly these.
        /// </summary>
        private void RefineEntry()
        {
            Entry.Name = Entry.Name.Trim();
            Entry.Description = Entry.Description.Trim();
            Action action = Entry.Action;
            switch (action.Plugin)
            {
                case PLUGIN_POWERSHELL:
                    // Blank PowerShell script blocks become null instead of staying as empty
                    // Params. A block that was already null stays null, because ?. yields null and
                    // null counts as blank.
                    if (string.IsNullOrWhiteSpace(action.AnalyzeParams?.Value))
                    {
                        action.AnalyzeParams = null;
                    }
                    if (string.IsNullOrWhiteSpace(action.ExecuteParams?.Value))
                    {
                        action.ExecuteParams = null;
                    }
                    if (string.IsNullOrWhiteSpace(action.RollbackParams?.Value))
                    {
                        action.RollbackParams = null;
                    }
                    break;
                default:
                    break;
            }

        }

        private void UpdateSaveReadiness()
        {
            SaveCommand.IsEnabled = !_isItemNameInvalid && !_isItemDescriptionInvalid &&
                                        Entry.Action != null;
        }

        /// <summary>
        /// Opens the condition dialog, owned by the main window, and reads its text boxes directly
        /// once it returns true. Cancelling leaves the condition as it was. A blank script removes
        /// the condition entirely, while a blank failure message is stored as null next to the
        /// trimmed script.
        /// </summary>
        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            var window = new CreateConditionWindow(Entry.EntryCondition);

            window.Owner = Application.Current.MainWindow;
            bool? result = window.ShowDialog();
            if (result.HasValue && result.Value)
            {
                if (string.IsNullOrWhiteSpace(window.ConditionPowershellTextBox.Text))
                {
                    Entry.EntryCondition = null;
                    return;
                }

                if (Entry.EntryCondition == null)
                {
                    Entry.EntryCondition = new Condition();
                }

                Entry.EntryCondition.ConditionCode = window.ConditionPowershellTextBox.Text.Trim();
                Entry.EntryCondition.ConditionFailedMessage = (string.IsNullOrWhiteSpace(window.ConditionFailedMessageTextBox.Text)) ? null : window.ConditionFailedMessageTextBox.Text.Trim();
            }
        }
    }
}
