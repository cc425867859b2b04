using Bindings;
using LogExpressions;
using Properties;
using Storage;

namespace Nodes;
/// <summary>
/// Makes each owner's pose state an App.Collections.StateRunSpace (the motion state), whose
/// initial value MotionStateComparer reads back from the PoseObject definition.
/// </summary>
class PoseInstance : StateRunSpaceFactory {
    public PoseInstance(PoseObject definition, StateTableList states) : base(definition, states) {
    }

    public override StateInstance CreateStateRunSpace(ElementRunSpace owner) => new App.Collections.StateRunSpace(this, owner);
}
