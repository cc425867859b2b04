/*
 * Defines the fixed object type at design time and run time. FixedObjectDefinition adds six
 * properties to the root property group: transfer-in and transfer-out constraint types with their
 * custom conditions, plus expected setup and operation time expressions. It also exposes element
 * functions that cast their run space to FixedObjectRunSpace. FixedObjectInstance binds those
 * properties by position in the same order and hosts an optional breakpoint registered with its
 * parent's coordinator. Each instance creates a FixedObjectRunSpace, which caches the constraint
 * types in Initialize, evaluates the time expressions per entity and supplies FixedRuntimeData,
 * whose node list it provides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using AllocationModel;
using App.Experiments;
using App.Inventory;
using Bindings;
using Constraints;
using Definitions;
using Expressions2;
using Localization;
using LogExpressions;
using ModelElements;
using Nodes;
using Properties;
using Properties2;
using PropertyGrid;
using Schedules;
using Storage;
using Tables;
using Xml;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using ElementDefinition = Hosting.ElementDefinition;
using ErrorReporter = Properties.ErrorReporter;

namespace Textures
{
  /// <summary>
  /// The definition class for fixed objects.
  /// </summary>
  internal class FixedObjectDefinition : Storage.ObjectDefinition
  {
    /// <summary>
    /// The facility element made by CreateOwnInstance. It is cleared when that element is destroyed
    /// or removed, and set again by RemovedInstanceRestore when a removal is restored.
    /// </summary>
    private VolumeElement ownInstance;

    #region "Required Base Class Implementation"
    protected FixedObjectDefinition(string definitionId, ModelSession context, Guid guid, ServiceContainer appContext = null) : base(definitionId, context, guid, appContext) { }

    /// We make sure our object knows it's some type of fixed object.
    public override ObjectClass MyObjectClass { get { return ObjectClass.Fixed; } }

    protected override void DefineSchema()
    {
      base.DefineSchema();

      EnumProperty transferInConstraintsType = new EnumProperty("TransferInConstraintsType", typeof(TransferConstraintsType));
      transferInConstraintsType.DisplayName = ResourceStrings.FixedObjectTransferInConstraintsTypeDisplayName();
      transferInConstraintsType.Description = ResourceStrings.FixedObjectTransferInConstraintsTypeDescription();
      transferInConstraintsType.CategoryName = ResourceStrings.CategoryName_AdvancedOptions;
      transferInConstraintsType.DefaultString = TransferConstraintsType.Default.ToString();
      transferInConstraintsType.SetValueDisplayNames(new string[] { "Disable", "Default", "Custom Condition" });

      ExpressionProperty transferInCondition = new ExpressionProperty("TransferInCondition");
      transferInCondition.DisplayName = ResourceStrings.FixedObjectTransferInConditionDisplayName();
      transferInCondition.Description = ResourceStrings.FixedObjectTransferInConditionDescription();
      transferInCondition.ParentProperty = transferInConstraintsType;
      transferInCondition.DefaultString = string.Empty;
      transferInCondition.CategoryName = ResourceStrings.CategoryName_AdvancedOptions;
      transferInCondition.RequiredValue = false;
      transferInCondition.SwitchProperty = transferInConstraintsType;
      transferInCondition.SwitchNumericCondition = SwitchNumericConditions.Equal;
      // The condition is switched on only when the constraint type equals 2, the position of
      // "Custom Condition" among the display names above; the transfer-out pair below repeats this
      // setup.
      transferInCondition.SetSwitchValue(2d);

      EnumProperty transferOutConstraintsType = new EnumProperty("TransferOutConstraintsType", typeof(TransferConstraintsType));
      transferOutConstraintsType.DisplayName = ResourceStrings.FixedObjectTransferOutConstraintsTypeDisplayName();
      transferOutConstraintsType.Description = ResourceStrings.FixedObjectTransferOutConstraintsTypeDescription();
      transferOutConstraintsType.CategoryName = ResourceStrings.CategoryName_AdvancedOptions;
      transferOutConstraintsType.DefaultString = TransferConstraintsType.Default.ToString();
      transferOutConstraintsType.SetValueDisplayNames(new string[] { "Disable", "Default", "Custom Condition" });

      ExpressionProperty transferOutCondition = new ExpressionProperty("TransferOutCondition");
      transferOutCondition.DisplayName = ResourceStrings.FixedObjectTransferOutConditionDisplayName();
      transferOutCondition.Description = ResourceStrings.FixedObjectTransferOutConditionDescription();
      transferOutCondition.CategoryName = ResourceStrings.CategoryName_AdvancedOptions;
      transferOutCondition.DefaultString = string.Empty;
      transferOutCondition.ParentProperty = transferOutConstraintsType;
      transferOutCondition.RequiredValue = false;
      transferOutCondition.SwitchProperty = transferOutConstraintsType;
      transferOutCondition.SwitchNumericCondition = SwitchNumericConditions.Equal;
      transferOutCondition.SetSwitchValue(2d);

      ExpressionProperty expectedSetupTime = new ExpressionProperty("ExpectedSetupTimeExpression");
      expectedSetupTime.DisplayName = ResourceStrings.FixedObjectExpectedSetupTimeExpressionDisplayName();
      expectedSetupTime.Description = ResourceStrings.FixedObjectExpectedSetupTimeExpressionDescription();
      expectedSetupTime.CategoryName = ResourceStrings.CategoryName_AdvancedOptions;
      // Both time expressions default to 0.0 and carry the Time unit type, which
      // ExpectedSetupTimeFor and ExpectedOperationTimeFor also declare.
      expectedSetupTime.DefaultString = "0.0";
      expectedSetupTime.SetUnitType(NumericProperty.NumericPropertyUnitType.Time);
      expectedSetupTime.SetDefaultUnitSubType(0);

      ExpressionProperty expectedOperationTime = new ExpressionProperty("ExpectedOperationTimeExpression");
      expectedOperationTime.DisplayName = ResourceStrings.FixedObjectExpectedOperationTimeExpressionDisplayName();
      expectedOperationTime.Description = ResourceStrings.FixedObjectExpectedOperationTimeExpressionDescription();
      expectedOperationTime.CategoryName = ResourceStrings.CategoryName_AdvancedOptions;
      expectedOperationTime.DefaultString = "0.0";
      expectedOperationTime.SetUnitType(NumericProperty.NumericPropertyUnitType.Time);
      expectedOperationTime.SetDefaultUnitSubType(0);

      // The order of these six additions must match the order in which
      // FixedObjectInstance.BindPropertyInstanceReferences reads them by consecutive index.
      // Reordering or inserting here without the same change there binds the wrong property
      // objects and makes its casts fail.
      GetRootPropertyGroup().Add(transferInConstraintsType);
      GetRootPropertyGroup().Add(transferInCondition);
      GetRootPropertyGroup().Add(transferOutConstraintsType);
      GetRootPropertyGroup().Add(transferOutCondition);
      GetRootPropertyGroup().Add(expectedSetupTime);
      GetRootPropertyGroup().Add(expectedOperationTime);

      // In this class SupportsFacilityView always returns true, so this block hides the properties
      // only for a subclass that returns false; the names looked up must match the ones given
      // above.
      if (!SupportsFacilityView)
      {
        GetRootPropertyGroup().FindProperty("TransferInConstraintsType", FactoryFlag.Flag0).SetLocalVisible(false, GetRootPropertyGroup());
        GetRootPropertyGroup().FindProperty("TransferInCondition", FactoryFlag.Flag0).SetLocalVisible(false, GetRootPropertyGroup());
        GetRootPropertyGroup().FindProperty("TransferOutConstraintsType", FactoryFlag.Flag0).SetLocalVisible(false, GetRootPropertyGroup());
        GetRootPropertyGroup().FindProperty("TransferOutCondition", FactoryFlag.Flag0).SetLocalVisible(false, GetRootPropertyGroup());
        GetRootPropertyGroup().FindProperty("ExpectedSetupTimeExpression", FactoryFlag.Flag0).SetLocalVisible(false, GetRootPropertyGroup());
        GetRootPropertyGroup().FindProperty("ExpectedOperationTimeExpression", FactoryFlag.Flag0).SetLocalVisible(false, GetRootPropertyGroup());
      }

      // Runs only after the fixed properties are already in the root group.
      base.DefineObjectClassElements(ObjectClass.Fixed);
    }

    private FixedObjectDefinition(ModelSession context, ServiceContainer appContext)
      : this(FixedClassName, context, FixedClassId, appContext) { }

    /// <param name="context">The context of the model providing our element definition catalog.</param>
    /// <param name="parentClass">A base definition on whose properties we will build.</param>
    /// <param name="appContext">The application context for which this class is being created.</param>
    public FixedObjectDefinition(string definitionId, ModelSession context, Storage.ObjectDefinition parentClass, ServiceContainer appContext = null)
      : base(definitionId, context, parentClass, appContext)
    {
      // DefaultResourceLogic is true here, so definitions built through this constructor start
      // with resource logic on.
      ResourceLogic = DefaultResourceLogic;
    }

    // The implicit base class is where our properties come from by default when
    // we don't explicitly inherit the base class.
    protected override Storage.ObjectDefinition ImplicitBaseClassCore { get { return Storage.ObjectDefinition.GetDefinition(Context); } }

    public override Storage.ObjectDefinition CreateNewBaseClassDefinition() { return CreateFromContext(Context); }
    /// <summary>
    /// Builds a new definition on every call. GetOrCreate instead keeps one per container in
    /// Slot20, built with the same private constructor through CreateDefinition.
    /// </summary>
    public static FixedObjectDefinition CreateFromContext(ServiceContainer appContext) { return new FixedObjectDefinition(null, appContext); }

    public static FixedObjectDefinition GetOrCreate(ServiceContainer appContext) { return appContext.GetOrCreateSlot<FixedObjectDefinition>(ServiceContainer.ServiceSlot.Slot20, CreateDefinition); }
    /// This creates an instance of a Fixed Object.
    public override ObjectInstance CreateInstance(string InstanceNameOverride)
    { return new FixedObjectInstance(this, InstanceNameOverride, ElementScope.Private); }

    public override void GetInterfaceProcessInformation(ICollection<INamedIndexed> info)
    {
      base.GetInterfaceProcessInformation(info);
      base.AddProcessInfos(info, typeof(Dorvetec.Containers.FixedInterfaceProcess), ObjectClass.Fixed);
    }

    /// Should new instances of this object be runnable?
    public override bool DefaultRunnable { get { return true; } }

    /// Should new instances of this object come with resource logic?
    public override bool DefaultResourceLogic { get { return true; } }
    #endregion

    /// Is the type of object being placed valid for this definition?
    public override bool IsValidObjectType(ValidObjectType objectType)
    {
      // Facility placement is always accepted; other types fall back to the base rules.
      if (objectType == ValidObjectType.Facility) return true;
      return base.IsValidObjectType(objectType);
    }

    #region "Element Functions"
    /// <summary>
    /// Both time functions cast the run space to FixedObjectRunSpace, which throws for any other
    /// run space, and return NaN when the argument is not a TravelingEntity. Otherwise they
    /// evaluate the matching expression for that entity, and the result may be negative after being
    /// reported.
    /// </summary>
    [Dorvetec.Containers.ElementFunction("ExpectedSetupTimeFor", new string[] { "entity" }, UnitType = UnitType.Time, IsWorkstationFunction = true)]
    public static double ExpectedSetupTimeFor(ElementRunSpace epo, Calendars.ExecutionContext ecpc, ExpressionValue[] args)
    {
      var runSpace = (FixedObjectRunSpace)epo;
      var entity = args[0].GetElement() as TravelingEntity;
      if (entity == null) return double.NaN;
      return runSpace.GetSetupTime(entity);
    }

    [Dorvetec.Containers.ElementFunction("ExpectedOperationTimeFor", new string[] { "entity" }, UnitType = UnitType.Time, IsWorkstationFunction = true)]
    public static double ExpectedOperationTimeFor(ElementRunSpace epo, Calendars.ExecutionContext ecpc, ExpressionValue[] args)
    {
      var runSpace = (FixedObjectRunSpace)epo;
      var entity = args[0].GetElement() as TravelingEntity;
      if (entity == null) return double.NaN;
      return runSpace.GetOperationTime(entity);
    }
    /// <summary>
    /// Returns null when the argument is not an inventory run space; otherwise returns that
    /// inventory's run space found for this fixed object's run space.
    /// </summary>
    [Dorvetec.Containers.ElementFunction("Inventory", new string[] { "material" }, ElementReferenceReturnType = typeof(InventoryDefinition))]
    public static ExpressionValue Inventory(ElementRunSpace epo, Calendars.ExecutionContext ecpc, ExpressionValue[] args)
    {
      var runSpace = (FixedObjectRunSpace)epo;
      var inventory = args[0].GetElement() as InventoryRunSpace;
      return inventory?.FindRunSpace(runSpace);
    }
    #endregion

    #region "Other Methods and Fields"

    [System.Runtime.CompilerServices.SpecialName]
    public VolumeElement GetOwnInstance() { return ownInstance; }

    [System.Runtime.CompilerServices.SpecialName]
    public void SetOwnInstance(VolumeElement value) { ownInstance = value; }

    /// <summary>
    /// Adds a public facility element at the given location, names it with the default entity name
    /// and keeps it as ownInstance, replacing any reference held before.
    /// </summary>
    public VolumeElement CreateOwnInstance(EntityDefinition entityDefinition)
    {
      ownInstance = (VolumeElement)base.AddFacilityElement(entityDefinition, ElementScope.Public, new LocationData(-4, 0, 3), null);
      ownInstance.InstanceName = ResourceStrings.DefaultEntityInstanceName();
      return ownInstance;
    }

    public bool IsOwnInstance(VolumeElement instance)
    {
      return ReferenceEquals(instance, ownInstance);
    }

    /// <summary>
    /// The reference is dropped before the base destroys the instance.
    /// </summary>
    public override void DestroyObjectInstance(IExportContext2 instance, bool recursive = true)
    {
      if (ReferenceEquals(ownInstance, instance))
      {
        ownInstance = null;
      }
      base.DestroyObjectInstance(instance, recursive);
    }

    /// <summary>
    /// The base removal runs first. A RemovedInstanceRestore is attached and ownInstance cleared
    /// only when the record is an ElementInstanceRecord; with any other record the reference is
    /// kept.
    /// </summary>
    public override InstanceRemovalRecord RemoveObjectInstance(IExportContext2 instance)
    {
      var removal = base.RemoveObjectInstance(instance);

      if (ReferenceEquals(ownInstance, instance))
      {
        var record = removal as ElementInstanceRecord;
        if (record != null)
        {
          var restore = new RemovedInstanceRestore(this, instance);
          record.GetChildren().Add(restore);
          ownInstance = null;
        }
      }
      return removal;
    }

    internal class RemovedInstanceRestore : ElementInstanceRecord
    {
      public RemovedInstanceRestore(Storage.ObjectDefinition definition, IExportContext2 elementRuntime) : base(definition, elementRuntime, new Dictionary<Guid, List<object>>(), new List<InstanceRemovalRecord>(), 0) { }
      /// <summary>
      /// After the base restoration, points the owning definition's ownInstance back at the
      /// restored element. This step is skipped when the owner or the object has another type.
      /// </summary>
      public override void DoAdditionalRestoration()
      {
        base.DoAdditionalRestoration();
        var definition = GetOwner() as FixedObjectDefinition;
        if (definition != null)
        {
          var instance = GetObject() as VolumeElement;
          if (instance != null)
            definition.SetOwnInstance(instance);
        }
      }
    }

    /// <summary>
    /// Assignments are ignored; the value is always true for this class.
    /// </summary>
    public override bool SupportsFacilityView { get { return true; } set { } }

    #endregion

    #region "Implementation Details"
    // Critical static read-only variables retain this model element's
    // specialness in the world of Dorvetec.
    public static readonly Guid FixedClassId = new Guid("{D436E34A-6628-4ac6-AA5C-14FBE45E69E5}");
    public static readonly string FixedClassName = "Fixed";

    /// <summary>
    /// Factory handed to GetOrCreate, so the cached definition is built the same way as in
    /// CreateFromContext.
    /// </summary>
    private static readonly Func<ServiceContainer, FixedObjectDefinition> CreateDefinition =
      appContext => new FixedObjectDefinition(null, appContext);
    #endregion  // End Implementation Details
  }

  internal class FixedObjectInstance : IExportContext2, IBreakpointHost
  {
    private EnumGridProperty transferInConstraints;
    private NumericExpression transferInCondition;
    private EnumGridProperty transferOutConstraints;
    private NumericExpression transferOutCondition;
    private NumericExpression setupTimeExpression;
    private NumericExpression operationTimeExpression;
    /// <summary>
    /// Created on the first call to GetFixedObject and reused afterwards.
    /// </summary>
    private GalteZa.IFixedObject fixedObject;

    #region "Element Functions and Other Methods"

    // Below are simple accessors for element functions that need to talk
    // to the element runtime instance.
    [System.Runtime.CompilerServices.SpecialName]
    public EnumGridProperty GetTransferInConstraints() { return this.transferInConstraints; }

    [System.Runtime.CompilerServices.SpecialName]
    public NumericExpression GetTransferInCondition() { return this.transferInCondition; }

    [System.Runtime.CompilerServices.SpecialName]
    public EnumGridProperty GetTransferOutConstraints() { return this.transferOutConstraints; }

    [System.Runtime.CompilerServices.SpecialName]
    public NumericExpression GetTransferOutCondition() { return this.transferOutCondition; }

    [System.Runtime.CompilerServices.SpecialName]
    public NumericExpression GetSetupTimeExpression() { return this.setupTimeExpression; }

    [System.Runtime.CompilerServices.SpecialName]
    public NumericExpression GetOperationTimeExpression() { return this.operationTimeExpression; }

    /// Method to bind a single backing field for a property instance.
    protected override int BindPropertyInstanceReferences(int baseIndex)
    {
      // The base binds its properties first and returns the next free index. The six fixed
      // properties follow in DefineSchema order, and the returned index lets a derived class
      // continue. Example: if the base returns 10, indices 10 to 15 are bound here and 16 is
      // returned.
      baseIndex = base.BindPropertyInstanceReferences(baseIndex);
      transferInConstraints = (EnumGridProperty)propertyGroup[baseIndex++];
      transferInCondition = (NumericExpression)propertyGroup[baseIndex++];
      transferOutConstraints = (EnumGridProperty)propertyGroup[baseIndex++];
      transferOutCondition = (NumericExpression)propertyGroup[baseIndex++];
      setupTimeExpression = (NumericExpression)propertyGroup[baseIndex++];
      operationTimeExpression = (NumericExpression)propertyGroup[baseIndex++];

      return baseIndex;
    }
    #endregion

    #region "Other Methods and Fields"

    public FixedObjectInstance(FixedObjectDefinition definition, string instanceNameOverride, ElementScope scope)
      : base(definition, instanceNameOverride, scope) { }

    // Creates the runspace for this Element with given context
    public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace context,
                                               ModelRun sched)
    {
      return new FixedObjectRunSpace(context, sched, this);
    }

    [System.Runtime.CompilerServices.SpecialName]
    public GalteZa.IFixedObject GetFixedObject()
    {
      if (fixedObject == null)
        fixedObject = new App.Collections.FacilityObjectAdapter(this);
      return fixedObject;
    }

    protected override void ReadAttributesFromXml(XmlReader reader, XmlReadContext info, Dictionary<string, string> additionalAttributesToStore)
    {
      // The Breakpoint attribute is honoured only when the import mode is 0, and only a true value
      // creates the breakpoint, through ReadBreakpoint.
      if (info.GetImportMode() == 0)
        XmlFormatter.ReadBoolAttribute(reader, "Breakpoint", this.ReadBreakpoint);
      base.ReadAttributesFromXml(reader, info, additionalAttributesToStore);
    }

    protected override bool ReadBodyFromXml(XmlReader reader, XmlReadContext context)
    {
      // Elements the base does not consume are offered to BreakpointItem.FromXml. A parsed
      // breakpoint replaces the current one and is added to the parent's coordinator list;
      // returning false leaves the element unhandled.
      if (base.ReadBodyFromXml(reader, context)) return true;

      // some support for breakpoints
      var G = BreakpointItem.FromXml(reader, context, this);
      if (G != null)
      {
        this.breakpoint = G;
        this.Parent.Coordinator.GetBreakpoints().Add(this.breakpoint);
        return true;
      }

      return false;
    }

    /// <summary>
    /// Files below version 32 thus keep Disable for transfer-out unless they store their own value,
    /// while newer files and new objects start from the schema default, Default.
    /// </summary>
    public override void LoadOldDefaultValuesForLoadFrom(XmlReadContext info)
    {
      // If we are loading an old file, set our "new"
      // properties to match existing behavior.
      // This method executes BEFORE reading the property values from the XML.
      if (info.GetFileVersion() < 32)
        GetTransferOutConstraints().RawValue = TransferConstraintsType.Disable.ToString();

      base.LoadOldDefaultValuesForLoadFrom(info);
    }

    protected override void WriteBodyToXml(XmlWriter writer, ItemsDocumentWriter info)
    {
      // The breakpoint element is written after the base body, matching ReadBodyFromXml, which
      // tries it only after the base declines an element.
      base.WriteBodyToXml(writer, info);

      // some support for breakpoints
      if (this.breakpoint != null)
        this.breakpoint.WriteXml(writer);
    }

    private void ReadBreakpoint(bool value)
    {
      if (value) SetBreakpoint();
    }

    #region breakpoint support
    // The embedded breakpoint support for this workstation.
    private BreakpointItem breakpoint;

    /// <summary>
    /// Does nothing if a breakpoint already exists. Without a Parent the breakpoint is created but
    /// neither registered nor announced; the Contains check keeps the coordinator list free of
    /// duplicates.
    /// </summary>
    public void SetBreakpoint()
    {
      if (breakpoint != null) return;
      breakpoint = new BreakpointItem(this, (definition as FixedObjectDefinition).Context);
      if (Parent != null)
      {
        if (!Parent.Coordinator.GetBreakpoints().Contains(breakpoint))
          Parent.Coordinator.GetBreakpoints().Add(breakpoint);
        OnBreakpointChanged();
      }
    }

    /// <summary>
    /// Returns null when there is no breakpoint; otherwise returns the host and breakpoint pair
    /// that RestoreBreakpoint accepts back.
    /// </summary>
    public ComponentPair ClearBreakpoint()
    {
      if (breakpoint == null) return null;
      if (Parent != null)
      {
        Parent.Coordinator.GetBreakpoints().Remove(breakpoint);
      }
      var A = new ComponentPair(this, breakpoint);
      breakpoint = null;
      OnBreakpointChanged();
      return A;
    }

    /// <summary>
    /// Ignored when a breakpoint is already set or when the pair belongs to another host.
    /// </summary>
    public void RestoreBreakpoint(ComponentPair G)
    {
      if (breakpoint != null) return;
      if (!ReferenceEquals(G.ComponentHost(), this)) return;
      breakpoint = G.Switchable();
      if (Parent != null)
      {
        if (!Parent.Coordinator.GetBreakpoints().Contains(breakpoint))
          Parent.Coordinator.GetBreakpoints().Add(breakpoint);
        OnBreakpointChanged();
      }
    }

    public void OnBreakpointChanged()
    {
      if (Parent != null)
      {
        // turn off first, just in case
        Parent.RaiseEntering(this);
        Parent.RaiseExiting(this);
      }
    }

    public BreakpointItem Breakpoint { get { return breakpoint; } }

    /// Interface used by Fixed Object breakpoints.
    [System.Runtime.CompilerServices.SpecialName]
    string IBreakpointHost.GetDisplayName() { return InstanceName; }
    [System.Runtime.CompilerServices.SpecialName]
    ModelSession IBreakpointHost.GetModelSession() { return (Parent != null) ? Parent.Coordinator : null; }

    public bool CheckBreakpoint(TokenRunSpace2 token, ObjectRunSpace runSpace)
    {
      // A break needs interactive run mode and an enabled breakpoint whose ShouldBreak accepts
      // this token and run space; in every other case the method returns false.
      if (((ElementRunSpace)token).GetRunContext().RunMode() == ModelSession.RunMode.InteractiveMode && breakpoint != null && breakpoint.Enabled && breakpoint.ShouldBreak(token, runSpace, null))
      {
        if (token.TraceFlag)
        {
          var msg_ = string.Format(ResourceStrings.BreakpointOnInstanceHit, InstanceName);
          // Uses the external message when external breakpoints are enabled and the breakpoint's
          // model session belongs to a different project than the running model.
          if (((ElementRunSpace)token).GetRunContext().Model().enableExternalBreakpoints && !ReferenceEquals(((ElementRunSpace)token).GetRunContext().Model().Project, breakpoint.Owner.GetModelSession().Project))
            msg_ = string.Format(ResourceStrings.BreakpointExternalToProjectOnInstanceHit, InstanceName);
          token.traceMethod(token.GetModelContext().CurrentHours(), token, ScopeKind.Scope1, msg_);
        }
        if (token.GetModelContext().Complete(() =>
        {
          // The callback rents a pooled event and points it at ExecuteBreakpoint, with the token
          // and breakpoint as payload. It then schedules the event immediately and records it on
          // the token so ExecuteBreakpoint can remove it.
          var q = ((ElementRunSpace)token).GetRunContext().GetEventPool().Rent();
          q.SetCallback(new TableRowHandler(ExecuteBreakpoint));
          q.SetPayload(new ExecutionContext() { Token = token, Breakpoint = breakpoint });
          token.GetModelContext().ScheduleImmediate(q);
          token.AddEvent(q);
        }, breakpoint))
          return false;
        return true;
      }
      return false;
    }

    private void ExecuteBreakpoint(CalendarEvent calendarEvent)
    {
      var context = (ExecutionContext)calendarEvent.Payload();
      // Undoes the AddEvent made in CheckBreakpoint before the trace runs.
      context.Token.RemoveEvent(calendarEvent);
      // The EnabledScope around the breakpoint lasts only for the trace execution.
      using (new EnabledScope(context.Breakpoint))
      {
        context.Token.traceInfo.Execute(context.Token);
      }
    }

    /// <summary>
    /// Payload carried from CheckBreakpoint to ExecuteBreakpoint.
    /// </summary>
    private class ExecutionContext
    {
      public TokenRunSpace2 Token;
      public BreakpointItem Breakpoint;
    }

    #endregion
    #endregion
  }

  // Need to create the element runspace (per logic type)
  internal class FixedObjectRunSpace : ObjectRunSpace
  {
    private FixedObjectInstance instance;
    /// <summary>
    /// Cached by Initialize. They keep their earlier values when Initialize runs outside the thread
    /// or without an instance.
    /// </summary>
    private TransferConstraintsType transferInConstraintsType;
    private TransferConstraintsType transferOutConstraintsType;
    private LocationData location;

    #region "Element Functions and Other Methods"
    [System.Runtime.CompilerServices.SpecialName]
    public FixedObjectInstance GetFixedObjectInstance() { return instance; }

    // We do an early check to avoid work when the thread is in the wrong mode.
    public bool AddToken(TokenRunSpace2 token)
    {
      // Returns false without checking the breakpoint when the token is marked or the run context
      // is active; otherwise CheckBreakpoint decides.
      if (token.IsMarked() || ((ElementRunSpace)this).GetRunContext().IsActive()) return false;
      return instance.CheckBreakpoint(token, this.ParentRunSpace);
    }

    [System.Runtime.CompilerServices.SpecialName]
    public TransferConstraintsType GetTransferInConstraintsType() { return transferInConstraintsType; }

    [System.Runtime.CompilerServices.SpecialName]
    public TransferConstraintsType GetTransferOutConstraintsType() { return transferOutConstraintsType; }

    public double GetSetupTime(TravelingEntity entity)
    {
      // The pooled token run space for the entity is disposed at the end of the using block, so
      // the expression is evaluated and read inside it.
      using (var q = ((ElementRunSpace)this).GetRunContext().GetTokenRunSpacePool().Acquire(entity, (ElementRunSpace)this, this.ParentRunSpace, null))
      {
        var t = (double)this.instance.GetSetupTimeExpression().EvaluateValue(q, q.ParentRunSpace, true);
        // A negative time is reported with its value in display time units and the expression's
        // name, but it is still returned; GetOperationTime does the same for the operation
        // expression.
        if (t < 0)
        {
          ErrorReporter.ReportErrorInContext(this, string.Format(ResourceStrings.ErrorNegativeValueException(), ((ElementRunSpace)this).GetRunContext().ScaleToDisplayUnits(t, UnitType.Time).ToString(), ((ElementRunSpace)this).GetRunContext().GetDisplayUnitName(UnitType.Time) + " ", this.instance.GetSetupTimeExpression().GetHierarchicalName()));
        }
        return t;
      }
    }

    public double GetOperationTime(TravelingEntity entity)
    {
      using (var q = ((ElementRunSpace)this).GetRunContext().GetTokenRunSpacePool().Acquire(entity, (ElementRunSpace)this, this.ParentRunSpace, null))
      {
        var t = (double)this.instance.GetOperationTimeExpression().EvaluateValue(q, q.ParentRunSpace, true);
        if (t < 0)
        {
          ErrorReporter.ReportErrorInContext(this, string.Format(ResourceStrings.ErrorNegativeValueException(), ((ElementRunSpace)this).GetRunContext().ScaleToDisplayUnits(t, UnitType.Time).ToString(), ((ElementRunSpace)this).GetRunContext().GetDisplayUnitName(UnitType.Time) + " ", this.instance.GetOperationTimeExpression().GetHierarchicalName()));
        }
        return t;
      }
    }

    public override void Initialize(bool inThread, bool newRun)
    {
      base.Initialize(inThread, newRun);
      // Enum values are evaluated only in the run thread and only when the definition is a
      // FixedObjectInstance, since the constructor's as-cast can leave instance null.
      if (inThread && instance != null)
      {
        transferInConstraintsType = (TransferConstraintsType)instance.GetTransferInConstraints().GetEnumValue(this, this.ParentRunSpace);
        transferOutConstraintsType = (TransferConstraintsType)instance.GetTransferOutConstraints().GetEnumValue(this, this.ParentRunSpace);
      }
    }

    public virtual bool SupportsRuntimeLocationAssignment { get { return true; } }
    // Set the location or orientation (heading) of this Element.
    public override void SetLocation(LocationData newLocation, ObjectRunSpace.LocationMode updater)
    {
      // Only the location is stored and the updater mode is ignored; LocationCore returns this
      // value.
      location = newLocation;
    }

    protected override LocationData LocationCore { get { return location; } }

    protected override GalteZa.IElementData CreateElementData()
    {
      // The runtime data wraps this run space, so its AssociatedNodes reads the nodes through it.
      return new FixedRuntimeData(this);
    }
    #endregion  // end of other methods

    #region "Associated Nodes"
    /// <summary>
    /// Does any of the associated nodes refresh its cost center?
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public bool GetNameWithDisplay()
    {
      // True as soon as one associated node refreshes its cost center; with no nodes the result is
      // false.
      foreach (var G in GetAssociatedNodeRunSpaces())
        if (G.RefreshesCostCenter())
          return true;
      return false;
    }

    /// <summary>
    /// Gets the runtime data of this element's associated nodes.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal IEnumerable<TransferNode> GetAssociatedNodeRunSpaces()
    {
      // The Select is lazy, so each enumeration looks the nodes up again in the parent run space.
      return instance.NodeInstances.Select(GetNodeRunSpace);
    }

    private TransferNode GetNodeRunSpace(FacilityNode node)
    {
      // Yields null when the node's run space is not a TransferNode.
      return ((ModelElement)node).FindRunSpace(ParentRunSpace) as TransferNode;
    }

    #endregion


    #region "Implementation Details"
    public FixedObjectRunSpace(ObjectRunSpace epc, ModelRun eds,
                                      IExportContext2 fgd)
      : base(epc, eds, fgd)
    {
      // Starts from the location held by the instance; SetLocation replaces it later.
      location = fgd.Location; // (Our property setter LocationCore will also work.)
      instance = ElementDefinition as FixedObjectInstance;
    }

    #endregion
  }
}

namespace ModelElements
{
  // Provides the data for an intelligent object.
  internal class FixedRuntimeData : Properties2.ElementRuntimeData, GalteZa.IFixedRuntimeData, GalteZa.IIntelligentObjectRuntimeData, GalteZa.IElementData
  {
    #region "GalteZa.IFixedRuntimeData Implementation"
    /// <summary>
    /// Gets the runtime data of this element's associated nodes.
    /// </summary>
    public IEnumerable<global::GalteZa.INodeRuntimeData> AssociatedNodes
    {
      // Projects each associated node run space to its runtime data, and the projection is
      // evaluated again on each enumeration.
      get { return runSpace.GetAssociatedNodeRunSpaces().Select(node => node.GetNodeRuntimeData()); }
    }

    #endregion

    public FixedRuntimeData(Textures.FixedObjectRunSpace data) : base(data) { runSpace = data; }

    /// <summary>
    /// The fixed run space this data was created for; AssociatedNodes reads through it.
    /// </summary>
    private Textures.FixedObjectRunSpace runSpace;
  }
}
