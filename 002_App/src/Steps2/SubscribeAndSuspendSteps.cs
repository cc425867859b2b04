/*
 * Defines two workflow steps, Subscribe and Suspend. Each step has a singleton definition class
 * that declares its editable properties, and an instance class, made by CreateInstance, that binds
 * to those properties and runs when a token reaches the step. Each definition constructor builds a
 * set of top-level properties plus a repeating group whose row columns repeat them; Suspend also
 * links properties to each other through switch settings. Each instance's BindToPropertyInstances
 * finds those properties by the same name strings and caches them in fields, which Execute reads.
 * Execute handles the top-level properties first with index -1, then each row by position, and
 * then sends the token out through the primary exit.
 */
using System;
using System.Diagnostics;
using AllocationModel;
using App.Inventory;
using App.Reservations;
using Bindings;
using ComponentExtensions;
using Constraints;
using DataTable2;
using Descriptors;
using Localization;
using LogExpressions;
using ModelElements;
using PeriodicStatistics;
using Properties;
using Properties2;
using Resources2;
using Dorvetec.DorvetecEnums;
using Storage;
using Xml;
using Definitions;
using Tables;
using ElementRunSpace = LogExpressions.ElementRunSpace;

namespace Steps2
{
	// --- SUBSCRIBE ---
	[global::Dorvetec.Containers.StepCategory("Regular")]
	internal class SubscribeStep : Definitions.SingletonStepDefinition<SubscribeStep>
	{
		/// <summary>
		/// Builds the Subscribe schema: EventName, EventCondition and ProcessName at the top level,
		/// and an Events repeating group whose rows carry the same three fields under
		/// Events-prefixed names. None of them is required and all default to empty, so a step can
		/// fill only the top level, only rows, or both.
		/// </summary>
		public SubscribeStep(ServiceContainer services) : base("Subscribe", services)
		{
			SetDescription(ResourceStrings.StepDescriptionSubscribe());
			StringProperty eventName = new("EventName");
			eventName.DisplayName = ResourceStrings.SubscribeEventNameDisplayName();
			eventName.Description = ResourceStrings.SubscribeEventNameDescription();
			eventName.CategoryName = ResourceStrings.CategoryName_BasicLogic;
			eventName.DefaultString = string.Empty;
			eventName.RequiredValue = false;
			ExpressionProperty eventCondition = new("EventCondition");
			eventCondition.DisplayName = ResourceStrings.SubscribeEventConditionDisplayName();
			eventCondition.Description = ResourceStrings.SubscribeEventConditionDescription();
			eventCondition.CategoryName = ResourceStrings.CategoryName_BasicLogic;
			eventCondition.DefaultString = string.Empty;
			eventCondition.RequiredValue = false;
			ElementReferenceProperty processName = new("ProcessName", typeof(ProcessElement));
			processName.DisplayName = ResourceStrings.SubscribeProcessNameDisplayName();
			processName.Description = ResourceStrings.SubscribeProcessNameDescription();
			processName.CategoryName = ResourceStrings.CategoryName_BasicLogic;
			processName.DefaultString = string.Empty;
			processName.RequiredValue = false;
			// Process references chosen here cannot carry input arguments or return values; the
			// row field below gets the same two settings.
			processName.allowProcessInputArguments = false;
			processName.allowProcessReturnValues = false;
			RepeatingPropertyDefinition events = new("Events", this);
			events.DisplayName = ResourceStrings.SubscribeEventsDisplayName();
			events.Description = ResourceStrings.SubscribeEventsDescription();
			events.CategoryName = ResourceStrings.CategoryName_BasicLogic;
			events.RequiredValue = false;
			StringProperty eventsEventName = new("EventsEventName");
			eventsEventName.DisplayName = ResourceStrings.SubscribeEventNameDisplayName();
			eventsEventName.Description = ResourceStrings.SubscribeEventNameDescription();
			eventsEventName.CategoryName = ResourceStrings.CategoryName_BasicLogic;
			eventsEventName.DefaultString = string.Empty;
			eventsEventName.RequiredValue = false;
			ExpressionProperty eventsEventCondition = new("EventsEventCondition");
			eventsEventCondition.DisplayName = ResourceStrings.SubscribeEventConditionDisplayName();
			eventsEventCondition.Description = ResourceStrings.SubscribeEventConditionDescription();
			eventsEventCondition.CategoryName = ResourceStrings.CategoryName_BasicLogic;
			eventsEventCondition.DefaultString = string.Empty;
			eventsEventCondition.RequiredValue = false;
			ElementReferenceProperty eventsProcessName = new("EventsProcessName", typeof(ProcessElement));
			eventsProcessName.DisplayName = ResourceStrings.SubscribeProcessNameDisplayName();
			eventsProcessName.Description = ResourceStrings.SubscribeProcessNameDescription();
			eventsProcessName.CategoryName = ResourceStrings.CategoryName_BasicLogic;
			eventsProcessName.DefaultString = string.Empty;
			eventsProcessName.RequiredValue = false;
			eventsProcessName.allowProcessInputArguments = false;
			eventsProcessName.allowProcessReturnValues = false;
			// Column order matters: Execute reads row handles by position, so 0 is the event name,
			// 1 the condition and 2 the process. Reordering these Add calls without changing
			// Execute would mismatch the handles.
			events.Definitions.Add(eventsEventName);
			events.Definitions.Add(eventsEventCondition);
			events.Definitions.Add(eventsProcessName);
			// The names given to these properties are the keys that BindToPropertyInstances later
			// searches for.
			GetRootPropertyGroup().Add(eventName);
			GetRootPropertyGroup().Add(eventCondition);
			GetRootPropertyGroup().Add(processName);
			GetRootPropertyGroup().Add(events);
		}

		public override ObjectInstance CreateInstance(string name)
		{
			// Each call returns a new instance that shares this definition's Context.
			return new SubscribeStepInstance(name, Context);
		}
	}
	internal class SubscribeStepInstance : Definitions.SeededDefinitionBase<SubscribeStep>
	{
		/// <summary>
		/// These fields are set by BindToPropertyInstances and read by Execute through the getters;
		/// they stay null until binding runs.
		/// </summary>
		private LogExpressions.EventDefinition eventName;

		private NumericExpression eventCondition;

		private ElementPropertyInstance processName;

		private Tables.RepeatGroup events;

		public SubscribeStepInstance(string name, ServiceContainer typeForThis)
			: base(name, typeForThis)
		{
		}

		protected override void BindToPropertyInstances()
		{
			// Each lookup matches the exact name used in the SubscribeStep constructor, and the as
			// cast yields null when the found instance is of another type. The base call runs only
			// after all four fields are set.
			SetEventNameInstance((object)propertyGroup.Find((PropertyInstance x) => x.Name == "EventName", FactoryFlag.Flag0) as LogExpressions.EventDefinition);
			SetEventConditionInstance((object)propertyGroup.Find((PropertyInstance x) => x.Name == "EventCondition", FactoryFlag.Flag0) as NumericExpression);
			SetProcessNameInstance((object)propertyGroup.Find((PropertyInstance x) => x.Name == "ProcessName", FactoryFlag.Flag0) as ElementPropertyInstance);
			SetEventsInstance((object)propertyGroup.Find((PropertyInstance x) => x.Name == "Events", FactoryFlag.Flag0) as RepeatGroup);
			base.BindToPropertyInstances();
		}
		public LogExpressions.EventDefinition GetEventNameInstance()
		{
			return eventName;
		}
		private void SetEventNameInstance(LogExpressions.EventDefinition value)
		{
			eventName = value;
		}
		public NumericExpression GetEventConditionInstance()
		{
			return eventCondition;
		}
		private void SetEventConditionInstance(NumericExpression value)
		{
			eventCondition = value;
		}
		public ElementPropertyInstance GetProcessNameInstance()
		{
			return processName;
		}
		private void SetProcessNameInstance(ElementPropertyInstance value)
		{
			processName = value;
		}
		public Tables.RepeatGroup GetEventsInstance()
		{
			return events;
		}
		private void SetEventsInstance(Tables.RepeatGroup value)
		{
			events = value;
		}
		/// <summary>
		/// Registers subscriptions from the top-level properties and then from every Events row,
		/// then passes the token on.
		/// </summary>
		public override void Execute(Definitions.TokenRunSpace2 token)
		{
			// The top-level properties go through the three-argument overload, which supplies
			// index -1 and ItemReference.Empty to mark them as outside any row.
			AddSubscription(token, GetEventNameInstance(), GetEventConditionInstance(), GetProcessNameInstance());
			// The reference to the Events group is resolved once and shared by every row; each row
			// adds its own index i.
			ItemReference rowReference = ElementResolver.ResolveAssignment(token, GetEventsInstance());
			// With zero rows the loop is skipped and only the top-level subscription is attempted.
			int count = GetEventsInstance().GetRowCount(token, token.ParentRunSpace, null);
			for (int i = 0; i < count; i++)
			{
				using ResolutionScope scope = GetEventsInstance().CreateRowScope(i, token, token.ParentRunSpace, null, StatisticsOption.Option0);
				// The scope is a using declaration inside the loop body, so it is disposed at the
				// end of each iteration and its handles are used only within this call.
				AddSubscription(token, scope.CreateHandle<LogExpressions.EventDefinition>(0), scope.CreateHandle<NumericExpression>(1), scope.CreateHandle<ElementPropertyInstance>(2), rowReference, i);
			}
			// Runs after all rows, so the token leaves the step only once every subscription has
			// been attempted.
			PrimaryExit.Execute(token, false);
		}
		private void AddSubscription(Definitions.TokenRunSpace2 token, LogExpressions.EventDefinition eventNameProperty, NumericExpression eventConditionProperty, ElementPropertyInstance processNameProperty)
		{
			// Wraps bare property instances as handles so that top-level and row subscriptions
			// share one code path.
			AddSubscription(token, new ElementHandle<LogExpressions.EventDefinition>(eventNameProperty), new ElementHandle<NumericExpression>(eventConditionProperty), new ElementHandle<ElementPropertyInstance>(processNameProperty), ItemReference.Empty, -1);
		}
		/// <summary>
		/// Both the event source and the process must resolve. If either comes back null, the call
		/// returns without registering or reporting anything.
		/// </summary>
		private void AddSubscription(Definitions.TokenRunSpace2 token, ElementHandle<LogExpressions.EventDefinition> eventNamePropertyInstance, ElementHandle<NumericExpression> eventConditionPropertyInstance, ElementHandle<ElementPropertyInstance> processNamePropertyInstance, ItemReference rowReference, int index)
		{
			EventSource eventSource = ElementResolver.ResolveEventByProperty(token, eventNamePropertyInstance, index);
			StepSequence process = ElementResolver.ResolveSpecificElementByProperty<StepSequence, ElementPropertyInstance>(token, processNamePropertyInstance, index, false, false);
			if (eventSource != null && process != null)
			{
				if (token.TraceFlag)
				{
					// The message is built only when the token's TraceFlag is set, so untraced
					// runs skip the formatting.
					string message = string.Format(ResourceStrings.TraceSubscribeStepAddingTriggeringEvent(), eventSource.GetHierarchicalName(), process.HierarchicalName);
					token.traceMethod(token, ScopeKind.Scope0, message);
				}
				// When the condition handle's flag is true, AddEventFull receives the condition
				// handle and the parent run space along with the row data; otherwise
				// AddEventWithPriority registers the event with no condition.
				if (eventConditionPropertyInstance.ResolveFlag(token, token.ParentRunSpace, index))
				{
					process.AddEventFull(eventSource, eventConditionPropertyInstance, token.ParentRunSpace, rowReference, index);
				}
				else
				{
					process.AddEventWithPriority(eventSource, rowReference, index);
				}
			}
		}

		/// <summary>
		/// Answers routing without running the step. When ProcessName is blank and Events has no
		/// rows, it returns Primary2; for example, a blank process with 0 rows gives Primary2,
		/// while a set process or a single row falls through to the base result.
		/// </summary>
		protected internal override StaticExitRouting GetStaticExitRoutingFor(ObjectRunSpace processForRouting)
		{
			try
			{
				// GetRowCount gets a null token here and reads the group against
				// processForRouting, because no running token is involved.
				if (((PropertyInstance)GetProcessNameInstance()).IsBlank(processForRouting) && GetEventsInstance().GetRowCount(null, processForRouting, null) == 0)
				{
					return StaticExitRouting.Primary2;
				}
			}
			catch (GalteZa.DorvetecRuntimeException)
			{
			}
			// Reached when the check is false or throws a DorvetecRuntimeException; that exception
			// is swallowed, so routing falls back to the base rule.
			return base.GetStaticExitRoutingFor(processForRouting);
		}
	}

	// --- SUSPEND ---
	[global::Dorvetec.Containers.StepCategory("Regular", typeof(ResumeStep))]
	internal class SuspendStep : Definitions.SingletonStepDefinition<SuspendStep>
	{
		/// <summary>
		/// Builds the Suspend schema. SuspendType is the only required top-level property and
		/// drives the others through switch links: each dependent property names a switch property
		/// and a value it is tied to. The same layout is repeated inside SuspendActions with
		/// prefixed names, plus a skip condition that exists only in rows.
		/// </summary>
		public SuspendStep(ServiceContainer services)
			: base("Suspend", services)
		{
			SetDescription(ResourceStrings.StepDescriptionSuspend());
			EnumProperty suspendTypePropertyDefinition = new("SuspendType", typeof(global::Dorvetec.DorvetecEnums.SuspendResumeType))
			{
				DisplayName = ResourceStrings.SuspendSuspendTypeDisplayName(), Description = ResourceStrings.SuspendSuspendTypeDescription(),
				CategoryName = ResourceStrings.CategoryName_BasicLogic, DefaultString = SuspendResumeType.Process.ToString(), RequiredValue = true
			};
			ElementReferenceProperty processNamePropertyDefinition = new("ProcessName", typeof(ProcessElement))
			{
				DisplayName = ResourceStrings.SuspendProcessNameDisplayName(), Description = ResourceStrings.SuspendProcessNameDescription(),
				CategoryName = ResourceStrings.CategoryName_BasicLogic, DefaultString = string.Empty, RequiredValue = false
			};
			((PropertyDefinition)processNamePropertyDefinition).ValueListFilterType = default(PropertyValueListFilterType);
			((PropertyDefinition)processNamePropertyDefinition).SwitchProperty = suspendTypePropertyDefinition;
			// ProcessName is tied to SuspendType value 0 with an Equal condition, and
			// TokenMatchCondition below uses the same link.
			processNamePropertyDefinition.SwitchNumericCondition = SwitchNumericConditions.Equal;
			processNamePropertyDefinition.SetSwitchValue(0d);
			processNamePropertyDefinition.allowProcessInputArguments = false;
			processNamePropertyDefinition.allowProcessReturnValues = false;
			// SupportForeignStates is set on this expression; Execute may evaluate it against each
			// token of the target process rather than only the running token.
			ExpressionProperty tokenMatchConditionPropertyInstance = new("TokenMatchCondition")
			{
				DisplayName = ResourceStrings.SuspendTokenMatchConditionDisplayName(), Description = ResourceStrings.SuspendTokenMatchConditionDescription(),
				CategoryName = ResourceStrings.CategoryName_BasicLogic, DefaultString = string.Empty, RequiredValue = false, SupportForeignStates = true
			};
			((PropertyDefinition)tokenMatchConditionPropertyInstance).SwitchProperty = suspendTypePropertyDefinition;
			tokenMatchConditionPropertyInstance.SwitchNumericCondition = SwitchNumericConditions.Equal;
			((PropertyDefinition)tokenMatchConditionPropertyInstance).SetSwitchValue(0d);
			// ObjectType is tied to SuspendType value 1, and Object is in turn tied to ObjectType
			// value 2, so the links form a two-level chain.
			EnumProperty objectTypePropertyDefinition = new("ObjectType", typeof(global::Dorvetec.DorvetecEnums.SuspendResumeObjectType))
			{
				DisplayName = ResourceStrings.SuspendObjectTypeDisplayName(), Description = ResourceStrings.SuspendObjectTypeDescription(),
				CategoryName = ResourceStrings.CategoryName_BasicLogic, DefaultString = SuspendResumeObjectType.AssociatedObject.ToString()
			};
			((PropertyDefinition)objectTypePropertyDefinition).SwitchProperty = suspendTypePropertyDefinition;
			objectTypePropertyDefinition.SwitchNumericCondition = SwitchNumericConditions.Equal;
			((PropertyDefinition)objectTypePropertyDefinition).SetSwitchValue(1d);
			ElementReferenceProperty objectPropertyInstance = new("Object")
			{
				DisplayName = ResourceStrings.SuspendObjectDisplayName(), Description = ResourceStrings.SuspendObjectDescription(),
				CategoryName = ResourceStrings.CategoryName_BasicLogic, DefaultString = string.Empty, RequiredValue = false
			};
			((PropertyDefinition)objectPropertyInstance).SwitchProperty = objectTypePropertyDefinition;
			((PropertyDefinition)objectPropertyInstance).SetSwitchValue(2d);
			// FlowRegulatorName and BatchLogicName are tied to SuspendType values 2 and 3, and
			// their type arguments limit them to regulator and queue block elements.
			ElementReferenceProperty flowRegulatorNamePropertyInstance = new("FlowRegulatorName", typeof(RegulatorElement2))
			{
				DisplayName = ResourceStrings.SuspendFlowRegulatorNameDisplayName(), Description = ResourceStrings.SuspendFlowRegulatorNameDescription(),
				CategoryName = ResourceStrings.CategoryName_BasicLogic, DefaultString = string.Empty, RequiredValue = false
			};
			((PropertyDefinition)flowRegulatorNamePropertyInstance).SwitchProperty = suspendTypePropertyDefinition;
			flowRegulatorNamePropertyInstance.SwitchNumericCondition = SwitchNumericConditions.Equal;
			flowRegulatorNamePropertyInstance.SetSwitchValue(2d);
			ElementReferenceProperty batchLogicNamePropertyInstance = new("BatchLogicName", typeof(QueueBlockElement))
			{
				DisplayName = ResourceStrings.SuspendBatchLogicNameDisplayName(), Description = ResourceStrings.SuspendBatchLogicNameDescription(),
				CategoryName = ResourceStrings.CategoryName_BasicLogic, DefaultString = string.Empty, RequiredValue = false
			};
			((PropertyDefinition)batchLogicNamePropertyInstance).SwitchProperty = suspendTypePropertyDefinition;
			batchLogicNamePropertyInstance.SwitchNumericCondition = SwitchNumericConditions.Equal;
			batchLogicNamePropertyInstance.SetSwitchValue(3d);
			// The repeating group gets two display groups: a basic one shown expanded and an
			// advanced one shown collapsed. The skip condition is the only row field placed in the
			// advanced category.
			RepeatingPropertyDefinition suspendActions = new("SuspendActions", this)
			{
				DisplayName = ResourceStrings.SuspendSuspendActionsDisplayName(), Description = ResourceStrings.SuspendSuspendActionsDescription(), CategoryName = ResourceStrings.CategoryName_BasicLogic, RequiredValue = false
			};
			PropertyGroup primaryGroup = new()
			{
				Name = ResourceStrings.CategoryName_BasicLogic, Description = ResourceStrings.CategoryName_BasicLogic, InitiallyExpanded = true
			};
			PropertyGroup secondaryGroup = new()
			{
				Name = ResourceStrings.CategoryName_AdvancedOptions, Description = ResourceStrings.CategoryName_AdvancedOptions, InitiallyExpanded = false
			};
			suspendActions.Definitions.AddGroup(primaryGroup);
			suspendActions.Definitions.AddGroup(secondaryGroup);
			EnumProperty suspendActionsSuspendType = new("SuspendActionsSuspendType", typeof(global::Dorvetec.DorvetecEnums.SuspendResumeType))
			{
				DisplayName = ResourceStrings.SuspendSuspendTypeDisplayName(), Description = ResourceStrings.SuspendSuspendTypeDescription(), CategoryName = ResourceStrings.CategoryName_BasicLogic,
				DefaultString = SuspendResumeType.Process.ToString(), RequiredValue = true
			};
			ElementReferenceProperty suspendActionsProcessName = new("SuspendActionsProcessName", typeof(ProcessElement))
			{
				DisplayName = ResourceStrings.SuspendProcessNameDisplayName(), Description = ResourceStrings.SuspendProcessNameDescription(), CategoryName = ResourceStrings.CategoryName_BasicLogic,
				DefaultString = string.Empty, RequiredValue = false
			};
			((PropertyDefinition)suspendActionsProcessName).SwitchProperty = suspendActionsSuspendType;
			suspendActionsProcessName.SwitchNumericCondition = SwitchNumericConditions.Equal;
			suspendActionsProcessName.SetSwitchValue(0d);
			((PropertyDefinition)suspendActionsProcessName).ValueListFilterType = default(PropertyValueListFilterType);
			suspendActionsProcessName.allowProcessInputArguments = false;
			suspendActionsProcessName.allowProcessReturnValues = false;
			ExpressionProperty suspendActionsTokenMatchCondition = new("SuspendActionsTokenMatchCondition")
			{
				DisplayName = ResourceStrings.SuspendTokenMatchConditionDisplayName(), Description = ResourceStrings.SuspendTokenMatchConditionDescription(), CategoryName = ResourceStrings.CategoryName_BasicLogic,
				DefaultString = string.Empty, RequiredValue = false, SupportForeignStates = true
			};
			((PropertyDefinition)suspendActionsTokenMatchCondition).SwitchProperty = suspendActionsSuspendType;
			suspendActionsTokenMatchCondition.SwitchNumericCondition = SwitchNumericConditions.Equal;
			((PropertyDefinition)suspendActionsTokenMatchCondition).SetSwitchValue(0d);
			EnumProperty suspendActionsObjectType = new("SuspendActionsObjectType", typeof(global::Dorvetec.DorvetecEnums.SuspendResumeObjectType))
			{
				DisplayName = ResourceStrings.SuspendObjectTypeDisplayName(), Description = ResourceStrings.SuspendObjectTypeDescription(), CategoryName = ResourceStrings.CategoryName_BasicLogic,
				DefaultString = SuspendResumeObjectType.AssociatedObject.ToString()
			};
			((PropertyDefinition)suspendActionsObjectType).SwitchProperty = suspendActionsSuspendType;
			suspendActionsObjectType.SwitchNumericCondition = SwitchNumericConditions.Equal;
			((PropertyDefinition)suspendActionsObjectType).SetSwitchValue(1d);
			ElementReferenceProperty suspendActionsObject = new("SuspendActionsObject")
			{
				DisplayName = ResourceStrings.SuspendObjectDisplayName(), Description = ResourceStrings.SuspendObjectDescription(), CategoryName = ResourceStrings.CategoryName_BasicLogic,
				DefaultString = string.Empty, RequiredValue = false
			};
			((PropertyDefinition)suspendActionsObject).SwitchProperty = suspendActionsObjectType;
			suspendActionsObject.SetSwitchValue(2d);
			ElementReferenceProperty suspendActionsFlowRegulatorName = new("SuspendActionsFlowRegulatorName", typeof(RegulatorElement2))
			{
				DisplayName = ResourceStrings.SuspendFlowRegulatorNameDisplayName(), Description = ResourceStrings.SuspendFlowRegulatorNameDescription(), CategoryName = ResourceStrings.CategoryName_BasicLogic,
				DefaultString = string.Empty, RequiredValue = false
			};
			((PropertyDefinition)suspendActionsFlowRegulatorName).SwitchProperty = suspendActionsSuspendType;
			suspendActionsFlowRegulatorName.SwitchNumericCondition = SwitchNumericConditions.Equal;
			suspendActionsFlowRegulatorName.SetSwitchValue(2d);
			ElementReferenceProperty suspendActionsBatchLogicName = new("SuspendActionsBatchLogicName", typeof(QueueBlockElement))
			{
				DisplayName = ResourceStrings.SuspendBatchLogicNameDisplayName(), Description = ResourceStrings.SuspendBatchLogicNameDescription(), CategoryName = ResourceStrings.CategoryName_BasicLogic,
				DefaultString = string.Empty, RequiredValue = false
			};
			((PropertyDefinition)suspendActionsBatchLogicName).SwitchProperty = suspendActionsSuspendType;
			suspendActionsBatchLogicName.SwitchNumericCondition = SwitchNumericConditions.Equal;
			suspendActionsBatchLogicName.SetSwitchValue(3d);
			ExpressionProperty suspendActionsSkipSuspendCondition = new("SuspendActionsSkipSuspendCondition")
			{
				DisplayName = ResourceStrings.SuspendSkipSuspendConditionDisplayName(), Description = ResourceStrings.SuspendSkipSuspendConditionDescription(), CategoryName = ResourceStrings.CategoryName_AdvancedOptions, DefaultString = string.Empty, RequiredValue = false
			};
			// This order fixes the handle positions Execute uses: 0 SuspendType, 1 ProcessName, 2
			// TokenMatchCondition, 3 ObjectType, 4 Object, 5 FlowRegulatorName, 6 BatchLogicName,
			// 7 SkipSuspendCondition.
			suspendActions.Definitions.Add(suspendActionsSuspendType);
			suspendActions.Definitions.Add(suspendActionsProcessName);
			suspendActions.Definitions.Add(suspendActionsTokenMatchCondition);
			suspendActions.Definitions.Add(suspendActionsObjectType);
			suspendActions.Definitions.Add(suspendActionsObject);
			suspendActions.Definitions.Add(suspendActionsFlowRegulatorName);
			suspendActions.Definitions.Add(suspendActionsBatchLogicName);
			suspendActions.Definitions.Add(suspendActionsSkipSuspendCondition);
			// The top level gets the same fields except the skip condition, so Execute passes an
			// empty handle in that slot for the top-level call.
			GetRootPropertyGroup().Add(suspendTypePropertyDefinition);
			GetRootPropertyGroup().Add(processNamePropertyDefinition);
			GetRootPropertyGroup().Add(tokenMatchConditionPropertyInstance);
			GetRootPropertyGroup().Add(objectTypePropertyDefinition);
			GetRootPropertyGroup().Add(objectPropertyInstance);
			GetRootPropertyGroup().Add(flowRegulatorNamePropertyInstance);
			GetRootPropertyGroup().Add(batchLogicNamePropertyInstance);
			GetRootPropertyGroup().Add(suspendActions);
		}

		public override ObjectInstance CreateInstance(string name)
		{
			return new SuspendStepInstance(name, Context);
		}
	}
	/// <summary>
	/// Runtime side of Suspend: it caches the eight bound properties and applies one suspend action
	/// for the top level and one for each SuspendActions row.
	/// </summary>
	internal class SuspendStepInstance : Definitions.SeededDefinitionBase<SuspendStep>
	{
		/// <summary>
		/// Set by BindToPropertyInstances and null until it runs; the Object property is stored in
		/// objectProperty.
		/// </summary>
		private EnumGridProperty suspendType;

		private ElementPropertyInstance processName;

		private NumericExpression tokenMatchCondition;

		private EnumGridProperty objectType;

		private ElementPropertyInstance objectProperty;

		private ElementPropertyInstance flowRegulatorName;

		private ElementPropertyInstance batchLogicName;

		private Tables.RepeatGroup suspendActions;

		public SuspendStepInstance(string name, ServiceContainer typeForThis)
			: base(name, typeForThis)
		{
		}

		protected override void BindToPropertyInstances()
		{
			// Lookups use the names from the SuspendStep constructor; a found instance of another
			// type becomes null through the as cast. The base binding runs last.
			SetSuspendTypeInstance((object)propertyGroup.Find((PropertyInstance x) => x.Name == "SuspendType", FactoryFlag.Flag0) as EnumGridProperty);
			SetProcessNameInstance((object)propertyGroup.Find((PropertyInstance x) => x.Name == "ProcessName", FactoryFlag.Flag0) as ElementPropertyInstance);
			SetTokenMatchConditionInstance((object)propertyGroup.Find((PropertyInstance x) => x.Name == "TokenMatchCondition", FactoryFlag.Flag0) as NumericExpression);
			SetObjectTypeInstance((object)propertyGroup.Find((PropertyInstance x) => x.Name == "ObjectType", FactoryFlag.Flag0) as EnumGridProperty);
			SetObjectInstance((object)propertyGroup.Find((PropertyInstance x) => x.Name == "Object", FactoryFlag.Flag0) as ElementPropertyInstance);
			SetFlowRegulatorNameInstance((object)propertyGroup.Find((PropertyInstance x) => x.Name == "FlowRegulatorName", FactoryFlag.Flag0) as ElementPropertyInstance);
			SetBatchLogicNameInstance((object)propertyGroup.Find((PropertyInstance x) => x.Name == "BatchLogicName", FactoryFlag.Flag0) as ElementPropertyInstance);
			SetSuspendActionsInstance((object)propertyGroup.Find((PropertyInstance x) => x.Name == "SuspendActions", FactoryFlag.Flag0) as RepeatGroup);
			base.BindToPropertyInstances();
		}
		public EnumGridProperty GetSuspendTypeInstance()
		{
			return suspendType;
		}
		private void SetSuspendTypeInstance(EnumGridProperty value)
		{
			suspendType = value;
		}
		public ElementPropertyInstance GetProcessNameInstance()
		{
			return processName;
		}
		private void SetProcessNameInstance(ElementPropertyInstance value)
		{
			processName = value;
		}
		public NumericExpression GetTokenMatchConditionInstance()
		{
			return tokenMatchCondition;
		}
		private void SetTokenMatchConditionInstance(NumericExpression value)
		{
			tokenMatchCondition = value;
		}
		public EnumGridProperty GetObjectTypeInstance()
		{
			return objectType;
		}
		private void SetObjectTypeInstance(EnumGridProperty value)
		{
			objectType = value;
		}
		public ElementPropertyInstance GetObjectInstance()
		{
			return objectProperty;
		}
		private void SetObjectInstance(ElementPropertyInstance value)
		{
			objectProperty = value;
		}
		public ElementPropertyInstance GetFlowRegulatorNameInstance()
		{
			return flowRegulatorName;
		}
		private void SetFlowRegulatorNameInstance(ElementPropertyInstance value)
		{
			flowRegulatorName = value;
		}
		public ElementPropertyInstance GetBatchLogicNameInstance()
		{
			return batchLogicName;
		}
		private void SetBatchLogicNameInstance(ElementPropertyInstance value)
		{
			batchLogicName = value;
		}
		public Tables.RepeatGroup GetSuspendActionsInstance()
		{
			return suspendActions;
		}
		private void SetSuspendActionsInstance(Tables.RepeatGroup value)
		{
			suspendActions = value;
		}
		public override void DoVersionUpgrade(XmlReadContext context)
		{
			// For files with a version below 56, the raw SuspendType values
			// AssociatedObjectMovement and ParentObjectMovement are rewritten as SuspendType
			// Objects plus a matching ObjectType. For example, ParentObjectMovement becomes
			// Objects with ObjectType ParentObject.
			if (context.GetFileVersion() < 56)
			{
				try
				{
					// Matching ignores case, and only the top-level SuspendType and ObjectType
					// values are rewritten here.
					if (StringExtensions.IsSameIgnoreCase(GetSuspendTypeInstance().RawValue, "AssociatedObjectMovement"))
					{
						GetSuspendTypeInstance().RawValue = SuspendResumeType.Objects.ToString();
						GetObjectTypeInstance().RawValue = SuspendResumeObjectType.AssociatedObject.ToString();
					}
					else if (StringExtensions.IsSameIgnoreCase(GetSuspendTypeInstance().RawValue, "ParentObjectMovement"))
					{
						GetSuspendTypeInstance().RawValue = SuspendResumeType.Objects.ToString();
						GetObjectTypeInstance().RawValue = SuspendResumeObjectType.ParentObject.ToString();
					}
				}
				catch (Exception ex)
				{
					// Any exception is logged with its message and stack trace and is not
					// rethrown, so loading continues.
					Trace.TraceError("Exception doing version upgrade for suspend step. Message " + ex.Message + ", Stack trace: " + ex.StackTrace);
				}
			}
			// The base upgrade runs for every file version, after this step's own rewrite.
			base.DoVersionUpgrade(context);
		}
		/// <summary>
		/// Applies the top-level suspend action, then one action per SuspendActions row, then
		/// passes the token on.
		/// </summary>
		public override void Execute(Definitions.TokenRunSpace2 token)
		{
			// Top-level call: this level has no skip condition, so ElementHandle.Empty fills that
			// slot, and index -1 marks the call as outside any row.
			ExecuteSuspend(token, new ElementHandle<EnumGridProperty>(GetSuspendTypeInstance()), new ElementHandle<ElementPropertyInstance>(GetProcessNameInstance()), new ElementHandle<NumericExpression>(GetTokenMatchConditionInstance()), new ElementHandle<EnumGridProperty>(GetObjectTypeInstance()), new ElementHandle<ElementPropertyInstance>(GetObjectInstance()), new ElementHandle<ElementPropertyInstance>(GetFlowRegulatorNameInstance()), new ElementHandle<ElementPropertyInstance>(GetBatchLogicNameInstance()), ElementHandle<NumericExpression>.Empty, -1);
			// Rows run in order, each in its own scope; with zero rows only the top-level action
			// applies.
			int count = GetSuspendActionsInstance().GetRowCount(token, token.ParentRunSpace, null);
			for (int i = 0; i < count; i++)
			{
				using (ResolutionScope scope = GetSuspendActionsInstance().CreateRowScope(i, token, token.ParentRunSpace, null, StatisticsOption.Option0))
				{
					// Positions 0 to 7 follow the order in which the constructor adds the row
					// definitions.
					ExecuteSuspend(token, scope.CreateHandle<EnumGridProperty>(0), scope.CreateHandle<ElementPropertyInstance>(1), scope.CreateHandle<NumericExpression>(2), scope.CreateHandle<EnumGridProperty>(3), scope.CreateHandle<ElementPropertyInstance>(4), scope.CreateHandle<ElementPropertyInstance>(5), scope.CreateHandle<ElementPropertyInstance>(6), scope.CreateHandle<NumericExpression>(7), i);
				}
			}
			// Reached after every action, including ones that were skipped or found nothing to
			// suspend.
			PrimaryExit.Execute(token, false);
		}
		private void ExecuteSuspend(Definitions.TokenRunSpace2 token, ElementHandle<EnumGridProperty> suspendTypePropertyInstance, ElementHandle<ElementPropertyInstance> processNamePropertyInstance, ElementHandle<NumericExpression> tokenMatchConditionPropertyInstance, ElementHandle<EnumGridProperty> objectTypePropertyInstance, ElementHandle<ElementPropertyInstance> objectPropertyInstance, ElementHandle<ElementPropertyInstance> flowRegulatorNamePropertyInstance, ElementHandle<ElementPropertyInstance> batchLogicNamePropertyInstance, ElementHandle<NumericExpression> skipSuspendConditionPropertyInstance, int index)
		{
			// HasTarget is false for the empty top-level handle, so that call is never skipped. A
			// row skips when its value is above zero: 1 skips, while 0 or -1 carries on.
			if (skipSuspendConditionPropertyInstance.HasTarget() && skipSuspendConditionPropertyInstance.Resolve(token, token.ParentRunSpace, index) > 0.0)
			{
				return;
			}
			// The enum is resolved for this row index; any value without a case below returns with
			// no action.
			SuspendResumeType suspendResumeType = (SuspendResumeType)(object)suspendTypePropertyInstance.ResolveEnum(token, token.ParentRunSpace, index);
			switch (suspendResumeType)
			{
			default:
				return;
			case SuspendResumeType.Process:
			{
				// Process case: if the process does not resolve, nothing happens and no error is
				// reported.
				StepSequence process = ElementResolver.ResolveSpecificElementByProperty<StepSequence, ElementPropertyInstance>(token, processNamePropertyInstance, index, false, false);
				if (process == null)
				{
					break;
				}
				// When the token match condition's flag is false, BeginSuspend suspends the whole
				// process; otherwise only matching tokens are held. The trace shows the current
				// count plus one, so a process already at 2 is logged as 3 before BeginSuspend
				// runs.
				if (!tokenMatchConditionPropertyInstance.ResolveFlag(token, token.ParentRunSpace, index))
				{
					if (token.TraceFlag)
					{
						string message = string.Format(ResourceStrings.TraceSuspendStepSuspendingProcess(), process.HierarchicalName, (process.GetSuspendCount() + 1).ToString());
						token.traceMethod(token, ScopeKind.Scope0, message);
					}
					process.BeginSuspend();
					break;
				}
				int suspendedCount = 0;
				// The using block disposes the enumerator once the walk over the process's tokens
				// ends.
				using (StepSequence.TokenEnumerator tokens = process.GetTokenEnumerator())
				{
					while (tokens.MoveNext())
					{
						TokenRunSpace2 current = tokens.Current;
						// The condition is evaluated once per token with that token passed as the
						// run space, and a result above zero counts as a match. Example: three
						// tokens scoring 1, 0 and 2 give two incremented wait counts and
						// suspendedCount of 2.
						if (tokenMatchConditionPropertyInstance.Resolve(token, token.ParentRunSpace, (ElementRunSpace)current, index) > 0.0)
						{
							if (token.TraceFlag)
							{
								string tokenMessage = string.Format(ResourceStrings.TraceSuspendStepSuspendingTokenInProcess(), current.HierarchicalName, process.HierarchicalName, (current.GetWaitCount() + 1).ToString());
								token.traceMethod(token, ScopeKind.Scope0, tokenMessage);
							}
							// Only matching tokens have their wait count raised; the process
							// itself is not suspended on this path.
							current.IncrementWaitCount();
							suspendedCount++;
						}
					}
				}
				// The summary is traced even when no token matched, in which case it reports 0.
				if (token.TraceFlag)
				{
					string countMessage = string.Format(ResourceStrings.TraceSuspendStepSuspendedTokenInProcessCount(), suspendedCount.ToString(), process.HierarchicalName);
					token.traceMethod(token, ScopeKind.Scope0, countMessage);
				}
				break;
			}
			case SuspendResumeType.Objects:
			{
				// Objects case: the target is resolved from the ObjectType and Object handles
				// together. A null target does nothing.
				ObjectRunSpace target = ElementResolver.ResolveElementByProperty<ObjectRunSpace, ElementPropertyInstance>(token, objectTypePropertyInstance, objectPropertyInstance, index, false, false);
				if (target != null)
				{
					// Only a target with movement characteristics is suspended. Any other target
					// gets a property error reported against the ObjectType property, and the step
					// still continues to its exit.
					if (target.HasMovementCharacteristics)
					{
						if (token.TraceFlag)
						{
							string objectMessage = string.Format(ResourceStrings.TraceSuspendStepSuspendingObjectMovement(), target.HierarchicalName, (target.CurrentNumberMovementSuspensions + 1).ToString());
							token.traceMethod(token, ScopeKind.Scope0, objectMessage);
						}
						target.SuspendMovement();
					}
					else
					{
						ErrorReporter.ReportPropertyError(token, objectTypePropertyInstance.GetTarget(), string.Format(ResourceStrings.ErrorSuspendResumeStepObjectDoesNotHaveMovementCharacteristics(), target.HierarchicalName));
					}
				}
				break;
			}
			case SuspendResumeType.FlowRegulators:
			{
				// Flow regulator case: an unresolved regulator is skipped. Otherwise
				// BeginFlowSuspension is called, and the trace shows SuspensionCount() plus one,
				// read before the call.
				RegulatorNode regulator = ElementResolver.ResolveSpecificElementByProperty<RegulatorNode, ElementPropertyInstance>(token, flowRegulatorNamePropertyInstance, index, false, false);
				if (regulator != null)
				{
					if (token.TraceFlag)
					{
						string regulatorMessage = string.Format(ResourceStrings.TraceSuspendStepSuspendingRegulatorFlow(), regulator.HierarchicalName, (regulator.SuspensionCount() + 1).ToString());
						token.traceMethod(token, ScopeKind.Scope0, regulatorMessage);
					}
					regulator.BeginFlowSuspension();
				}
				break;
			}
			case SuspendResumeType.Batches:
			{
				// Batch case: an unresolved batch logic element is skipped. Otherwise
				// BeginQueueHold is called, and the traced number is GetActiveCount() plus one,
				// read before the hold starts.
				QueueBlockRunSpace batchLogic = ElementResolver.ResolveSpecificElementByProperty<QueueBlockRunSpace, ElementPropertyInstance>(token, batchLogicNamePropertyInstance, index, false, false);
				if (batchLogic != null)
				{
					if (token.TraceFlag)
					{
						string batchMessage = string.Format(ResourceStrings.TraceSuspendStepSuspendingBatchLogic(), batchLogic.HierarchicalName, (batchLogic.GetActiveCount() + 1).ToString());
						token.traceMethod(token, ScopeKind.Scope0, batchMessage);
					}
					batchLogic.BeginQueueHold();
				}
				break;
			}
			}
		}
	}
}
