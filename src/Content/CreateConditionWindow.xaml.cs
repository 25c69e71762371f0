/*
 * Dialog for writing a PowerShell condition and its failure message, with a test run of the
 * script. The view model starts from a given Condition when one is passed. A test run clears the
 * result, marks the script as running and hands it to PSInvoker, whose callback restores the flags
 * and shows the returned message. The window wires custom minimize, maximize/restore and close
 * buttons, and its close button refuses while PSInvoker reports activity. AddEditItemWindow reads
 * the saved text from the text boxes after a true DialogResult.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using LormeRia.Pages;
using LormeRia.Utilities;
using Condition = LormeRia.Pages.Condition;

namespace LormeRia.Content
{
    internal class CreateConditionWindowViewModel : ViewModelBase
    {
        string _conditionPowershell;
        string _conditionFailedMessage;
        string _result;
        bool _isScriptRunning;
        /// <summary>
        /// The run button starts enabled. Run disables it until InvocationComplete enables it
        /// again.
        /// </summary>
        bool _isRunButtonEnabled = true;

        public CreateConditionWindowViewModel(Condition condition)
        {
            // A null condition leaves both text fields null.
            if (condition != null)
            {
                ConditionPowershell = condition.ConditionCode;
                ConditionFailedMessage = condition.ConditionFailedMessage;
            }
        }

        public string ConditionPowershell
        {
            get
            {
                return _conditionPowershell;
            }
            set
            {
                _conditionPowershell = value;
                RaisePropertyChanged("ConditionPowershell");
            }
        }

        public string ConditionFailedMessage
        {
            get
            {
                return _conditionFailedMessage;
            }
            set
            {
                _conditionFailedMessage = value;
                RaisePropertyChanged("ConditionFailedMessage");
            }
        }

        public string Result
        {
            get
            {
                return _result;
            }
            set
            {
                _result = value;
                RaisePropertyChanged("Result");
            }
        }

        public bool IsScriptRunning
        {
            get
            {
                return _isScriptRunning;
            }
            set
            {
                // Change notification is raised only when the value actually changes.
                if (_isScriptRunning != value)
                {
                    _isScriptRunning = value;
                    RaisePropertyChanged("IsScriptRunning");
                }
            }
        }

        public bool IsRunButtonEnabled
        {
            get
            {
                return _isRunButtonEnabled;
            }
            set
            {
                if (_isRunButtonEnabled != value)
                {
                    _isRunButtonEnabled = value;
                    RaisePropertyChanged("IsRunButtonEnabled");
                }
            }
        }

        /// <summary>
        /// Each read builds a new RelayCommand around Run.
        /// </summary>
        public RelayCommand RunPSCommand
        {
            get
            {
                return new RelayCommand(Run, true);
            }
        }

        /// <summary>
        /// The command parameter is cast to string, so it must be a string or null. Any other type
        /// throws InvalidCastException after the flags are set and before the script is started.
        /// </summary>
        private void Run(object parameter)
        {
            Result = "";
            IsScriptRunning = true;
            IsRunButtonEnabled = false;

            PSInvoker.Instance.TestConditionAsync((string)parameter, InvocationComplete);
        }

        /// <summary>
        /// Callback from TestConditionAsync that undoes both flags set in Run and shows the message
        /// it receives.
        /// </summary>
        private void InvocationComplete(string message)
        {
            IsScriptRunning = false;
            IsRunButtonEnabled = true;
            Result = message;
        }
    }
    /// <summary>
    /// Interaction logic for CreateFilterWindow.xaml
    /// </summary>
    public partial class CreateConditionWindow : Window
    {
        public CreateConditionWindow(Condition condition)
        {
            InitializeComponent();
            DataContext = new CreateConditionWindowViewModel(condition);
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        public override void OnApplyTemplate()
        {
            // Each chrome button is wired only if the applied template contains a Button with that
            // name.
            if (GetTemplateChild("minimizeButton") is Button minimizeButton)
            {
                minimizeButton.Click += MinimizeClick;
            }

            if (GetTemplateChild("restoreButton") is Button restoreButton)
            {
                restoreButton.Click += RestoreClick;
            }

            if (GetTemplateChild("closeButton") is Button closeButton)
            {
                closeButton.Click += CloseClick;
            }
            base.OnApplyTemplate();
        }

        protected void MinimizeClick(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        protected void RestoreClick(object sender, RoutedEventArgs e)
        {
            switch (WindowState)
            {
                // From Normal, the window is maximized without resizing and capped to the work
                // area, one pixel shorter than its height. The minimum size is 573 by 680, limited
                // to that maximum: a 1366 by 728 work area gives MaxHeight 727 and MinHeight 680.
                // Any other state returns to Normal with grip resizing.
                case WindowState.Normal:
                    MaxWidth = SystemParameters.WorkArea.Width;
                    MaxHeight = SystemParameters.WorkArea.Height - 1;
                    MinWidth = Math.Min(573, MaxWidth);
                    MinHeight = Math.Min(680, MaxHeight);
                    ResizeMode = ResizeMode.NoResize;
                    WindowState = WindowState.Maximized;
                    break;
                default:
                    ResizeMode = ResizeMode.CanResizeWithGrip;
                    WindowState = WindowState.Normal;
                    break;
            }
        }

        protected void CloseClick(object sender, RoutedEventArgs e)
        {
            // Closing through the template's close button is blocked with a message while
            // PSInvoker reports an active script.
            if (PSInvoker.Instance.IsActive)
            {
                StaticMethods.ShowMessageBox("Please wait for powershell script to complete", StaticMethods.MessageTypeEnum.INFO);
            }
            else
            {
                this.Close();
            }
        }
    }
}
