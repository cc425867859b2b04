/*
 * Builds one Quantity state instance per call for the given owning element run space, with this
 * factory as its definition.
 */
using Bindings;
using LogExpressions;
using Properties;
using Storage;
using ValueProviders;

namespace Nodes;
class VolumeRunSpaceFactory : StateRunSpaceFactory {
    public VolumeRunSpaceFactory(PrimaryUnitDefinition definition, StateTableList states) : base(definition, states) {
    }

    public override StateInstance CreateStateRunSpace(ElementRunSpace owner) => new Quantity(this, owner);
}
