/*
 * Defines the Regulator element type. The constructor builds eleven editable properties and nine
 * run-time states. CreateInstance, ElementType and RunSpaceType pair the definition with
 * RegulatorElement2 as its element class and RegulatorNode as its run-time node. Properties go
 * into the root group in a fixed order, and RegulatorElement2.BindPropertyInstanceReferences reads
 * them back by position. When a saved model is loaded, GetPropertyForLoad maps older property
 * names onto current ones according to the file version. The static functions registered with
 * ElementFunction attributes let expressions read the node's outflow targets and link-weight
 * status, each by casting its run space to RegulatorNode.
 */
using System;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using Localization;
using Constraints;
using Storage;
using Bindings;
using LogExpressions;
using Nodes;
using Properties2;
using PropertyGrid;
using Xml;
using ComponentExtensions;
using AllocationModel;
using Expressions2;
using Calendars;
using Definitions;
using ElementDefinition = Hosting.ElementDefinition;
using ExecutionContext = Calendars.ExecutionContext;
using ElementRunSpace = LogExpressions.ElementRunSpace;

namespace Resources2
{
	internal class RegulatorDefinition : ElementDefinition
	{
		public RegulatorDefinition(ServiceContainer context) : base("Regulator", context)
		{
			SetDescription(ResourceStrings.ElementDescriptionRegulator);
			
			// The unit type chosen here sets the units of two other members. The initial flow rate
			// gets it through SetUnitTypeProperty, and the CurrentMaximumFlowRate state looks it
			// up by the name FlowRateUnitType. Renaming this property therefore means changing
			// both places.
			EnumProperty propFlowRateUnitType = new EnumProperty("FlowRateUnitType", typeof(FlowRateUnitType));
			propFlowRateUnitType.DisplayName = ResourceStrings.RegulatorFlowRateUnitTypeDisplayName();
			propFlowRateUnitType.Description = ResourceStrings.RegulatorFlowRateUnitTypeDescription();
			propFlowRateUnitType.DefaultString = FlowRateUnitType.VolumeFlowRate.ToString();
			propFlowRateUnitType.CategoryName = ResourceStrings.CategoryFlowSettings();
			
			ExpressionProperty propInitialMaxFlowRate = new ExpressionProperty("InitialMaximumFlowRate");
			propInitialMaxFlowRate.DisplayName = ResourceStrings.RegulatorInitialMaximumFlowRateDisplayName();
			propInitialMaxFlowRate.Description = ResourceStrings.RegulatorInitialMaximumFlowRateDescription();
			propInitialMaxFlowRate.DefaultString = "0.0";
			propInitialMaxFlowRate.SetUnitTypeProperty(propFlowRateUnitType);
			propInitialMaxFlowRate.CategoryName = ResourceStrings.CategoryFlowSettings();
			
			ExpressionProperty propInitialYieldFactor = new ExpressionProperty("InitialOutputYieldFactor");
			propInitialYieldFactor.DisplayName = ResourceStrings.RegulatorInitialOutputYieldFactorDisplayName();
			propInitialYieldFactor.Description = ResourceStrings.RegulatorInitialOutputYieldFactorDescription();
			propInitialYieldFactor.DefaultString = "1.0";
			propInitialYieldFactor.CategoryName = ResourceStrings.CategoryFlowSettings();
			
			// The reference is optional, with an empty default and no default entity, so a
			// regulator can be defined without a desired output type.
			DynamicObjectReferenceProperty propInitialDesiredOutputType = new DynamicObjectReferenceProperty("InitialDesiredOutputEntityType");
			propInitialDesiredOutputType.DisplayName = ResourceStrings.RegulatorInitialDesiredOutputEntityTypeDisplayName();
			propInitialDesiredOutputType.Description = ResourceStrings.RegulatorInitialDesiredOutputEntityTypeDescription();
			propInitialDesiredOutputType.RequiredValue = false;
			propInitialDesiredOutputType.DefaultString = string.Empty;
			propInitialDesiredOutputType.UseDefaultEntity = false;
			propInitialDesiredOutputType.CategoryName = ResourceStrings.CategoryFlowSettings();
			
			EnumProperty propRequestRankingRule = new EnumProperty("FlowRequestRankingRule", typeof(QueueRanking));
			propRequestRankingRule.DisplayName = ResourceStrings.RegulatorFlowRequestRankingRuleDisplayName();
			propRequestRankingRule.Description = ResourceStrings.RegulatorFlowRequestRankingRuleDescription();
			propRequestRankingRule.DefaultString = QueueRanking.FirstInFirstOut.ToString();
			propRequestRankingRule.CategoryName = ResourceStrings.CategoryPolicy();
			ExpressionProperty propRequestRankingExpr = new ExpressionProperty("FlowRequestRankingExpression");
			propRequestRankingExpr.DisplayName = ResourceStrings.RegulatorFlowRequestRankingExpressionDisplayName();
			propRequestRankingExpr.Description = ResourceStrings.RegulatorFlowRequestRankingExpressionDescription();
			propRequestRankingExpr.DefaultString = "Entity.Priority";
			// The ranking expression sits under the ranking rule and is switched by it. With
			// GreaterThan and a switch value of 1, the condition holds only when the rule's
			// numeric value exceeds 1.
			propRequestRankingExpr.ParentProperty = propRequestRankingRule;
			propRequestRankingExpr.SwitchProperty = propRequestRankingRule;
			propRequestRankingExpr.SwitchNumericCondition = SwitchNumericConditions.GreaterThan;
			propRequestRankingExpr.SetSwitchValue(1d);
			propRequestRankingExpr.RequiredValue = false;
			
			EnumProperty propInputFlowStrategy = new EnumProperty("InputFlowControlMode", typeof(RegulatorInputFlowStrategy));
			propInputFlowStrategy.DisplayName = ResourceStrings.RegulatorInputFlowControlModeDisplayName();
			propInputFlowStrategy.Description = ResourceStrings.RegulatorInputFlowControlModeDescription();
			propInputFlowStrategy.DefaultString = RegulatorInputFlowStrategy.Compete.ToString();
			propInputFlowStrategy.CategoryName = ResourceStrings.CategoryPolicy();
			
			EnumProperty propMergeMatchingRule = new EnumProperty("FlowMergeMatchingRule", typeof(RegulatorMergeMatchingRule));
			propMergeMatchingRule.DisplayName = ResourceStrings.RegulatorFlowMergeMatchingRuleDisplayName();
			propMergeMatchingRule.Description = ResourceStrings.RegulatorFlowMergeMatchingRuleDescription();
			propMergeMatchingRule.DefaultString = RegulatorMergeMatchingRule.MostMatchingLinkProperties.ToString();
			// Both merge rules sit under the input flow control mode, and their switch condition
			// holds only when that mode's numeric value equals exactly 1.
			propMergeMatchingRule.ParentProperty = propInputFlowStrategy;
			propMergeMatchingRule.SwitchProperty = propInputFlowStrategy;
			propMergeMatchingRule.SwitchNumericCondition = SwitchNumericConditions.Equal;
			propMergeMatchingRule.SetSwitchValue(1d);
			
			EnumProperty propMergeAllocationRule = new EnumProperty("FlowMergeAllocationRule", typeof(RegulatorMergeAllocationRule));
			propMergeAllocationRule.DisplayName = ResourceStrings.RegulatorFlowMergeAllocationRuleDisplayName();
			propMergeAllocationRule.Description = ResourceStrings.RegulatorFlowMergeAllocationRuleDescription();
			propMergeAllocationRule.DefaultString = RegulatorMergeAllocationRule.BestMatching.ToString();
			propMergeAllocationRule.ParentProperty = propInputFlowStrategy;
			propMergeAllocationRule.SwitchProperty = propInputFlowStrategy;
			propMergeAllocationRule.SwitchNumericCondition = SwitchNumericConditions.Equal;
			propMergeAllocationRule.SetSwitchValue(1d);
			
			ExpressionProperty propMergeProportional = new ExpressionProperty("FlowMergeProportionExpression");
			propMergeProportional.DisplayName = ResourceStrings.RegulatorFlowMergeProportionExpressionDisplayName();
			propMergeProportional.Description = ResourceStrings.RegulatorFlowMergeProportionExpressionDescription();
			propMergeProportional.RequiredValue = false;
			propMergeProportional.DefaultString = string.Empty;
			// The parent is the control mode, but the switch is the allocation rule, so this
			// condition tests whether the allocation rule's numeric value equals 2. The allocation
			// rule itself is switched on the control mode equalling 1.
			propMergeProportional.ParentProperty = propInputFlowStrategy;
			propMergeProportional.SwitchProperty = propMergeAllocationRule;
			propMergeProportional.SwitchNumericCondition = SwitchNumericConditions.Equal;
			propMergeProportional.SetSwitchValue(2d);
			
			EnumProperty propRegulatorInitiallyEnabled = new EnumProperty("InitiallyEnabled", typeof(BooleanType));
			propRegulatorInitiallyEnabled.DisplayName = ResourceStrings.RegulatorInitiallyEnabledDisplayName();
			propRegulatorInitiallyEnabled.Description = ResourceStrings.RegulatorInitiallyEnabledDescription();
			// The default is given as the literal text True rather than through ToString of an
			// enum member, as the other enum defaults here are.
			propRegulatorInitiallyEnabled.DefaultString = "True";
			propRegulatorInitiallyEnabled.CategoryName = ResourceStrings.CategoryBehavior();
			
			// This add order is the contract with
			// RegulatorElement2.BindPropertyInstanceReferences, which casts propertyGroup entries
			// by position after the base properties. Inserting or reordering a property here
			// without doing the same there makes those casts pick up the wrong property or fail.
			GetRootPropertyGroup().Add(propFlowRateUnitType);
			GetRootPropertyGroup().Add(propInitialMaxFlowRate);
			GetRootPropertyGroup().Add(propInitialYieldFactor);
			GetRootPropertyGroup().Add(propInitialDesiredOutputType);
			GetRootPropertyGroup().Add(propRequestRankingRule);
			GetRootPropertyGroup().Add(propRequestRankingExpr);
			GetRootPropertyGroup().Add(propInputFlowStrategy);
			GetRootPropertyGroup().Add(propMergeMatchingRule);
			GetRootPropertyGroup().Add(propMergeAllocationRule);
			GetRootPropertyGroup().Add(propMergeProportional);
			GetRootPropertyGroup().Add(propRegulatorInitiallyEnabled);
			
			QueueStateDefinition<TransferRequest> requestQueue = new QueueStateDefinition<TransferRequest>("FlowRequestQueue", QueueStateType.RegulatorFlowRequestQueue);
			// This is the only state here with CanRemove set to true. The others leave it as
			// constructed.
			requestQueue.CanRemove = true;
			requestQueue.Description = ResourceStrings.RegulatorFlowRequestQueueDescription();
			
			
			// The two boolean arguments are false for these scalar states, while the RateObject
			// states below pass true for the first one. The unit is bound by property name, so
			// this string must stay equal to the name of the FlowRateUnitType property.
			StateVariableDefinition currentFlowRateState = new StateVariableDefinition("CurrentMaximumFlowRate", false, false, NumericDataType.Real);
			currentFlowRateState.SetUnitTypePropertyName("FlowRateUnitType");
			currentFlowRateState.Description = ResourceStrings.RegulatorCurrentMaximumFlowRateDescription();
			
			StateVariableDefinition currentOutputYieldFactorState = new StateVariableDefinition("CurrentOutputYieldFactor", false, false, NumericDataType.Real);
			currentOutputYieldFactorState.Description = ResourceStrings.RegulatorCurrentOutputYieldFactorDescription();
			
			StateVariableDefinition currentEnabledState = new StateVariableDefinition("Enabled", false, false, NumericDataType.Boolean);
			currentEnabledState.Description = ResourceStrings.RegulatorEnabledDescription();
			
			// Flow in and out is tracked twice, once as volume and once as weight rates. Each is
			// fixed to its own unit type regardless of FlowRateUnitType.
			RateObject currentVolumeFlowIn = new RateObject("CurrentVolumeFlowIn", true, false);
			currentVolumeFlowIn.Description = ResourceStrings.RegulatorCurrentVolumeFlowInDescription();
			currentVolumeFlowIn.SetUnitType(UnitType.Volume);
			RateObject currentVolumeFlowOut = new RateObject("CurrentVolumeFlowOut", true, false);
			currentVolumeFlowOut.Description = ResourceStrings.RegulatorCurrentVolumeFlowOutDescription();
			currentVolumeFlowOut.SetUnitType(UnitType.Volume);
			
			RateObject currentWeightFlowIn = new RateObject("CurrentWeightFlowIn", true, false);
			currentWeightFlowIn.Description = ResourceStrings.RegulatorCurrentWeightFlowInDescription();
			currentWeightFlowIn.SetUnitType(UnitType.Weight);
			
			RateObject currentWeightFlowOut = new RateObject("CurrentWeightFlowOut", true, false);
			currentWeightFlowOut.Description = ResourceStrings.RegulatorCurrentWeightFlowOutDescription();
			currentWeightFlowOut.SetUnitType(UnitType.Weight);
			
			// The entity definition for this context is passed as the element type that the grid
			// item refers to.
			ElementTypeGridItem currentDesiredOutputEntityType = new ElementTypeGridItem("CurrentDesiredOutputEntityType", false, false, EntityDefinition.GetOrAddDefinition(Context));
			currentDesiredOutputEntityType.Description = ResourceStrings.RegulatorCurrentDesiredOutputEntityTypeDescription();
			
			
			GetStates().AppendState(requestQueue);
			GetStates().AppendState(currentFlowRateState);
			GetStates().AppendState(currentOutputYieldFactorState);
			GetStates().AppendState(currentEnabledState);
			GetStates().AppendState(currentVolumeFlowIn);
			GetStates().AppendState(currentVolumeFlowOut);
			GetStates().AppendState(currentWeightFlowIn);
			GetStates().AppendState(currentWeightFlowOut);
			GetStates().AppendState(currentDesiredOutputEntityType);
			
			// A partial refresh runs only on the flow rate state, the one state tied to a unit
			// property, and only after every state has been appended.
			currentFlowRateState.Refresh(RefreshReason.Partial);
		}
		/// <summary>
		/// Every instance is created with private scope. FindDefinition relies on this method
		/// returning a RegulatorElement2.
		/// </summary>
		public override ObjectInstance CreateInstance(string name)
		{
			return new RegulatorElement2(this, name, ElementScope.Private);
		}

		/// <summary>Creates a typed element instance by name using the regulator definition of the given context.</summary>
		/// <param name="name">Name of the instance.</param>
		public static RegulatorElement2 FindDefinition(string name, ServiceContainer context)
		{
			// The cast relies on the cached definition for this type being a RegulatorDefinition,
			// whose CreateInstance builds a RegulatorElement2. The method returns a new instance,
			// not the definition.
			return (RegulatorElement2)ElementDefinition.GetCachedDefinition(typeof(RegulatorDefinition), context).CreateInstance(name); 
		}

		public override Type ElementType
		{
			get { return typeof(RegulatorElement2); }
		}

		public override Type RunSpaceType
		{
			// The static functions below cast their run space to RegulatorNode, which depends on
			// this being the run-time type.
			get { return typeof(RegulatorNode); }
		}

		/// <summary>
		/// Called when loading a property definition using the property name as saved in a model. Use this to do any required backward compatibility.
		/// </summary>
		/// <param name="propertyName"></param>
		/// <param name="context"></param>
		/// <returns></returns>
		public override PropertyDefinition GetPropertyForLoad(string propertyName, XmlReadContext context)
		{
			//Backward compatibility for version < 61
			if (context.GetFileVersion() < 61)
			{
				// A version 60 file that uses either old name loads into InputFlowControlMode. A
				// version 61 file with the same name skips this block and falls through to the
				// base lookup.
				if (StringExtensions.IsSameIgnoreCaseAlt(propertyName, "InputFlowStrategy") || StringExtensions.IsSameIgnoreCaseAlt(propertyName, "InputFlowControlStrategy"))
					return GetRootPropertyGroup().FindProperty("InputFlowControlMode", FactoryFlag.Flag0);
			}
			//Backward compatibility for version < 62
			if (context.GetFileVersion() < 62)
			{
				// The blocks are checked in order and the first match returns. A file older than
				// 61 therefore passes through the version 61 check before reaching these version
				// 62 checks.
				if (StringExtensions.IsSameIgnoreCaseAlt(propertyName, "MergeMatchingRule") || StringExtensions.IsSameIgnoreCaseAlt(propertyName, "InputFlowMergeMatchingRule"))
					return GetRootPropertyGroup().FindProperty("FlowMergeMatchingRule", FactoryFlag.Flag0);
			}
			//Backward compatibility for version < 62
			if (context.GetFileVersion() < 62)
			{
				// Both older allocation rule names map to FlowMergeAllocationRule for files older
				// than version 62.
				if (StringExtensions.IsSameIgnoreCaseAlt(propertyName, "MergeAllocationRule") || StringExtensions.IsSameIgnoreCaseAlt(propertyName, "InputFlowMergeAllocationRule"))
					return GetRootPropertyGroup().FindProperty("FlowMergeAllocationRule", FactoryFlag.Flag0);
			}
			//Backward compatibility for version < 62
			if (context.GetFileVersion() < 62)
			{
				// Only the one older proportional expression name is mapped here. Other names fall
				// through to the later checks and the base lookup.
				if (StringExtensions.IsSameIgnoreCaseAlt(propertyName, "InputFlowMergeProportionalExpression"))
					return GetRootPropertyGroup().FindProperty("FlowMergeProportionExpression", FactoryFlag.Flag0);
			}
			//Backward compatibility for version < 66
			if (context.GetFileVersion() < 66)
			{
				// The old output entity type name maps to the initial desired output type for
				// files older than version 66.
				if (StringExtensions.IsSameIgnoreCaseAlt(propertyName, "OutputFlowEntityType"))
					return GetRootPropertyGroup().FindProperty("InitialDesiredOutputEntityType", FactoryFlag.Flag0);
			}
			// Names that were never renamed, or files new enough for every check above to be
			// skipped, use the base lookup.
			return base.GetPropertyForLoad(propertyName, context);
		}

		#region Functions
		/// <summary>
		/// The namespace attribute applies to this group of OutputFlowReceivers functions. Each
		/// function receives the run space and must cast it to RegulatorNode itself.
		/// </summary>
		[FunctionNamespace("OutputFlowReceivers", 9)]
		[ElementFunction("OutputFlowReceivers.NumberItems")]
		public static ExpressionValue NumberItems(ElementRunSpace runSpace, ExecutionContext context)
		{
			// Returns the number of outflow targets as a double, which is 0 when there are none.
			return (ExpressionValue)(double)((RegulatorNode)runSpace).OutflowCount();
		}

		[ElementFunction("OutputFlowReceivers.FirstItem", ElementReferenceReturnType = typeof(EntityDefinition))]
		public static ExpressionValue FirstItem(ElementRunSpace runSpace, ExecutionContext context)
		{
			RegulatorNode regulator = (RegulatorNode)runSpace;
			// The guard keeps GetOutflowTarget(0) from being called on an empty list, and Nothing
			// is returned instead.
			if (regulator.OutflowCount() > 0)
				return (ExpressionValue)(ElementRunSpace)regulator.GetOutflowTarget(0);
			return ExpressionValue.NothingValue;
		}

		[ElementFunction("OutputFlowReceivers.LastItem", ElementReferenceReturnType = typeof(EntityDefinition))]
		public static ExpressionValue LastItem(ElementRunSpace runSpace, ExecutionContext context)
		{
			RegulatorNode regulator = (RegulatorNode)runSpace;
			if (regulator.OutflowCount() > 0)
				return (ExpressionValue)(ElementRunSpace)regulator.GetOutflowTarget(regulator.OutflowCount() - 1);
			return ExpressionValue.NothingValue;
		}

		[ElementFunction("OutputFlowReceivers.ItemAtIndex", new string[] { "index" }, ElementReferenceReturnType = typeof(EntityDefinition))]
		public static ExpressionValue ItemAtIndex(ElementRunSpace runSpace, ExecutionContext context, ExpressionValue[] parameters)
		{
			RegulatorNode regulator = (RegulatorNode)runSpace;
			// The expression index is one-based, and the int cast truncates it. For example, 2.7
			// becomes 2.
			int index = (int)parameters[0].GetNumber();
			// The valid range is 1 to OutflowCount inclusive. With 3 targets, index 3 passes and
			// maps to zero-based 2, while 4 or 0 fail.
			if (regulator.OutflowCount() < index || index < 1)
			{
				// A run-context setting decides what happens when the index is out of range:
				// either a ReportFailedException naming this function is thrown, or Nothing is
				// returned.
				if (runSpace.GetRunContext().ThrowErrorIfIndexOutOfRangeWhenEvaluatingAnItemAtIndexFunction())
					throw new ReportFailedException(string.Format(ResourceStrings.ErrorRuntimeReferenceIndexOutOfRangeException(), "OutputFlowReceivers.ItemAtIndex"));
				return ExpressionValue.NothingValue;
			}
			return (ExpressionValue)(ElementRunSpace)regulator.GetOutflowTarget(index - 1);
		}

		[ElementFunction("OutputFlowReceivers.IndexOfItem", new string[] { "entity" })]
		public static double IndexOfItem(ElementRunSpace runSpace, ExecutionContext context, ExpressionValue[] parameters)
		{
			RegulatorNode regulator = (RegulatorNode)runSpace;
			// An argument that is not a TravelingEntity becomes null through the as cast, and the
			// method then returns 0.
			TravelingEntity entity = parameters[0].GetElement() as TravelingEntity;
			if (entity != null)
			{
				for (int i = 0; i < regulator.OutflowCount(); i++)
				{
					// The reference comparison returns the first position of the entity, counted
					// from 1, matching ItemAtIndex numbering. A result of 0 means the entity was
					// not found.
					if ((object)regulator.GetOutflowTarget(i) == (object)entity)
						return i + 1;
				}
			}
			return 0d;
		}

		[ElementFunction("OutputFlowReceivers.Contains", new string[] { "entity" })]
		public static double Contains(ElementRunSpace runSpace, ExecutionContext context, ExpressionValue[] parameters)
		{
			RegulatorNode regulator = (RegulatorNode)runSpace;
			TravelingEntity entity = parameters[0].GetElement() as TravelingEntity;
			if (entity != null)
			{
				for (int i = 0; i < regulator.OutflowCount(); i++)
				{
					// This is the same reference scan as IndexOfItem, but it returns 1 on the
					// first hit instead of the position.
					if ((object)regulator.GetOutflowTarget(i) == (object)entity)
						return 1d;
				}
			}
			return 0d;
		}

		[ElementFunction("CanMergeFlowProportionallyBasedOnLinkWeights")]
		public static double CanMergeFlowProportionallyBasedOnLinkWeights(ElementRunSpace runSpace, ExecutionContext context)
		{
			// Returns 1 or 0 rather than a boolean, so that expressions can use the result as a
			// number.
			return ((RegulatorNode)runSpace).HasAllSelectionWeights() ? 1 : 0;
		}
		#endregion
	}
}
