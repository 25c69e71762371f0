namespace LormeRia.ViewModel
{
    using Pages;
    using Content;
    

/// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// Initializes the view models used by the bindings.
        /// </summary>
        static ViewModelLocator()
        {
            #region Main ViewModel
        // Reading each Instance forces the singletons to be created when the locator type is first
        // used. The locals exist only for that side effect. MainViewModel must exist before any
        // page sends "MainPageSourceChanged".
        var main = MainViewModel.Instance;
            #endregion Main ViewModel

            #region Pages
            var xmlViewerPageViewModel = XMLViewerPageViewModel.Instance;
            var marketplaceXMLViewerPageViewModel = MarketplaceXMLViewerPageViewModel.Instance;
            var templateBuilderPageViewModel = TemplateBuilderPageViewModel.Instance;
            #endregion

            #region Content
            var recentTemplatesViewModel = RecentTemplatesViewModel.Instance;
            #endregion Content

        }

        #region Main ViewModel
        /// <summary>
        /// Gets the MainVM ViewModel.
        /// </summary>
        /// <value>
        /// The MainVM ViewModel.
        /// </value>
        public MainViewModel Main
        {
            get
            {
                return MainViewModel.Instance;
            }
        }

        #region Pages

        public MarketplaceXMLViewerPageViewModel Marketplace
        {
            get
            {
                return MarketplaceXMLViewerPageViewModel.Instance;
            }
        }
        #endregion

        #endregion Main ViewModel

        /// <summary>
        /// Cleanup.
        /// </summary>
        public static void Cleanup()
        {
        }

    }
}
