/*
 * Fetches an XML update description, turns it into UpdateData and decides whether a newer version
 * should be offered in a dialog. The UpdateData from GetUpdateData is what CheckForUpdate and
 * OpenUpdateDialogWindow take. The version comparison uses the running assembly's version.
 * OpenUpdateDialogWindow starts DownloadUrl only when the user confirms the dialog.
 */
namespace LormeRia.Utilities
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Xml.Linq;
    using LormeRia.AppConfiguration;
    using LormeRia.Properties;

    /// <summary>
    /// Reads the update information at appSetting UpdateUrl and compares it with the running
    /// version.
    /// </summary>
    public static class VersionHelper
    {
        public class UpdateData
        {
            public Version LatestVersion { get; set; }

            public DateTime ReleaseDate { get; set; }

            public string Description { get; set; }

            public bool IsRequired { get; set; }

            public string DownloadUrl { get; set; }
        }

        public enum UpdateStatus
        {
            UpToDate,
            NewVersion,
            NewVersionWithWindow,
            FailToGetVersion
        }

        private static Version CurrentVersion
        {
            // The running assembly's version, which the normalized latest version is compared
            // against.
            get { return typeof(VersionHelper).Assembly.GetName().Version; }
        }

        /// <summary>
        /// Throws when the address is missing, does not answer or holds no valid update data.
        /// </summary>
        public static UpdateData GetUpdateData()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                string error;
                // An empty or relative UpdateUrl makes the Uri constructor throw before any
                // download.
                XmlFileDownloader.DownloadFile(new Uri(AppConfig.GetAppSetting("UpdateUrl", "")), stream, out error);
                if (error != null)
                {
                    throw new InvalidOperationException("Failed to get update information: " + error);
                }

                // Rewound because writing the download left the position at the end, where Load
                // would find no XML.
                stream.Position = 0;
                XElement update = XElement.Load(stream);
                // version and releasedate must be present, since .Value on a missing element
                // throws. description and downloadurl become null when missing, and required
                // defaults to false, through the explicit XElement conversions.
                return new UpdateData
                {
                    LatestVersion = new Version(update.Element("version").Value),
                    ReleaseDate = DateTime.Parse(update.Element("releasedate").Value, CultureInfo.InvariantCulture),
                    Description = (string)update.Element("description"),
                    IsRequired = (bool?)update.Element("required") ?? false,
                    DownloadUrl = (string)update.Element("downloadurl")
                };
            }
        }

        /// <summary>
        /// A newer version opens the dialog when it is required or when update notifications are
        /// not disabled.
        /// </summary>
        public static UpdateStatus CheckForUpdate(UpdateData update)
        {
            // Missing parts count as 0, so "1.2" equals "1.2.0.0".
            Version latest = update.LatestVersion;
            latest = new Version(latest.Major, latest.Minor, Math.Max(latest.Build, 0), Math.Max(latest.Revision, 0));
            if (latest <= CurrentVersion)
            {
                return UpdateStatus.UpToDate;
            }

            // Example: a newer optional version with notifications disabled returns NewVersion,
            // and no dialog is opened.
            if (update.IsRequired || !Settings.Default.DisableUpdateNotification)
            {
                return UpdateStatus.NewVersionWithWindow;
            }
            return UpdateStatus.NewVersion;
        }

        public static void OpenUpdateDialogWindow(UpdateData update)
        {
            var window = new UpdateDialogWindow(CurrentVersion, update.LatestVersion, update.ReleaseDate, update.Description, update.IsRequired);
            // Only a confirmed dialog starts the download; any other result returns without
            // tracing anything.
            if (window.ShowDialog() == true)
            {
                Tracing.Instance.Logger.TraceInformation("Downloading version {0} from {1}", update.LatestVersion, update.DownloadUrl);
                Process.Start(new ProcessStartInfo(update.DownloadUrl));
            }
        }
    }
}
