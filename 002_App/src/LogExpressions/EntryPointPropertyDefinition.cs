using Dorvetec;
using Dorvetec.Containers;

namespace LogExpressions
{
    /// <summary>
    /// This class represents the definition of the Entry Point Property in an experiment in Dorvetec.
    /// </summary>
    [PropertyDefinitionName("EntryPointProperty")]
    internal class EntryPointPropertyDefinition : Properties2.PropertyDefinition
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public EntryPointPropertyDefinition(string name) : base(name) { }

        /// <summary>
        /// Factory method that creates runtime instances of entry point property definitions
        /// </summary>
        /// <returns></returns>
        public override Properties2.PropertyInstance CreateInstance(Bindings.TableRow info)
        {
            // Each table row gets its own instance bound to this definition.
            return new EntryPointPropertyInstance(this, info);
        }
        /// <summary>
        /// Defines whether the property semantic can be shown in the property grid
        /// </summary>
        public override bool CanDisplayInPropertyGrid => false;
    }
}
