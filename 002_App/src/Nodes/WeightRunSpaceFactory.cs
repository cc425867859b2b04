/*
 * Builds one WeightRunSpace state instance per call for the given owning element run space, with
 * this factory as its definition.
 */
using Bindings;
using LogExpressions;
using Properties;
using Storage;
using ValueProviders;

namespace Nodes;
class WeightRunSpaceFactory : StateRunSpaceFactory {
    public WeightRunSpaceFactory(SecondaryUnitDefinition definition, StateTableList states) : base(definition, states) {
    }

    public override StateInstance CreateStateRunSpace(ElementRunSpace owner) => new WeightRunSpace(this, owner);
}
