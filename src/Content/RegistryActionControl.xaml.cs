/*
 * Code-behind that only loads the control's XAML markup and holds no logic of its own.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using LormeRia.Pages;
using LormeRia.Utilities;


namespace LormeRia.Content
{
    public partial class RegistryActionControl
    {
        public RegistryActionControl()
        {
            InitializeComponent();
        }
    }
}
