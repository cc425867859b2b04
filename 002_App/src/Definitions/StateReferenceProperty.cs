/*
 * Defines a real-valued numeric property definition that refers to model state. It carries a
 * reference type, an assignable flag and a per-dimension collection of default indices. The
 * definition fills a property grid and reads and writes its settings as XML attributes plus an
 * index-defaults body. It also takes part in default-value snapshot and restore by pairing the
 * base default with copies of its index levels. Default indices come either from the definition's
 * own collection or from a property-bag node chosen by the replication context. A nested location
 * object edits X, Y and Z through numeric bindings that accept a number, a property name or a
 * Table.Column reference, and report parse errors to the owning model.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Definitions;


[Dorvetec.Containers.PropertyDefinitionName("StateProperty")]
internal class StateReferenceProperty : ModelElements.NumericProperty, GalteZa.IStateReferencePropertyDefinition, GalteZa.IPropertyDefinition
{
    private bool isAssignable;
    /// <summary>
    /// Starts as None, which makes QualifyAsValidReference accept any candidate that the base check
    /// accepts.
    /// </summary>
    private Dorvetec.DorvetecEnums.StateReferenceType referenceType;
    private bool dontUseAssociatedObjects;
    private bool usesIndexDefaults;
    /// <summary>
    /// Subscribers notified by NotifyPropertyRemoved. The field is changed only through the
    /// compare-and-swap loops in AddRemovedHandler and RemoveRemovedHandler.
    /// </summary>
    private System.EventHandler removedHandler;
    /// <summary>
    /// Owned collection of default indices, created in the constructor with this definition as its
    /// owner. ResolveIndexDefaults falls back to it whenever no property-bag node supplies its own.
    /// </summary>
    private Bindings.DefaultIndexCollection indexDefaults;
    /// <summary>
    /// The data type is always Real. The index-default collection is created first and is set
    /// nowhere else, so IndexDefaults returns a collection for every constructed instance.
    /// </summary>
    public StateReferenceProperty(string name) : base(name, Dorvetec.DorvetecEnums.NumericDataType.Real)
    {
        SetIndexDefaults(new Bindings.DefaultIndexCollection(this));
        referenceType = Dorvetec.DorvetecEnums.StateReferenceType.None;
        DefaultString = NullString;
        DataFormat = Dorvetec.DataFormat.List;
        isAssignable = false;
    }
    /// <summary>
    /// Each instance is a connection argument bound to the defining replication;
    /// LoadDefaultValueFrom casts the instance to this type.
    /// </summary>
    public override Properties2.PropertyInstance CreateInstance(Bindings.TableRow definingReplication)
    {
        return new ModelElements.ConnectionArgument(this, definingReplication);
    }
    #region IGridObjectDefinition Methods
    public override string GetGridObjectClassName()
    {
        return Localization.ResourceStrings.StatePropertyClassName();
    }
    public override string GetGridObjectDescription()
    {
        return Localization.ResourceStrings.StatePropertyLongDescription();
    }
    #endregion
    #region IStateReferencePropertyDefinition Properties
    
    public bool IsAssignable()
    {
        return isAssignable;
    }
    public void SetIsAssignable(bool value)
    {
        // Raises a change notification named after the setting, so listeners see edits made
        // through this setter.
        isAssignable = value;
        Changed("IsAssignable", null);
    }
    
    public bool DontUseAssociatedObjects()
    {
        return dontUseAssociatedObjects;
    }
    public void SetDontUseAssociatedObjects(bool value)
    {
        dontUseAssociatedObjects = value;
        Changed("DontUseAssociatedObjects", null);
    }
    
    public bool UsesIndexDefaults()
    {
        return usesIndexDefaults;
    }
    public void SetUsesIndexDefaults(bool value)
    {
        // Stores the flag without raising a change notification, unlike SetIsAssignable and
        // SetDontUseAssociatedObjects.
        usesIndexDefaults = value;
    }
    #endregion
    #region IStateReferenceDefinition Properties
    public Dorvetec.DorvetecEnums.StateReferenceType ReferenceType()
    {
        return referenceType;
    }
    public void SetReferenceType(Dorvetec.DorvetecEnums.StateReferenceType value)
    {
        // Also reached while reading XML through ReadReferenceType; no change notification is
        // raised here.
        referenceType = value;
    }
    #endregion
    #region IValidReferenceEntity Methods
    /// <summary>
    /// Applies the base check first, then a compatibility table keyed on this definition's
    /// reference type. None accepts anything the base accepts. Scalar also accepts NIndexed and
    /// TwoIndexed. NIndexed and TwoIndexed accept each other, and any type accepts the same type.
    /// For example, this NIndexed and a Scalar candidate match none of the pairs and differ, so the
    /// result is false.
    /// </summary>
    public override bool QualifyAsValidReference(Properties2.PropertyDefinition obj)
    {
        if (base.QualifyAsValidReference(obj))
        {
            if (referenceType == Dorvetec.DorvetecEnums.StateReferenceType.None) return true;
            StateReferenceProperty sdef = obj as StateReferenceProperty;
            if (this.ReferenceType() == Dorvetec.DorvetecEnums.StateReferenceType.Scalar && sdef.ReferenceType() == Dorvetec.DorvetecEnums.StateReferenceType.NIndexed) return true;
            if (this.ReferenceType() == Dorvetec.DorvetecEnums.StateReferenceType.Scalar && sdef.ReferenceType() == Dorvetec.DorvetecEnums.StateReferenceType.TwoIndexed) return true;
            if (this.ReferenceType() == Dorvetec.DorvetecEnums.StateReferenceType.NIndexed && sdef.ReferenceType() == Dorvetec.DorvetecEnums.StateReferenceType.TwoIndexed) return true;
            if (this.ReferenceType() == Dorvetec.DorvetecEnums.StateReferenceType.TwoIndexed && sdef.ReferenceType() == Dorvetec.DorvetecEnums.StateReferenceType.NIndexed) return true;
            if (sdef.ReferenceType() == referenceType) return true;
        }
        return false;
        #endregion
    }
    #region IGridPropertyContainer Methods
    private string GetDimedIndexesText(Bindings.ContextFlags defaultReplication)
    {
        // Shows the count of resolved default indices through a localized format, using 0 when
        // resolution yields null. With three index levels, the format is filled with 3.
        return string.Format(Localization.ResourceStrings.RepeatGroupValueFormat(), this.ResolveIndexDefaults(defaultReplication)?.Count ?? 0);
    }
    public override PropertyGrid.TreeItemList GetGridPropertyItemList(PropertyGrid.TreeItemList itemList, Bindings.ObjectDefinition propertyBagDefinition)
    {
        // The base rows are built first; the state rows are then appended, and the index-default
        // row is inserted after the default-value row.
        BuildGridPropertyItemList(itemList, propertyBagDefinition);
   
        // Both new rows go into the state category, which is found or created by its localized
        // name.
        var stateIndicesCategory = itemList.FindOrAdd(Localization.ResourceStrings.StatePropertyCategory());

        var stateReferenceTypeProperty = new PropertyGrid.TreeItem(
            Localization.ResourceStrings.StatePropertyReferenceTypeName(),
            stateIndicesCategory,
            this.ReferenceType(),
            Dorvetec.DorvetecEnums.StateReferenceType.None,
            Dorvetec.PropertyGridFeel.none,
            Localization.ResourceStrings.StatePropertyReferenceTypeDescription(),
            new Properties2.DelegatedProperty<Dorvetec.DorvetecEnums.StateReferenceType>(
                () => this.ReferenceType(),
                l => this.SetReferenceType(l),
                (PropertyGrid2.NameValidatorHandler<Dorvetec.DorvetecEnums.StateReferenceType>) null));
        itemList.Add(stateReferenceTypeProperty);

        var dataFormatProperty = new PropertyGrid.TreeItem(
            Localization.ResourceStrings.NumericDataFormatName(),
            stateIndicesCategory,
            this.NumericDataFormat,
            default(Dorvetec.DorvetecEnums.NumericFormat),
            Dorvetec.PropertyGridFeel.none,
            Localization.ResourceStrings.NumericDataFormatDescription(),
            new Properties2.DelegatedProperty<Dorvetec.DorvetecEnums.NumericFormat>(
                () => this.NumericDataFormat,
                l => this.NumericDataFormat = l,
                (PropertyGrid2.NameValidatorHandler<Dorvetec.DorvetecEnums.NumericFormat>) null));
        itemList.Add(dataFormatProperty);

        // When no bag definition is given, the context stays null and the index-default row
        // resolves its collection from that null context.
        Bindings.ContextFlags localPropertyBag = null;
        if (propertyBagDefinition!= null)
        {
            localPropertyBag = propertyBagDefinition.GetPropertyGroupDefinition(Group.GroupKey);
        }

        // The row shows the index count as text and its setter ignores input. The button supplies
        // the collection from ResolveIndexDefaults for the same context, so changes happen inside
        // that collection rather than through the text.
        var indexDefaultDimPF = new PropertyGrid.TreeItem(
            Localization.ResourceStrings.PropertyDefaultIndices(),
            stateIndicesCategory,
            GetDimedIndexesText(localPropertyBag),
            GetDimedIndexesText(localPropertyBag),
            Dorvetec.PropertyGridFeel.button,
            Localization.ResourceStrings.PropertyDefaultIndicesDescription(),
            new Properties2.DelegatedProperty<string>(
                () => GetDimedIndexesText(localPropertyBag),
                s => { },
                new Func<PropertyGrid2.IGridObjectCollection>(() => ResolveIndexDefaults(localPropertyBag)))
        );
        
        // Read-only keeps the count text from being typed over; the collection reached through the
        // button is the editing path.
        indexDefaultDimPF.SetReadOnly(true);

        // Places the index-default row directly after the default-value row so the two are shown
        // together.
        int indx = ComponentExtensions.CollectionHelper.FindIndex(itemList, (PropertyGrid.TreeItem item) => item.DisplayName == Localization.ResourceStrings.PropertyDefaultValueName());

        itemList.Insert(indx + 1, indexDefaultDimPF);
        return itemList;
    }
    #endregion
    #region Internal Methods

    /// <summary>
    /// Get the value provider that can be used for storing temp values in value providers
    /// </summary>
    internal override AllocationModel.IValueLookup ValueProvider
    {
        get
        {
            // A new collector is built on each read from the current null string, flags and
            // reference type, so setting changes show up in the next read.
            return new Bindings.ValueNameCollector(this.NullString, IsAssignable(), DontUseAssociatedObjects(), this.ReferenceType(), null);
        }
    }
    #endregion
	
    #region XML Processing
    protected override void WriteXmlAttributes(System.Xml.XmlWriter writer, Xml.ItemsDocumentWriter replicationReferenceTable, Bindings.ContextFlags defaultReplication)
    {
		base.WriteXmlAttributes(writer,  replicationReferenceTable, defaultReplication);
        
        // Written only when not None, so a missing attribute on read leaves the constructor's None
        // in place.
        if (ReferenceType() != Dorvetec.DorvetecEnums.StateReferenceType.None)
            Xml.XmlFormatter.WriteAttribute(writer, "ReferenceType", this.ReferenceType().ToString());
        
        // Only a true value is written; an absent attribute means false, which matches the
        // constructor default.
        Xml.XmlFormatter.WriteBoolAttributeIfTrue(writer, "IsAssignable", IsAssignable());
    }
    protected override void ReadXmlAttributes(System.Xml.XmlReader reader, Xml.XmlReadContext gridObjectReferencer, Bindings.ContextFlags defaultReplication)
    {
        base.ReadXmlAttributes(reader, gridObjectReferencer, defaultReplication);

		// Values are passed to the private Read setters. ReadIsAssignable assigns the field
		// directly, so no change notification is raised while loading.
		Xml.XmlFormatter.ReadBoolAttribute(reader, "ReferenceType", (System.Action<Dorvetec.DorvetecEnums.StateReferenceType>)this.ReadReferenceType);
        Xml.XmlFormatter.ReadBoolAttribute(reader, "IsAssignable", (System.Action<bool>)this.ReadIsAssignable);
    }

    protected override void WriteXmlBody(System.Xml.XmlWriter writer, Xml.ItemsDocumentWriter replicationReferenceTable)
    {
        base.WriteXmlBody(writer,  replicationReferenceTable);
        // Index defaults are written after the base body; ReadXmlBody tries the base reader first
        // and offers the element to the index defaults only when the base did not consume it.
        IndexDefaults().WriteXml(writer, replicationReferenceTable);
    }

    protected override bool ReadXmlBody(System.Xml.XmlReader reader, Xml.XmlReadContext gridObjectReferencer, Xml.INameValidator checkForErrorDelegate)
    {
		bool rc = base.ReadXmlBody(reader,  gridObjectReferencer, checkForErrorDelegate);
        // When the base reader handled the current element, that result is returned at once
        // without touching the index defaults.
        if (rc) return rc;
        rc |= IndexDefaults().ReadXml(reader, gridObjectReferencer);
		return rc;
    }

    #endregion

    #region Copy State references

    public override System.Type  NativeObjectType
    { 
        get 
        { 
            // Values of this definition are handled as strings even though its numeric data type
            // is Real.
            return typeof(string);
        }
    }
    public override void CopyFrom(Properties2.PropertyDefinition source)
    {
        // Only the reference type is copied here, before the base copy. For a source of another
        // definition type, only the base copy runs.
        var sdef = source as StateReferenceProperty;
        if (sdef != null)
        {
            SetReferenceType(sdef.ReferenceType());
        }
        base.CopyFrom(source);
    }
    #endregion
    #region IGridPropertyDefaultValue Members

    public override object LoadDefaultValueFrom(Properties2.PropertyInstance pi, Bindings.ContextFlags defaultReplication)
    {
        // Snapshots the base default, then, if the instance carries default index values, merges
        // them into the resolved index levels and swaps the merged copies into the live
        // collection.
        object storageType = base.LoadDefaultValueFrom(pi, defaultReplication);
        Bindings.DefaultIndex[] storedDefaultIndexLevels = null;
        Bindings.DefaultIndex[] uiDefaultIndexLevels = null;
        ModelElements.ConnectionArgument sdefpi = pi as ModelElements.ConnectionArgument;
        // When the instance has no default index values, nothing is merged and both arrays in the
        // returned tuple stay null.
        if (sdefpi.DefaultIndexValues != null && sdefpi.DefaultIndexValues.Length > 0)
        {
            var defaultIndexLevels = ResolveIndexDefaults(defaultReplication);
            // Keeps the original level objects in their current order so RestoreDefaultValue can
            // put them back unchanged.
            storedDefaultIndexLevels = defaultIndexLevels.ToArray();
            
            // Builds new level objects keyed by dimension, each holding a copy of its stored
            // value; a duplicate dimension makes ToDictionary throw.
            var storedDict = storedDefaultIndexLevels.ToDictionary(k=> k.Dimension, v=>new Bindings.DefaultIndex(defaultIndexLevels) { DefaultIndexValue = v.DefaultIndexValue});
            // Instance value i goes to dimension i+1. With stored dimensions 1 and 2 and three
            // instance values, dimensions 1 and 2 take the new display texts and dimension 3 is
            // added as a new level.
            for (int i = 0; i < sdefpi.DefaultIndexValues.Length; i++)
            {
                Properties.ExpressionBinding idx = sdefpi.DefaultIndexValues[i];
                if (storedDict.ContainsKey(i+1))
                    storedDict[i+1].DefaultIndexValue = idx.DisplayText;
                else
                    storedDict[i+1] = new Bindings.DefaultIndex(defaultIndexLevels) {DefaultIndexValue = idx.DisplayText};
            }
            // Ordering by dimension yields levels 1..n in order. The live collection is replaced
            // by these copies, while the stored array still holds the untouched originals.
            uiDefaultIndexLevels = storedDict.OrderBy(k=>k.Key).Select(k=>k.Value).ToArray();
            defaultIndexLevels.Clear();
            defaultIndexLevels.AddRange(uiDefaultIndexLevels);
        }
        
        // The tuple holds, in order: the original levels, the applied levels, the context used for
        // resolution and the base default value.
        return new Tuple<Bindings.DefaultIndex[],Bindings.DefaultIndex[],Bindings.ContextFlags,object>(storedDefaultIndexLevels, uiDefaultIndexLevels, defaultReplication, storageType);
    }
    public override object RestoreDefaultValue(object entityDefaultValue)
    {
        // Only a tuple of exactly the shape produced by LoadDefaultValueFrom is handled; any other
        // object returns null.
        if (entityDefaultValue is Tuple<Bindings.DefaultIndex[],Bindings.DefaultIndex[],Bindings.ContextFlags,object> sdefStorageItem)
        {
            Bindings.DefaultIndex[] storedIndexLevels = sdefStorageItem.Item1;
            Bindings.DefaultIndex[] uiDefaultIndexLevels = sdefStorageItem.Item2;
            Bindings.ContextFlags defaultReplication = sdefStorageItem.Item3;
            object storageType = sdefStorageItem.Item4;

            var defaultLevels = ResolveIndexDefaults(defaultReplication);
            // Clearing first means a null stored array leaves the resolved collection empty.
            defaultLevels.Clear();
            if (storedIndexLevels != null)
                defaultLevels.AddRange(storedIndexLevels);
            // Restores the base value only after the index levels have been put back.
            storageType = base.RestoreDefaultValue(storageType);
            // The first two arrays are swapped, so passing the returned tuple back in later
            // reinstates the levels that were applied before this restore.
            return new Tuple<Bindings.DefaultIndex[],Bindings.DefaultIndex[],Bindings.ContextFlags,object>(uiDefaultIndexLevels, storedIndexLevels, defaultReplication, storageType);
        }
        return null;
    }

    #endregion
    #region Property Definition Removal
    internal void AddRemovedHandler(EventHandler defnRemovalEventHandler)
    {
        // Subscribes without a lock by retrying a compare-and-swap until no other thread has
        // changed the field in between.
        EventHandler eh = null;
        EventHandler tmp = removedHandler;
        do
        {
            eh = tmp;
            System.EventHandler eh3 = (EventHandler) System.Delegate.Combine(eh, defnRemovalEventHandler);
            // The swap succeeds only if the field still holds the delegate that was read.
            // Otherwise the returned newer delegate becomes the base for the next try, so
            // concurrent subscriptions are not lost.
            tmp = System.Threading.Interlocked.CompareExchange<EventHandler>(ref removedHandler, eh3, eh);
        } while (tmp != eh);
    }
    internal void RemoveRemovedHandler(EventHandler defnRemovalEventHandler)
    {
        // Same retry loop as AddRemovedHandler, but removing instead of combining. Removing a
        // handler that is not subscribed leaves the list unchanged.
        EventHandler eh = null;
        EventHandler tmp = removedHandler;
        do
        {
            eh = tmp;
            System.EventHandler eh3 = (EventHandler) System.Delegate.Remove(eh, defnRemovalEventHandler);
            tmp = System.Threading.Interlocked.CompareExchange<EventHandler>(ref removedHandler, eh3, eh);
        } while (tmp != eh);
    }

    public override void NotifyPropertyRemoved()
    {
        // Subscribers are told before the base removal logic runs.
        removedHandler?.Invoke(this, System.EventArgs.Empty);

        base.NotifyPropertyRemoved();
    }
    #endregion

    #region IStatePropertyDefaultIndices Members

    private Bindings.DefaultIndexCollection IndexDefaults()
    {
        return indexDefaults;
    }
    private void SetIndexDefaults(Bindings.DefaultIndexCollection value)
    {
        indexDefaults = value;
    }
    public Bindings.DefaultIndexCollection ResolveIndexDefaults(Bindings.ContextFlags defaultReplication)
    {
        // When the context is the definition's own owner set, the owned collection is returned
        // without looking for a bag node.
        if (ReferenceEquals(defaultReplication, OwnerDefinitions))
            return IndexDefaults();
        // For another context, a bag node found for this property index supplies its own indices.
        // Without such a node, the method falls back to the owned collection.
        var sdefpi = FindPropertyBagNode(PropertyIndex, defaultReplication);
        if (sdefpi != null)
            return sdefpi.GetDefaultIndices();
        return IndexDefaults();
    }
    public GalteZa.IStatePropertyDefaultIndices GetIndexDefaultValues(GalteZa.IPropertyDefinitions defaultReplication)
    {
        // A context that is not ContextFlags arrives as null through the as cast.
        return this.ResolveIndexDefaults(defaultReplication as Bindings.ContextFlags);
    }
    #endregion
    private void ReadReferenceType(Dorvetec.DorvetecEnums.StateReferenceType value)
    {
        SetReferenceType(value);
    }
    private void ReadIsAssignable(bool isDataAssignable)
    {
        isAssignable = isDataAssignable;
    }

#region FormHelper Classes

	#region Number Formatter for State Typed Editing Locations

    /// <summary>
    /// Binds one coordinate as a nullable double. Text is parsed with invariant culture and any
    /// number style, so the user's locale does not change how digits, separators or exponents are
    /// read.
    /// </summary>
    private sealed class NumericValueBinding : ReferenceValueBinding<ModelElements.NumericProperty, ModelElements.UnitizedNumericProperty, double?, double>
    {
        public NumericValueBinding(StateReferenceProperty definition, Func<string> eventSender, bool referenceSupport = false, PropertyGrid2.IGridObject errorNotificationObject = null)
            :base(definition, eventSender, referenceSupport, errorNotificationObject){}
        protected override string FormatNullableValue(double? value)
        {
            if(value.HasValue)
                return value.Value.ToString(CultureInfo.InvariantCulture);
            return null;
        }
        protected override string FormatValue(double item)
        {
            return item.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Null converts to 0, so a cleared literal contributes 0 wherever a plain value is
        /// required.
        /// </summary>
        protected override double Convert(double? item)
        {
            return item ?? 0;
        }

        protected override bool TryParse(string text, out double? value)
        {
            value = null;
            if (double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out double dbl))
            {
                value = dbl;
                return true;
            }
            return false;
        }
        /// <summary>
        /// With fallback off, text that is neither a number nor a resolvable property name leaves
        /// no value, and SetText records an error.
        /// </summary>
        protected override bool FallbackToDefaultValue => false;
        protected override double? FallbackValueFrom(string text)
        {
            return null;
        }
        protected override double GetValueFromProperty(Properties2.PropertyInstance pi, double defaultValue)
        {
            // Reads the stored double only from unitized numeric instances; any other instance
            // yields the supplied default.
            return (pi as ModelElements.UnitizedNumericProperty)?.GetStoredDouble() ?? defaultValue;
        }
    }
    /// <summary>
    /// Holds X, Y and Z as plain text until an owner exists, and as bindings afterwards. Getters
    /// prefer the binding's display text, and setters update both the text and the binding.
    /// </summary>
    public class QueueSetLocation : PropertyGrid2.IGridObject
    {
        private StateReferenceProperty owner = null;
        private readonly Func<string[]> candidatesGetter;
        private NumericValueBinding xBinding = null;
        private NumericValueBinding yBinding = null;
        private NumericValueBinding zBinding = null;


        /// <summary>
        /// Text kept alongside the bindings; it seeds each binding when the binding is created.
        /// </summary>
        private string xText = "0";
        private string yText = "0";
        private string zText = "0";
        private readonly Action changedAction;

        public QueueSetLocation(Func<string[]> getCandidates, Action eventAction = null, StateReferenceProperty queueSet = null)
        {
            // A null candidates getter is replaced by one returning an empty array, so the
            // candidate lookups can call it without a check. Bindings are created only when an
            // owner is given.
            candidatesGetter = getCandidates??(()=>Array.Empty<string>());
            changedAction = eventAction;
            owner = queueSet;
            CreateBindings();
        }

        public void UpdateOwner(StateReferenceProperty queueSet)
        {
            // A null owner is ignored. The same owner with existing bindings changes nothing.
            // Otherwise the current texts are captured, the bindings are rebuilt against the new
            // owner, and the texts are reapplied so names resolve in the new context.
            if (queueSet == null) return;
            bool nochange = owner == queueSet;
            owner = queueSet;
            if(nochange && xBinding != null) return;
            string x = X();
            string y = Y();
            string z = Z();
            // Clearing is required because CreateBindings returns early while X already has a
            // binding.
            xBinding = null;
            yBinding = null;
            zBinding = null;
            CreateBindings();
            SetX(x);
            SetY(y);
            SetZ(z);
        }

        private void CreateBindings()
        {
            if (owner == null) return;
            // Checking X alone is enough because all three bindings are created and cleared
            // together.
            if(xBinding != null) return;
            xBinding = CreateBinding(Localization.ResourceStrings.QueueSetXPosition(), xText);
            yBinding = CreateBinding(Localization.ResourceStrings.QueueSetYPosition(), yText);
            zBinding = CreateBinding(Localization.ResourceStrings.QueueSetZPosition(), zText);
        }

        private NumericValueBinding CreateBinding(string name, string text)
        {
            // Each binding accepts Table.Column references and reports its errors under its
            // coordinate name against this location object.
            NumericValueBinding binding = new NumericValueBinding(owner, () => name, true, this);
            binding.SetText(text??string.Empty);
            return binding;
        }

        private const string ElementName = "QueueSetAutoPlacement";

        #region Location Properties

        public string X()
        {
            return xBinding?.DisplayText() ?? xText;
        }

        public void SetX(string value)
        {
            // Null becomes empty text. An existing binding re-parses the text at once, which may
            // set or clear an error on the owning model.
            xText = value ?? string.Empty;
            if (xBinding != null)
            {
                xBinding.SetText(xText);
            }
        }

        public string Y()
        {
            return yBinding?.DisplayText() ?? yText;
        }

        public void SetY(string value)
        {
            yText = value ?? string.Empty;
            if (yBinding != null)
            {
                yBinding.SetText(yText);
            }
        }

        public string Z()
        {
            return zBinding?.DisplayText() ?? zText;
        }

        public void SetZ(string value)
        {
            zText = value ?? string.Empty;
            if (zBinding != null)
            {
                zBinding.SetText(zText);
            }
        }

        #endregion
        #region Custom Formatting for Queue Set Location, X, Y and Z properties

        /// <summary>
        /// Optional overrides: when one is set, the matching GetXError, GetYError or GetZError
        /// returns its text instead of the binding's error.
        /// </summary>
        public Func<string> XValueProvider { get; set; }
        public Func<string> YValueProvider { get; set; }
        public Func<string> ZValueProvider { get; set; }

        #endregion
        public string GetGridObjectClassName()
        {
            return Localization.ResourceStrings.QueueSetCoordinateGrid();
        }

        public string GetGridObjectDescription()
        {
            return Localization.ResourceStrings.QueueSetCoordinateGridDesc();
        }
        public string GetGridObjectInstanceName()
        {
            return "Queue Set Location";
        }

        /// <summary>
        /// Adds three editable list rows with default "0". Each row reads the current text, writes
        /// through SetXText-style methods that also fire the change callback, offers the candidate
        /// names and shows the coordinate's error text.
        /// </summary>
        public PropertyGrid.TreeItemList GetGridPropertyItemList(PropertyGrid.TreeItemList members, Bindings.ObjectDefinition propertyBagDefinition)
        {
            var cat = members.FindOrAdd(Localization.ResourceStrings.LocationProp());
            members.Add(new PropertyGrid.TreeItem(Localization.ResourceStrings.QueueSetXPosition(), cat, X(),
                "0", Dorvetec.PropertyGridFeel.editlist, Localization.ResourceStrings.QueueSetXPositionDesc(),
                new Properties2.DelegatedProperty<string>(this.GetXText, this.SetXText, (PropertyGrid2.NameValidatorHandler<string>) null, this.GetXCandidates, this.GetXError)));
            members.Add(new PropertyGrid.TreeItem(Localization.ResourceStrings.QueueSetYPosition(), cat, Y(),
                "0", Dorvetec.PropertyGridFeel.editlist,
                Localization.ResourceStrings.QueueSetYPositionDesc(),
                new Properties2.DelegatedProperty<string>(this.GetYText, this.SetYText, (PropertyGrid2.NameValidatorHandler<string>) null, this.GetYCandidates, this.GetYError)));
            members.Add(new PropertyGrid.TreeItem(Localization.ResourceStrings.QueueSetZPosition(), cat, Z(),
                "0", Dorvetec.PropertyGridFeel.editlist,
                Localization.ResourceStrings.QueueSetZPositionDesc(),
                new Properties2.DelegatedProperty<string>(this.GetZText, this.SetZText, (PropertyGrid2.NameValidatorHandler<string>) null, this.GetZCandidates, this.GetZError)));
            return members;
        }

        public double[] GetXValues(Bindings.TableRow defaultReplication)
        {
            // Without a binding (no owner yet) there are no values. Otherwise the binding yields
            // one value for a literal, or the referenced values for the given row.
            if (xBinding == null) return Array.Empty<double>();
            return xBinding.GetValues(defaultReplication);
        }

        public double[] GetYValues(Bindings.TableRow defaultReplication)
        {
            if (yBinding == null) return Array.Empty<double>();
            return yBinding.GetValues(defaultReplication);
        }

        public double[] GetZValues(Bindings.TableRow defaultReplication)
        {
            if (zBinding == null) return Array.Empty<double>();
            return zBinding.GetValues(defaultReplication);
        }

        public bool ReferencesProperty(Properties2.PropertyInstance pi)
        {
            // True as soon as any one coordinate references the instance; missing bindings count
            // as false.
            if (xBinding?.ReferencesProperty(pi) ?? false) return true;
            if (yBinding?.ReferencesProperty(pi) ?? false) return true;
            return zBinding?.ReferencesProperty(pi) ?? false;
        }

        public bool ReferencesTable(Tables.BoundTable mx)
        {
            if (xBinding?.ReferencesTable(mx) ?? false) return true;
            if (yBinding?.ReferencesTable(mx) ?? false) return true;
            return zBinding?.ReferencesTable(mx) ?? false;
        }

        public void OnRefresh(PropertyGrid.RefreshReason memberChangedAction)
        {
            // Each notification is forwarded to all three bindings so each can re-resolve its own
            // text.
            xBinding?.OnRefresh(memberChangedAction);
            yBinding?.OnRefresh(memberChangedAction);
            zBinding?.OnRefresh(memberChangedAction);
        }

        public void OnTableChanged(Tables.BoundTable model, PropertyGrid.ChangeScope eventType)
        {
            xBinding?.OnTableChanged(model, eventType);
            yBinding?.OnTableChanged(model, eventType);
            zBinding?.OnTableChanged(model, eventType);
        }

        public void OnTableFieldChanged(Tables.BoundTable model, Properties2.PropertyDefinition property, PropertyGrid.ChangeScope eventType)
        {
            xBinding?.OnTableFieldChanged(model, property, eventType);
            yBinding?.OnTableFieldChanged(model, property, eventType);
            zBinding?.OnTableFieldChanged(model, property, eventType);
        }

        public void OnPropertyDefinitionChanged(Properties2.PropertyDefinition property, PropertyGrid.ChangeScope eventType)
        {
            xBinding?.OnPropertyDefinitionChanged(property, eventType);
            yBinding?.OnPropertyDefinitionChanged(property, eventType);
            zBinding?.OnPropertyDefinitionChanged(property, eventType);
        }

        internal void WriteQueueSetXml(System.Xml.XmlWriter writer,  Xml.ItemsDocumentWriter rrt)
        {
           writer.WriteStartElement(ElementName);
            Xml.XmlFormatter.WriteAttributeIfNotEmpty(writer, "X", X());
            Xml.XmlFormatter.WriteAttributeIfNotEmpty(writer, "Y", Y());
            Xml.XmlFormatter.WriteAttributeIfNotEmpty(writer, "Z", Z());
            writer.WriteEndElement();
        }

        internal static QueueSetLocation ReadFrom(System.Xml.XmlReader reader, Xml.XmlReadContext grr, StateReferenceProperty el)
        {
            // Returns null unless the reader is on the location element. The new object receives
            // the given property as owner, so bindings exist before the coordinates are read into
            // them.
            if (reader.Name != ElementName) return null;
            QueueSetLocation value = new QueueSetLocation(()=>Array.Empty<string>(), null, el);
            value.ReadQueueSetXml(reader, grr);
            return value;
        }

        internal bool ReadQueueSetXml(System.Xml.XmlReader reader, Xml.XmlReadContext  grr)
        {
           return Xml.XmlFormatter.ReadSimpleElement(reader, ElementName, delegate(System.Xml.XmlReader r)
            {
                Xml.XmlFormatter.ReadBoolAttribute(reader, "X", this.SetX);
                Xml.XmlFormatter.ReadBoolAttribute(reader, "Y", this.SetY);
                Xml.XmlFormatter.ReadBoolAttribute(reader, "Z", this.SetZ);
            }, null);
        }

        internal bool HasMatchingValue()
        {
            // True when at least one coordinate resolved to a property rather than to a literal
            // number.
            if(xBinding?.HasReferencedProperty ?? false) return true;
            if(yBinding?.HasReferencedProperty ?? false) return true;
            return zBinding?.HasReferencedProperty ?? false;
        }

        #region Display Location Values

    #region Queue Set Location X Values
    private string GetXText() { return X(); }
        /// <summary>
        /// Edits coming from the grid also invoke the change callback, which SetX alone does not.
        /// </summary>
        private void SetXText(string value) { SetX(value);  changedAction?.Invoke();}
        private string[] GetXCandidates() { return candidatesGetter(); }
        private string GetXError() { return XValueProvider == null ? xBinding?.ErrorMessage : XValueProvider();}
        #endregion Queue Set Location X Values
    #region Queue Set Location Y Values
        private string GetYText() { return Y(); }
        private void SetYText(string value) { SetY(value); changedAction?.Invoke();}
        private string[] GetYCandidates() { return candidatesGetter(); }
        private string GetYError() { return YValueProvider == null ? yBinding?.ErrorMessage : YValueProvider();}
        #endregion Queue Set Location Y Values
    #region Queue Set Location Z Values
        private string GetZText() { return Z(); }
        private void SetZText(string value) { SetZ(value); changedAction?.Invoke();}
        private string[] GetZCandidates() { return candidatesGetter(); }

        private string GetZError() { return ZValueProvider == null ? zBinding?.ErrorMessage : ZValueProvider();}

        #endregion Queue Set Location Z Values
        #endregion Display Location Values
    }
	#endregion Queue Set Location

    #endregion FormHelper Classes
    #region State Typed Editing Locations

    /// <summary>
    /// Turns one text into either a literal value, a property reference in the owner's definitions,
    /// or a Table.Column reference. It keeps the result, the literal as a one-element array, and an
    /// error message. Subclasses supply parsing, formatting, conversion and row reads for the value
    /// type.
    /// </summary>
    private abstract class ReferenceValueBinding<TDefinition, TInstance, TNullable, TValue> where TDefinition : Properties2.PropertyDefinition where TInstance : Properties2.PropertyInstance
    {
        private readonly StateReferenceProperty owner;
        private readonly Func<string> eventSender;
        private readonly bool referenceSupport;
        private readonly PropertyGrid2.IGridObject errorNotificationObject;

        protected abstract string FormatNullableValue(TNullable item);
        protected abstract string FormatValue(TValue item);
        protected abstract TValue Convert(TNullable item);
        protected abstract bool TryParse(string text, out TNullable value);
        protected abstract TValue GetValueFromProperty(Properties2.PropertyInstance pi, TValue defaultValue);
        private TNullable currentValue;
        /// <summary>
        /// Holds the single literal value. It is null when the text names a reference, so GetValues
        /// resolves those per row instead.
        /// </summary>
        private TValue[] currentValues;
        private TDefinition referencedProperty;
        private string text;
        private string errorMessage;
        private const string EmptyReferenceText = "□";
        public enum ReferenceOrigin { Local = 0, Remote = 1 }

        public ReferenceValueBinding(StateReferenceProperty definition, Func<string> eventSender, bool referenceSupport = false,
            PropertyGrid2.IGridObject errorNotificationObject = null)
        {
            owner = definition;
            this.eventSender = eventSender;
            this.referenceSupport = referenceSupport;
            this.errorNotificationObject = errorNotificationObject;
            currentValue = default(TNullable);
        }
        
        /// <summary>
        /// Sets a literal directly and drops any reference and error; unlike SetText, it reports
        /// nothing to the owning model.
        /// </summary>
        public void SetNullableValue(TNullable value)
        {
            currentValue = value;
            currentValues = new TValue[] { Convert(value) };
            text = FormatNullableValue(currentValue);
            referencedProperty = default(TDefinition);
            errorMessage = null;
        }

        public TNullable Value => currentValue;
        internal TDefinition ReferencedProperty => referencedProperty;

        internal string ReferencedName
        {
            get
            {
                if (referencedProperty == null) return null;
                // When references are supported and both sides are table columns with a known
                // referenced table, the name is qualified as Table.Column, the same two-token form
                // that SetText parses.
                if (this.referenceSupport && owner.IsTableColumn() && referencedProperty.IsTableColumn() && referencedProperty.OwnerTable != null)
                {
                    return referencedProperty.OwnerTable.Name + "." + referencedProperty.Name;
                }
                else
                {
                    return referencedProperty.Name;
                }
            }
        }
        public bool HasReferencedProperty => referencedProperty != null;
        protected virtual bool FallbackToDefaultValue => false;
        protected abstract TNullable FallbackValueFrom(string text);
        public string DisplayText()
        {
            // Precedence is the formatted literal, then the referenced name, then the raw text. An
            // unrecognized word is therefore shown unchanged.
            return FormatNullableValue(currentValue) ?? ReferencedName ?? text ?? string.Empty;
        }

        public void SetText(string value)
        {
            // The previous error is kept so the model is told only when the error state changes.
            string oldError = errorMessage;
            currentValue = default(TNullable);
            currentValues = null;
            referencedProperty = default(TDefinition);
            errorMessage = null;
            this.text = value;
            // Blank or whitespace text leaves everything cleared with no error.
            if (!string.IsNullOrWhiteSpace(text))
            {
                // For doubles, "12.5" gives currentValue 12.5 and currentValues [12.5].
                if (TryParse(text, out TNullable n))
                {
                    currentValue = n;
                    currentValues = new TValue[]{Convert(n)};
                }
                else
                {
                    currentValue = default(TNullable);
                    currentValues = null;
                    // Otherwise the text is looked up as a property name in the owner's
                    // definitions; without owner definitions, the result is null.
                    referencedProperty = owner.OwnerDefinitions?.FindProperty(text, AllocationModel.FactoryFlag.Flag0) as TDefinition;
                    // Subclasses of TDefinition are rejected; only an exact type match stays
                    // referenced.
                    if (referencedProperty != null && referencedProperty.GetType() != typeof(TDefinition))
                    {
                        referencedProperty = default(TDefinition);
                    }

                    if (referenceSupport && owner.IsTableColumn())
                    {
                        // Text such as "T.C" must parse without error into exactly two tokens. The
                        // first names a table found through the owner table's parent, and the
                        // second names a column looked up in that table's definitions.
                        Xml.ExpressionParser.ParseResult parsed = Xml.ExpressionParser.Parse(text, (List<Schedules.Token2>)null);
                        if (parsed.GetError() == null)
                        {
                            if (parsed.GetTokens() != null && parsed.GetTokens().Length == 2 && parsed.GetTokens()[0].GetKind() == Xml.ArchiveEntryKind.Entry1 && parsed.GetTokens()[1].GetKind() == Xml.ArchiveEntryKind.Entry1)
                            {
                                Tables.BoundTable table = owner.OwnerTable?.Parent.GetScheduleHelper().FindTable(parsed.GetTokens()[0].Text);
                                if (table != null)
                                {
                                    referencedProperty = table.GetModel().GetColumnDefinitions().FindProperty(parsed.GetTokens()[1].Text, AllocationModel.FactoryFlag.Flag0) as TDefinition;
                                }
                            }
                        }
                    }

                    // Only subclasses that enable fallback turn unmatched text into a value;
                    // NumericValueBinding does not.
                    if (referencedProperty == null && this.FallbackToDefaultValue)
                    {
                        currentValue = FallbackValueFrom(text);
                        currentValues = new TValue[] { Convert(currentValue) };
                    }
                }


                // An error needs both no value and no reference. For nullable doubles, a parsed 0
                // is not the null default, so "0" is accepted.
                if (EqualityComparer<TNullable>.Default.Equals(currentValue, default(TNullable)) && referencedProperty == null)
                {
                    errorMessage = $"'{text}' not recognized as a valid number or numeric property name.";
                }
            }

            // The owning model is notified only on a change. The error is set or cleared under the
            // sender's name against the notification object, or against this definition when no
            // object was given.
            if (!string.Equals(oldError, errorMessage, StringComparison.Ordinal) && owner.OwningModel != null)
            {
                if (errorMessage != null)
                {
                    owner.OwningModel.SetPropertyError(errorNotificationObject ?? owner, eventSender());
                    return;
                }
                owner.OwningModel.ClearPropertyError(errorNotificationObject ?? owner, eventSender());
            }
        }

        public string ErrorMessage => errorMessage;
        public TValue GetValueOr(Bindings.TableRow defaultReplication, TValue rc, TValue defaultValue)
        {
            // An error returns rc, and a literal converts directly. A reference in the owner's own
            // table, whose index lies within the row and whose slot holds that definition, yields
            // the row's value. Every other case returns rc.
            if (ErrorMessage != null) return rc;
            if (currentValue != null) return Convert(currentValue);
            if (referencedProperty != null && owner.OwnerTable == referencedProperty.OwnerTable && referencedProperty.PropertyIndex >= 0 && referencedProperty.PropertyIndex < defaultReplication.Count)
            {
                Properties2.PropertyInstance vals = defaultReplication[referencedProperty.PropertyIndex];
                if (vals.GetDefinition() == referencedProperty)
                {
                    return this.GetValueFromProperty(vals, defaultValue);
                }
            }

            return rc;
        }

        public TValue[] GetValues(Bindings.TableRow defaultReplication)
        {
            if (ErrorMessage != null) return Array.Empty<TValue>();
            if (currentValues != null) return currentValues;
            // Covers same-table references. When the owner has no table and nothing is referenced,
            // both sides are null and this branch also yields a single default value.
            if (owner.OwnerTable == referencedProperty?.OwnerTable)
            {
                return new TValue[] { GetValueOr(defaultReplication, default(TValue), default(TValue)) };
            }
            // Cross-table case: values are read from the rows of the referenced table that are
            // linked to the current row through a key column pointing back to the owner table.
            if (referenceSupport && owner.IsTableColumn() && referencedProperty != null)
            {
                Tables.BoundTable ownerTable = owner.OwnerTable;
                Tables.BoundTable referencedTable = referencedProperty.OwnerTable;
                if (ownerTable != null && referencedTable != null)
                {
                    foreach (Properties2.PropertyDefinition item in referencedTable.GetModel().GetColumnDefinitions().GetProperties())
                    {
                        // The first key column that points back to the owner table and whose cell
                        // view is a row list decides the result.
                        if (item is ModelElements.TableKeyProperty keyProperty && keyProperty.KeyTable == ownerTable && keyProperty.KeyColumn != null)
                        {
                            if ((defaultReplication.ViewModel as Tables.TableViewModel)?.GetCellView(defaultReplication, keyProperty) is Bindings.TableRowBindingList rows)
                            {
                                // One value per linked row, in list order; three linked rows give
                                // three entries.
                                TValue[] results = new TValue[rows.Count];
                                int index = 0;
                                foreach (Bindings.TableRow row in rows)
                                {
                                    results[index] = GetValueFromProperty(row[referencedProperty.PropertyIndex], default(TValue));
                                    index++;
                                }
                                return results;
                            }
                        }
                    }
                }
            }

            return Array.Empty<TValue>();
        }
        public void SetValueForRow(TNullable value, Bindings.TableRow defaultReplication, int? rowIndx = null)
        {
            if (referencedProperty != null)
            {
                // Cross-table write: the value goes into the referenced column of the linked row
                // at rowIndx, and an index out of range writes nothing.
                if (this.referenceSupport && owner.IsTableColumn() && rowIndx != null)
                {
                    Tables.BoundTable ownerTable = owner.OwnerTable;
                    Tables.BoundTable referencedTable = referencedProperty.OwnerTable;
                    if (ownerTable != null && referencedTable != null && ownerTable != referencedTable)
                    {
                        foreach (Properties2.PropertyDefinition item in referencedTable.GetModel().GetColumnDefinitions().GetProperties())
                        {
                            if (item is ModelElements.TableKeyProperty keyProperty && keyProperty.KeyTable == ownerTable && keyProperty.KeyColumn != null)
                            {
                                if ((defaultReplication.ViewModel as Tables.TableViewModel)?.GetCellView(defaultReplication, keyProperty) is Bindings.TableRowBindingList rows)
                                {
                                    if (rowIndx >= 0 && rowIndx < rows.Count)
                                    { 
                                        if(rows[rowIndx.Value][referencedProperty.PropertyIndex] is TInstance instance)
                                            instance.StringValue = FormatNullableValue(value);  
                                    }                                
                                }
                            }
                        }

                        // Once a distinct referenced table is found, the method returns even if no
                        // key column matched, so the same-row write below is skipped.
                        return;
                    }
                }
                
                // Same-row write: only unitized numeric instances are updated, and only when the
                // formatted text differs from the current text.
                if(defaultReplication[referencedProperty.PropertyIndex] is ModelElements.UnitizedNumericProperty pi)
                {
                    string formatted = FormatNullableValue(value);
                    if (pi.ValueText != formatted)
                        pi.StringValue = formatted;  
                }
            }
        }

        public void SetValuesForRows(IEnumerable<TValue> items, Bindings.TableRow defaultReplication)
        {
            if (this.referenceSupport && owner.IsTableColumn())
            {
                Tables.BoundTable ownerTable = owner.OwnerTable;
                Tables.BoundTable referencedTable = referencedProperty?.OwnerTable;
                if (ownerTable != null && referencedTable != null && referencedProperty != null)
                {
                    foreach (Properties2.PropertyDefinition item in referencedTable.GetModel().GetColumnDefinitions().GetProperties())
                    {
                        if (item is ModelElements.TableKeyProperty keyProperty && keyProperty.KeyTable == ownerTable && keyProperty.KeyColumn != null)
                        {
                            if ((defaultReplication.ViewModel as Tables.TableViewModel)?.GetCellView(defaultReplication, keyProperty) is Bindings.TableRowBindingList rows)
                            {
                                // Linked rows and values are paired in order. Zip stops at the
                                // shorter sequence, so surplus rows or values are left untouched.
                                foreach (var pair in Enumerable.Zip(rows, items, (row, value) => (Row: row, Value: value)))
                                {
                                    if (pair.Row[referencedProperty.PropertyIndex] is TInstance instance)
                                        instance.StringValue = FormatValue(pair.Value);
                                }
                            }
                        }
                    }
                }
            }
        }

        public bool ReferencesProperty(Properties2.PropertyInstance object1)
        {
            if (object1 != null && referencedProperty != null)
            {
                // Matches the referenced definition itself, or any reference-supporting instance
                // that lives in the referenced property's table.
                if (object1.GetDefinition() == referencedProperty) return true;
                if (object1 is ModelElements.IReferenceSupport && object1.GetDefinition().OwnerTable == referencedProperty.OwnerTable) return true;
            }
            return false;
        }

        public bool ReferencesTable(Tables.BoundTable model)
        {
            return referencedProperty != null && model != null && referencedProperty.OwnerTable == model;
        }

        public override string ToString()
        {
            // When the display text is blank, shows a placeholder mark for table columns and "0"
            // otherwise.
            return !string.IsNullOrWhiteSpace(DisplayText()) ? DisplayText() : owner?.IsTableColumn() == true ? EmptyReferenceText : "0";
        }

        public void OnRefresh(PropertyGrid.RefreshReason memberChangedAction)
        {
            // A partial refresh or a pending error re-runs SetText on the shown text, so names
            // that have since appeared or vanished are resolved again.
            if (memberChangedAction == PropertyGrid.RefreshReason.Partial || ErrorMessage != null)
            {
                this.SetText(DisplayText());
            }
        }

        public void OnTableChanged(Tables.BoundTable model, PropertyGrid.ChangeScope eventType)
        {
            // Re-resolution happens in three cases: a Scope0 change to the referenced table with
            // references supported, any change while an error is pending, or a Scope2 change while
            // nothing is referenced. Every other case returns early.
            if (eventType != PropertyGrid.ChangeScope.Scope0 || !this.referenceSupport || referencedProperty?.OwnerTable != model)
            {
                if (ErrorMessage == null)
                {
                    if (eventType != PropertyGrid.ChangeScope.Scope2 || referencedProperty != null) return;
                }
            }
            this.SetText(DisplayText());
        }

        public void OnTableFieldChanged(Tables.BoundTable model, Properties2.PropertyDefinition property, PropertyGrid.ChangeScope eventType)
        {
            // Re-resolves when the changed definition is the referenced one, or when a pending
            // error might now clear.
            if (referencedProperty == property || ErrorMessage != null)
            {
                this.SetText(DisplayText());
            }
        }

        public void OnPropertyDefinitionChanged(Properties2.PropertyDefinition property, PropertyGrid.ChangeScope eventType)
        {
            if (referencedProperty == property || ErrorMessage != null)
            {
                this.SetText(DisplayText());
            }
        }

        public void SetRowDisplay(Properties2.PropertyInstance pi, double value)
        {
            // Only when the text failed to resolve and equals the instance's name is the value
            // written into the instance as invariant-culture text.
            if(ErrorMessage != null && DisplayText() == pi.Name)
            {
                pi.StringValue = value.ToString(CultureInfo.InvariantCulture);
            }
        }
    }
    #endregion Location Property

}
