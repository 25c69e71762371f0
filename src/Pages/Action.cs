/*
 * Represents one XML-serialized action and runs its script from a command. The action holds a
 * plugin string and several parameter sets. Run picks one parameter set by the command parameter,
 * marks the action busy and passes that set's Value to PSInvoker.Instance.TestScriptAsync.
 * InvocationComplete is that call's callback, and the default branch of Run calls it directly. It
 * clears the busy state and stores the message as Result.
 */
using System.Xml.Serialization;
using LormeRia.Utilities;
using System.Windows.Controls;
using System;

namespace LormeRia.Pages
{
    [XmlRoot(ElementName = "action")]
    public class Action : PropertyChangedNotifier
    {
        /// <summary>
        /// Result has no change check, so every assignment raises a notification, even the same
        /// text twice.
        /// </summary>
        private string _result;
        private bool _isScriptRunning;

        #region ViewModel

        [XmlElement(ElementName = "plugin")]
        public string Plugin { get; set; }

        [XmlElement(ElementName = "analyzeparams")]
        public Params AnalyzeParams { get; set; }

        [XmlElement(ElementName = "executeparams")]
        public Params ExecuteParams { get; set; }

        [XmlElement(ElementName = "rollbackparams")]
        public Params RollbackParams { get; set; }

        [XmlElement(ElementName = "params")]
        public Params Params { get; set; }

        [XmlIgnore]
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

        [XmlIgnore]
        public bool IsScriptRunning
        {
            get
            {
                return _isScriptRunning;
            }
            set
            {
                // The notification is raised only when the value really changes.
                if (_isScriptRunning != value)
                {
                    _isScriptRunning = value;
                    RaisePropertyChanged("IsScriptRunning");
                }  
            }
        }

        /// <summary>
        /// Starts as true, so the run button is enabled before any script has run.
        /// </summary>
        private bool _isRunButtonEnabled = true;
        [XmlIgnore]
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

        #endregion


        /// <summary>
        /// Gets the factory command to run powershell script.
        /// </summary>
        public RelayCommand RunPSCommand
        {
            get
            {
                // Each read builds a new command bound to Run.
                return new RelayCommand(Run, true);
            }
        }

        /// <summary>
        /// Initiates execution of powershell script asynchronously.
        /// </summary>       
        private void Run(object parameter)
        {
            // Clearing first keeps the previous run's output from showing while the new run is
            // busy.
            Result = ""; // Empty output
            IsScriptRunning = true;
            IsRunButtonEnabled = false;
            // The parameter must be a boxed int naming the selected tab: 0 runs RollbackParams, 1
            // runs ExecuteParams and 2 runs AnalyzeParams.
            switch ((int)parameter)
            {
                case 0:
                    PSInvoker.Instance.TestScriptAsync(RollbackParams.Value, InvocationComplete);
                    break;
                case 1:
                    PSInvoker.Instance.TestScriptAsync(ExecuteParams.Value, InvocationComplete);
                    break;
                case 2:
                    PSInvoker.Instance.TestScriptAsync(AnalyzeParams.Value, InvocationComplete);
                    break;
                default:
                    // Any other index goes through the same completion path, so the busy flags are
                    // reset and the message appears as Result.
                    InvocationComplete("Can not find the selected tab");
                    break;
            }
        }

        /// <summary>
        /// Completes the view model action upon execution of the script.
        /// </summary>
        /// <param name="message">The message to be shown after script execution</param>
        private void InvocationComplete(string message)
        {
            // Undoes the two state changes that Run made before the call.
            IsScriptRunning = false;
            IsRunButtonEnabled = true;
            Result = message;
        }
    }
}
