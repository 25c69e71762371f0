/*
 * Base for bindable classes: RaisePropertyChanged called with no argument reports the calling
 * property's name, and does nothing when there are no subscribers.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LormeRia.Utilities
{
    public abstract class PropertyChangedNotifier : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
