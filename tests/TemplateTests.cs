/*
 * Tests template files. The covered behaviour is reading metadata, LocalTemplates' category, name
 * and path queries over the prepared folder, one-time reporting of a duplicate id, the
 * recent-templates list and validation against the template schema. Validate is shared with
 * MarketplaceTests so that both schemas are checked the same way.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using LormeRia.Content;
using LormeRia.Models;
using Xunit;

namespace LormeRia.Tests
{
    public class TemplateTests
    {
        /// <summary>
        /// Initialising this field makes TestData prepare the folder and point LocalTemplates at it
        /// first.
        /// </summary>
        private readonly string _folder = TestData.Folder;

        /// <summary>
        /// Reads a file with the validation settings the viewer, the builder and the marketplace
        /// use: warnings are rejected as errors are.
        /// </summary>
        internal static void Validate(string schema, string file)
        {
            // A null target namespace lets the schema's own target namespace be used.
            var settings = new XmlReaderSettings { ValidationType = ValidationType.Schema };
            settings.Schemas.Add(null, XmlReader.Create(new StringReader(schema)));
            settings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
            // Every validation event rethrows its exception, so the first problem ends reading
            // with an XmlSchemaValidationException.
            settings.ValidationEventHandler += (sender, args) => { throw args.Exception; };
            using (XmlReader reader = XmlReader.Create(file, settings))
            {
                // Reading to the end is what drives validation, so the loop body stays empty.
                while (reader.Read())
                {
                }
            }
        }

        [Fact]
        public void MetadataIsReadAndAFileWithoutMetadataIsRefused()
        {
            // The metadata fields read from the sample file are compared one by one.
            TemplateMetaData data = TemplateMetaData.ReadTemplateFile(Path.Combine(_folder, "Obrotro_Services.xml"));
            Assert.Equal("OBROTRO-SERVICES", data.Id);
            Assert.Equal("Services and Apps", data.DisplayName);
            Assert.Equal("Services", data.Category);
            Assert.Equal("Obrotro", data.Author);
            Assert.Equal("1.0", data.TemplateVersion);
            Assert.Equal("2.0", data.SchemaVersion);
            Assert.Equal(new DateTime(2026, 12, 1), data.LastUpdateDate);

            string noMetadata = Path.Combine(TestData.NewTempFolder(), "empty.xml");
            // The file has a root element but no metadata element, and reading it is expected to
            // throw ArgumentNullException.
            File.WriteAllText(noMetadata, "<root><group/></root>");
            Assert.Throws<ArgumentNullException>(() => TemplateMetaData.ReadTemplateFile(noMetadata));
        }

        [Fact]
        public void LocalTemplatesListCategoriesNamesAndFilesOfTheFolder()
        {
            LocalTemplates templates = LocalTemplates.Instance;
            // The list is loaded with true before querying, as TestData does after setting the
            // folder.
            templates.GetMetaDataList(true);

            // First-seen order of the files as the folder lists them, each category once.
            var expected = Directory.GetFiles(_folder, "*.xml").Select(f => XElement.Load(f).Element("metadata").Element("category").Value).Distinct();
            // The folder holds two copies of one template, so Distinct is needed to match the
            // category list.
            Assert.Equal(expected, templates.GetUniqueCategoryList());
            Assert.Equal(new[] { "Services and Apps" }, templates.GetDisplayNamesByCategoryList("Services"));
            // The lookup by display name ignores case.
            Assert.Equal(Path.Combine(_folder, "Obrotro_Services.xml"), templates.GetTemplateFilePath("SERVICES AND APPS"));
        }

        [Fact]
        public void ADuplicateIdIsReportedOnceAndOnlyOnce()
        {
            LocalTemplates.Instance.GetMetaDataList(true);

            // The copied Basic Cleanup shares an id with the original, and either file may be
            // reported, depending on the folder's listing order.
            var duplicates = LocalTemplates.Instance.GetNotProcessedDuplicateIdTemplates();
            Assert.Single(duplicates);
            Assert.Contains(Path.GetFileName(duplicates[0]), new[] { "Obrotro_Basic_Cleanup.xml", "Copy_Of_Basic_Cleanup.xml" });
            // A second call returns nothing, because a duplicate is reported only once.
            Assert.Empty(LocalTemplates.Instance.GetNotProcessedDuplicateIdTemplates());
        }

        [Fact]
        public void RecentTemplatesAddWithoutRepeatsAndDropAVanishedFile()
        {
            string file = Path.Combine(TestData.NewTempFolder(), "Recent.xml");
            XElement template = XElement.Load(Path.Combine(_folder, "Obrotro_Services.xml"));
            // A unique display name means the lookup by name below can only match this copy.
            template.Element("metadata").Element("displayname").Value = "Recent Sample";
            template.Save(file);
            RecentOptimizerTemplates recent = RecentOptimizerTemplates.Instance;

            recent.AddTemplate(file);
            // The upper-case path counts as the same file, so only the first spelling is kept.
            recent.AddTemplate(file.ToUpperInvariant());
            Assert.Single(recent.GetFiles(), file);
            // The lookup by display name ignores case.
            Assert.Equal(file, recent.GetTemplateFilePath("recent sample"));

            // A file that fails to load is removed by its full path.
            recent.RemoveTemplate(file);
            Assert.DoesNotContain(file, recent.GetFiles());
            recent.AddTemplate(file);

            // Once the file is gone, looking it up by name throws and drops it from the list.
            File.Delete(file);
            Assert.Throws<FileNotFoundException>(() => recent.GetTemplateFilePath("Recent Sample"));
            Assert.DoesNotContain(file, recent.GetFiles());
        }

        [Fact]
        public void TemplateSchemaAcceptsTheSamplesAndRejectsAMissingElement()
        {
            // Only files whose root element is "root" are templates; the marketplace file in the
            // stubs uses another root.
            foreach (string file in Directory.GetFiles(TestData.Stubs, "*.xml", SearchOption.AllDirectories)
                .Where(f => XElement.Load(f).Name == "root"))
            {
                Validate(Resources.Resources.TemplateSchema, file);
            }

            XElement broken = XElement.Load(Path.Combine(_folder, "Obrotro_Services.xml"));
            // Removing execute from the first entry must make the file fail validation.
            broken.Descendants("entry").First().Element("execute").Remove();
            string brokenFile = Path.Combine(TestData.NewTempFolder(), "broken.xml");
            broken.Save(brokenFile);
            Assert.Throws<XmlSchemaValidationException>(() => Validate(Resources.Resources.TemplateSchema, brokenFile));
        }
    }
}
