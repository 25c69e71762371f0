/*
 * Dialog that shows the running and newest version, the release date and a description, and
 * returns the user's choice through DialogResult. The constructor fills read-only string
 * properties and then makes the window its own DataContext so XAML bindings can read them. The two
 * commands only set DialogResult, and closing the window saves the user settings.
 */
namespace LormeRia
{
    using LormeRia.Utilities;
    using System;
    using LormeRia.Properties;
    using LormeRia.Resources;
    using System.Security.Cryptography;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for UpdateDialogWindow.xaml
    /// </summary>
    public partial class UpdateDialogWindow : Window
    {
        public UpdateDialogWindow(Version currentVersion, Version latestVersion, DateTime releaseDate, string description, bool isRequired = false)
        {
            InitializeComponent();

            // A left-button press on any part of the window that no child handles starts a window
            // drag.
            MouseLeftButtonDown += (object sender, MouseButtonEventArgs e) => {
                DragMove();
            };

            this.CurrentVersion = currentVersion.ToString();
            this.LatestVersion = latestVersion.ToString();
            this.ReleaseDate = releaseDate.ToShortDateString();
            this.Description = description;
            this.IsRequired = isRequired;

            // Set after the properties are filled so the first binding pass already sees their
            // values, since the properties raise no change notification.
            this.DataContext = this;
        }

        public string CurrentVersion { get; private set; }

        public string LatestVersion { get; private set; }

        public string Description { get; private set; }

        public string ReleaseDate { get; private set; }

        public bool IsRequired { get; private set; }

        public RelayCommand DownloadCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // For a window opened with ShowDialog, setting DialogResult closes it and
                    // hands true back to the caller, or false for Cancel below.
                    this.DialogResult = true;
                });
            }
        }

        public RelayCommand CancelCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    this.DialogResult = false;
                });
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            Settings.Default.Save();
        }
    }
}
