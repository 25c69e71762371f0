namespace LormeRia.Utilities
{
    using System.Diagnostics;

    public static class SysTools
    {
        /// <summary>
        /// Starts the process without waiting for it; a console program gets a visible window
        /// only when visible is true.
        /// </summary>
        public static void RunProcessAsync(string file, string arguments, bool visible)
        {
            Tracing.Instance.Logger.TraceVerbose("Starting '{0}' {1}", file, arguments);
            Process.Start(new ProcessStartInfo(file, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = !visible
            });
        }
    }
}
