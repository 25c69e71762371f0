using System.Windows;
using System.Windows.Controls;
using LormeRia.AppConfiguration;
using LormeRia.Utilities;
using LormeRia.ViewModel;

namespace LormeRia.Pages
{
    /// <summary>
    /// The main page: the Templates and Template Builder tabs and the Marketplace button.
    /// </summary>
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// The tab shown when the page loads; it follows the user's choice of tab.
        /// </summary>
        public static StaticMethods.MainPageTabName CurrentTabName { get; set; }

        public MainPage()
        {
            InitializeComponent();
            Tabs.SelectedIndex = (int)CurrentTabName;
            // Attached after the first selection, so only the user's choice is recorded.
            Tabs.SelectionChanged += Tabs_SelectionChanged;
        }

        private void Tabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes of the lists inside the tabs bubble up here too.
            if (e.Source == Tabs)
            {
                CurrentTabName = (StaticMethods.MainPageTabName)Tabs.SelectedIndex;
            }
        }

        private void MarketplaceButton_Click(object sender, RoutedEventArgs e)
        {
            Messenger.Instance.Send("MainPageSourceChanged", "Pages/MarketplacePage.xaml");
            Tracing.Instance.Logger.TraceVerbose("Navigating to 'Pages/MarketplacePage.xaml'");
            MainViewModel.Instance.MarketplaceXmlFile = AppConfig.GetDefaultMarketplaceURL();
        }
    }
}
