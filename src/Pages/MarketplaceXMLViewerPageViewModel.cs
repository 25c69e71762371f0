/*
 * Drives the marketplace browser page as a singleton that is created on first access to Instance.
 * The constructor builds two schema-validating XmlReaderSettings from embedded schema strings, and
 * their handlers throw on warnings as well as errors. It also registers to reload all marketplaces
 * when a MarketplaceXMLFileChanged message arrives, and can optionally count templates that need
 * updates. PopulateMarketplace deserializes each configured marketplace location, records a
 * name-to-location map that removal relies on, and selects the first marketplace. The add and
 * remove commands change the locations stored in AppConfig and then repopulate, while template
 * view models lower TemplateNumNeedUpdate as they are brought up to date.
 */
namespace LormeRia.Pages
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using AppConfiguration;
    using Content;
    using Models;
    using Resources;
    using Utilities;
    using ViewModel;

    /// <summary>
    /// Defines the <see cref="MarketplaceXMLViewerPageViewModel" />
    /// </summary>
    public sealed class MarketplaceXMLViewerPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Defines the mMarketplaceReaderSettings
        /// </summary>
        private readonly XmlReaderSettings mMarketplaceReaderSettings;
        /// <summary>
        /// Read-only after construction. It validates against the template schema with the same
        /// throwing handler as the marketplace settings.
        /// </summary>
        public readonly XmlReaderSettings mTemplateReaderSettings;

        /// <summary>
        /// Defines the _marketplaceNameToURL
        /// </summary>
        private Dictionary<string, string> _marketplaceNameToURL = new Dictionary<string, string>();

        /// <summary>
        /// Defines the _templateNumNeedUpdate
        /// </summary>
        private int _templateNumNeedUpdate;

        /// <summary>
        /// Defines the _actions
        /// </summary>
        private List<string> _actions;

        /// <summary>
        /// Defines the _selectedXmlFile
        /// </summary>
        private string _selectedXmlFile;

        /// <summary>
        /// Defines the _showRemoveMarketplaceBtn
        /// </summary>
        private object _showRemoveMarketplaceBtn;

        /// <summary>
        /// Defines the _xmlSelectedMarketplace
        /// </summary>
        private XmlMarketplaceViewModel _xmlSelectedMarketplace;

        /// <summary>
        /// Defines the _xmlMarketplaces
        /// </summary>
        private ObservableCollection<XmlMarketplaceViewModel> _xmlMarketplaces;

        /// <summary>
        /// Defines the _selectedTemplate
        /// </summary>
        private MarketplaceTemplateViewModel _selectedTemplate;

        /// <summary>
        /// Prevents a default instance of the <see cref="MarketplaceXMLViewerPageViewModel"/> class from being created.
        /// </summary>
        private MarketplaceXMLViewerPageViewModel()
        {
            // Registered in the constructor, so it lasts as long as the singleton. The message
            // payload is ignored and every configured marketplace is reloaded.
            Messenger.Instance.Register<string>(
                "MarketplaceXMLFileChanged",
                parameter =>
                    {
                        PopulateMarketplace();
                    });
            // The schema text is parsed once here. Passing null as the target namespace to
            // Schemas.Add uses the namespace declared inside the schema itself.
            XmlReader reader = XmlReader.Create(new StringReader(Resources.MarketplaceSchema));
            XmlReaderSettings marketplaceSettings = new XmlReaderSettings();
            marketplaceSettings.Schemas.Add(null, reader);
            marketplaceSettings.ValidationType = ValidationType.Schema;
            // ReportValidationWarnings sends warnings to the handler as well, and the handler
            // throws them. Any warning therefore stops deserialization just like an error, and the
            // callers' catch blocks turn it into a log entry or a message box.
            marketplaceSettings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
            marketplaceSettings.ValidationEventHandler += (sender, args) =>
                {
                    if (args.Severity == XmlSeverityType.Warning)
                    {
                        Tracing.Instance.Logger.TraceWarning(MethodBase.GetCurrentMethod().Name, "Xml Validation warning: {0}", args.Message);
                        throw args.Exception;
                    }

                    if (args.Severity == XmlSeverityType.Error)
                    {
                        Tracing.Instance.Logger.TraceError(MethodBase.GetCurrentMethod().Name, "Xml Validation error: {0}", args.Message);
                        throw args.Exception;
                    }
                };
            this.mMarketplaceReaderSettings = marketplaceSettings;

            // Same setup as above, this time against the template schema, reusing the reader
            // variable.
            reader = XmlReader.Create(new StringReader(Resources.TemplateSchema));
            XmlReaderSettings templateSettings = new XmlReaderSettings();
            templateSettings.Schemas.Add(null, reader);
            templateSettings.ValidationType = ValidationType.Schema;
            templateSettings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
            templateSettings.ValidationEventHandler += (sender, args) =>
            {
                if (args.Severity == XmlSeverityType.Warning)
                {
                    Tracing.Instance.Logger.TraceWarning(MethodBase.GetCurrentMethod().Name, "Xml Validation warning: {0}", args.Message);
                    throw args.Exception;
                }

                if (args.Severity == XmlSeverityType.Error)
                {
                    Tracing.Instance.Logger.TraceError(MethodBase.GetCurrentMethod().Name, "Xml Validation error: {0}", args.Message);
                    throw args.Exception;
                }
            };
            this.mTemplateReaderSettings = templateSettings;

            // populate template number
            if (!Properties.Settings.Default.DisableAutoScanTemplatesUpdate)
            {
                // With auto-scan on, every configured marketplace is read during construction and
                // each template's status is computed, all on the first access to Instance. With
                // auto-scan off, the count simply starts at 0.
                TemplateNumNeedUpdate = GetTemplatesNumNeedUpdate();
                Tracing.Instance.Logger.TraceInformation("The templates number need to update is " + TemplateNumNeedUpdate);
            }
            else
            {
                TemplateNumNeedUpdate = 0;
            }
        }

        /// <summary>
        /// Gets the Instance
        /// </summary>
        public static MarketplaceXMLViewerPageViewModel Instance
        {
            get
            {
                // The first read of Nested.mInstance runs the private constructor, and with it the
                // optional update scan.
                return Nested.mInstance;
            }
        }

        /// <summary>
        /// Gets or sets the TemplateNumNeedUpdate
        /// </summary>
        public int TemplateNumNeedUpdate
        {
            get
            {
                return this._templateNumNeedUpdate;
            }

            set
            {
                // There is no range check. Template view models lower this by one each time a
                // template moves from update-available to up to date, and the notification
                // refreshes whatever displays it.
                this._templateNumNeedUpdate = value;
                this.RaisePropertyChanged("TemplateNumNeedUpdate");
            }
        }

        /// <summary>
        /// The GetTemplatesNumNeedUpdate
        /// </summary>
        /// <returns>The <see cref="int"/></returns>
        private int GetTemplatesNumNeedUpdate()
        {
            // deserialize the marketplace files
            var marketplaceUrls = AppConfig.MarketplaceUrls;

            int count = 0;

            // Each configured location is parsed with the validating marketplace settings. Because
            // the try sits inside the loop, a marketplace that fails is logged and skipped, and
            // the count covers only the ones that parse.
            foreach (string xmlPath in marketplaceUrls)
            {
                try
                {
                    var xmlSerializer = new XmlSerializer(typeof(XmlMarketplaceViewModel));
                    XmlMarketplaceViewModel marketplace;
                    using (XmlReader sr = XmlReader.Create(xmlPath, this.mMarketplaceReaderSettings))
                    {
                        marketplace = (XmlMarketplaceViewModel)xmlSerializer.Deserialize(sr);
                    }

                    // Reading ActionStatus on each template runs its local version comparison. For
                    // example, marketplaces with 3 and 1 templates flagged UPDATEAVAILABLE give a
                    // count of 4. These deserialized objects are discarded afterwards, so their
                    // cached statuses are not the ones PopulateMarketplace later shows.
                    count += marketplace.Templates.Template.Where(x => x.ActionStatus == ActionStatusEnum.UPDATEAVAILABLE).Count();
                }
                catch (Exception ex)
                {
                    this.Logger.TraceException(ex);
                }
            }

            return count;
        }

        /// <summary>
        /// The PopulateMarketplace
        /// </summary>
        private void PopulateMarketplace()
        {
            // Each call builds a fresh collection. Repopulating after an add or remove therefore
            // replaces the old marketplace objects and their cached template statuses.
            var marketplaceUrls = AppConfig.MarketplaceUrls;
            var marketplaces = new ObservableCollection<XmlMarketplaceViewModel>();

            foreach (string xmlPath in marketplaceUrls)
            {
                try
                {
                    var xmlSerializer = new XmlSerializer(typeof(XmlMarketplaceViewModel));
                    XmlMarketplaceViewModel marketplace;
                    using (XmlReader sr = XmlReader.Create(xmlPath, this.mMarketplaceReaderSettings))
                    {
                        marketplace = (XmlMarketplaceViewModel)xmlSerializer.Deserialize(sr);
                    }

                    marketplaces.Add(marketplace);
                    // Keyed by marketplace name, so if two marketplaces share a name only the last
                    // location is kept. RemoveMarketplaceCommand finds the location to remove
                    // through this map.
                    _marketplaceNameToURL[marketplace.Metadata.MarketplaceName] = xmlPath;
                }
                catch (Exception ex)
                {
                    this.Logger.TraceException(ex);
                    // A failed marketplace shows an error and sends the navigation message back to
                    // the main page, but the loop goes on with the remaining locations. Several
                    // failures each show their own message.
                    StaticMethods.ShowMessageBox("Error: " + ex.Message + "\nFile: " + xmlPath, StaticMethods.MessageTypeEnum.ERROR);
                    Messenger.Instance.Send("MainPageSourceChanged", "Pages/MainPage.xaml");
                    this.Logger.TraceVerbose("Navigating to 'Pages/MainPage.xaml'");
                }
            }

            // If nothing parsed, the previous selection and collection stay as they were.
            // Otherwise the first marketplace in configuration order becomes the selection, and
            // then the bound collection is replaced.
            if (marketplaces.Count > 0)
            {
                this.XmlSelectedMarketplace = marketplaces.ElementAt(0);
                this.XmlMarketplaces = marketplaces;
            }
        }

        /// <summary>
        /// Gets the ClearFilterCommand
        /// </summary>
        public RelayCommand ClearFilterCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                        {
                            this.Logger.TraceVerbose("'Clear Filter' button clicked");

                            // Needs XmlSelectedMarketplace to be set. Setting FilterString to
                            // empty removes the text filter on its template list.
                            this.XmlSelectedMarketplace.Templates.FilterString = string.Empty;
                        },
                    true);
            }
        }

        /// <summary>
        /// Gets the EscKeyClickCommand
        /// </summary>
        public RelayCommand EscKeyClickCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                        {
                            this.Logger.TraceVerbose("'Esc' key clicked");

                            // Does the same as ClearFilterCommand, but is triggered by the Esc
                            // key.
                            this.XmlSelectedMarketplace.Templates.FilterString = string.Empty;
                        },
                    true);
            }
        }

        /// <summary>
        /// Gets the BackCommand
        /// </summary>
        public RelayCommand BackCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                        {
                            // The tab is set before the navigation message is sent, so the main
                            // page opens on the Templates tab.
                            MainPage.CurrentTabName = StaticMethods.MainPageTabName.Templates;
                            Messenger.Instance.Send("MainPageSourceChanged", "Pages/MainPage.xaml");

                            this.Logger.TraceVerbose("Navigating to 'Pages/MainPage.xaml'");
                        },
                    true);
            }
        }

        /// <summary>
        /// Gets the AddNewMarketplaceClickedCommand
        /// </summary>
        public RelayCommand AddNewMarketplaceClickedCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                        {
                            var addMarketplaceWindow = new AddMarketplaceWindow();
                            addMarketplaceWindow.Owner = Application.Current.MainWindow;
                            var result = addMarketplaceWindow.ShowDialog();

                            // ShowDialog returns a nullable bool, and only an explicit true from
                            // the dialog continues.
                            if (result.HasValue && result.Value)
                            {
                                var marketplacePath = addMarketplaceWindow.MarketplaceTextBox.Text;
                                // Text starting with http, which includes https, is treated as a
                                // URL and must download without an error before it is saved. The
                                // downloaded body only proves the URL can be reached and is then
                                // discarded. Any other text is treated as a local file path, which
                                // must exist.
                                if (marketplacePath.StartsWith("http"))
                                {
                                    using (MemoryStream downloadStream = new MemoryStream())
                                    {
                                        string error;
                                        XmlFileDownloader.DownloadFile(new Uri(marketplacePath), downloadStream, out error);

                                        if (!string.IsNullOrEmpty(error))
                                        {
                                            StaticMethods.ShowMessageBox("Error: Template URL cannot be reached", StaticMethods.MessageTypeEnum.ERROR);
                                            return;
                                        }
                                    }

                                    AppConfig.AddMarketplaceUrl(marketplacePath);
                                }
                                else
                                {
                                    if (!File.Exists(marketplacePath))
                                    {
                                        StaticMethods.ShowMessageBox("Error: Marketplace not found", StaticMethods.MessageTypeEnum.ERROR);
                                        return;
                                    }

                                    AppConfig.AddMarketplaceFile(marketplacePath);
                                }

                                // Reloads from configuration so the new marketplace appears.
                                // Afterwards the first configured marketplace is selected again.
                                this.PopulateMarketplace();
                            }
                        },
                    true);
            }
        }

        /// <summary>
        /// Gets the RemoveMarketplaceCommand
        /// </summary>
        public RelayCommand RemoveMarketplaceCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                        {
                            // The name shown in the confirmation and the name used for the lookup
                            // below both come from the currently selected marketplace.
                            var confirmationWindow = new ConfirmationWindow("Remove Marketplace", "Are you sure you want to remove " + XmlSelectedMarketplace.Metadata.MarketplaceName + " marketplace", StaticMethods.MessageTypeEnum.WARNING);
                            confirmationWindow.Owner = Application.Current.MainWindow;
                            var result = confirmationWindow.ShowDialog();

                            if (result.HasValue && result.Value)
                            {
                                // The location comes from the map filled by PopulateMarketplace.
                                // The dictionary indexer throws KeyNotFoundException if that name
                                // was never recorded, for example for a marketplace opened only
                                // through SelectedXmlFile.
                                AppConfig.RemoveMarketplaceFile(_marketplaceNameToURL[XmlSelectedMarketplace.Metadata.MarketplaceName]);
                                this.PopulateMarketplace();
                            }
                        },
                    true);
            }
        }

        /// <summary>
        /// Gets or sets the Actions
        /// </summary>
        public List<string> Actions
        {
            get
            {
                // Built on first read with four fixed entries, so index 0 is All and index 3 is
                // Updates and Downloads. A list assigned through the setter replaces them and
                // raises no change notification.
                if ((this._actions == null))
                {
                    this._actions = new List<string>();
                    this._actions.Add("All");
                    this._actions.Add("Updates Only");
                    this._actions.Add("Downloads Only");
                    this._actions.Add("Updates and Downloads");
                }

                return this._actions;
            }

            set
            {
                this._actions = value;
            }
        }

        /// <summary>
        /// Gets or sets the NewMarketplaceUrl
        /// </summary>
        public string NewMarketplaceUrl { get; set; }

        /// <summary>
        /// Gets or sets the SelectedXMLFile
        /// </summary>
        public string SelectedXmlFile
        {
            get
            {
                return _selectedXmlFile;
            }

            set
            {
                // The path is stored before loading, so it is kept even when parsing fails. On
                // success the parsed marketplace becomes the selection, but it is not added to
                // XmlMarketplaces or to the name map.
                _selectedXmlFile = value;
                try
                {
                    var xmlSerializer = new XmlSerializer(typeof(XmlMarketplaceViewModel));
                    using (XmlReader sr = XmlReader.Create(value, this.mMarketplaceReaderSettings))
                    {
                        this.XmlSelectedMarketplace = (XmlMarketplaceViewModel)xmlSerializer.Deserialize(sr);
                    }
                }
                catch (Exception ex)
                {
                    this.Logger.TraceException(ex);
                    StaticMethods.ShowMessageBox("Error: " + ex.Message + "\nFile: " + this._selectedXmlFile, StaticMethods.MessageTypeEnum.ERROR);
                    Messenger.Instance.Send("MainPageSourceChanged", "Pages/MainPage.xaml");
                    this.Logger.TraceVerbose("Navigating to 'Pages/MainPage.xaml'");
                }
            }
        }

        /// <summary>
        /// Gets or sets the ShowRemoveMarketplaceBtn
        /// </summary>
        public object ShowRemoveMarketplaceBtn
        {
            // Typed as object and holds a Visibility value, set by the XmlSelectedMarketplace
            // setter, so a Visibility binding receives it directly.
            get
            {
                return this._showRemoveMarketplaceBtn;
            }

            set
            {
                this._showRemoveMarketplaceBtn = value;
                this.RaisePropertyChanged("ShowRemoveMarketplaceBtn");
            }
        }

        /// <summary>
        /// Gets or sets the XmlSelectedMarketplace
        /// </summary>
        public XmlMarketplaceViewModel XmlSelectedMarketplace
        {
            get
            {
                return this._xmlSelectedMarketplace;
            }

            set
            {
                // The dropdown indexes are read before the change notification and written back
                // after it, so anything bound controls set during the notification is replaced by
                // the values the marketplace held. A null value throws here, before the field
                // changes.
                var catIndex = value.CategoryDropdownIndex;
                var actIndex = value.ActionDropdownIndex;

                this._xmlSelectedMarketplace = value;

                this.RaisePropertyChanged("XmlSelectedMarketplace");

                this._xmlSelectedMarketplace.CategoryDropdownIndex = catIndex;
                this._xmlSelectedMarketplace.ActionDropdownIndex = actIndex;

                // Only the marketplace whose name equals this literal hides the remove button, and
                // every other marketplace shows it. string.Equals compares case-sensitively, so a
                // name that differs only in letter case shows the button.
                if (_xmlSelectedMarketplace.Metadata.MarketplaceName.Equals("Obrotro Marketplace"))
                {
                    this.ShowRemoveMarketplaceBtn = Visibility.Hidden;
                }
                else
                {
                    this.ShowRemoveMarketplaceBtn = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Gets or sets the XmlMarketplaces
        /// </summary>
        public ObservableCollection<XmlMarketplaceViewModel> XmlMarketplaces
        {
            get
            {
                return this._xmlMarketplaces;
            }

            set
            {
                this._xmlMarketplaces = value;
                this.RaisePropertyChanged("XmlMarketplaces");
            }
        }

        /// <summary>
        /// Gets or sets the SelectedTemplate
        /// </summary>
        public MarketplaceTemplateViewModel SelectedTemplate
        {
            get
            {
                return this._selectedTemplate;
            }

            set
            {
                // A template's Action command sets this before it starts downloading.
                this._selectedTemplate = value;
                this.RaisePropertyChanged("SelectedTemplate");
            }
        }

        /// <summary>
        /// Defines the <see cref="Nested" />
        /// </summary>
        private class Nested
        {
            /// <summary>
            /// Defines the mInstance
            /// </summary>
            internal static readonly MarketplaceXMLViewerPageViewModel mInstance = new MarketplaceXMLViewerPageViewModel();

            /// <summary>
            /// An explicit static constructor keeps the runtime from initializing mInstance early.
            /// The singleton is therefore created on the first access to Instance, and type
            /// initialization runs that creation only once, even across threads.
            /// </summary>
            static Nested()
            {
            }
        }
    }
}
