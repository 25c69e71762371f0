namespace LormeRia.Utilities
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Windows;
    using LormeRia.Content;
    using LormeRia.Resources;
    using Microsoft.Win32;

    public static class StaticMethods
    {
        public enum MessageTypeEnum
        {
            INFO,
            WARNING,
            ERROR
        }

        /// <summary>
        /// The main page's tabs, in their order on the page.
        /// </summary>
        public enum MainPageTabName
        {
            Templates,
            TemplateBuilder
        }

        /// <summary>
        /// Shows a ConfirmationWindow on the application's dispatcher and returns true when it is
        /// confirmed. Only WARNING offers Cancel.
        /// </summary>
        public static bool ShowMessageBox(string message, MessageTypeEnum type)
        {
            return Application.Current.Dispatcher.Invoke(() =>
            {
                var window = new ConfirmationWindow(Message.WindowCaption, message, type);
                // A window can only own a dialog once it has been shown.
                Window mainWindow = Application.Current.MainWindow;
                if (mainWindow != null && mainWindow != window && mainWindow.IsLoaded)
                {
                    window.Owner = mainWindow;
                }
                return window.ShowDialog() == true;
            });
        }

        public static string GetAssemblyName(Assembly assembly)
        {
            return assembly.GetName().Name;
        }

        /// <summary>
        /// The folder the assembly was loaded from.
        /// </summary>
        public static string GetExePath(Assembly assembly)
        {
            return Path.GetDirectoryName(assembly.Location);
        }

        /// <summary>
        /// File version of the assembly's file with the given extension, e.g. ".EXE".
        /// </summary>
        public static string GetAssemblyFileVersion(Assembly assembly, string extension)
        {
            string file = Path.Combine(GetExePath(assembly), GetAssemblyName(assembly) + extension);
            return FileVersionInfo.GetVersionInfo(file).FileVersion;
        }

        public static string GetOSVersion()
        {
            return string.Format("{0} (build {1})", GetCurrentVersionValue("ProductName"), GetCurrentVersionValue("CurrentBuild"));
        }

        public static string GetProcessorArchitecture()
        {
            return Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit";
        }

        public static bool IsServerOs()
        {
            string installationType = GetCurrentVersionValue("InstallationType");
            return installationType != null && installationType.StartsWith("Server", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The number in the product name, e.g. "10" or "2019"; null when unknown.
        /// </summary>
        public static string GetOSNumber()
        {
            Match number = Regex.Match(GetCurrentVersionValue("ProductName") ?? "", @"\d+");
            return number.Success ? number.Value : null;
        }

        /// <summary>
        /// The OS build, e.g. "19045"; null when unknown.
        /// </summary>
        public static string GetBuildNumber()
        {
            return GetCurrentVersionValue("CurrentBuild");
        }

        private static string GetCurrentVersionValue(string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
            {
                return key?.GetValue(name)?.ToString();
            }
        }
    }
}
