/*
 * Lets the user choose an item from the "UWP" pick list window and stores its display name in the
 * bound Action's parameters.
 */
using LormeRia.Models;
using System.Windows;
using System.Windows.Controls;

namespace LormeRia.Content
{
    /// <summary>
    /// Interaction logic for UWPActionControl.xaml
    /// </summary>
    public partial class UWPActionControl : UserControl
    {
        public UWPActionControl()
        {
            InitializeComponent();
        }

        private void SelectButton_Click(object sender, RoutedEventArgs e)
        {
            var pickListWindow = new PickListWindow("UWP");
            pickListWindow.Owner = Application.Current.MainWindow;
            if (pickListWindow.ShowDialog() == true)
            {
                PickListWindowViewModel.UWPModelClass selectedUWPData =
                        (PickListWindowViewModel.UWPModelClass)pickListWindow.UWPData.SelectedItem;
                // The name goes to the DataContext Action's Params.Name and is also put straight
                // into the UWPName text box.
                string uwpName = selectedUWPData.DisplayName;
                ((Pages.Action)(this.DataContext)).Params.Name = uwpName;
                UWPName.Text = uwpName;
            }
        }
    }
}
