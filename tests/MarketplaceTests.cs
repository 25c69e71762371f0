/*
 * Tests the marketplace side. A marketplace template's status comes from comparing its id and
 * version with the local copy, and status changes adjust the page singleton's count of templates
 * to update. The file checks cover the marketplace schema, through TemplateTests.Validate, and
 * AppConfig's marketplace list, which must avoid duplicates and store full paths. The
 * add-marketplace dialog must accept only addresses ending in a lower-case ".xml".
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Schema;
using LormeRia.AppConfiguration;
using LormeRia.Content;
using LormeRia.Pages;
using Xunit;

namespace LormeRia.Tests
{
    public class MarketplaceTests
    {
        /// <summary>
        /// Reading Folder points LocalTemplates at the prepared folder, which ActionStatus compares
        /// against.
        /// </summary>
        private readonly string _folder = TestData.Folder;

        /// <summary>
        /// Builds a view model from only an id and a version, then reads the status it computes
        /// from them.
        /// </summary>
        private static ActionStatusEnum StatusOf(string id, string version)
        {
            return new MarketplaceTemplateViewModel { Id = id, Version = version }.ActionStatus;
        }

        [Fact]
        public void ActionStatusComparesWithTheLocalCopy()
        {
            // The local Basic Cleanup is version 1.0.
            Assert.Equal(ActionStatusEnum.DOWNLOADAVAILABLE, StatusOf("OBROTRO-NETWORK-TUNING", "1.0"));
            // The id matches the local copy despite its case, and 1.1 is newer than the local 1.0,
            // giving an update.
            Assert.Equal(ActionStatusEnum.UPDATEAVAILABLE, StatusOf("obrotro-basic-cleanup", "1.1"));
            // A marketplace version equal to or older than the local one leaves the template up to
            // date.
            Assert.Equal(ActionStatusEnum.UPTODATE, StatusOf("OBROTRO-BASIC-CLEANUP", "1.0"));
            Assert.Equal(ActionStatusEnum.UPTODATE, StatusOf("OBROTRO-BASIC-CLEANUP", "0.9"));
        }

        [Fact]
        public void OnlyAnUpdatedTemplateLowersTheCountOfTemplatesToUpdate()
        {
            var update = new MarketplaceTemplateViewModel { Id = "OBROTRO-BASIC-CLEANUP", Version = "1.1" };
            var download = new MarketplaceTemplateViewModel { Id = "OBROTRO-NETWORK-TUNING", Version = "1.0" };
            Assert.Equal(ActionStatusEnum.UPDATEAVAILABLE, update.ActionStatus);
            Assert.Equal(ActionStatusEnum.DOWNLOADAVAILABLE, download.ActionStatus);
            // The count is set by hand to 1, matching the single template that needs an update.
            MarketplaceXMLViewerPageViewModel.Instance.TemplateNumNeedUpdate = 1;

            // A template that was only available for download does not lower the count when it
            // becomes up to date.
            download.ActionStatus = ActionStatusEnum.UPTODATE;
            Assert.Equal(1, MarketplaceXMLViewerPageViewModel.Instance.TemplateNumNeedUpdate);

            // Only the template that needed an update lowers the count, from 1 to 0.
            update.ActionStatus = ActionStatusEnum.UPTODATE;
            Assert.Equal(0, MarketplaceXMLViewerPageViewModel.Instance.TemplateNumNeedUpdate);
        }

        [Fact]
        public void MarketplaceSchemaAcceptsTheStandInAndRejectsABrokenFile()
        {
            string file = Path.Combine(TestData.Stubs, "www", "marketplace.xml");
            TemplateTests.Validate(Resources.Resources.MarketplaceSchema, file);

            XElement broken = XElement.Load(file);
            // Removing the first url element must make validation throw.
            broken.Descendants("url").First().Remove();
            // The broken copy goes to a fresh temp folder, so the stub file is left as it was.
            string brokenFile = Path.Combine(TestData.NewTempFolder(), "broken.xml");
            broken.Save(brokenFile);
            Assert.Throws<XmlSchemaValidationException>(() => TemplateTests.Validate(Resources.Resources.MarketplaceSchema, brokenFile));
        }

        [Fact]
        public void MarketplacesAreAddedOnceWithFilesAsFullPathsAndRemoved()
        {
            string folder = TestData.NewTempFolder();
            string file = Path.Combine(folder, "local.xml");
            // The "." segment makes this a different string for the same file.
            string relative = Path.Combine(folder, ".", "local.xml");

            // Both path forms are added, but the list keeps a single full path, and the URL added
            // twice appears once.
            AppConfig.AddMarketplaceFile(relative);
            AppConfig.AddMarketplaceFile(file);
            AppConfig.AddMarketplaceUrl("http://127.0.0.1/market.xml");
            AppConfig.AddMarketplaceUrl("http://127.0.0.1/market.xml");

            Assert.Equal(1, AppConfig.MarketplaceUrls.Count(x => x == file));
            Assert.DoesNotContain(relative, AppConfig.MarketplaceUrls);
            Assert.Equal(1, AppConfig.MarketplaceUrls.Count(x => x == "http://127.0.0.1/market.xml"));

            // Removing by the non-normalised path still finds the stored full path, and the same
            // method removes a URL.
            AppConfig.RemoveMarketplaceFile(relative);
            AppConfig.RemoveMarketplaceFile("http://127.0.0.1/market.xml");
            Assert.DoesNotContain(file, AppConfig.MarketplaceUrls);
            Assert.DoesNotContain("http://127.0.0.1/market.xml", AppConfig.MarketplaceUrls);
        }

        [Fact]
        public void AddMarketplaceDialogWantsAnAddressEndingInXml()
        {
            // An empty address is invalid.
            var dialog = new AddMarketplaceWindowViewModel();
            Assert.False(dialog.IsMarketplaceValid);

            dialog.MarketplaceUrl = "http://127.0.0.1/marketplace.xml";
            Assert.True(dialog.IsMarketplaceValid);

            // The ending check is case-sensitive, so ".XML" is refused and IsMarketplaceInvalid
            // turns true.
            dialog.MarketplaceUrl = "http://127.0.0.1/marketplace.XML";
            Assert.False(dialog.IsMarketplaceValid);
            Assert.True(dialog.IsMarketplaceInvalid);
        }
    }
}
