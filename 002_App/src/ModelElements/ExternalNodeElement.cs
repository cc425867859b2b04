/*
 * Represents one external node placed in an object definition. It takes five properties by fixed
 * position from the group its factory defines: node class, input logic type, referenced node,
 * station and container. It also keeps a location, a rotation flag, an ID and a lazily built set
 * of initial property values. Setters write the property's Expression and raise a change notice,
 * while location, rotation, name and node-class changes go to the parent so it can move, relayout,
 * rename or rebind dependent nodes. WriteElementXml and ReadXml round-trip the element as an
 * ExternalNode XML element, and LoadFromXml creates the instance through the parent object before
 * reading into it.
 */
using System;
using System.Linq;
using System.Xml;

using AllocationModel;
using Bindings;
using ComponentExtensions;
using Definitions;
using Localization;
using LogExpressions;
using Nodes;
using Properties2;
using PropertyGrid;
using Schedules;
using Dorvetec.DorvetecEnums;
using Storage;
using Tables;
using Xml;

namespace ModelElements
{
    #region ExternalNodeElement Class

    /// <summary>
    /// Instance Class for the ExternalNode element.  Each external node placed into
    /// an object has its own instance to keep track of element and property values.
    /// </summary>
    internal class ExternalNodeElement : ObjectInstance, GalteZa.IExternalNode
    {
        /// <summary>
        /// Set to -1 by the constructor; no member of this class reads it.
        /// </summary>
        public int SortOrder;
        private NodeClassProperty _nodeClass;
        private EnumGridProperty _inputLogicType;
        private NodeReferenceProperty _referencedNode;
        private ElementPropertyInstance _referencedStation;
        private ElementPropertyInstance _container;
        /// <summary>
        /// Built on the first call to GetInitialValues and kept from then on.
        /// </summary>
        private PropertyRowCollection _initialValues;
        /// <summary>
        /// Starts as a new GUID string. ReadXml replaces it with the instance name and then with
        /// any stored ID attribute, ResetId sets it to the instance name, and GetStoredValue sets
        /// it directly.
        /// </summary>
        private string _uniqueNodeID;

        // string constant
        public const string XmlElementName = "ExternalNode";
        /// <summary>
        /// Element names for the initial value rows, used the same way when writing and reading so
        /// the two stay in step.
        /// </summary>
        public const string XmlInitialValuesName = "InitialValues";
        public const string XmlInitialValueName = "InitialValue";

        /// <summary>
        /// Written to XML only when false, so a missing attribute in a file of version 229 or later
        /// leaves it true.
        /// </summary>
        private bool _rotationChangesLocation = true;
        /// <summary>
        /// Origin is the default and is left out of the XML.
        /// </summary>
        private LocationData _location = LocationData.Origin;

        #region Construction

        public ExternalNodeElement(ExternalNodeFactory definition, string name) : base(definition, name)
        {
            SortOrder = -1;
            // These casts depend on ExternalNodeFactory adding its five definitions in exactly
            // this order; reordering them there makes these casts fail at construction.
            _nodeClass = (NodeClassProperty)propertyGroup[0];
            _inputLogicType = (EnumGridProperty)propertyGroup[1];
            _referencedNode = (NodeReferenceProperty)propertyGroup[2];
            _referencedStation = (ElementPropertyInstance)propertyGroup[3];
            _container = (ElementPropertyInstance)propertyGroup[4];
            _uniqueNodeID = System.Guid.NewGuid().ToString(); // Generate a unique ID for this node
        }
        #endregion Construction

        #region Property Accessors

        public NodeClassProperty GetNodeClassProperty()
        {
            return _nodeClass;
        }

        public EnumGridProperty GetInputLogicTypeProperty()
        {
            return _inputLogicType;
        }

        public NodeReferenceProperty GetNodeProperty()
        {
            return _referencedNode;
        }

        public ElementPropertyInstance GetStationProperty()
        {
            return _referencedStation;
        }

        public ElementPropertyInstance GetContainerProperty()
        {
            return _container;
        }

        public bool GetRotationChangesLocation()
        {
            return _rotationChangesLocation;
        }

        public void SetRotationChangesLocation(bool value)
        {
            _rotationChangesLocation = value;
            // With no parent only the field changes; otherwise the parent is told with the Layout
            // change flag.
            Parent?.ApplyChanges(Storage.ObjectDefinition.ChangeFlags.Layout);
        }

        #endregion Property Accessors

        #region Element Overrides

        public LocationData GetLocation()
        {
            return _location;
        }

        public void SetLocation(LocationData value)
        {
            // Setting an equal location does nothing, so the parent is not asked to move the node.
            if (_location != value)
            {
                LocationData oldValue = _location;
                _location = value;
                if (Parent != null)
                {
                    // The field is updated first and the old location passed along, so the parent
                    // sees both the new and previous positions.
                    Parent.MoveNode(this, oldValue);
                }
            }
        }

        /// <summary>
        /// Adds editable name and description rows under the edit group, lets the base class add
        /// its rows, then adds a read-only button row that shows the initial value rows as a count.
        /// </summary>
        public override TreeItemList GetGridPropertyItemList(TreeItemList parent, Bindings.ObjectDefinition parentModel)
        {
            TreeItem editGroup = parent.FindOrAdd(ResourceStrings.EditGroupPropertyName());
            TreeItem propertiesGroup = parent.FindOrAdd(ResourceStrings.PropertiesGroupName());
            editGroup.SetVisible(true);

            parent.Add(new TreeItem(ResourceStrings.InstanceNamePropertyName(), editGroup, this.InstanceName, null, Dorvetec.PropertyGridFeel.none,
                       ResourceStrings.InstanceNamePropertyDescription(), new DelegatedProperty<string>(delegate() { return this.InstanceName; },
                                                             delegate(string val) { this.InstanceName = val; },
                                                             delegate(string val, ref string error) { return this.ValidateName(val, false, ref error); },
                                                             null, null, null, null, null, null)));

            parent.Add(new TreeItem(ResourceStrings.InstanceDescriptionPropertyName(), editGroup, this.Description, this.Description, Dorvetec.PropertyGridFeel.multilineedit,
                       ResourceStrings.InstanceDescriptionPropertyDescription(), new DelegatedProperty<string>(delegate() { return this.Description; },
                                                             delegate(string val) { this.Description = val; },
                                                             null, null, null, null, null, null, null)));

            base.GetGridPropertyItemList(parent, parentModel);

            Storage.ObjectDefinition model = (object)parentModel as Storage.ObjectDefinition;
            // Uses the rows the model keeps for this instance; when parentModel is not a
            // Storage.ObjectDefinition, or the model returns null, it falls back to this
            // instance's own cached rows.
            PropertyRowCollection rows = model?.GetInitialPropertyValues(this, true) ?? GetInitialValues();

            // The setter ignores input, while the delegate returning rows gives the grid the
            // collection itself; the text shown is the row count, such as "3 Rows".
            TreeItem initialValuesProp = new TreeItem(ResourceStrings.ExternalNodeInitialPropertyValuesName(), propertiesGroup, this.RowsToString(rows), this.RowsToString(rows), Dorvetec.PropertyGridFeel.button,
               ResourceStrings.ExternalNodeInitialPropertyValuesDescription(), new DelegatedProperty<string>(delegate() { return this.RowsToString(rows); },
                                                             delegate(string val) { },
                                                             null, null, null, null, null,
                                                             delegate() { return rows; },
                                                             null));
            initialValuesProp.SetReadOnly(true);
            parent.Add(initialValuesProp);

            return parent;
        }

        public PropertyRowCollection GetInitialValues()
        {
            // Built once from whatever Parent is at that moment and cached; a later parent change
            // does not rebuild it.
            if (_initialValues == null)
            {
                _initialValues = CreateInitialValues(Parent);
            }
            return _initialValues;
        }

        public PropertyRowCollection CreateInitialValues(Storage.ObjectDefinition model)
        {
            // The delegate chooses the property group the rows describe: the node class's root
            // group, or the context's base NodeObject root group when no class is set. It reads
            // NodeReference each time it runs, not when the collection is created.
            return new PropertyRowCollection(model, false, delegate()
            {
                if (this.NodeReference == null)
                {
                    return NodeObject.GetOrCreate(model.Context).GetRootPropertyGroup();
                }
                return this.NodeReference.GetRootPropertyGroup();
            }, null);
        }

        private string RowsToString(PropertyRowCollection rows)
        {
            // Three rows give "3 Rows"; a null collection gives "0 Rows".
            return string.Format("{0} Rows", rows != null ? rows.Count : 0);
        }

        public override void PropertyUpdating(PropertyInstance ipv)
        {
            base.PropertyUpdating(ipv);
        }

        public override object PropertyUpdated(PropertyInstance updatedProperty, bool canceled, object userData)
        {
            object handlerResult = null;
            // A change of node class moves internal locations onto the connectors first, then
            // replaces the instances' facility nodes with nodes of the new class. The states saved
            // by that replacement (for undo) take priority over the base result.
            if ((object)updatedProperty == GetNodeClassProperty())
            {
                if (Parent != null)
                {
                    Parent.PropagateInternalLocationsToConnectors(this);
                    handlerResult = Parent.BindLinkInstances(this, GetNodeClassProperty().GetValue(), userData);
                }
            }

            // The base handler runs for every property, canceled or not.
            object result = base.PropertyUpdated(updatedProperty, canceled, userData);
            if (handlerResult == null)
            {
                // For example, when BindLinkInstances returns saved states, those are returned and
                // the base result is dropped; only a null handler result lets the base result
                // through.
                handlerResult = result;
            }
            return handlerResult;
        }

        public override string InstanceName
        {
            get { return base.InstanceName; }
            set
            {
                // The old name is captured before the base setter runs, so the parent can still
                // find instances under their previous name.
                string oldValue = this.InstanceName;
                base.InstanceName = value;

                if (Parent != null)
                {
                    Parent.RenameInstances(this, oldValue);
                }
                // Raised whether or not there is a parent.
                RaisePropertyChanged(ResourceStrings.InstanceNamePropertyName());
            }
        }

        /// <summary>
        /// NodeReference - Which node class to use for the node.
        /// </summary>
        public NodeObject NodeReference
        {
            get
            {
                return GetNodeClassProperty().GetValue();
            }
            set
            {
                // Stores the class's Name as the expression; a null value throws here before any
                // notice is raised.
                GetNodeClassProperty().Expression = value.Name;
                RaisePropertyChanged(GetNodeClassProperty().Name);
            }
        }

        /// <summary>
        /// InputLogicType - Logic at the node for input from connectors and incoming transfer logic. 
        /// (See NodeInputLogicType enumeration.)
        /// </summary>
        public NodeInputLogicType GetInputLogicType()
        {
            // The property's stored enumValue is cast straight to the enum.
            return (NodeInputLogicType)GetInputLogicTypeProperty().enumValue;
        }

        public void SetInputLogicType(NodeInputLogicType value)
        {
            // Stored as the enum member's name, the same form the factory uses for the default.
            GetInputLogicTypeProperty().Expression = value.ToString();
            RaisePropertyChanged(GetInputLogicTypeProperty().Name);
        }

        /// <summary>
        /// Node - The node to reference.
        /// </summary>
        public FacilityNode GetNode()
        {
            return GetNodeProperty().GetReferencedNode();
        }

        public void SetNode(FacilityNode value)
        {
            // The node is stored by its instance name; a null value throws.
            GetNodeProperty().Expression = value.InstanceName;
            RaisePropertyChanged(GetNodeProperty().Name);
        }

        /// <summary>
        /// Station - The station referenced by the node.
        /// </summary>
        public StationElement GetStation()
        {
            return (StationElement)GetStationProperty().GetValue();
        }

        public void SetStation(StationElement value)
        {
            // The station is stored by its instance name; a null value throws.
            GetStationProperty().Expression = value.InstanceName;
            RaisePropertyChanged(GetStationProperty().Name);
        }

        /// <summary>
        /// Container - The container referenced by the node.
        /// </summary>
        public ContainerDefinition GetContainer()
        {
            return (ContainerDefinition)GetContainerProperty().GetValue();
        }

        public void SetContainer(ContainerDefinition value)
        {
            // The container is stored by its instance name; a null value throws.
            GetContainerProperty().Expression = value.InstanceName;
            RaisePropertyChanged(GetContainerProperty().Name);
        }

        #endregion Element Overrides

        #region IExternalNode Members

        public string Name
        {
            get { return InstanceName; }
            // Goes through InstanceName, so renames made through the interface also reach
            // Parent.RenameInstances.
            set { InstanceName = value; }
        }

        public GalteZa.IElementReferenceInitialValuesCollection GetInitialPropertyValues(GalteZa.IModel model)
        {
            Storage.ObjectDefinition proj = model as Storage.ObjectDefinition;
            // Returns null when the model is not a Storage.ObjectDefinition; unlike the grid code,
            // there is no fallback to the instance's own rows.
            return proj != null ? proj.GetInitialPropertyValues(this, true) : null;
        }
        #endregion IExternalNode Members

        #region Class Helper Functions

        public string GetId()
        {
            return _uniqueNodeID;
        }

        public void ResetId()
        {
            // Gives the same value ReadXml uses when a file carries no ID attribute.
            _uniqueNodeID = this.InstanceName;
        }

        public void GetStoredValue(string theID)
        {
            _uniqueNodeID = theID;
        }

        /// <summary>
        /// Writes this element to the passed in XmlWriter.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="documentWriter"></param>
        public void WriteElementXml(XmlWriter writer, ItemsDocumentWriter documentWriter)
        {
            // Attributes are written as Name, optional Description, optional Location, ID and
            // optional RotationChangesLocation, followed by child elements for the properties and
            // the initial values.
            writer.WriteStartElement(XmlElementName);
            XmlFormatter.WriteAttribute(writer, "Name", InstanceName);

            if (!string.IsNullOrEmpty(Description))
            {
                XmlFormatter.WriteAttribute(writer, "Description", Description);
            }

            if (GetLocation() != LocationData.Origin)
            {
                XmlFormatter.WriteAttribute(writer, "Location", GetLocation().FormatInvariant());
            }

            XmlFormatter.WriteAttribute(writer, "ID", GetId());

            if (!GetRotationChangesLocation())
            {
                XmlFormatter.WriteBoolAttribute(writer, "RotationChangesLocation", GetRotationChangesLocation());
            }

            // write out all the properties for this node
            propertyGroup.WriteXml(writer, documentWriter);
            // GetInitialValues builds the rows if they do not exist yet, so writing creates them
            // as a side effect.
            if (GetInitialValues() != null)
            {
                GetInitialValues().WriteXml(writer, XmlInitialValuesName, XmlInitialValueName);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads element info from the passed in reader.
        /// </summary>
        public void ReadXml(XmlReader reader, XmlReadContext context, LoadMode loadMode)
        {
            // The first delegate reads the element's attributes; the second is given each child
            // element and returns true when it consumed it.
            XmlFormatter.ReadSimpleElement(reader, XmlElementName, delegate(XmlReader attributeReader)
            {
                string name = attributeReader.GetAttribute("Name");
                // The name changes only when it differs ignoring case; in UniqueNames mode with a
                // parent, the parent supplies a name in place of the stored one.
                if (!string.IsNullOrEmpty(name) && !StringExtensions.IsSameIgnoreCaseAlt(this.InstanceName, name))
                {
                    if (this.Parent != null && loadMode == LoadMode.UniqueNames)
                    {
                        this.InstanceName = this.Parent.GetUniqueName(name, false);
                    }
                    else
                    {
                        this.InstanceName = name;
                    }
                }

                string description = attributeReader.GetAttribute("Description");
                if (!string.IsNullOrEmpty(description))
                {
                    this.Description = description;
                }

                string location = attributeReader.GetAttribute("Location");
                if (!string.IsNullOrEmpty(location))
                {
                    LocationData pivot = LocationData.Origin;
                    // A location that fails to parse leaves the current location unchanged.
                    if (LocationData.TryParse(location, out pivot))
                    {
                        this.SetLocation(pivot);
                    }
                }

                // Set after any rename above, so the default is the final instance name.
                _uniqueNodeID = this.InstanceName; //  default to this

                XmlFormatter.ReadBoolAttribute(attributeReader, "ID", delegate(string s)
                {
                    _uniqueNodeID = s;
                });

                // Files older than version 229 get the rotation flag false and skip the attribute;
                // newer files keep true unless the attribute says otherwise.
                if (context.GetFileVersion() < 229)
                {
                    this.SetRotationChangesLocation(false);
                    return;
                }

                XmlFormatter.ReadBoolAttribute(reader, "RotationChangesLocation", delegate(bool b)
                {
                    this.SetRotationChangesLocation(b);
                });
            }, delegate(XmlReader bodyReader)
            {
                // Properties are tried before initial values; false is returned when neither
                // consumes the child element.
                if (propertyGroup.ReadXml(reader, context))
                {
                    return true;
                }
                if (GetInitialValues() != null && GetInitialValues().ReadXml(reader, XmlInitialValuesName, XmlInitialValueName))
                {
                    return true;
                }
                return false;
            });
        }

        public static ExternalNodeElement CreateFromXml(XmlReader reader, Storage.ObjectDefinition parentObject)
        {
            ExternalNodeElement instance = null;

            // Creates an instance only when the reader is on an ExternalNode element, and then
            // through parentObject.CreateNode; any other element yields null.
            if (reader.Name == XmlElementName)
            {
                instance = parentObject.CreateNode();
                return instance;
            }
            return instance;
        }

        public static ExternalNodeElement LoadFromXml(XmlReader reader, XmlReadContext context, Storage.ObjectDefinition parentObject, LoadMode loadMode)
        {
            // Returns null without reading when the reader is not on an ExternalNode element.
            ExternalNodeElement instance = CreateFromXml(reader, parentObject);
            if (instance != null)
            {
                instance.ReadXml(reader, context, loadMode);
                return instance;
            }
            return null;
        }

        internal void NotifyRemoved()
        {
            Parent.RefreshNodeBindings(this);
        }

        /// <summary>
        /// Copies the initial property values of this node onto the passed in node wherever
        /// the node still holds the value that the source external node would have given it.
        /// </summary>
        internal void CopyPropertyValues(FacilityNode node, ExternalNodeElement source)
        {
            // The model is the definition of the object that owns the target node.
            Storage.ObjectDefinition model = (object)node.ParentObject.definition as Storage.ObjectDefinition;
            // New values are this external node's rows in that model, or its own cached rows when
            // there is no model or it returns null.
            PropertyRowCollection newValues = model?.GetInitialPropertyValues(this, false) ?? GetInitialValues();
            PropertyRowCollection oldValues;
            if (model == null)
            {
                oldValues = null;
            }
            else
            {
                // Old values are the source's rows in the same model, falling back to the source's
                // cached rows.
                oldValues = model.GetInitialPropertyValues(source, false);
            }
            if (oldValues == null)
            {
                oldValues = source.GetInitialValues();
            }
            CopyPropertyValues(node, newValues, oldValues);
        }

        private void CopyPropertyValues(FacilityNode node, PropertyRowCollection newValues, PropertyRowCollection oldValues)
        {
            // Rows with blank names are skipped; a name is either "Property" or "Group.Property".
            foreach (PropertyRow row in newValues.GetRowsView().Where(r => !string.IsNullOrWhiteSpace(r.GetName())))
            {
                PropertyInstance property = null;
                ContextFlags flags = null;
                string[] nameParts = row.GetName().Split('.');
                if (nameParts.Length == 1)
                {
                    // Single-part names match a property of the node case-insensitively, and the
                    // group's accessor supplies the flags for defaults.
                    property = node.propertyGroup.Find(p => StringExtensions.IsSameIgnoreCaseAlt(p.Name, nameParts[0]), FactoryFlag.Flag0);
                    if (property != null)
                    {
                        flags = node.propertyGroup.Accessor;
                    }
                }
                else if (nameParts.Length == 2)
                {
                    // Two-part names reach only the first row of a repeat group; groups with no
                    // rows, properties that are not repeat groups, and names with three or more
                    // parts are skipped.
                    RepeatGroup group = (object)node.propertyGroup.Find(p => StringExtensions.IsSameIgnoreCaseAlt(p.Name, nameParts[0]), FactoryFlag.Flag0) as RepeatGroup;
                    if (group != null && group.Rows.Count > 0)
                    {
                        TableRow firstRow = group.Rows[0];
                        property = firstRow.Find(p => StringExtensions.IsSameIgnoreCaseAlt(p.Name, nameParts[1]), FactoryFlag.Flag0);
                        if (property != null)
                        {
                            flags = firstRow.Accessor;
                        }
                    }
                }

                if (property != null)
                {
                    string oldValue;
                    // The old value is the source's row with the same name, normalized by the
                    // target property; with no such row it is the definition's default for these
                    // flags.
                    PropertyRow oldRow = oldValues.GetRowsView().FirstOrDefault(r => StringExtensions.IsSameIgnoreCaseAlt(r.GetName(), row.GetName()));
                    if (oldRow != null)
                    {
                        oldValue = property.NormalizeValue(oldRow.CellValue);
                    }
                    else
                    {
                        oldValue = property.GetDefinition().GetDefaultString(flags);
                    }
                    // Overwrites only values the node has not changed: with old "5", node "5" and
                    // new "7" the node becomes "7", but a node holding "6" keeps "6". The match
                    // ignores case.
                    if (StringExtensions.IsSameIgnoreCaseAlt(property.Expression, oldValue))
                    {
                        property.Expression = property.NormalizeValue(row.CellValue);
                    }
                }
            }
        }

        /// <summary>
        /// For files older than version 80, five legacy names map straight onto this element's
        /// fields; every other name, and newer files, go to the base lookup.
        /// </summary>
        public override PropertyInstance GetPropertyForLoad(string name, XmlReadContext context)
        {
            // property names used by older file versions
            if (context.GetFileVersion() < 80)
            {
                if (StringExtensions.IsSameIgnoreCaseAlt(name, "NodeClass"))
                {
                    return GetNodeClassProperty();
                }
                if (StringExtensions.IsSameIgnoreCaseAlt(name, "InputLogicType"))
                {
                    return GetInputLogicTypeProperty();
                }
                if (StringExtensions.IsSameIgnoreCaseAlt(name, "Station"))
                {
                    return GetStationProperty();
                }
                if (StringExtensions.IsSameIgnoreCaseAlt(name, "Node"))
                {
                    return GetNodeProperty();
                }
                if (StringExtensions.IsSameIgnoreCaseAlt(name, "Container"))
                {
                    return GetContainerProperty();
                }
            }
            return base.GetPropertyForLoad(name, context);
        }
        #endregion Class Helper Functions

        /// <summary>
        /// UniqueNames makes ReadXml ask the parent for a name in place of the stored one; Default
        /// takes the stored name as it is.
        /// </summary>
        public enum LoadMode : int
        {
            Default = 0,
            UniqueNames = 1,
        }
    }
    #endregion ExternalNodeElement Class
}
