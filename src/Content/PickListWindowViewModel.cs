/*
 * Loads one kind of system list through PowerShell for a picker window and filters it by text. The
 * constructor records the kind in Type, sets the loading state and queues an asynchronous command.
 * The command's results come back to getListDataComplete. That callback maps each PSObject to the
 * model class for the kind, clears the loading state and publishes the rows as ModelList, with the
 * same collection kept as the unfiltered backup. Setting FilterString then rebuilds ModelList from
 * that backup, so filtering only has rows to work on once loading has finished.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Windows;
using LormeRia.AppConfiguration;
using LormeRia.Utilities;


namespace LormeRia.Content
{
    /// <summary>
    /// Type selects both the row mapping in getListDataComplete and the field that FilterString
    /// matches against. The names it recognises are Services, SchTasks, Features and UWP.
    /// </summary>
    internal class PickListWindowViewModel : ViewModelBase
    {
        private string _type;

        private string _filterString;

        private bool _isLoadingData;

        private string _loadingDataText;

        /// <summary>
        /// Unfiltered copy of the loaded list; every filter runs against it so that narrowing and
        /// widening the filter both work. It is empty until loading completes.
        /// </summary>
        private ObservableCollection<object> BakModelList = new ObservableCollection<object>();

        private ObservableCollection<object> _modelList = new ObservableCollection<object>();

        public PickListWindowViewModel(string type)
        {
            IsLoadingData = true;
            LoadingDataText = "Loading data now...";
            // Any other kind matches no case: Type stays null, no command is queued, the list
            // stays empty and IsLoadingData stays true.
            switch (type)
            {
                case "Services":
                    Type = "Services";
                    PSInvoker.Instance.RunPScommandAsync(getServicesCommand, getListDataComplete);
                    break;
                case "SchTasks":
                    {
                        Type = "SchTasks";
                        // The module path is relative to the engine directory. The import and the
                        // function call are sent as one command string with the import first, so
                        // the function is loaded before it is called.
                        string modulePath = Path.Combine(AppConfig.EngineDir, "Modules\\GalretiaOEP_SchTasks\\CTXOEP_SchTasks.psm1");
                        string command = "";
                        // Without the module file no command is queued, so getListDataComplete
                        // never runs for this instance and IsLoadingData stays true.
                        if (File.Exists(modulePath))
                        {
                            command = "Import-Module -Name '" + modulePath + "'; ";
                            command += "Get-CTXOESchTasksTasks";
                            PSInvoker.Instance.RunPScommandAsync(command, getListDataComplete);
                        }
                        break;
                    }
                case "Features":
                    Type = "Features";
                    PSInvoker.Instance.RunPScommandAsync(getWindowsFeaturesCommand, getListDataComplete);
                    break;
                case "UWP":
                    Type = "UWP";
                    PSInvoker.Instance.RunPScommandAsync(getUWPCommand, getListDataComplete);
                    break;
            }
        }

        /// <summary>
        /// Callback for the queued PowerShell command. The nested checks on Type amount to a switch
        /// over the four kind names, and a null or unrecognised Type yields an empty list. Each
        /// mapping expects every member it reads by name to exist and to hold a non-null value.
        /// </summary>
        private void getListDataComplete(Collection<PSObject> results)
        {
            List<object> list = new List<object>();
            if (Type != null)
            {
                if (Type != "Services")
                {
                    if (Type != "SchTasks")
                    {
                        if (Type != "Features")
                        {
                            if (Type == "UWP")
                            {
                                foreach (PSObject item in results)
                                {
                                    list.Add(new UWPModelClass
                                    {
                                        DisplayName = item.Members["DisplayName"].Value.ToString(),
                                        PackageName = item.Members["PackageName"].Value.ToString(),
                                        Version = string.Concat(item.Members["MajorVersion"].Value, ".", item.Members["MinorVersion"].Value, ".", item.Members["Build"].Value, ".", item.Members["Revision"].Value)
                                    });
                                }
                            }
                        }
                        else
                        {
                            foreach (PSObject item in results)
                            {
                                list.Add(new WindowsFeatureModelClass
                                {
                                    FeatureName = item.Members["FeatureName"].Value.ToString(),
                                    State = item.Members["State"].Value.ToString()
                                });
                            }
                        }
                    }
                    else
                    {
                        foreach (PSObject item in results)
                        {
                            string path = item.Members["Path"].Value.ToString();
                            // Path keeps the text up to and including the last backslash, so
                            // \A\B\Task gives \A\B\, and a value with no backslash is kept whole.
                            // State is unboxed straight to int, so that member must hold a boxed
                            // int.
                            list.Add(new SchTaskModelClass
                            {
                                Name = item.Members["Name"].Value.ToString(),
                                Path = ((!path.Contains("\\")) ? path : path.Substring(0, path.LastIndexOf("\\") + 1)),
                                State = (int)item.Members["State"].Value,
                                Enabled = item.Members["Enabled"].Value.ToString()
                            });
                        }
                    }
                }
                else
                {
                    foreach (PSObject item in results)
                    {
                        list.Add(new ServiceModelClass
                        {
                            Name = item.Members["ServiceName"].Value.ToString(),
                            Status = item.Members["Status"].Value.ToString(),
                            DisplayName = item.Members["DisplayName"].Value.ToString()
                        });
                    }
                }
            }
            // These steps run after mapping on every path, including when the list is empty.
            IsLoadingData = false;
            LoadingDataText = "Complete";
            ModelList = new ObservableCollection<object>(list);
            // The backup shares the published collection. Later filters assign new collections to
            // ModelList and leave this one untouched, so it keeps the full list.
            BakModelList = ModelList;
        }

        public string Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
                RaisePropertyChanged("Type");
            }
        }

        /// <summary>
        /// Matching is a case-insensitive substring test on one field per kind: Name for services
        /// and tasks, FeatureName for features and DisplayName for UWP packages. For example, "win"
        /// keeps a service named "WinRM" because both sides are lowercased. An empty string matches
        /// every row, and the clear commands rely on this to restore the full list. Before loading
        /// completes the backup is empty, so any filter yields an empty ModelList until
        /// getListDataComplete replaces it.
        /// </summary>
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
                if (Type != null)
                {
                    if (Type != "Services")
                    {
                        if (Type != "SchTasks")
                        {
                            if (Type != "Features")
                            {
                                if (Type == "UWP")
                                {
                                    ModelList = new ObservableCollection<object>(from x in BakModelList
                                                                                  where (x as UWPModelClass).DisplayName.ToLower().Contains(value.ToLower())
                                                                                  select x);
                                    return;
                                }
                            }
                            else
                            {
                                ModelList = new ObservableCollection<object>(from x in BakModelList
                                                                              where (x as WindowsFeatureModelClass).FeatureName.ToLower().Contains(value.ToLower())
                                                                              select x);
                            }
                        }
                        else
                        {
                            ModelList = new ObservableCollection<object>(from x in BakModelList
                                                                          where (x as SchTaskModelClass).Name.ToLower().Contains(value.ToLower())
                                                                          select x);
                        }
                    }
                    else
                    {
                        ModelList = new ObservableCollection<object>(from x in BakModelList
                                                                      where (x as ServiceModelClass).Name.ToLower().Contains(value.ToLower())
                                                                      select x);
                    }
                }
            }
        }

        public bool IsLoadingData
        {
            get
            {
                return _isLoadingData;
            }
            set
            {
                _isLoadingData = value;
                RaisePropertyChanged("IsLoadingData");
            }
        }

        public string LoadingDataText
        {
            get
            {
                return _loadingDataText;
            }
            set
            {
                _loadingDataText = value;
                RaisePropertyChanged("LoadingDataText");
            }
        }

        /// <summary>
        /// Each read builds a new command. It empties the filter through FilterString, so the full
        /// list is rebuilt from the backup.
        /// </summary>
        public RelayCommand ClearFilterCommand
        {
            get
            {
                return new RelayCommand(delegate ()
                {
                    Logger.TraceVerbose("'Clear Filter' button clicked");
                    FilterString = "";
                });
            }
        }

        /// <summary>
        /// Has the same effect as ClearFilterCommand and differs only in its log text.
        /// </summary>
        public RelayCommand EscKeyClickCommand
        {
            get
            {
                return new RelayCommand(delegate ()
                {
                    Logger.TraceVerbose("'Esc' key clicked");
                    FilterString = "";
                });
            }
        }

        /// <summary>
        /// The view model replaces this collection as a whole rather than editing it, and the
        /// setter's notification lets bindings pick up each new collection.
        /// </summary>
        public ObservableCollection<object> ModelList
        {
            get
            {
                return _modelList;
            }
            set
            {
                _modelList = value;
                RaisePropertyChanged("ModelList");
            }
        }

        /// <summary>
        /// These are the commands for three of the four kinds. The scheduled-task command is built
        /// in the constructor because it depends on the module path.
        /// </summary>
        private static readonly string getServicesCommand = "Get-Service";

        private static readonly string getWindowsFeaturesCommand = "Get-WindowsOptionalFeature -Online";

        private static readonly string getUWPCommand = "Get-AppxProvisionedPackage -Online";


        /// <summary>
        /// These are the row types. The action controls cast the picker's selected item back to
        /// them and read Name and Path from it.
        /// </summary>
        public class ServiceModelClass
        {
            public string Name { get; set; }

            public string Status { get; set; }

            public string DisplayName { get; set; }
        }

        public class SchTaskModelClass
        {
            public string Name { get; set; }

            public string Path { get; set; }

            /// <summary>
            /// Holds the raw State member as an int, unlike the string State of
            /// WindowsFeatureModelClass.
            /// </summary>
            public int State { get; set; }

            public string Enabled { get; set; }
        }

        public class WindowsFeatureModelClass
        {
            public string FeatureName { get; set; }

            public string State { get; set; }
        }

        public class UWPModelClass
        {
            public string DisplayName { get; set; }

            public string PackageName { get; set; }

            public string Version { get; set; }
        }
    }
}
