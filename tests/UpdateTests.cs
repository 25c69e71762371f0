/*
 * Tests update handling. VersionHelper compares the advertised version with the running one,
 * taking into account the required flag and the notification setting. GetUpdateData reads update
 * data from a local HTTP listener and fails once the listener stops. XmlFileDownloader copies a
 * file URI into a stream and reports an address that does not answer through its error output.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using LormeRia.Properties;
using LormeRia.Utilities;
using Xunit;

namespace LormeRia.Tests
{
    public class UpdateTests
    {
        private static VersionHelper.UpdateStatus Check(string latest, bool required, bool notificationsDisabled)
        {
            // Settings.Default is shared, so the setting is restored in finally even if the check
            // throws.
            bool saved = Settings.Default.DisableUpdateNotification;
            Settings.Default.DisableUpdateNotification = notificationsDisabled;
            try
            {
                return VersionHelper.CheckForUpdate(new VersionHelper.UpdateData { LatestVersion = new Version(latest), IsRequired = required });
            }
            finally
            {
                Settings.Default.DisableUpdateNotification = saved;
            }
        }

        [Fact]
        public void CheckForUpdateComparesWithTheRunningVersion()
        {
            // The running version is 1.0.0.0 (src/LormeRia.csproj).
            Assert.Equal(VersionHelper.UpdateStatus.UpToDate, Check("0.9", false, false));
            // An equal version is not an update.
            Assert.Equal(VersionHelper.UpdateStatus.UpToDate, Check("1.0", false, false));
            // A newer version with notifications on asks for the window.
            Assert.Equal(VersionHelper.UpdateStatus.NewVersionWithWindow, Check("1.1", false, false));
            // With notifications off, an optional newer version gives only NewVersion.
            Assert.Equal(VersionHelper.UpdateStatus.NewVersion, Check("1.0.1", false, true));
            // A required update still asks for the window when notifications are off.
            Assert.Equal(VersionHelper.UpdateStatus.NewVersionWithWindow, Check("1.1", true, true));
        }

        [Fact]
        public async Task GetUpdateDataReadsTheUpdateUrlAndFailsWhenItDoesNotAnswer()
        {
            // The tests' App.config points UpdateUrl at this listener.
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:47811/");
            listener.Start();
            // The listener answers exactly one request with update.xml, then closes the response
            // so the client's read ends.
            Task serve = listener.GetContextAsync().ContinueWith(request =>
            {
                byte[] body = File.ReadAllBytes(Path.Combine(TestData.Stubs, "www", "update.xml"));
                request.Result.Response.OutputStream.Write(body, 0, body.Length);
                request.Result.Response.Close();
            });

            // GetUpdateData blocks while the single pending request is served.
            VersionHelper.UpdateData update = VersionHelper.GetUpdateData();
            // Awaiting makes sure the response is fully written before the listener stops.
            await serve;
            listener.Stop();

            Assert.Equal(new Version(1, 1, 0), update.LatestVersion);
            Assert.Equal(new DateTime(2026, 12, 10), update.ReleaseDate);
            Assert.False(update.IsRequired);
            Assert.StartsWith("http://localhost:8080/", update.DownloadUrl);

            // Once the listener has stopped nothing answers on the port, and GetUpdateData throws
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => VersionHelper.GetUpdateData());
        }

        [Fact]
        public void DownloaderFetchesALocalFileAndReportsAnAddressThatDoesNotAnswer()
        {
            string file = Path.Combine(TestData.NewTempFolder(), "marketplace.xml");
            File.WriteAllText(file, "<marketplace/>");
            string error;

            using (var stream = new MemoryStream())
            {
                // The local path becomes a file URI, the bytes are copied into the stream and no
                // error is reported.
                XmlFileDownloader.DownloadFile(new Uri(file), stream, out error);
                Assert.Null(error);
                Assert.Equal("<marketplace/>", Encoding.UTF8.GetString(stream.ToArray()));
            }

            using (var stream = new MemoryStream())
            {
                // Nothing listens on this port, so an error is returned and the stream stays
                // empty.
                XmlFileDownloader.DownloadFile(new Uri("http://127.0.0.1:47812/marketplace.xml"), stream, out error);
                Assert.NotNull(error);
                Assert.Equal(0, stream.Length);
            }
        }
    }
}
