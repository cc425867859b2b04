namespace ModelElements
{    
    /// <summary>
    /// Property type that is an identifier for objects in the model.
    /// </summary>
    [Dorvetec.Containers.PropertyDefinitionName("IdentifierProperty")]
    internal class IdentifierProperty : Properties2.PropertyDefinition
    {
        public IdentifierProperty(string identifier)
            : base(identifier)
        {
        }

        /// <summary>
        /// Each call creates a new instance bound to the given table row.
        /// </summary>
        public override Properties2.PropertyInstance CreateInstance(Bindings.TableRow context)
        {
            return new DuplicateValueCheck(this, context);
        }
    }
}
