using System.Collections.Generic;
using Dorvetec;

namespace LogExpressions
{
    /// <summary>
    /// Internal class that semantically represents the entry point property in Dorvetec Experiments, at run time
    /// </summary>
    internal class EntryPointPropertyInstance : Properties2.PropertyInstance, PropertyGrid2.IGridItemPropertySource
    {
        /// <summary>
        /// Constructor for the entry point property object
        /// </summary>
        /// <param name="definition"></param>
        /// <param name="info"></param>
        public EntryPointPropertyInstance(EntryPointPropertyDefinition definition, Bindings.TableRow info) : base(definition, info) 
        {
            // Capacity 1 since a single connector is expected at first; the list can still grow.
            this.entries = new System.Collections.Generic.List<ModelElements.Connector>(1);
            // The cast throws if the row's value is not a ModelStep.
            this.entryPoint = (Tables.ModelStep)info.Parent;
        }

        public List<ModelElements.Connector> entries = null;

        public Tables.ModelStep entryPoint = default;
    }
}
