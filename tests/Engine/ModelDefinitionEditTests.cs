using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Localization;
using Xunit;

namespace Tests.Engine
{
    // Edits of a model definition's states and properties, and what follows from them.
    public class ModelDefinitionEditTests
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

        // The user adds a property to a model that already has an experiment.
        [Fact]
        public void APropertyAddedToAModelWithAnExperimentStaysShownInTheModel()
        {
            var services = new Constraints.ServiceContainer();
            var definition = new Textures.FixedObjectDefinition("Model", null, null, services);
            definition.Coordinator = new App.Experiments.ModelSession(definition, services);
            ((App.Experiments.ModelSession)definition.Coordinator).AddExperiment();
            var rate = new ModelElements.NumericProperty("Rate", Dorvetec.DorvetecEnums.NumericDataType.Real);

            definition.GetRootPropertyGroup().Add(rate);

            Assert.True(rate.IsVisibleIn(definition.GetRootPropertyGroup()));
        }

        // The model has properties A, B and C, and its experiment shows A and C but hides B. The
        // user moves A behind B, so B takes A's old place.
        [Fact]
        public void MovingAShownPropertyPastAHiddenOneMovesItsExperimentColumn()
        {
            var services = new Constraints.ServiceContainer();
            var definition = new Textures.FixedObjectDefinition("Model", null, null, services);
            definition.Coordinator = new App.Experiments.ModelSession(definition, services);
            Experimentation.Experiment2 experiment = ((App.Experiments.ModelSession)definition.Coordinator).AddExperiment();
            Bindings.ContextFlags properties = definition.GetRootPropertyGroup();
            var a = new ModelElements.NumericProperty("A", Dorvetec.DorvetecEnums.NumericDataType.Real);
            var b = new ModelElements.NumericProperty("B", Dorvetec.DorvetecEnums.NumericDataType.Real);
            var c = new ModelElements.NumericProperty("C", Dorvetec.DorvetecEnums.NumericDataType.Real);
            properties.Add(a);
            properties.Add(b);
            properties.Add(c);
            a.SetLocalVisible(true, experiment.GetRootPropertyGroup());
            b.SetLocalVisible(false, experiment.GetRootPropertyGroup());
            c.SetLocalVisible(true, experiment.GetRootPropertyGroup());
            var changes = new List<ListChangedEventArgs>();
            ((IBindingList)experiment).ListChanged += (sender, e) => changes.Add(e);

            properties.Move(properties.IndexOf(a), properties.IndexOf(b));

            Assert.Equal(new[] { ListChangedType.PropertyDescriptorDeleted, ListChangedType.PropertyDescriptorAdded }, changes.Select(e => e.ListChangedType).ToArray());
            Assert.Equal(changes[0].NewIndex, changes[1].NewIndex);
        }
    }
}
