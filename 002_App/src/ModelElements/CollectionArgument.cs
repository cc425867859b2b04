using System;
using Bindings;
using Properties2;

namespace ModelElements
{
    /// <summary>
    /// Value of an object reference property: the name of an object of the owning model (an
    /// object instance, node or link), resolved when the text is compiled.
    /// </summary>
    internal class CollectionArgument : PropertyInstance
    {
        private Storage.IExportContext2 referencedObject;

        public CollectionArgument(PropertyDefinition definition, TableRow row) : base(definition, row)
        {
        }

        public TableRow GetRow() => Bu();

        /// <summary>
        /// The object instance that owns the row of this value.
        /// </summary>
        public ObjectInstance OwnerInstance => Bu()?.CyT;

        /// <summary>
        /// The object the name resolved to; null when the name is blank, refers to another
        /// property, or names nothing in the model.
        /// </summary>
        public Storage.IExportContext2 ReferencedObject => referencedObject;

        public Storage.IExportContext2 GetReferencedInstance() => referencedObject;

        /// <summary>
        /// The resolved object for a run; null when nothing is referenced.
        /// </summary>
        public object ResolveValue(Calendars.ExecutionContext context, Storage.ObjectRunSpace runSpace, int index, object scope)
        {
            return referencedObject;
        }

        public override string CompileValue()
        {
            referencedObject = null;
            var name = StringValue?.Trim();
            if (string.IsNullOrEmpty(name) || name == BU().NullString)
                return BU().RequiredValue && string.IsNullOrEmpty(name) ? Localization.ResourceStrings.ErrorPropertyValueIsRequired() : null;
            if (IsAReference())
                return null;
            var model = GetOwningModel();
            if (model == null)
                return null;
            referencedObject = model.FindFirstModelObject(name);
            return referencedObject == null ? Localization.ResourceStrings.ErrorTheSpecifiedNameWasNotFound() : null;
        }
    }
}
