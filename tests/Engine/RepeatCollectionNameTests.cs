/*
 * Builds a repeat collection over a repeat group whose definition has no owner and checks that its
 * name format is the definition's name followed by a `{0}` index slot.
 */
using Xunit;

namespace Tests.Engine
{
    // The grid title of a repeat group's rows.
    public class RepeatCollectionNameTests
    {
        [Fact]
        public void GroupWithoutOwnerGetsThePlainTitle()
        {
            var definition = new ModelElements.RepeatingPropertyDefinition("Rules", null);
            var collection = new Bindings.RepeatCollection(new Tables.RepeatGroup(definition, null));

            Assert.Equal("Rules {0}", collection.CollectionNameFormat);
        }
    }
}
