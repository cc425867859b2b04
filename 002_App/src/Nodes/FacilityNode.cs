/*
 * Models a network node that can stand alone or be embedded in a parent object (ParentObject) as
 * an instance of an external node element (ReferencedObject). When both are set, the node derives
 * its name as "referenced@parent", can't be renamed or named on paste, takes default and
 * always-written property values from the parent definition's initial values for the referenced
 * element, and lets the parent's owner property constrain its location.
 * BindPropertyInstanceReferences caches typed property slots in a fixed order. AddNewRunSpace and
 * RemoveExistingRunSpace keep a TransferNode run space per node in the parent run space's
 * NodeRunSpaces array at RunSpaceIndex. Inbound and outbound links are exposed through lazily
 * built wrappers, and a rotation flag is saved to XML.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ServiceModel;
using System.Xml.Serialization;
using GalteZa;
using GalteZa.Extensions;
using Dorvetec.DorvetecEnums;
using Dorvetec;

namespace Nodes
{
    /// <summary>
    /// The node is embedded when both ParentObject and ReferencedObject are non-null and standalone
    /// otherwise; most overrides below branch on that pair.
    /// </summary>
    internal class FacilityNode : Textures.FixedObjectInstance, INodeObject, IIntelligentObject, IElementObject, IPropertyObject
    {
        /// <summary>
        /// The external node element this instance represents inside its parent;
        /// ChangeReferencedObject swaps it and carries property values across.
        /// </summary>
        public ModelElements.ExternalNodeElement ReferencedObject;
        /// <summary>
        /// The containing object; its definition supplies initial property values and its
        /// InstanceName forms the second half of the composite name.
        /// </summary>
        public Storage.IExportContext2 ParentObject;
        /// <summary>
        /// Typed views into propertyGroup, filled only by BindPropertyInstanceReferences and null
        /// until it has run.
        /// </summary>
        Storage.NumericExpression initialTravelerCapacityProperty;
        Storage.EnumGridProperty entryRankingRuleProperty;
        Storage.NumericExpression entryRankingExpressionProperty;
        Storage.NumericExpression entryExemptionConditionProperty;
        Storage.EnumGridProperty outputFlowControlModeProperty;
        Storage.EnumGridProperty flowSplitAllocationRuleProperty;
        Storage.EnumGridProperty outboundTravelModeProperty;
        Storage.EnumGridProperty outboundLinkPreferenceProperty;
        Storage.EnumGridProperty outboundLinkRuleProperty;
        Storage.OutboundLinkProperty outboundLinkNameProperty;
        Storage.NumericExpression outboundLinkRandomNumberStreamProperty;
        Storage.NumericExpression sequenceExpectedOperationTimeProperty;
        /// <summary>
        /// These lists are read-only references but their contents change; the LinkCollection
        /// wrappers hold the same list objects, so additions show up through OutboundLinks and
        /// InboundLinks.
        /// </summary>
        public readonly List<RouteLink> OutboundLinkList = new List<RouteLink>();
        public readonly List<RouteLink> InboundLinkList = new List<RouteLink>();
        /// <summary>
        /// Built on first access to OutboundLinks or InboundLinks and then reused.
        /// </summary>
        LinkCollection outboundLinkCollection = null;
        LinkCollection inboundLinkCollection = null;

        /// <summary>
        /// Defaults to true; WriteAttributesToXml writes the attribute only when this is false.
        /// </summary>
        bool rotationChangesLocation = true;
        /// <summary>
        /// Returns the rotation flag that SetRotationChangesLocation stores
        /// and that is saved as RotationChangesLocation.
        /// </summary>
        public bool GetRotationChangesLocation()
        {
            return rotationChangesLocation;
        }

        /// <summary>
        /// Stores the flag, then asks Parent to apply a Validation change; with no Parent the value
        /// is only stored.
        /// </summary>
        public void SetRotationChangesLocation(bool value)
        {
            rotationChangesLocation = value;
            Parent?.ApplyChanges(Storage.ObjectDefinition.ChangeFlags.Validation);
        }

        public FacilityNode(NodeObject definition, string name, ElementScope scope) : base(definition, name, scope)
        {
        }

        /// <summary>
        /// Consumes twelve consecutive slots starting after the base class's slots, so this order
        /// must match the property layout exactly. For example, if the base returns 7, slots 7 to
        /// 18 are cast here and 19 is returned for any further subclass.
        /// </summary>
        protected override int BindPropertyInstanceReferences(int i)
        {
            i = base.BindPropertyInstanceReferences(i);
            // Each cast throws InvalidCastException if the slot holds a different property type,
            // which surfaces a layout mismatch immediately.
            this.initialTravelerCapacityProperty = (Storage.NumericExpression)this.propertyGroup[i++];
            this.entryRankingRuleProperty = (Storage.EnumGridProperty)this.propertyGroup[i++];
            this.entryRankingExpressionProperty = (Storage.NumericExpression)this.propertyGroup[i++];
            this.entryExemptionConditionProperty = (Storage.NumericExpression)this.propertyGroup[i++];
            this.outputFlowControlModeProperty = (Storage.EnumGridProperty)this.propertyGroup[i++];
            this.flowSplitAllocationRuleProperty = (Storage.EnumGridProperty)this.propertyGroup[i++];
            this.outboundTravelModeProperty = (Storage.EnumGridProperty)this.propertyGroup[i++];
            this.outboundLinkPreferenceProperty = (Storage.EnumGridProperty)this.propertyGroup[i++];
            this.outboundLinkRuleProperty = (Storage.EnumGridProperty)this.propertyGroup[i++];
            this.outboundLinkNameProperty = (Storage.OutboundLinkProperty)this.propertyGroup[i++];
            this.outboundLinkRandomNumberStreamProperty = (Storage.NumericExpression)this.propertyGroup[i++];
            this.sequenceExpectedOperationTimeProperty = (Storage.NumericExpression)this.propertyGroup[i++];
            return i;
        }

        public Storage.NumericExpression GetInitialTravelerCapacityProperty()
        {
            return this.initialTravelerCapacityProperty;
        }

        public Storage.EnumGridProperty GetEntryRankingRuleProperty()
        {
            return this.entryRankingRuleProperty;
        }

        public Storage.NumericExpression GetEntryRankingExpressionProperty()
        {
            return this.entryRankingExpressionProperty;
        }

        public Storage.NumericExpression GetEntryExemptionConditionProperty()
        {
            return this.entryExemptionConditionProperty;
        }

        public Storage.EnumGridProperty GetOutputFlowControlModeProperty()
        {
            return this.outputFlowControlModeProperty;
        }

        public Storage.EnumGridProperty GetFlowSplitAllocationRuleProperty()
        {
            return this.flowSplitAllocationRuleProperty;
        }

        public Storage.EnumGridProperty GetOutboundTravelModeProperty()
        {
            return this.outboundTravelModeProperty;
        }

        public Storage.EnumGridProperty GetOutboundLinkPreferenceProperty()
        {
            return this.outboundLinkPreferenceProperty;
        }

        public Storage.EnumGridProperty GetOutboundLinkRuleProperty()
        {
            return this.outboundLinkRuleProperty;
        }

        public Storage.OutboundLinkProperty GetOutboundLinkNameProperty()
        {
            return this.outboundLinkNameProperty;
        }

        public Storage.NumericExpression GetOutboundLinkRandomNumberStreamProperty()
        {
            return this.outboundLinkRandomNumberStreamProperty;
        }

        public Storage.NumericExpression GetSequenceExpectedOperationTimeProperty()
        {
            return this.sequenceExpectedOperationTimeProperty;
        }

        /// <summary>
        /// An embedded node lets the parent's owner property constrain the requested location;
        /// standalone nodes, or parents without an owner property, use the base behaviour.
        /// </summary>
        protected override Schedules.LocationData TransformSetFacilityLocation(Schedules.LocationData cw, PropertyGrid.ToggleKind transform)
        {
            if (this.ParentObject != null)
            {
                var transformer = this.ParentObject.GetOwnerProperty();
                if (transformer != null && this.ReferencedObject != null) return transformer.ConstrainNodeLocation(this, cw, this.Location, transform);
            }
            return base.TransformSetFacilityLocation(cw, transform);
        }

        protected override void OnInitializeFacilityLocation(double x, double y, double z, Expressions2.Direction3D rotation)
        {
            // Attached links are refreshed only for a non-zero rotation, and this happens before
            // the base call applies the new location.
            if (rotation != Expressions2.Direction3D.Zero && !rotation.IsZero())
            {
                foreach (RouteLink link in this.OutboundLinkList)
                {
                    link.RefreshLinks();
                }
                foreach (RouteLink link in this.InboundLinkList)
                {
                    link.RefreshLinks();
                }
            }
            base.OnInitializeFacilityLocation(x, y, z, rotation);
        }

        /// <summary>
        /// Returns null for a standalone node. With a referenced name "Input" and parent name
        /// "Server1" the result is "Input@Server1".
        /// </summary>
        string BuildInstanceName(string parentName)
        {
            if (this.ReferencedObject != null)
            {
                return this.ReferencedObject.InstanceName + "@" + parentName;
            }
            return null;
        }

        /// <summary>
        /// The getter ignores the stored base name whenever the node is embedded, so a value
        /// assigned through the setter is only visible after the node becomes standalone.
        /// </summary>
        public override string InstanceName
        {
            get
            {
                return (this.ParentObject != null) && (this.ReferencedObject != null) ? this.BuildInstanceName(this.ParentObject.InstanceName) : base.InstanceName;
            }
            set
            {
                base.InstanceName = value;
            }
        }

        /// <summary>
        /// Returns true if '@' appears anywhere, including at the first position, and false for
        /// null.
        /// </summary>
        public static bool HasInstanceSeparator(string name)
        {
            if (name == null) return false;
            int i = name.IndexOf("@");
            return i >= 0;
        }

        /// <summary>
        /// Splits on every '@', so "A@B@C" yields three parts; a name with no '@' yields a
        /// one-element array and null yields null.
        /// </summary>
        public static string[] SplitInstanceName(string name)
        {
            return name?.Split(new char[] { '@' });
        }

        public static String JoinInstanceName(string referencedName, string parentName)
        {
            return referencedName + "@" + parentName;
        }

        /// <summary>
        /// Only standalone nodes may be renamed; embedded names follow their parent.
        /// </summary>
        public override bool CanChangeName => this.ParentObject == null;

        /// <summary>
        /// Always raises the name-change notification, but re-registers the node with Parent under
        /// the new composite name only when Parent, ParentObject and ReferencedObject are all set.
        /// </summary>
        public void RenameInstance(string parentName)
        {
            this.RaisePropertyChanged(LogExpressions.ModelElement.InstanceNameKey);
            if (this.Parent != null && this.ParentObject != null && this.ReferencedObject != null) this.Parent.AddElementObject(this, this.BuildInstanceName(parentName));
        }

        protected override bool ShowSizeProperty => false;

        protected override bool ShowSizeListIndex => false;

        /// <summary>
        /// Depends on NodeRunSpaces being ordered so that each node's RunSpaceIndex points at its
        /// own run space.
        /// </summary>
        protected override LogExpressions.ElementRunSpace GetRunSpaceOutOfParent(Storage.ObjectRunSpace parentRunSpace)
        {
            return parentRunSpace.NodeRunSpaces[this.RunSpaceIndex];
        }

        /// <summary>
        /// Clears this node's run space and rebuilds the parent's array without it. With three
        /// entries, length is 2, the loop visits indexes 0 to 2 and copies the two other entries
        /// into a new array of size 2; with a single entry the array becomes null.
        /// </summary>
        public override void RemoveExistingRunSpace(Storage.ObjectRunSpace parentRunSpace)
        {
            TransferNode runSpace;
            // The as-cast yields null if the run space found is not a TransferNode.
            runSpace = this.FindRunSpace(parentRunSpace) as TransferNode;
            runSpace.Clear(Localization.DisplayMode.Mode1);
            runSpace.GetRoutingInCount();
            int length;
            length = parentRunSpace.NodeRunSpaces.Length - 1;
            if (length > 0)
            {
                LogExpressions.ElementRunSpace oldBufferNodeRunSpace;
                List<LogExpressions.ElementRunSpace> copy;
                copy = new List<LogExpressions.ElementRunSpace>(length);
                int i;
                for (i = 0; i <= length; i++)
                {
                    oldBufferNodeRunSpace = parentRunSpace.NodeRunSpaces[i];
                    if (oldBufferNodeRunSpace != runSpace)
                    {
                        copy.Add(oldBufferNodeRunSpace);
                    }
                }
                // The array is replaced rather than compacted in place, so references other code
                // holds to the old array still see all the entries.
                parentRunSpace.NodeRunSpaces = new TransferNode[length];
                copy.CopyTo(parentRunSpace.NodeRunSpaces);
            }
            else
            {
                parentRunSpace.NodeRunSpaces = null;
            }
        }

        /// <summary>
        /// Creates the run space first and then places it at RunSpaceIndex, or starts a one-element
        /// array when the parent has none yet. Initialize runs only after the run space is
        /// reachable from the array.
        /// </summary>
        public override void AddNewRunSpace(Storage.ObjectRunSpace parentRunSpace)
        {
            TransferNode runSpace;
            runSpace = (TransferNode)this.CreateElementRunSpace(parentRunSpace, parentRunSpace.GetRunContext());
            if (parentRunSpace.NodeRunSpaces != null)
            {
                parentRunSpace.NodeRunSpaces = LogExpressions.ModelElement.Insert<TransferNode>(parentRunSpace.NodeRunSpaces, runSpace, this.RunSpaceIndex);
            }
            else
            {
                parentRunSpace.NodeRunSpaces = new TransferNode[1];
                parentRunSpace.NodeRunSpaces[0] = runSpace;
            }
            runSpace.Initialize(true, true);
        }

        /// <summary>
        /// Reads the fifth entry of States and casts it, so the state layout must keep this queue
        /// at index 4 or the cast throws.
        /// </summary>
        public Definitions.QueueStateInstance<Bindings.TransporterPickupRequest> GetOutputCollection()
        {
            return (Definitions.QueueStateInstance<Bindings.TransporterPickupRequest>)this.States[4];
        }

        public override LogExpressions.ElementRunSpace CreateElementRunSpace(Storage.ObjectRunSpace parent, App.Experiments.ModelRun modelRun)
        {
            return new TransferNode(parent, modelRun, this);
        }

        /// <summary>
        /// Lazy iterator that yields inbound links first, then outbound links; changing either list
        /// while iterating invalidates the enumeration.
        /// </summary>
        public IEnumerable<RouteLink> EnumerateLinks()
        {
            if (this.InboundLinkList != null) foreach (RouteLink link in this.InboundLinkList) yield return link;
            if (this.OutboundLinkList != null) foreach (RouteLink link in this.OutboundLinkList) yield return link;
        }

        public int CountAllLinks()
        {
            return this.InboundLinkList.Count + this.OutboundLinkList.Count;
        }

        /// <summary>
        /// For an embedded node, the parent definition's initial values for the referenced element
        /// take precedence. A missing row collection or a null value for this property name falls
        /// back to the base default.
        /// </summary>
        public override string GetDefaultValueOverrideFor(Properties2.PropertyInstance property)
        {
            if (this.ReferencedObject != null && this.ParentObject != null)
            {
                Properties2.PropertyRowCollection settings = (this.ParentObject.definition as Storage.ObjectDefinition).GetInitialPropertyValues(this.ReferencedObject, false);
                if (settings != null)
                {
                    string value = settings.GetValueByName(property.Name);
                    if (value != null) return value;
                }
            }

            return base.GetDefaultValueOverrideFor(property);
        }

        /// <summary>
        /// Embedded nodes keep their derived composite name when pasted.
        /// </summary>
        protected override bool SetInstanceNameOnPaste => this.ParentObject == null;

        /// <summary>
        /// Read-only ILinkObjects view over a RouteLink list, shared with the owning node rather
        /// than copied.
        /// </summary>
        class LinkCollection : GalteZa.ILinkObjects
        {

            List<RouteLink> links;

            internal LinkCollection(List<RouteLink> list)
            {
                this.links = list;
            }

            /// <summary>
            /// Rejects null and empty names with exceptions, then returns the first link whose name
            /// matches under IsSameIgnoreCaseAlt, or null when none matches, since List.Find
            /// returns the default value.
            /// </summary>
            public ILinkObject this[string name]
            {
                get
                {
                    if (name == null) throw new ArgumentNullException("name");
                    if (name.Length == 0) throw new ArgumentException(Xml.NameValidator.EmptyNameMessage, "name");
                    return this.links.Find(tmp => ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(tmp.Name, name));
                }
            }

            public int Count => this.links.Count;

            /// <summary>
            /// Out-of-range indexes throw ArgumentOutOfRangeException from the list.
            /// </summary>
            public ILinkObject this[int index] => this.links[index];

            /// <summary>
            /// Exposes each RouteLink as ILinkObject through a casting wrapper, without building a
            /// new list.
            /// </summary>
            public IEnumerator<ILinkObject> GetEnumerator()
            {
                return new Expressions2.CastingEnumerator<RouteLink, ILinkObject>(this.links);
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return new Expressions2.CastingEnumerator<RouteLink, ILinkObject>(this.links);
            }
        }

        /// <summary>
        /// Returns the same wrapper instance on every call.
        /// </summary>
        public ILinkObjects OutboundLinks
        {
            get
            {
                if (this.outboundLinkCollection == null) this.outboundLinkCollection = new LinkCollection(this.OutboundLinkList);
                return this.outboundLinkCollection;
            }
        }

        public ILinkObjects InboundLinks
        {
            get
            {
                if (this.inboundLinkCollection == null) this.inboundLinkCollection = new LinkCollection(this.InboundLinkList);
                return this.inboundLinkCollection;
            }
        }

        /// <summary>
        /// Null when the node is standalone or the parent is not a FixedObjectInstance.
        /// </summary>
        public IFixedObject Fixed => (this.ParentObject as Textures.FixedObjectInstance)?.GetFixedObject();

        /// <summary>
        /// Does nothing if the same element is passed. Otherwise it decides whether the node's
        /// definition must change, copies property values from the old element to the new one,
        /// stores the new reference and notifies Parent. Preconditions: the node must already
        /// reference an element, and Parent must be set when either element has no NodeReference.
        /// </summary>
        internal void ChangeReferencedObject(ModelElements.ExternalNodeElement connectorDefinition)
        {
            ModelElements.ExternalNodeElement old;
            old = this.ReferencedObject;
            if (old != connectorDefinition)
            {
                NodeObject oldConnectorRunSpaceExchangePolicy;
                NodeObject connectorConnectorRunSpaceExchangePolicy;
                bool changeBetweenBlocking;
                changeBetweenBlocking = false;
                oldConnectorRunSpaceExchangePolicy = old.NodeReference;
                connectorConnectorRunSpaceExchangePolicy = connectorDefinition.NodeReference;
                // When neither element carries a NodeReference, the flag is set and the current
                // definition is left unchanged.
                if (oldConnectorRunSpaceExchangePolicy == null
                    && connectorConnectorRunSpaceExchangePolicy == null)
                {
                    changeBetweenBlocking = true;
                }
                else
                {
                    // A missing NodeReference is replaced by a default NodeObject from the
                    // parent's context, so the two sides can still be compared with
                    // HasSameDefinition.
                    if (oldConnectorRunSpaceExchangePolicy == null)
                    {
                        oldConnectorRunSpaceExchangePolicy = NodeObject.CreateFromContext(this.Parent.Context);
                    }
                    if (connectorConnectorRunSpaceExchangePolicy == null)
                    {
                        connectorConnectorRunSpaceExchangePolicy = NodeObject.CreateFromContext(this.Parent.Context);
                    }
                    changeBetweenBlocking = oldConnectorRunSpaceExchangePolicy.HasSameDefinition(connectorConnectorRunSpaceExchangePolicy);
                }
                // The definition is switched only when the two NodeObjects differ, and the query
                // helper is then told to repoint from the old one to the new one.
                if (!changeBetweenBlocking)
                {
                    this.ChangeDefinition(connectorConnectorRunSpaceExchangePolicy);
                    if (this.Parent != null && this.Parent.GetQueryHelper() != null)
                    {
                        this.Parent.GetQueryHelper().UpdateReference(oldConnectorRunSpaceExchangePolicy, connectorConnectorRunSpaceExchangePolicy);
                    }
                }
                // Runs even when the definition was not changed, so property values always follow
                // the new element.
                connectorDefinition.CopyPropertyValues(this, old);
                this.ReferencedObject = connectorDefinition;
                if (this.Parent != null) this.Parent.NotifyElementChanged(this);
            }
        }

        /// <summary>
        /// For an embedded node, any property named in the parent's initial values is always
        /// written, even if it equals the default, so loading restores it over that override.
        /// </summary>
        public override bool ShouldAlwaysWriteOutPropertyValue(Properties2.PropertyInstance property)
        {
            if (this.ParentObject != null && this.ReferencedObject != null)
            {
                Properties2.PropertyRowCollection settings = (this.ParentObject.definition as Storage.ObjectDefinition).GetInitialPropertyValues(this.ReferencedObject, false);
                if (settings != null && settings.ContainsName(property.Name)) return true;
            }
            return base.ShouldAlwaysWriteOutPropertyValue(property);
        }

        public override AutoCompleteChoiceType AutoCompleteChoiceType => AutoCompleteChoiceType.NodeInstance;

        public override Expressions2.ValueKind AutoCompleteChoiceIconIndex => Expressions2.ValueKind.Value8;

        public override void LoadOldDefaultValuesForLoadFrom(Xml.XmlReadContext ss)
        {
            // Files with a version below 83 get FirstAvailable as the split allocation rule before
            // the base loader applies the remaining older defaults.
            if ( ss.GetFileVersion() < 83 )
            {
                GetFlowSplitAllocationRuleProperty().RawValue = NodeSplitAllocationRule.FirstAvailable.ToString();
            }
            base.LoadOldDefaultValuesForLoadFrom(ss);
        }

        protected override void WriteAttributesToXml(System.Xml.XmlWriter writer, Xml.ItemsDocumentWriter document)
        {
            base.WriteAttributesToXml(writer, document);
            // The attribute is written only for the non-default false value; an absent attribute
            // is read back as the in-memory default of true.
            if ( !GetRotationChangesLocation() )
                Xml.XmlFormatter.WriteBoolAttribute(writer, "RotationChangesLocation", GetRotationChangesLocation());
        }

        protected override void ReadAttributesFromXml(System.Xml.XmlReader reader, Xml.XmlReadContext document, Dictionary<string, string> possiblyChangedIdentifiers)
        {
            base.ReadAttributesFromXml(reader, document, possiblyChangedIdentifiers);
            // Files with a version below 229 always load with the flag off; newer files pass the
            // attribute through SetRotationChangesLocation, which also triggers Parent validation.
            if ( document.GetFileVersion() < 229 )
            {
                this.SetRotationChangesLocation(false);
            }
            else
            {
                Xml.XmlFormatter.ReadBoolAttribute(reader, "RotationChangesLocation", this.SetRotationChangesLocation);
            }
        }
    }
}
