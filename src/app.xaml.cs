namespace LormeRia
{
    using LormeRia.Utilities;
    using Properties;
    using Resources;
    using System.Reflection;
    using System.Threading;
    using System.Windows;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public static void Main()
        {
            bool isNewInstance;
            // add local\ to only check session level instance, otherwise the check will go through desktops.
            using (Mutex mutex = new Mutex(false, "Local\\" + StaticMethods.GetAssemblyName(Assembly.GetEntryAssembly()), out isNewInstance))
            {
                if (!isNewInstance)
                {
                    if (MessageBoxResult.No == MessageBox.Show(
                        "One or more instances of the application is already running. Would you like to continue?",
                        Message.WindowCaption,
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question))
                    {
                        return;
                    }
                }

                Tracing.Instance.Logger.TraceInformation(
                    "Start Optimizer. System Info:\r\nVersion = {0}\r\nOperating system = {1}\r\nProcessor architecture = {2}",
                    StaticMethods.GetAssemblyFileVersion(Assembly.GetEntryAssembly(), ".EXE"),
                    StaticMethods.GetOSVersion(),
                    StaticMethods.GetProcessorArchitecture());

                // Before loading resources from files, show update dialog if the app is not up to date.
                try
                {
                    VersionHelper.UpdateData update = VersionHelper.GetUpdateData();
                    VersionHelper.UpdateStatus status = VersionHelper.CheckForUpdate(update);
                    if (VersionHelper.UpdateStatus.NewVersionWithWindow.Equals(status))
                    {
                        VersionHelper.OpenUpdateDialogWindow(update);
                    }
                }
                catch (System.Exception e)
                {
                    Tracing.Instance.Logger.TraceException(e);
                }

                App app = new App();
                app.InitializeComponent();
                app.Run();

                Settings.Default.Save();
            }
        }
    }
}
