/*
 * Single shared view model for the main window: it holds the page shown in the main area and the
 * paths of three XML files, and broadcasts each change through Messenger. Navigation goes through
 * the "MainPageSourceChanged" message, which the constructor subscribes to and turns into a new
 * relative Source, so any sender can change the page. SettingsCommand remembers the page being
 * left so BackCommand can return to it.
 */
namespace LormeRia.ViewModel
{
    using System;
    using System.Runtime.CompilerServices;
    using LormeRia.AppConfiguration;
    using LormeRia.Utilities;

    public class MainViewModel : ViewModelBase
    {
        private string _xmlFile;
        private string _marketplaceXmlFile;
        private string _templateBuilderXmlFile;

        private string _currentPage;

        private MainViewModel()
        {
            // Register the message
            Messenger.Instance.Register("MainPageSourceChanged", (parameter) => Source = new Uri(parameter, UriKind.Relative));
        }

        public static MainViewModel Instance
        {
            get {
                    // The instance is built on the first read of this property, because Nested has
                    // an explicit static constructor and so its field is initialized only when
                    // Nested is first used.
                    return Nested.mInstance;
                }
        }

        #region Properties

        private Uri _source = new Uri("Pages/MainPage.xaml", UriKind.Relative);

        public Uri Source
        {
            get { return _source; }
            set
            {
                _source = value;
                RaisePropertyChanged();
            }
        }


        public string XmlFile
        {
            get { return _xmlFile; }
            // Every assignment, even of the same path, updates AppConfig.TplFile, raises the
            // change and broadcasts "XMLFileChanged". The two setters below do the same without
            // touching AppConfig.
            set
            {
                _xmlFile = value;
                AppConfig.TplFile = value;
                RaisePropertyChanged();
                Messenger.Instance.Send("XMLFileChanged", value);
            }
        }

        public string MarketplaceXmlFile
        {
            get { return _marketplaceXmlFile; }
            set
            {
                _marketplaceXmlFile = value;
                RaisePropertyChanged();
                Messenger.Instance.Send("MarketplaceXMLFileChanged", value);
            }
        }

        public string TemplateBuilderXmlFile
        {
            get { return _templateBuilderXmlFile; }
            set
            {
                _templateBuilderXmlFile = value;
                RaisePropertyChanged();
                Messenger.Instance.Send("TemplateBuilderXMLFileChanged", value);
            }
        }

        /// <summary>
        /// Navigate to settings
        /// </summary>
        public RelayCommand SettingsCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                        // The current page is saved so BackCommand can return to it. Pressing
                        // Settings while already on Settings keeps the page saved before.
                        if (Source.OriginalString != "Pages/SettingsPage.xaml")
                        {
                            CurrentPage = Source.OriginalString;
                        }
                        Messenger.Instance.Send("MainPageSourceChanged", "Pages/SettingsPage.xaml");
                        Logger.TraceVerbose("Navigating to 'Pages/SettingsPage.xaml'");
                });
            }
        }

        public RelayCommand BackCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Example: from the main page, Settings stores "Pages/MainPage.xaml", and Back
                    // sends it and logs it before clearing it, so the log shows the target page.
                    Messenger.Instance.Send("MainPageSourceChanged", CurrentPage);
                    Logger.TraceVerbose("Navigating to '{0}'", CurrentPage);
                    CurrentPage = null;
                });
            }
        }

        public string CurrentPage
        {
            get { return _currentPage; }
            private set
            {
                // Raises the event only on a real change, so clearing a page that is already empty
                // raises nothing.
                if (_currentPage != value)
                {
                    _currentPage = value;
                    RaisePropertyChanged();
                }
            }
        }
        #endregion

        private class Nested
        {
            internal static readonly MainViewModel mInstance = new MainViewModel();

            static Nested()
            {
            }
        }
    }
}
