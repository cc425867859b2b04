/*
 * Defines the Wait step, which blocks a token until any one, or all, of its configured events
 * fire. The definition declares a top-level EventName and EventCondition pair, an Events repeating
 * group holding the same pair as columns 0 and 1, and a TokenWaitAction that defaults to AnyEvent.
 * At run time WaitInstance acquires a pooled WaitSubscription, subscribes the top-level pair and
 * every row, and then either leaves at once when nothing was subscribed or returns without taking
 * an exit. In the second case the subscription resumes the token when its events fire. The
 * instance also maps an older property name during loading and routes statically when no event is
 * configured.
 */
using AllocationModel;
using Bindings;
using Calendars;
using ComponentExtensions;
using Constraints;
using DataTable2;
using Descriptors;
using Hosting;
using ModelElements;
using Properties;
using Resources2;
using Storage;
using Xml;
using LogExpressions;
using Properties2;
using Tables;
using c = Dorvetec.Containers;
using e = Dorvetec.DorvetecEnums;

namespace Steps2
{
 [c.StepCategory("Common Steps")]
 internal class WaitStep : Definitions.SingletonStepDefinition<WaitStep> 	 {
  public WaitStep(ServiceContainer y) : base("Wait", y, null) 
  {
   this.SetDescription(global::Localization.ResourceStrings.StepDescriptionWait());
   StringProperty aa = new StringProperty("EventName")
	{
	 DisplayName = global::Localization.ResourceStrings.WaitEventNameDisplayName(),
	 Description = global::Localization.ResourceStrings.WaitEventNameDescription(),
	 CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
	 DefaultString = string.Empty,
	 RequiredValue = false
	};
   ExpressionProperty ab = new ExpressionProperty("EventCondition")
	{
	 DisplayName = global::Localization.ResourceStrings.WaitEventConditionDisplayName(),
	 Description = global::Localization.ResourceStrings.WaitEventConditionDescription(),
	 CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
	 DefaultString = string.Empty,
	 RequiredValue = false
	};
   RepeatingPropertyDefinition ac = new RepeatingPropertyDefinition("Events", this)
	{
	 DisplayName = global::Localization.ResourceStrings.WaitEventsDisplayName(),
	 Description = global::Localization.ResourceStrings.WaitEventsDescription(),
	 CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
	 RequiredValue = false
	};
   StringProperty ad = new StringProperty("EventsEventName")
	{
	 DisplayName = global::Localization.ResourceStrings.WaitEventNameDisplayName(),
	 Description = global::Localization.ResourceStrings.WaitEventNameDescription(),
	 CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
	 DefaultString = string.Empty,
	 RequiredValue = false
	};
   ExpressionProperty ae = new ExpressionProperty("EventsEventCondition")
	{
	 DisplayName = global::Localization.ResourceStrings.WaitEventConditionDisplayName(),
	 Description = global::Localization.ResourceStrings.WaitEventConditionDescription(),
	 CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
	 DefaultString = string.Empty,
	 RequiredValue = false
	};
   // The order of the definitions sets the handle indexes used in Execute: the name is 0 and the
   // condition is 1.
   ac.Definitions.Add(ad);
   ac.Definitions.Add(ae);
   // AnyEvent resumes the token on the first firing event, while AllEvents waits until every
   // subscribed event has fired.
   EnumProperty af = new EnumProperty("TokenWaitAction", typeof(e.WaitTokenWaitAction))
	{
	 DisplayName = global::Localization.ResourceStrings.WaitTokenWaitActionDisplayName(),
	 Description = global::Localization.ResourceStrings.WaitTokenWaitActionDescription(),
	 CategoryName = global::Localization.ResourceStrings.CategoryName_AdvancedOptions,
	 DefaultString = e.WaitTokenWaitAction.AnyEvent.ToString()
	};
   GetRootPropertyGroup().Add(aa);
   GetRootPropertyGroup().Add(ab);
   GetRootPropertyGroup().Add(ac);
   GetRootPropertyGroup().Add(af);
  }

  public override ObjectInstance CreateInstance(string y)
  {
   return new WaitInstance(y, Context);
  }

 }

 internal class WaitInstance : Definitions.SeededDefinitionBase<WaitStep> 	 {
  private LogExpressions.EventDefinition eventName;
  private NumericExpression eventCondition;
  private Tables.RepeatGroup events;
  private EnumGridProperty tokenWaitAction;
  public WaitInstance(string y, ServiceContainer z) : base(y, z) 
  {
  }

  protected override void BindToPropertyInstances()
  {
   this.SetEventNameProperty(propertyGroup.Find((PropertyInstance y) => y.Name == "EventName", FactoryFlag.Flag0) as LogExpressions.EventDefinition);
   this.SetEventConditionProperty(propertyGroup.Find((PropertyInstance y) => y.Name == "EventCondition", FactoryFlag.Flag0) as NumericExpression);
   this.SetEventsProperty(propertyGroup.Find((PropertyInstance y) => y.Name == "Events", FactoryFlag.Flag0) as RepeatGroup);
   this.SetTokenWaitActionProperty(propertyGroup.Find((PropertyInstance y) => y.Name == "TokenWaitAction", FactoryFlag.Flag0) as EnumGridProperty);
   base.BindToPropertyInstances();
  }

  public LogExpressions.EventDefinition EventNameProperty()
  {
   return eventName;
  }

  private void SetEventNameProperty(LogExpressions.EventDefinition y)
  {
   eventName = y;
  }

  public NumericExpression EventConditionProperty()
  {
   return eventCondition;
  }

  private void SetEventConditionProperty(NumericExpression y)
  {
   eventCondition = y;
  }

  public Tables.RepeatGroup EventsProperty()
  {
   return events;
  }

  private void SetEventsProperty(Tables.RepeatGroup y)
  {
   events = y;
  }

  public EnumGridProperty TokenWaitActionProperty()
  {
   return tokenWaitAction;
  }

  private void SetTokenWaitActionProperty(EnumGridProperty y)
  {
   tokenWaitAction = y;
  }

  public override string GetSummary()
  {
   // The summary is the raw text of EventName, so it is blank when only Events rows are
   // configured.
   return this.EventNameProperty().RawValue;
  }

  public override void Execute(Definitions.TokenRunSpace2 y)
  {
   // Acquire reuses a pooled subscription when one is free and calls Begin with this token and its
   // wait action before returning it.
   WaitSubscription z = ((ElementRunSpace) y).GetRunContext().GetWaitSubscriptionPool().Acquire(y, (e.WaitTokenWaitAction) this.TokenWaitActionProperty().GetEnumValue(y, y.ParentRunSpace));
   // The top-level pair subscribes with an empty item reference and row index -1.
   z.Subscribe(new ElementHandle<LogExpressions.EventDefinition>(this.EventNameProperty()), new ElementHandle<NumericExpression>(this.EventConditionProperty()));
   int aa = this.EventsProperty().GetRowCount((ExecutionContext)y, y.ParentRunSpace, null);
   if (aa > 0)
   {
	// The assignment target is resolved once and shared by every row's subscription, along with
	// that row's index.
	Descriptors.ItemReference ab = ElementResolver.ResolveAssignment(y, this.EventsProperty());
	for (int ac = 0; ac < aa; ac++)
	{
	 using (ResolutionScope ad = this.EventsProperty().CreateRowScope(ac, (ExecutionContext)y, y.ParentRunSpace, null, StatisticsOption.Option0))
	 {
	  ElementHandle<LogExpressions.EventDefinition> ae = ad.CreateHandle<LogExpressions.EventDefinition>(0);
	  ElementHandle<NumericExpression> af = ad.CreateHandle<NumericExpression>(1);
	  z.SubscribeEvent(ae, af, ab, ac);
	 }
	}
   }
   // No subscription is recorded when the names are blank, do not resolve, or CanSkipWait allows
   // the event to be skipped; in that case the subscription goes back to the pool and the token
   // continues immediately.
   if (z.Subscriptions().Count == 0)
   {
	z.Dispose();
	PrimaryExit.Execute(y, false);
	return;
   }
   // From here Execute returns without taking an exit, and the token stays blocked until
   // OnEventFired takes the primary exit.
   if (y.TraceFlag)
   {
	string ag = string.Format(z.WaitAction() == e.WaitTokenWaitAction.AllEvents ? global::Localization.ResourceStrings.TraceWaitStepWaitingUntilAllEvents() : global::Localization.ResourceStrings.TraceWaitStepWaitingUntilAnyEvent(), z.Subscriptions().Count.ToString());
	y.traceMethod(y, global::Localization.ScopeKind.Scope0, ag);
   }
  }

  public override Properties2.PropertyInstance GetPropertyForLoad(string y, XmlReadContext z)
  {
   // Files older than version 47 stored this property as ReleaseCondition, matched ignoring case,
   // so it loads into EventCondition.
   if (z.GetFileVersion() < 47 && StringExtensions.IsSameIgnoreCaseAlt(y, "ReleaseCondition"))
   {
	return this.EventConditionProperty();
   }
   return base.GetPropertyForLoad(y, z);
  }

  protected internal override Tables.ModelStep.StaticExitRouting GetStaticExitRoutingFor(ObjectRunSpace y)
  {
   try
   {
	// With a blank EventName and no Events rows there is nothing to wait for, so static routing
	// returns Primary2; a DorvetecRuntimeException during the check falls back to the base
	// routing.
	if (((PropertyInstance) this.EventNameProperty()).IsBlank(y) && this.EventsProperty().GetRowCount((ExecutionContext)null, y, (ElementRunSpace)null) == 0)
	{
	 return ModelStep.StaticExitRouting.Primary2;
	}
   }
   catch (GalteZa.DorvetecRuntimeException)
   {
   }
   return base.GetStaticExitRoutingFor(y);
  }
 }
}
