/*
 * Defines a state variable whose per-run-space instance is a new ITimeSeriesSource built from this
 * variable and the given run space.
 */
using Bindings;
using LogExpressions;
using PropertyGrid2;
using PropertyGrid;
using Properties;

namespace ModelElements {
    internal class StateRunSpaceHost : StateVariable2, IGridItemPropertySource {
        /// <summary>
        /// Adds no state of its own; definition and tables pass straight to the base constructor.
        /// </summary>
        public StateRunSpaceHost(StateVariableDefinition definition, StateTableList tables) : base(definition, tables) {
        }

        public override StateInstance CreateStateRunSpace(ElementRunSpace runSpace) {
            return new ITimeSeriesSource(this, runSpace);
        }
    }
}
