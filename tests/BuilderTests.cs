/*
 * Tests the validation of the template metadata dialog and the category dialog. A refused value
 * makes its setter throw ArgumentException and clears the dialog's validity flag. Ids, names and
 * categories are checked against the local templates that TestData prepares.
 */
using System;
using System.Linq;
using LormeRia.Content;
using LormeRia.Models;
using LormeRia.Pages;
using Xunit;

namespace LormeRia.Tests
{
    public class BuilderTests
    {
        /// <summary>
        /// Initialising this field runs TestData's one-time folder setup before any test here
        /// reaches LocalTemplates.
        /// </summary>
        private readonly string _folder = TestData.Folder;

        [Fact]
        public void MetadataDialogRefusesBadVersionReservedAuthorAndTakenIdOrName()
        {
            // A null argument gives a dialog for a new template, and these three fields are enough
            // to make it valid.
            var dialog = new CreateTemplateMetadataWindowViewModel(null);
            dialog.DisplayName = "My template";
            dialog.Description = "Mine";
            dialog.Author = "Me";
            Assert.True(dialog.IsMetadataValid);

            // The setter throws, yet IsMetadataValid still turns false, so a refused value marks
            // the dialog invalid until the dotted version below replaces it.
            Assert.Throws<ArgumentException>(() => dialog.Version = "v1");
            Assert.False(dialog.IsMetadataValid);
            dialog.Version = "1.2.3";

            // Each of these values counts as reserved or taken, even in another case or with a
            // trailing space, so the dialog ends invalid although the version is now good.
            Assert.Throws<ArgumentException>(() => dialog.Author = "The oBrOtRo team");
            Assert.Throws<ArgumentException>(() => dialog.Id = "obrotro-services");
            Assert.Throws<ArgumentException>(() => dialog.DisplayName = "basic cleanup ");
            Assert.False(dialog.IsMetadataValid);
        }

        [Fact]
        public void MetadataDialogLetsAnEditKeepItsOwnIdAndName()
        {
            // First throws if the prepared folder holds no template with this id.
            TemplateMetaData local = LocalTemplates.Instance.GetMetaDataList().First(x => x.Id == "OBROTRO-SERVICES");
            var metadata = new TemplateMetadata
            {
                Version = local.TemplateVersion,
                TemplateId = local.Id,
                DisplayName = local.DisplayName,
                Description = local.Description,
                Author = "Me",
                Category = local.Category
            };

            // Passing existing metadata makes an edit dialog, where the template's own id and name
            // are not counted as taken but another local template's id still is.
            var dialog = new CreateTemplateMetadataWindowViewModel(metadata);

            Assert.True(dialog.IsEdit);
            Assert.True(dialog.IsMetadataValid);
            Assert.Throws<ArgumentException>(() => dialog.Id = "OBROTRO-BASIC-CLEANUP");

            // The edit's own id and name are still recognised with spaces around them.
            metadata.TemplateId = " " + local.Id + " ";
            metadata.DisplayName = local.DisplayName + " ";
            Assert.True(new CreateTemplateMetadataWindowViewModel(metadata).IsMetadataValid);
        }

        [Fact]
        public void CategoryDialogRefusesBlankAndExistingNames()
        {
            // A new dialog starts with no category and is not valid.
            var dialog = new CreateCategoryWindowViewModel();
            Assert.False(dialog.IsCategoryValid);

            // The padded, lower-case name matches an existing category, so it is refused.
            dialog.CategoryString = " services ";
            Assert.True(dialog.CategoryExists);
            Assert.False(dialog.IsCategoryValid);

            dialog.CategoryString = "   ";
            Assert.False(dialog.IsCategoryValid);

            dialog.CategoryString = "Network";
            Assert.True(dialog.IsCategoryValid);
        }
    }
}
