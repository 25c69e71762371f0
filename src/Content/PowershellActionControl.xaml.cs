/*
 * Code-behind that only loads the control's XAML markup and sets no data context of its own.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using LormeRia.AppConfiguration;
using LormeRia.Models;
using LormeRia.Pages;
using LormeRia.Utilities;

namespace LormeRia.Content
{
    public partial class PowershellActionControl
    {
        public PowershellActionControl()
        {
            InitializeComponent();
        }
    }
}
