/*
 * Settings page code-behind that uses a new settings view model as its data context and handles
 * hyperlink clicks by logging the link and starting a process for its absolute URI.
 */
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Navigation;
using LormeRia.Utilities;
using LormeRia.ViewModel;

namespace LormeRia.Pages
{
    public partial class SettingsPage : UserControl
    {
        public SettingsPage()
        {
            InitializeComponent();

            this.DataContext = new SettingPageViewModel();
        }

        public void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Tracing.Instance.Logger.TraceVerbose("Link was selected: {0}", e.Uri.AbsoluteUri);
      
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            // Marking the event handled stops the navigation request from routing further.
            e.Handled = true;
        }
    }
}
