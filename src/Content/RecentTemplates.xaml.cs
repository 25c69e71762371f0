/*
 * Loads the XAML and binds to the shared RecentTemplatesViewModel instance, so every instance
 * shows the same recent list.
 */
using System.Windows.Controls;

namespace LormeRia.Content
{
    /// <summary>
    ///     Interaction logic for RecentTemplates.xaml
    /// </summary>
    public partial class RecentTemplates
    {
        public RecentTemplates()
        {
            InitializeComponent();
            DataContext = RecentTemplatesViewModel.Instance;
        }
    }
}
