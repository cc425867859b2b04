/*
 * Factory that gives each owning element run space a new TimeCrossRunSpace, passing itself as that
 * run space's definition.
 */
using Bindings;
using LogExpressions;
using Properties;
using Storage;

namespace Textures;

class StateRunSpaceProvider : StateRunSpaceFactory
{
    public StateRunSpaceProvider(AccelerationPropertyBag c, StateTableList j) : base(c, j)
    {
    }

    public override StateInstance CreateStateRunSpace(ElementRunSpace owner)
    {
        return new TimeCrossRunSpace(this, owner);
    }
}
