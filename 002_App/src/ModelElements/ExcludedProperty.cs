using Dorvetec;
using Dorvetec.Containers;

namespace ModelElements
{
    /// <summary>
    /// Definition of a step's exit point. Like the entry point it holds the step's connectors and
    /// is not shown in the property grid.
    /// </summary>
    [PropertyDefinitionName("ExitPointProperty")]
    internal class ExcludedProperty : LogExpressions.EntryPointPropertyDefinition
    {
        public ExcludedProperty(string name) : base(name) { }

        /// <summary>
        /// Each step's row gets its own exit, a Connector bound to this definition.
        /// </summary>
        public override Properties2.PropertyInstance CreateInstance(Bindings.TableRow info)
        {
            return new Connector(this, info);
        }
    }
}
