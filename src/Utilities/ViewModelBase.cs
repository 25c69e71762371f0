namespace LormeRia.Utilities
{
    /// <summary>
    /// Base of the view models: change notification plus the application's logger.
    /// </summary>
    public abstract class ViewModelBase : PropertyChangedNotifier
    {
        protected Tracing.TraceLogger Logger
        {
            get { return Tracing.Instance.Logger; }
        }
    }
}
