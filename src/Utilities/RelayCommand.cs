/*
 * Wraps an action as a WPF ICommand whose CanExecute is a stored flag rather than a computed
 * condition. Every constructor passes its action on to the Action<object> constructor. Setting
 * IsEnabled to a new value raises CanExecuteChanged, so bound controls query CanExecute again and
 * enable or disable themselves.
 */
namespace LormeRia.Utilities
{
    using System;
    using System.Windows.Input;

    /// <summary>
    /// Command that runs a delegate. IsEnabled is the command's CanExecute state and can be
    /// changed while the command is bound.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private bool _isEnabled;

        public RelayCommand(Action execute)
            : this(execute, true)
        {
        }

        /// <summary>
        /// The command parameter is ignored.
        /// </summary>
        public RelayCommand(Action execute, bool isEnabled)
            : this(parameter => execute(), isEnabled)
        {
        }

        /// <summary>
        /// A parameter that is not a string reaches the action as null.
        /// </summary>
        public RelayCommand(Action<string> execute)
            : this(parameter => execute(parameter as string), true)
        {
        }

        public RelayCommand(Action<object> execute, bool isEnabled)
        {
            this._execute = execute;
            this._isEnabled = isEnabled;
        }

        public event EventHandler CanExecuteChanged;

        public bool IsEnabled
        {
            get
            {
                return this._isEnabled;
            }
            set
            {
                // An unchanged value raises nothing, so repeated sets do not make controls query
                // again.
                if (this._isEnabled != value)
                {
                    this._isEnabled = value;
                    this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public bool CanExecute(object parameter)
        {
            return this._isEnabled;
        }

        /// <summary>
        /// Runs whatever IsEnabled holds; bound controls are what check CanExecute first.
        /// </summary>
        public void Execute(object parameter)
        {
            this._execute(parameter);
        }
    }
}
