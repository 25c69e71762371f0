/*
 * Represents one template entry read from a marketplace XML document by XmlSerializer, and exposes
 * its fields as change-notifying properties for data binding. ActionStatus is worked out on first
 * read by comparing the template's Version with the version in the local template metadata that
 * has the same Id, and the result is kept in a field until it is set again. TemplateStatus,
 * IsToolTipEnabled and the Action command all branch on that status: an up-to-date template is
 * opened in the viewer, and any other template is downloaded into the local templates directory.
 * When a template goes from update-available to up to date, the setter lowers the update counter
 * on the marketplace page view model singleton.
 */
namespace LormeRia.Pages
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using AppConfiguration;
    using Content;
    using Models;
    using Utilities;
    using ViewModel;

    /// <summary>
    /// XmlSerializer maps a template element onto this class, and each property with an XmlElement
    /// attribute reads the child element of that lower-case name.
    /// </summary>
    [XmlRoot(ElementName = "template")]
    public class MarketplaceTemplateViewModel : PropertyChangedNotifier
    {
        #region Properties

        /// <summary>
        /// Defines the _id
        /// </summary>
        private string _id;

        /// <summary>
        /// Holds the raw version text from the XML. The ActionStatus getter parses it with
        /// System.Version, so it must be dot-separated integers such as 1.2.0 by the time the
        /// status is computed.
        /// </summary>
        private string _version;

        /// <summary>
        /// Defines the _displayName
        /// </summary>
        private string _displayName;

        /// <summary>
        /// Defines the _url
        /// </summary>
        private string _url;

        /// <summary>
        /// Defines the _author
        /// </summary>
        private string _author;

        /// <summary>
        /// Defines the _description
        /// </summary>
        private string _description;

        /// <summary>
        /// Defines the _category
        /// </summary>
        private string _category;

        /// <summary>
        /// Defines the _checksum
        /// </summary>
        private string _checksum;

        /// <summary>
        /// Defines the _actionStatus
        /// </summary>
        private ActionStatusEnum _actionStatus;

        /// <summary>
        /// Holds the updatedate element exactly as written. Nothing parses it as a date, so
        /// AuthorVersionUpdatDateString shows the raw text.
        /// </summary>
        private string _updatedDate;

        /// <summary>
        /// Gets or sets the Id
        /// </summary>
        [XmlElement(ElementName = "id")]
        public string Id
        {
            get
            {
                return this._id;
            }

            set
            {
                this._id = value;
                // Each setter raises its change notification with the property name as a string
                // literal, so renaming a property also means editing that string, or bindings stop
                // refreshing.
                this.RaisePropertyChanged("Id");
            }
        }

        [XmlElement(ElementName = "version")]
        public string Version
        {
            get
            {
                return this._version;
            }

            set
            {
                this._version = value;
                this.RaisePropertyChanged("Version");
            }
        }

        /// <summary>
        /// Gets or sets the DisplayName
        /// </summary>
        [XmlElement(ElementName = "displayname")]
        public string DisplayName
        {
            get
            {
                return this._displayName;
            }

            set
            {
                this._displayName = value;
                this.RaisePropertyChanged("DisplayName");
            }
        }

        /// <summary>
        /// Gets or sets the Description
        /// </summary>
        [XmlElement(ElementName = "description")]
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
            }
        }

        /// <summary>
        /// Gets or sets the Category
        /// </summary>
        [XmlElement(ElementName = "category")]
        public string Category
        {
            get
            {
                return this._category;
            }

            set
            {
                this._category = value;
                this.RaisePropertyChanged("Category");
            }
        }

        /// <summary>
        /// Gets or sets the Author
        /// </summary>
        [XmlElement(ElementName = "author")]
        public string Author
        {
            get
            {
                return this._author;
            }

            set
            {
                this._author = value;
                this.RaisePropertyChanged("Author");
            }
        }

        [XmlElement(ElementName = "updatedate")]
        public string UpdateDate
        {
            get
            {
                return this._updatedDate;
            }

            set
            {
                this._updatedDate = value;
                this.RaisePropertyChanged("UpdateDate");
            }
        }
        /// <summary>
        /// Gets or sets the URL
        /// </summary>
        [XmlElement(ElementName = "url")]
        public string Url
        {
            get
            {
                return this._url;
            }

            set
            {
                this._url = value;
                this.RaisePropertyChanged("Url");
            }
        }

        /// <summary>
        /// Gets or sets the Checksum
        /// </summary>
        [XmlElement(ElementName = "checksum")]
        public string Checksum
        {
            get
            {
                return this._checksum;
            }

            set
            {
                this._checksum = value;
                this.RaisePropertyChanged("Checksum");
            }
        }

        /// <summary>
        /// Gets the AuthorVersionUpdatDateString
        /// </summary>
        [XmlIgnore]
        public string AuthorVersionUpdatDateString
        {
            get
            {
                // Builds the single info line for the template. Author and version come from the
                // backing fields, the date comes through UpdateDate, and null parts join as empty
                // text. For example, author X, version 1.2 and date D give "Created By: X
                // Version: 1.2     Last Updated: D".
                return "Created By: " + _author + "     Version: " + _version+"     Last Updated: "+UpdateDate;
            }
        }

        /// <summary>
        /// Gets or sets the ActionStatus
        /// </summary>
        public ActionStatusEnum ActionStatus
        {
            get
            {
                // A status other than NONE is cached and returned unchanged. The lookup below runs
                // only while the status is NONE, and it stores its result, so this getter never
                // returns NONE.
                if (!this._actionStatus.Equals(ActionStatusEnum.NONE))
                {
                    return this._actionStatus;
                }

                // Matches local metadata to this template by Id, ignoring case (the third argument
                // of string.Compare). If GetMetaDataList(false) returns null, the ?. gives null
                // and the template counts as not downloaded.
                TemplateMetaData data =
                    LocalTemplates.Instance.GetMetaDataList(false)
                        ?.FirstOrDefault(x => string.Compare(x.Id, this.Id, true) == 0);
                if (data != null)
                {
                    // System.Version throws on null or on text that is not two to four
                    // dot-separated integers. Such a version in the marketplace XML therefore
                    // surfaces as an exception from this getter.
                    Version currentVersion = new Version(this.Version);
                    // A local version equal to or newer than the marketplace version means up to
                    // date. For example, local 1.2.0 against marketplace 1.1.5 gives UPTODATE.
                    // Local 1.0 against 1.1 gives UPDATEAVAILABLE, and so does metadata with no
                    // TemplateVersion.
                    if (data.TemplateVersion != null && new Version(data.TemplateVersion) >= currentVersion)
                    {
                        this._actionStatus = ActionStatusEnum.UPTODATE;
                    }
                    else
                    {
                        this._actionStatus = ActionStatusEnum.UPDATEAVAILABLE;
                    }

                    return this._actionStatus;
                }

                // No matching local metadata means the template has not been downloaded yet.
                this._actionStatus = ActionStatusEnum.DOWNLOADAVAILABLE;
                return this._actionStatus;
            }

            set
            {
                // Only a template that needed an update lowers the count of templates to update.
                bool neededUpdate = this._actionStatus == ActionStatusEnum.UPDATEAVAILABLE;
                this._actionStatus = value;
                if (value == ActionStatusEnum.UPTODATE && neededUpdate)
                {
                    MarketplaceXMLViewerPageViewModel.Instance.TemplateNumNeedUpdate = MarketplaceXMLViewerPageViewModel.Instance.TemplateNumNeedUpdate - 1;
                }

                // TemplateStatus and IsToolTipEnabled have no setters of their own. These
                // notifications are what make bindings read them again after the status changes.
                this.RaisePropertyChanged("LocalTemplates");
                this.RaisePropertyChanged("TemplateStatus");
                this.RaisePropertyChanged("ButtonColor");
                this.RaisePropertyChanged("IsButtonEnabled");
                this.RaisePropertyChanged("IsToolTipEnabled");
            }
        }

        /// <summary>
        /// Gets the TemplateStatus
        /// </summary>
        [XmlIgnore]
        public string TemplateStatus
        {
            get
            {
                // Goes through the ActionStatus getter, so the first binding to this property can
                // trigger the local metadata lookup. "Open" covers UPTODATE and any other value.
                if (this.ActionStatus.Equals(ActionStatusEnum.DOWNLOADAVAILABLE))
                {
                    return "Download";
                }

                if (this.ActionStatus.Equals(ActionStatusEnum.UPDATEAVAILABLE))
                {
                    return "Update";
                }

                return "Open";
            }
        }
        #endregion

        #region Binding Properties

        /// <summary>
        /// Gets the IsToolTipEnabled
        /// </summary>
        [XmlIgnore]
        public bool IsToolTipEnabled
        {
            get
            {
                // The tooltip is enabled only for templates already up to date, which are the ones
                // the Action command opens instead of downloading.
                return this.ActionStatus.Equals(ActionStatusEnum.UPTODATE);
            }
        }

        /// <summary>
        /// Gets the Action
        /// </summary>
        public RelayCommand Action
        {
            get
            {
                // Every read of Action builds a new command whose lambda captures this template,
                // so it always acts on the template the binding came from.
                return new RelayCommand(
                    () =>
                    {
                        // An up-to-date template is opened: its local file path, found by
                        // DisplayName, is given to the Main view model of a new ViewModelLocator.
                        // The page then navigates to the template viewer only when
                        // AppConfig.TplFile is non-empty.
                        if (this.ActionStatus == ActionStatusEnum.UPTODATE)
                        {
                            try
                            {
                                ViewModelLocator locator = new ViewModelLocator();
                                string filePath = LocalTemplates.Instance.GetTemplateFilePath(this.DisplayName);
                                locator.Main.XmlFile = filePath;

                                if (!string.IsNullOrEmpty(AppConfig.TplFile))
                                {
                                    Messenger.Instance.Send("MainPageSourceChanged", "Pages/TemplateViewerPage.xaml");
                            }
                        }
                            catch (Exception ex)
                            {
                                // Any exception from the path lookup or the load is shown in a
                                // message box, not passed out of the command.
                                StaticMethods.ShowMessageBox(ex.Message, StaticMethods.MessageTypeEnum.ERROR);
                            }
                        }
                        else
                        {
                            // For a download or an update, the template is recorded as the page's
                            // SelectedTemplate first. It stays selected even when the download
                            // below fails and returns early.
                            MarketplaceXMLViewerPageViewModel.Instance.SelectedTemplate = this;
                            using (MemoryStream downloadStream = new MemoryStream())
                            {
                                string error;
                                // The file name is the last segment of the Url, so a URL ending in
                                // /name.xml is saved as name.xml in the local templates directory.
                                // File.WriteAllBytes overwrites an existing file of that name,
                                // which is how an update replaces the older copy.
                                string outputPath = Path.Combine(
                                    AppConfig.LocalTemplatesDir,
                                    Path.GetFileName(this.Url));
                                // The result is checked through the out error string. Any
                                // non-empty value aborts before anything is written to disk.
                                XmlFileDownloader.DownloadFile(
                                    new Uri(this.Url),
                                    downloadStream,
                                    out error);

                                if (!string.IsNullOrEmpty(error))
                                {
                                    StaticMethods.ShowMessageBox("Error: Template URL cannot be reached", StaticMethods.MessageTypeEnum.ERROR);
                                    return;
                                }

                                byte[] content = downloadStream.ToArray();
                                // An empty body is also reported as unreachable, so a zero-byte
                                // file never replaces an existing template.
                                if (content.Length == 0)
                                {
                                    StaticMethods.ShowMessageBox("Error: Template URL cannot be reached", StaticMethods.MessageTypeEnum.ERROR);
                                    return;
                                }

                                // The order matters. The file is written first, then listeners get
                                // the new path, and only then is the status set to UPTODATE. That
                                // last step lowers the page's update count if this was an update,
                                // and it refreshes the button.
                                File.WriteAllBytes(outputPath, content);
                                Messenger.Instance.Send("TemplateBuilderXMLFileChanged", outputPath);
                                this.ActionStatus = ActionStatusEnum.UPTODATE;
                            }
                        }
                    },
                    true);
            }
        }
        #endregion
    }
}
