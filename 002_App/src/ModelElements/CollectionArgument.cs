using System;
using Bindings;
using Properties2;

namespace ModelElements
{
    /// <summary>
    /// Value of an object reference property: the name of an object instance, resolved against
    /// the row it lives in.
    /// </summary>
    internal class CollectionArgument : PropertyInstance
    {
        private object referencedObject;

        public CollectionArgument(PropertyDefinition definition, TableRow row) : base(definition, row)
        {
        }

        public TableRow GetRow() => Bu();

        /// <summary>
        /// The object instance that owns the row of this value.
        /// </summary>
        public ObjectInstance OwnerInstance => Bu()?.CyT as ObjectInstance;

        public object ReferencedObject => referencedObject;

        public object GetReferencedInstance() => referencedObject;

        public void SetReferencedObject(object value) => referencedObject = value;

        /// <summary>
        /// The resolved object; null when the name is blank or was not resolved.
        /// </summary>
        public object ResolveValue(Calendars.ExecutionContext context, Storage.ObjectRunSpace runSpace, int index, object scope)
        {
            return IsBlank() ? null : referencedObject;
        }

        public override string CompileValue()
        {
            referencedObject = null;
            return base.CompileValue();
        }
    }
}
