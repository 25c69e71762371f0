/*
 * Loads the XAML and gives each new instance its own PredefiniedTemplatesViewModel as data
 * context, so instances share no view-model state.
 */
using System.Windows;
using System.Windows.Controls;
using LormeRia.Utilities;

namespace LormeRia.Content
{
    /// <summary>
    /// PredefiniedTemplates.xaml interaction logic
    /// </summary>
    public partial class PredefiniedTemplates
    {
        public PredefiniedTemplates()
        {
            InitializeComponent();
            DataContext = new PredefiniedTemplatesViewModel();
        }
    }
}
