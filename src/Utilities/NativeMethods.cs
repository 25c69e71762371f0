namespace LormeRia.Utilities
{
    using System.Runtime.InteropServices;

    internal static class NativeMethods
    {
        internal static class FileUnblocker
        {
            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            private static extern bool DeleteFile(string name);

            /// <summary>
            /// Removes the downloaded-file mark (the Zone.Identifier stream); true when one was
            /// removed.
            /// </summary>
            public static bool Unblock(string path)
            {
                return DeleteFile(path + ":Zone.Identifier");
            }
        }
    }
}
