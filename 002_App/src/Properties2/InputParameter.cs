/*
 * Base for the model's input parameters: it holds the name, unit type, units and two inclusion
 * flags, shows them in the property grid and in search, and stores them as XML attributes before
 * passing the element body to subclasses. Setters that change the unit type, units or a flag call
 * the owner's ApplyChanges with the Validation flag. A rename goes to the owner through
 * RaiseNameChange instead. During a run, GetSampleValue asks the subclass for a value and adds it
 * to the run's SampleAccumulator found at this parameter's sample index. Bootstrap stays off
 * unless a subclass reports at least one data sample.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Reflection;
using System.Xml;
using Dorvetec;
using DorvetecEnums = Dorvetec.DorvetecEnums;
using App.Experiments;
using Calendars;
using ComponentExtensions;
using Expressions2;
using Localization;
using LogExpressions;
using ModelElements;
using Properties;
using PropertyGrid;
using PropertyGrid2;
using Routing;
using Schedules;
using Storage;
using Xml;
using ExecutionContext = Calendars.ExecutionContext;

#pragma warning disable 108

namespace Properties2
{
   /// <summary>
   /// Subclasses supply the name prefix, XML element name, extra grid rows and the per-sample
   /// value; the rest is shared.
   /// </summary>
   internal abstract class InputParameter : IItemDescriptor, IOwnedByBag, IGridObject, INotifyPropertyChanged, ISearchableItem
   {
      /// <summary>
      /// WriteXml writes this flag only when it is false, so a missing attribute leaves it at this
      /// default.
      /// </summary>
      private const bool DefaultIncludeInSensitivity = true;

      private const bool DefaultIncludeInUncertainty = true;

      private readonly ObjectDefinition owner;

      private string name;

      private DorvetecEnums.UnitType unitType;

      private int units;

      private bool includeInSensitivity = DefaultIncludeInSensitivity;

      private bool includeInUncertainty = DefaultIncludeInUncertainty;

      /// <summary>
      /// Position in the owner's parameter list, used to find this parameter's SampleAccumulator in
      /// a run; -1 until the list assigns one.
      /// </summary>
      private int sampleIndex;

      protected abstract string NamePrefix { get; }

      [Obfuscation(Exclude = true)]
      public abstract string Summary { get; }

      public abstract string Description { get; }

      public abstract string GetGridObjectClassName();

      protected abstract void AddAdditionalProperties(TreeItemList items);

      public abstract string ObjectType { get; }

      public abstract int IconIndex { get; }

      public abstract string XmlElementName { get; }

      /// <summary>
      /// Produces the raw value for one sample; GetSampleValue wraps this call and records the
      /// result.
      /// </summary>
      protected abstract ExpressionValue GetSampleValueCore(ExecutionContext token, ObjectRunSpace objectRunSpace, ElementRunSpace inputRunSpace, ElementRunSpace outputRunSpace, bool recordInputSample, Calendars.UnitConversions currentThread, IErrorReporter errorReporter);

      public InputParameter(ObjectDefinition definition)
      {
         owner = definition;
         // NamePrefix is read here, before any subclass constructor body runs, so it must not rely
         // on values set there; the owner returns a name built from the prefix plus
         // "InputParameter".
         name = owner.GetUniqueName(NamePrefix + "InputParameter");
         // -1 means no accumulator slot; InputParameterList.UpdateIndices assigns the real
         // position once the parameter is in the list.
         SetSampleIndex(-1);
      }

      public ObjectDefinition GetOwner()
      {
         return owner;
      }

      public string Name
      {
         get
         {
            return name;
         }
         set
         {
            // Exact comparison, so a change in letter case alone still counts as a rename and is
            // reported.
            if (!(name == value))
            {
               string oldName = name;
               name = value;
               // The owner gets this parameter and its old name before PropertyChanged listeners
               // are told.
               owner.RaiseNameChange(this, oldName);
               OnPropertyChanged("Name");
            }
         }
      }

      public virtual DorvetecEnums.UnitType UnitType
      {
         get
         {
            return unitType;
         }
         set
         {
            if (unitType != value)
            {
               unitType = value;
               // Runs before validation so the owner validates with units already reset; the base
               // version sets units to 0 because a unit id is read against its unit type.
               OnUnitTypeSet();
               GetOwner().ApplyChanges(ObjectDefinition.ChangeFlags.Validation);
            }
         }
      }

      protected virtual void OnUnitTypeSet()
      {
         units = 0;
      }

      public int GetUnits()
      {
         return units;
      }

      public void SetUnits(int value)
      {
         if (units != value)
         {
            units = value;
            GetOwner().ApplyChanges(ObjectDefinition.ChangeFlags.Validation);
         }
      }

      public bool IsIncludedInSensitivity()
      {
         return includeInSensitivity;
      }

      public void SetIncludedInSensitivity(bool value)
      {
         if (includeInSensitivity != value)
         {
            includeInSensitivity = value;
            GetOwner().ApplyChanges(ObjectDefinition.ChangeFlags.Validation);
         }
      }

      /// <summary>
      /// True only when uncertainty is included and the subclass has at least one data sample for
      /// the instance; the base count is 0, so a subclass must override the count to allow
      /// bootstrap.
      /// </summary>
      public bool CanBootstrap(Bindings.ObjectInstance instance)
      {
         return includeInUncertainty && GetNumberOfDataSamplesForBootstrap(instance) > 0;
      }

      public bool IsBootstrapAvailable()
      {
         return CanBootstrap(GetOwner().RootInstance);
      }

      public void SetIncludedInUncertainty(bool value)
      {
         if (includeInUncertainty != value)
         {
            includeInUncertainty = value;
            GetOwner().ApplyChanges(ObjectDefinition.ChangeFlags.Validation);
         }
      }

      public virtual IParentChangeListener ChildObjectChangeListener
      {
         get
         {
            return null;
         }
      }

      public virtual bool IsHistogramable
      {
         get
         {
            return true;
         }
      }

      public string GetGridObjectDescription()
      {
         return ResourceStrings.InputParameterClassDescription();
      }

      public string GetGridObjectInstanceName()
      {
         return Name;
      }

      protected virtual bool ShowUnitType
      {
         get
         {
            return true;
         }
      }

      public TreeItemList GetGridPropertyItemList(TreeItemList items, Bindings.ObjectDefinition definition)
      {
         // FindOrAdd reuses an existing category row, so the rows added here and by subclasses
         // share the General and Value headings.
         TreeItem generalCategory = items.FindOrAdd(ResourceStrings.CategoryName_General);
         TreeItem unitsCategory = items.FindOrAdd(ResourceStrings.CategoryName_Value);
         // CanRenameTo is passed as the check for the name row.
         items.Add(new TreeItem(ResourceStrings.InstanceNamePropertyName(), generalCategory, Name, string.Empty, PropertyGridFeel.edit, ResourceStrings.InstanceNamePropertyDescription(), new DelegatedProperty<string>(() => Name, delegate (string value)
         {
            Name = value;
         }, CanRenameTo)));
         items.Add(new TreeItem(ResourceStrings.InputParameterIncludeInResponseSensitivityDisplayName(), generalCategory, IsIncludedInSensitivity(), true, PropertyGridFeel.list, ResourceStrings.InputParameterIncludeInResponseSensitivityDescription(), new DelegatedProperty<bool>(() => IsIncludedInSensitivity(), delegate (bool value)
         {
            SetIncludedInSensitivity(value);
         })));
         // This row shows IsBootstrapAvailable, not the stored flag, so it reads false with no
         // data samples even when uncertainty is included; the last delegate reports whether the
         // root instance has any bootstrap samples.
         items.Add(new TreeItem(ResourceStrings.InputParameterIncludeInSampleSizeErrorDisplayName(), generalCategory, IsBootstrapAvailable(), true, PropertyGridFeel.list, ResourceStrings.InputParameterIncludeInSampleSizeErrorDescription(), new DelegatedProperty<bool>(() => IsBootstrapAvailable(), delegate (bool value)
         {
            SetIncludedInUncertainty(value);
         }, null, null, null, null, () => GetNumberOfDataSamplesForBootstrap(GetOwner().RootInstance) > 0)));
         // The last delegate returns ShowUnitType, which subclasses can override to false.
         items.Add(new TreeItem(ResourceStrings.InputParameterUnitType(), unitsCategory, UnitType, default(DorvetecEnums.UnitType), PropertyGridFeel.list, ResourceStrings.InputParameterUnitTypeDesc(), new DelegatedProperty<DorvetecEnums.UnitType>(() => UnitType, delegate (DorvetecEnums.UnitType value)
         {
            UnitType = value;
         }, null, null, null, () => ShowUnitType)));
         // Subclass rows are added after the shared ones.
         AddAdditionalProperties(items);
         return items;
      }

      public object Item
      {
         get
         {
            return this;
         }
      }

      public string Group
      {
         get
         {
            return "Input Parameters";
         }
      }

      public int GroupImportance
      {
         get
         {
            return 0;
         }
      }

      public string DisplayName
      {
         get
         {
            return Name;
         }
      }

      public string Category
      {
         get
         {
            return null;
         }
      }

      public int StateIconIndex
      {
         get
         {
            return -1;
         }
      }

      public Image Icon
      {
         get
         {
            return null;
         }
      }

      public void Rename(string newName)
      {
         Name = newName;
      }

      public bool CanRenameTo(string newName, ref string message)
      {
         string errorMessage = null;
         if (!NameValidator.IsValidName(newName, ref errorMessage))
         {
            message = errorMessage;
            return false;
         }
         // A name equal to the current one when letter case is ignored skips the owner's
         // identifier check, so a case-only rename is not rejected as a clash with itself.
         if (!StringExtensions.IsSameIgnoreCaseAlt(Name, newName) && !owner.IsValidIdentifier(newName, ref message))
         {
            return false;
         }
         return true;
      }

      public bool IsOwnedBy(Bindings.ObjectDefinition model)
      {
         return owner == model;
      }

      public event PropertyChangedEventHandler PropertyChanged;

      protected void OnPropertyChanged(string propertyName)
      {
         if (PropertyChanged != null)
         {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
         }
      }

      public string ProjectItemName()
      {
         return owner.Coordinator.Name;
      }

      public string ItemName()
      {
         return Name;
      }

      public string ItemTypeName()
      {
         return GetGridObjectClassName();
      }

      /// <summary>
      /// Only SearchResultSet.NameKey is handled, compared by reference; any other key gives null.
      /// </summary>
      public string GetNameForKey(object key)
      {
         if (key == SearchResultSet.NameKey)
         {
            return "Name";
         }
         return null;
      }

      public string GetDisplayNameForKey(object key)
      {
         if (key == SearchResultSet.NameKey)
         {
            return "Name";
         }
         return null;
      }

      public string SearchableValueFor(object key)
      {
         if (key == SearchResultSet.NameKey)
         {
            return Name;
         }
         return null;
      }

      public void SubmitToSearch(ISearchItemReceiver search, ModelSession session)
      {
         search.SetSearchItem(this, SearchResultSet.NameKey, session);
      }

      public virtual void WriteXmlBody(XmlWriter writer)
      {
      }

      public virtual bool ReadXmlBody(XmlReader xReader, XmlReadContext context)
      {
         return false;
      }

      public void WriteXml(XmlWriter writer)
      {
         writer.WriteStartElement(XmlElementName);
         XmlFormatter.WriteAttributeIfNotEmpty(writer, "Name", Name);
         XmlFormatter.WriteEnumAttribute(writer, "UnitType", UnitType);
         // Both flags are written only when false, so a parameter left at the defaults gets no
         // flag attributes.
         if (!IsIncludedInSensitivity())
         {
            XmlFormatter.WriteBoolAttribute(writer, "IncludeInResponseSensitivity", IsIncludedInSensitivity());
         }
         if (!includeInUncertainty)
         {
            XmlFormatter.WriteBoolAttribute(writer, "IncludeInSampleSizeError", includeInUncertainty);
         }
         // Units are stored by name, resolved through the unit type, and omitted when either the
         // units or the unit type is 0.
         if (GetUnits() != 0 && UnitType != 0)
         {
            XmlFormatter.WriteAttribute(writer, "Units", ComponentExtensions.UnitConversions.UnitName(UnitType, GetUnits()));
         }
         // Subclass content goes inside the same element, after the attributes.
         WriteXmlBody(writer);
         writer.WriteEndElement();
      }

      protected void ReadXml(XmlReader reader, XmlReadContext context)
      {
         // Files older than version 104 start with uncertainty excluded; for newer files the value
         // from construction stays unless an attribute sets it.
         if (context.GetFileVersion() < 104)
         {
            SetIncludedInUncertainty(false);
         }
         XmlFormatter.ReadSimpleElement(reader, XmlElementName, delegate (XmlReader element)
         {
            string value = string.Empty;
            XmlFormatter.ReadBoolAttribute(element, "Name", delegate (string attributeValue)
            {
               value = attributeValue;
            });
            // An empty name, or one equal to the current name when case is ignored, leaves the
            // current name in place.
            if (!string.IsNullOrEmpty(value) && !StringExtensions.IsSameIgnoreCaseAlt(Name, value))
            {
               // When pasting, the owner is asked for a unique name based on the stored one, so it
               // does not clash with an existing name.
               if (context.GetImportMode() == XmlReadContext.ImportMode.Paste && GetOwner() != null)
               {
                  Name = GetOwner().GetUniqueName(value, false);
               }
               else
               {
                  Name = value;
               }
            }
            // UnitType must be read before Units: its setter resets units to 0 in the base class,
            // and FindUnitId needs the unit type to resolve the stored name.
            XmlFormatter.ReadBoolAttribute(element, "UnitType", delegate (DorvetecEnums.UnitType value2)
            {
               UnitType = value2;
            });
            // Both the IncludeIn... names and the ones WriteXml emits are read; if both appear,
            // the later IncludeInResponseSensitivity and IncludeInSampleSizeError values win.
            XmlFormatter.ReadBoolAttribute(reader, "IncludeInSensitivity", delegate (bool flag)
            {
               SetIncludedInSensitivity(flag);
            });
            XmlFormatter.ReadBoolAttribute(reader, "IncludeInUncertainty", delegate (bool flag)
            {
               SetIncludedInUncertainty(flag);
            });
            XmlFormatter.ReadBoolAttribute(reader, "IncludeInResponseSensitivity", delegate (bool flag)
            {
               SetIncludedInSensitivity(flag);
            });
            XmlFormatter.ReadBoolAttribute(reader, "IncludeInSampleSizeError", delegate (bool flag)
            {
               SetIncludedInUncertainty(flag);
            });
            string attribute = reader.GetAttribute("Units");
            if (attribute != null)
            {
               SetUnits(ComponentExtensions.UnitConversions.FindUnitId(UnitType, attribute, false));
            }
            // A units id of -1 from FindUnitId is replaced by 0.
            if (GetUnits() == -1)
            {
               SetUnits(0);
            }
         }, delegate (XmlReader element)
         {
            // The body handler reports whether the subclass consumed the child element.
            if (ReadXmlBody(reader, context))
            {
               return true;
            }
            return false;
         });
      }

      /// <summary>
      /// Tries each known parameter kind in a fixed order and returns the first that recognizes the
      /// element; null means none matched, which InputParameterList.ReadXml turns into false.
      /// </summary>
      public static InputParameter CreateFromXml(XmlReader reader, XmlReadContext context, ObjectDefinition definition)
      {
         InputParameter parameter = UnitProperties.ExpressionElement.CreateFromXml(reader, context, definition);
         if (parameter != null)
         {
            return parameter;
         }
         parameter = DistributionParameter.CreateFromXml(reader, context, definition);
         if (parameter != null)
         {
            return parameter;
         }
         parameter = UnitProperties.TableColumnValue.CreateFromXml(reader, context, definition);
         if (parameter != null)
         {
            return parameter;
         }
         return null;
      }

      [return: NotNullIfNotNull("objectRunSpace")]
      protected ModelRun GetSampleSpace(ObjectRunSpace objectRunSpace, ExecutionContext tokenRunSpace)
      {
         // An explicit run space wins; otherwise the token's parent run space is used, and with
         // neither there is no run. Either one is cast to ElementRunSpace to reach its run
         // context.
         if (objectRunSpace == null)
         {
            if (tokenRunSpace == null || tokenRunSpace.ParentObjectRunSpace == null)
            {
               return null;
            }
            return ((ElementRunSpace)tokenRunSpace.ParentObjectRunSpace).GetRunContext();
         }
         return ((ElementRunSpace)objectRunSpace).GetRunContext();
      }

      public ExpressionValue GetSampleValue(ExecutionContext token, ObjectRunSpace objectRunSpace, ElementRunSpace inputRunSpace, ElementRunSpace outputRunSpace, bool recordInputSample, Calendars.UnitConversions currentThread, IErrorReporter errorReporter)
      {
         // The value is computed first and returned unchanged; recording it is only a side effect.
         ExpressionValue val = GetSampleValueCore(token, objectRunSpace, inputRunSpace, outputRunSpace, recordInputSample, currentThread, errorReporter);
         ModelRun run = GetSampleSpace(objectRunSpace, token);
         // With no run or no matching accumulator, nothing is recorded.
         SampleAccumulator accumulator = FindSampleAccumulator(run);
         if (accumulator != null)
         {
            // Only the numeric form of the value is accumulated.
            accumulator.AddSample(val.GetNumber());
         }
         return val;
      }

      internal SampleAccumulator CreateSampleAccumulator()
      {
         return new SampleAccumulator(this);
      }

      public int GetSampleIndex()
      {
         return sampleIndex;
      }

      public void SetSampleIndex(int index)
      {
         sampleIndex = index;
      }

      /// <summary>
      /// Takes the slot at this parameter's sample index in the run's array and accepts it only if
      /// it belongs to this parameter. Example: index 2 with an array of length 3 returns element 2
      /// when its parameter is this; index -1, index 3, or a slot held by another parameter gives
      /// null.
      /// </summary>
      internal SampleAccumulator FindSampleAccumulator(ModelRun run)
      {
         if (run == null)
         {
            return null;
         }
         SampleAccumulator[] accumulators = run.SiteObjectsRunSpace().Bindings;
         if (accumulators != null && GetSampleIndex() >= 0 && GetSampleIndex() < accumulators.Length)
         {
            SampleAccumulator val = accumulators[GetSampleIndex()];
            if (val != null && val.GetParameter() == this)
            {
               return val;
            }
         }
         return null;
      }

      /// <summary>
      /// Subclasses with data return their sample count; 0 here keeps CanBootstrap false.
      /// </summary>
      public virtual int GetNumberOfDataSamplesForBootstrap(Bindings.ObjectInstance model)
      {
         return 0;
      }

      public virtual ExpressionValue GetBootstrapSample(Bindings.ObjectInstance model, global::Routing.RecordCell rng)
      {
         return ExpressionValue.Any;
      }

      /// <summary>
      /// By default a sample x adds x itself to the sum; subclasses can change the addend.
      /// </summary>
      public virtual double GetSumOfSamplesAddend(double x)
      {
         return x;
      }

      /// <summary>
      /// The base class has no moments and returns all-NaN values.
      /// </summary>
      public virtual SampleMoments CalculateMoments(Bindings.ObjectInstance model)
      {
         return SampleMoments.Undefined;
      }
   }
}
