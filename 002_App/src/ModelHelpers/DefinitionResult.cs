using GalteZa.Extensions;

namespace ModelHelpers
{
    /// <summary>
    /// This structure contains the result from creating an IElementDefinition object.
    /// </summary>
    internal struct DefinitionResult
    {
        public readonly IElementDefinition definition;
        public readonly bool IsPrimary;

        /// <summary>
        /// Results built with this constructor always have IsPrimary set to false.
        /// </summary>
        public DefinitionResult(IElementDefinition definition) : this(definition, false)
        {
        }

        public DefinitionResult(IElementDefinition definition, bool isPrimary)
        {
            this.definition = definition;
            this.IsPrimary = isPrimary;
        }
    }
}
