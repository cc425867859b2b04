/*
 * Defines the UnSubscribe step and its run-time instance, which cancels triggering events on a
 * process element. The definition builds the property schema once: top-level EventType, EventName
 * and ProcessName, plus an Events repeating group with the same three fields in type, name,
 * process order, which matches handle indexes 0, 1 and 2 at run time. CreateInstance yields an
 * UnSubscribeInstance that binds the top-level instances by name. Its Execute sends the top-level
 * set and then each Events row through a single UnSubscribeEvents helper before taking the primary
 * exit. Static routing and old-file loading handle blank configurations and older saved files.
 */
using AllocationModel;
using Bindings;
using Calendars;
using Constraints;
using DataTable2;
using Descriptors;
using Hosting;
using ModelElements;
using PeriodicStatistics;
using Properties;
using Resources2;
using Storage;
using Xml;
using Definitions;
using LogExpressions;
using Properties2;
using Tables;
using c = Dorvetec.Containers;
using e = Dorvetec.DorvetecEnums;
using ElementRunSpace = LogExpressions.ElementRunSpace;

namespace Steps2
{
 [c.StepCategory("Regular")]
 internal class UnSubscribeStep : Definitions.SingletonStepDefinition<UnSubscribeStep> 	 {
  public UnSubscribeStep(ServiceContainer y) : base("UnSubscribe", y, null) 
  {
   this.SetDescription(global::Localization.ResourceStrings.StepDescriptionUnSubscribe());
   // EventType defaults to All, which makes the event name irrelevant at run time.
   EnumProperty aa = new EnumProperty("EventType", typeof(e.UnSubscribeEventType));
   aa.DisplayName = global::Localization.ResourceStrings.UnSubscribeEventTypeDisplayName();
   aa.Description = global::Localization.ResourceStrings.UnSubscribeEventTypeDescription();
   aa.CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic;
   aa.DefaultString = e.UnSubscribeEventType.All.ToString();
   StringProperty ab = new StringProperty("EventName");
   ab.DisplayName = global::Localization.ResourceStrings.UnSubscribeEventNameDisplayName();
   ab.Description = global::Localization.ResourceStrings.UnSubscribeEventNameDescription();
   ab.CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic;
   ab.DefaultString = string.Empty;
   // EventName is linked to EventType through SwitchProperty with switch value 1, and it is
   // optional because UnSubscribeEvents never reads it when the type is All.
   ab.SwitchProperty = aa;
   ab.SetSwitchValue(1d);
   ab.RequiredValue = false;
   ElementReferenceProperty ac = new ElementReferenceProperty("ProcessName", typeof(ProcessElement));
   ac.DisplayName = global::Localization.ResourceStrings.UnSubscribeProcessNameDisplayName();
   ac.Description = global::Localization.ResourceStrings.UnSubscribeProcessNameDescription();
   ac.CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic;
   ac.DefaultString = string.Empty;
   ac.RequiredValue = false;
   // Process input arguments and return values cannot be chosen as the target process.
   ac.allowProcessInputArguments = false;
   ac.allowProcessReturnValues = false;
   // Each Events row repeats the type, name and process trio, so several processes or events can
   // be cancelled in one step.
   RepeatingPropertyDefinition ad = new RepeatingPropertyDefinition("Events", this);
   ad.DisplayName = global::Localization.ResourceStrings.UnSubscribeEventsDisplayName();
   ad.Description = global::Localization.ResourceStrings.UnSubscribeEventsDescription();
   ad.CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic;
   ad.RequiredValue = false;
   EnumProperty ae = new EnumProperty("EventsEventType", typeof(e.UnSubscribeEventType));
   ae.DisplayName = global::Localization.ResourceStrings.UnSubscribeEventTypeDisplayName();
   ae.Description = global::Localization.ResourceStrings.UnSubscribeEventTypeDescription();
   ae.CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic;
   ae.DefaultString = e.UnSubscribeEventType.All.ToString();
   StringProperty af = new StringProperty("EventsEventName");
   af.DisplayName = global::Localization.ResourceStrings.UnSubscribeEventNameDisplayName();
   af.Description = global::Localization.ResourceStrings.UnSubscribeEventNameDescription();
   af.CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic;
   af.DefaultString = string.Empty;
   af.SwitchProperty = ae;
   af.SetSwitchValue(1d);
   af.RequiredValue = false;
   ElementReferenceProperty ag = new ElementReferenceProperty("EventsProcessName", typeof(ProcessElement));
   ag.DisplayName = global::Localization.ResourceStrings.UnSubscribeProcessNameDisplayName();
   ag.Description = global::Localization.ResourceStrings.UnSubscribeProcessNameDescription();
   ag.CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic;
   ag.DefaultString = string.Empty;
   ag.RequiredValue = false;
   ag.allowProcessInputArguments = false;
   ag.allowProcessReturnValues = false;
   // The order in which definitions are added fixes the column indexes 0, 1 and 2 that Execute
   // uses to create handles for each row.
   ad.Definitions.Add(ae);
   ad.Definitions.Add(af);
   ad.Definitions.Add(ag);
   // Only the four top-level definitions go into the root group; the Events-prefixed ones live
   // inside the repeating definition.
   GetRootPropertyGroup().Add(aa);
   GetRootPropertyGroup().Add(ab);
   GetRootPropertyGroup().Add(ac);
   GetRootPropertyGroup().Add(ad);
  }

  public override ObjectInstance CreateInstance(string y)
  {
   return new UnSubscribeInstance(y, Context);
  }

 }

 internal class UnSubscribeInstance : Definitions.SeededDefinitionBase<UnSubscribeStep> 	 {
  private EnumGridProperty eventType;
  private LogExpressions.EventDefinition eventName;
  private LogExpressions.ElementPropertyInstance processName;
  private Tables.RepeatGroup events;
  public UnSubscribeInstance(string y, ServiceContainer z) : base(y, z) 
  {
  }

  protected override void BindToPropertyInstances()
  {
   this.SetEventTypeProperty(propertyGroup.Find((PropertyInstance y) => y.Name == "EventType", FactoryFlag.Flag0) as EnumGridProperty);
   // The instance is cast to EventDefinition with as, so an instance of another type binds as
   // null.
   this.SetEventNameProperty(propertyGroup.Find((PropertyInstance y) => y.Name == "EventName", FactoryFlag.Flag0) as LogExpressions.EventDefinition);
   this.SetProcessNameProperty(propertyGroup.Find((PropertyInstance y) => y.Name == "ProcessName", FactoryFlag.Flag0) as ElementPropertyInstance);
   // The Events-prefixed fields are not bound here, because they are reached through row scopes in
   // Execute.
   this.SetEventsProperty(propertyGroup.Find((PropertyInstance y) => y.Name == "Events", FactoryFlag.Flag0) as RepeatGroup);
   base.BindToPropertyInstances();
  }

  public EnumGridProperty EventTypeProperty()
  {
   return eventType;
  }

  private void SetEventTypeProperty(EnumGridProperty y)
  {
   eventType = y;
  }

  public LogExpressions.EventDefinition EventNameProperty()
  {
   return eventName;
  }

  private void SetEventNameProperty(LogExpressions.EventDefinition y)
  {
   eventName = y;
  }

  public LogExpressions.ElementPropertyInstance ProcessNameProperty()
  {
   return processName;
  }

  private void SetProcessNameProperty(LogExpressions.ElementPropertyInstance y)
  {
   processName = y;
  }

  public Tables.RepeatGroup EventsProperty()
  {
   return events;
  }

  private void SetEventsProperty(Tables.RepeatGroup y)
  {
   events = y;
  }

  public override void Execute(Definitions.TokenRunSpace2 y)
  {
   // The top-level properties are wrapped in handles and passed with row index -1, while each
   // Events row below passes its own index.
   this.UnSubscribeEvents(y, new ElementHandle<EnumGridProperty>(this.EventTypeProperty()), new ElementHandle<LogExpressions.EventDefinition>(this.EventNameProperty()), new ElementHandle<ElementPropertyInstance>(this.ProcessNameProperty()), -1);
   // The row count is taken once, and each row scope is disposed as soon as its row has been
   // processed.
   for (int z = this.EventsProperty().GetRowCount((ExecutionContext)y, y.ParentRunSpace, null), aa = 0; aa < z; aa++)
   {
	using (ResolutionScope ab = this.EventsProperty().CreateRowScope(aa, (ExecutionContext)y, y.ParentRunSpace, null, StatisticsOption.Option0))
	{
	 this.UnSubscribeEvents(y, ab.CreateHandle<EnumGridProperty>(0), ab.CreateHandle<LogExpressions.EventDefinition>(1), ab.CreateHandle<ElementPropertyInstance>(2), aa);
	}
   }
   // The primary exit is taken whether or not anything was removed.
   PrimaryExit.Execute(y, false);
  }

  private void UnSubscribeEvents(Definitions.TokenRunSpace2 y, ElementHandle<EnumGridProperty> eventTypePropertyInstance, ElementHandle<LogExpressions.EventDefinition> eventNamePropertyInstance, ElementHandle<LogExpressions.ElementPropertyInstance> processNamePropertyInstance, int z)
  {
   // The row index z lets each handle resolve its value in the context of the matching Events row.
   e.UnSubscribeEventType aa = (e.UnSubscribeEventType) eventTypePropertyInstance.ResolveEnum(y, y.ParentRunSpace, z);
   // If the process does not resolve, the call returns quietly without an error.
   StepSequence ab = ElementResolver.ResolveSpecificElementByProperty<StepSequence, ElementPropertyInstance>(y, processNamePropertyInstance, z, false, false);
   if (ab != null)
   {
	string ac;
	// All removes every triggering event on the process, regardless of the event name.
	if (aa == e.UnSubscribeEventType.All)
	{
	 if (y.TraceFlag)
	 {
	  ac = string.Format(global::Localization.ResourceStrings.TraceUnSubscribeStepCancellingAllTriggeringEvents(), ab.HierarchicalName);
	  y.traceMethod(y, global::Localization.ScopeKind.Scope0, ac);
	 }
	 ab.RemoveAllEvents();
	}
	else
	{
	 // Any other type removes only the named event, and a name that does not resolve leaves the
	 // process unchanged.
	 EventSource ad = ElementResolver.ResolveEventByProperty(y, eventNamePropertyInstance, z);
	 if (ad != null)
	 {
	  if (y.TraceFlag)
	  {
	   string ae = string.Format(global::Localization.ResourceStrings.TraceUnSubscribeStepCancellingTriggeringEvent(), ad.GetHierarchicalName(), ab.HierarchicalName);
	   y.traceMethod(y, global::Localization.ScopeKind.Scope0, ae);
	  }
	  ab.RemoveEvent(ad);
	 }
	}
   }
  }

  protected internal override Tables.ModelStep.StaticExitRouting GetStaticExitRoutingFor(ObjectRunSpace y)
  {
   try
   {
	// With a blank ProcessName and no Events rows the step has nothing to cancel, so static
	// routing returns Primary2 instead of the base result.
	if (((PropertyInstance) this.ProcessNameProperty()).IsBlank(y) && this.EventsProperty().GetRowCount((ExecutionContext)null, y, (ElementRunSpace)null) == 0)
	{
	 return ModelStep.StaticExitRouting.Primary2;
	}
   }
   catch (GalteZa.DorvetecRuntimeException)
   {
   }
   // A DorvetecRuntimeException thrown while checking the properties is swallowed, and routing
   // falls back to the base result.
   return base.GetStaticExitRoutingFor(y);
  }

  public override void LoadOldDefaultValuesForLoadFrom(XmlReadContext y)
  {
   // For files older than version 98, the EventType raw value is set to Specific before base
   // loading, replacing the All default from the definition.
   if (y.GetFileVersion() < 98)
   {
	this.EventTypeProperty().RawValue = e.UnSubscribeEventType.Specific.ToString();
   }
   base.LoadOldDefaultValuesForLoadFrom(y);
  }
 }
}
