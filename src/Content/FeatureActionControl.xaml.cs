/*
 * Lets the user pick a Windows feature for an action. The button opens PickListWindow in its
 * "Features" mode, and on a confirmed pick it copies the feature name to the action's parameters
 * and to the name box.
 */
namespace LormeRia.Content
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for FeatureActionControl.xaml
    /// </summary>
    public partial class FeatureActionControl : UserControl
    {
        public FeatureActionControl()
        {
            this.InitializeComponent();
        }

        private void SelectButton_Click(object sender, RoutedEventArgs e)
        {
            var newWindow = new PickListWindow("Features");
            newWindow.Owner = Application.Current.MainWindow;
            var uiResult = newWindow.ShowDialog();

            if (uiResult.HasValue)
            {
                if (uiResult.Value)
                {
                    // The picker confirms only with a row selected.
                    var selectedItem = (PickListWindowViewModel.WindowsFeatureModelClass)newWindow.WindowsFeaturesData.SelectedItem;
                    // The DataContext must be a Pages.Action with non-null Params, or the cast or
                    // the assignment fails.
                    string selectedValue = selectedItem.FeatureName;
                    ((Pages.Action)this.DataContext).Params.Name = selectedValue;
                    this.WindowsFeatureName.Text = selectedValue;
                }
            }
        }
    }
}
