/*
 * Shows a modal list from which the user picks one item. The type string passed in goes to
 * PickListWindowViewModel, which decides what is listed. Both the pick button and a double-click
 * set DialogResult and close the window, and the opener reads the choice from the grid's
 * SelectedItem afterwards.
 */
namespace LormeRia.Content
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for PickListWindow.xaml
    /// </summary>
    public partial class PickListWindow : Window
    {
        public PickListWindow()
            : this(null)
        {
        }

        public PickListWindow(String type)
        {
            this.InitializeComponent();
            this.DataContext = new PickListWindowViewModel(type);
        }

        private void PickButton_Click(object sender, RoutedEventArgs e)
        {
            // The grid that is read depends on the text of PickType: 'Services', 'SchTasks',
            // 'Features' or 'UWP', matched case-sensitively. Any other text, no selection, or an
            // item of another type leaves the result null.
            Object result = null;

            if (this.PickType.Text.Equals("Services"))
            {
                 result = ServicesData.SelectedItem as Content.PickListWindowViewModel.ServiceModelClass;
            }
            else if (this.PickType.Text.Equals("SchTasks"))
            {
                result = SchTasksData.SelectedItem as Content.PickListWindowViewModel.SchTaskModelClass;
            }
            else if (this.PickType.Text.Equals("Features"))
            {
                result = WindowsFeaturesData.SelectedItem as Content.PickListWindowViewModel.WindowsFeatureModelClass;
            }
            else if (this.PickType.Text.Equals("UWP"))
            {
                result = UWPData.SelectedItem as Content.PickListWindowViewModel.UWPModelClass;
            }


            // A null result closes with false, so the opener sees a cancel.
            if (result == null)
            {
                this.DialogResult = false;
            }
            else
            {
                this.DialogResult = true;
            }

            this.Close();
        }

        /// <summary>
        /// Double-click confirms the selected row; with no row selected it does nothing.
        /// </summary>
        private void GridData_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (((DataGrid)sender).SelectedItem == null)
            {
                return;
            }

            this.DialogResult = true;

            this.Close();
        }
    }
}
