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

        public TableRow GetRow() => OwningRow;

        /// <summary>
        /// The object instance that owns the row of this value.
        /// </summary>
        public ObjectInstance OwnerInstance => OwningRow?.Parent;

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
            Recompile(null, null);
        }

        /// <summary>
        /// The object reference property this value belongs to; it keeps the initial placement
        /// (offset, yaw, size, link vertices, associated node locations) of the object it
        /// creates.
        /// </summary>
        private ObjectReferenceProperty GetReferenceDefinition() => GetDefinition() as ObjectReferenceProperty;

        /// <summary>
        /// Whether <paramref name="obj"/> is the object this value names (the same test as
        /// IExportContext2.GetOwnerProperty).
        /// </summary>
        private bool RefersTo(Storage.IExportContext2 obj)
        {
            return obj != null && (ReferenceEquals(referencedObject, obj) || ComponentExtensions.StringExtensions.IsSameIgnoreCase(Value, obj.InstanceName));
        }

        /// <summary>
        /// The object this value names was moved: its new location goes back into the values
        /// that place it (the offset, or latitude/longitude/elevation, of this row).
        /// </summary>
        public void OnReferencedObjectMoved(Storage.IExportContext2 obj)
        {
            if (RefersTo(obj))
                GetReferenceDefinition()?.ApplyLocation(obj, this);
        }

        /// <summary>
        /// The object this value names was turned: its yaw goes back into the yaw value of this
        /// row.
        /// </summary>
        public void OnReferencedObjectRotated(Storage.IExportContext2 obj)
        {
            if (RefersTo(obj))
                GetReferenceDefinition()?.ApplyYaw(obj, this);
        }

        /// <summary>
        /// The object this value names was resized (for a link: its length was set): its size
        /// goes back into the length, width and height values of this row.
        /// </summary>
        public void OnReferencedObjectResized(Storage.IExportContext2 obj)
        {
            if (RefersTo(obj))
                GetReferenceDefinition()?.ApplySize(obj, this);
        }

        /// <summary>
        /// A node of the object this value names was moved on its own: its location goes back
        /// into the associated node locations of this row.
        /// </summary>
        public void OnAssociatedNodeMoved(Nodes.FacilityNode node)
        {
            if (node != null && RefersTo(node.ParentObject))
                GetReferenceDefinition()?.ApplyAssociatedNodes(node, this);
        }

        /// <summary>
        /// The location a node of the object this value names takes when moved to
        /// <paramref name="location"/> from <paramref name="previous"/>: coordinates the
        /// associated node values fix keep their previous value.
        /// </summary>
        public Schedules.LocationData ConstrainNodeLocation(Nodes.FacilityNode node, Schedules.LocationData location, Schedules.LocationData previous, PropertyGrid.ToggleKind transform)
        {
            ObjectReferenceProperty definition = GetReferenceDefinition();
            if (definition == null || node?.ReferencedObject == null)
                return location;
            return definition.InterpolateNodeLocation(this, node.ReferencedObject, location, previous, transform);
        }

        /// <summary>
        /// The vertices of the link this value names changed: they go back into the vertex
        /// values of this row.
        /// </summary>
        public void OnLinkVerticesChanged(Nodes.RouteLink link)
        {
            if (RefersTo(link))
                GetReferenceDefinition()?.ApplyVertices(link, this);
        }

        /// <summary>
        /// The location vertex <paramref name="index"/> of the link this value names takes when
        /// moved to <paramref name="location"/> from <paramref name="previous"/>: coordinates the
        /// vertex values fix keep their previous value.
        /// </summary>
        public Schedules.LocationData ConstrainLinkVertex(int index, Schedules.LocationData location, Schedules.LocationData previous)
        {
            ObjectReferenceProperty definition = GetReferenceDefinition();
            if (definition == null)
                return location;
            return definition.InterpolateVertex(index, location, previous);
        }

        /// <summary>
        /// Whether the link this value names may take <paramref name="locations"/> as its
        /// vertices: a link created from the rows of a table keeps as many vertices as the vertex
        /// values give, since the vertices are written back row by row.
        /// </summary>
        public bool AcceptsLinkVertices(Schedules.LocationData[] locations)
        {
            ObjectReferenceProperty definition = GetReferenceDefinition();
            if (definition == null || definition.GetReferenceMode() != Constraints.TableEventKind.Event1)
                return true;
            return definition.MatchesPointCount(this, locations);
        }

        /// <summary>
        /// The link this value names was removed from <paramref name="model"/>: it no longer
        /// belongs to the parent's created objects (RestoreObject adds it back on undo, then binds
        /// this value again), and the value no longer binds to it.
        /// </summary>
        public void OnReferencedLinkRemoved(Nodes.RouteLink link, Storage.ObjectDefinition.Phase phase, Storage.ObjectDefinition model)
        {
            if (!RefersTo(link) || link.Parent != null && link.Parent != model)
                return;
            if (phase == Storage.ObjectDefinition.Phase.Start)
                link.GetParentObject()?.DefaultObjects.Remove(link);
            Recompile(null, null);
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

        /// <summary>
        /// The run space of the referenced object for the object whose values hold the instance
        /// in effect (a value naming a parent property is followed); a null element when the name
        /// does not resolve there.
        /// </summary>
        protected override Expressions2.ExpressionValue GetValueCore(Calendars.ExecutionContext context, Storage.ObjectRunSpace runSpace, LogExpressions.ElementRunSpace elementRunSpace, LogExpressions.ElementRunSpace callerRunSpace, bool evaluateExpression)
        {
            Storage.ObjectRunSpace scope = runSpace;
            CollectionArgument source = ResolveInstance(context, runSpace, ref scope) as CollectionArgument;
            return new Expressions2.ExpressionValue(source?.referencedObject?.FindRunSpace(scope));
        }

        public override string CompileValue()
        {
            referencedObject = null;
            implicitBindingSource = GetOwningModel();
            var name = StringValue?.Trim();
            if (string.IsNullOrEmpty(name) || name == GetDefinition().NullString)
            {
                // A blank value binds implicitly to the default a subclass names, if any.
                var implicitName = GetImplicitDefault(Name);
                if (string.IsNullOrEmpty(implicitName))
                    return GetDefinition().RequiredValue && string.IsNullOrEmpty(name) ? Localization.ResourceStrings.ErrorPropertyValueIsRequired() : null;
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
            var text = GetRow()?.GetStringValue(parameterName)?.Trim();
            return string.IsNullOrEmpty(text) || text == GetDefinition().NullString;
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
