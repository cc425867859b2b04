/*
 * Defines a changeover element that works out the setup time when an entity is processed on a
 * resource, and keeps setup counts and statistics during a run. The definition class lays out the
 * editable properties. Their order must match the positions the instance binds them from and the
 * row columns read back by index at run time. Each instance gives every owning object a run space.
 * On the first request for a resource, that run space builds and caches a list of changeover
 * tables from the setup-transition rows. It then sums the tables' times, or takes the largest, and
 * scales the result by the efficiency multiplier. Start and finish calls keep an active setup
 * count and a time accumulator, which are reset at run and replication starts.
 */
using System;
using System.Collections.Generic;
using AllocationModel;
using App.Experiments;
using Bindings;
using Calendars;
using Constraints;
using Definitions;
using Descriptors;
using Expressions2;
using Localization;
using LogExpressions;
using ModelElements;
using Properties;
using Properties2;
using Recording;
using Schedules;
using Dorvetec;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using Storage;
using Tables;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using ExecutionContext = Calendars.ExecutionContext;
using ElementDefinition = Hosting.ElementDefinition;
using ErrorReporter = Properties.ErrorReporter;

namespace App.Inventory
{
	#region Element Definition

	/// <summary>
	/// Changeover element definition for specifying changeover times during processing.
	/// </summary>
	internal class ChangeoverElement : ElementDefinition
	{
		#region ElementDefinition members

		/// <summary>
		/// Defines a constructor for this element definition type.
		/// </summary>
		public ChangeoverElement(ServiceContainer services) : base("ChangeoverLogic", services)
		{
			this.SetDescription(ResourceStrings.ElementDescriptionChangeoverLogic);

			// Each row of this repeating property is one setup-transition rule. The sub-properties
			// added below become its columns, and GetChangeovers reads them back by position 0 to
			// 11.
			var setupTransitions = new RepeatingPropertyDefinition("SetupTransitions", this)
			{
				DisplayName = ResourceStrings.ChangeoverLogicSetupTransitionsDisplayName,
				Description = ResourceStrings.ChangeoverLogicSetupTransitionsDescription,
				CategoryName = ResourceStrings.CategoryName_BasicLogic,
				RequiredValue = false
			};

			var transitionGroup = new PropertyGroup
			{
				Name = ResourceStrings.CategoryName_SetupTransition,
				Description = ResourceStrings.CategoryName_SetupTransition,
				InitiallyExpanded = true
			};
			setupTransitions.Definitions.AddGroup(transitionGroup);

			var operationAttribute = new ExpressionProperty("OperationAttribute")
			{
				DisplayName = ResourceStrings.ChangeoverLogicSetupTransitionsOperationAttributeDisplayName,
				Description = ResourceStrings.ChangeoverLogicSetupTransitionsOperationAttributeDescription,
				CategoryName = transitionGroup.Name,
				DefaultString = string.Empty,
				RequiredValue = false
			};

			// With the default True, a new row starts in matrix mode, so only the matrix name is
			// shown until this is switched off.
			var useChangeoverMatrix = new BooleanPropertyDefinition("UseChangeoverMatrix")
			{
				DisplayName = ResourceStrings.ChangeoverLogicSetupTransitionsUseChangeoverMatrixDisplayName,
				Description = ResourceStrings.ChangeoverLogicSetupTransitionsUseChangeoverMatrixDescription,
				CategoryName = transitionGroup.Name,
				DefaultString = "True"
			};

			var changeoverMatrixName = new ChangeoverMatrixPropertyDefinition("ChangeoverMatrixName")
			{
				DisplayName = ResourceStrings.ChangeoverLogicSetupTransitionsChangeoverMatrixNameDisplayName,
				Description = ResourceStrings.ChangeoverLogicSetupTransitionsChangeoverMatrixNameDescription,
				CategoryName = transitionGroup.Name,
				DefaultString = string.Empty,
				RequiredValue = false,
				SwitchProperty = useChangeoverMatrix,
				SwitchNumericCondition = SwitchNumericConditions.Equal
			};
			// Switch value 1 shows the matrix name only while the boolean is true. The from, to
			// and setup-time columns use 0, so a row shows either matrix mode or explicit
			// transitions, never both.
			changeoverMatrixName.SetSwitchValue(1d);

			var fromValueType = new EnumProperty("FromValueType", typeof(ChangeoverFromValueType))
			{
				DisplayName = ResourceStrings.ChangeoverLogicSetupTransitionsFromValueTypeDisplayName,
				Description = ResourceStrings.ChangeoverLogicSetupTransitionsFromValueTypeDescription,
				CategoryName = transitionGroup.Name,
				DefaultString = default(ChangeoverFromValueType).ToString(),
				SwitchProperty = useChangeoverMatrix,
				SwitchNumericCondition = SwitchNumericConditions.Equal
			};
			fromValueType.SetSwitchValue(0d);

			var fromValue = new ExpressionProperty("FromValue")
			{
				DisplayName = ResourceStrings.ChangeoverLogicSetupTransitionsFromValueDisplayName,
				Description = ResourceStrings.ChangeoverLogicSetupTransitionsFromValueDescription,
				CategoryName = transitionGroup.Name,
				ParentProperty = fromValueType,
				DefaultString = string.Empty,
				RequiredValue = false,
				SwitchProperty = fromValueType,
				SwitchNumericCondition = SwitchNumericConditions.Equal
			};
			// The single value column is shown when the from-value type has numeric value 1, and
			// the two range columns below are shown at value 2. GetChangeovers reads the value
			// only for StateValue and the bounds only for Range.
			fromValue.SetSwitchValue(1d);

			var fromRangeStart = new ExpressionProperty("FromRangeStart")
			{
				DisplayName = ResourceStrings.ChangeoverLogicSetupTransitionsFromRangeStartDisplayName,
				Description = ResourceStrings.ChangeoverLogicSetupTransitionsFromRangeStartDescription,
				CategoryName = transitionGroup.Name,
				ParentProperty = fromValueType,
				DefaultString = "0.0",
				SwitchProperty = fromValueType,
				SwitchNumericCondition = SwitchNumericConditions.Equal
			};
			fromRangeStart.SetSwitchValue(2d);

			var fromRangeEnd = new ExpressionProperty("FromRangeEnd")
			{
				DisplayName = ResourceStrings.ChangeoverLogicSetupTransitionsFromRangeEndDisplayName,
				Description = ResourceStrings.ChangeoverLogicSetupTransitionsFromRangeEndDescription,
				CategoryName = transitionGroup.Name,
				ParentProperty = fromValueType,
				DefaultString = "0.0",
				SwitchProperty = fromValueType,
				SwitchNumericCondition = SwitchNumericConditions.Equal
			};
			fromRangeEnd.SetSwitchValue(2d);

			var toValueType = new EnumProperty("ToValueType", typeof(ChangeoverToValueType))
			{
				DisplayName = ResourceStrings.ChangeoverLogicSetupTransitionsToValueTypeDisplayName,
				Description = ResourceStrings.ChangeoverLogicSetupTransitionsToValueTypeDescription,
				CategoryName = transitionGroup.Name,
				DefaultString = default(ChangeoverToValueType).ToString(),
				SwitchProperty = useChangeoverMatrix,
				SwitchNumericCondition = SwitchNumericConditions.Equal
			};
			// The to-value type switches the same way as the from-value type: it is shown only
			// when the matrix is not used.
			toValueType.SetSwitchValue(0d);

			var toValue = new ExpressionProperty("ToValue")
			{
				DisplayName = ResourceStrings.ChangeoverLogicSetupTransitionsToValueDisplayName,
				Description = ResourceStrings.ChangeoverLogicSetupTransitionsToValueDescription,
				CategoryName = transitionGroup.Name,
				ParentProperty = toValueType,
				DefaultString = string.Empty,
				RequiredValue = false,
				SwitchProperty = toValueType,
				SwitchNumericCondition = SwitchNumericConditions.Equal
			};
			toValue.SetSwitchValue(1d);

			var toRangeStart = new ExpressionProperty("ToRangeStart")
			{
				DisplayName = ResourceStrings.ChangeoverLogicSetupTransitionsToRangeStartDisplayName,
				Description = ResourceStrings.ChangeoverLogicSetupTransitionsToRangeStartDescription,
				CategoryName = transitionGroup.Name,
				ParentProperty = toValueType,
				DefaultString = "0.0",
				SwitchProperty = toValueType,
				SwitchNumericCondition = SwitchNumericConditions.Equal
			};
			toRangeStart.SetSwitchValue(2d);

			var toRangeEnd = new ExpressionProperty("ToRangeEnd")
			{
				DisplayName = ResourceStrings.ChangeoverLogicSetupTransitionsToRangeEndDisplayName,
				Description = ResourceStrings.ChangeoverLogicSetupTransitionsToRangeEndDescription,
				CategoryName = transitionGroup.Name,
				ParentProperty = toValueType,
				DefaultString = "0.0",
				SwitchProperty = toValueType,
				SwitchNumericCondition = SwitchNumericConditions.Equal
			};
			toRangeEnd.SetSwitchValue(2d);

			var setupTime = new ExpressionProperty("SetupTime")
			{
				DisplayName = ResourceStrings.ChangeoverLogicSetupTransitionsSetupTimeDisplayName,
				Description = ResourceStrings.ChangeoverLogicSetupTransitionsSetupTimeDescription,
				CategoryName = transitionGroup.Name,
				DefaultString = "0.0"
			};
			// Marks the setup time as a time quantity. Its switch is set after construction but
			// has the same effect as the others: it is shown only when the matrix is off.
			setupTime.SetUnitType(NumericProperty.NumericPropertyUnitType.Time);
			setupTime.SwitchProperty = useChangeoverMatrix;
			setupTime.SwitchNumericCondition = SwitchNumericConditions.Equal;
			setupTime.SetSwitchValue(0d);

			// This add order fixes the column indices 0 to 11 that GetChangeovers uses. Inserting
			// or reordering a column shifts every index read there.
			setupTransitions.Definitions.Add(operationAttribute);
			setupTransitions.Definitions.Add(useChangeoverMatrix);
			setupTransitions.Definitions.Add(changeoverMatrixName);
			setupTransitions.Definitions.Add(fromValueType);
			setupTransitions.Definitions.Add(fromValue);
			setupTransitions.Definitions.Add(fromRangeStart);
			setupTransitions.Definitions.Add(fromRangeEnd);
			setupTransitions.Definitions.Add(toValueType);
			setupTransitions.Definitions.Add(toValue);
			setupTransitions.Definitions.Add(toRangeStart);
			setupTransitions.Definitions.Add(toRangeEnd);
			setupTransitions.Definitions.Add(setupTime);

			var setupEfficiencyMultiplier = new ExpressionProperty("SetupEfficiencyMultiplier")
			{
				DisplayName = ResourceStrings.ChangeoverLogicSetupEfficiencyMultiplierDisplayName,
				Description = ResourceStrings.ChangeoverLogicSetupEfficiencyMultiplierDescription,
				CategoryName = ResourceStrings.CategoryName_BasicLogic,
				DefaultString = "1.0"
			};

			// Evaluated on each calculation. Any value above zero makes the total the largest
			// single setup time instead of the sum.
			var assumeConcurrentSetups = new ExpressionProperty("AssumeConcurrentSetupsCondition")
			{
				DisplayName = ResourceStrings.ChangeoverLogicAssumeConcurrentSetupsConditionDisplayName,
				Description = ResourceStrings.ChangeoverLogicAssumeConcurrentSetupsConditionDescription,
				CategoryName = ResourceStrings.CategoryName_BasicLogic,
				DefaultString = string.Empty,
				RequiredValue = false
			};

			// These three must stay in this order, because
			// ChangeoverElementInstance.BindPropertyInstanceReferences takes them from consecutive
			// positions.
			GetRootPropertyGroup().Add(setupTransitions);
			GetRootPropertyGroup().Add(setupEfficiencyMultiplier);
			GetRootPropertyGroup().Add(assumeConcurrentSetups);
		}

		/// <summary>
		/// This function is used to create an instance of the element type defined by this element definition.
		/// </summary>
		/// <param name="name">Name of the changeover to be added.</param>
		/// <returns>The new instance.</returns>
		public override ObjectInstance CreateInstance(string name)
		{
			return new ChangeoverElementInstance(this, name, ElementScope.Private);
		}

		/// <summary>
		/// Creates an instance of this type of the element from the cached element definition.
		/// </summary>
		/// <param name="name">Name of changeover instance.</param>
		/// <param name="services">Services used to look up the element definition.</param>
		/// <returns>Instance of this element.</returns>
		public static ChangeoverElementInstance FindDefinition(string name, ServiceContainer services)
		{
			// Uses the cached ChangeoverElement definition, so callers need no definition object.
			// The cast holds because CreateInstance builds a ChangeoverElementInstance, and each
			// call returns a new instance.
			return (ChangeoverElementInstance)ElementDefinition.GetCachedDefinition(typeof(ChangeoverElement), services).CreateInstance(name);
		}

		/// <summary>
		/// Gets the type of element created by this element definition instance.
		/// </summary>
		public override Type ElementType
		{
			get { return typeof(ChangeoverElementInstance); }
		}

		/// <summary>
		/// Gets the type of run space associated with runtime instances of this element type.
		/// </summary>
		public override Type RunSpaceType
		{
			get { return typeof(ChangeoverRunSpace); }
		}

		/// <summary>
		/// Function for getting the expected value of the total setup time for processing the specified entity on the specified resource.
		/// </summary>
		/// <param name="state"></param>
		/// <param name="context"></param>
		/// <param name="parameters"></param>
		/// <returns></returns>
		[ElementFunction("ExpectedSetupTime", new string[] { "resource", "entity" })]
		public static double ExpectedSetupTime(ElementRunSpace state, ExecutionContext context, ExpressionValue[] parameters)
		{
			// Parameter 0 is the resource and parameter 1 the entity, matching the declared names.
			// The state is the ChangeoverRunSpace named by RunSpaceType. A null resource or entity
			// yields NaN.
			return ((ChangeoverRunSpace)state).CalculateChangeoverTime(context, (ObjectRunSpace)parameters[0].GetElement(), (ObjectRunSpace)parameters[1].GetElement());
		}

		/// <summary>
		/// Total number of setups as an element statistic function.
		/// </summary>
		/// <param name="state"></param>
		/// <param name="context"></param>
		/// <returns></returns>
		[ElementFunction("TotalNumberChangeovers", IsStatisticFunction = true)]
		public static double TotalNumberChangeovers(ElementRunSpace state, ExecutionContext context)
		{
			// Reads the count held by the run space's setup accumulator, which is reset at each
			// replication start.
			return ((ChangeoverRunSpace)state).GetTotalChangeovers();
		}

		/// <summary>
		/// Total time spent doing setups as an element statistic function.
		/// </summary>
		/// <param name="state"></param>
		/// <param name="context"></param>
		/// <returns></returns>
		[ElementFunction("TotalChangeoverTime", IsStatisticFunction = true, UnitType = UnitType.Time)]
		public static double TotalChangeoverTime(ElementRunSpace state, ExecutionContext context)
		{
			return ((ChangeoverRunSpace)state).GetTotalChangeoverTime();
		}

		#endregion
	}

	#endregion

	#region Element Implementation

	/// <summary>
	/// Design-time instance holding the bound property handles its run spaces read. The three
	/// accessors return, in order, the setup-transition rows, the setup efficiency multiplier and
	/// the concurrent-setups condition.
	/// </summary>
	internal class ChangeoverElementInstance : ModelElement
	{
		private RepeatGroup setupTransitionsProperty;
		private NumericExpression setupEfficiencyMultiplierProperty;
		private NumericExpression assumeConcurrentSetupsProperty;

		public RepeatGroup GetChangeoverMatrix() => this.setupTransitionsProperty;
		public NumericExpression GetFromOperation() => this.setupEfficiencyMultiplierProperty;
		public NumericExpression GetToOperation() => this.assumeConcurrentSetupsProperty;

		public ChangeoverElementInstance(ChangeoverElement definition, string name, ElementScope scope) : base(definition, name, scope)
		{
		}

		/// <summary>
		/// Base properties come first. The next three positions are taken in the order the
		/// definition added them to the root group, and the returned position lets a derived class
		/// continue after them.
		/// </summary>
		protected override int BindPropertyInstanceReferences(int position)
		{
			position = base.BindPropertyInstanceReferences(position);

			this.setupTransitionsProperty = (RepeatGroup)propertyGroup[position++];
			this.setupEfficiencyMultiplierProperty = (NumericExpression)propertyGroup[position++];
			this.assumeConcurrentSetupsProperty = (NumericExpression)propertyGroup[position++];

			return position;
		}

		public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace runSpace, ModelRun modelRun)
		{
			// Each object run space gets its own ChangeoverRunSpace, so the table cache and
			// statistics are kept per owning object.
			return new ChangeoverRunSpace(runSpace, modelRun, this);
		}

		public override int IconIndex
		{
			get { return 21; }
		}
	}

	/// <summary>
	/// Run-time state of one changeover element within one object: the per-resource table cache,
	/// the active setup count and the setup accumulator.
	/// </summary>
	internal class ChangeoverRunSpace : ElementRunSpace
	{
		/// <summary>
		/// Taken with as, so it is null if the run space's element definition is not a
		/// ChangeoverElementInstance.
		/// </summary>
		ChangeoverElementInstance owner;
		/// <summary>
		/// Number of setups currently in progress. The start methods raise it by one and the finish
		/// methods lower it by one.
		/// </summary>
		int acquires = 0;
		WeightedTimeAccumulator setups;
		/// <summary>
		/// Tables built per resource by GetChangeovers and kept until Clear.
		/// </summary>
		readonly Dictionary<ObjectRunSpace, List<ChangeoverTable>> changeovers = new Dictionary<ObjectRunSpace, List<ChangeoverTable>>();
		/// <summary>
		/// Scratch list shared by both time calculations instead of a new list per call. It is
		/// cleared before each table fills it.
		/// </summary>
		readonly List<double> times = new List<double>();

		public ChangeoverRunSpace(ObjectRunSpace runSpace, ModelRun modelRun, ModelElement element) : base(runSpace, modelRun, element)
		{
			// Get reference to the element definition object.
			this.owner = ElementDefinition as ChangeoverElementInstance;
			// Initialize the setups statistics.
			setups = new WeightedTimeAccumulator(this);
		}

		#region local methods

		/// <summary>
		/// Builds the tables for a resource on the first request and returns the cached list
		/// afterwards. Row expressions are therefore resolved once per resource, and later changes
		/// to them are not seen until Clear empties the cache.
		/// </summary>
		private List<ChangeoverTable> GetChangeovers(ObjectRunSpace resource)
		{
			List<ChangeoverTable> list;
			if (!changeovers.TryGetValue(resource, out list))
			{
				list = new List<ChangeoverTable>();

				Dictionary<ChangeoverKey, ChangeoverTable> map = null;
				// The row count is resolved against this resource, so different resources can get
				// different numbers of rows.
				int count = owner.GetChangeoverMatrix().GetRowCount(resource, ParentRunSpace, this);
				for (int i = 0; i < count; ++i)
				{
					using (ResolutionScope row = owner.GetChangeoverMatrix().CreateRowScope(i, resource, ParentRunSpace, this, StatisticsOption.Option0))
					{
						var nameProp = row.CreateHandle<NumericExpression>(0);

						// Column 0 is the operation attribute. Its text is the name a table uses
						// and is also part of the grouping key.
						string name = nameProp.ResolveText(resource, ParentRunSpace, i, false, true);

						var usingMatrixProperty = row.CreateHandle<BoolExpression>(1);
						// A matrix row gets a table of its own and is never merged with other
						// rows, even when its name repeats.
						if ((double)usingMatrixProperty.Resolve(resource, ParentRunSpace, i) > 0)
						{
							ChangeoverMatrix staticMatrix = ElementResolver.ResolveChangeoverMatrixByProperty(resource, row.CreateHandle<ChangeoverMatrixDefinition>(2), i);
							var matrixChangeover = new ChangeoverTable(this, resource, nameProp, name, staticMatrix, i);
							list.Add(matrixChangeover);
							continue;
						}

						var fromValueType = (ChangeoverFromValueType)row.CreateHandle<EnumGridProperty>(3).ResolveEnum(resource, ParentRunSpace, i);
						var fromValueProp = row.CreateHandle<NumericExpression>(4);
						// The from value is read only for the StateValue type and only when its
						// flag resolves true. Otherwise it is ExpressionValue.Any.
						ExpressionValue fromValue = fromValueType == ChangeoverFromValueType.StateValue && fromValueProp.ResolveFlag(resource, ParentRunSpace, i) ? fromValueProp.Resolve(resource, ParentRunSpace, i) : ExpressionValue.Any;
						// An empty string result is handled like no value, so a blank cell also
						// becomes Any.
						if ((fromValue.ResultType == ExpressionResultType.String) && (string.IsNullOrEmpty(fromValue.GetString())))
							fromValue = ExpressionValue.Any;
						// Range bounds are read only for the Range type. Other types store NaN in
						// both the key and the table.
						double fromRangeStart = fromValueType == ChangeoverFromValueType.Range ? row.CreateHandle<NumericExpression>(5).Resolve(resource, ParentRunSpace, i).GetNumber() : double.NaN;
						double fromRangeEnd = fromValueType == ChangeoverFromValueType.Range ? row.CreateHandle<NumericExpression>(6).Resolve(resource, ParentRunSpace, i).GetNumber() : double.NaN;

						var toValueType = (ChangeoverToValueType)row.CreateHandle<EnumGridProperty>(7).ResolveEnum(resource, ParentRunSpace, i);
						var toValueProp = row.CreateHandle<NumericExpression>(8);
						ExpressionValue toValue = toValueType == ChangeoverToValueType.StateValue && toValueProp.ResolveFlag(resource, ParentRunSpace, i) ? toValueProp.Resolve(resource, ParentRunSpace, i) : ExpressionValue.Any;
						if ((toValue.ResultType == ExpressionResultType.String) && (string.IsNullOrEmpty(toValue.GetString())))
							toValue = ExpressionValue.Any;
						double toRangeStart = toValueType == ChangeoverToValueType.Range ? row.CreateHandle<NumericExpression>(9).Resolve(resource, ParentRunSpace, i).GetNumber() : double.NaN;
						double toRangeEnd = toValueType == ChangeoverToValueType.Range ? row.CreateHandle<NumericExpression>(10).Resolve(resource, ParentRunSpace, i).GetNumber() : double.NaN;

						// Column 11 holds this row's setup time expression.
						var setupTime = new ChangeoverRule(row.CreateHandle<NumericExpression>(11), i, ParentRunSpace);

						// Rows that share name, value types and range bounds are gathered into one
						// table, and each row adds its own from/to rule. For example, two rows
						// named A with state-value types and pairs X to Y and Y to X give one
						// table with two rules.
						var key = new ChangeoverKey(name, fromValueType, fromRangeStart, fromRangeEnd, toValueType, toRangeStart, toRangeEnd);
						ChangeoverTable changeover;
						// Only non-matrix rows need the map, so it is created on the first such
						// row.
						if (map == null)
							map = new Dictionary<ChangeoverKey, ChangeoverTable>();
						if (!map.TryGetValue(key, out changeover))
						{
							changeover = new ChangeoverTable(this, resource, nameProp, name, fromValueType, fromRangeStart, fromRangeEnd, toValueType, toRangeStart, toRangeEnd, i);
							map.Add(key, changeover);
							// The list keeps tables in the order of their first row, which is the
							// order both time calculations visit them.
							list.Add(changeover);
						}
						changeover.AddRule(fromValue, toValue, setupTime);
					}
				}

				// Cached even when empty, so a resource with no rows is not rebuilt on every call.
				changeovers[resource] = list;
			}

			return list;
		}

		/// <summary>
		/// Calculate expected total setup time for an entity on a resource based on model logic, tracing the evaluation.
		/// Doesn't run anything or update any statistics.
		/// </summary>
		/// <param name="token"></param>
		/// <param name="resource"></param>
		/// <param name="entity"></param>
		/// <returns></returns>
		public double ComputeChangeoverTime(TokenRunSpace2 token, ObjectRunSpace resource, ObjectRunSpace entity)
		{
			// Same calculation as CalculateChangeoverTime, but it takes table row references from
			// the token, writes trace messages through it, and uses TraceChangeover. A null
			// resource or entity returns NaN before any trace is written.
			if ((resource == null) ||
				(entity == null))
				return double.NaN;

			if (token.TraceFlag)
			{
				string message = string.Format(ResourceStrings.TraceChangeoverLogicEvaluating(), this.HierarchicalName, resource.HierarchicalName, entity.HierarchicalName);
				token.traceMethod(token, ScopeKind.Scope0, message);
			}

			// Borrows a token run space from the pool to evaluate expressions against this
			// resource and entity. The using block hands it back on every exit path.
			using (var expressionContext = GetRunContext().GetTokenRunSpacePool().Acquire(resource, entity, ParentRunSpace, token.tableRowReferences))
			{
				List<ChangeoverTable> changeovers = this.GetChangeovers(resource);

				// max starts at zero, so negative times never pull it below zero, while the sum
				// still includes them.
				double max = 0;
				double setupTime = 0;
				for (int i = 0; i < changeovers.Count; ++i)
				{
					times.Clear();
					// Each table appends the times it matches for the entity. For times 2, 3 and
					// 5, the sum is 10 and the max is 5.
					changeovers[i].TraceChangeover(token, entity, times);
					for (int j = 0; j < times.Count; ++j)
					{
						if (max < times[j])
							max = times[j];
						setupTime += times[j];
					}
				}

				double efficiencyMultiplier = (double)owner.GetFromOperation().Evaluate(expressionContext, ParentRunSpace, this, null, true, -1);
				// A negative multiplier is reported, but the calculation continues and still uses
				// it.
				if (efficiencyMultiplier < 0.0)
				{
					ErrorReporter.ReportErrorInContext(token, string.Format(ResourceStrings.ErrorNegativeValueException(), efficiencyMultiplier.ToString(), string.Empty, owner.GetFromOperation().GetHierarchicalName()));
				}

				bool assumeConcurrent = (double)owner.GetToOperation().Evaluate(expressionContext, ParentRunSpace, this, null, true, -1) > 0;

				// For example, times 2, 3 and 5 with multiplier 1.5 give 15 when setups are not
				// concurrent and 7.5 when they are.
				setupTime = efficiencyMultiplier * (assumeConcurrent ? max : setupTime);

				if (token.TraceFlag)
				{
					// The traced time is scaled to display units, while the returned value stays
					// in the run's own units.
					string message = string.Format(ResourceStrings.TraceChangeoverLogicEvaluationResult(),
						((ElementRunSpace)token).GetRunContext().ScaleToDisplayUnits(setupTime, UnitType.Time).ToString(),
						((ElementRunSpace)token).GetRunContext().GetDisplayUnitName(UnitType.Time),
						resource.HierarchicalName,
						entity.HierarchicalName,
						efficiencyMultiplier.ToString(),
						assumeConcurrent.ToString());
					token.traceMethod(token, ScopeKind.Scope0, message);
				}

				return setupTime;
			}
		}

		/// <summary>
		/// Untraced version used by ExpectedSetupTime. It takes table row references and error
		/// reporting from the execution context and calls CollectChangeover, but combines times the
		/// same way.
		/// </summary>
		public double CalculateChangeoverTime(ExecutionContext context, ObjectRunSpace resource, ObjectRunSpace entity)
		{
			if ((resource == null) ||
				(entity == null))
				return double.NaN;

			using (var expressionContext = GetRunContext().GetTokenRunSpacePool().Acquire(resource, entity, ParentRunSpace, context.GetTableRowReferences()))
			{
				List<ChangeoverTable> changeovers = this.GetChangeovers(resource);

				double max = 0;
				double setupTime = 0;
				for (int i = 0; i < changeovers.Count; ++i)
				{
					times.Clear();
					changeovers[i].CollectChangeover(context, entity, times);
					for (int j = 0; j < times.Count; ++j)
					{
						if (max < times[j])
							max = times[j];
						setupTime += times[j];
					}
				}

				double efficiencyMultiplier = (double)owner.GetFromOperation().Evaluate(expressionContext, ParentRunSpace, this, null, true, -1);
				if (efficiencyMultiplier < 0.0)
				{
					ErrorReporter.ReportErrorInContext(context, string.Format(ResourceStrings.ErrorNegativeValueException(), efficiencyMultiplier.ToString(), string.Empty, owner.GetFromOperation().GetHierarchicalName()));
				}

				bool assumeConcurrent = (double)owner.GetToOperation().Evaluate(expressionContext, ParentRunSpace, this, null, true, -1) > 0;

				setupTime = efficiencyMultiplier * (assumeConcurrent ? max : setupTime);

				return setupTime;
			}
		}

		/// <summary>
		/// Raises the active count, calls DecrementCounted on the accumulator and raises the
		/// resource's release count. FinishSetup reverses the count and release changes, so the two
		/// must be paired for the same resource.
		/// </summary>
		public void StartSetup(ObjectRunSpace resource)
		{
			int count = GetActiveSetupCount();
			this.SetActiveSetupCount(count + 1);
			setups.DecrementCounted();
			resource.ResourceState().IncrementReleaseCount();
		}

		public void FinishSetup(ObjectRunSpace resource)
		{
			int count = GetActiveSetupCount();
			this.SetActiveSetupCount(count - 1);
			setups.Increment();
			resource.ResourceState().DecrementReleaseCount();
		}

		/// <summary>
		/// Variant of StartSetup that uses the accumulator's Decrement and the resource's alternate
		/// release count. Pair it with FinishSetupOnEntity, not FinishSetup, or the resource's two
		/// release counts drift apart.
		/// </summary>
		public void StartSetupOnEntity(ObjectRunSpace resource)
		{
			int count = GetActiveSetupCount();
			this.SetActiveSetupCount(count + 1);
			setups.Decrement();
			resource.ResourceState().IncrementReleaseCountAlt();
		}

		public void FinishSetupOnEntity(ObjectRunSpace resource)
		{
			int count = GetActiveSetupCount();
			this.SetActiveSetupCount(count - 1);
			setups.IncrementFromRelease();
			resource.ResourceState().DecrementReleaseCountAlt();
		}

		#endregion

		#region overrides

		/// <summary>
		/// Report statistics at the end of each replication.
		/// </summary>
		/// <param name="collector"></param>
		public override void GetReportedStatistics(IStatisticsArchive collector)
		{
			if (ShouldReportStatistics())
			{
				// Mode1 marks a replication with at least one counted changeover, and it applies
				// to both statistics reported below.
				StatisticsMode replicationHasSetup = GetTotalChangeovers() > 0 ? StatisticsMode.Mode1 : StatisticsMode.Mode0;
				collector.ReportStatistic(ElementStatisticNames.NumberChangeovers, SummaryStatisticNames.Total, FlowStatisticNames.Changeovers, this, (double)GetTotalChangeovers(), null, replicationHasSetup, UnitType.Unspecified);
				collector.ReportStatistic(ElementStatisticNames.ChangeoverTime, SummaryStatisticNames.Total, FlowStatisticNames.Changeovers, this, GetTotalChangeoverTime(), null, replicationHasSetup, UnitType.Time);

				// Base statistics are reported only when this element reports its own.
				base.GetReportedStatistics(collector);
			}
		}

		public override void Initialize(bool isStartOfRun, bool isStartOfReplication)
		{
			base.Initialize(isStartOfRun, isStartOfReplication);
			// The active setup count and the setup statistics reset every replication.
			if (isStartOfRun || isStartOfReplication)
			{
				this.acquires = 0;
			}
			// At a run start that is not also a replication start, only the active count is reset
			// and the accumulated setups are kept.
			if (isStartOfReplication)
			{
				setups.Reset();
			}
		}

		/// <summary>
		/// Clears the cached changeover tables.
		/// </summary>
		/// <param name="clear"></param>
		public override void Clear(DisplayMode clear)
		{
			// Emptying the cache makes the next GetChangeovers call rebuild the tables from the
			// current row values.
			changeovers.Clear();

			base.Clear(clear);
		}

		#endregion

		#region StateVariables

		public int GetActiveSetupCount()
		{
			return acquires;
		}

		private void SetActiveSetupCount(int value)
		{
			acquires = value;
		}

		/// <summary>
		/// The count and the time both come from the same accumulator, so they reset together.
		/// </summary>
		public int GetTotalChangeovers()
		{
			return setups.ChangeCount();
		}

		public double GetTotalChangeoverTime()
		{
			// This is the value reported as TotalChangeoverTime: the accumulator's weighted
			// average.
			return setups.WeightedAverage();
		}

		#endregion
	}

	#endregion
}
