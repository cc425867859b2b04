/*
 * Binds a property to an external node of the owning model by name. CompileValue resolves the
 * stored text to a node with a case-insensitive name match and caches it in referencedNode. That
 * cached node then drives the displayed string, the native and object values, and the run-time
 * lookup of the node's slot. The grid entry wraps the raw text in a nested editor that can create,
 * remove and restore external nodes from the grid. Until CompileValue has resolved a node, the
 * other members fall back to the raw text or null.
 */
using System;
using System.Linq;
using Bindings;
using Calendars;
using ComponentExtensions;
using Expressions2;
using Localization;
using LogExpressions;
using Nodes;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Storage;
using ElementDefinition = Hosting.ElementDefinition;
using ExecutionContext = Calendars.ExecutionContext;
using ObjectDefinition = Storage.ObjectDefinition;

namespace ModelElements
{
    internal class ModelObjectProperty : PropertyInstance, IGridItemPropertySource
    {
        /// <summary>
        /// Set only by CompileValue; stays null when the value is blank, is a property reference,
        /// or names no node.
        /// </summary>
        private ExternalNodeElement referencedNode;

        public ModelObjectProperty(ExternalNodeProperty y, TableRow z) : base(y, z)
        {
        }

        public override string StringValue
        {
            // Once resolved, shows the node's current name, so a renamed node is reflected;
            // otherwise shows the text as typed.
            get { return referencedNode != null ? referencedNode.InstanceName : RawValue; }
            set { RawValue = value; }
        }

        public override object GetNativeObject()
        {
            return referencedNode != null ? (object)referencedNode.InstanceName : (object)GetDefinition().NullString;
        }

        public override string CompileValue()
        {
            ClearError();
            // Cleared before any check so a blank or failing compile keeps no node from an earlier
            // value.
            referencedNode = null;
            string y = TrimEnumQualifier(StoredText);
            if (IsBlank())
            {
                // A blank value is an error only when the definition marks it required; returning
                // null means no error.
                return GetDefinition().RequiredValue ? ResourceStrings.ErrorPropertyValueIsRequired() : null;
            }
            // A reference to another property of this kind is accepted without binding a node;
            // GetValueCore follows it at run time through ResolveInstance.
            if (IsPropertyReference<ExternalNodeProperty>(y, LookupScope.DPG))
            {
                return null;
            }
            // The first match wins, e.g. text "pump1" binds a node named "Pump1".
            foreach (ExternalNodeElement ab in GetOwningModel().Nodes)
            {
                if (StringExtensions.IsSameIgnoreCaseAlt(y, ab.InstanceName))
                {
                    referencedNode = ab;
                    return null;
                }
            }
            return ResourceStrings.CompileErrorInvalidExternalNodeName;
        }

        public override object GetObjectValue
        {
            get { return referencedNode; }
        }

        protected override ExpressionValue GetValueCore(ExecutionContext y, ObjectRunSpace z, ElementRunSpace aa, ElementRunSpace ab, bool ac)
        {
            ObjectRunSpace ad = z;
            // ResolveInstance may move ad to another instance's run space, so the slot is read
            // from ad, not from z.
            ModelObjectProperty ae = ResolveInstance(y, z, ref ad) as ModelObjectProperty;
            if (ae != null && ae.referencedNode != null)
            {
                // The node's SortOrder is its index into the run space's NodeSlots.
                return (ExpressionValue)(ElementRunSpace)ad.NodeSlots[ae.referencedNode.SortOrder];
            }
            // An unresolved property yields a value wrapping a null run space instead of throwing.
            return new ExpressionValue((ElementRunSpace)null);
        }

        public override TreeItem GetGridItemProperties(ContextFlags y)
        {
            return new TreeItem(
                GetDefinition().Name,
                GetDefinition().GetCategory(y),
                RawValue,
                GetDefinition().GetDefaultString(y),
                Dorvetec.PropertyGridFeel.editlist,
                GetDefinition().GetDisplayName(y),
                GetDefinition().GetDescription(y, false),
                new NodeItemEditor(this, GetRawValue, SetRawValue));
        }

        public override void UpdateForParentObjectTransferPointChange(ExternalNodeElement y, ChangeScope z)
        {
            // Only a Scope0 change to the node this property currently references clears its error
            // text.
            if (y == referencedNode && z == ChangeScope.Scope0)
            {
                SetErrorText(null);
            }
            base.UpdateForParentObjectTransferPointChange(y, z);
        }

        private string GetRawValue()
        {
            return RawValue;
        }

        private void SetRawValue(string y)
        {
            RawValue = y;
        }

        private class NodeItemEditor : ReferenceProperty<string>, INamedObjectFactory
        {
            public NodeItemEditor(ModelObjectProperty y, Func<string> getter, Action<string> z) : base(y, getter, z)
            {
                this.owner = y;
            }

            private ModelObjectProperty owner;

            private Storage.ObjectDefinition GetDefinition() { return owner.GetOwningModel(); }
            private FacilityNode GetFacilityNode() { return owner.OwningRow.Parent as FacilityNode; }
            public string CreationType { get => ResourceStrings.ExternalNodeName(); }

            /// <summary>
            /// A blank name takes NextName, and an invalid identifier is swapped for a unique name
            /// built from it. The name actually used is returned and may differ from the one
            /// requested.
            /// </summary>
            public string CreateObjectForProperty(string initialName)
            {
                string y = null;
                if (string.IsNullOrEmpty(initialName))
                {
                    initialName = NextName;
                }
                else if (!GetDefinition().IsValidIdentifier(initialName, ref y))
                {
                    initialName = GetDefinition().GetUniqueName(initialName);
                }
                ExternalNodeElement z = GetDefinition().CreateNode();
                z.InstanceName = initialName;
                // When the owning row's parent is a facility node, the new node is placed at its
                // location and takes its definition name as node class.
                if (GetFacilityNode() != null)
                {
                    z.SetLocation(GetFacilityNode().Location);
                    z.GetNodeClassProperty().RawValue = GetFacilityNode().Definition.Name;
                }
                return initialName;
            }

            public string NextName
            {
                get
                {
                    // An '@' in the facility node's name becomes '_', e.g. "A@B" yields a unique
                    // name based on "A_B".
                    if (GetFacilityNode() != null)
                    {
                        return GetDefinition().GetUniqueName(
                            GetFacilityNode().InstanceName.Replace('@', '_'),
                            false);
                    }
                    return GetDefinition().GetUniqueName("ExternalNode");
                }
            }

            public object ObjectReferenced { get => owner.referencedNode; }

            public object RemoveObjectForProperty(string y)
            {
                // Matches by case-insensitive name; DetachNode's result is handed back so
                // RestoreObjectForProperty can reattach it.
                ExternalNodeElement aa = GetDefinition().transferPointsList().FirstOrDefault(nm => StringExtensions.IsSameIgnoreCaseAlt(nm.InstanceName, y));
                if (aa != null)
                {
                    return GetDefinition().DetachNode(aa, true);
                }
                return null;
            }

            public string RestoreObjectForProperty(string initialName, object y)
            {
                if (y != null)
                {
                    // Anything other than a RemovalToken becomes null through the cast before
                    // reattaching.
                    ExternalNodeElement z = GetDefinition().ReattachNode(y as ObjectDefinition.RemovalToken);
                    if (z != null)
                    {
                        return z.InstanceName;
                    }
                }
                return null;
            }

            /// <summary>
            /// Creation is offered only while the property has an owning model.
            /// </summary>
            public bool CanCreate { get => GetDefinition() != null; }
            public ElementDefinition ValidatingDefinition { get => null; }
        }
    }
}
