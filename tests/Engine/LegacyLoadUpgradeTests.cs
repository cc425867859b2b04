/*
 * Holds two checks on loading older files. A material resolves the old name RankingExpression
 * under file version 43 to AllocationRankingExpression. A constraint row loaded as version 217
 * keeps column 20, while column 22 receives the DuringEntireProcessingState scope.
 */
using Xunit;

namespace Tests.Engine
{
    // What elements do with a file written by an older build: old property names are mapped
    // onto the current ones and new columns get the value older builds behaved as.
    public class LegacyLoadUpgradeTests
    {
        private static Xml.XmlReadContext ReadingVersion(Constraints.ServiceContainer services, int version)
        {
            var context = new Xml.XmlReadContext(services);
            context.SetFileVersion(version);
            return context;
        }

        [Fact]
        public void MaterialRankingExpressionOfVersion43LoadsIntoAllocationRankingExpression()
        {
            var services = new Constraints.ServiceContainer();
            var material = (Hosting.ElementDefinition)App.Inventory.MaterialDefinition.FindDefinition("Steel", services).Definition;

            // The lookup passes the old name with a version-43 context, and the returned
            // property's Name shows which current property it maps to.
            var property = material.GetPropertyForLoad("RankingExpression", ReadingVersion(services, 43));

            Assert.NotNull(property);
            Assert.Equal("AllocationRankingExpression", property.Name);
        }

        [Fact]
        public void ConstraintRowOfVersion217GetsTheScopeAndKeepsItsLoggingItem()
        {
            var services = new Constraints.ServiceContainer();
            var logic = App.Inventory.ConstraintLogicDefinition.FindDefinition("Constraints1", services);
            Bindings.TableRow row = logic.GetDefinition().Rows.AddNewRow();
            // Column 20 is filled beforehand so the test can see that applying old defaults leaves
            // an existing value in place.
            row[20].StringValue = "Entity.Name";

            logic.LoadOldDefaultValuesForLoadFrom(ReadingVersion(services, 217));

            Assert.Equal("Entity.Name", row[20].StringValue);
            Assert.Equal(Dorvetec.DorvetecEnums.ConstraintScope.DuringEntireProcessingState.ToString(), row[22].StringValue);
        }
    }
}
