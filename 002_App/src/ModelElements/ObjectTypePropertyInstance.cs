using Bindings;
using Properties2;

namespace ModelElements
{
    /// <summary>
    /// Value of an <see cref="ObjectTypePropertyDefinition"/>: the name of an object definition
    /// of the project. Compiling resolves the name through the owning model's references; the
    /// resolved definition is kept until the next compile.
    /// </summary>
    internal class ObjectTypePropertyInstance : PropertyInstance
    {
        private Storage.ObjectDefinition resolvedDefinition;

        public ObjectTypePropertyInstance(ObjectTypePropertyDefinition definition, TableRow row) : base(definition, row)
        {
        }

        /// <summary>
        /// The object definition the value names, or null when it is empty or names none.
        /// </summary>
        public Storage.ObjectDefinition GetObjectDefinition()
        {
            return resolvedDefinition;
        }

        protected override Dorvetec.PropertyGridFeel DefaultFeelName => Dorvetec.PropertyGridFeel.list;

        public override string[] GetListValues()
        {
            return GetDefinition().GetValues(GetOwningModel());
        }

        public override object GetNativeObject()
        {
            return resolvedDefinition;
        }

        public override string CompileValue()
        {
            ClearError();
            // Cleared first, so a failed or empty compile never keeps an earlier definition.
            resolvedDefinition = null;
            string name = TrimEnumQualifier(StoredText);
            if (expectRequiredValueThatIsEmpty(null))
            {
                if (GetDefinition().RequiredValue)
                    return global::Localization.ResourceStrings.ErrorPropertyValueIsRequired();
                return null;
            }
            Storage.ObjectDefinition owner = GetOwningModel();
            if (owner == null)
                return null;
            resolvedDefinition = owner.GetQueryHelper()?.GetDefinitionByName(name);
            if (resolvedDefinition == null)
                return global::Localization.ResourceStrings.ErrorTheSpecifiedNameWasNotFound();
            return null;
        }
    }
}
