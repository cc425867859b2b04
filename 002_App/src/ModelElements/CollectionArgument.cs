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
        /// The run space, in the run of <paramref name="runSpace"/>, of the object the value
        /// names: a value that names a parent property is followed first, and the object is then
        /// looked up from the run space whose values held the name. Null when nothing is
        /// referenced or the object has no run space there. An object reference names one object,
        /// so <paramref name="index"/> and <paramref name="scope"/> (a row and an element run
        /// space of the caller) do not change the result.
        /// </summary>
        public object ResolveValue(Calendars.ExecutionContext context, Storage.ObjectRunSpace runSpace, int index, object scope)
        {
            Storage.ObjectRunSpace values = runSpace;
            CollectionArgument source = ResolveInstance(context, runSpace, ref values) as CollectionArgument;
            Storage.IExportContext2 target = source?.referencedObject;
            if (target == null)
                return null;
            return target.FindRunSpace(values ?? runSpace);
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
