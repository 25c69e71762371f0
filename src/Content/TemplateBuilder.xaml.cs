using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using LormeRia.Utilities;


namespace LormeRia.Content
{
    public partial class TemplateBuilder
    {
        /// <summary>
        /// Loads the XAML and binds to TemplateBuilderViewModel.Instance rather than creating a
        /// view model of its own.
        /// </summary>
        public TemplateBuilder()
        {
            InitializeComponent();
            DataContext = TemplateBuilderViewModel.Instance;
        }
    }
}
