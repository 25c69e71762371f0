namespace LormeRia.Utilities
{
    using System;
    using System.IO;
    using System.Net;

    public static class XmlFileDownloader
    {
        /// <summary>
        /// Downloads the address into the stream through WebClient, so the proxy settings apply.
        /// error is null on success and holds the failure's message otherwise.
        /// </summary>
        public static void DownloadFile(Uri address, Stream output, out string error)
        {
            error = null;
            try
            {
                using (WebClient client = new WebClient())
                {
                    byte[] data = client.DownloadData(address);
                    output.Write(data, 0, data.Length);
                }
            }
            catch (WebException e)
            {
                Tracing.Instance.Logger.TraceException(e, "Failed to download '{0}'", address);
                error = e.Message;
            }
        }
    }
}
