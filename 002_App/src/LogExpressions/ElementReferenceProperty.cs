/*
 * Defines a property definition whose values refer to model elements, optionally restricted to one
 * element class type or to an element definition identified by GUID. The class type and GUID
 * decide how the referenced definition is found: GetElementDefinition looks it up by exact class
 * type in the owning group's context and caches it, while GUID lookups go through the definition
 * loader and win where both are checked. The same settings drive the property grid rows,
 * autocomplete, the value list provider and the XML round-trip, where attributes left at their
 * defaults are not written. Several lookups go through Group.Owner.Context, so the property must
 * belong to a group first.
 */
namespace LogExpressions
{
  using Localization;
  using Bindings;
  using ModelHelpers;
  using Expressions2;
  using Properties2;
  using Xml;
  using ComponentExtensions;
  using PropertyGrid2;
  using App.Inventory;
  using Definitions;
  using ModelElements;
  using PropertyGrid;
  using Support;
  using Storage;
  using AllocationModel;
  using System;
  using System.Drawing;
  using System.Collections.Generic;
  using System.Xml;
  using Dorvetec;
  using Dorvetec.Containers;
  using GalteZa;
  using ElementDefinition = Hosting.ElementDefinition;

  [PropertyDefinitionFactory(typeof (ElementPropertyCatalog))]
  [PropertyDefinitionName("ElementProperty")]
  internal class ElementReferenceProperty : PropertyDefinition, IElementReferencePropertyDefinition, IPropertyDefinition
  {
    /// <summary>
    /// Required element class; null means any element may be referenced. Compared by exact type
    /// equality in the match predicates, not by assignability.
    /// </summary>
    private Type elementClassType;
    /// <summary>
    /// Identifies the referenced definition through the definition loader; XML stores it as the
    /// Type attribute when the class type is ElementInstance3.
    /// </summary>
    private Guid referenceGuid;
    /// <summary>
    /// Cached result of the class-type lookup; the ElementClassType setter replaces it, and
    /// GetElementDefinition fills it lazily while it is null.
    /// </summary>
    private ElementDefinition elementDefinition;
    /// <summary>
    /// Cached name of the looked-up definition; the ElementClassType setter clears it so
    /// GetElementName recomputes it.
    /// </summary>
    private string elementName;
    /// <summary>
    /// Only shown in the grid and written to XML when the class type is ProcessElement; written
    /// only when false, so true is the assumed default on read.
    /// </summary>
    public bool allowProcessInputArguments = true;
    private bool requiredValue;
    public bool allowProcessReturnValues = true;
    /// <summary>
    /// Stored flag; the public property only reports it as true when no class type is set.
    /// </summary>
    private bool displayJustObjectInstanceSelections = true;
    private const bool DefaultDisplayJustObjectInstanceSelections = true;
    private ElementReferenceType referenceType;
    private PropertyRowCollection initialValues;
    private const string InitialValuesElementName = "AutoCreateInitialValues";
    private const string InitialValueElementName = "AutoCreateInitialValue";

    /// <summary>Identifier of the referenced element definition, if any.</summary>
    public Guid ReferenceGuid
    {
      get
      {
        return this.referenceGuid;
      }
      set
      {
        this.referenceGuid = value;
      }
    }

    /// <summary>Construct the property definition</summary>
    public ElementReferenceProperty(string name)
      : this(name, (Type) null)
    {
    }

    /// <summary>Construct the property definition</summary>
    public ElementReferenceProperty(string name, Type elementClassType)
      : base(name)
    {
      // Values start as the null reference string and are edited as a list of choices.
      this.DefaultString = NullString;
      this.DataFormat = Dorvetec.DataFormat.List;
      this.elementClassType = elementClassType;
      // Only process element references get the special value-list filter; every other class type
      // keeps the inherited filter.
      if (this.elementClassType != typeof (ProcessElement))
        return;
      this.ValueListFilterType = Dorvetec.DorvetecEnums.PropertyValueListFilterType.PassAway;
    }

    /// <summary>
    /// Creates a property restricted to T; when requiredValue is given it is applied through a cast
    /// to PropertyDefinition, so it reaches the base class member rather than the RequiredValue
    /// declared in this class.
    /// </summary>
    public static ElementReferenceProperty Create<T>(string name, bool? requiredValue = null) where T : ModelElement
    {
      ElementReferenceProperty property = new ElementReferenceProperty(name, typeof (T));
      if (requiredValue.HasValue)
        ((PropertyDefinition) property).RequiredValue = requiredValue.Value;
      return property;
    }

    /// <summary>The optional element class type this property requires, if any.</summary>
    public Type ElementClassType
    {
      get
      {
        return this.elementClassType;
      }
      set
      {
        // Null clears the restriction; a non-null type must derive from ModelElement or the setter
        // throws before any state changes.
        if (value != (System.Type) null && !typeof (ModelElement).IsAssignableFrom(value))
          throw new ArgumentException("elementClassType is not a subclass of ElementDefinition");
        this.elementClassType = value;
        // Clearing the cached name makes GetElementName rebuild it from the new definition on its
        // next call.
        this.elementName = (string) null;
        // Needs Group and its Owner to be set. Finds the first definition whose element type
        // equals the new class type, or null if none matches.
        this.elementDefinition = ElementDefinition.GetAllDefinitions(this.Group.Owner.Context).Find(new Predicate<ElementDefinition>(this.IsElementClassMatch));
      }
    }

    /// <summary>Compare this property with another for data format</summary>
    public override bool IsSamePropertyType(PropertyDefinition other)
    {
      // Both sides must already agree at the base level and the other must also be an element
      // reference; otherwise the result is false.
      if (base.IsSamePropertyType(other))
      {
        ElementReferenceProperty property = other as ElementReferenceProperty;
        if (property != null)
        {
          // A class type takes precedence: when set, only an identical class type counts. With no
          // class type, a non-empty GUID must match instead; with neither, the types are never
          // treated as the same.
          if (this.ElementClassType != (Type) null)
            return this.ElementClassType == property.ElementClassType;
          if (this.ReferenceGuid != Guid.Empty)
            return this.ReferenceGuid == property.ReferenceGuid;
        }
      }
      return false;
    }

    /// <summary>Set the property name</summary>
    public override string Name
    {
      get
      {
        return base.Name;
      }
      set
      {
        base.Name = value;
        // Keeps the initial values collection informed, since its name comes from this property's
        // Name through GetCollectionName.
        this.initialValues?.RaiseCollectionNameChanged();
      }
    }

    /// <summary>Internal element definition reference</summary>
    internal ElementDefinition GetElementDefinition()
    {
      // Only a found definition stays cached; a failed lookup returns null and is retried on the
      // next call.
      if (this.elementDefinition == null)
        this.elementDefinition = ElementDefinition.GetAllDefinitions(this.Group.Owner.Context).Find(new Predicate<ElementDefinition>(this.IsElementClassMatchForLookup));
      return this.elementDefinition;
    }

    /// <summary>Internal element definition reference</summary>
    internal ElementDefinition GetDefaultDefinition()
    {
      // A GUID-based reference builds a new definition from the loader and returns its default
      // definition; no null check is made on the loader or its result here, unlike
      // GetReferencedDefinition.
      if (this.referenceGuid != Guid.Empty)
        return new Definitions.ElementDefinition(Definitions.ElementDefinition.GetDefinitionLoader(Services).GetDefinitionFor(this.referenceGuid), Services).DefaultDefinition;
      return this.GetElementDefinition();
    }

    /// <summary>Name of the element class, if any.</summary>
    public string GetElementName()
    {
      // Computed once and then cached until the class type changes; stays null while no definition
      // is found, so the lookup repeats on later calls.
      if (this.elementName == null)
      {
        ElementDefinition elementDefinition = this.GetElementDefinition();
        if (elementDefinition != null)
          this.elementName = elementDefinition.Name;
      }
      return this.elementName;
    }

    /// <summary>Test whether a value is qualified to be assigned, like inheritance or cast.</summary>
    public override bool QualifyAsValidReference(PropertyDefinition other)
    {
      // With no class type, any element or object reference qualifies; with one, the other must be
      // an element reference carrying exactly the same class type.
      if (base.QualifyAsValidReference(other))
      {
        if (this.elementClassType == (Type) null)
          return other is ElementReferenceProperty || other is ObjectReferenceProperty;
        if ((other as ElementReferenceProperty).elementClassType == this.elementClassType)
          return true;
      }
      return false;
    }

    /// <summary>Create a new instance of this property </summary>
    public override PropertyInstance CreateInstance(TableRow row)
    {
      return (PropertyInstance) new ElementPropertyInstance(this, row);
    }

    internal override IValueLookup ValueProvider
    {
      get
      {
        // A new provider is built on each access, so it reflects the class type, GUID, reference
        // type, filter and display flag as they stand at that moment.
        return (IValueLookup) new ValueListProvider(this, this.elementClassType, NullString, this.referenceGuid, this.ReferenceType, this.ValueListFilterType, this.DisplayJustObjectInstanceSelections);
      }
    }

    /// <summary>Object class type for this reference, which may be null if any reference is allowed.</summary>
    public override ElementDefinition ElementReferenceValueType
    {
      get
      {
        return this.GetElementDefinition();
      }
    }

    /// <summary>Returns true if the reference type is any object reference</summary>
    public override bool ElementReferenceValueIsAnyElement
    {
      get
      {
        // True only when no class type is set, even if a GUID narrows the reference.
        return this.elementClassType == (System.Type) null;
      }
    }

    /// <summary>Object class name for autocomplete</summary>
    public override string GetGridObjectClassName()
    {
      // Falls back to the generic word when no name can be found. A class type with a known
      // definition name wins; otherwise the name comes from the GUID through the definition
      // loader.
      string format = "Element";
      if (this.elementClassType != (System.Type) null && this.GetElementName() != null)
        format = this.GetElementName();
      else
      {
        // The null-conditional operator stops the whole chain when no loader is available, leaving
        // definition null and the fallback name in place.
        GalteZa.Extensions.IElementDefinition definition = Definitions.ElementDefinition.GetDefinitionLoader(this.Group.Owner.Context)?.GetDefinitionFor(this.ReferenceGuid).definition;
        if ((object) definition != null)
          format = definition.Name;
      }
      // The chosen name is passed through SplitCamelCase and inserted into the localized
      // class-name format.
      return string.Format(ResourceStrings.ElementPropertyClassName, (object) Support.StringExtensions.SplitCamelCase(format));
    }

    /// <summary>Object class description for autocomplete</summary>
    public override string GetGridObjectDescription()
    {
      return ResourceStrings.ElementPropertyLongDescription;
    }

    /// <summary>Internal referenced element definition for either this type object or the GUID</summary>
    private ElementDefinition GetReferencedDefinition()
    {
      // The GUID is checked first; an empty GUID, a missing loader or an unknown GUID all fall
      // through to the class-type lookup.
      if (this.ReferenceGuid != Guid.Empty)
      {
        DefinitionLookup lookup = Definitions.ElementDefinition.GetDefinitionLoader(Services);
        if (lookup != null)
        {
          DefinitionResult result = lookup.GetDefinitionFor(this.ReferenceGuid);
          if ((object) result.definition != null)
            return new Definitions.ElementDefinition(result, Services).DefaultDefinition;
        }
      }
      return this.ElementReferenceValueType;
    }

    /// <summary>Add autocomplete choices</summary>
    public override void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions options, Storage.ObjectDefinition owner)
    {
      // The base choices come first, then the referenced definition's choices are appended to the
      // same list.
      base.GetAutoCompleteChoices(choices, options, owner);
      ElementDefinition definition = this.GetReferencedDefinition();
      // The final flag tells the helper whether the definition is an object or token definition.
      CompletionHelper.AddChoices(definition, choices, options, owner, definition is Storage.ObjectDefinition || definition is TokenDefinition);
    }

    /// <summary>Find an autocomplete object</summary>
    public override IAutoCompleteProvider GetAutoCompleteObject(string text, AutoCompleteOptions options, Storage.ObjectDefinition owner)
    {
      ElementDefinition definition = this.GetReferencedDefinition();
      // Autocomplete asks the referenced definition first and only falls back to the base
      // implementation when it finds nothing.
      IAutoCompleteProvider provider = CompletionHelper.FindObject(definition, text, options, owner, definition is Storage.ObjectDefinition || definition is TokenDefinition);
      if (provider != null)
        return provider;
      return base.GetAutoCompleteObject(text, options, owner);
    }

    /// <summary>Get property items for grid</summary>
    /// <param name="items">This property's items list to add</param>
    /// <param name="context">Query context data from the grid's UI</param>
    /// <returns>IEnumerable collection containing item(s)</returns>
    public override TreeItemList GetGridPropertyItemList(TreeItemList items, Bindings.ObjectDefinition context)
    {
      // Adds the base rows first, then two rows under the Value category and three under Advanced
      // Options.
      base.GetGridPropertyItemList(items, context);
      TreeItem id1 = items.FindOrAdd(ResourceStrings.CategoryName_Value);
      // Each grid row binds getter, setter and enabled/visible delegates to this instance, so the
      // process argument rows only appear and accept edits for ProcessElement references.
      items.Add(new TreeItem(ResourceStrings.ElementPropertyAllowProcessInputArgumentsName, id1, (object) this.allowProcessInputArguments, (object) true, PropertyGridFeel.none, ResourceStrings.ElementPropertyAllowProcessInputArgumentsDescription, (IGridPropertyItem) new DelegatedProperty<bool>(new Func<bool>(this.GetAllowProcessInputArguments), new Action<bool>(this.SetAllowProcessInputArguments), (NameValidatorHandler<bool>) null, (Func<string[]>) null, (Func<string>) null, new Func<bool>(this.IsInputArgumentsEnabled), new Func<bool>(this.IsInputArgumentsVisible), (Func<IGridObjectCollection>) null, (Func<Color>) null)));
      items.Add(new TreeItem(ResourceStrings.ElementPropertyAllowProcessReturnValuesName, id1, (object) this.allowProcessReturnValues, (object) true, PropertyGridFeel.none, ResourceStrings.ElementPropertyAllowProcessReturnValuesDescription, (IGridPropertyItem) new DelegatedProperty<bool>(new Func<bool>(this.GetAllowProcessReturnValues), new Action<bool>(this.SetAllowProcessReturnValues), (NameValidatorHandler<bool>) null, (Func<string[]>) null, (Func<string>) null, new Func<bool>(this.IsReturnValuesEnabled), new Func<bool>(this.IsReturnValuesVisible), (Func<IGridObjectCollection>) null, (Func<Color>) null)));
      TreeItem id2 = items.FindOrAdd(ResourceStrings.CategoryName_AdvancedOptions);
      // The reference type row uses its own editor so that changes can carry restore state through
      // SetRestorableProperty.
      items.Add(new TreeItem(ResourceStrings.ElementPropertyReferenceTypeName, id2, (object) this.ReferenceType, (object) ElementReferenceType.ObjectClass, PropertyGridFeel.list, ResourceStrings.ElementPropertyReferenceTypeDescription, (IGridPropertyItem) new ElementReferenceProperty.ReferenceTypeGridItem(this)));
      // The row's text is only a row-count summary; its setter is a shared no-op, so editing
      // happens through the collection supplied by GetInitialValuesCollection. Editing is enabled
      // only for object instance references.
      items.Add(new TreeItem(ResourceStrings.ElementPropertyInitialPropertyValuesName, id2, (object) this.GetInitialValuesSummary(), (object) this.GetInitialValuesSummary(), PropertyGridFeel.button, ResourceStrings.ElementPropertyInitialPropertyValuesDescription, (IGridPropertyItem) new DelegatedProperty<string>(new Func<string>(this.GetInitialValuesText), ElementReferenceProperty.ActionHolder.sharedAction ?? (ElementReferenceProperty.ActionHolder.sharedAction = new Action<string>(ElementReferenceProperty.ActionHolder.Instance.DoNothing)), (NameValidatorHandler<string>) null, (Func<string[]>) null, (Func<string>) null, new Func<bool>(this.IsInitialValuesEnabled), (Func<bool>) null, new Func<IGridObjectCollection>(this.GetInitialValuesCollection), (Func<Color>) null)));
      // Enabled and visible only while no class type is set, which matches when the property
      // getter can report true.
      items.Add(new TreeItem(ResourceStrings.ElementPropertyDisplayJustObjectInstanceSelections, id2, (object) this.DisplayJustObjectInstanceSelections, (object) this.DisplayJustObjectInstanceSelections, PropertyGridFeel.list, ResourceStrings.ElementPropertyDisplayJustObjectInstanceSelectionsDescription, (IGridPropertyItem) new DelegatedProperty<bool>(new Func<bool>(this.GetDisplayJustInstances), new Action<bool>(this.SetDisplayJustInstances), (NameValidatorHandler<bool>) null, (Func<string[]>) null, (Func<string>) null, new Func<bool>(this.IsDisplayJustInstancesEnabled), new Func<bool>(this.IsDisplayJustInstancesVisible), (Func<IGridObjectCollection>) null, (Func<Color>) null)));
      return items;
    }

    /// <summary>
    /// Hides the inherited RequiredValue with a separate field; code that goes through the base
    /// type reads and writes the base member instead.
    /// </summary>
    public new bool RequiredValue
    {
      get
      {
        return this.requiredValue;
      }
      set
      {
        this.requiredValue = value;
      }
    }

    /// <summary>Whether only object instance selections are displayed</summary>
    public bool DisplayJustObjectInstanceSelections
    {
      get
      {
        // Example: with a class type set and the flag true, the getter still returns false; only
        // untyped references can limit choices to instances.
        return this.elementClassType == (System.Type) null && this.displayJustObjectInstanceSelections;
      }
      set
      {
        this.displayJustObjectInstanceSelections = value;
      }
    }

    /// <summary>Call this when a property definition is removed from the owning collection so that it can perform cleanup.</summary>
    public override void NotifyPropertyRemoved()
    {
      // Tells the initial values collection that its owner is gone; nothing happens if the
      // collection was never created.
      this.initialValues?.RaiseDeleted();
    }

    /// <summary>Reference type for the value stored in this property value</summary>
    public ElementReferenceType ReferenceType
    {
      get
      {
        return this.referenceType;
      }
      set
      {
        // Setting through the property passes no restore state; the grid editor uses
        // SetReferenceType directly to supply one.
        this.SetReferenceType(value, (object) null);
      }
    }

    private object SetReferenceType(ElementReferenceType value, object restoreState)
    {
      // An unchanged value does nothing and returns null. A change is stored before the group is
      // notified, so the group sees the new value on this property.
      if (value != this.ReferenceType)
      {
        ElementReferenceType oldReferenceType = this.ReferenceType;
        this.referenceType = value;
        // Without a group the change is kept silently and null is returned as the restore state.
        if (this.Group != null)
          return this.Group.NotifyReferenceTypeChanged(this, oldReferenceType, this.ReferenceType, restoreState);
      }
      return (object) null;
    }

    /// <summary>Collection of element initial property values</summary>
    public PropertyRowCollection InitialValues
    {
      get
      {
        // Created on first access; the collection asks this property for its property group and
        // name through delegates, so those are read when the collection needs them.
        if (this.initialValues == null)
          this.initialValues = new PropertyRowCollection(null, false, new Func<ContextFlags>(this.GetInitialValuesPropertyGroup), new Func<string>(this.GetCollectionName));
        return this.initialValues;
      }
    }

    /// <summary>Collection of element initial property values</summary>
    IElementReferenceInitialValuesCollection IElementReferencePropertyDefinition.InitialPropertyValues
    {
      get
      {
        // The interface only exposes initial values for object instance references and returns
        // null otherwise, even if rows exist.
        if (this.referenceType == ElementReferenceType.ObjectInstance)
          return (IElementReferenceInitialValuesCollection) this.InitialValues;
        return (IElementReferenceInitialValuesCollection) null;
      }
    }

    /// <summary>String describing initial values defined for this property</summary>
    private string GetInitialValuesSummary()
    {
      // Reading the summary creates the initial values collection if it does not exist yet.
      return string.Format("{0} Rows", (object) this.InitialValues.Count);
    }

    /// <summary>Element used to write the token for this property in XML</summary>
    public override string XmlTypeName
    {
      get
      {
        // Network references are written under a different XML element name; every other class
        // type uses the common one.
        if (this.elementClassType == typeof (NetworkElement))
          return "NetworkProperty";
        return "ElementProperty";
      }
    }

    /// <summary>Write items that should be contained in the XML element start tag</summary>
    protected override void WriteXmlAttributes(XmlWriter writer, ItemsDocumentWriter documentWriter, ContextFlags flags)
    {
      base.WriteXmlAttributes(writer, documentWriter, flags);
      if ((System.Type) this.ElementClassType != (System.Type) null)
      {
        string text = (string) null;
        // ElementInstance3 references are identified by their GUID text; other class types by the
        // definition name, and nothing is written if that name is null.
        if (this.ElementClassType == typeof (ElementInstance3))
          text = this.referenceGuid.ToString();
        else
          text = this.GetElementName();
        if (text != null)
          XmlFormatter.WriteAttribute(writer, "Type", text);
        if (this.ElementClassType == typeof (ProcessElement))
        {
          if (!this.allowProcessInputArguments)
            XmlFormatter.WriteAttribute(writer, "AllowProcessInputArguments", "False");
          if (!this.allowProcessReturnValues)
            XmlFormatter.WriteAttribute(writer, "AllowProcessReturnValues", "False");
        }
      }
      // Attributes equal to their defaults are skipped, so ReadXmlAttributes keeps the field
      // defaults when they are absent.
      if (this.ReferenceType != ElementReferenceType.ObjectClass)
        XmlFormatter.WriteEnumAttribute<ElementReferenceType>(writer, "ReferenceType", this.ReferenceType);
      // The raw field is written, not the property, so an explicit false is preserved even for
      // typed references.
      if (this.displayJustObjectInstanceSelections)
        return;
      XmlFormatter.WriteBoolAttribute(writer, "DisplayJustObjectInstanceSelections", this.displayJustObjectInstanceSelections);
    }

    /// <summary>Read attribute items contained in the XML element start tag</summary>
    protected override void ReadXmlAttributes(XmlReader reader, XmlReadContext context, ContextFlags flags)
    {
      // The state object carries the type name and this owner into the lookup predicate and the
      // attribute callbacks.
      ElementReferenceProperty.ReadXmlAttributesState state = new ElementReferenceProperty.ReadXmlAttributesState();
      state.owner = this;
      base.ReadXmlAttributes(reader, context, flags);
      state.typeName = reader.GetAttribute("Type");
      // Without a Type attribute the class type and GUID keep their current values and the process
      // attributes are not read.
      if (!string.IsNullOrEmpty(state.typeName))
      {
        // The Type text is first matched against definition names in the owning group's context.
        ElementDefinition definition = ElementDefinition.GetAllDefinitions(this.Group.Owner.Context).Find(new Predicate<ElementDefinition>(state.MatchesTypeName));
        if (definition == null)
        {
          // No name matched, so the text is tried as a GUID, which is how ElementInstance3
          // references are written; if it is not a GUID a load warning is recorded and the GUID is
          // cleared.
          Guid result = Guid.Empty;
          if (Guid.TryParse(state.typeName, out result))
          {
            this.ReferenceGuid = result;
          }
          else
          {
            context.AddWarning(string.Format(ResourceStrings.WarningLoadCouldNotFindElementTypeId(), (object) state.typeName), (string) null);
            this.ReferenceGuid = Guid.Empty;
          }
          // Either way the reference becomes an ElementInstance3 reference, which also runs the
          // setter's definition lookup.
          this.ElementClassType = typeof (ElementInstance3);
        }
        else
        {
          // A throwaway instance is created only to learn the concrete runtime type of the matched
          // definition.
          ModelElement element = definition.CreateInstance("TEMP") as ModelElement;
          this.ElementClassType = element.GetType();
        }
        // Process flags are read only for ProcessElement, matching the condition under which they
        // are written.
        if (this.ElementClassType == typeof (ProcessElement))
        {
          XmlFormatter.ReadBoolAttribute(reader, "AllowProcessInputArguments", new Action<bool>(state.SetInputArgumentsAllowed));
          XmlFormatter.ReadBoolAttribute(reader, "AllowProcessReturnValues", new Action<bool>(state.SetReturnValuesAllowed));
        }
      }
      // Reference type and display flag are read whether or not a Type attribute was present;
      // absent attributes leave the defaults.
      XmlFormatter.ReadBoolAttribute<ElementReferenceType>(reader, "ReferenceType", new Action<ElementReferenceType>(state.SetReferenceTypeFromXml));
      XmlFormatter.ReadBoolAttribute(reader, "DisplayJustObjectInstanceSelections", new Action<bool>(state.SetDisplayJustInstancesFromXml));
    }

    /// <summary>Write items that should be contained in the body of this element</summary>
    protected override void WriteXmlBody(XmlWriter writer, ItemsDocumentWriter documentWriter)
    {
      base.WriteXmlBody(writer, documentWriter);
      // Initial values are always written as a nested block after the base body, whatever the
      // reference type.
      this.InitialValues.WriteXml(writer, "AutoCreateInitialValues", "AutoCreateInitialValue");
    }

    /// <summary>Read children XML element for this element</summary>
    protected override bool ReadXmlBody(XmlReader reader, XmlReadContext context, INameValidator validator)
    {
      // The base class gets the first chance at each child element; only elements it does not
      // consume are tried as initial values.
      if (base.ReadXmlBody(reader, context, validator))
        return true;
      // True means the reader consumed the initial values block.
      if (this.InitialValues.ReadXml(reader, "AutoCreateInitialValues", "AutoCreateInitialValue"))
      {
        ElementDefinition definition = this.GetElementDefinition();
        if (definition != null)
        {
          // Each loaded row is renamed to the current name of the matching property, as resolved
          // by GetPropertyForLoad; rows that resolve to nothing keep their stored name.
          foreach (PropertyRow row in this.InitialValues.GetRowsView())
          {
            PropertyDefinition property = definition.GetPropertyForLoad(row.GetName(), context);
            if (property != null)
              row.SetName(property.Name);
          }
        }
        return true;
      }
      return false;
    }

    /// <summary>Return value fixes for property value read from a version</summary>
    internal override string GetPropertyValueFixup(XmlReadContext context, string value)
    {
      // Applies to network references only. Files before version 53 with an empty or "null" value
      // get the current network expression, returned immediately.
      if (context.GetFileVersion() < 53 && this.elementClassType == typeof (NetworkElement) && (string.IsNullOrEmpty(value) || ComponentExtensions.StringExtensions.IsSameIgnoreCase(value, "null")))
        return "Entity.CurrentNetwork";
      // Files before version 88 may hold localized forms of the no-network label; each listed one
      // is mapped to the English label and returned without passing the version 125 step.
      if (context.GetFileVersion() < 88 && this.elementClassType == typeof (NetworkElement))
      {
        switch (value)
        {
          case "Не Network (Free Space)":
          case "Ne Síť (Free Space)":
          case "Hayır Ağ (Boş Alan)":
          case "Nein Netzwerk (Free Space)":
          case "No Network (espacio libre)":
          case "Pas de réseau (espace libre)":
          case "いいえネットワーク（フリースペース）":
          case "没有网络（自由空间）":
            return "No Network (Free Space)";
        }
      }
      // Files before version 125 holding the English label, compared ignoring case, get the
      // current no-network label; every other value passes through unchanged.
      if (context.GetFileVersion() < 125 && this.elementClassType == typeof (NetworkElement) && ComponentExtensions.StringExtensions.IsSameIgnoreCase(value, "No Network (Free Space)"))
        return NetworkDefinition.NoNetworkLabel;
      return value;
    }

    /// <summary>Copy properties to this instance from the passed instance.</summary>
    public override void CopyFrom(PropertyDefinition other)
    {
      // The GUID is copied before the base copy; other fields here are left to the base
      // implementation.
      ElementReferenceProperty property = other as ElementReferenceProperty;
      if (property != null)
        this.ReferenceGuid = property.ReferenceGuid;
      base.CopyFrom(other);
    }

    private bool IsElementClassMatch(ElementDefinition definition)
    {
      // Exact type match: a definition whose element type is a subclass of the class type does not
      // match.
      return definition.ElementType == this.elementClassType;
    }

    private bool IsElementClassMatchForLookup(ElementDefinition definition)
    {
      return definition.ElementType == this.elementClassType;
    }

    private bool GetAllowProcessInputArguments()
    {
      return this.allowProcessInputArguments;
    }

    private void SetAllowProcessInputArguments(bool value)
    {
      this.allowProcessInputArguments = value;
    }

    private bool IsInputArgumentsEnabled()
    {
      // Process argument rows are editable only for ProcessElement references; the visible check
      // below uses the same rule.
      return this.elementClassType == typeof (ProcessElement);
    }

    private bool IsInputArgumentsVisible()
    {
      return this.elementClassType == typeof (ProcessElement);
    }

    private bool GetAllowProcessReturnValues()
    {
      return this.allowProcessReturnValues;
    }

    private void SetAllowProcessReturnValues(bool value)
    {
      this.allowProcessReturnValues = value;
    }

    private bool IsReturnValuesEnabled()
    {
      return this.elementClassType == typeof (ProcessElement);
    }

    private bool IsReturnValuesVisible()
    {
      return this.elementClassType == typeof (ProcessElement);
    }

    private string GetInitialValuesText()
    {
      return this.GetInitialValuesSummary();
    }

    private bool IsInitialValuesEnabled()
    {
      // Initial values can be edited only for object instance references.
      return this.ReferenceType == ElementReferenceType.ObjectInstance;
    }

    private IGridObjectCollection GetInitialValuesCollection()
    {
      return (IGridObjectCollection) this.InitialValues;
    }

    private bool GetDisplayJustInstances()
    {
      return this.DisplayJustObjectInstanceSelections;
    }

    private void SetDisplayJustInstances(bool value)
    {
      this.DisplayJustObjectInstanceSelections = value;
    }

    private bool IsDisplayJustInstancesEnabled()
    {
      return this.elementClassType == (System.Type) null;
    }

    private bool IsDisplayJustInstancesVisible()
    {
      return this.elementClassType == (System.Type) null;
    }

    private ContextFlags GetInitialValuesPropertyGroup()
    {
      // Assumes GetElementDefinition finds a definition; with none, this call has no object to act
      // on.
      return this.GetElementDefinition().GetRootPropertyGroup();
    }

    private string GetCollectionName()
    {
      // Supplies the collection's name, which is why the Name setter raises the collection's
      // name-changed event.
      return this.Name;
    }

    /// <summary>
    /// Holds data for one ReadXmlAttributes call so the predicate and setter callbacks can reach
    /// the type name and owning property.
    /// </summary>
    private sealed class ReadXmlAttributesState
    {
      public string typeName;
      public ElementReferenceProperty owner;

      public bool MatchesTypeName(ElementDefinition definition)
      {
        return definition.Name == this.typeName;
      }

      public void SetInputArgumentsAllowed(bool value)
      {
        this.owner.allowProcessInputArguments = value;
      }

      public void SetReturnValuesAllowed(bool value)
      {
        this.owner.allowProcessReturnValues = value;
      }

      public void SetReferenceTypeFromXml(ElementReferenceType value)
      {
        // Goes through the public setter, so a loaded reference type that differs from the current
        // one notifies the group.
        this.owner.ReferenceType = value;
      }

      public void SetDisplayJustInstancesFromXml(bool value)
      {
        // Sets the stored flag; the property getter still ignores it while a class type is set.
        this.owner.DisplayJustObjectInstanceSelections = value;
      }
    }

    /// <summary>A grid property value editor managed with custom get and set delegates</summary>
    private class ReferenceTypeGridItem : DelegatedProperty<ElementReferenceType>, IRestorableProperty
    {
      private readonly ElementReferenceProperty owner;

      /// <summary>
      /// All base delegates are null because the overridden get and set methods below read and
      /// write the owner directly.
      /// </summary>
      public ReferenceTypeGridItem(ElementReferenceProperty owner)
        : base((Func<ElementReferenceType>) null, (Action<ElementReferenceType>) null, (NameValidatorHandler<ElementReferenceType>) null, (Func<string[]>) null, (Func<string>) null, (Func<bool>) null, (Func<bool>) null, (Func<IGridObjectCollection>) null, (Func<Color>) null)
      {
        this.owner = owner;
      }

      protected override void SetPropertyValue(ElementReferenceType value)
      {
        this.owner.ReferenceType = value;
      }

      protected override ElementReferenceType GetPropertyValue()
      {
        return this.owner.ReferenceType;
      }

      public object SetRestorableProperty(object value, object restoreState)
      {
        // Returns whatever restore state the owner's group produces for the change, or null when
        // nothing changed or no group is set.
        return this.owner.SetReferenceType((ElementReferenceType) value, restoreState);
      }
    }

    [Serializable]
    private sealed class ActionHolder
    {
      /// <summary>
      /// Created on first use in GetGridPropertyItemList and reused for every later grid build.
      /// </summary>
      public static Action<string> sharedAction;
      public static readonly ElementReferenceProperty.ActionHolder Instance = new ElementReferenceProperty.ActionHolder();

      internal void DoNothing(string value)
      {
      }
    }
  }
}
