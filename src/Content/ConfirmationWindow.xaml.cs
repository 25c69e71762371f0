/*
 * Modal message window that shows a title, a message and a message type, and closes with
 * DialogResult true through ConfirmCommand.
 */
using System.Windows;

namespace LormeRia.Content
{
    /// <summary>
    /// Interaction logic for ConfirmationWindow.xaml
    /// </summary>
    public partial class ConfirmationWindow : Window
    {
        public ConfirmationWindow(string theTitle, string theMessage, Utilities.StaticMethods.MessageTypeEnum theType = Utilities.StaticMethods.MessageTypeEnum.INFO, string theConfirmLabel = null, string theCancelLabel = null)
        {
            InitializeComponent();
            // Lets the user drag the window by pressing the left mouse button anywhere on it.
            MouseLeftButtonDown += (sender, e) => DragMove();

            DataContext = this;
            Title = theTitle;
            MessageType = theType;
            Message = theMessage;
            ConfirmCommand = new Utilities.RelayCommand(Confirm, true);
            // A null or empty confirm label falls back to "OK".
            ConfirmLabel = string.IsNullOrEmpty(theConfirmLabel) ? "OK" : theConfirmLabel;
            // Only WARNING messages get a cancel label, which defaults to "Cancel". For every
            // other type, CancelLabel stays null.
            if (MessageType == Utilities.StaticMethods.MessageTypeEnum.WARNING)
            {
                CancelLabel = string.IsNullOrEmpty(theCancelLabel) ? "Cancel" : theCancelLabel;
            }
        }
        public Utilities.RelayCommand ConfirmCommand { get; private set; }

        private void Confirm()
        {
            DialogResult = true;
            Close();
        }

        public string CancelLabel { get; private set; }

        public string ConfirmLabel { get; private set; }

        public string Message { get; private set; }

        public Utilities.StaticMethods.MessageTypeEnum MessageType { get; private set; }
    }
}
