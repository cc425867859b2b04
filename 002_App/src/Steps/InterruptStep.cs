/*
 * Defines a step that picks running process activity to interrupt. For each pick it spawns a new
 * token, and the arriving token moves on through the primary exit. The definition class builds the
 * property schema once and creates instances. Each instance binds those properties by name in
 * BindToPropertyInstances and reads them in Execute. Execute rents a ProcessInterruption from the
 * run context's pool and feeds it the single ProcessName plus every row of ProcessNames. It lets
 * the interruption select, schedules each spawned token through a calendar event, and returns the
 * interruption to the pool. The loading helpers map names used by older saved files onto the
 * current properties.
 */
using System;
using AddInLoading;
using AllocationModel;
using Bindings;
using Calendars;
using ComponentExtensions;
using Constraints;
using Definitions;
using Descriptors;
using Expressions2;
using Localization;
using LogExpressions;
using ModelElements;
using Properties;
using Properties2;
using PropertyGrid;
using ReplicationRunner;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using Storage;
using Tables;
using Xml;
using ElementRunSpace = LogExpressions.ElementRunSpace;

namespace Steps
{
	/// <summary>
	/// Builds the Interrupt step's property schema. Every property name given here is the key that
	/// InterruptStepInstance.BindToPropertyInstances looks up, so renaming one here leaves the
	/// matching instance field null.
	/// </summary>
	[StepCategory("Regular")]
	internal class InterruptStepDefinition : SingletonStepDefinition<InterruptStepDefinition>
	{
		/// <summary>
		/// The tuple passed to the base describes an extra exit named Interrupted, with its
		/// localized description and display name. The connector returned by ExitConnector is then
		/// renamed Original, so the step carries both exits.
		/// </summary>
		public InterruptStepDefinition(ServiceContainer services)
			: base("Interrupt", services, ("Interrupted", ResourceStrings.InterruptInterruptedExitDescription(), ResourceStrings.InterruptInterruptedExitDisplayName()))
		{
			this.SetDescription(ResourceStrings.StepDescriptionInterrupt());

			ExcludedProperty originalExit = ExitConnector();
			originalExit.Name = "Original";
			originalExit.Description = ResourceStrings.InterruptOriginalExitDescription();
			originalExit.DisplayName = ResourceStrings.InterruptOriginalExitDisplayName();

			ElementReferenceProperty processName = new ElementReferenceProperty("ProcessName", typeof(ProcessElement));
			processName.Description = ResourceStrings.InterruptProcessNameDescription();
			processName.DisplayName = ResourceStrings.InterruptProcessNameDisplayName();
			processName.CategoryName = ResourceStrings.CategoryName_BasicLogic;
			processName.DefaultString = string.Empty;
			processName.RequiredValue = false;
			((PropertyDefinition)processName).ValueListFilterType = default(PropertyValueListFilterType);
			// This reference accepts neither process input arguments nor return values.
			processName.allowProcessInputArguments = false;
			processName.allowProcessReturnValues = false;

			SelectionRuleProperty selectionRule = new SelectionRuleProperty("SelectionRule");
			selectionRule.Description = ResourceStrings.InterruptSelectionRuleDescription();
			selectionRule.DisplayName = ResourceStrings.InterruptSelectionRuleDisplayName();
			selectionRule.DefaultString = "Any";
			selectionRule.NullString = "Any";
			selectionRule.CategoryName = ResourceStrings.CategoryName_BasicLogic;

			EnumProperty interruptedProcessAction = new EnumProperty("InterruptedProcessAction", typeof(InterruptedProcessAction));
			interruptedProcessAction.Description = ResourceStrings.InterruptInterruptedProcessActionDescription();
			interruptedProcessAction.DisplayName = ResourceStrings.InterruptInterruptedProcessActionDisplayName();
			// The default is the enum's zero value written out by name at run time, so the stored
			// default always names an existing member.
			interruptedProcessAction.DefaultString = default(InterruptedProcessAction).ToString();
			interruptedProcessAction.CategoryName = ResourceStrings.CategoryName_BasicLogic;

			// ProcessNames is a repeating group with a single column. Execute and the loading code
			// both read that column as index 0 of a row, so no column may be added before it.
			RepeatingPropertyDefinition processNames = new RepeatingPropertyDefinition("ProcessNames", this);
			processNames.Description = ResourceStrings.InterruptProcessNamesDescription();
			processNames.DisplayName = ResourceStrings.InterruptProcessNamesDisplayName();
			processNames.CategoryName = ResourceStrings.CategoryName_AdvancedOptions;
			processNames.RequiredValue = false;

			ElementReferenceProperty processNamesProcessName = new ElementReferenceProperty("ProcessNamesProcessName", typeof(ProcessElement));
			processNamesProcessName.Description = ResourceStrings.InterruptProcessNameDescription();
			processNamesProcessName.DisplayName = ResourceStrings.InterruptProcessNameDisplayName();
			processNamesProcessName.CategoryName = ResourceStrings.CategoryName_BasicLogic;
			processNamesProcessName.DefaultString = string.Empty;
			processNamesProcessName.RequiredValue = false;
			((PropertyDefinition)processNamesProcessName).ValueListFilterType = default(PropertyValueListFilterType);
			processNamesProcessName.allowProcessInputArguments = false;
			processNamesProcessName.allowProcessReturnValues = false;
			processNames.Definitions.Add((PropertyDefinition)processNamesProcessName);

			ExpressionProperty limit = new ExpressionProperty("Limit");
			limit.DisplayName = ResourceStrings.InterruptLimitDisplayName();
			limit.Description = ResourceStrings.InterruptLimitDescription();
			// Limit defaults to 1. Execute floors the value, clamps it to the int range, and
			// treats an unset Limit as int.MaxValue.
			limit.DefaultString = "1";
			limit.CategoryName = ResourceStrings.CategoryName_AdvancedOptions;
			limit.RequiredValue = false;

			// Both save targets reference numeric states and are marked assignable, because
			// Execute writes into them through SetProperty.
			StateReferenceProperty saveNumberInterrupted = new StateReferenceProperty("SaveNumberInterrupted");
			saveNumberInterrupted.SetReferenceType(StateReferenceType.Numeric);
			saveNumberInterrupted.Description = ResourceStrings.InterruptSaveNumberInterruptedDescription();
			saveNumberInterrupted.DisplayName = ResourceStrings.InterruptSaveNumberInterruptedDisplayName();
			saveNumberInterrupted.DefaultString = string.Empty;
			saveNumberInterrupted.CategoryName = ResourceStrings.CategoryName_AdvancedOptions;
			saveNumberInterrupted.RequiredValue = false;
			saveNumberInterrupted.SetIsAssignable(true);

			StateReferenceProperty saveRemainingTime = new StateReferenceProperty("SaveRemainingTime");
			saveRemainingTime.SetReferenceType(StateReferenceType.Numeric);
			saveRemainingTime.Description = ResourceStrings.InterruptSaveRemainingTimeDescription();
			saveRemainingTime.DisplayName = ResourceStrings.InterruptSaveRemainingTimeDisplayName();
			saveRemainingTime.DefaultString = string.Empty;
			saveRemainingTime.CategoryName = ResourceStrings.CategoryName_AdvancedOptions;
			saveRemainingTime.RequiredValue = false;
			saveRemainingTime.SetIsAssignable(true);

			// These seven properties make up the root group. ProcessNamesProcessName is reachable
			// only as the column inside ProcessNames.
			GetRootPropertyGroup().Add((PropertyDefinition)processName);
			GetRootPropertyGroup().Add((PropertyDefinition)selectionRule);
			GetRootPropertyGroup().Add((PropertyDefinition)interruptedProcessAction);
			GetRootPropertyGroup().Add((PropertyDefinition)processNames);
			GetRootPropertyGroup().Add((PropertyDefinition)limit);
			GetRootPropertyGroup().Add((PropertyDefinition)saveNumberInterrupted);
			GetRootPropertyGroup().Add((PropertyDefinition)saveRemainingTime);
		}

		/// <summary>
		/// Each call yields a new instance that receives this definition's Context as its service
		/// container.
		/// </summary>
		public override ObjectInstance CreateInstance(string instanceName)
		{
			return new InterruptStepInstance(instanceName, Context);
		}
	}

	/// <summary>
	/// Runtime side of the Interrupt step. Each field holds a property instance found by name at
	/// bind time. A field stays null when the lookup finds nothing or finds a different type,
	/// because every result is cast with as.
	/// </summary>
	internal class InterruptStepInstance : SeededDefinitionBase<InterruptStepDefinition>
	{
		private ElementPropertyInstance processName;
		private SequenceRule selectionRule;
		private EnumGridProperty interruptedProcessAction;
		private RepeatGroup processNames;
		private NumericExpression limitExpression;
		private ConnectionArgument saveNumberInterrupted;
		private ConnectionArgument saveRemainingTime;

		public InterruptStepInstance(string instanceName, ServiceContainer services) : base(instanceName, services)
		{
		}

		protected override void BindToPropertyInstances()
		{
			this.processName = (object)propertyGroup.Find(p => p.Name == "ProcessName", FactoryFlag.Flag0) as ElementPropertyInstance;
			this.selectionRule = (object)propertyGroup.Find(p => p.Name == "SelectionRule", FactoryFlag.Flag0) as SequenceRule;
			this.interruptedProcessAction = (object)propertyGroup.Find(p => p.Name == "InterruptedProcessAction", FactoryFlag.Flag0) as EnumGridProperty;
			this.processNames = (object)propertyGroup.Find(p => p.Name == "ProcessNames", FactoryFlag.Flag0) as RepeatGroup;
			this.limitExpression = (object)propertyGroup.Find(p => p.Name == "Limit", FactoryFlag.Flag0) as NumericExpression;
			this.saveNumberInterrupted = (object)propertyGroup.Find(p => p.Name == "SaveNumberInterrupted", FactoryFlag.Flag0) as ConnectionArgument;
			this.saveRemainingTime = (object)propertyGroup.Find(p => p.Name == "SaveRemainingTime", FactoryFlag.Flag0) as ConnectionArgument;

			// Always call this base method after the property bindings.
			base.BindToPropertyInstances();
		}

		public ElementPropertyInstance GetProcessName()
		{
			return processName;
		}

		public SequenceRule GetSelectionRule()
		{
			return selectionRule;
		}

		public EnumGridProperty GetInterruptedProcessAction()
		{
			return interruptedProcessAction;
		}

		public RepeatGroup GetProcessNames()
		{
			return processNames;
		}

		public NumericExpression GetLimit()
		{
			return limitExpression;
		}

		public ConnectionArgument GetSaveNumberInterrupted()
		{
			return saveNumberInterrupted;
		}

		public ConnectionArgument GetSaveRemainingTime()
		{
			return saveRemainingTime;
		}

		/// <summary>
		/// For files older than version 10, the state referenced by SaveRemainingTime gets its unit
		/// type set to time. Any exception is only traced, so loading continues, and the base
		/// upgrade runs afterwards in every case.
		/// </summary>
		public override void DoVersionUpgrade(XmlReadContext context)
		{
			if (context.GetFileVersion() < 10)
			{
				try
				{
					StateVariableDefinition userState = saveRemainingTime.GetStateVariable();
					if (userState != null)
					{
						userState.SetUnitType(UnitType.Time);
					}
				}
				catch (Exception e)
				{
					System.Diagnostics.Trace.TraceError("Exception doing version upgrade for interrupt step. Message " + e.Message + ", Stack trace: " + e.StackTrace);
				}
			}

			base.DoVersionUpgrade(context);
		}

		public override PropertyInstance GetPropertyForLoad(string propertyName, XmlReadContext context)
		{
			// Files before version 102 stored the repeating group under the name
			// RepeatingProcessNames, which is routed to ProcessNames.
			if (context.GetFileVersion() < 102 && StringExtensions.IsSameIgnoreCaseAlt(propertyName, "RepeatingProcessNames"))
				return this.GetProcessNames();
			// Before version 123 each list entry was read as RepeatingProcessName. It is routed to
			// column 0 of the last row present at that moment, which is the row most recently
			// added while reading.
			if (context.GetFileVersion() < 123 && StringExtensions.IsSameIgnoreCaseAlt(propertyName, "RepeatingProcessName"))
			{
				int lastRepeatItemIdx = this.GetProcessNames().Rows.Count - 1;
				return this.GetProcessNames().Rows[lastRepeatItemIdx][0];
			}
			return base.GetPropertyForLoad(propertyName, context);
		}

		public override void Execute(TokenRunSpace2 context)
		{
			// The selector built from SelectionRule and the action read from
			// InterruptedProcessAction are both handed to the pool when the interruption is
			// rented.
			ContextSelector requestSelector = ContextSelector.Create( ( ExecutionContext )context, this.GetSelectionRule() );
			InterruptedProcessAction action = ( InterruptedProcessAction )this.GetInterruptedProcessAction().GetEnumValue( ( ExecutionContext )context, context.ParentRunSpace );
			int limit;
			// Worked values: an expression result of 2.7 floors to 2, and -0.5 floors to -1. A
			// result of 5e10 clamps to int.MaxValue, and an unset Limit also gives int.MaxValue.
			if( this.GetLimit().HasValueFor( ( ExecutionContext )context, context.ParentRunSpace ) == 1 )
			{
				double requestedLimit = Math.Floor( ( double )this.limitExpression.Evaluate( context, context.ParentRunSpace ) );
				if( requestedLimit > int.MaxValue )
					limit = int.MaxValue;
				else if( requestedLimit < int.MinValue )
					limit = int.MinValue;
				else
					limit = ( int )requestedLimit;
			}
			else
				limit = int.MaxValue;

			ProcessInterruptionPool pool = ( ( ElementRunSpace )context ).GetRunContext().GetProcessInterruptionPool();
			// The rented interruption is pooled state. It is returned with pool.Return only after
			// the last read of its pending list further down.
			ProcessInterruption interruption = pool.Rent( context, requestSelector, limit, action );

			// Collection and selection are skipped entirely when GetMaxCount is zero or negative.
			if( interruption.GetMaxCount() > 0 )
			{
				// The single ProcessName is collected with index -1. Rows of ProcessNames pass
				// their own row index: 0, 1 and so on.
				interruption.CollectEntries( new ElementHandle<ElementPropertyInstance>( this.GetProcessName() ), -1 );
				// The row count is evaluated once, before the loop starts.
				int numProcessesInList = this.GetProcessNames().GetRowCount( ( ExecutionContext )context, context.ParentRunSpace, ( ElementRunSpace )null );
				for( int listIdx = 0; listIdx < numProcessesInList; ++listIdx )
				{
					// Each row scope is disposed before the next row opens, so the column-0 handle
					// is used only inside its own scope.
					using( ResolutionScope row = this.GetProcessNames().CreateRowScope( listIdx, ( ExecutionContext )context, context.ParentRunSpace, ( ElementRunSpace )null, StatisticsOption.Option0 ) )
					{
						interruption.CollectEntries( row.CreateHandle<ElementPropertyInstance>( 0 ), listIdx );
					}
				}
				// Selection runs once, after the single reference and every list row have been
				// collected.
				interruption.SelectInterruptions();
			}

			// Each pending entry yields one spawned token. With three pending entries, three
			// tokens are spawned, and the arriving token still continues below.
			foreach( PendingInterruption runValues in interruption.GetPendingInterruptions() )
			{
				if( context.TraceFlag )
				{
					context.traceMethod( context, ScopeKind.Scope0,
						string.Format( ResourceStrings.InterruptStepInterruptedProcessDelay(),
							runValues.GetProcessRunSpace().GetOwner().HierarchicalName,
							runValues.GetProcessRunSpace().Name,
							runValues.GetProcessRunSpace().ParentOverride != null ? runValues.GetProcessRunSpace().ParentOverride.HierarchicalName : "<nothing>",
							( ( ElementRunSpace )context ).GetRunContext().ScaleToDisplayUnits( runValues.GetDelay(), UnitType.Time ).ToString(),
							( ( ElementRunSpace )context ).GetRunContext().GetDisplayUnitName( UnitType.Time ) ) );
				}

				// The spawned token's parent override comes from the interrupted process's run
				// space. The arriving token's parent override, pending transfer, allocation and
				// table row references are passed through unchanged.
				TokenRunSpace2 interruptToken = context.GetOwner().SpawnToken( context, ( ModelStep )this, runValues.GetProcessRunSpace().ParentOverride, context.ParentOverride, context.GetPendingTransfer(), context.Allocation, context.tableRowReferences );

				// The remaining delay is saved on the spawned token, not on the arriving one, so
				// each spawned token carries the time left for its own interrupted process.
				SetProperty( interruptToken, this.GetSaveRemainingTime(), runValues.GetDelay(), ElementResolver.StateValueDataType.DateTime, ResourceStrings.InterruptStepSavingRemainingTime() );
				// The pending entry's HandleInterrupt is subscribed to the spawned token's
				// completion.
				interruptToken.SubscribeCompleted( new EventHandler<RunSpaceEventArgs>( runValues.HandleInterrupt ) );

				// A pooled calendar event is set up with AlternateExit's resume handler as its
				// callback and the spawned token as its payload. It is registered with the token
				// and queued as ready, so the token is started from the event queue rather than
				// run inline here.
				CalendarEvent calendarEvent = ( ( ElementRunSpace )context ).GetRunContext().GetEventPool().Rent();
				calendarEvent.SetCallback( AlternateExit.CreateResumeHandler() );
				calendarEvent.SetPayload( interruptToken );
				interruptToken.AddEvent( calendarEvent );
				context.GetModelContext().EnqueueReady( calendarEvent );
			}

			if( context.TraceFlag )
				context.traceMethod( context, ScopeKind.Scope0, string.Format( ResourceStrings.InterruptStepTotalProcessDelaysInterrupted(), interruption.GetPendingInterruptions().Count.ToString() ) );
			// The count is saved on the arriving token and read while the interruption is still
			// rented, just before it goes back to the pool.
			SetProperty( context, this.GetSaveNumberInterrupted(), interruption.GetPendingInterruptions().Count, ElementResolver.StateValueDataType.UnitlessNumber, ResourceStrings.InterruptStepSavingNumberInterrupted() );
			pool.Return( interruption );

			// The arriving token leaves through the primary exit whether or not anything was
			// interrupted.
			PrimaryExit.Execute( context, false );
		}

		/// <summary>
		/// Resolves userState as a state of expectedType and assigns value only when the resolution
		/// status is 0. With any other status the state is left untouched and nothing is traced.
		/// </summary>
		private void SetProperty( TokenRunSpace2 context, ConnectionArgument userState, double value, ElementResolver.StateValueDataType expectedType, string message )
		{
			VariableBinding state = ElementResolver.ResolveStateOfType( ( ExecutionContext )context, userState, expectedType );
			if( ( int )state.GetStatus() == 0 )
			{
				if( context.TraceFlag )
					context.traceMethod( context, ScopeKind.Scope0, message );
				StateAssignmentHelper.AssignStateVariable( context, new ElementHandle<ConnectionArgument>( userState ), state, ( ExpressionValue )value );
			}
		}
	}
}
