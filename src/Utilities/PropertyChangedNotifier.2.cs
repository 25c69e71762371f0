using System.ComponentModel;

namespace LormeRia.Utilities
{
    /// <summary>
    /// The base view model class that implements the INotifyPropertyChanged.
    /// </summary>
    public class PropertyChangedNotifier : INotifyPropertyChanged
    {
        /// <summary>
        /// INotifyPropertyChanged implementation.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Invokes the property changed event handler, with the passed-in property
        /// name.
        /// </summary>
        /// <param name="name">Name of the property that's changed.</param>
        public void RaisePropertyChanged(string name)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // null check and the call cannot cause a null reference.
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
