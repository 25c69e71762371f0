using LormeRia.Utilities;
using LormeRia.Content;
using System.Windows.Controls;
using System.Xml.Serialization;
using System.Windows.Markup;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Interop;
using System.Security.Principal;
using System.Windows.Threading;

namespace LormeRia.Pages
{
    /// <summary>
    /// The user control to the Optimizer template editing view.
    /// </summary>
    public partial class TemplateViewerPage : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the TemplateViewerPage class.
        /// </summary>
        public TemplateViewerPage()
        {
            InitializeComponent();
            // Every page instance binds to the one shared view model, so state such as filters and
            // selections survives the page being recreated.
            this.DataContext = XMLViewerPageViewModel.Instance;
        }
    }
}
