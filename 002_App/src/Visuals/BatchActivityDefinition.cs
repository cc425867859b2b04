/*
 * Defines the "Activity" element type used inside batch logic: its constructor builds the property
 * definitions, and the type maps to BatchActivityElement for stored settings and
 * BatchActivityRunSpace for run-time state. Several properties are gated by switch properties, so
 * the DurationType choice decides which duration inputs apply and the material option enums decide
 * whether material name and quantity apply. Files older than version 51 have two renamed quantity
 * properties mapped on load. The static functions, exposed to expressions by attribute, find this
 * activity's 1-based position in its batch and ask the batch's estimator, or the entity's traveler
 * state, for durations and batch counts, returning NaN when the argument is not a traveling entity
 * or the activity has no batch.
 */
using Dorvetec;
using Dorvetec.DorvetecEnums;
using System;
using Storage;
using Dorvetec.Containers;

namespace Visuals
{
	[Dorvetec.Utils.Deprecated]
	class BatchActivityDefinition : global::Hosting.ElementDefinition
	{
		/// <summary>
		/// Only properties added to the root group at the end of this constructor become part of
		/// the element, and their order there is the order BatchActivityElement reads instances
		/// back by position.
		/// </summary>
		public BatchActivityDefinition(global::Constraints.ServiceContainer h) : base("Activity", h)
		{
			SetDescription(global::Localization.ResourceStrings.ElementDescriptionActivity);

			// Switch source for the duration inputs: Duration and ComparisonExpression apply at
			// switch value 0, the same/different pair at 1, and the changeover matrix at 2.
			var ActivityTypeEnumAP = new EnumProperty("DurationType", (System.Type)typeof(Dorvetec.DorvetecEnums.DurationType))
			{
				DisplayName = global::Localization.ResourceStrings.ActivityDurationTypeDisplayName(),
				Description = global::Localization.ResourceStrings.ActivityDurationTypeDescription(),
				CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
				DefaultString = Dorvetec.DorvetecEnums.DurationType.FixedDuration.ToString()
			};

			// Default "0.0" with Time units, used when the DurationType switch value is 0.
			var durationProperty = new ExpressionProperty("Duration")
			{
				DisplayName = global::Localization.ResourceStrings.ActivityDurationDisplayName(),
				Description = global::Localization.ResourceStrings.ActivityDurationDescription(),
				CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
				DefaultString = "0.0"
			};
			((global::Properties2.PropertyDefinition)durationProperty).SwitchProperty = ActivityTypeEnumAP;
			((global::Properties2.PropertyDefinition)durationProperty).SetSwitchValue(0d);
			durationProperty.SetUnitType(global::ModelElements.NumericProperty.NumericPropertyUnitType.Time);

			// Shares switch value 0 with Duration; BatchActivityRunSpace.EvaluateComparison
			// evaluates it without checking DurationType.
			var comparisonExpressionProperty = new ExpressionProperty("ComparisonExpression")
			{
				DisplayName = global::Localization.ResourceStrings.ActivityComparisonExpressionDisplayName(),
				Description = global::Localization.ResourceStrings.ActivityComparisonExpressionDescription(),
				CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
				DefaultString = "0.0",
				SwitchNumericCondition = SwitchNumericConditions.NA
			};
			((global::Properties2.PropertyDefinition)comparisonExpressionProperty).SwitchProperty = ActivityTypeEnumAP;
			((global::Properties2.PropertyDefinition)comparisonExpressionProperty).SetSwitchValue(0d);

			// Used with DurationIfDifferent at switch value 1; the run space picks between the two
			// by comparing a segment's current and last cost.
			var durationIfSameProperty = new ExpressionProperty("DurationIfSame")
			{
				DisplayName = global::Localization.ResourceStrings.ActivityDurationIfSameDisplayName(),
				Description = global::Localization.ResourceStrings.ActivityDurationIfSameDescription(),
				CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
				DefaultString = "0.0" 
			};
			((global::Properties2.PropertyDefinition)durationIfSameProperty).SwitchProperty = ActivityTypeEnumAP;
			((global::Properties2.PropertyDefinition)durationIfSameProperty).SetSwitchValue(1d);
			durationIfSameProperty.SetUnitType(global::ModelElements.NumericProperty.NumericPropertyUnitType.Time);

			var durationIfDifferentProperty = new ExpressionProperty("DurationIfDifferent")
			{
				DisplayName = global::Localization.ResourceStrings.ActivityDurationIfDifferentDisplayName(),
				Description = global::Localization.ResourceStrings.ActivityDurationIfDifferentDescription(),
				CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
				DefaultString = "0.0"
			};
			((global::Properties2.PropertyDefinition)durationIfDifferentProperty).SwitchProperty = ActivityTypeEnumAP;
			((global::Properties2.PropertyDefinition)durationIfDifferentProperty).SetSwitchValue(1d);
			durationIfDifferentProperty.SetUnitType(global::ModelElements.NumericProperty.NumericPropertyUnitType.Time);

			// Not required and empty by default; at run time it is resolved only for the
			// Changeover duration type, and an unresolved matrix yields a duration of 0.
			var changeoverMatrixProperty = new global::LogExpressions.ChangeoverMatrixPropertyDefinition("ChangeoverMatrix")
			{
				DisplayName = global::Localization.ResourceStrings.ActivityChangeoverMatrixDisplayName(),
				Description = global::Localization.ResourceStrings.ActivityChangeoverMatrixDescription(),
				CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
				DefaultString = "",
				RequiredValue = false
			};
			changeoverMatrixProperty.SwitchProperty = ActivityTypeEnumAP;
			changeoverMatrixProperty.SetSwitchValue(2d);

			// Optional with no default; when it has no value,
			// BatchActivityRunSpace.ResolveBatchSize falls back to the tracker's initial index or
			// a makespan estimate.
			var batchSizeProperty = new ExpressionProperty("BatchSize")
			{
				DisplayName = global::Localization.ResourceStrings.ActivityBatchSizeDisplayName(),
				Description = global::Localization.ResourceStrings.ActivityBatchSizeDescription(),
				CategoryName = global::Localization.ResourceStrings.CategoryName_AdvancedOptions,
				DefaultString = "",
				RequiredValue = false
			};

			// Parent and switch for the consumed material name and quantity, both of which apply
			// at switch value 0.
			var materialConsumptionTypeProperty = new EnumProperty("MaterialConsumptionType", (System.Type)typeof(Dorvetec.DorvetecEnums.MaterialOptions))
			{
				DisplayName = global::Localization.ResourceStrings.ActivityMaterialConsumptionTypeDisplayName(),
				Description = global::Localization.ResourceStrings.ActivityMaterialConsumptionTypeDescription(),
				CategoryName = global::Localization.ResourceStrings.CategoryName_AdvancedOptions,
				DefaultString = Dorvetec.DorvetecEnums.MaterialOptions.none.ToString()
			};

			// The referenced element must be of type InventoryElement2.
			var consumedMaterialNameProperty = new global::LogExpressions.ElementReferenceProperty("ConsumedMaterialName", (System.Type)typeof(global::App.Inventory.InventoryElement2))
			{
				DisplayName = global::Localization.ResourceStrings.ActivityConsumedMaterialNameDisplayName(),
				Description = global::Localization.ResourceStrings.ActivityConsumedMaterialNameDescription(),
				ParentProperty = materialConsumptionTypeProperty,
				RequiredValue = false,
				DefaultString = "",
				SwitchNumericCondition = SwitchNumericConditions.NA
			};
			((global::Properties2.PropertyDefinition)consumedMaterialNameProperty).SwitchProperty = materialConsumptionTypeProperty;
			consumedMaterialNameProperty.SetSwitchValue(0d);

			// Defaults to 1.0 and, like the material name, is gated by the consumption type.
			var consumedMaterialQuantityProperty = new ExpressionProperty("ConsumedMaterialQuantity")
			{
				DisplayName = global::Localization.ResourceStrings.ActivityConsumedMaterialQuantityDisplayName(),
				Description = global::Localization.ResourceStrings.ActivityConsumedMaterialQuantityDescription(),
				ParentProperty = materialConsumptionTypeProperty,
				RequiredValue = false,
				DefaultString = "1.0",
				SwitchNumericCondition = SwitchNumericConditions.NA
			};
			((global::Properties2.PropertyDefinition)consumedMaterialQuantityProperty).SwitchProperty = materialConsumptionTypeProperty;
			((global::Properties2.PropertyDefinition)consumedMaterialQuantityProperty).SetSwitchValue(0d);

			// Mirrors the consumption settings for produced material, with its own name and
			// quantity properties at switch value 0.
			var materialProductionTypeProperty = new EnumProperty("MaterialProductionType", (System.Type)typeof(Dorvetec.DorvetecEnums.MaterialOptions))
			{
				DisplayName = global::Localization.ResourceStrings.ActivityMaterialProductionTypeDisplayName(),
				Description = global::Localization.ResourceStrings.ActivityMaterialProductionTypeDescription(),
				CategoryName = global::Localization.ResourceStrings.CategoryName_AdvancedOptions,
				DefaultString = Dorvetec.DorvetecEnums.MaterialOptions.none.ToString()
			};

			var producedMaterialNameProperty = new global::LogExpressions.ElementReferenceProperty("ProducedMaterialName", (System.Type)typeof(global::App.Inventory.InventoryElement2))
			{
				DisplayName = global::Localization.ResourceStrings.ActivityProducedMaterialNameDisplayName(),
				Description = global::Localization.ResourceStrings.ActivityProducedMaterialNameDescription(),
				ParentProperty = materialProductionTypeProperty,
				RequiredValue = false,
				DefaultString = "",
				SwitchNumericCondition = SwitchNumericConditions.NA
			};
			((global::Properties2.PropertyDefinition)producedMaterialNameProperty).SwitchProperty = materialProductionTypeProperty;
			producedMaterialNameProperty.SetSwitchValue(0d);

			var producedMaterialQuantityProperty = new ExpressionProperty("ProducedMaterialQuantity")
			{
				DisplayName = global::Localization.ResourceStrings.ActivityProducedMaterialQuantityDisplayName(),
				Description = global::Localization.ResourceStrings.ActivityProducedMaterialQuantityDescription(),
				ParentProperty = materialProductionTypeProperty,
				RequiredValue = false,
				DefaultString = "1.0",
				SwitchNumericCondition = SwitchNumericConditions.NA
			};
			((global::Properties2.PropertyDefinition)producedMaterialQuantityProperty).SwitchProperty = materialProductionTypeProperty;
			((global::Properties2.PropertyDefinition)producedMaterialQuantityProperty).SetSwitchValue(0d);

			// Rate in currency per time unit; the run space treats a rate that IsZero at
			// initialization as no charge at all.
			var resourceUsageCostRateProperty = new ExpressionProperty("ResourceUsageCostRate")
			{
				DisplayName = global::Localization.ResourceStrings.ActivityResourceUsageCostRateDisplayName(),
				Description = global::Localization.ResourceStrings.ActivityResourceUsageCostRateDescription(),
				CategoryName = global::Localization.ResourceStrings.CategoryName_FinancialsResourceCosts,
				DefaultString = "0.0"
			};
			resourceUsageCostRateProperty.SetUnitType(global::ModelElements.NumericProperty.NumericPropertyUnitType.CurrencyPerTimeUnit);

			// The add order must match the casts in
			// BatchActivityElement.BindPropertyInstanceReferences, which assign instances by
			// index; adding, removing or reordering a property here needs the same change there.
			GetRootPropertyGroup().Add(ActivityTypeEnumAP);
			GetRootPropertyGroup().Add(durationProperty);
			GetRootPropertyGroup().Add(comparisonExpressionProperty);
			GetRootPropertyGroup().Add(durationIfSameProperty);
			GetRootPropertyGroup().Add(durationIfDifferentProperty);
			GetRootPropertyGroup().Add(changeoverMatrixProperty);
			GetRootPropertyGroup().Add(batchSizeProperty);
			GetRootPropertyGroup().Add(materialConsumptionTypeProperty);
			GetRootPropertyGroup().Add(consumedMaterialNameProperty);
			GetRootPropertyGroup().Add(consumedMaterialQuantityProperty);
			GetRootPropertyGroup().Add(materialProductionTypeProperty);
			GetRootPropertyGroup().Add(producedMaterialNameProperty);
			GetRootPropertyGroup().Add(producedMaterialQuantityProperty);
			GetRootPropertyGroup().Add(resourceUsageCostRateProperty);
		}

		public override global::Bindings.ObjectInstance CreateInstance(string eventName)
		{
			// Each instance is created with private scope.
			return new BatchActivityElement(this, eventName, ElementScope.Private);
		}

		public static BatchActivityElement FindDefinition(string eventName, global::Constraints.ServiceContainer host)
		{
			// Gets the definition for this type through GetCachedDefinition and creates a new
			// element named eventName from it; the cast holds because CreateInstance returns a
			// BatchActivityElement.
			return (BatchActivityElement)GetCachedDefinition(typeof(BatchActivityDefinition), host).CreateInstance(eventName);
		}

		public override System.Type ElementType => typeof(BatchActivityElement);

		public override System.Type RunSpaceType => typeof(BatchActivityRunSpace);

		public override global::Properties2.PropertyDefinition GetPropertyForLoad(string propertyName, global::Xml.XmlReadContext count)
		{
			// Only files older than version 51 use the legacy names "ConsumedQuantity" and
			// "ProducedQuantity", which map to the current quantity properties; any other name,
			// and any newer file, goes to the base lookup.
			if(count.GetFileVersion() < 51)
			{
				if (global::ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(propertyName, "ConsumedQuantity"))
				{
					return GetRootPropertyGroup().FindProperty("ConsumedMaterialQuantity", global::AllocationModel.FactoryFlag.Flag0);
				}
				else if (global::ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(propertyName, "ProducedQuantity"))
				{
					return GetRootPropertyGroup().FindProperty("ProducedMaterialQuantity", global::AllocationModel.FactoryFlag.Flag0);
				}
			}
			return base.GetPropertyForLoad(propertyName, count);
		}

		[ElementFunctionAttribute("ExpectedTotalDurationFor", new string[] {"entity"}, UnitType = UnitType.Time)]
		public static double ExpectedTotalDurationFor(global::LogExpressions.ElementRunSpace eventParent, global::Calendars.ExecutionContext entity, global::Expressions2.ExpressionValue[] arguments)
		{
			// The cast assumes the function is invoked on a BatchActivityRunSpace; arguments[0] is
			// the entity asked about.
			var activity = (BatchActivityRunSpace)eventParent;
			global::Nodes.TravelingEntity requestedEntity = arguments[0].GetElement() as global::Nodes.TravelingEntity;
			if (requestedEntity != null && activity.GetBatch() != null)
			{
				// IndexOf is 0-based and the estimator's positions are 1-based, so the third
				// activity in the batch gives i = 3, and the range i..i covers this activity
				// alone; if the activity is not in the list, i becomes 0.
				int i = activity.GetBatch().GetActivities().IndexOf(activity) + 1;
				return activity.GetBatch().GetMakespanEstimator().ComputeDurationRange(requestedEntity, false, i, i);
			}
			return double.NaN;
		}

		[ElementFunctionAttribute("NumberBatchesRequiredFor", new string[]
		   {"entity"})]
		public static double NumberBatchesRequiredFor(global::LogExpressions.ElementRunSpace eventParent, global::Calendars.ExecutionContext entity, global::Expressions2.ExpressionValue[] arguments)
		{
			var activity = (BatchActivityRunSpace)eventParent;
			global::Nodes.TravelingEntity requestedEntity = arguments[0].GetElement() as global::Nodes.TravelingEntity;
			if (requestedEntity != null && activity.GetBatch() != null)
			{
				// A pooled run space for the entity is acquired for expression evaluation and
				// disposed when the using block ends, on every return path.
				using (global::DataTable2.PooledRunSpace execution = activity.GetRunContext().GetTokenRunSpacePool().Acquire((ObjectRunSpace)requestedEntity, (global::LogExpressions.ElementRunSpace)activity.ParentRunSpace, activity.ParentRunSpace, null))
				{
					int num = activity.GetBatch().GetActivities().IndexOf(activity) + 1;
					double num2;
					global::AllocationModel.RunSegment itemToProcess;
					// When the entity's traveler state belongs to this batch, its own segment and
					// initial index are used; otherwise the batch estimator's segment and a
					// makespan estimate stand in.
					if (requestedEntity.GetTravelerState() != null && requestedEntity.GetTravelerState().GetRunContext() == activity.GetBatch())
					{
						itemToProcess = requestedEntity.GetTravelerState().GetSegment(num);
						// If the entity is currently in this activity's segment, the segment
						// already holds its batch count, so no division is needed.
						if (requestedEntity.GetTravelerState().GetActiveSegment() == num)
						{
							return itemToProcess.GetBatchCount();
						}
						num2 = requestedEntity.GetTravelerState().GetInitialIndex();
					}
					else
					{
						itemToProcess = activity.GetBatch().GetMakespanEstimator().GetSegment(num);
						num2 = activity.GetBatch().EstimateMakespan(execution, true);
					}
					// Batches needed is the quantity divided by the batch size, rounded up: 10
					// over a batch size of 4 gives Math.Ceiling(2.5) = 3.
					double num3 = activity.ResolveBatchSize(execution, itemToProcess, true);
					if (num3 > 0.0)
					{
						return Math.Ceiling(num2 / num3);
					}
					// A batch size of zero or less gives 0 instead of dividing.
					return 0.0;
				}
			}
			return double.NaN;
		}

		[ElementFunctionAttribute("CurrentBatchDurationFor", new string[]
	  {"entity"}, UnitType = UnitType.Time)]
		public static double CurrentBatchDurationFor(global::LogExpressions.ElementRunSpace eventParent, global::Calendars.ExecutionContext entity, global::Expressions2.ExpressionValue[] arguments)
		{
			var activity = (BatchActivityRunSpace)eventParent;
			global::Nodes.TravelingEntity requestedEntity = arguments[0].GetElement() as global::Nodes.TravelingEntity;
			if (requestedEntity != null && activity.GetBatch() != null)
			{
				int i = activity.GetBatch().GetActivities().IndexOf(activity) + 1;
				// Only an entity whose traveler state is in this batch and whose active segment is
				// this activity has a current batch duration; every other case falls through to
				// NaN.
				if (requestedEntity.GetTravelerState() != null && requestedEntity.GetTravelerState().GetRunContext() == activity.GetBatch() &&
					requestedEntity.GetTravelerState().GetActiveSegment() == i)
				{
					return requestedEntity.GetTravelerState().GetSegment(i).ComputeValue();
				}
			}
			return double.NaN;
		}

		[DeprecatedElementFunction("BatchesRequiredFor", new string[]
		{"entity"})]
		public static double BatchesRequiredFor(global::LogExpressions.ElementRunSpace eventParent, global::Calendars.ExecutionContext entity, global::Expressions2.ExpressionValue[] arguments)
		{
			// Kept under an older name; gives the same result as NumberBatchesRequiredFor.
			return NumberBatchesRequiredFor(eventParent, entity, arguments);
		}

		[DeprecatedElementFunction("ActualDurationFor",new string[]
		{"entity"}, UnitType = UnitType.Time)]
		public static double ActualDurationFor(global::LogExpressions.ElementRunSpace eventParent, global::Calendars.ExecutionContext entity, global::Expressions2.ExpressionValue[] arguments)
		{
			var activity = (BatchActivityRunSpace)eventParent;
			global::Nodes.TravelingEntity requestedEntity = arguments[0].GetElement() as global::Nodes.TravelingEntity;
			if (requestedEntity != null && activity.GetBatch() != null)
			{
				int i = activity.GetBatch().GetActivities().IndexOf(activity) + 1;
				// Three cases: an active segment here gives that segment's computed value, another
				// segment in this batch gives the traveler state's range estimate for position i,
				// and an entity outside this batch gets the batch estimator's range estimate.
				if (requestedEntity.GetTravelerState() != null && requestedEntity.GetTravelerState().GetRunContext() == activity.GetBatch())
				{
					if (requestedEntity.GetTravelerState().GetActiveSegment() == i)
					{
						return requestedEntity.GetTravelerState().GetSegment(i).ComputeValue();
					}
					else
					{
						return requestedEntity.GetTravelerState().ComputeDurationRange(requestedEntity, false, i, i);
					}
				}
				else
				{
					return activity.GetBatch().GetMakespanEstimator().ComputeDurationRange(requestedEntity, false, i, i);
				}
			}
			return double.NaN;
		}
	}
}
