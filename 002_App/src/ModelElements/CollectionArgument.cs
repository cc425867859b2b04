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
        /// The object this value named was replaced by <paramref name="replacement"/>, a copy
        /// that takes over its name: the copy becomes the parent's default object in its place
        /// and the value binds to it.
        /// </summary>
        public void ReplaceReferencedObject(Storage.IExportContext2 replacement)
        {
            Storage.IExportContext2 parent = OwnerInstance as Storage.IExportContext2;
            if (parent != null && replacement != null)
            {
                if (referencedObject != null && !ReferenceEquals(referencedObject, replacement))
                    parent.DefaultObjects.Remove(referencedObject);
                if (!parent.DefaultObjects.Contains(replacement))
                    parent.DefaultObjects.Add(replacement);
                replacement.SetParentObject(parent);
            }
            RebindReferencedObject(replacement);
        }

        /// <summary>
        /// The object <paramref name="obj"/> bearing the name of this value is back in the model
        /// (an undone removal or a replacement): the name is resolved again, so the value binds
        /// to it, and the row is told.
        /// </summary>
        public void RebindReferencedObject(Storage.IExportContext2 obj)
        {
            A(null, null);
        }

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


        /// <summary>
        /// The object named by the value in effect for <paramref name="runSpace"/> (a value that
        /// names a parent property is followed first); null when nothing is referenced. The
        /// object does not depend on the row <paramref name="index"/> of the caller.
        /// </summary>
        public Storage.IExportContext2 FindObjectInstanceExpressionChecked(Calendars.ExecutionContext context, Storage.ObjectRunSpace runSpace, int index)
        {
            Storage.ObjectRunSpace values = runSpace;
            CollectionArgument source = ResolveInstance(context, runSpace, ref values) as CollectionArgument;
            return source?.referencedObject;
        }

        public override string CompileValue()
        {
            referencedObject = null;
            implicitBindingSource = GetOwningModel();
            var name = StringValue?.Trim();
            if (string.IsNullOrEmpty(name) || name == BU().NullString)
            {
                // A blank value binds implicitly to the default a subclass names, if any.
                var implicitName = GetImplicitDefault(Name);
                if (string.IsNullOrEmpty(implicitName))
                    return BU().RequiredValue && string.IsNullOrEmpty(name) ? Localization.ResourceStrings.ErrorPropertyValueIsRequired() : null;
                name = implicitName;
            }
            if (IsAReference())
                return null;
            var model = implicitBindingSource;
            if (model == null)
                return null;
            referencedObject = FindObjectInstance(model, name);
            return referencedObject == null ? Localization.ResourceStrings.ErrorTheSpecifiedNameWasNotFound() : null;
        }

        /// <summary>
        /// The model whose objects a blank value binds to implicitly: the owning model, taken
        /// each time the value is compiled.
        /// </summary>
        protected Storage.ObjectDefinition implicitBindingSource;

        /// <summary>
        /// The object name a blank value stands for; null (the default) when a blank value names
        /// nothing.
        /// </summary>
        protected virtual string GetImplicitDefault(string parameterName)
        {
            return null;
        }

        /// <summary>
        /// True when the owner's value of <paramref name="parameterName"/> is blank (or the null
        /// text), so only an implicit binding can give it an object.
        /// </summary>
        protected bool ImplicitBindingPreferresDefaultEntity(string parameterName)
        {
            var text = GetRow()?.O(parameterName)?.Trim();
            return string.IsNullOrEmpty(text) || text == BU().NullString;
        }

        /// <summary>
        /// Whether <paramref name="obj"/> is the object <paramref name="name"/> names: its
        /// instance name, ignoring case.
        /// </summary>
        protected virtual bool InstanceNameMatcher(Storage.IExportContext2 obj, string name)
        {
            return obj != null && string.Equals(obj.InstanceName, name, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The objects of <paramref name="owningModel"/> that <paramref name="name"/> may name,
        /// in the order they are tried.
        /// </summary>
        protected virtual System.Collections.Generic.IEnumerable<Storage.IExportContext2> GetPossibleObjectInstances(Storage.ObjectDefinition owningModel, string name)
        {
            return owningModel.FindModelObjects(name);
        }

        /// <summary>
        /// The first candidate the matcher accepts.
        /// </summary>
        private Storage.IExportContext2 FindObjectInstance(Storage.ObjectDefinition owningModel, string name)
        {
            foreach (var candidate in GetPossibleObjectInstances(owningModel, name))
            {
                if (InstanceNameMatcher(candidate, name))
                    return candidate;
            }
            return null;
        }
    }
}
