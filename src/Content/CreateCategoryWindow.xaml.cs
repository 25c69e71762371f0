/*
 * Dialog for naming a new category. Its view model checks the typed name against the categories
 * that exist when the dialog opens.
 */
using System.Windows;
using LormeRia.Pages;
using LormeRia.Utilities;
using System.Collections.Generic;

namespace LormeRia.Content
{
    internal class CreateCategoryWindowViewModel : ViewModelBase
    {
        string _categoryString;

        private List<string> _categories;

        /// <summary>
        /// Takes a lowercased, trimmed snapshot of TemplateBuilderViewModel.Instance.Categories, so
        /// categories added after construction are not seen.
        /// </summary>
        public CreateCategoryWindowViewModel()
        {
            _categoryString = "";
            _categories = new List<string>();
            foreach (var category in TemplateBuilderViewModel.Instance.Categories)
            {
                _categories.Add(category.ToLower().Trim());
            }
        }

        public string CategoryString
        {
            get
            {
                return _categoryString;
            }
            set
            {
                _categoryString = value;
                RaisePropertyChanged("CategoryString");
                RaisePropertyChanged("CategoryExists");
                RaisePropertyChanged("IsCategoryValid");
            }
        }

        public bool CategoryExists
        {
            get
            {
                // Compares in the same normalized form, so with an existing "Privacy" the input "
                // privacy " counts as existing.
                return _categories.Contains(CategoryString.ToLower().Trim());
            }
        }

        public bool IsCategoryValid
        {
            get
            {
                // The || short-circuits, so CategoryExists is evaluated only once the string is
                // known to be non-blank. Blank names and existing names are both invalid.
                return
                    !(string.IsNullOrEmpty(CategoryString)
                      || string.IsNullOrWhiteSpace(CategoryString)
                      || CategoryExists
                      );
            }
        }
    }
    /// <summary>
    /// Interaction logic for CreateCategoryWindow.xaml
    /// </summary>
    public partial class CreateCategoryWindow : Window
    {
        public CreateCategoryWindow()
        {
            InitializeComponent();
            DataContext = new CreateCategoryWindowViewModel();
        }

        private void DoneButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
