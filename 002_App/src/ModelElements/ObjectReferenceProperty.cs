/*
 * Defines a property definition whose values reference object instances, restricted by a
 * ValidObjectType and optionally by a named object definition or by an object-type property in the
 * same group. When default-value instantiation is one of the two auto-create kinds, the property
 * also carries settings for the created object. These are symbol index, location (Cartesian
 * offsets or latitude/longitude/elevation), yaw, size, link start and end nodes, link vertices and
 * associated node locations. Each numeric or text setting is a ValuePropertyBase that holds a
 * literal, a reference to another property, or a parse error. NodeReference2 and the nested
 * associated-node types resolve names against the owning group. Grid items, XML reading and
 * writing, and the Refresh and UpdateFor* overrides all re-run that name resolution, and
 * geographic values pass through the run setup's projection to and from world positions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using AllocationModel;
using App.Experiments;
using Bindings;
using ComponentExtensions;
using Constraints;
using DataTable2;
using Expressions2;
using Localization;
using LogExpressions;
using Nodes;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Resources2;
using Schedules;
using Storage;
using Textures;
using Xml;
using ValidObjectType = Dorvetec.DorvetecEnums.ValidObjectType;
using BoundTable = Tables.BoundTable;
using ElementDefinition = Hosting.ElementDefinition;

namespace ModelElements;

/// <summary>
/// Property definition serialized under the name "ObjectInstanceProperty". Besides the referenced
/// object type, it owns a fixed set of ValuePropertyBase fields and two NodeReference2 fields, all
/// created in the constructor with this instance as owner. Every one of them is walked by Refresh,
/// by the UpdateForParent* overrides and by the XML reader and writer, so a new setting has to be
/// added to each of those places.
/// </summary>
[Dorvetec.Containers.PropertyDefinitionName("ObjectInstanceProperty")]
internal class ObjectReferenceProperty : PropertyDefinition, GalteZa.IObjectInstanceReferencePropertyDefinition, GalteZa.IPropertyDefinition
{
    /// <summary>
    /// Local aliases for the four instantiation modes. The AutoCreate and AutoCreateAlternate
    /// aliases are the pair that GetReferenceMode and every Shows* predicate test, so both modes
    /// behave the same in this class.
    /// </summary>
    private const GalteZa.DefaultValueInstantiation InstantiationNone = GalteZa.DefaultValueInstantiation.None;
    private const GalteZa.DefaultValueInstantiation InstantiationSpecific = GalteZa.DefaultValueInstantiation.IndependentLocal;
    private const GalteZa.DefaultValueInstantiation InstantiationAutoCreate = GalteZa.DefaultValueInstantiation.WithLinkedStructuralComponent;
    private const GalteZa.DefaultValueInstantiation InstantiationAutoCreateAlternate = GalteZa.DefaultValueInstantiation.LinkToCritical;

    /// <summary>
    /// Requested object category, checked by IsCompatibleWith, IsValidDefinition,
    /// QualifyAsValidReference and ElementReferenceValueTypeCore. Any is the default and is not
    /// written to XML.
    /// </summary>
    private ValidObjectType objectType;
    private bool filterToResources;
    /// <summary>
    /// Raw object type name as typed or read from XML. It may not resolve to anything yet;
    /// ResolveObjectTypeIfPending retries it once the group is available.
    /// </summary>
    private string objectTypeName;
    /// <summary>
    /// Resolved library definition for objectTypeName. SetObjectTypeReference leaves at most one of
    /// this field and objectTypeProperty set, and a set definition takes precedence in
    /// ObjectTypeName, GetObjectDefinition and ElementReferenceValueType.
    /// </summary>
    private Storage.ObjectDefinition objectDefinition;
    /// <summary>
    /// Set when the object type comes from another ObjectTypePropertyDefinition column, so the
    /// definition can differ per row; GetObjectDefinition then reads it from that row's cell.
    /// </summary>
    private ObjectTypePropertyDefinition objectTypeProperty;
    /// <summary>
    /// Message shown on the grid item and reported to the model under "Object Type"; recomputed by
    /// ValidateObjectType and set provisionally during XML load.
    /// </summary>
    private string objectTypeError;
    private GalteZa.DefaultValueInstantiation defaultValueInstantiation;
    private readonly NumericValueProperty symbolIndex;
    /// <summary>
    /// Chooses which of the two coordinate sets the location uses: offsetX/Y/Z for Cartesian,
    /// latitude/longitude/elevation for Geographic. Starts as Cartesian.
    /// </summary>
    private LocationTypeEnum locationType;
    /// <summary>
    /// Cartesian offset axes. GetInitialObjectOffset returns a Direction3D only when all three hold
    /// literal numbers.
    /// </summary>
    private readonly NumericValueProperty offsetX;
    private readonly NumericValueProperty offsetY;
    private readonly NumericValueProperty offsetZ;
    /// <summary>
    /// Geographic location fields. Latitude and longitude go through the run setup projection into
    /// world X and Z, and elevation is used as world Y.
    /// </summary>
    private readonly NumericValueProperty latitude;
    private readonly NumericValueProperty longitude;
    private readonly NumericValueProperty elevation;
    /// <summary>
    /// Yaw in the units the grid shows with the degree sign; SelectYaw uses whether it is literal.
    /// </summary>
    private readonly NumericValueProperty yaw;
    /// <summary>
    /// Length maps to ResizeInfo.Depth, width to Width and height to Height in every size
    /// conversion here.
    /// </summary>
    private readonly NumericValueProperty length;
    private readonly NumericValueProperty width;
    private readonly NumericValueProperty height;
    /// <summary>
    /// Names of the properties holding the link's start and end nodes; their labels are fixed
    /// strings taken at construction.
    /// </summary>
    private readonly NodeReference2 startingNode;
    private readonly NodeReference2 endingNode;
    /// <summary>
    /// Vertex coordinates are the only owner-level values created with cross-table access. They
    /// usually name numeric columns in a detail table keyed to the owner table, giving one vertex
    /// per related row.
    /// </summary>
    private readonly NumericValueProperty vertexX;
    private readonly NumericValueProperty vertexY;
    private readonly NumericValueProperty vertexZ;
    /// <summary>
    /// Associated node definitions edited through a button-edit grid item and written as a child
    /// XML element.
    /// </summary>
    private readonly AssociatedNodeCollection associatedNodes;
    /// <summary>
    /// Appended after the yaw value in GetLocationSummary.
    /// </summary>
    private const string DegreeSymbol = "°";
    /// <summary>
    /// Raised by NotifyPropertyRemoved; AssociatedNodeCollection subscribes to it to forward its
    /// own Deleted event.
    /// </summary>
    private EventHandler propertyRemoved;

    /// <summary>
    /// Builds all settings with this instance as owner. Label delegates are re-evaluated on each
    /// error report, so the vertex labels follow the current location type. Only the vertex values
    /// are given cross-table access, and none of these fields report errors to an object other than
    /// this property.
    /// </summary>
    public ObjectReferenceProperty(string name, ValidObjectType objectType) : base(name)
    {
        symbolIndex = new NumericValueProperty(this, () => ResourceStrings.ObjectInstancePropertySymbolIndexName(), ValuePropertyBase<NumericProperty, UnitizedNumericProperty, double?, double>.ValuePurpose.SymbolIndex, false, null);
        locationType = LocationTypeEnum.Cartesian;
        offsetX = new NumericValueProperty(this, () => ResourceStrings.LocationXProp(), ValuePropertyBase<NumericProperty, UnitizedNumericProperty, double?, double>.ValuePurpose.Location, false, null);
        offsetY = new NumericValueProperty(this, () => ResourceStrings.LocationYProp(), ValuePropertyBase<NumericProperty, UnitizedNumericProperty, double?, double>.ValuePurpose.Location, false, null);
        offsetZ = new NumericValueProperty(this, () => ResourceStrings.LocationZProp(), ValuePropertyBase<NumericProperty, UnitizedNumericProperty, double?, double>.ValuePurpose.Location, false, null);
        latitude = new NumericValueProperty(this, () => ResourceStrings.LocationLatitudeProp(), ValuePropertyBase<NumericProperty, UnitizedNumericProperty, double?, double>.ValuePurpose.Location, false, null);
        longitude = new NumericValueProperty(this, () => ResourceStrings.LocationLongitudeProp(), ValuePropertyBase<NumericProperty, UnitizedNumericProperty, double?, double>.ValuePurpose.Location, false, null);
        elevation = new NumericValueProperty(this, () => ResourceStrings.LocationElevationProp(), ValuePropertyBase<NumericProperty, UnitizedNumericProperty, double?, double>.ValuePurpose.Location, false, null);
        yaw = new NumericValueProperty(this, () => ResourceStrings.OrientationYawProp(), ValuePropertyBase<NumericProperty, UnitizedNumericProperty, double?, double>.ValuePurpose.Orientation, false, null);
        length = new NumericValueProperty(this, () => ResourceStrings.SizeStateLengthName(), ValuePropertyBase<NumericProperty, UnitizedNumericProperty, double?, double>.ValuePurpose.Size, false, null);
        width = new NumericValueProperty(this, () => ResourceStrings.SizeStateWidthName(), ValuePropertyBase<NumericProperty, UnitizedNumericProperty, double?, double>.ValuePurpose.Size, false, null);
        height = new NumericValueProperty(this, () => ResourceStrings.SizeStateHeightName(), ValuePropertyBase<NumericProperty, UnitizedNumericProperty, double?, double>.ValuePurpose.Size, false, null);
        startingNode = new NodeReference2(this, ResourceStrings.AutoCreateLinkStartingNodeProp());
        endingNode = new NodeReference2(this, ResourceStrings.AutoCreateLinkEndingNodeProp());
        vertexX = new NumericValueProperty(this, GetVertexXLabel, ValuePropertyBase<NumericProperty, UnitizedNumericProperty, double?, double>.ValuePurpose.Vertex, true, null);
        vertexY = new NumericValueProperty(this, GetVertexYLabel, ValuePropertyBase<NumericProperty, UnitizedNumericProperty, double?, double>.ValuePurpose.Vertex, true, null);
        vertexZ = new NumericValueProperty(this, GetVertexZLabel, ValuePropertyBase<NumericProperty, UnitizedNumericProperty, double?, double>.ValuePurpose.Vertex, true, null);
        associatedNodes = new AssociatedNodeCollection(this);
        DefaultString = NullString;
        DataFormat = Dorvetec.DataFormat.List;
        this.objectType = objectType;
    }

    /// <summary>
    /// Chains to the main constructor with ValidObjectType.Any, so any object category is accepted
    /// until SetObjectType or XML changes it.
    /// </summary>
    public ObjectReferenceProperty(string name) : this(name, ValidObjectType.Any)
    {
        DefaultString = NullString;
        DataFormat = Dorvetec.DataFormat.List;
    }

    /// <summary>
    /// List lookups for values of this property match names case-sensitively.
    /// </summary>
    public override bool DataFormatListSearchIsCaseSensitive
    {
        get
        {
            return true;
        }
    }

    public ValidObjectType GetObjectType()
    {
        return objectType;
    }

    /// <summary>
    /// Changes only the category and signals a change; it does not re-resolve or re-validate the
    /// object type name against the new category.
    /// </summary>
    public void SetObjectType(ValidObjectType value)
    {
        objectType = value;
        Changed("ValidObjectType", (ContextFlags)null);
    }

    /// <summary>
    /// Written to XML as FilterMode="Resources" only when true, and copied by CopyFrom.
    /// </summary>
    public bool FilterToResources
    {
        get
        {
            return filterToResources;
        }
        set
        {
            filterToResources = value;
            Changed("FilterToResources", (ContextFlags)null);
        }
    }

    /// <summary>
    /// Each table row gets a CollectionArgument as its cell instance for this column.
    /// </summary>
    public override PropertyInstance CreateInstance(TableRow row)
    {
        return new CollectionArgument(this, row);
    }

    public override string GetGridObjectClassName()
    {
        return ResourceStrings.ObjectInstancePropertyClassName();
    }

    /// <summary>
    /// Adds choices for the current reference value type. The final flag is true only when that
    /// type is an object definition or a token definition.
    /// </summary>
    public override void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions options, Storage.ObjectDefinition context)
    {
        base.GetAutoCompleteChoices(choices, options, context);
        ElementDefinition valueType = ElementReferenceValueType;
        CompletionHelper.AddChoices(valueType, choices, options, context, valueType is Storage.ObjectDefinition || valueType is Definitions.TokenDefinition);
    }

    /// <summary>
    /// Tries the value type's own lookup first and falls back to the base lookup only when it finds
    /// nothing.
    /// </summary>
    public override IAutoCompleteProvider GetAutoCompleteObject(string text, AutoCompleteOptions options, Storage.ObjectDefinition context)
    {
        ElementDefinition valueType = ElementReferenceValueType;
        IAutoCompleteProvider provider = CompletionHelper.FindObject(valueType, text, options, context, valueType is Storage.ObjectDefinition || valueType is Definitions.TokenDefinition);
        if (provider != null)
            return provider;
        return base.GetAutoCompleteObject(text, options, context);
    }

    /// <summary>
    /// Tells whether this property's category satisfies the requested one. The categories nest
    /// Transporter inside Entity inside Agent. For example, objectType Transporter gives true for
    /// Agent, Entity and Transporter, while objectType Agent gives false for Entity. A request for
    /// Any is always true, and unknown values are false.
    /// </summary>
    public bool IsCompatibleWith(ValidObjectType type)
    {
        switch (type)
        {
            case ValidObjectType.Any:
                return true;
            case ValidObjectType.Fixed:
                return objectType == ValidObjectType.Fixed;
            case ValidObjectType.Link:
                return objectType == ValidObjectType.Link;
            case ValidObjectType.Node:
                return objectType == ValidObjectType.Node;
            case ValidObjectType.Agent:
                return objectType == ValidObjectType.Agent || objectType == ValidObjectType.Entity || objectType == ValidObjectType.Transporter;
            case ValidObjectType.Entity:
                return objectType == ValidObjectType.Entity || objectType == ValidObjectType.Transporter;
            case ValidObjectType.Transporter:
                return objectType == ValidObjectType.Transporter;
            default:
                return false;
        }
    }

    /// <summary>
    /// Accepts a definition only if it fits the category and, when a specific definition is fixed,
    /// stands in the Gamma inheritance relation to it. A null definition is rejected.
    /// </summary>
    internal bool IsValidDefinition(Storage.ObjectDefinition definition)
    {
        if (definition != null && definition.IsValidObjectType(GetObjectType()))
        {
            if (objectDefinition == null || definition.GetInheritanceRelation(objectDefinition) == Storage.ObjectDefinition.DefinitionRelation.Gamma)
                return true;
        }
        return false;
    }

    /// <summary>
    /// A fixed definition wins for every row. Otherwise the definition is read from this row's
    /// object-type cell, and null is returned when neither source applies or the row is null.
    /// </summary>
    public Storage.ObjectDefinition GetObjectDefinition(TableRow row)
    {
        if (objectDefinition != null)
            return objectDefinition;
        if (objectTypeProperty != null && row != null && row[objectTypeProperty.ColumnIndex] is ObjectTypePropertyInstance instance)
            return instance.GetObjectDefinition();
        return null;
    }

    /// <summary>
    /// Only applies when the type comes from an object-type column. It writes the name into that
    /// row's cell and skips the write when the text is already equal, so no change is raised for
    /// the same value.
    /// </summary>
    public void SetObjectDefinitionName(TableRow row, string name)
    {
        if (objectDefinition != null)
            return;
        if (objectTypeProperty != null && row != null && row[objectTypeProperty.ColumnIndex] is ObjectTypePropertyInstance instance && instance.StringValue != name)
            instance.StringValue = name;
    }

    public Storage.ObjectDefinition CurrentObjectDefinition
    {
        get
        {
            return objectDefinition;
        }
    }

    /// <summary>
    /// True when the type is chosen per row by an object-type property rather than by a fixed
    /// definition.
    /// </summary>
    public bool IsUnresolvedObjectType()
    {
        if (objectDefinition == null && objectTypeProperty != null)
            return true;
        return false;
    }

    /// <summary>
    /// Passes a null fallback, so the result is null when the reference has an error, is unbound,
    /// or the cell holds no node.
    /// </summary>
    public FacilityNode GetStartingNode(TableRow row)
    {
        return startingNode.GetLinkedNode(row, null);
    }

    public FacilityNode GetEndingNode(TableRow row)
    {
        return endingNode.GetLinkedNode(row, null);
    }

    /// <summary>
    /// Writes both ends into their referenced cells; each end is skipped if its reference has an
    /// error or is unbound.
    /// </summary>
    public void SetLinkNodes(TableRow row, FacilityNode start, FacilityNode end)
    {
        startingNode.SetLinkedNode(row, start);
        endingNode.SetLinkedNode(row, end);
    }

    /// <summary>
    /// Prefers the live names of the resolved definition or property, so renames show through, then
    /// the raw stored name, then empty. Assigning the getter's result back to the setter is how
    /// other members force re-resolution.
    /// </summary>
    public string ObjectTypeName
    {
        get
        {
            if (objectDefinition != null)
                return objectDefinition.Name;
            if (objectTypeProperty != null)
                return objectTypeProperty.Name;
            return objectTypeName ?? string.Empty;
        }
        set
        {
            SetObjectTypeReference(value, null);
        }
    }

    /// <summary>
    /// Resolution is deferred until first use because names read from XML may refer to properties
    /// or definitions not yet loaded. It only runs when nothing is resolved and a name exists.
    /// </summary>
    private void ResolveObjectTypeIfPending()
    {
        if (objectTypeProperty == null && objectDefinition == null && !string.IsNullOrWhiteSpace(objectTypeName))
            SetObjectTypeReference(objectTypeName, null);
    }

    /// <summary>
    /// Resolves first, then matches by definition identity; without an object-type property,
    /// nothing counts as a reference.
    /// </summary>
    public bool IsReferenceTo(PropertyInstance instance)
    {
        ResolveObjectTypeIfPending();
        if (objectTypeProperty != null)
            return instance?.GetDefinition() == objectTypeProperty;
        return false;
    }

    public bool IsLinkedNode(PropertyInstance instance)
    {
        return startingNode.IsReferenceTo(instance) || endingNode.IsReferenceTo(instance);
    }

    /// <summary>
    /// Tries three lookups in order: the owner's library definition resolved through the query
    /// helper, then a by-name query, then the previous definition, but only if its name still
    /// equals the requested one. Null means all three failed.
    /// </summary>
    private static Storage.ObjectDefinition FindDefinitionByName(string name, Storage.ObjectDefinition owner, Storage.ObjectDefinition previous)
    {
        Storage.ObjectDefinition result = null;
        Storage.ObjectDefinition found = owner.FindLibraryDefinition(name, false);
        if (found != null)
            result = owner.GetQueryHelper().ResolveDefinition(found);
        if (result == null)
            result = owner.GetQueryHelper().GetDefinitionByName(name);
        if (result == null && previous != null && previous.Name == name)
            result = owner.GetQueryHelper().ResolveDefinition(previous);
        return result;
    }

    /// <summary>
    /// Clears every resolved state, then resolves in an order that depends on IsMigrated. A
    /// migrated model prefers a same-group object-type property, and the others prefer a library
    /// definition. Definition lookup also needs a live session. After validation, only a change of
    /// the resolved definition is signalled.
    /// </summary>
    public object SetObjectTypeReference(string name, object context)
    {
        Storage.ObjectDefinition previousDefinition = objectDefinition;
        objectTypeName = name;
        objectDefinition = null;
        objectTypeProperty = null;
        objectTypeError = null;
        ModelSession session = OwningModel.Coordinator;
        // Migrated models look for the property first, so a property and a definition with the
        // same name resolve to the property.
        if (OwningModel.IsMigrated())
        {
            objectTypeProperty = Group.FindProperty(objectTypeName, FactoryFlag.Flag0) as ObjectTypePropertyDefinition;
            if (session != null && objectTypeProperty == null)
                objectDefinition = FindDefinitionByName(objectTypeName, OwningModel, previousDefinition);
        }
        else
        {
            // Unmigrated models try the library first and fall back to the group property only
            // when no definition is found.
            if (session != null)
                objectDefinition = FindDefinitionByName(objectTypeName, OwningModel, previousDefinition);
            if (objectDefinition == null)
                objectTypeProperty = Group.FindProperty(objectTypeName, FactoryFlag.Flag0) as ObjectTypePropertyDefinition;
        }
        ValidateObjectType();
        // Compares only the definition, so switching between two object-type properties (both
        // leaving it null) signals nothing.
        if (previousDefinition != objectDefinition)
        {
            // In Event1 mode the change is recorded and the record returned to the caller, and the
            // definition and value change calls are not made. In other modes those calls are made
            // and null is returned.
            if (GetReferenceMode() == TableEventKind.Event1)
                return Group.RecordChange(this, Group, previousDefinition, objectDefinition, context);
            Group.RaiseDefinitionChanged(Group, this);
            Group.RaiseValueChanged(Group, this);
        }
        return null;
    }

    /// <summary>
    /// The second check overwrites the first message. For example, auto-create mode with the
    /// unresolved name "Foo" ends with the "does not exist" message, while auto-create with an
    /// empty name keeps the "must be provided" message. The result is pushed to the model only when
    /// one exists.
    /// </summary>
    private void ValidateObjectType()
    {
        objectTypeError = null;
        if (objectDefinition == null && objectTypeProperty == null && GetReferenceMode() == TableEventKind.Event1)
            objectTypeError = "A definition or object type property must be provided when the reference type is set to auto-create.";
        if (objectDefinition == null && objectTypeProperty == null && !string.IsNullOrWhiteSpace(objectTypeName))
            objectTypeError = "A definition or object type property of that name does not exist.";
        if (OwningModel == null)
            return;
        if (objectTypeError != null)
            OwningModel.SetPropertyError(this, "Object Type");
        else
            OwningModel.ClearPropertyError(this, "Object Type");
    }

    /// <summary>
    /// Builds the object type choices. Group object-type property names come first, sorted,
    /// followed by sorted library definition names that fit the category. Distinct keeps a name
    /// that appears in both lists only once, in its first position. Returns null when no owning
    /// object definition can be found, either directly or through a table's data source output.
    /// </summary>
    public string[] GetObjectTypeNames()
    {
        Storage.ObjectDefinition ownerDefinition = Group.Owner as Storage.ObjectDefinition;
        if (ownerDefinition == null)
        {
            // For table-owned groups, the owning definition is the parent of the table data
            // source's output table.
            if (Group.Owner is Tables.TableDefinition tableDefinition)
                ownerDefinition = tableDefinition.DataSource.GetOutputTable().Parent;
            if (ownerDefinition == null)
                return null;
        }
        List<string> names = new List<string>();
        if (ownerDefinition.Coordinator != null && ownerDefinition.Coordinator.Project != null && ownerDefinition.Coordinator.Project.GetObjectLibrary() != null)
        {
            foreach (Storage.ObjectDefinition definition in ownerDefinition.Coordinator.Project.GetObjectLibrary().ListOfAll<Storage.ObjectDefinition>(false, false))
                AddDefinitionName(definition);
        }
        names.Sort();
        return Group.OfType<ObjectTypePropertyDefinition>().OrderBy(property => property.Name).Select(property => property.Name).Concat(names).Distinct().ToArray();

        // Skips definitions of the wrong category and the coordinator's own object definition, and
        // ignores a name already collected.
        void AddDefinitionName(Storage.ObjectDefinition definition)
        {
            if (!definition.IsValidObjectType(GetObjectType()) || definition == ownerDefinition.Coordinator.GetObjectDefinition())
                return;
            string name = definition.Name;
            if (names.Contains(name))
                return;
            names.Add(name);
        }
    }

    /// <summary>
    /// Supplies the choice list for the link start and end node items. The owner lookup only
    /// decides between returning null and returning names.
    /// </summary>
    internal string[] GetDefinitionNames()
    {
        Storage.ObjectDefinition ownerDefinition = Group.Owner as Storage.ObjectDefinition;
        if (ownerDefinition == null)
        {
            if (Group.Owner is Tables.TableDefinition tableDefinition)
                ownerDefinition = tableDefinition.DataSource.GetOutputTable().Parent;
            if (ownerDefinition == null)
                return null;
        }
        // Candidates are filtered by IsAssociatedNodeCandidate and sorted by name.
        return Group.OfType<PropertyDefinition>().Where(IsAssociatedNodeCandidate).OrderBy(property => property.Name).Select(property => property.Name).ToArray();
    }

    /// <summary>
    /// Accepts node and destination properties, and object reference properties that are resolved
    /// to a NodeObject definition or typed per row by an object-type property.
    /// </summary>
    private static bool IsAssociatedNodeCandidate(PropertyDefinition property)
    {
        if (property is Definitions.NodePropertyDefinition)
            return true;
        if (property is DestinationPropertyDefinition)
            return true;
        if (property is ObjectReferenceProperty reference)
        {
            // && binds tighter than ||, so a reference qualifies through the NodeObject test or
            // through having objectTypeProperty set.
            if (reference.objectDefinition != null && reference.objectDefinition is NodeObject || reference.objectTypeProperty != null)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Lists "Table.Column" choices for the vertex items. A table qualifies if it is not the owner
    /// table and has a key column pointing at the owner table, and each column of it whose type is
    /// exactly NumericProperty is listed. For example, table Vertices keyed to the owner with
    /// numeric column X gives "Vertices.X". This is the two-token form that
    /// ValuePropertyBase.SetText parses.
    /// </summary>
    internal string[] GetAssociatedNodeNames()
    {
        Storage.ObjectDefinition ownerDefinition = Group.Owner as Storage.ObjectDefinition;
        if (ownerDefinition == null)
        {
            if (Group.Owner is Tables.TableDefinition tableDefinition)
                ownerDefinition = tableDefinition.DataSource.GetOutputTable().Parent;
            if (ownerDefinition == null)
                return null;
        }
        // Without a table there are no related tables to offer, so null is returned.
        if (Table == null)
            return null;
        List<string> names = new List<string>();
        foreach (BoundTable table in ownerDefinition.GetScheduleHelper())
        {
            if (table != OwnerTable)
            {
                bool matched = false;
                // Detects whether any key in the candidate table refers back to the owner table;
                // only then are its columns offered.
                table.GetModel().ForEachKeyProperty((TableKeyProperty key) =>
                {
                    if (key.KeyTable == OwnerTable)
                        matched = true;
                });
                if (matched)
                {
                    table.GetModel().ForEachProperty((PropertyDefinition property) =>
                    {
                        // An exact type test, so subclasses of NumericProperty are not offered.
                        if (property.GetType() == typeof(NumericProperty))
                            names.Add(table.Name + "." + property.Name);
                    });
                }
            }
        }
        return names.ToArray();
    }

    public GalteZa.DefaultValueInstantiation DefaultValueInstantiation
    {
        get
        {
            return defaultValueInstantiation;
        }
        set
        {
            SetDefaultValueInstantiation(value, null);
        }
    }

    /// <summary>
    /// Reads the reference mode before and after the change so the recorded change compares modes
    /// rather than raw enum values. Validation re-runs because auto-create mode without a
    /// resolvable type is an error.
    /// </summary>
    public object SetDefaultValueInstantiation(GalteZa.DefaultValueInstantiation value, object context)
    {
        // Must run before the field is assigned, or both sides of the recorded change would be
        // equal.
        TableEventKind previousMode = GetReferenceMode();
        defaultValueInstantiation = value;
        Changed(ResourceStrings.ObjectInstancePropertyDefaultValueInstantiationName(), (ContextFlags)null);
        Group.RaiseValueChanged(Group, this);
        ValidateObjectType();
        return Group.RecordChange(this, Group, previousMode, GetReferenceMode(), context);
    }

    /// <summary>
    /// Falls back to -1 when the setting has an error or nothing usable is bound. The double is
    /// truncated by the int cast, so a literal 2.9 gives 2.
    /// </summary>
    internal int GetSymbolIndex(TableRow row)
    {
        return (int)symbolIndex.GetValue(row, -1.0, 0.0);
    }

    internal void SetSymbolIndex(int index, PropertyInstance instance)
    {
        symbolIndex.SetRowValue(index, instance.OwningRow, null);
    }

    public LocationTypeEnum GetLocationType()
    {
        return locationType;
    }

    /// <summary>
    /// Only switches which coordinate set is used; existing values are not converted. The layout
    /// change lets the grid re-evaluate which location items are visible.
    /// </summary>
    public void SetLocationType(LocationTypeEnum value)
    {
        locationType = value;
        Group.RaiseLayoutChanged(this);
    }

    internal bool IsCartesian()
    {
        return locationType == LocationTypeEnum.Cartesian;
    }

    internal bool IsGeographic()
    {
        return locationType == LocationTypeEnum.Geographic;
    }

    public AssociatedNodeCollection GetAssociatedNodes()
    {
        return associatedNodes;
    }

    /// <summary>
    /// Label for the associated node button item, for example "3 Node Locations" for three
    /// definitions.
    /// </summary>
    private string GetAssociatedNodesSummary()
    {
        return string.Format("{0} Node Locations", associatedNodes.Count);
    }

    public string GetSymbolIndexText()
    {
        return symbolIndex.GetText();
    }

    public void SetSymbolIndexText(string value)
    {
        symbolIndex.SetText(value);
    }

    public string AutoCreatedOffsetX
    {
        get
        {
            return offsetX.GetText();
        }
        set
        {
            offsetX.SetText(value);
        }
    }

    public string AutoCreatedOffsetY
    {
        get
        {
            return offsetY.GetText();
        }
        set
        {
            offsetY.SetText(value);
        }
    }

    public string AutoCreatedOffsetZ
    {
        get
        {
            return offsetZ.GetText();
        }
        set
        {
            offsetZ.SetText(value);
        }
    }

    public string GetLatitudeText()
    {
        return latitude.GetText();
    }

    public void SetLatitudeText(string value)
    {
        latitude.SetText(value);
    }

    public string GetLongitudeText()
    {
        return longitude.GetText();
    }

    public void SetLongitudeText(string value)
    {
        longitude.SetText(value);
    }

    public string GetElevationText()
    {
        return elevation.GetText();
    }

    public void SetElevationText(string value)
    {
        elevation.SetText(value);
    }

    public string GetYawText()
    {
        return yaw.GetText();
    }

    public void SetYawText(string value)
    {
        yaw.SetText(value);
    }

    public string GetLengthText()
    {
        return length.GetText();
    }

    public void SetLengthText(string value)
    {
        length.SetText(value);
    }

    public string GetWidthText()
    {
        return width.GetText();
    }

    public void SetWidthText(string value)
    {
        width.SetText(value);
    }

    public string GetHeightText()
    {
        return height.GetText();
    }

    public void SetHeightText(string value)
    {
        height.SetText(value);
    }

    public string GetStartingNodeName()
    {
        return startingNode.GetNameText();
    }

    public void SetStartingNodeName(string value)
    {
        startingNode.SetName(value);
    }

    public string GetEndingNodeName()
    {
        return endingNode.GetNameText();
    }

    public void SetEndingNodeName(string value)
    {
        endingNode.SetName(value);
    }

    public string GetVertexXText()
    {
        return vertexX.GetText();
    }

    public void SetVertexXText(string value)
    {
        vertexX.SetText(value);
    }

    public string GetVertexYText()
    {
        return vertexY.GetText();
    }

    public void SetVertexYText(string value)
    {
        vertexY.SetText(value);
    }

    public string GetVertexZText()
    {
        return vertexZ.GetText();
    }

    public void SetVertexZText(string value)
    {
        vertexZ.SetText(value);
    }

    /// <summary>
    /// Link-only configurations show just the size. Everything else shows location, size and yaw,
    /// each piece using ValuePropertyBase.ToString. For example, offsets 1, 2, 3 with size 4, 5, 6
    /// and yaw 90 give "(1, 2, 3), (4 x 5 x 6), 90°".
    /// </summary>
    private string GetLocationSummary()
    {
        if (ShowsLinkSettings() && !ShowsLocation())
            return string.Format("({0} x {1} x {2})", length, width, height);
        string location = IsCartesian() ? string.Format("{0}, {1}, {2}", offsetX, offsetY, offsetZ) : string.Format("{0}, {1}, {2}", latitude, longitude, elevation);
        return string.Format("({0}), ({1} x {2} x {3}), {4}{5}", location, length, width, height, yaw, DegreeSymbol);
    }

    /// <summary>
    /// Returns only a literal index; an index bound to a property gives null here.
    /// </summary>
    public int? GetSymbolIndexValue()
    {
        if (symbolIndex.Value.HasValue)
            return (int)symbolIndex.Value.Value;
        return null;
    }

    /// <summary>
    /// The argument must carry a value. The literal replaces any property binding.
    /// </summary>
    public void SetSymbolIndexValue(int? value)
    {
        symbolIndex.SetValue(value.Value);
        Changed(ResourceStrings.ObjectInstancePropertySymbolIndexName(), (ContextFlags)null);
        Group.RaiseValueChanged(Group, this);
    }

    /// <summary>
    /// A Direction3D is produced only in Cartesian mode and only when all three offsets are literal
    /// numbers. A null result makes WriteXmlAttributes write the separate per-field attributes
    /// instead.
    /// </summary>
    public Direction3D? GetInitialObjectOffset()
    {
        if (IsCartesian())
        {
            if (offsetX.Value.HasValue)
            {
                if (offsetY.Value.HasValue)
                {
                    if (offsetZ.Value.HasValue)
                        return new Direction3D(offsetX.Value.Value, offsetY.Value.Value, offsetZ.Value.Value);
                }
            }
        }
        return null;
    }

    /// <summary>
    /// The argument must carry a value. Cartesian mode stores literal offsets. Geographic mode
    /// projects the world position to latitude and longitude and uses world Y as elevation. Without
    /// a run setup, geographic mode returns before anything is stored or signalled.
    /// </summary>
    public void SetInitialObjectOffset(Direction3D? offset)
    {
        if (IsCartesian())
        {
            offsetX.SetValue(offset.Value.X);
            offsetY.SetValue(offset.Value.Y);
            offsetZ.SetValue(offset.Value.Z);
        }
        else
        {
            RunSetup3 runSetup = GetRunSetup(null);
            if (runSetup == null)
                return;
            DorvetecTypes.GeographicPoint geographicPoint = runSetup.GetGeographicPoint().FromWorldPosition(offset.Value.ToVector3());
            latitude.SetValue(geographicPoint.Latitude);
            longitude.SetValue(geographicPoint.Longitude);
            elevation.SetValue(offset.Value.Y);
        }
        Changed(ResourceStrings.ObjectInstancePropertyInitialObjectOffsetName(), (ContextFlags)null);
        Group.RaiseValueChanged(Group, this);
    }

    public double? GetYawValue()
    {
        return yaw.Value;
    }

    /// <summary>
    /// Null is rejected with ArgumentNullException before anything changes.
    /// </summary>
    public void SetYawValue(double? value)
    {
        if (!value.HasValue)
            throw new ArgumentNullException("value");
        yaw.SetValue(value.Value);
        Changed(ResourceStrings.ObjectInstancePropertyInitialObjectOffsetName(), (ContextFlags)null);
        Group.RaiseValueChanged(Group, this);
    }

    public ResizeInfo? GetSizeValue()
    {
        if (length.Value.HasValue)
        {
            if (width.Value.HasValue)
            {
                if (height.Value.HasValue)
                    return new ResizeInfo(length.Value.Value, width.Value.Value, height.Value.Value);
            }
        }
        return null;
    }

    /// <summary>
    /// The argument must carry a value; Depth is stored into length.
    /// </summary>
    public void SetSizeValue(ResizeInfo? size)
    {
        length.SetValue(size.Value.Depth);
        width.SetValue(size.Value.Width);
        height.SetValue(size.Value.Height);
        Changed(ResourceStrings.ObjectInstancePropertyInitialObjectSizeName(), (ContextFlags)null);
        Group.RaiseValueChanged(Group, this);
    }

    /// <summary>
    /// Cartesian mode uses each axis's own fallback. Geographic mode reads latitude, longitude and
    /// elevation with 0 fallbacks and ignores the given fallback. With a run setup, latitude and
    /// longitude are projected to world X and Z and elevation is kept as Y. Without one, the raw
    /// values come back packed as (latitude, elevation, longitude).
    /// </summary>
    public Direction3D GetOffset(TableRow row, Direction3D fallback)
    {
        if (IsCartesian())
            return new Direction3D(offsetX.GetValue(row, fallback.X, 0.0), offsetY.GetValue(row, fallback.Y, 0.0), offsetZ.GetValue(row, fallback.Z, 0.0));
        RunSetup3 runSetup = GetRunSetup(null);
        double latitudeValue = latitude.GetValue(row, 0.0, 0.0);
        double longitudeValue = longitude.GetValue(row, 0.0, 0.0);
        double elevationValue = elevation.GetValue(row, 0.0, 0.0);
        if (runSetup == null)
            return new Direction3D(latitudeValue, elevationValue, longitudeValue);
        DorvetecTypes.Vector3 position = runSetup.GetGeographicPoint().ToWorldPosition(new DorvetecTypes.GeographicPoint(latitudeValue, longitudeValue));
        return new Direction3D(position.x, elevationValue, position.z);
    }

    public double GetYaw(TableRow row, double fallback)
    {
        return yaw.GetValue(row, fallback, 0.0);
    }

    public ResizeInfo GetSize(TableRow row, ResizeInfo fallback)
    {
        return new ResizeInfo(length.GetValue(row, fallback.Depth, 0.0), width.GetValue(row, fallback.Width, 0.0), height.GetValue(row, fallback.Height, 0.0));
    }

    /// <summary>
    /// Copies the world location of an exported object into the row cells that the offset settings
    /// are bound to; literal settings are left alone because SetRowValue needs a bound property.
    /// Geographic mode converts with the projection and uses world Y as elevation, and does nothing
    /// without a run setup.
    /// </summary>
    internal void ApplyLocation(IExportContext2 context, CollectionArgument argument)
    {
        if (IsCartesian())
        {
            offsetX.SetRowValue(context.Location.X, argument.GetRow(), null);
            offsetY.SetRowValue(context.Location.Y, argument.GetRow(), null);
            offsetZ.SetRowValue(context.Location.Z, argument.GetRow(), null);
            return;
        }
        RunSetup3 runSetup = GetRunSetup(context);
        if (runSetup == null)
            return;
        DorvetecTypes.GeographicPoint geographicPoint = runSetup.GetGeographicPoint().FromWorldPosition(context.Location.ToVector3());
        latitude.SetRowValue(geographicPoint.Latitude, argument.GetRow(), null);
        longitude.SetRowValue(geographicPoint.Longitude, argument.GetRow(), null);
        elevation.SetRowValue(context.Location.Y, argument.GetRow(), null);
    }

    /// <summary>
    /// Each associated definition writes the node's location into the related row matching the
    /// node's name.
    /// </summary>
    internal void ApplyAssociatedNodes(FacilityNode node, CollectionArgument argument)
    {
        foreach (AssociatedNodeDefinition associatedNode in GetAssociatedNodes())
            associatedNode.ApplyLocation(node, argument, GetRunSetup(null));
    }

    internal void ApplyYaw(IExportContext2 context, CollectionArgument argument)
    {
        yaw.SetRowValue(context.Yaw, argument.GetRow(), null);
    }

    /// <summary>
    /// Uses the drawn depth as length unless the context is a route link whose drawn-to-scale text
    /// is "False" (ignoring case) and whose logical length parses under the current culture. For
    /// example, drawn depth 12.5 with logical length "40" writes 40.
    /// </summary>
    internal void ApplySize(IExportContext2 context, CollectionArgument argument)
    {
        double lengthValue = context.Size.Depth;
        if (context is RouteLink link && StringExtensions.IsSameIgnoreCase(link.GetDrawnToScaleProperty().StringValue, "False") && double.TryParse(link.GetLogicalLengthProperty().StringValue, out double parsedLength))
            lengthValue = parsedLength;
        length.SetRowValue(lengthValue, argument.GetRow(), null);
        width.SetRowValue(context.Size.Width, argument.GetRow(), null);
        height.SetRowValue(context.Size.Height, argument.GetRow(), null);
    }

    /// <summary>
    /// Writes link vertices into the related detail rows of the vertex columns. In geographic mode
    /// each vertex becomes (latitude, world Y, longitude), matching the vertex item labels. A null
    /// vertex list writes nothing, because the setters get empty sequences.
    /// </summary>
    internal void ApplyVertices(RouteLink link, CollectionArgument argument)
    {
        IEnumerable<LocationData> points = link.vertices;
        if (IsGeographic() && points != null)
        {
            RunSetup3 runSetup = GetRunSetup(link);
            if (runSetup != null)
            {
                MercatorProjection projection = runSetup.GetGeographicPoint();
                // The projection is applied lazily, once per enumeration by each of the three
                // setters below.
                points = points.Select(point =>
                {
                    DorvetecTypes.GeographicPoint geographicPoint = projection.FromWorldPosition(point.ToVector3());
                    return new LocationData(geographicPoint.Latitude, point.Y, geographicPoint.Longitude);
                });
            }
        }
        // SetRowValues pairs values with related rows, so with 3 related rows and 5 vertices only
        // the first 3 vertices are written.
        vertexX.SetRowValues(points?.Select(point => point.X) ?? Enumerable.Empty<double>(), argument.GetRow());
        vertexY.SetRowValues(points?.Select(point => point.Y) ?? Enumerable.Empty<double>(), argument.GetRow());
        vertexZ.SetRowValues(points?.Select(point => point.Z) ?? Enumerable.Empty<double>(), argument.GetRow());
    }

    /// <summary>
    /// Picks, per axis, between two candidate locations. An axis with a literal value takes second.
    /// An axis bound to a property takes first when toggle is its default value and second
    /// otherwise. An unbound axis takes first. For example, x literal, y bound, z unbound with a
    /// non-default toggle gives (second.X, second.Y, first.Z).
    /// </summary>
    private static LocationData InterpolateValues(NumericValueProperty x, NumericValueProperty y, NumericValueProperty z, LocationData first, LocationData second, ToggleKind toggle)
    {
        Dictionary<string, double> valuesByProperty = new Dictionary<string, double>();
        if (!x.Value.HasValue && x.PropertyName != null)
            valuesByProperty[x.PropertyName] = toggle == default(ToggleKind) ? first.X : second.X;
        if (!y.Value.HasValue && y.PropertyName != null)
            valuesByProperty[y.PropertyName] = toggle == default(ToggleKind) ? first.Y : second.Y;
        if (!z.Value.HasValue && z.PropertyName != null)
            valuesByProperty[z.PropertyName] = toggle == default(ToggleKind) ? first.Z : second.Z;
        double xValue = !x.Value.HasValue ? (x.PropertyName != null ? valuesByProperty[x.PropertyName] : first.X) : second.X;
        double yValue = !y.Value.HasValue ? (y.PropertyName != null ? valuesByProperty[y.PropertyName] : first.Y) : second.Y;
        double zValue = !z.Value.HasValue ? (z.PropertyName != null ? valuesByProperty[z.PropertyName] : first.Z) : second.Z;
        return new LocationData(xValue, yValue, zValue);
    }

    /// <summary>
    /// Applies the per-axis rule to the Cartesian offset settings.
    /// </summary>
    internal LocationData Interpolate(LocationData first, LocationData second, ToggleKind toggle)
    {
        return InterpolateValues(offsetX, offsetY, offsetZ, first, second, toggle);
    }

    /// <summary>
    /// A literal yaw takes the second value; an unset or bound yaw keeps the first.
    /// </summary>
    internal double SelectYaw(double first, double second)
    {
        if (yaw.Value.HasValue)
            return second;
        return first;
    }

    /// <summary>
    /// Packs Depth, Width and Height into X, Y and Z to reuse the per-axis rule, using
    /// ToggleKind.Off for bound axes.
    /// </summary>
    internal ResizeInfo Interpolate(ResizeInfo first, ResizeInfo second)
    {
        LocationData firstPoint = new LocationData(first.Depth, first.Width, first.Height);
        LocationData secondPoint = new LocationData(second.Depth, second.Width, second.Height);
        LocationData result = InterpolateValues(length, width, height, firstPoint, secondPoint, ToggleKind.Off);
        return new ResizeInfo(result.X, result.Y, result.Z);
    }

    internal LocationData InterpolateVertex(int index, LocationData first, LocationData second)
    {
        return InterpolateValues(vertexX, vertexY, vertexZ, first, second, ToggleKind.Off);
    }

    /// <summary>
    /// A null point array counts as zero points.
    /// </summary>
    internal bool MatchesPointCount(CollectionArgument argument, LocationData[] points)
    {
        return CountVertices(argument) == (points != null ? points.Length : 0);
    }

    /// <summary>
    /// The first associated definition that lists the external node's name decides the result; if
    /// none lists it, first is returned unchanged.
    /// </summary>
    internal LocationData InterpolateNodeLocation(CollectionArgument argument, ExternalNodeElement externalNode, LocationData first, LocationData second, ToggleKind toggle)
    {
        foreach (AssociatedNodeDefinition associatedNode in GetAssociatedNodes())
        {
            LocationData? result = associatedNode.InterpolateNodeLocation(argument, externalNode, first, second, toggle);
            if (result.HasValue)
                return result.Value;
        }
        return first;
    }

    /// <summary>
    /// Prefers the run settings of the coordinator owning this property's table. If there are none,
    /// it uses the coordinator of the given context's parent. Returns null when neither path
    /// reaches run settings.
    /// </summary>
    private RunSetup3 GetRunSetup(IExportContext2 context)
    {
        RunSetup3 runSetup = Table?.Parent?.Coordinator?.GetRunSettings();
        if (runSetup == null)
        {
            if (context == null)
                return null;
            Storage.ObjectDefinition parent = context.Parent;
            if (parent == null)
                return null;
            ModelSession session = parent.Coordinator;
            if (session == null)
                return null;
            runSetup = session.GetRunSettings();
        }
        return runSetup;
    }

    private int CountVertices(CollectionArgument argument)
    {
        return GetVertexValues(argument, out _, out _, out _);
    }

    /// <summary>
    /// One location is produced per index up to the longest of the three value arrays, and shorter
    /// arrays are padded with 0. For example, X and Z with 3 values and Y with 1 give Y = 0 at
    /// indexes 1 and 2. In geographic mode X holds latitude and Z holds longitude, and both are
    /// projected back to world X and Z.
    /// </summary>
    internal LocationData[] GetLocations(CollectionArgument argument, RouteLink link)
    {
        LocationData[] locations = new LocationData[GetVertexValues(argument, out double[] xValues, out double[] yValues, out double[] zValues)];
        for (int index = 0; index < locations.Length; ++index)
        {
            double xValue = index < xValues.Length ? xValues[index] : 0.0;
            double yValue = index < yValues.Length ? yValues[index] : 0.0;
            double zValue = index < zValues.Length ? zValues[index] : 0.0;
            LocationData location = new LocationData(xValue, yValue, zValue);
            // The run setup is looked up again for every vertex; without one the raw latitude and
            // longitude stay in X and Z.
            if (IsGeographic())
            {
                RunSetup3 runSetup = GetRunSetup(link);
                if (runSetup != null)
                {
                    DorvetecTypes.Vector3 position = runSetup.GetGeographicPoint().ToWorldPosition(new DorvetecTypes.GeographicPoint(location.X, location.Z));
                    location = new LocationData(position.x, location.Y, position.z);
                }
            }
            locations[index] = location;
        }
        return locations;
    }

    /// <summary>
    /// Returns the longest array length and hands all three arrays back to the caller.
    /// </summary>
    private int GetVertexValues(CollectionArgument argument, out double[] xValues, out double[] yValues, out double[] zValues)
    {
        xValues = vertexX.GetValues(argument.GetRow());
        yValues = vertexY.GetValues(argument.GetRow());
        zValues = vertexZ.GetValues(argument.GetRow());
        return Math.Max(xValues.Length, Math.Max(yValues.Length, zValues.Length));
    }

    /// <summary>
    /// No definitions gives an empty array, and one definition is returned directly. With several,
    /// results are concatenated in definition order and only the first result per node name is
    /// kept. For example, A yielding N1, N2 and B yielding N2, N3 gives N1, N2 from A, then N3.
    /// </summary>
    internal AssociatedNodeResult[] GetAssociatedNodeResults(CollectionArgument argument)
    {
        if (GetAssociatedNodes().Count == 0)
            return Array.Empty<AssociatedNodeResult>();
        if (GetAssociatedNodes().Count == 1)
            return ((AssociatedNodeDefinition)GetAssociatedNodes()[0]).GetNodeLocations(argument, GetRunSetup(null));
        List<AssociatedNodeResult[]> results = new List<AssociatedNodeResult[]>(GetAssociatedNodes().Count);
        foreach (AssociatedNodeDefinition associatedNode in GetAssociatedNodes())
        {
            AssociatedNodeResult[] nodeResults = associatedNode.GetNodeLocations(argument, GetRunSetup(null));
            results.Add(nodeResults);
        }
        return results.SelectMany(nodeResults => nodeResults).GroupBy(result => result.GetNodeName()).Select(group => group.First()).ToArray();
    }

    /// <summary>
    /// Reports which vertex columns live in the given table. Only in Event1 mode and only when the
    /// type is a link definition or chosen per row; other entries stay null.
    /// </summary>
    public (NumericProperty association_x, NumericProperty association_y, NumericProperty association_z) GetNodeValueProperties(BoundTable table)
    {
        NumericProperty propertyX = null;
        NumericProperty propertyY = null;
        NumericProperty propertyZ = null;
        if (GetReferenceMode() == TableEventKind.Event1)
        {
            if (objectDefinition is LinkElement || IsUnresolvedObjectType())
            {
                if (vertexX.Property?.OwnerTable == table)
                    propertyX = vertexX.Property;
                if (vertexY.Property?.OwnerTable == table)
                    propertyY = vertexY.Property;
                if (vertexZ.Property?.OwnerTable == table)
                    propertyZ = vertexZ.Property;
            }
        }
        return (propertyX, propertyY, propertyZ);
    }

    /// <summary>
    /// Same rule as GetNodeValueProperties, applied to the properties that the start and end node
    /// references resolved to.
    /// </summary>
    public (PropertyDefinition association_From, PropertyDefinition association_To) GetLinkNodeProperties(BoundTable table)
    {
        PropertyDefinition fromProperty = null;
        PropertyDefinition toProperty = null;
        if (GetReferenceMode() == TableEventKind.Event1)
        {
            if (objectDefinition is LinkElement || IsUnresolvedObjectType())
            {
                if (startingNode.GetReferencedProperty()?.OwnerTable == table)
                    fromProperty = startingNode.GetReferencedProperty();
                if (endingNode.GetReferencedProperty()?.OwnerTable == table)
                    toProperty = endingNode.GetReferencedProperty();
            }
        }
        return (fromProperty, toProperty);
    }

    /// <summary>
    /// Builds the grid items under the object reference category. The location item is a hidden,
    /// read-only summary whose children are the individual settings. The children's visibility
    /// delegates call the Shows* predicates, so they appear only in the auto-create modes and for
    /// fitting definitions.
    /// </summary>
    public override TreeItemList GetGridPropertyItemList(TreeItemList items, Bindings.ObjectDefinition definition)
    {
        base.GetGridPropertyItemList(items, definition);
        TreeItem category = items.FindOrAdd(ResourceStrings.ObjectReferenceCategoryName());
        items.FindOrAdd(ResourceStrings.CategoryName_General);
        items.Add(new TreeItem(ResourceStrings.ObjectInstancePropertyFilterToResourcesName(), category, FilterToResources, false, Dorvetec.PropertyGridFeel.list, ResourceStrings.ObjectInstancePropertyFilterToResourcesDescription(), new DelegatedProperty<bool>(() => FilterToResources, value => FilterToResources = value, (NameValidatorHandler<bool>)null, (Func<string[]>)null, (Func<string>)null, (Func<bool>)null, (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<Color>)null)));
        // The last delegate passes the grid's context to SetObjectTypeReference and returns its
        // result. Choices come from GetObjectTypeNames and the error text from objectTypeError.
        items.Add(new TreeItem(ResourceStrings.ObjectInstancePropertyObjectTypeName(), category, ObjectTypeName, string.Empty, Dorvetec.PropertyGridFeel.list, ResourceStrings.ObjectInstancePropertyObjectTypeDescription(), new RestorableProperty<string>(() => ObjectTypeName, value => ObjectTypeName = value, (NameValidatorHandler<string>)null, () => GetObjectTypeNames(), () => objectTypeError, (Func<bool>)null, (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<Color>)null, (value, context) => SetObjectTypeReference((string)value, context))));
        string instantiationDescription = ResourceStrings.ObjectInstancePropertyDefaultValueInstantiationDescription();
        if (IsTableColumn())
            instantiationDescription = ResourceStrings.ObjectInstancePropertyDefaultValueInstantiationBindableDescription();
        // Text that does not parse as a DefaultValueInstantiation is ignored in both the setter
        // and the context delegate, which then returns null.
        items.Add(new TreeItem(ResourceStrings.ObjectInstancePropertyDefaultValueInstantiationName(), category, DefaultValueInstantiation.ToString(), InstantiationNone.ToString(), Dorvetec.PropertyGridFeel.list, instantiationDescription, new RestorableProperty<string>(() => DefaultValueInstantiation.ToString(), value =>
        {
            if (Enum.TryParse<GalteZa.DefaultValueInstantiation>(value, out GalteZa.DefaultValueInstantiation parsed))
                DefaultValueInstantiation = parsed;
        }, (NameValidatorHandler<string>)null, () => GetInstantiationChoices(), (Func<string>)null, (Func<bool>)null, (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<Color>)null, (value, context) =>
        {
            if (Enum.TryParse<GalteZa.DefaultValueInstantiation>(value.ToString(), out GalteZa.DefaultValueInstantiation parsed))
                return SetDefaultValueInstantiation(parsed, context);
            return null;
        })));
        items.Add(new TreeItem(ResourceStrings.ObjectInstancePropertySymbolIndexName(), category, symbolIndex.GetText(), symbolIndex.GetText(), Dorvetec.PropertyGridFeel.none, ResourceStrings.ObjectInstancePropertySymbolIndexDescription(), new DelegatedProperty<string>(() => symbolIndex.GetText(), value => symbolIndex.SetText(value), (NameValidatorHandler<string>)null, (Func<string[]>)null, () => symbolIndex.ErrorMessage, () => ShowsSymbolIndex(), (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<Color>)null)));
        items.Add(new TreeItem(ResourceStrings.LocationTypeProp(), category, locationType, LocationTypeEnum.Cartesian, Dorvetec.PropertyGridFeel.list, ResourceStrings.LocationTypePropDesc(), new DelegatedProperty<LocationTypeEnum>(() => GetLocationType(), value => SetLocationType(value), (NameValidatorHandler<LocationTypeEnum>)null, (Func<string[]>)null, (Func<string>)null, () => ShowsLocationType(), (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<Color>)null)));
        string locationDescription = ResourceStrings.ObjectInstancePropertyInitialObjectOffsetDescription();
        if (IsTableColumn())
            locationDescription = ResourceStrings.ObjectInstancePropertyInitialObjectOffsetTableDescription();
        TreeItem locationItem = new TreeItem(ResourceStrings.ObjectInstancePropertyInitialObjectOffsetName(), category, GetLocationSummary(), GetLocationSummary(), Dorvetec.PropertyGridFeel.none, locationDescription, new DelegatedProperty<string>(() => GetLocationSummary(), (Action<string>)null, (NameValidatorHandler<string>)null, (Func<string[]>)null, (Func<string>)null, () => ShowsLocation() || ShowsLinkSettings(), (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<Color>)null));
        // The summary item is kept hidden.
        locationItem.SetHidden(true);
        items.Add(locationItem);
        items.Add(new TreeItem(ResourceStrings.LocationXProp(), locationItem, offsetX.GetText(), offsetX.GetText(), Dorvetec.PropertyGridFeel.none, ResourceStrings.LocationXPropDesc(), new DelegatedProperty<string>(() => offsetX.GetText(), value => offsetX.SetText(value), (NameValidatorHandler<string>)null, (Func<string[]>)null, () => offsetX.ErrorMessage, () => IsCartesian() && ShowsLocation(), (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<Color>)null)));
        items.Add(new TreeItem(ResourceStrings.LocationYProp(), locationItem, offsetY.GetText(), offsetY.GetText(), Dorvetec.PropertyGridFeel.none, ResourceStrings.LocationYPropDesc(), new DelegatedProperty<string>(() => offsetY.GetText(), value => offsetY.SetText(value), (NameValidatorHandler<string>)null, (Func<string[]>)null, () => offsetY.ErrorMessage, () => IsCartesian() && ShowsLocation(), (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<Color>)null)));
        items.Add(new TreeItem(ResourceStrings.LocationZProp(), locationItem, offsetZ.GetText(), offsetZ.GetText(), Dorvetec.PropertyGridFeel.none, ResourceStrings.LocationZPropDesc(), new DelegatedProperty<string>(() => offsetZ.GetText(), value => offsetZ.SetText(value), (NameValidatorHandler<string>)null, (Func<string[]>)null, () => offsetZ.ErrorMessage, () => IsCartesian() && ShowsLocation(), (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<Color>)null)));
        items.Add(new TreeItem(ResourceStrings.LocationLatitudeProp(), locationItem, latitude.GetText(), latitude.GetText(), Dorvetec.PropertyGridFeel.none, ResourceStrings.LocationLatitudePropDesc(), new DelegatedProperty<string>(() => latitude.GetText(), value => latitude.SetText(value), (NameValidatorHandler<string>)null, (Func<string[]>)null, () => latitude.ErrorMessage, () => IsGeographic() && ShowsLocation(), (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<Color>)null)));
        items.Add(new TreeItem(ResourceStrings.LocationLongitudeProp(), locationItem, longitude.GetText(), longitude.GetText(), Dorvetec.PropertyGridFeel.none, ResourceStrings.LocationLongitudePropDesc(), new DelegatedProperty<string>(() => longitude.GetText(), value => longitude.SetText(value), (NameValidatorHandler<string>)null, (Func<string[]>)null, () => longitude.ErrorMessage, () => IsGeographic() && ShowsLocation(), (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<Color>)null)));
        items.Add(new TreeItem(ResourceStrings.LocationElevationProp(), locationItem, elevation.GetText(), elevation.GetText(), Dorvetec.PropertyGridFeel.none, ResourceStrings.LocationElevationPropDesc(), new DelegatedProperty<string>(() => elevation.GetText(), value => elevation.SetText(value), (NameValidatorHandler<string>)null, (Func<string[]>)null, () => elevation.ErrorMessage, () => IsGeographic() && ShowsLocation(), (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<Color>)null)));
        items.Add(new TreeItem(ResourceStrings.SizeStateLengthName(), locationItem, length.GetText(), string.Empty, Dorvetec.PropertyGridFeel.none, ResourceStrings.SizeStateLengthDescription(), new DelegatedProperty<string>(() => length.GetText(), value => length.SetText(value), (NameValidatorHandler<string>)null, (Func<string[]>)null, () => length.ErrorMessage, () => ShowsLocation() || ShowsLinkSettings(), (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<Color>)null)));
        items.Add(new TreeItem(ResourceStrings.SizeStateWidthName(), locationItem, width.GetText(), string.Empty, Dorvetec.PropertyGridFeel.none, ResourceStrings.SizeStateWidthDescription(), new DelegatedProperty<string>(() => width.GetText(), value => width.SetText(value), (NameValidatorHandler<string>)null, (Func<string[]>)null, () => width.ErrorMessage, () => ShowsLocation() || ShowsLinkSettings(), (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<Color>)null)));
        items.Add(new TreeItem(ResourceStrings.SizeStateHeightName(), locationItem, height.GetText(), string.Empty, Dorvetec.PropertyGridFeel.none, ResourceStrings.SizeStateHeightDescription(), new DelegatedProperty<string>(() => height.GetText(), value => height.SetText(value), (NameValidatorHandler<string>)null, (Func<string[]>)null, () => height.ErrorMessage, () => ShowsLocation() || ShowsLinkSettings(), (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<Color>)null)));
        items.Add(new TreeItem(ResourceStrings.OrientationYawProp(), locationItem, yaw.GetText(), yaw.GetText(), Dorvetec.PropertyGridFeel.none, ResourceStrings.OrientationYawPropDesc(), new DelegatedProperty<string>(() => yaw.GetText(), value => yaw.SetText(value), (NameValidatorHandler<string>)null, (Func<string[]>)null, () => yaw.ErrorMessage, () => ShowsLocation(), (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<Color>)null)));
        // Button-edit item exposing the associated node collection for row editing; the setter is
        // the default delegate.
        items.Add(new TreeItem(ResourceStrings.AssociatedNodeLocationsProp(), locationItem, GetAssociatedNodesSummary(), GetAssociatedNodesSummary(), Dorvetec.PropertyGridFeel.buttonedit, ResourceStrings.AssociatedNodeLocationsPropDesc(), new DelegatedProperty<string>(() => GetAssociatedNodesSummary(), DelegatedProperty<string>.DefaultSetter, (NameValidatorHandler<string>)null, (Func<string[]>)null, (Func<string>)null, () => ShowsAssociatedNodes(), (Func<bool>)null, () => associatedNodes, (Func<Color>)null)));
        // Link node items go in a subcategory whose path is built from the main category's display
        // name.
        TreeItem linkCategory = items.FindOrAdd(category.DisplayName + "/" + ResourceStrings.CategoryName_ObjectInstanceProperty_LinkNodes);
        items.Add(new TreeItem(ResourceStrings.AutoCreateLinkStartingNodeProp(), linkCategory, startingNode.GetNameText(), startingNode.GetNameText(), Dorvetec.PropertyGridFeel.editlist, ResourceStrings.AutoCreateLinkStartingNodePropDesc(), CreateNodeReferenceItem(startingNode)));
        items.Add(new TreeItem(ResourceStrings.AutoCreateLinkEndingNodeProp(), linkCategory, endingNode.GetNameText(), endingNode.GetNameText(), Dorvetec.PropertyGridFeel.editlist, ResourceStrings.AutoCreateLinkEndingNodePropDesc(), CreateNodeReferenceItem(endingNode)));
        // Vertex items exist only for table columns, because vertex values come from related
        // detail-table rows.
        if (IsTableColumn())
        {
            TreeItem vertexCategory = items.FindOrAdd(category.DisplayName + "/" + ResourceStrings.CategoryName_ObjectInstanceProperty_LinkVertices);
            items.Add(new TreeItem(ResourceStrings.AutoCreateLinkVertexXProp(), vertexCategory, vertexX.GetText(), vertexX.GetText(), Dorvetec.PropertyGridFeel.editlist, ResourceStrings.AutoCreateLinkVertexXPropDesc(), new DelegatedProperty<string>(() => vertexX.GetText(), value => vertexX.SetText(value), (NameValidatorHandler<string>)null, () => GetAssociatedNodeNames(), () => vertexX.ErrorMessage, () => ShowsLinkSettings() && GetLocationType() == LocationTypeEnum.Cartesian, (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<Color>)null)));
            items.Add(new TreeItem(ResourceStrings.AutoCreateLinkVertexYProp(), vertexCategory, vertexY.GetText(), vertexY.GetText(), Dorvetec.PropertyGridFeel.editlist, ResourceStrings.AutoCreateLinkVertexYPropDesc(), new DelegatedProperty<string>(() => vertexY.GetText(), value => vertexY.SetText(value), (NameValidatorHandler<string>)null, () => GetAssociatedNodeNames(), () => vertexY.ErrorMessage, () => ShowsLinkSettings() && GetLocationType() == LocationTypeEnum.Cartesian, (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<Color>)null)));
            items.Add(new TreeItem(ResourceStrings.AutoCreateLinkVertexZProp(), vertexCategory, vertexZ.GetText(), vertexZ.GetText(), Dorvetec.PropertyGridFeel.editlist, ResourceStrings.AutoCreateLinkVertexZPropDesc(), new DelegatedProperty<string>(() => vertexZ.GetText(), value => vertexZ.SetText(value), (NameValidatorHandler<string>)null, () => GetAssociatedNodeNames(), () => vertexZ.ErrorMessage, () => ShowsLinkSettings() && GetLocationType() == LocationTypeEnum.Cartesian, (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<Color>)null)));
            // The geographic items reuse the same vertex fields: latitude edits vertexX, longitude
            // edits vertexZ and elevation edits vertexY, matching the axis layout in GetLocations
            // and ApplyVertices.
            items.Add(new TreeItem(ResourceStrings.AutoCreateLinkVertexLatitudeProp(), vertexCategory, vertexX.GetText(), vertexX.GetText(), Dorvetec.PropertyGridFeel.editlist, ResourceStrings.AutoCreateLinkVertexLatitudePropDesc(), new DelegatedProperty<string>(() => vertexX.GetText(), value => vertexX.SetText(value), (NameValidatorHandler<string>)null, () => GetAssociatedNodeNames(), () => vertexX.ErrorMessage, () => ShowsLinkSettings() && GetLocationType() == LocationTypeEnum.Geographic, (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<Color>)null)));
            items.Add(new TreeItem(ResourceStrings.AutoCreateLinkVertexLongitudeProp(), vertexCategory, vertexZ.GetText(), vertexZ.GetText(), Dorvetec.PropertyGridFeel.editlist, ResourceStrings.AutoCreateLinkVertexLongitudePropDesc(), new DelegatedProperty<string>(() => vertexZ.GetText(), value => vertexZ.SetText(value), (NameValidatorHandler<string>)null, () => GetAssociatedNodeNames(), () => vertexZ.ErrorMessage, () => ShowsLinkSettings() && GetLocationType() == LocationTypeEnum.Geographic, (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<Color>)null)));
            items.Add(new TreeItem(ResourceStrings.AutoCreateLinkVertexElevationProp(), vertexCategory, vertexY.GetText(), vertexY.GetText(), Dorvetec.PropertyGridFeel.editlist, ResourceStrings.AutoCreateLinkVertexElevationPropDesc(), new DelegatedProperty<string>(() => vertexY.GetText(), value => vertexY.SetText(value), (NameValidatorHandler<string>)null, () => GetAssociatedNodeNames(), () => vertexY.ErrorMessage, () => ShowsLinkSettings() && GetLocationType() == LocationTypeEnum.Geographic, (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<Color>)null)));
        }
        return items;
    }

    /// <summary>
    /// Table columns are offered only None and AutoCreate; other owners get all four modes.
    /// </summary>
    private string[] GetInstantiationChoices()
    {
        if (IsTableColumn())
            return new string[2]
            {
                InstantiationNone.ToString(),
                InstantiationAutoCreate.ToString()
            };
        return new string[4]
        {
            InstantiationNone.ToString(),
            InstantiationSpecific.ToString(),
            InstantiationAutoCreate.ToString(),
            InstantiationAutoCreateAlternate.ToString()
        };
    }

    /// <summary>
    /// Symbol index applies to resolved definitions that are neither nodes nor links, or to per-row
    /// types, and only in the auto-create modes.
    /// </summary>
    private bool ShowsSymbolIndex()
    {
        return (objectDefinition != null && !(objectDefinition is NodeObject) && !(objectDefinition is LinkElement) || objectTypeProperty != null) && (DefaultValueInstantiation == InstantiationAutoCreate || DefaultValueInstantiation == InstantiationAutoCreateAlternate);
    }

    /// <summary>
    /// Location type applies whenever some type is known, either resolved or per row, in the
    /// auto-create modes.
    /// </summary>
    private bool ShowsLocationType()
    {
        return (objectDefinition != null || objectTypeProperty != null) && (DefaultValueInstantiation == InstantiationAutoCreate || DefaultValueInstantiation == InstantiationAutoCreateAlternate);
    }

    /// <summary>
    /// Location applies to non-link definitions or per-row types in the auto-create modes; links
    /// use ShowsLinkSettings instead.
    /// </summary>
    private bool ShowsLocation()
    {
        return (objectDefinition != null && !(objectDefinition is LinkElement) || objectTypeProperty != null) && (DefaultValueInstantiation == InstantiationAutoCreate || DefaultValueInstantiation == InstantiationAutoCreateAlternate);
    }

    /// <summary>
    /// Link settings apply to link definitions or per-row types in the auto-create modes, so a
    /// per-row type shows both location and link items.
    /// </summary>
    private bool ShowsLinkSettings()
    {
        return (objectDefinition != null && objectDefinition is LinkElement || objectTypeProperty != null) && (DefaultValueInstantiation == InstantiationAutoCreate || DefaultValueInstantiation == InstantiationAutoCreateAlternate);
    }

    /// <summary>
    /// Associated nodes need a definition whose exact type is FixedObjectDefinition (subclasses do
    /// not qualify) or a per-row type, in the auto-create modes.
    /// </summary>
    private bool ShowsAssociatedNodes()
    {
        return (objectDefinition != null && objectDefinition.GetType() == typeof(FixedObjectDefinition) || objectTypeProperty != null) && (DefaultValueInstantiation == InstantiationAutoCreate || DefaultValueInstantiation == InstantiationAutoCreateAlternate);
    }

    /// <summary>
    /// A new provider is created on each access.
    /// </summary>
    internal override IValueLookup ValueProvider
    {
        get
        {
            return new ReferenceValueProvider(this, null);
        }
    }

    public override string GetGridObjectDescription()
    {
        return ResourceStrings.ObjectInstancePropertyClassDescription();
    }

    /// <summary>
    /// Beyond the base rule, accepts transporter properties when this category is Transporter,
    /// Entity, Agent or Any. Node and destination properties are accepted when it is Node or Any.
    /// Another object reference property is accepted when its category satisfies this one: for this
    /// = Agent, a reference of category Entity qualifies.
    /// </summary>
    public override bool QualifyAsValidReference(PropertyDefinition property)
    {
        if (base.QualifyAsValidReference(property))
        {
            if (property is Definitions.TransporterPropertyDefinition)
            {
                if (GetObjectType() == ValidObjectType.Transporter || GetObjectType() == ValidObjectType.Entity || GetObjectType() == ValidObjectType.Agent || GetObjectType() == ValidObjectType.Any)
                    return true;
            }
            if (property is Definitions.NodePropertyDefinition || property is DestinationPropertyDefinition)
            {
                if (GetObjectType() == ValidObjectType.Node || GetObjectType() == ValidObjectType.Any)
                    return true;
            }
            // The call runs on the other property, so its objectType is tested against this
            // property's requested category.
            return property is ObjectReferenceProperty reference && reference.IsCompatibleWith(objectType);
        }
        return false;
    }

    /// <summary>
    /// Omits defaults: category Any, no filter, empty type name and instantiation None. The
    /// definition hint is registered only for a resolved definition, so the reader can find it
    /// without the name. Symbol index is written only when it applies.
    /// </summary>
    protected override void WriteXmlAttributes(XmlWriter writer, ItemsDocumentWriter document, ContextFlags flags)
    {
        if (GetObjectType() != ValidObjectType.Any)
            XmlFormatter.WriteAttribute(writer, "ValidObjectType", GetObjectType().ToString());
        if (FilterToResources)
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "FilterMode", "Resources");
        if (!string.IsNullOrWhiteSpace(ObjectTypeName))
        {
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "ObjectTypeName", ObjectTypeName);
            if (objectDefinition != null)
                XmlFormatter.WriteAttributeIfNotEmpty(writer, "ObjectTypeDefinitionHint", document.RegisterDefinition(objectDefinition));
        }
        if (DefaultValueInstantiation != InstantiationNone)
            XmlFormatter.WriteEnumAttribute<GalteZa.DefaultValueInstantiation>(writer, "DefaultValueInstantiation", DefaultValueInstantiation);
        if (ShowsSymbolIndex())
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "SymbolIndex", symbolIndex.GetText());
        // When the offset is written as one point, the location type is left out;
        // GetInitialObjectOffset only returns a value in Cartesian mode, which is the
        // constructor's default.
        if (GetInitialObjectOffset().HasValue)
            XmlFormatter.WritePoint3Attribute(writer, "InitialObjectOffset", GetInitialObjectOffset().Value);
        else
        {
            XmlFormatter.WriteEnumAttribute<LocationTypeEnum>(writer, "LocationType", locationType);
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "InitialOffsetX", offsetX.GetText());
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "InitialOffsetY", offsetY.GetText());
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "InitialOffsetZ", offsetZ.GetText());
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "InitialLatitude", latitude.GetText());
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "InitialLongitude", longitude.GetText());
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "InitialElevation", elevation.GetText());
        }
        XmlFormatter.WriteAttributeIfNotEmpty(writer, "InitialYaw", yaw.GetText());
        XmlFormatter.WriteAttributeIfNotEmpty(writer, "InitialLength", length.GetText());
        XmlFormatter.WriteAttributeIfNotEmpty(writer, "InitialWidth", width.GetText());
        XmlFormatter.WriteAttributeIfNotEmpty(writer, "InitialHeight", height.GetText());
        XmlFormatter.WriteAttributeIfNotEmpty(writer, "LinkStartingNode", startingNode.GetNameText());
        XmlFormatter.WriteAttributeIfNotEmpty(writer, "LinkEndingNode", endingNode.GetNameText());
        XmlFormatter.WriteAttributeIfNotEmpty(writer, "LinkVertexX", vertexX.GetText());
        XmlFormatter.WriteAttributeIfNotEmpty(writer, "LinkVertexY", vertexY.GetText());
        XmlFormatter.WriteAttributeIfNotEmpty(writer, "LinkVertexZ", vertexZ.GetText());
        base.WriteXmlAttributes(writer, document, flags);
    }

    protected override void WriteXmlBody(XmlWriter writer, ItemsDocumentWriter document)
    {
        GetAssociatedNodes().WriteXml(writer, document);
        base.WriteXmlBody(writer, document);
    }

    /// <summary>
    /// During a paste the type name goes through the setter and resolves at once. Other loads store
    /// the raw name with a provisional error that a resolvable definition hint clears. Anything
    /// still unresolved is retried through ResolveObjectTypeIfPending, for example from
    /// NotifyPropertyLoaded.
    /// </summary>
    protected override void ReadXmlAttributes(XmlReader reader, XmlReadContext context, ContextFlags flags)
    {
        XmlFormatter.ReadBoolAttribute<ValidObjectType>(reader, "ValidObjectType", value => objectType = value);
        XmlFormatter.ReadBoolAttribute(reader, "FilterMode", (string value) => filterToResources = StringExtensions.IsSameIgnoreCase(value, "Resources"));
        if (context.GetImportMode() == XmlReadContext.ImportMode.Paste)
            XmlFormatter.ReadBoolAttribute(reader, "ObjectTypeName", (string value) => ObjectTypeName = value);
        else
        {
            XmlFormatter.ReadBoolAttribute(reader, "ObjectTypeName", (string value) => objectTypeName = value);
            // Set before the hint is read so that a missing or unresolvable hint leaves the error
            // in place.
            if (!string.IsNullOrWhiteSpace(objectTypeName))
                objectTypeError = "Could not find definition";
            XmlFormatter.ReadBoolAttribute(reader, "ObjectTypeDefinitionHint", (string value) =>
            {
                objectDefinition = context.FindDefinition(value, context, (ProjectInfo)null, false, true);
                if (objectDefinition == null)
                    return;
                objectTypeError = null;
            });
        }
        // Goes through the property setter, so loading also runs SetDefaultValueInstantiation with
        // its change signals and validation.
        XmlFormatter.ReadBoolAttribute<GalteZa.DefaultValueInstantiation>(reader, "DefaultValueInstantiation", value => DefaultValueInstantiation = value);
        XmlFormatter.ReadBoolAttribute(reader, "SymbolIndex", (string value) => symbolIndex.SetText(value));
        // Read before LocationType; SetInitialObjectOffset then sees the Cartesian default, which
        // is the only mode in which the combined attribute is written.
        XmlFormatter.ReadBoolAttribute(reader, "InitialObjectOffset", (Direction3D value) => SetInitialObjectOffset(value));
        XmlFormatter.ReadBoolAttribute<LocationTypeEnum>(reader, "LocationType", value => locationType = value);
        XmlFormatter.ReadBoolAttribute(reader, "InitialOffsetX", (string value) => offsetX.SetText(value));
        XmlFormatter.ReadBoolAttribute(reader, "InitialOffsetY", (string value) => offsetY.SetText(value));
        XmlFormatter.ReadBoolAttribute(reader, "InitialOffsetZ", (string value) => offsetZ.SetText(value));
        XmlFormatter.ReadBoolAttribute(reader, "InitialLatitude", (string value) => latitude.SetText(value));
        XmlFormatter.ReadBoolAttribute(reader, "InitialLongitude", (string value) => longitude.SetText(value));
        XmlFormatter.ReadBoolAttribute(reader, "InitialElevation", (string value) => elevation.SetText(value));
        XmlFormatter.ReadBoolAttribute(reader, "InitialYaw", (string value) => yaw.SetText(value));
        XmlFormatter.ReadBoolAttribute(reader, "InitialLength", (string value) => length.SetText(value));
        XmlFormatter.ReadBoolAttribute(reader, "InitialWidth", (string value) => width.SetText(value));
        XmlFormatter.ReadBoolAttribute(reader, "InitialHeight", (string value) => height.SetText(value));
        XmlFormatter.ReadBoolAttribute(reader, "LinkStartingNode", (string value) => startingNode.SetName(value));
        XmlFormatter.ReadBoolAttribute(reader, "LinkEndingNode", (string value) => endingNode.SetName(value));
        XmlFormatter.ReadBoolAttribute(reader, "LinkVertexX", (string value) => vertexX.SetText(value));
        XmlFormatter.ReadBoolAttribute(reader, "LinkVertexY", (string value) => vertexY.SetText(value));
        XmlFormatter.ReadBoolAttribute(reader, "LinkVertexZ", (string value) => vertexZ.SetText(value));
        base.ReadXmlAttributes(reader, context, flags);
    }

    /// <summary>
    /// Child elements are offered to the associated node collection first, and only unclaimed ones
    /// reach the base reader.
    /// </summary>
    protected override bool ReadXmlBody(XmlReader reader, XmlReadContext context, INameValidator validator)
    {
        if (GetAssociatedNodes().ReadXml(reader, context))
            return true;
        return base.ReadXmlBody(reader, context, validator);
    }

    /// <summary>
    /// A resolved definition wins, then the category's standard definition, then the base value;
    /// sealed so subclasses can only change the category mapping.
    /// </summary>
    public sealed override ElementDefinition ElementReferenceValueType
    {
        get
        {
            if (objectDefinition != null)
                return objectDefinition;
            return ElementReferenceValueTypeCore ?? base.ElementReferenceValueType;
        }
    }

    /// <summary>
    /// Maps each category to its standard definition from Services; unknown values give null so the
    /// base value is used.
    /// </summary>
    protected virtual ElementDefinition ElementReferenceValueTypeCore
    {
        get
        {
            switch (objectType)
            {
                case ValidObjectType.Any:
                    return Storage.ObjectDefinition.GetDefinition(Services);
                case ValidObjectType.Agent:
                    return NestedCollection.GetOrAddDefinition(Services);
                case ValidObjectType.Entity:
                    return EntityDefinition.GetOrAddDefinition(Services);
                case ValidObjectType.Transporter:
                    return TransporterDefinition.GetOrAddDefinition(Services);
                case ValidObjectType.Fixed:
                    return FixedObjectDefinition.GetOrCreate(Services);
                case ValidObjectType.Node:
                    return NodeObject.GetOrCreate(Services);
                case ValidObjectType.Link:
                    return LinkElement.GetOrCreate(Services);
                default:
                    return null;
            }
        }
    }

    public override Dorvetec.ListType? TableColumnListType
    {
        get
        {
            return Dorvetec.ListType.Object;
        }
    }

    /// <summary>
    /// Only FilterToResources is copied here before the base copy; the object type and the
    /// auto-create settings are not copied by this override.
    /// </summary>
    public override void CopyFrom(PropertyDefinition property)
    {
        if (property is ObjectReferenceProperty reference)
            FilterToResources = reference.FilterToResources;
        base.CopyFrom(property);
    }

    /// <summary>
    /// True when any setting is bound to a property, a node name is set, or an associated
    /// definition has a bound value. Literal numbers alone do not count.
    /// </summary>
    internal bool HasNonDefaultValues()
    {
        return symbolIndex.HasProperty() || offsetX.HasProperty() || offsetY.HasProperty() || offsetZ.HasProperty() || latitude.HasProperty() || longitude.HasProperty() || elevation.HasProperty() || yaw.HasProperty() || length.HasProperty() || width.HasProperty() || height.HasProperty() || !string.IsNullOrEmpty(startingNode.GetNameText()) || !string.IsNullOrEmpty(endingNode.GetNameText()) || vertexX.HasProperty() || vertexY.HasProperty() || vertexZ.HasProperty() || GetAssociatedNodes().HasChanges();
    }

    /// <summary>
    /// The type name is re-resolved on a partial refresh or while it is in error. Each setting then
    /// re-parses itself under the same condition, so errors clear once their targets exist.
    /// </summary>
    public override void Refresh(RefreshReason reason)
    {
        if (reason == RefreshReason.Partial || objectTypeError != null)
            ObjectTypeName = ObjectTypeName;
        symbolIndex.Refresh(reason);
        offsetX.Refresh(reason);
        offsetY.Refresh(reason);
        offsetZ.Refresh(reason);
        latitude.Refresh(reason);
        longitude.Refresh(reason);
        elevation.Refresh(reason);
        yaw.Refresh(reason);
        length.Refresh(reason);
        width.Refresh(reason);
        height.Refresh(reason);
        startingNode.RefreshNode(reason);
        endingNode.RefreshNode(reason);
        vertexX.Refresh(reason);
        vertexY.Refresh(reason);
        vertexZ.Refresh(reason);
        GetAssociatedNodes().RefreshNodes(reason);
        base.Refresh(reason);
    }

    /// <summary>
    /// Re-resolves only when the changed library definition is the one referenced here.
    /// </summary>
    public override void UpdateForParentObjectLibraryDefinitionChange(Storage.ObjectDefinition definition, ChangeScope scope)
    {
        if (definition == objectDefinition)
            ObjectTypeName = ObjectTypeName;
        base.UpdateForParentObjectLibraryDefinitionChange(definition, scope);
    }

    /// <summary>
    /// Only the vertex values and associated nodes can bind to other tables, so only they react to
    /// a table change.
    /// </summary>
    public override void UpdateForParentObjectTableChange(BoundTable table, ChangeScope scope)
    {
        vertexX.UpdateForTable(table, scope);
        vertexY.UpdateForTable(table, scope);
        vertexZ.UpdateForTable(table, scope);
        GetAssociatedNodes().UpdateForTable(table, scope);
        base.UpdateForParentObjectTableChange(table, scope);
    }

    /// <summary>
    /// Each setting re-parses if it was bound to the changed column or is in error. The type name
    /// re-resolves when the column is the object-type property itself.
    /// </summary>
    public override void UpdateForParentObjectTableColumnChange(BoundTable table, PropertyDefinition column, ChangeScope scope)
    {
        symbolIndex.UpdateForTableColumn(table, column, scope);
        offsetX.UpdateForTableColumn(table, column, scope);
        offsetY.UpdateForTableColumn(table, column, scope);
        offsetZ.UpdateForTableColumn(table, column, scope);
        latitude.UpdateForTableColumn(table, column, scope);
        longitude.UpdateForTableColumn(table, column, scope);
        elevation.UpdateForTableColumn(table, column, scope);
        yaw.UpdateForTableColumn(table, column, scope);
        length.UpdateForTableColumn(table, column, scope);
        width.UpdateForTableColumn(table, column, scope);
        height.UpdateForTableColumn(table, column, scope);
        startingNode.UpdateForTableColumn(table, column, scope);
        endingNode.UpdateForTableColumn(table, column, scope);
        vertexX.UpdateForTableColumn(table, column, scope);
        vertexY.UpdateForTableColumn(table, column, scope);
        vertexZ.UpdateForTableColumn(table, column, scope);
        GetAssociatedNodes().UpdateForTableColumn(table, column, scope);
        if (column == objectTypeProperty)
            ObjectTypeName = ObjectTypeName;
        base.UpdateForParentObjectTableColumnChange(table, column, scope);
    }

    /// <summary>
    /// Same pattern as the column handler, for property definitions of the parent object.
    /// </summary>
    public override void UpdateForParentObjectPropertyChange(PropertyDefinition property, ChangeScope scope)
    {
        symbolIndex.UpdateForProperty(property, scope);
        offsetX.UpdateForProperty(property, scope);
        offsetY.UpdateForProperty(property, scope);
        offsetZ.UpdateForProperty(property, scope);
        latitude.UpdateForProperty(property, scope);
        longitude.UpdateForProperty(property, scope);
        elevation.UpdateForProperty(property, scope);
        yaw.UpdateForProperty(property, scope);
        length.UpdateForProperty(property, scope);
        width.UpdateForProperty(property, scope);
        height.UpdateForProperty(property, scope);
        startingNode.UpdateForProperty(property, scope);
        endingNode.UpdateForProperty(property, scope);
        vertexX.UpdateForProperty(property, scope);
        vertexY.UpdateForProperty(property, scope);
        vertexZ.UpdateForProperty(property, scope);
        GetAssociatedNodes().UpdateForProperty(property, scope);
        if (property == objectTypeProperty)
            ObjectTypeName = ObjectTypeName;
        base.UpdateForParentObjectPropertyChange(property, scope);
    }

    /// <summary>
    /// Passes the exported location, yaw and size to every location and size setting;
    /// ApplyToInstance's own guard decides whether the instance is written. Geographic values come
    /// from projecting the same world location.
    /// </summary>
    public void ApplyLocationToValues(IExportContext2 context, TableRow row, PropertyInstance instance)
    {
        offsetX.ApplyToInstance(instance, context.Location.X);
        offsetY.ApplyToInstance(instance, context.Location.Y);
        offsetZ.ApplyToInstance(instance, context.Location.Z);
        DorvetecTypes.GeographicPoint geographicPoint = GetRunSetup(context).GetGeographicPoint().FromWorldPosition(context.Location.ToVector3());
        latitude.ApplyToInstance(instance, geographicPoint.Latitude);
        longitude.ApplyToInstance(instance, geographicPoint.Longitude);
        elevation.ApplyToInstance(instance, context.Location.Y);
        yaw.ApplyToInstance(instance, context.Yaw);
        length.ApplyToInstance(instance, context.Size.Depth);
        width.ApplyToInstance(instance, context.Size.Width);
        height.ApplyToInstance(instance, context.Size.Height);
    }

    public override void CollectReferencedObjects(IReferenceCollector collector)
    {
        if (objectDefinition != null)
            collector.ObjectReferenced(objectDefinition);
        base.CollectReferencedObjects(collector);
    }

    /// <summary>
    /// By this point the group is loaded, so a name read from XML can be resolved before the base
    /// notification.
    /// </summary>
    public override void NotifyPropertyLoaded()
    {
        ResolveObjectTypeIfPending();
        base.NotifyPropertyLoaded();
    }

    /// <summary>
    /// Event1 only when instantiation is one of the auto-create modes and this property is a table
    /// column; for example, IndependentLocal on a table column, or auto-create outside a table,
    /// gives Event0.
    /// </summary>
    public TableEventKind GetReferenceMode()
    {
        if (DefaultValueInstantiation != InstantiationAutoCreate && DefaultValueInstantiation != InstantiationAutoCreateAlternate || !IsTableColumn())
            return TableEventKind.Event0;
        return TableEventKind.Event1;
    }

    /// <summary>
    /// In Event1 mode, edits to detail-table cells that the vertex or associated node settings
    /// refer to are claimed here; everything else goes to the base rule.
    /// </summary>
    public override bool InstanceTakesNotifyCousinDetailTablePropertySetToNewValueByUser(PropertyInstance instance)
    {
        if (GetReferenceMode() == TableEventKind.Event1)
        {
            if (vertexX.IsReferenceTo(instance) || vertexY.IsReferenceTo(instance) || vertexZ.IsReferenceTo(instance))
                return true;
            foreach (AssociatedNodeDefinition associatedNode in GetAssociatedNodes())
            {
                if (associatedNode.HasNodeChanges(instance))
                    return true;
            }
        }
        return base.InstanceTakesNotifyCousinDetailTablePropertySetToNewValueByUser(instance);
    }

    /// <summary>
    /// Same claim for row changes in a detail table that a vertex or associated node setting reads
    /// from.
    /// </summary>
    public override bool InstanceTakesNotifyCousinDetailTableRowsChanged(BoundTable table)
    {
        if (GetReferenceMode() == TableEventKind.Event1)
        {
            if (vertexX.IsFromTable(table) || vertexY.IsFromTable(table) || vertexZ.IsFromTable(table))
                return true;
            foreach (AssociatedNodeDefinition associatedNode in GetAssociatedNodes())
            {
                if (associatedNode.IsAffectedBy(table))
                    return true;
            }
        }
        return base.InstanceTakesNotifyCousinDetailTableRowsChanged(table);
    }

    /// <summary>
    /// Only notifies subscribers; the base implementation is not called.
    /// </summary>
    public override void NotifyPropertyRemoved()
    {
        propertyRemoved?.Invoke(this, EventArgs.Empty);
    }

    public void AddPropertyRemoved(EventHandler handler)
    {
        propertyRemoved += handler;
    }

    public void RemovePropertyRemoved(EventHandler handler)
    {
        propertyRemoved -= handler;
    }

    /// <summary>
    /// Non-Cartesian labels map vertex X to latitude, Y to elevation and Z to longitude, matching
    /// the geographic vertex items and GetLocations.
    /// </summary>
    private string GetVertexXLabel()
    {
        if (GetLocationType() != LocationTypeEnum.Cartesian)
            return ResourceStrings.AutoCreateLinkVertexLatitudeProp();
        return ResourceStrings.AutoCreateLinkVertexXProp();
    }

    private string GetVertexYLabel()
    {
        if (GetLocationType() != LocationTypeEnum.Cartesian)
            return ResourceStrings.AutoCreateLinkVertexElevationProp();
        return ResourceStrings.AutoCreateLinkVertexYProp();
    }

    private string GetVertexZLabel()
    {
        if (GetLocationType() != LocationTypeEnum.Cartesian)
            return ResourceStrings.AutoCreateLinkVertexLongitudeProp();
        return ResourceStrings.AutoCreateLinkVertexZProp();
    }

    /// <summary>
    /// Builds the grid binding for a link node reference. Choices come from the owner's
    /// GetDefinitionNames, and the item is visible only when link settings apply. The context
    /// delegate records a change only if the resolved property actually changed and the owner is in
    /// Event1 mode.
    /// </summary>
    private static IGridPropertyItem CreateNodeReferenceItem(NodeReference2 reference)
    {
        return new RestorableProperty<string>(() => reference.GetNameText(), value => reference.SetName(value), (NameValidatorHandler<string>)null, () => reference.GetOwner().GetDefinitionNames(), () => reference.GetValidationMessage(), () => reference.GetOwner().ShowsLinkSettings(), (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<Color>)null, (value, context) =>
        {
            PropertyDefinition previous = reference.GetReferencedProperty();
            reference.SetName(value.ToString());
            PropertyDefinition current = reference.GetReferencedProperty();
            ObjectReferenceProperty owner = reference.GetOwner();
            // An unchanged resolution, or a mode other than Event1, records nothing and returns
            // null.
            if (previous != current && owner.GetReferenceMode() == TableEventKind.Event1)
                return owner.Group.RecordChange(owner, owner.Group, previous, current, context);
            return null;
        });
    }

    /// <summary>
    /// One associated node entry: a list of node names with matching coordinates, either literal or
    /// read from related detail rows. All its settings allow cross-table access and report errors
    /// against this entry rather than against the owner.
    /// </summary>
    public class AssociatedNodeDefinition : IGridObject
    {
        private const Dorvetec.PropertyGridFeel EditableGridFeel = Dorvetec.PropertyGridFeel.none;
        private readonly ObjectReferenceProperty owner;
        private readonly TextValueProperty nodeName;
        private readonly NumericValueProperty x;
        private readonly NumericValueProperty y;
        private readonly NumericValueProperty z;
        private readonly NumericValueProperty latitude;
        private readonly NumericValueProperty longitude;
        private readonly NumericValueProperty elevation;
        private LocationTypeEnum locationType;
        private const string ElementName = "AssociatedNodeReference";

        public AssociatedNodeDefinition(ObjectReferenceProperty owner)
        {
            this.owner = owner;
            // A text setting falls back to its literal text, so a name not matching any property
            // is taken as the node name itself.
            nodeName = new TextValueProperty(GetOwner(), () => ResourceStrings.AssociatedNodeLocationsProp(), ValuePropertyBase<PropertyDefinition, PropertyInstance, string, string>.ValuePurpose.NodeName, true, this);
            x = new NumericValueProperty(GetOwner(), () => ResourceStrings.LocationXProp(), ValuePropertyBase<NumericProperty, UnitizedNumericProperty, double?, double>.ValuePurpose.Location, true, this);
            y = new NumericValueProperty(GetOwner(), () => ResourceStrings.LocationYProp(), ValuePropertyBase<NumericProperty, UnitizedNumericProperty, double?, double>.ValuePurpose.Location, true, this);
            z = new NumericValueProperty(GetOwner(), () => ResourceStrings.LocationZProp(), ValuePropertyBase<NumericProperty, UnitizedNumericProperty, double?, double>.ValuePurpose.Location, true, this);
            latitude = new NumericValueProperty(GetOwner(), () => ResourceStrings.LocationLatitudeProp(), ValuePropertyBase<NumericProperty, UnitizedNumericProperty, double?, double>.ValuePurpose.Location, true, this);
            longitude = new NumericValueProperty(GetOwner(), () => ResourceStrings.LocationLongitudeProp(), ValuePropertyBase<NumericProperty, UnitizedNumericProperty, double?, double>.ValuePurpose.Location, true, this);
            elevation = new NumericValueProperty(GetOwner(), () => ResourceStrings.LocationElevationProp(), ValuePropertyBase<NumericProperty, UnitizedNumericProperty, double?, double>.ValuePurpose.Location, true, this);
        }

        private ObjectReferenceProperty GetOwner()
        {
            return owner;
        }

        public string GetNodeNameText()
        {
            return nodeName.GetText();
        }

        public void SetNodeNameText(string value)
        {
            nodeName.SetText(value);
        }

        public string GetXText()
        {
            return x.GetText();
        }

        public void SetXText(string value)
        {
            x.SetText(value);
        }

        public string GetYText()
        {
            return y.GetText();
        }

        public void SetYText(string value)
        {
            y.SetText(value);
        }

        public string GetZText()
        {
            return z.GetText();
        }

        public void SetZText(string value)
        {
            z.SetText(value);
        }

        public string GetLatitudeText()
        {
            return latitude.GetText();
        }

        public void SetLatitudeText(string value)
        {
            latitude.SetText(value);
        }

        public string GetLongitudeText()
        {
            return longitude.GetText();
        }

        public void SetLongitudeText(string value)
        {
            longitude.SetText(value);
        }

        public string GetElevationText()
        {
            return elevation.GetText();
        }

        public void SetElevationText(string value)
        {
            elevation.SetText(value);
        }

        /// <summary>
        /// Takes one coordinate per array with the broadcast and padding rules of GetValueAt.
        /// </summary>
        private static LocationData GetPointAt(int index, double[] first, double[] second, double[] third)
        {
            double firstValue = GetValueAt(index, first);
            double secondValue = GetValueAt(index, second);
            double thirdValue = GetValueAt(index, third);
            return new LocationData(firstValue, secondValue, thirdValue);
        }

        /// <summary>
        /// Produces one result per node name, taking coordinates with GetValueAt. For example,
        /// names A, B, C with x [5], y [1, 2] and z [] give A(5, 1, 0), B(5, 2, 0) and C(5, 2, 0).
        /// Geographic entries read latitude into X, elevation into Y and longitude into Z, then
        /// project to world coordinates when run settings exist.
        /// </summary>
        internal AssociatedNodeResult[] GetNodeLocations(CollectionArgument argument, RunSetup3 runSetup)
        {
            // Without run settings from the caller, those of the owning instance's parent
            // coordinator are tried.
            if (runSetup == null)
                runSetup = argument.OwnerInstance?.Parent?.Coordinator?.GetRunSettings();
            string[] names = nodeName.GetValues(argument.GetRow());
            AssociatedNodeResult[] results = new AssociatedNodeResult[names.Length];
            if (GetLocationType() == LocationTypeEnum.Cartesian)
            {
                double[] xValues = x.GetValues(argument.GetRow());
                double[] yValues = y.GetValues(argument.GetRow());
                double[] zValues = z.GetValues(argument.GetRow());
                for (int index = 0; index < names.Length; ++index)
                {
                    LocationData location = GetPointAt(index, xValues, yValues, zValues);
                    results[index] = new AssociatedNodeResult(names[index], location);
                }
            }
            else
            {
                double[] latitudes = latitude.GetValues(argument.GetRow());
                double[] longitudes = longitude.GetValues(argument.GetRow());
                double[] elevations = elevation.GetValues(argument.GetRow());
                for (int index = 0; index < names.Length; ++index)
                {
                    // Elevation is passed as the middle array so it lands in Y, leaving latitude
                    // and longitude in X and Z for projection.
                    LocationData location = GetPointAt(index, latitudes, elevations, longitudes);
                    if (runSetup != null)
                    {
                        DorvetecTypes.Vector3 position = runSetup.GetGeographicPoint().ToWorldPosition(new DorvetecTypes.GeographicPoint(location.X, location.Z));
                        location = new LocationData(position.x, location.Y, position.z);
                    }
                    results[index] = new AssociatedNodeResult(names[index], location);
                }
            }
            return results;
        }

        /// <summary>
        /// Writes a node's current location into the related row whose name matches the node's
        /// referenced object; an unreferenced node or an unlisted name leaves everything unchanged.
        /// </summary>
        internal void ApplyLocation(FacilityNode node, CollectionArgument argument, RunSetup3 runSetup)
        {
            if (runSetup == null)
                runSetup = argument.OwnerInstance?.Parent?.Coordinator?.GetRunSettings();
            if (node.ReferencedObject == null)
                return;
            // The index in the name list is also the related-row index that SetRowValue writes to.
            int index = Array.IndexOf(nodeName.GetValues(argument.GetRow()), node.ReferencedObject.Name);
            if (index == -1)
                return;
            if (IsGeographic())
            {
                LocationData location = ToGeographic(node.Location, runSetup);
                latitude.SetRowValue(location.X, argument.GetRow(), index);
                elevation.SetRowValue(location.Y, argument.GetRow(), index);
                longitude.SetRowValue(location.Z, argument.GetRow(), index);
            }
            else
            {
                LocationData location = node.Location;
                x.SetRowValue(location.X, argument.GetRow(), index);
                y.SetRowValue(location.Y, argument.GetRow(), index);
                z.SetRowValue(location.Z, argument.GetRow(), index);
            }
        }

        /// <summary>
        /// Projects a world location to (latitude, Y, longitude) when geographic and run settings
        /// exist; otherwise it returns the input unchanged.
        /// </summary>
        private LocationData ToGeographic(LocationData location, RunSetup3 runSetup)
        {
            if (IsGeographic() && runSetup != null)
            {
                DorvetecTypes.GeographicPoint geographicPoint = runSetup.GetGeographicPoint().FromWorldPosition(location.ToVector3());
                return new LocationData(geographicPoint.Latitude, location.Y, geographicPoint.Longitude);
            }
            return location;
        }

        /// <summary>
        /// Null signals that this entry does not list the node, so the owner tries the next entry.
        /// </summary>
        internal LocationData? InterpolateNodeLocation(CollectionArgument argument, ExternalNodeElement externalNode, LocationData first, LocationData second, ToggleKind toggle)
        {
            if (Array.IndexOf(nodeName.GetValues(argument.GetRow()), externalNode.Name) != -1)
                return InterpolateValues(x, y, z, first, second, toggle);
            return null;
        }

        public LocationTypeEnum GetLocationType()
        {
            return locationType;
        }

        /// <summary>
        /// Uses the owner's group with a null check and passes the owner as the changed property.
        /// </summary>
        public void SetLocationType(LocationTypeEnum value)
        {
            locationType = value;
            GetOwner().Group?.RaiseLayoutChanged(GetOwner());
        }

        private bool IsCartesian()
        {
            return locationType == LocationTypeEnum.Cartesian;
        }

        private bool IsGeographic()
        {
            return locationType == LocationTypeEnum.Geographic;
        }

        public string GetGridObjectClassName()
        {
            return "Associated Node Auto-Create Definition";
        }

        public string GetGridObjectDescription()
        {
            return "Parameters to define the location of one or more associated nodes of an auto-create object.";
        }

        public string GetGridObjectInstanceName()
        {
            return "Associated Node Auto-Create Definition";
        }

        /// <summary>
        /// Builds this entry's grid items in its own category: name, location type, then both
        /// coordinate sets.
        /// </summary>
        public TreeItemList GetGridPropertyItemList(TreeItemList items, Bindings.ObjectDefinition propertyBagDefinition)
        {
            TreeItem category = items.FindOrAdd(ResourceStrings.AssociatedNodeCategoryName());
            DelegatedProperty<string> nodeNameItem = new DelegatedProperty<string>(() => nodeName.GetText(), value => nodeName.SetText(value), (NameValidatorHandler<string>)null, (Func<string[]>)null, (Func<string>)null, (Func<bool>)null, (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<Color>)null);
            nodeNameItem.SetColorFunc(() => nodeName.ErrorMessage);
            items.Add(new TreeItem(ResourceStrings.AssociatedNodeNameProp(), category, nodeName.GetText(), nodeName.GetText(), EditableGridFeel, ResourceStrings.AssociatedNodeNamePropDesc(), nodeNameItem));
            items.Add(new TreeItem(ResourceStrings.LocationTypeProp(), category, locationType, LocationTypeEnum.Cartesian, Dorvetec.PropertyGridFeel.list, ResourceStrings.LocationTypePropDesc(), new DelegatedProperty<LocationTypeEnum>(() => GetLocationType(), value => SetLocationType(value), (NameValidatorHandler<LocationTypeEnum>)null, (Func<string[]>)null, (Func<string>)null, (Func<bool>)null, (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<Color>)null)));
            DelegatedProperty<string> xItem = new DelegatedProperty<string>(() => x.GetText(), value => x.SetText(value), (NameValidatorHandler<string>)null, (Func<string[]>)null, (Func<string>)null, (Func<bool>)null, (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<Color>)null);
            xItem.SetColorFunc(() => x.ErrorMessage);
            xItem.SetColorFunc(() => IsCartesian());
            items.Add(new TreeItem(ResourceStrings.LocationXProp(), category, x.GetText(), x.GetText(), EditableGridFeel, ResourceStrings.LocationXPropDesc(), xItem));
            DelegatedProperty<string> yItem = new DelegatedProperty<string>(() => y.GetText(), value => y.SetText(value), (NameValidatorHandler<string>)null, (Func<string[]>)null, (Func<string>)null, (Func<bool>)null, (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<Color>)null);
            yItem.SetColorFunc(() => y.ErrorMessage);
            yItem.SetColorFunc(() => IsCartesian());
            items.Add(new TreeItem(ResourceStrings.LocationYProp(), category, y.GetText(), y.GetText(), EditableGridFeel, ResourceStrings.LocationYPropDesc(), yItem));
            DelegatedProperty<string> zItem = new DelegatedProperty<string>(() => z.GetText(), value => z.SetText(value), (NameValidatorHandler<string>)null, (Func<string[]>)null, (Func<string>)null, (Func<bool>)null, (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<Color>)null);
            zItem.SetColorFunc(() => z.ErrorMessage);
            zItem.SetColorFunc(() => IsCartesian());
            items.Add(new TreeItem(ResourceStrings.LocationZProp(), category, z.GetText(), z.GetText(), EditableGridFeel, ResourceStrings.LocationZPropDesc(), zItem));
            DelegatedProperty<string> latitudeItem = new DelegatedProperty<string>(() => latitude.GetText(), value => latitude.SetText(value), (NameValidatorHandler<string>)null, (Func<string[]>)null, (Func<string>)null, (Func<bool>)null, (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<Color>)null);
            latitudeItem.SetColorFunc(() => latitude.ErrorMessage);
            latitudeItem.SetColorFunc(() => IsGeographic());
            items.Add(new TreeItem(ResourceStrings.LocationLatitudeProp(), category, latitude.GetText(), latitude.GetText(), EditableGridFeel, ResourceStrings.LocationLatitudePropDesc(), latitudeItem));
            DelegatedProperty<string> longitudeItem = new DelegatedProperty<string>(() => longitude.GetText(), value => longitude.SetText(value), (NameValidatorHandler<string>)null, (Func<string[]>)null, (Func<string>)null, (Func<bool>)null, (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<Color>)null);
            longitudeItem.SetColorFunc(() => longitude.ErrorMessage);
            longitudeItem.SetColorFunc(() => IsGeographic());
            items.Add(new TreeItem(ResourceStrings.LocationLongitudeProp(), category, longitude.GetText(), longitude.GetText(), EditableGridFeel, ResourceStrings.LocationLongitudePropDesc(), longitudeItem));
            DelegatedProperty<string> elevationItem = new DelegatedProperty<string>(() => elevation.GetText(), value => elevation.SetText(value), (NameValidatorHandler<string>)null, (Func<string[]>)null, (Func<string>)null, (Func<bool>)null, (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<Color>)null);
            elevationItem.SetColorFunc(() => elevation.ErrorMessage);
            elevationItem.SetColorFunc(() => IsGeographic());
            items.Add(new TreeItem(ResourceStrings.LocationElevationProp(), category, elevation.GetText(), elevation.GetText(), EditableGridFeel, ResourceStrings.LocationElevationPropDesc(), elevationItem));
            return items;
        }

        /// <summary>
        /// True when the instance is a cell any of this entry's settings refers to.
        /// </summary>
        internal bool HasNodeChanges(PropertyInstance instance)
        {
            if (nodeName.IsReferenceTo(instance) || x.IsReferenceTo(instance) || y.IsReferenceTo(instance) || z.IsReferenceTo(instance) || latitude.IsReferenceTo(instance) || longitude.IsReferenceTo(instance) || elevation.IsReferenceTo(instance))
                return true;
            return false;
        }

        internal bool IsAffectedBy(BoundTable table)
        {
            if (nodeName.IsFromTable(table) || x.IsFromTable(table) || y.IsFromTable(table) || z.IsFromTable(table) || latitude.IsFromTable(table) || longitude.IsFromTable(table) || elevation.IsFromTable(table))
                return true;
            return false;
        }

        /// <summary>
        /// Shows the coordinate set for the current location type, each field in its ToString form.
        /// </summary>
        private string GetLocationText()
        {
            return GetLocationType() != LocationTypeEnum.Cartesian ? string.Format("{0}, {1}, {2}", latitude, longitude, elevation) : string.Format("{0}, {1}, {2}", x, y, z);
        }

        public override string ToString()
        {
            return string.Format("{0} {1} ({2})", nodeName, GetLocationType(), GetLocationText());
        }

        /// <summary>
        /// True when any setting is bound to a property; literals do not count.
        /// </summary>
        internal bool HasValues()
        {
            return nodeName.HasProperty() || x.HasProperty() || y.HasProperty() || z.HasProperty() || latitude.HasProperty() || longitude.HasProperty() || elevation.HasProperty();
        }

        internal void RefreshNodes(RefreshReason reason)
        {
            nodeName.Refresh(reason);
            x.Refresh(reason);
            y.Refresh(reason);
            z.Refresh(reason);
            latitude.Refresh(reason);
            longitude.Refresh(reason);
            elevation.Refresh(reason);
        }

        internal void UpdateForTable(BoundTable table, ChangeScope scope)
        {
            nodeName.UpdateForTable(table, scope);
            x.UpdateForTable(table, scope);
            y.UpdateForTable(table, scope);
            z.UpdateForTable(table, scope);
            latitude.UpdateForTable(table, scope);
            longitude.UpdateForTable(table, scope);
            elevation.UpdateForTable(table, scope);
        }

        internal void UpdateForTableColumn(BoundTable table, PropertyDefinition column, ChangeScope scope)
        {
            nodeName.UpdateForTableColumn(table, column, scope);
            x.UpdateForTableColumn(table, column, scope);
            y.UpdateForTableColumn(table, column, scope);
            z.UpdateForTableColumn(table, column, scope);
            latitude.UpdateForTableColumn(table, column, scope);
            longitude.UpdateForTableColumn(table, column, scope);
            elevation.UpdateForTableColumn(table, column, scope);
        }

        internal void UpdateForProperty(PropertyDefinition property, ChangeScope scope)
        {
            nodeName.UpdateForProperty(property, scope);
            x.UpdateForProperty(property, scope);
            y.UpdateForProperty(property, scope);
            z.UpdateForProperty(property, scope);
            latitude.UpdateForProperty(property, scope);
            longitude.UpdateForProperty(property, scope);
            elevation.UpdateForProperty(property, scope);
        }

        /// <summary>
        /// One element per entry; the location type is always written, and empty texts are skipped.
        /// </summary>
        internal void WriteXml(XmlWriter writer, ItemsDocumentWriter document)
        {
            writer.WriteStartElement(ElementName);
            XmlFormatter.WriteEnumAttribute<LocationTypeEnum>(writer, "LocationType", locationType);
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "NodeName", nodeName.GetText());
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "X", x.GetText());
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "Y", y.GetText());
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "Z", z.GetText());
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "Latitude", latitude.GetText());
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "Longitude", longitude.GetText());
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "Elevation", elevation.GetText());
            writer.WriteEndElement();
        }

        /// <summary>
        /// Returns null for any other element name so the collection's body reader can report that
        /// it did not handle it.
        /// </summary>
        internal static AssociatedNodeDefinition ReadXml(XmlReader reader, XmlReadContext context, ObjectReferenceProperty owner)
        {
            if (reader.Name == ElementName)
            {
                AssociatedNodeDefinition node = new AssociatedNodeDefinition(owner);
                node.ReadElement(reader, context);
                return node;
            }
            return null;
        }

        /// <summary>
        /// Reads all attributes from the outer reader; the element has no body.
        /// </summary>
        internal bool ReadElement(XmlReader reader, XmlReadContext context)
        {
            return XmlFormatter.ReadSimpleElement(reader, ElementName, new XmlFormatter.ReadAttributesHandler(elementReader =>
            {
                XmlFormatter.ReadBoolAttribute<LocationTypeEnum>(reader, "LocationType", value => locationType = value);
                XmlFormatter.ReadBoolAttribute(reader, "NodeName", (string value) => nodeName.SetText(value));
                XmlFormatter.ReadBoolAttribute(reader, "X", (string value) => x.SetText(value));
                XmlFormatter.ReadBoolAttribute(reader, "Y", (string value) => y.SetText(value));
                XmlFormatter.ReadBoolAttribute(reader, "Z", (string value) => z.SetText(value));
                XmlFormatter.ReadBoolAttribute(reader, "Latitude", (string value) => latitude.SetText(value));
                XmlFormatter.ReadBoolAttribute(reader, "Longitude", (string value) => longitude.SetText(value));
                XmlFormatter.ReadBoolAttribute(reader, "Elevation", (string value) => elevation.SetText(value));
            }), (XmlFormatter.ReadBodyHandler)null);
        }

        /// <summary>
        /// A single value is broadcast to every index. An index in range reads its own value, an
        /// empty array gives 0, and an index past the end repeats the last value. For example, [7]
        /// gives 7 everywhere, and [1, 2] gives 2 at index 5.
        /// </summary>
        internal static double GetValueAt(int index, double[] values)
        {
            if (values.Length == 1)
                return values[0];
            if (index < values.Length)
                return values[index];
            if (values.Length == 0)
                return 0.0;
            return values[values.Length - 1];
        }
    }

    /// <summary>
    /// Editable list of associated node entries owned by one ObjectReferenceProperty. It raises row
    /// events for the grid and forwards the owner's removal as Deleted.
    /// </summary>
    public class AssociatedNodeCollection : IGridObjectCollection, IEnumerable<IGridObject>, IEnumerable
    {
        private readonly ObjectReferenceProperty owner;
        private readonly List<AssociatedNodeDefinition> items = new List<AssociatedNodeDefinition>();
        private const string ElementName = "AssociatedNodeReferences";

        public AssociatedNodeCollection(ObjectReferenceProperty owner)
        {
            this.owner = owner;
        }

        private ObjectReferenceProperty GetOwner()
        {
            return owner;
        }

        private List<AssociatedNodeDefinition> GetItems()
        {
            return items;
        }

        /// <summary>
        /// Creates an entry bound to the owner, appends it, and reports the insert at the last
        /// index.
        /// </summary>
        public IGridObject AddNew()
        {
            AssociatedNodeDefinition item = new AssociatedNodeDefinition(GetOwner());
            GetItems().Add(item);
            RowInserted?.Invoke(this, new RowInsertedEventArgs(item, Count - 1));
            return item;
        }

        /// <summary>
        /// The item must be an AssociatedNodeDefinition or the cast throws; null is returned as the
        /// context result.
        /// </summary>
        public object Insert(int index, IGridObject item, object context)
        {
            GetItems().Insert(index, (AssociatedNodeDefinition)item);
            RowInserted?.Invoke(this, new RowInsertedEventArgs(item, index));
            return null;
        }

        /// <summary>
        /// Removes the first matching entry; the event is raised even if the entry was not present.
        /// </summary>
        public object Remove(IGridObject item, object context)
        {
            GetItems().Remove((AssociatedNodeDefinition)item);
            RowRemoved?.Invoke(this, new RowRemovedEventArgs(item));
            return null;
        }

        /// <summary>
        /// Both indexes must be in range; the event carries the original indexes.
        /// </summary>
        public void Swap(int first, int second)
        {
            AssociatedNodeDefinition item = GetItems()[first];
            GetItems()[first] = GetItems()[second];
            GetItems()[second] = item;
            RowsSwapped?.Invoke(this, new RowsSwappedEventArgs(first, second));
        }

        public int Count
        {
            get
            {
                return GetItems().Count;
            }
        }

        public string CollectionNameFormat
        {
            get
            {
                return "Auto-Created Object Associated Node Placement - {0}";
            }
        }

        /// <summary>
        /// The collection name never changes, so subscriptions are accepted and discarded.
        /// </summary>
        public event EventHandler CollectionNameChanged
        {
            add
            {
            }
            remove
            {
            }
        }

        public IGridObject this[int index]
        {
            get
            {
                return GetItems()[index];
            }
        }

        public void FinishEdits()
        {
        }

        public bool CanAdd
        {
            get
            {
                return true;
            }
        }

        public bool CanRemove
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The owning property identifies this collection to the grid.
        /// </summary>
        public object KeyObject
        {
            get
            {
                return GetOwner();
            }
        }

        private event EventHandler deleted;

        /// <summary>
        /// Each subscription also subscribes OnOwnerRemoved to the owner's removal event, so
        /// removing the owning property invokes the stored handlers.
        /// </summary>
        public event EventHandler Deleted
        {
            add
            {
                GetOwner().AddPropertyRemoved(OnOwnerRemoved);
                deleted += value;
            }
            remove
            {
                GetOwner().RemovePropertyRemoved(OnOwnerRemoved);
                deleted -= value;
            }
        }

        /// <summary>
        /// Re-raises the owner's removal with this collection as sender.
        /// </summary>
        private void OnOwnerRemoved(object sender, EventArgs e)
        {
            deleted?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler<RowInsertedEventArgs> RowInserted;

        public event EventHandler<RowRemovedEventArgs> RowRemoved;

        public event EventHandler<RowsSwappedEventArgs> RowsSwapped;

        public IEnumerator<IGridObject> GetEnumerator()
        {
            IEnumerable<IGridObject> gridObjects = GetItems();
            return gridObjects.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetItems().GetEnumerator();
        }

        /// <summary>
        /// True when any entry has a bound setting.
        /// </summary>
        internal bool HasChanges()
        {
            foreach (AssociatedNodeDefinition node in GetItems())
            {
                if (node.HasValues())
                    return true;
            }
            return false;
        }

        internal void RefreshNodes(RefreshReason reason)
        {
            foreach (AssociatedNodeDefinition node in GetItems())
                node.RefreshNodes(reason);
        }

        internal void UpdateForTable(BoundTable table, ChangeScope scope)
        {
            foreach (AssociatedNodeDefinition node in GetItems())
                node.UpdateForTable(table, scope);
        }

        internal void UpdateForTableColumn(BoundTable table, PropertyDefinition column, ChangeScope scope)
        {
            foreach (AssociatedNodeDefinition node in GetItems())
                node.UpdateForTableColumn(table, column, scope);
        }

        internal void UpdateForProperty(PropertyDefinition property, ChangeScope scope)
        {
            foreach (AssociatedNodeDefinition node in GetItems())
                node.UpdateForProperty(property, scope);
        }

        /// <summary>
        /// An empty collection writes no element at all, which the reader treats as empty.
        /// </summary>
        internal void WriteXml(XmlWriter writer, ItemsDocumentWriter document)
        {
            if (Count == 0)
                return;
            writer.WriteStartElement(ElementName);
            foreach (AssociatedNodeDefinition node in GetItems())
                node.WriteXml(writer, document);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Appends each recognized child entry to the existing items, without clearing them; an
        /// unrecognized child makes the body handler return false.
        /// </summary>
        internal bool ReadXml(XmlReader reader, XmlReadContext context)
        {
            return XmlFormatter.ReadSimpleElement(reader, ElementName, (XmlFormatter.ReadAttributesHandler)null, new XmlFormatter.ReadBodyHandler(elementReader =>
            {
                AssociatedNodeDefinition node = AssociatedNodeDefinition.ReadXml(reader, context, GetOwner());
                if (node != null)
                {
                    GetItems().Add(node);
                    return true;
                }
                return false;
            }));
        }
    }

    /// <summary>
    /// Immutable pairing of a node name with its world location. Equality and hashing combine both
    /// fields with default comparers, and GetAssociatedNodeResults groups on the name alone.
    /// </summary>
    public readonly struct AssociatedNodeResult : IEquatable<AssociatedNodeResult>
    {
        private readonly string nodeName;
        private readonly LocationData location;

        public AssociatedNodeResult(string nodeName, LocationData location)
        {
            this.nodeName = nodeName;
            this.location = location;
        }

        public string GetNodeName()
        {
            return nodeName;
        }

        public LocationData GetLocation()
        {
            return location;
        }

        /// <summary>
        /// Produces text like "GetAssociatedNodeLocationsResult { NodeName = N1, Location = ... }",
        /// with the location in its own ToString form.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("GetAssociatedNodeLocationsResult");
            builder.Append(" { ");
            if (PrintMembers(builder))
                builder.Append(' ');
            builder.Append('}');
            return builder.ToString();
        }

        private bool PrintMembers(StringBuilder builder)
        {
            builder.Append("NodeName = ");
            builder.Append((object)GetNodeName());
            builder.Append(", Location = ");
            builder.Append(GetLocation().ToString());
            return true;
        }

        public static bool operator !=(AssociatedNodeResult left, AssociatedNodeResult right)
        {
            return !(left == right);
        }

        public static bool operator ==(AssociatedNodeResult left, AssociatedNodeResult right)
        {
            return left.Equals(right);
        }

        /// <summary>
        /// Combines the two field hashes with a fixed multiplier; a null name uses the default
        /// comparer's hash for null.
        /// </summary>
        public override int GetHashCode()
        {
            return EqualityComparer<string>.Default.GetHashCode(nodeName) * -1521134295 + EqualityComparer<LocationData>.Default.GetHashCode(location);
        }

        public override bool Equals(object obj)
        {
            return obj is AssociatedNodeResult other && Equals(other);
        }

        public bool Equals(AssociatedNodeResult other)
        {
            return EqualityComparer<string>.Default.Equals(nodeName, other.nodeName) && EqualityComparer<LocationData>.Default.Equals(location, other.location);
        }

        public void Deconstruct(out string nodeName, out LocationData location)
        {
            nodeName = GetNodeName();
            location = GetLocation();
        }
    }

    /// <summary>
    /// Reference to another property of the owner's group by name, used for link start and end
    /// nodes. Only properties of exactly ObjectReferenceProperty, NodePropertyDefinition or
    /// DestinationPropertyDefinition type are accepted. Failures are kept as a message and reported
    /// to the model under the label.
    /// </summary>
    private class NodeReference2
    {
        private readonly string label;
        private readonly ObjectReferenceProperty owner;
        private PropertyDefinition referencedProperty;
        private string name;
        private string error;

        public NodeReference2(ObjectReferenceProperty owner, string label)
        {
            this.owner = owner;
            this.label = label;
        }

        public ObjectReferenceProperty GetOwner()
        {
            return owner;
        }

        public PropertyDefinition GetReferencedProperty()
        {
            return referencedProperty;
        }

        private void SetReferencedProperty(PropertyDefinition property)
        {
            referencedProperty = property;
        }

        /// <summary>
        /// Binds directly to a known property and clears any error. The property must not be null,
        /// because its name is read at once.
        /// </summary>
        public void Bind(PropertyDefinition property)
        {
            SetReferencedProperty(property);
            name = GetReferencedProperty().Name;
            error = null;
        }

        /// <summary>
        /// Parses a stored name that has not been resolved yet; does nothing when resolved or when
        /// the name is blank.
        /// </summary>
        private void ResolveIfPending()
        {
            if (GetReferencedProperty() != null || string.IsNullOrWhiteSpace(name))
                return;
            Parse(name);
        }

        public bool IsReferenceTo(PropertyInstance instance)
        {
            ResolveIfPending();
            if (GetReferencedProperty() != null)
                return instance.GetDefinition() == GetReferencedProperty();
            return false;
        }

        /// <summary>
        /// Prefers the live property name so renames show through, then the stored text, then
        /// empty.
        /// </summary>
        public string GetNameText()
        {
            return GetReferencedProperty()?.Name ?? name ?? string.Empty;
        }

        public void SetName(string value)
        {
            Parse(value);
        }

        private void Reparse()
        {
            Parse(GetNameText());
        }

        /// <summary>
        /// Clears the old binding and error and keeps the text, then looks the name up in the
        /// owner's group. A property of another type, or no match, sets the "not recognized" error.
        /// Blank text leaves no binding and no error. The result is reported to the model when
        /// there is one.
        /// </summary>
        private void Parse(string value)
        {
            SetReferencedProperty(null);
            error = null;
            name = value;
            if (!string.IsNullOrWhiteSpace(name))
            {
                PropertyDefinition candidate = GetOwner().Group.FindProperty(name, FactoryFlag.Flag0);
                if (candidate != null)
                {
                    // Exact type comparisons, so subclasses of the accepted types are rejected.
                    if (candidate.GetType() == typeof(ObjectReferenceProperty) || candidate.GetType() == typeof(Definitions.NodePropertyDefinition) || candidate.GetType() == typeof(DestinationPropertyDefinition))
                        SetReferencedProperty(candidate);
                }
                if (GetReferencedProperty() == null)
                    error = string.Format("'{0}' not recognized as a valid node property name.", name);
            }
            // Without a model the error is kept locally but not reported.
            if (GetOwner().OwningModel == null)
                return;
            if (error != null)
                GetOwner().OwningModel.SetPropertyError(GetOwner(), label);
            else
                GetOwner().OwningModel.ClearPropertyError(GetOwner(), label);
        }

        public string GetValidationMessage()
        {
            return error;
        }

        /// <summary>
        /// An error or missing binding gives the fallback. Otherwise the cell in the referenced
        /// column decides: a CollectionArgument yields its referenced object if that is a
        /// FacilityNode, and a NodeReferenceProperty yields its node.
        /// </summary>
        public FacilityNode GetLinkedNode(TableRow row, FacilityNode fallback)
        {
            if (error != null)
                return fallback;
            if (GetReferencedProperty() != null)
            {
                PropertyInstance instance = row[GetReferencedProperty().ColumnIndex];
                if (instance is CollectionArgument argument)
                    return argument.ReferencedObject as FacilityNode;
                if (instance is NodeReferenceProperty nodeReference)
                    return nodeReference.GetNode();
            }
            return fallback;
        }

        /// <summary>
        /// Writes the node's instance name into the referenced cell only when that cell refers to a
        /// different node, so an unchanged node triggers no write.
        /// </summary>
        public void SetLinkedNode(TableRow row, FacilityNode node)
        {
            if (error != null)
                return;
            if (GetReferencedProperty() != null)
            {
                PropertyInstance instance = row[GetReferencedProperty().ColumnIndex];
                if (instance is CollectionArgument argument && argument.GetReferencedInstance() != node)
                {
                    argument.StringValue = node.InstanceName;
                    return;
                }
                if (instance is NodeReferenceProperty nodeReference && nodeReference.GetNode() != node)
                    nodeReference.StringValue = node.InstanceName;
            }
        }

        public override string ToString()
        {
            return GetNameText();
        }

        /// <summary>
        /// Re-parses on a partial refresh or while in error, letting a missing property bind once
        /// it exists.
        /// </summary>
        public void RefreshNode(RefreshReason reason)
        {
            if (reason != RefreshReason.Partial && error == null)
                return;
            Reparse();
        }

        /// <summary>
        /// Re-parses when the changed column is the bound property or while in error.
        /// </summary>
        public void UpdateForTableColumn(BoundTable table, PropertyDefinition column, ChangeScope scope)
        {
            if (GetReferencedProperty() != column && error == null)
                return;
            Reparse();
        }

        public void UpdateForProperty(PropertyDefinition property, ChangeScope scope)
        {
            if (GetReferencedProperty() != property && error == null)
                return;
            Reparse();
        }
    }

    /// <summary>
    /// Numeric setting that formats and parses with the invariant culture and never falls back to
    /// literal text. Bound cells are read through UnitizedNumericProperty's stored double.
    /// </summary>
    private sealed class NumericValueProperty : ValuePropertyBase<NumericProperty, UnitizedNumericProperty, double?, double>
    {
        public NumericValueProperty(ObjectReferenceProperty owner, Func<string> label, ValuePropertyBase<NumericProperty, UnitizedNumericProperty, double?, double>.ValuePurpose purpose, bool allowsCrossTable = false, IGridObject errorNotificationObject = null)
            : base(owner, label, purpose, allowsCrossTable, errorNotificationObject)
        {
        }

        protected override string FormatNullableValue(double? value)
        {
            if (!value.HasValue)
                return null;
            return value.GetValueOrDefault().ToString(CultureInfo.InvariantCulture);
        }

        protected override string FormatValue(double value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        protected override double Convert(double? value)
        {
            return value.GetValueOrDefault();
        }

        /// <summary>
        /// Uses NumberStyles.Any with the invariant culture, so "1,234.5" parses to 1234.5 and
        /// "1.5e3" to 1500; anything else sends SetText on to property lookup.
        /// </summary>
        protected override bool TryParse(string text, out double? value)
        {
            value = null;
            if (!double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out double result))
                return false;
            value = result;
            return true;
        }

        protected override bool FallbackToDefaultValue
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Unused for numbers, because FallbackToDefaultValue is false.
        /// </summary>
        protected override double? FallbackValueFrom(string text)
        {
            return null;
        }

        /// <summary>
        /// Cells that are not UnitizedNumericProperty give the fallback.
        /// </summary>
        protected override double GetValueFromProperty(PropertyInstance instance, double fallback)
        {
            return (instance as UnitizedNumericProperty)?.GetStoredDouble() ?? fallback;
        }
    }

    /// <summary>
    /// Text setting: text never parses as a literal, so it is first looked up as a property name
    /// and, failing that, kept as its own value because FallbackToDefaultValue is true.
    /// </summary>
    private sealed class TextValueProperty : ValuePropertyBase<PropertyDefinition, PropertyInstance, string, string>
    {
        public TextValueProperty(ObjectReferenceProperty owner, Func<string> label, ValuePropertyBase<PropertyDefinition, PropertyInstance, string, string>.ValuePurpose purpose, bool allowsCrossTable = false, IGridObject errorNotificationObject = null)
            : base(owner, label, purpose, allowsCrossTable, errorNotificationObject)
        {
        }

        protected override string FormatNullableValue(string value)
        {
            return value;
        }

        protected override string FormatValue(string value)
        {
            return value;
        }

        protected override string Convert(string value)
        {
            return value ?? string.Empty;
        }

        /// <summary>
        /// Always fails, so SetText continues to the property lookup.
        /// </summary>
        protected override bool TryParse(string text, out string value)
        {
            value = null;
            return false;
        }

        protected override bool FallbackToDefaultValue
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The literal text becomes the value, so any non-blank text ends without an error.
        /// </summary>
        protected override string FallbackValueFrom(string text)
        {
            return text;
        }

        protected override string GetValueFromProperty(PropertyInstance instance, string fallback)
        {
            return instance.StringValue ?? fallback;
        }
    }

    /// <summary>
    /// One configurable setting that is a literal value, a property of the owner's group, a
    /// cross-table "Table.Column" property (when allowed and the owner is a table column), or an
    /// error. SetText and SetValue are the only entry points that change the state, and SetRowValue
    /// and SetRowValues write through a bound property into row cells.
    /// </summary>
    private abstract class ValuePropertyBase<TDefinition, TInstance, TValue, TItem> where TDefinition : PropertyDefinition where TInstance : PropertyInstance
    {
        private readonly ObjectReferenceProperty owner;
        private readonly Func<string> label;
        private readonly bool allowsCrossTable;
        private readonly ValuePurpose purpose;
        private readonly IGridObject errorTarget;
        private TValue value;
        private TItem[] values;
        private TDefinition property;
        private string text;
        private string error;
        /// <summary>
        /// Shown by ToString for an empty setting of a table column; outside tables "0" is shown
        /// instead.
        /// </summary>
        private const string EmptyPlaceholder = "□";

        public ValuePropertyBase(ObjectReferenceProperty owner, Func<string> label, ValuePurpose purpose, bool allowsCrossTable = false, IGridObject errorNotificationObject = null)
        {
            this.owner = owner;
            this.label = label;
            this.purpose = purpose;
            this.allowsCrossTable = allowsCrossTable;
            errorTarget = errorNotificationObject;
            value = default;
        }

        protected abstract string FormatNullableValue(TValue value);

        protected abstract string FormatValue(TItem item);

        protected abstract TItem Convert(TValue value);

        protected abstract bool TryParse(string text, out TValue value);

        protected abstract TValue FallbackValueFrom(string text);

        protected abstract TItem GetValueFromProperty(PropertyInstance instance, TItem fallback);

        /// <summary>
        /// Replaces the setting with a literal; the binding and error are cleared, and the text
        /// becomes the formatted value. No change is recorded and no error state is reported.
        /// </summary>
        public void SetValue(TValue newValue)
        {
            value = newValue;
            values = new TItem[1] { Convert(newValue) };
            text = FormatNullableValue(value);
            property = default;
            error = null;
        }

        public TValue Value
        {
            get
            {
                return value;
            }
        }

        internal TDefinition Property
        {
            get
            {
                return property;
            }
        }

        /// <summary>
        /// Qualified as "Table.Column" only when cross-table access is allowed and both sides are
        /// table columns with a table; otherwise the plain property name.
        /// </summary>
        internal string PropertyName
        {
            get
            {
                if (property == null)
                    return null;
                if (allowsCrossTable && owner.IsTableColumn() && property.IsTableColumn() && property.Table != null)
                    return property.Table.Name + "." + property.Name;
                return property.Name;
            }
        }

        public bool HasProperty()
        {
            return property != null;
        }

        protected virtual bool FallbackToDefaultValue
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// A literal is shown in its formatted form, otherwise the bound property's name, otherwise
        /// the raw text. A renamed property therefore shows its new name.
        /// </summary>
        public string GetText()
        {
            return FormatNullableValue(value) ?? PropertyName ?? text ?? string.Empty;
        }

        /// <summary>
        /// Resets the state, then tries the text as a literal. If that fails, it looks for a
        /// same-type group property, then a cross-table "Table.Column" pair, then the literal-text
        /// fallback. What remains without a value or binding becomes an error. Blank text leaves an
        /// empty setting with no error. With a model present, the error state is reported and a
        /// change is recorded by purpose.
        /// </summary>
        public void SetText(string newText)
        {
            string previousText = text;
            string previousError = error;
            value = default;
            values = null;
            property = default;
            error = null;
            text = newText;
            // Blank text skips all parsing, which leaves an empty setting that GetValue answers
            // with the fallback.
            if (!string.IsNullOrWhiteSpace(text))
            {
                if (TryParse(text, out TValue parsed))
                {
                    value = parsed;
                    values = new TItem[1] { Convert(parsed) };
                }
                else
                {
                    value = default;
                    values = null;
                    // Group lookup uses an exact type test, so for numbers only plain
                    // NumericProperty columns bind.
                    TDefinition candidate = owner.Group?.FindProperty(text, FactoryFlag.Flag0) as TDefinition;
                    if (candidate != null && candidate.GetType() == typeof(TDefinition))
                        property = candidate;
                    // Cross-table parsing runs only for settings created with cross-table access
                    // on a table-column owner.
                    if (allowsCrossTable && owner.IsTableColumn())
                    {
                        ExpressionParser.ParseResult result = ExpressionParser.Parse(text, (List<Token2>)null);
                        if (result.GetError() == null)
                        {
                            // Exactly two tokens of kind Entry1 are taken as table and column, for
                            // example "Vertices.X"; the table is looked up among the owner's
                            // parent's tables.
                            if (result.GetTokens()?.Length == 2 && result.GetTokens()[0].GetKind() == ArchiveEntryKind.Entry1 && result.GetTokens()[1].GetKind() == ArchiveEntryKind.Entry1)
                            {
                                BoundTable table = owner.Table?.Parent.GetScheduleHelper().FindTable(result.GetTokens()[0].Text);
                                if (table != null)
                                    property = table.GetModel().GetColumnDefinitions().FindProperty(result.GetTokens()[1].Text, FactoryFlag.Flag0) as TDefinition;
                            }
                        }
                    }
                    // Only text settings reach this branch; numbers keep their error.
                    if (property == null && FallbackToDefaultValue)
                    {
                        value = FallbackValueFrom(text);
                        values = new TItem[1] { Convert(value) };
                    }
                }
                // For numbers, a parsed 0 still counts as a value because the nullable default is
                // null, so "0" does not produce an error.
                if (EqualityComparer<TValue>.Default.Equals(value, default) && property == null)
                    error = string.Format("'{0}' not recognized as a valid number or numeric property name.", text);
            }
            // Without an owning model nothing is reported or recorded.
            if (owner.OwningModel == null)
                return;
            if (error != null)
                owner.OwningModel.SetPropertyError(errorTarget ?? owner, label());
            else
                owner.OwningModel.ClearPropertyError(errorTarget ?? owner, label());
            object context = null;
            // A change is recorded unless the text was already in error and stays in the same
            // error; the context passed on is null.
            if (error == null || previousError == null || !string.Equals(error, previousError))
            {
                switch (purpose)
                {
                    case ValuePurpose.SymbolIndex:
                        owner.Group?.RecordChange(owner, owner.Group, previousText, text, context);
                        break;
                    case ValuePurpose.Location:
                        owner.Group?.RecordLocationChange(owner, owner.Group, previousText, text, context);
                        break;
                    case ValuePurpose.Orientation:
                        owner.Group?.RecordOrientationChange(owner, owner.Group, previousText, text, context);
                        break;
                    case ValuePurpose.Size:
                        owner.Group?.RecordSizeChange(owner, owner.Group, previousText, text, context);
                        break;
                    case ValuePurpose.Vertex:
                        owner.Group?.RecordVertexChange(owner, owner.Group, previousText, text, context);
                        break;
                    case ValuePurpose.NodeName:
                        owner.Group?.RecordNodeNameChange(owner, owner.Group, previousText, text, context);
                        break;
                }
            }
        }

        public string ErrorMessage
        {
            get
            {
                return error;
            }
        }

        /// <summary>
        /// An error gives the fallback and a literal gives its converted value. A same-table
        /// binding reads the row's cell, provided the column index is in range and the cell belongs
        /// to that property, and uses propertyFallback if the cell cannot give a value. Anything
        /// else gives the fallback.
        /// </summary>
        public TItem GetValue(TableRow row, TItem fallback, TItem propertyFallback)
        {
            if (error != null)
                return fallback;
            if (value != null)
                return Convert(value);
            // Cross-table bindings fail this test and fall through to the fallback; GetValues
            // handles them.
            if (property != null && owner.Table == property.Table && property.ColumnIndex >= 0 && property.ColumnIndex < row.Count)
            {
                PropertyInstance instance = row[property.ColumnIndex];
                if (instance.GetDefinition() == property)
                    return GetValueFromProperty(instance, propertyFallback);
            }
            return fallback;
        }

        /// <summary>
        /// An error gives no values and a literal gives one. A same-table binding gives the row's
        /// single cell value. A cross-table binding gives one value per detail row that a key
        /// column links to this row, in view order. Anything else gives an empty array.
        /// </summary>
        public TItem[] GetValues(TableRow row)
        {
            if (error != null)
                return Array.Empty<TItem>();
            if (values != null)
                return values;
            // An unbound setting also reaches this test; property?.Table is then null and only
            // matches an owner without a table.
            if (owner.Table == property?.Table)
                return new TItem[1] { GetValue(row, default, default) };
            // Scans the bound table for a key column pointing at the owner table and reads the
            // bound column from each related row; the first such key with a cell view decides.
            if (allowsCrossTable && owner.IsTableColumn() && property != null)
            {
                BoundTable ownerTable = owner.OwnerTable;
                BoundTable propertyTable = property.OwnerTable;
                if (ownerTable != null && propertyTable != null)
                {
                    foreach (PropertyDefinition candidate in propertyTable.GetModel().GetProperties())
                    {
                        if (candidate is TableKeyProperty key && key.KeyTable == ownerTable && key.KeyColumn != null)
                        {
                            TableRowBindingList rows = (row.View as Tables.TableViewModel)?.GetCellView(row, key);
                            if (rows != null)
                            {
                                TItem[] result = new TItem[rows.Count];
                                int index = 0;
                                foreach (TableRow relatedRow in rows)
                                {
                                    PropertyInstance instance = relatedRow[property.ColumnIndex];
                                    result[index] = GetValueFromProperty(instance, default);
                                    index++;
                                }
                                return result;
                            }
                        }
                    }
                }
            }
            return Array.Empty<TItem>();
        }

        /// <summary>
        /// Only bound settings are written. A cross-table binding with an index writes into that
        /// related row. Otherwise the cell in this row is written, but only when it is a
        /// UnitizedNumericProperty whose text differs from the newly formatted value.
        /// </summary>
        public void SetRowValue(TValue newValue, TableRow row, int? index = null)
        {
            if (property == null)
                return;
            // A same-table binding, or a call without an index, falls through to the single-cell
            // write.
            if (allowsCrossTable && owner.IsTableColumn() && index.HasValue)
            {
                BoundTable ownerTable = owner.OwnerTable;
                BoundTable propertyTable = property.OwnerTable;
                if (ownerTable != null && propertyTable != null && ownerTable != propertyTable)
                {
                    foreach (PropertyDefinition candidate in propertyTable.GetModel().GetProperties())
                    {
                        if (candidate is TableKeyProperty key && key.KeyTable == ownerTable && key.KeyColumn != null)
                        {
                            TableRowBindingList rows = (row.View as Tables.TableViewModel)?.GetCellView(row, key);
                            if (rows != null && index.Value >= 0 && index.Value < rows.Count)
                            {
                                if (rows[index.Value][property.ColumnIndex] is TInstance instance)
                                    instance.StringValue = FormatNullableValue(newValue);
                            }
                        }
                    }
                    return;
                }
            }
            // Other instance types are skipped, and an equal formatted text avoids a needless
            // change.
            if (!(row[property.ColumnIndex] is UnitizedNumericProperty numericInstance))
                return;
            string formatted = FormatNullableValue(newValue);
            if (numericInstance.StringValue == formatted)
                return;
            numericInstance.StringValue = formatted;
        }

        /// <summary>
        /// Only cross-table bindings on table-column owners are written. Values and related rows
        /// are paired in order, and the shorter side ends the pairing.
        /// </summary>
        public void SetRowValues(IEnumerable<TItem> items, TableRow row)
        {
            if (!allowsCrossTable || !owner.IsTableColumn())
                return;
            BoundTable ownerTable = owner.OwnerTable;
            BoundTable propertyTable = property?.OwnerTable;
            if (ownerTable == null || propertyTable == null || property == null)
                return;
            foreach (PropertyDefinition candidate in propertyTable.GetModel().GetProperties())
            {
                if (candidate is TableKeyProperty key && key.KeyTable == ownerTable && key.KeyColumn != null)
                {
                    TableRowBindingList rows = (row.View as Tables.TableViewModel)?.GetCellView(row, key);
                    if (rows != null)
                    {
                        // Zip stops at the shorter sequence; for example, 2 related rows and 4
                        // values write only the first 2 values.
                        foreach ((TableRow Row, TItem Value) pair in rows.Zip(items, (relatedRow, item) => (Row: relatedRow, Value: item)))
                        {
                            if (pair.Row[property.ColumnIndex] is TInstance instance)
                                instance.StringValue = FormatValue(pair.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Matches the bound column's own cells, and any reference-supporting instance whose column
        /// belongs to the same table as the bound property.
        /// </summary>
        public bool IsReferenceTo(PropertyInstance instance)
        {
            if (instance != null && property != null)
            {
                if (instance.GetDefinition() == property)
                    return true;
                // The second test matches by table, not by column.
                if (instance is IReferenceSupport && instance.GetDefinition().Table == property.Table)
                    return true;
            }
            return false;
        }

        public bool IsFromTable(BoundTable table)
        {
            if (property != null && table != null)
                return property.OwnerTable == table;
            return false;
        }

        /// <summary>
        /// Shows the text when there is any, "0" for an empty setting outside a table column, and
        /// the placeholder inside one.
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrWhiteSpace(GetText()))
                return GetText();
            if (!(owner?.IsTableColumn() ?? false))
                return "0";
            return EmptyPlaceholder;
        }

        /// <summary>
        /// Re-parsing its own text rebinds the setting after renames or newly added properties. It
        /// runs only on a partial refresh or while in error.
        /// </summary>
        public void Refresh(RefreshReason reason)
        {
            if (reason != RefreshReason.Partial && error == null)
                return;
            SetText(GetText());
        }

        /// <summary>
        /// Re-parses when an unscoped change hits the table of a cross-table binding, or while in
        /// error. Under Scope2 an unbound setting is also re-parsed, so it can pick up newly
        /// available properties.
        /// </summary>
        public void UpdateForTable(BoundTable table, ChangeScope scope)
        {
            bool affected = scope == default(ChangeScope) && allowsCrossTable && property?.OwnerTable == table;
            if (affected || error != null)
            {
                SetText(GetText());
                return;
            }
            // Reached only without an error and without the first condition.
            if (scope == ChangeScope.Scope2 && property == null)
                SetText(GetText());
        }

        public void UpdateForTableColumn(BoundTable table, PropertyDefinition column, ChangeScope scope)
        {
            if (property != column && error == null)
                return;
            SetText(GetText());
        }

        public void UpdateForProperty(PropertyDefinition changedProperty, ChangeScope scope)
        {
            if (property != changedProperty && error == null)
                return;
            SetText(GetText());
        }

        public void ApplyToInstance(PropertyInstance instance, double newValue)
        {
            if (ErrorMessage == null || GetText() != instance.Name)
                return;
            instance.StringValue = newValue.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Decides which Record*Change call SetText uses when the text changes.
        /// </summary>
        public enum ValuePurpose
        {
            Location,
            Vertex,
            Orientation,
            Size,
            SymbolIndex,
            NodeName,
        }
    }

    /// <summary>
    /// Location coordinate system for both the owner's offsets and the associated node entries:
    /// Cartesian uses X, Y and Z, and Geographic uses latitude, longitude and elevation, projected
    /// through the run setup.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public enum LocationTypeEnum
    {
        Cartesian,
        Geographic,
    }
}
