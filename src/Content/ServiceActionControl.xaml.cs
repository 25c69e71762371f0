/*
 * Fills a service action from a picker. The button opens the Services list and writes the chosen
 * service's name into the action's parameters and into the name text box.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using LormeRia.Pages;
using LormeRia.Utilities;


namespace LormeRia.Content
{
    public partial class ServiceActionControl
    {
        public ServiceActionControl()
        {
            InitializeComponent();
        }

        private void SelectButton_Click(object sender, RoutedEventArgs e)
        {
            PickListWindow pickListWindow = new PickListWindow("Services");
            pickListWindow.Owner = Application.Current.MainWindow;
            bool? result = pickListWindow.ShowDialog();

            // The picker confirms only with a row selected.
            if (result != null && result == true)
            {
                // This is the ServiceName member from Get-Service, not the display name. The cast
                // assumes the ServicesData grid holds ServiceModelClass rows.
                String selectedServiceName = ((PickListWindowViewModel.ServiceModelClass) pickListWindow.ServicesData.SelectedItem).Name;
                ((Pages.Action)DataContext).Params.Name = selectedServiceName;
                ServiceName.Text = selectedServiceName;
            }
        }
    }
}
