/*
 * Lists local templates by category and opens a chosen one in the template viewer. Construction
 * warns about templates with duplicate ids and computes, once, the file path expected to fit the
 * running OS. Categories is filled lazily and selects its first entry. Changing SelectedCategory
 * notifies CategoryTemplates, whose getter rebuilds the template rows and flags the one whose path
 * equals the expected path. Both commands store the chosen file path on the main view model and
 * then send a navigation message for the viewer page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using LormeRia.AppConfiguration;
using LormeRia.Models;
using LormeRia.Pages;
using LormeRia.ViewModel;
using System.Windows;
using LormeRia.Utilities;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;


namespace LormeRia.Content
{
    public class PredefiniedTemplatesViewModel : ViewModelBase
    {
        private String bestTemplateFilePath;

        /// <summary>
        /// Initializes a new instance of the <see cref="PredefiniedTemplatesViewModel" /> class
        /// </summary>
        public PredefiniedTemplatesViewModel()
        {
            // The duplicate check only warns: the message box is shown and construction carries on
            // with the templates as loaded.
            List<String> duplicates = LocalTemplates.Instance.GetNotProcessedDuplicateIdTemplates(true);
            if (duplicates.Count > 0)
            {
                String msg = String.Format("Some templates contains duplicate template id: {0}", String.Join("; ", duplicates));
                Logger.TraceWarning(msg);
                StaticMethods.ShowMessageBox(msg, StaticMethods.MessageTypeEnum.ERROR);
            }
            bestTemplateFilePath = getBestTemplateFilePath();


        }

        /// <summary>
        /// Builds the expected file name from the OS kind, OS number and build number, for example
        /// LocalTemplatesDir\Obrotro_Windows_Server_&lt;os&gt;_&lt;build&gt;.xml. A part that
        /// returns null is left out together with its underscore.
        /// </summary>
        private String getBestTemplateFilePath()
        {
            // Starts from the template directory joined with a backslash. Each optional part is
            // appended only when its getter returns non-null, and each getter is called twice:
            // once for the check and once for the value.
            StringBuilder bestTemplateFilePath = new StringBuilder(AppConfig.LocalTemplatesDir+"\\Obrotro_Windows");
            if (StaticMethods.IsServerOs())
            {
                bestTemplateFilePath.Append("_Server");
            }

            // For example, a client OS with a null build number gives
            // LocalTemplatesDir\Obrotro_Windows_<os>.xml.
            if (StaticMethods.GetOSNumber() != null)
            {
                bestTemplateFilePath.Append("_");
                bestTemplateFilePath.Append(StaticMethods.GetOSNumber());
            }

            if (StaticMethods.GetBuildNumber() != null)
            {
                bestTemplateFilePath.Append("_");
                bestTemplateFilePath.Append(StaticMethods.GetBuildNumber());
            }

            bestTemplateFilePath.Append(".xml");
            Logger.TraceInformation("The best template file path is: {0}", bestTemplateFilePath.ToString());
            return bestTemplateFilePath.ToString();
        }


        /// <summary>
        /// Filled on first read and not reassigned afterwards. The first category is written to the
        /// backing field, not the property, so no notification is raised for it, and an empty
        /// category list leaves it null.
        /// </summary>
        public ObservableCollection<string> Categories
        {
            get
            {
                if (_categories == null)
                {
                    _categories = new ObservableCollection<string>(LocalTemplates.Instance.GetUniqueCategoryList());
                    _selectedCategory = _categories.FirstOrDefault();
                }

                return _categories;
            }
        }

        /// <summary>
        /// Rebuilt from LocalTemplates on every read, so it reflects SelectedCategory at that
        /// moment. Bindings re-read it when the SelectedCategory setter raises its change
        /// notification.
        /// </summary>
        public ObservableCollection<TemplateViewModel> CategoryTemplates
        {
            get
            {
                List<String> templateDisplayNames = LocalTemplates.Instance.GetDisplayNamesByCategoryList(SelectedCategory);
                List<TemplateViewModel> templateViewModels = new List<TemplateViewModel>();
                foreach (String displayName in templateDisplayNames)
                {
                    TemplateViewModel templateViewModel = new TemplateViewModel();
                    templateViewModel.DisplayName = displayName;

                    // String.Equals is ordinal and case-sensitive, so only a path written exactly
                    // like bestTemplateFilePath, with the same case and separators, is flagged.
                    if (LocalTemplates.Instance.GetTemplateFilePath(displayName).Equals(bestTemplateFilePath))
                    {
                        templateViewModel.IsBestTemplate = true;
                    }

                    templateViewModels.Add(templateViewModel);
                }
                
                return new ObservableCollection<TemplateViewModel>(templateViewModels);
            }
        }

        public String SelectedCategory
        {
            get
            {
                return _selectedCategory;
            }
            set
            {
                // Only CategoryTemplates is notified here, not SelectedCategory itself.
                _selectedCategory = value;
                RaisePropertyChanged("CategoryTemplates");

            }
        }

        public RelayCommand TemplateClickedCommand
        {
            get
            {
                // Receives the display name as the command parameter, resolves it to a file path
                // and hands that path to the main view model before navigating.
                return new RelayCommand(delegate (String displayName)
                {
                    try
                    {
                        
                        Logger.TraceVerbose("Selected template file '{0}'", String.IsNullOrEmpty(displayName) ? "#UNDEFINED#" : displayName);
                        ViewModelLocator vml = new ViewModelLocator();
                        string template = LocalTemplates.Instance.GetTemplateFilePath(displayName);
                        // XmlFile is assigned before AppConfig.TplFile is checked, so the check
                        // sees whatever that assignment leaves there. Navigation happens only when
                        // the value is non-empty; otherwise an error is logged and the page stays.
                        vml.Main.XmlFile = template;

                        if (!String.IsNullOrEmpty(AppConfig.TplFile))
                        {
                            Messenger.Instance.Send<string>("MainPageSourceChanged", "Pages/TemplateViewerPage.xaml");
                            Logger.TraceVerbose("Navigating to 'Pages/TemplateViewerPage.xaml'");
                        }
                        else
                        {
                            Logger.TraceError("AppConfig.TplFile is undefined");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure in lookup, assignment or messaging is logged and shown to
                        // the user instead of propagating out of the command.
                        Logger.TraceException(ex);
                        StaticMethods.ShowMessageBox(ex.Message, StaticMethods.MessageTypeEnum.ERROR);
                    }
                });
            }
        }

        public RelayCommand OpenTemplateCommand
        {
            get
            {
                return new RelayCommand(delegate ()
                {
                    // The filter limits the dialog to .xml files, and RestoreDirectory puts the
                    // working directory back after the dialog closes.
                    OpenFileDialog openFileDialog = new OpenFileDialog
                    {
                        Title = "Open XML file",
                        Filter = "XML files|*.xml",
                        RestoreDirectory = true
                    };


                    // ShowDialog returns false or null on cancel, and then nothing happens. A
                    // confirmed pick follows the same steps as TemplateClickedCommand.
                    if (openFileDialog.ShowDialog() == true)
                    {
                        try
                        {
                            Logger.TraceVerbose("Selected template file '{0}'", String.IsNullOrEmpty(openFileDialog.FileName) ? "#UNDEFINED#" : openFileDialog.FileName);
                            ViewModelLocator vml = new ViewModelLocator();
                            vml.Main.XmlFile = openFileDialog.FileName;

                            if (!String.IsNullOrEmpty(AppConfig.TplFile))
                            {
                                Messenger.Instance.Send<string>("MainPageSourceChanged",
                                    "Pages/TemplateViewerPage.xaml");
                                Logger.TraceVerbose("Navigating to 'Pages/TemplateViewerPage.xaml'");
                            }
                            else
                            {
                                Logger.TraceError("AppConfig.TplFile is undefined");
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.TraceException(ex);
                            StaticMethods.ShowMessageBox(ex.Message, StaticMethods.MessageTypeEnum.ERROR);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Backing fields for SelectedCategory and Categories. Both stay null until Categories is
        /// first read.
        /// </summary>
        private String _selectedCategory = null;
        private ObservableCollection<string> _categories = null;

        /// <summary>
        /// Row for one template entry. IsBestTemplate marks the template whose path matches the
        /// path computed for this OS.
        /// </summary>
        public class TemplateViewModel : PropertyChangedNotifier
        {
            private String _displayName = null;
            public String DisplayName
            {
                get
                {
                    return _displayName;
                }
                set
                {
                    _displayName = value;
                    RaisePropertyChanged("DisplayName");
                }
            }

            private bool _isBestTemplate = false;
            public bool IsBestTemplate
            {
                get
                {
                    return _isBestTemplate;
                }
                set
                {
                    _isBestTemplate = value;
                    RaisePropertyChanged("IsBestTemplate");
                }
            }

        }

    }
}
