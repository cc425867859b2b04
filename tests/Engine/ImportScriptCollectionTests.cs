/*
 * Checks that assigning a new script through the indexer stores it at that position and raises the
 * definition's created count by exactly one.
 */
using Xunit;

namespace Tests.Engine
{
    // Replacing an import script of a model through the list's indexer.
    public class ImportScriptCollectionTests
    {
        [Fact]
        public void ReplacingAScriptThroughTheIndexerCountsAsAModelChange()
        {
            var services = new Constraints.ServiceContainer();
            var definition = new Textures.FixedObjectDefinition("Model", null, null, services);
            Localization.ImportScriptCollection scripts = definition.GetPropertyBag();
            scripts.AddNew();
            var replacement = new Experimentation.ImportScript(definition);
            // The count is read after AddNew, so only the indexer assignment is measured.
            int before = definition.GetCreatedCount();

            scripts[0] = replacement;

            Assert.Same(replacement, scripts[0]);
            Assert.Equal(before + 1, definition.GetCreatedCount());
        }
    }
}
