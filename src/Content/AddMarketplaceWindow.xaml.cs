/*
 * Dialog that collects a marketplace URL. Its view model recomputes the validity flags from the
 * URL on every read, and the Done button only closes the dialog with DialogResult true.
 */
using System.Windows;
using LormeRia.Utilities;

namespace LormeRia.Content
{
    internal class AddMarketplaceWindowViewModel : ViewModelBase
    {
        private string _marketplaceUrl;
        public AddMarketplaceWindowViewModel()
        {
            MarketplaceUrl = null;
        }

        public string MarketplaceUrl
        {
            get
            {
                return _marketplaceUrl;
            }
            set
            {
                // Both derived flags are notified here because they have no backing fields and
                // change whenever the URL changes.
                _marketplaceUrl = value;
                RaisePropertyChanged("MarketplaceUrl");
                RaisePropertyChanged("IsMarketplaceValid");
                RaisePropertyChanged("IsMarketplaceInvalid");

            }
        }
        public bool IsMarketplaceValid
        {
            get
            {
                // Valid means non-blank and ending in ".xml", matched case-sensitively, so
                // "feed.xml" passes while "feed.XML" and "feed.xml?x=1" fail.
                if (string.IsNullOrWhiteSpace(MarketplaceUrl) || MarketplaceUrl.EndsWith(".xml") == false)
                {
                    return false; //Flag for invalid URL
                }
                return true;
            }
        }
        public bool IsMarketplaceInvalid
        {
            get { return !IsMarketplaceValid; }
        }
    }
    /// <summary>
    /// Interaction logic for AddMarketplaceWindow.xaml
    /// </summary>
    public partial class AddMarketplaceWindow : Window
    {
        public AddMarketplaceWindow()
        {
            InitializeComponent();
            DataContext = new AddMarketplaceWindowViewModel();
        }

        private void DoneButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
