/*
 * Tests EntryViewModel and Params. The covered behaviour is the description header, the shared
 * modification counter, the messenger broadcast, the link between the delete box and the reset
 * value, DeepCopy, and the SHA-256 hash. Parallel test runs are turned off for the assembly
 * because these tests and the others write static state: Constants.TplModifications, the
 * Messenger, the template singletons, AppConfig and Settings.
 */
using LormeRia.Pages;
using LormeRia.Utilities;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LormeRia.Tests
{
    public class EntryViewModelTests
    {
        [Fact]
        public void DescriptionHeaderIsTheFirstLineCappedAt70Characters()
        {
            // The header is the text before the first newline.
            var entry = new EntryViewModel { Description = "Disables the service\nMore details" };
            Assert.Equal("Disables the service", entry.DescriptionHeader);

            // With no newline, a 100-character description is cut to its first 70 characters.
            entry.Description = new string('x', 100);
            Assert.Equal(70, entry.DescriptionHeader.Length);
        }

        [Fact]
        public void ExecuteChangesAreCountedAndUndoneWhenSetBack()
        {
            // OriginalExecute is the baseline for changes, and the counter is reset because it is
            // static and other tests may have moved it.
            var entry = new EntryViewModel { Execute = "0" };
            entry.OriginalExecute = entry.Execute;
            Constants.TplModifications = 0;

            // The first move away from the baseline adds one, taking the counter from 0 to 1.
            entry.Execute = "1";
            Assert.Equal(1, Constants.TplModifications);
            Assert.True(entry.DefaultChanged);

            // A second different value does not count again, because the counter tracks entries
            // that differ from their original, not edits.
            entry.Execute = "2";
            Assert.Equal(1, Constants.TplModifications);

            // Returning to the original subtracts one, taking the counter from 1 to 0.
            entry.Execute = "0";
            Assert.Equal(0, Constants.TplModifications);
            Assert.False(entry.DefaultChanged);
        }

        [Fact]
        public void CheckedIsBroadcastToTheBuilder()
        {
            int received = 0;
            // The handler counts every message sent under this key; the registration stays on the
            // singleton after the test.
            Messenger.Instance.Register("TemplateBuilderEntryChanged", parameter => received++);

            // Setting Checked once is expected to send exactly one message.
            new EntryViewModel().Checked = true;

            Assert.Equal(1, received);
        }

        [Fact]
        public void DeleteValueBoxAndResetValueStayInStep()
        {
            var parameters = new Params { Value = "1" };

            // Ticking the box writes the reset value over "1".
            parameters.IsDeleteValueCheck = true;
            Assert.Equal(Constants.RegistryResetVal, parameters.Value);

            // Unticking clears Value to an empty string; the earlier "1" is not restored.
            parameters.IsDeleteValueCheck = false;
            Assert.Equal("", parameters.Value);

            // The link also runs the other way, so a value loaded as the reset value shows the box
            // ticked.
            var loaded = new Params { Value = Constants.RegistryResetVal };
            Assert.True(loaded.IsDeleteValueCheck);
        }

        [Fact]
        public void ClonedEntryIsIndependentOfItsSource()
        {
            var entry = new EntryViewModel
            {
                Name = "Entry",
                Description = "Description",
                Execute = "1",
                Action = new Action { Plugin = "Registry", Params = new Params { Value = "1" } },
                EntryCondition = new Condition { ConditionCode = "$true" }
            };

            // The nested Params and Condition of the clone are changed so the source can be
            // checked for leaks.
            EntryViewModel clone = entry.DeepCopy();
            clone.Action.Params.Value = "0";
            clone.EntryCondition.ConditionCode = "$false";

            Assert.Equal("Entry", clone.Name);
            Assert.Equal("Registry", clone.Action.Plugin);
            // The source keeps "1" and "$true", so the nested objects were copied rather than
            // shared.
            Assert.Equal("1", entry.Action.Params.Value);
            Assert.Equal("$true", entry.EntryCondition.ConditionCode);
        }

        /// <summary>
        /// This type holds a static reference field next to an instance field, to show what
        /// DeepCopy does with statics on an arbitrary class.
        /// </summary>
        private class WithStatic
        {
            public static Condition Shared = new Condition();

            public string Name;
        }

        [Fact]
        public void DeepCopyLeavesStaticFieldsShared()
        {
            Condition shared = WithStatic.Shared;

            WithStatic clone = new WithStatic { Name = "Entry" }.DeepCopy();

            Assert.Equal("Entry", clone.Name);
            // After the copy the static field still holds the same instance.
            Assert.Same(shared, WithStatic.Shared);
        }

        [Fact]
        public void HashTellsAChangedEntryFromAnUnchangedOne()
        {
            var entry = new EntryViewModel { Name = "Entry", Description = "Description", Execute = "0" };
            string hash = HashHelper.GetObjectSHA256(entry);

            // Checked does not feed the hash, so ticking leaves it unchanged.
            entry.Checked = true;
            Assert.Equal(hash, HashHelper.GetObjectSHA256(entry));

            // Execute does feed the hash, so changing it gives a different value.
            entry.Execute = "1";
            Assert.NotEqual(hash, HashHelper.GetObjectSHA256(entry));
        }
    }
}
