using System.Linq;
using Localization;
using Xunit;

namespace Tests.Engine
{
    // Choosing a state's dimensions in its property grid.
    public class StateDimensionChoiceTests
    {
        // The user picks "matrix from table or repeat group" for a state, then changes the choice
        // back to scalar before naming a table.
        [Fact]
        public void TurningATableChoiceBackIntoScalarClearsTheTableNameError()
        {
            var definition = new Textures.FixedObjectDefinition("Machine", null, null, new Constraints.ServiceContainer());
            var state = (Bindings.StateVariableDefinition)definition.GetStates().AddRealState("Levels");
            PropertyGrid.TreeItem dimensions = state.GetGridPropertyItemList(new PropertyGrid.TreeItemList(), definition)
                .Single(item => item.Name == ResourceStrings.StateDimensionTypeDisplayName());

            dimensions.Validator().SetProperty(ResourceStrings.StateDimensionTypeMatrixFromTableOrRepeatGroupKeyword());
            Assert.True(definition.HasPropertyError(state, ResourceStrings.StateTableName()));
            dimensions.Validator().SetProperty(ResourceStrings.StateDimensionTypeScalarKeyword());

            Assert.False(definition.HasPropertyError(state));
        }
    }
}
