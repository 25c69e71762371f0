/*
 * Backs the template builder start page as one shared instance. It lists template categories, lets
 * the user add a category, and starts editing a new blank template, a local template chosen by
 * display name, or an XML file picked from disk. An existing template's path is handed to the main
 * view model through ViewModelLocator. Navigation to the builder page then happens by sending
 * "MainPageSourceChanged" through Messenger, but only while AppConfig.TplFile is set. The blank
 * template path fills TemplateBuilderPageViewModel directly before navigating, and both template
 * commands log exceptions and show them in an error box.
 */
using System;
using System.Collections.ObjectModel;
using LormeRia.AppConfiguration;
using LormeRia.ViewModel;
using Microsoft.Win32;
using LormeRia.Pages;
using System.Windows;
using LormeRia.Models;
using LormeRia.Utilities;

namespace LormeRia.Content
{
    class TemplateBuilderViewModel: ViewModelBase
    {
        private ObservableCollection<string> _categories;
        private string _selectedCategory;
        private int _selectedIndex;

        /// <summary>
        /// The empty static constructor stops the compiler from marking Nested as beforefieldinit,
        /// so the single instance is created only when Instance is first read.
        /// </summary>
        private class Nested
        {
            static Nested()
            {
            }

            internal static readonly TemplateBuilderViewModel mInstance = new TemplateBuilderViewModel();
        }

        public static TemplateBuilderViewModel Instance => Nested.mInstance;

        public ObservableCollection<string> Categories
        {
            get
            {
                if (_categories == null)
                {
                    // Filled once from LocalTemplates; categories added later through
                    // AddNewCategoryClickedCommand live only in this collection.
                    _categories = new ObservableCollection<string>(LocalTemplates.Instance.GetUniqueCategoryList());
                }

                return _categories;
            }
        }

        public ObservableCollection<string> CategoryTemplates
        {
            get
            {
                // A new collection is built on each read, so bindings only see a different list
                // after SelectedCategory raises this property's change.
                return new ObservableCollection<string>(LocalTemplates.Instance.GetDisplayNamesByCategoryList(SelectedCategory));
            }
        }

        public string SelectedCategory
        {
            get { return _selectedCategory; }
            set
            {
                _selectedCategory = value;
                // Both dependent properties derive from the category, so each change is announced
                // for bindings to query them again.
                RaisePropertyChanged("IsCategorySelected");
                RaisePropertyChanged("CategoryTemplates");
            }
        }

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                _selectedIndex = value;
                RaisePropertyChanged("SelectedIndex");
            }
        }

        public bool IsCategorySelected
        {
            get
            {
                // A null category means none is chosen; an empty string still counts as selected.
                return SelectedCategory != null;
            }
        }
        
        public RelayCommand AddNewCategoryClickedCommand
        {
            get
            {
                // The command parameter is ignored, and the dialog is owned by the main window so
                // it stays in front of it.
                return new RelayCommand((displayName) =>
                {
                    CreateCategoryWindow createCategoryWindow = new CreateCategoryWindow();
                    createCategoryWindow.Owner = Application.Current.MainWindow;
                    if (createCategoryWindow.ShowDialog() == true)
                    {
                        string category = createCategoryWindow.CategoryTextBox.Text;
                        // IndexOf returns the first match, so a name already in the list is added
                        // again but the earlier entry is selected; adding "Shop" to [Apps, Shop]
                        // gives index 1.
                        Categories.Add(category.Trim());
                        SelectedIndex = Categories.IndexOf(category.Trim());
                    }
                });
            }
        }

        public RelayCommand AddNewTemplateClickedCommand
        {
            get
            {
                // A null parameter means a blank template; any other value is a display name
                // looked up in LocalTemplates.
                return new RelayCommand((displayName) =>
                {
                    try
                    {
                        if (displayName == null)
                        {
                            Logger.TraceVerbose($"Selected Blank Template");

                            var metadataWindow = new CreateTemplateMetadataWindow(null, null);
                            metadataWindow.Owner = Application.Current.MainWindow;

                            if (metadataWindow.ShowDialog() == true)
                            {
                                var viewModel = new XmlTemplateViewModel();

                                // The category comes from the shared instance's current selection,
                                // and the schema version is fixed at "2.0".
                                viewModel.Metadata = new TemplateMetadata
                                {
                                    Version = metadataWindow.VersionTextBox.Text,
                                    TemplateId = metadataWindow.IDTextBox.Text,
                                    DisplayName = metadataWindow.DisplayNameTextBox.Text,
                                    Description = metadataWindow.DescriptionTextBox.Text,
                                    Author = metadataWindow.AuthorTextBox.Text,
                                    Category = Instance.SelectedCategory,
                                    SchemaVersion = "2.0",
                                    IsAnalyzeNotSupported = metadataWindow.analyze.IsChecked.Value,
                                    IsExecuteNotSupported = metadataWindow.execute.IsChecked.Value,
                                    IsRollbackNotSupported = metadataWindow.rollback.IsChecked.Value
                                };
                                viewModel.Condition = metadataWindow.ConditionObject;
                                // The same collection object is assigned to TemplateGroups below,
                                // so groups added there appear in this template as well.
                                viewModel.Groups = new ObservableCollection<GroupViewModel>();

                                TemplateBuilderPageViewModel.Instance.XmlTemplate = viewModel;
                                // The hash is taken right after the template is built, while it
                                // still has no groups.
                                TemplateBuilderPageViewModel.Instance.CurrentXmlTemplateSHA256 = HashHelper.GetObjectSHA256(viewModel);
                                TemplateBuilderPageViewModel.Instance.TemplateGroups = viewModel.Groups;
                                TemplateBuilderPageViewModel.Instance.SelectedGroup = null;

                                ViewModelLocator locator = new ViewModelLocator();
                                // A blank template has no backing file, so the main view model's
                                // file is set to empty.
                                locator.Main.TemplateBuilderXmlFile = "";
                                // Sent last, after the builder page view model already holds the
                                // new template.
                                Messenger.Instance.Send("MainPageSourceChanged", "Pages/TemplateBuilderPage.xaml");

                                Logger.TraceVerbose($"Navigating to 'Pages//TemplateBuilderPage.xaml'");
                            }
                            else
                            {
                                Logger.TraceVerbose("Blank Template creation was cancelled");
                            }
                        }
                        else
                        {
                            Logger.TraceVerbose($"Selected Exisiting Template");
                            ViewModelLocator locator = new ViewModelLocator();
                            string xmlFile = LocalTemplates.Instance.GetTemplateFilePath(displayName);
                            // Assigning the path to the main view model is followed by the TplFile
                            // check below, which tells a successful load from a failed one.
                            locator.Main.TemplateBuilderXmlFile = xmlFile;

                            // A failed load has cleared AppConfig.TplFile and already sent the main page.
                            if (!string.IsNullOrEmpty(AppConfig.TplFile))
                            {
                                Messenger.Instance.Send("MainPageSourceChanged", "Pages/TemplateBuilderPage.xaml");
                                Logger.TraceVerbose($"Navigating to 'Pages//TemplateBuilderPage.xaml'");
                            }
                            else
                            {
                                Logger.TraceError("AppConfig.TplFile is undefined");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception in either branch is logged and shown to the user instead
                        // of propagating out of the command.
                        Logger.TraceException(ex);
                        StaticMethods.ShowMessageBox(ex.Message, StaticMethods.MessageTypeEnum.ERROR);
                    }
                });
            }
        }

        public RelayCommand EditTemplateCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Only .xml files are listed, and RestoreDirectory puts the process's current
                    // directory back after the dialog closes.
                    OpenFileDialog open = new OpenFileDialog
                    {
                        Title = "Open XML file",
                        Filter = "XML files|*.xml",
                        RestoreDirectory = true
                    };
                    // Cancelling the dialog does nothing.
                    if (open.ShowDialog() == true)
                    {
                        try
                        {
                            // The placeholder keeps the trace readable when the dialog returns no
                            // file name.
                            Logger.TraceVerbose("Selected template file '{0}'", string.IsNullOrEmpty(open.FileName) ? "#UNDEFINED#" : open.FileName);
                            ViewModelLocator locatorBuilder = new ViewModelLocator();
                            // Uses the same load-then-check sequence as an existing local
                            // template, with the picked file path.
                            locatorBuilder.Main.TemplateBuilderXmlFile = open.FileName;

                            if (!string.IsNullOrEmpty(AppConfig.TplFile))
                            {
                                Messenger.Instance.Send("MainPageSourceChanged", "Pages/TemplateBuilderPage.xaml");
                                Logger.TraceVerbose($"Navigating to 'Pages/TemplateBuilderPage.xaml'");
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
    }
}
