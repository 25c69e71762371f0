/*
 * Lets the user fill a scheduled-task action by picking from a list. The button opens the SchTasks
 * picker and copies the chosen task's name and folder path into the action's parameters and into
 * the two text boxes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using LormeRia.AppConfiguration;
using LormeRia.Pages;
using LormeRia.Utilities;


namespace LormeRia.Content
{
    public partial class ScheduledTaskActionControl {
        public ScheduledTaskActionControl()
        {
            InitializeComponent();
        }

        private void SelectButton_Click(object sender, RoutedEventArgs e)
        {
            // "SchTasks" matches the kind name that PickListWindowViewModel switches on. The owner
            // is the main window, and ShowDialog blocks until the picker closes.
            PickListWindow pickListWindow = new PickListWindow("SchTasks");
            pickListWindow.Owner = Application.Current.MainWindow;
            bool? result = pickListWindow.ShowDialog();

            // Only a confirmed dialog applies a selection; the picker confirms only with a row
            // selected.
            if (result != null && result == true)
            {
                // The cast assumes the SchTasksData grid holds SchTaskModelClass rows. Path is the
                // folder part ending in a backslash, as cut by PickListWindowViewModel.
                PickListWindowViewModel.SchTaskModelClass selectedItem = (PickListWindowViewModel.SchTaskModelClass)pickListWindow.SchTasksData.SelectedItem;
                ((Pages.Action)DataContext).Params.Name = selectedItem.Name;
                ((Pages.Action)DataContext).Params.Path = selectedItem.Path;
                SchTaskName.Text = selectedItem.Name;
                SchTaskPath.Text = selectedItem.Path;
            }
        }
    }
}
