/*
 * Holds a property whose stored text names a library object, resolves that name to a NodeObject
 * when compiled, and caches the result. The cache then drives the displayed text, the reference
 * walk and the reaction to library changes. Until CompileValue succeeds, StringValue falls back to
 * the base text and GetReferencedDefinition returns null. The property grid reads and writes the
 * value through StringValue, using a string accessor.
 */
using System;
using Dorvetec;
using Bindings;
using Localization;
using Nodes;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Storage;
using ObjectDefinition = Storage.ObjectDefinition;

namespace ModelElements
{
    class ObjectReferenceProperty2 : PropertyInstance, IGridItemPropertySource
    {
        /// <summary>
        /// Stays null until CompileValue resolves a name, and is reset at the start of each
        /// compile.
        /// </summary>
        private NodeObject _cachedElementReference = null;
        public ObjectReferenceProperty2(NodeClassPropertyDefinition definition, TableRow row) : base(definition, row)
        {}
        public override TreeItem GetGridItemProperties(ContextFlags context)
        {
            // The accessor's getter and setter both go through StringValue, so the grid shows the
            // resolved reference name while writes go to the base stored text.
            return new TreeItem(PropertyDefinition.Name, PropertyDefinition.GetCategory(context), StringValue, GetDisplayValue(context), PropertyGridFeel.list, PropertyDefinition.GetDisplayName(context), PropertyDefinition.GetDescription(context, false), new StringPropertyAccessor(this, UnderlyingValueString, SetUnderlyingValueString));
        }
        public override string StringValue
        {
            get
            {
                // Once resolved, the text comes from the referenced object rather than the stored
                // text. With an owning model the query helper formats the name; otherwise the
                // object's own Name is used.
                if (_cachedElementReference != null) 
                {
                    ObjectDefinition referenceDefinition = GetOwningModel();
                    if (referenceDefinition != null) 
                    {
                        return referenceDefinition.GetQueryHelper().GetReferenceNameForDefinition(_cachedElementReference);
                    }
                    else 
                    {
                        return _cachedElementReference.Name;
                    }
                } 
                else 
                {
                    return base.StringValue;
                }
            }
            set
            {
                base.StringValue = value;
            }
        }
        public override string CompileValue()
        {
            ClearError();
            // Cleared first so that a failed compile never leaves a stale reference behind.
            _cachedElementReference = null;
            string value = TrimEnumQualifier(StoredText);
            // An empty value is an error only when the definition marks it required; otherwise it
            // compiles without error and the cache stays null.
            if (expectRequiredValueThatIsEmpty(null)) 
            {
                if (PropertyDefinition.RequiredValue)
                {
                    return ResourceStrings.ErrorPropertyValueIsRequired();
                }
                return null;
            }
            // Only unqualified names are looked up. For example, "Pump" splits into one part and
            // is searched, while "Lib.Pump" gives two parts, skips the lookup and ends in the
            // not-found error.
            if (value.Split('.').Length == 1) 
            {
                ObjectDefinition ownerDefinition = GetOwningModel();
                if (ownerDefinition != null && ownerDefinition.Coordinator != null) 
                {
                    _cachedElementReference = ownerDefinition.FindLibraryDefinition(value, false) as NodeObject;
                    if (_cachedElementReference != null) 
                    {
                        // The library match is replaced by the definition the query helper maps it
                        // to. If that result is not a NodeObject, the cache becomes null and the
                        // name counts as not found.
                        _cachedElementReference = ownerDefinition.GetQueryHelper().FindDefinitionFor(_cachedElementReference) as NodeObject;
                    }
                }
            }
            if (_cachedElementReference == null)
            {
                return ResourceStrings.ErrorTheSpecifiedNameWasNotFound();
            }
            return null;
        }
        public NodeObject GetReferencedDefinition()
        {
            return _cachedElementReference;
        }
        public override void UpdateForParentObjectLibraryDefinitionChange(Storage.ObjectDefinition changedObject, ChangeScope source)
        {
            // Only Scope0 changes to exactly the cached object trigger a recompile.
            if (source == ChangeScope.Scope0 && changedObject == _cachedElementReference)
            {
                NodeObject oldEntityReference = _cachedElementReference;
                Recompile(null, null);
                NodeObject newEntityReference = _cachedElementReference;
                // The references from before and after the recompile are compared. If both are
                // present with the same type id but different nesting depths, an
                // ExternalNodeElement parent row is notified as removed.
                if (oldEntityReference != null && newEntityReference != null && oldEntityReference.HasSameTypeId(newEntityReference) && oldEntityReference.GetNestingDepth() != newEntityReference.GetNestingDepth())
                {
                    if (OwningRow != null && OwningRow.Parent != null)
                    {
                        ExternalNodeElement node = OwningRow.Parent as ExternalNodeElement;
                        if (node != null)
                        {
                            node.NotifyRemoved();
                        }
                    }
                }
            }
            // The base handling runs on every change, whether or not a recompile happened here.
            base.UpdateForParentObjectLibraryDefinitionChange(changedObject, source);
        }
        public override void CollectReferencedObjects(IReferenceCollector walker)
        {
            if (_cachedElementReference != null)
            {
                // Reports the resolved object so the walker records the dependency; an unresolved
                // reference reports nothing.
                walker.ObjectReferenced(_cachedElementReference);
            }
            base.CollectReferencedObjects(walker);
        }
        private string UnderlyingValueString()
        {
            return StringValue;
        }
        private void SetUnderlyingValueString(string v)
        {
            StringValue = v;
        }
        private class StringPropertyAccessor : ReferenceProperty<string>, IRestorableProperty
        {
            public StringPropertyAccessor(PropertyInstance value, Func<string> getter, Action<string> setter) : base(value, getter, setter)
            {}
            public object SetRestorableProperty(object obj, object state)
            {
                // Restores by converting the saved object to text and passing it, with the restore
                // state, through SetStringValue, returning its result.
                return GetShowErrors().SetStringValue(obj.ToString(), state, PropertyKindHelper.Automatic());
            }
        }
    }
}
