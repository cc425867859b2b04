/*
 * Defines the Material element type for a simulation modeling host: its editable properties, its
 * state variables, how older saved files map onto current property names, and the expression
 * functions it exposes. The constructor builds every property definition, wires visibility
 * switches between them (a property is shown or hidden by another property's value), then
 * registers them and three states in a fixed order. At run time each expression function casts the
 * element's run space to InventoryRunSpace and forwards to its InventoryLogic object, so the
 * numbers come from that object and not from this class. FindDefinition and CreateInstance
 * together turn this definition into named InventoryElement2 instances.
 */
using System.Collections.Generic;

using Dorvetec;

using Dorvetec.DorvetecEnums;

using Containers = Dorvetec.Containers;

using Localization;

using Constraints;

using LogExpressions;

using Bindings;

using Properties2;

using ComponentExtensions;

using Storage;

using Textures;

using Calendars;

using ModelElements;

using Expressions2;

using Xml;

using Recording;

using AllocationModel;

using Definitions;

using Allocation;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using ExecutionContext = Calendars.ExecutionContext;
using ElementDefinition = Hosting.ElementDefinition;

namespace App.Inventory
{
	/// <summary>
	/// Element definition for materials; the base class is given the element name "Material" and
	/// the metadata service container, and this class fills in the properties, states and
	/// functions.
	/// </summary>
	class MaterialDefinition : ElementDefinition
	{
		public MaterialDefinition(ServiceContainer metadataManager) : base("Material", metadataManager)
		{
			// Everything below runs once per definition instance, so the property and state layout
			// is fixed for the life of the definition.
			SetDescription(ResourceStrings.ElementDescriptionMaterial);

			// All top-level properties are added to this root group at the end of the constructor,
			// after their switch and parent links are wired.
			var props = GetRootPropertyGroup();

			// Master switch for most of the inventory category: several later properties list it
			// as SwitchProperty with an Equal condition on 0.0, so they are only active while this
			// flag is at its default "False" setting.
			var proploc = new BooleanPropertyDefinition("LocationBasedInventory")
			{
				DisplayName = ResourceStrings.MaterialLocationBasedInventoryDisplayName(),
				Description = ResourceStrings.MaterialLocationBasedInventoryDescription(),
				CategoryName = ResourceStrings.CategoryName_Inventory,
				DefaultString = "False",
			};

			// Single starting quantity, active only while LocationBasedInventory equals 0.0; it
			// defaults to "0.0" and, as an ExpressionProperty, takes an expression string rather
			// than a fixed number.
			var propquant = new ExpressionProperty("InitialQuantity")
			{
				DisplayName = ResourceStrings.MaterialInitialQuantityDisplayName(),
				Description = ResourceStrings.MaterialInitialQuantityDescription(),
				CategoryName = ResourceStrings.CategoryName_Inventory,
				DefaultString = "0.0",
				SwitchProperty = proploc,
				SwitchNumericCondition = SwitchNumericConditions.Equal,
			};
			// The switch value has to be set separately because it is not part of the initializer;
			// without it the Equal comparison has nothing to compare against.
			propquant.SetSwitchValue(0.0);

			// Repeating table of starting quantities, each row pairing a quantity with an optional
			// lot ID; it shares the same LocationBasedInventory switch as InitialQuantity and is
			// optional as a whole.
			var reacquant = new RepeatingPropertyDefinition("InitialQuantities", this)
			{
				DisplayName = ResourceStrings.MaterialInitialQuantitiesDisplayName(),
				Description = ResourceStrings.MaterialInitialQuantitiesDescription(),
				CategoryName = ResourceStrings.CategoryName_Inventory,
				RequiredValue = false,
				SwitchProperty = proploc,
				SwitchNumericCondition = SwitchNumericConditions.Equal,
			};
			reacquant.SetSwitchValue(0.0);
			// Row column for the quantity; note its default is "1.0", unlike the single
			// InitialQuantity default of "0.0".
			reacquant.Definitions.Add(new ExpressionProperty("InitialQuantitiesInitialQuantity")
			{
				DisplayName = ResourceStrings.MaterialInitialQuantityDisplayName(),
				Description = ResourceStrings.MaterialInitialQuantityDescription(),
				CategoryName = ResourceStrings.CategoryName_Inventory,
				DefaultString = "1.0",
			});
			// Row column for the lot ID; empty by default and not required, so rows without a lot
			// are accepted.
			reacquant.Definitions.Add(new ExpressionProperty("InitialQuantitiesLotID")
			{
				DisplayName = ResourceStrings.MaterialLotIDDisplayName(),
				Description = ResourceStrings.MaterialLotIDDescription(),
				CategoryName = ResourceStrings.CategoryName_Inventory,
				DefaultString = string.Empty,
				RequiredValue = false,
			});


			// Review period chooser; its default string is the enum's zero member, and several
			// later properties switch on its numeric value.
			var propreviewperiod = new EnumProperty("ReviewPeriod", typeof(InventoryReviewPeriod))
			{
				DisplayName = ResourceStrings.MaterialReviewPeriodDisplayName(),
				Description = ResourceStrings.MaterialReviewPeriodDescription(),
				CategoryName = ResourceStrings.CategoryName_Inventory,
				DefaultString = default(InventoryReviewPeriod).ToString(),
				SwitchProperty = proploc,
				SwitchNumericCondition = SwitchNumericConditions.Equal,
			};
			propreviewperiod.SetSwitchValue(0.0);

			// Timer reference that only becomes active when ReviewPeriod's numeric value equals
			// 2.0; the variable name does not match the property it builds, which is
			// "ReviewTimerName".
			var proplotsizingresults = new ElementReferenceProperty("ReviewTimerName", typeof(TimerElement))
			{
				DisplayName = ResourceStrings.MaterialReviewTimerNameDisplayName(),
				Description = ResourceStrings.MaterialReviewTimerNameDescription(),
				CategoryName = ResourceStrings.CategoryName_Inventory,
				DefaultString = string.Empty,
				RequiredValue = false,
				SwitchProperty = propreviewperiod,
				SwitchNumericCondition = SwitchNumericConditions.Equal,
			};
			// Pairs with the Equal condition above, so this property is active for that single
			// ReviewPeriod value and hidden for every other one.
			proplotsizingresults.SetSwitchValue(2.0);

			// Replenishment policy settings, active whenever ReviewPeriod is not the enum's zero
			// value, that is, whenever the user picks any period other than the default.
			var propreplpolicy = new ReplenishmentPolicyDefinition("ReplenishmentPolicy")
			{
				DisplayName = ResourceStrings.MaterialReplenishmentPolicyDisplayName(),
				Description = ResourceStrings.MaterialReplenishmentPolicyDescription(),
				CategoryName = ResourceStrings.CategoryName_Inventory,
				SwitchProperty = propreviewperiod,
				SwitchNumericCondition = SwitchNumericConditions.NotEqual,
			};
			propreplpolicy.SetSwitchValue(0.0);

			// Flag for logging reviews; uses the same NotEqual-0.0 switch on ReviewPeriod, so it
			// is hidden while no review period is set.
			var proplogreviews = new BooleanPropertyDefinition("LogInventoryReviews")
			{
				DisplayName = ResourceStrings.MaterialLogInventoryReviewsDisplayName(),
				Description = ResourceStrings.MaterialLogInventoryReviewsDescription(),
				CategoryName = ResourceStrings.CategoryName_Inventory,
				DefaultString = "False",
				SwitchProperty = propreviewperiod,
				SwitchNumericCondition = SwitchNumericConditions.NotEqual,
			};
			proplogreviews.SetSwitchValue(0.0);

			// Process to run on a replenishment order, again active only for a non-default
			// ReviewPeriod.
			var proponreviewprocess = new ElementReferenceProperty("OnReplenishmentOrderProcess", typeof(ProcessElement))
			{
				DisplayName = ResourceStrings.MaterialOnReplenishmentOrderProcessDisplayName(),
				Description = ResourceStrings.MaterialOnReplenishmentOrderProcessDescription(),
				CategoryName = ResourceStrings.CategoryName_Inventory,
				DefaultString = string.Empty,
				RequiredValue = false,
				SwitchProperty = propreviewperiod,
				SwitchNumericCondition = SwitchNumericConditions.NotEqual,
			};
			proponreviewprocess.SetSwitchValue(0.0);
			// Set after the initializer; this reference is configured so the chosen process cannot
			// be used with return values.
			proponreviewprocess.allowProcessReturnValues = false;


			// Bill of materials table, not switched by any other property, so it is available
			// whether or not inventory is location based.
			var propbom = new RepeatingPropertyDefinition("BillOfMaterials", this)
			{
				DisplayName = ResourceStrings.MaterialBillOfMaterialsDisplayName(),
				Description = ResourceStrings.MaterialBillOfMaterialsDescription(),
				CategoryName = ResourceStrings.CategoryName_Inventory,
				RequiredValue = false,
			};
			// The table opens expanded in the property view by default.
			propbom.SetExpandedByDefault(true);
			// Each row names a component; the reference is restricted to InventoryElement2
			// elements, i.e. other materials built by this definition.
			propbom.Definitions.Add(new ElementReferenceProperty("ComponentMaterialName", typeof(InventoryElement2))
			{
				DisplayName = ResourceStrings.MaterialComponentMaterialNameDisplayName(),
				Description = ResourceStrings.MaterialComponentMaterialNameDescription(),
				CategoryName = ResourceStrings.CategoryName_Inventory,
				DefaultString = string.Empty,
				RequiredValue = false,
			});

			// Quantity of the component per row, a real number defaulting to 1.0 (the constructor
			// argument and DefaultString agree).
			propbom.Definitions.Add(new NumericProperty("ComponentQuantity", NumericDataType.Real, "1.0")
			{
				DisplayName = ResourceStrings.MaterialComponentQuantityDisplayName(),
				Description = ResourceStrings.MaterialComponentQuantityDescription(),
				CategoryName = ResourceStrings.CategoryName_Inventory,
				DefaultString = "1.0",
			});


			// Physical characteristics follow; each numeric property gets a unit type so its value
			// is read in volume, weight or, for cost, currency units.
			var propvolume = new NumericProperty("VolumePerUnit", NumericDataType.Real)
			{
				DisplayName = ResourceStrings.MaterialVolumePerUnitDisplayName(),
				Description = ResourceStrings.MaterialVolumePerUnitDescription(),
				CategoryName = ResourceStrings.CategoryName_PhysicalCharacteristics,
				DefaultString = "1.0",
			};
			propvolume.SetUnitType(NumericProperty.NumericPropertyUnitType.Volume);

			var propweight = new NumericProperty("WeightPerUnit", NumericDataType.Real)
			{
				DisplayName = ResourceStrings.MaterialWeightPerUnitDisplayName(),
				Description = ResourceStrings.MaterialWeightPerUnitDescription(),
				CategoryName = ResourceStrings.CategoryName_PhysicalCharacteristics,
				DefaultString = "1.0",
			};
			propweight.SetUnitType(NumericProperty.NumericPropertyUnitType.Weight);

			// Capacity usage has no unit type set, unlike volume and weight, so its value is taken
			// as a plain number.
			var propcapacityusage = new NumericProperty("CapacityUsagePerUnit", NumericDataType.Real)
			{
				DisplayName = ResourceStrings.MaterialCapacityUsagePerUnitDisplayName(),
				Description = ResourceStrings.MaterialCapacityUsagePerUnitDescription(),
				CategoryName = ResourceStrings.CategoryName_PhysicalCharacteristics,
				DefaultString = "1.0",
			};

			// Cost per unit is an expression rather than a fixed number, defaulting to "0.0", with
			// currency as its unit type.
			var propcost = new ExpressionProperty("CostPerUnit")
			{
				DisplayName = ResourceStrings.MaterialCostPerUnitDisplayName(),
				Description = ResourceStrings.MaterialCostPerUnitDescription(),
				CategoryName = ResourceStrings.CategoryName_Financials,
				DefaultString = "0.0",
			};
			propcost.SetUnitType(NumericProperty.NumericPropertyUnitType.Currency);


			// Allocation ranking rule, active only while LocationBasedInventory equals 0.0; it
			// defaults to the zero member of QueueRanking.
			var proprankingrule = new EnumProperty("AllocationRankingRule", typeof(QueueRanking))
			{
				DisplayName = ResourceStrings.MaterialAllocationRankingRuleDisplayName(),
				Description = ResourceStrings.MaterialAllocationRankingRuleDescription(),
				CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
				DefaultString = default(QueueRanking).ToString(),
				SwitchProperty = proploc,
				SwitchNumericCondition = SwitchNumericConditions.Equal,
			};
			proprankingrule.SetSwitchValue(0.0);

			// Ranking expression nested under the ranking rule (ParentProperty) and active only
			// when the rule's numeric value is greater than 1.0; with the default zero rule it
			// stays hidden.
			var proprankingexpression = new ExpressionProperty("AllocationRankingExpression")
			{
				DisplayName = ResourceStrings.MaterialAllocationRankingExpressionDisplayName(),
				Description = ResourceStrings.MaterialAllocationRankingExpressionDescription(),
				CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
				DefaultString = "0.0",
				ParentProperty = proprankingrule,
				SwitchProperty = proprankingrule,
				SwitchNumericCondition = SwitchNumericConditions.GreaterThan,
			};
			proprankingexpression.SetSwitchValue(1.0);

			// Optional condition expression; empty by default, and RequiredValue false lets it
			// stay blank.
			var propassumeinfavail = new ExpressionProperty("AssumeInfiniteAvailabilityCondition")
			{
				DisplayName = ResourceStrings.MaterialAssumeInfiniteAvailabilityConditionDisplayName(),
				Description = ResourceStrings.MaterialAssumeInfiniteAvailabilityConditionDescription(),
				CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
				DefaultString = string.Empty,
				RequiredValue = false,
			};

			// Optional condition expression with the same empty, not-required defaults as the one
			// above.
			var propallowpartialalloc = new ExpressionProperty("AllowPartialAllocationCondition")
			{
				DisplayName = ResourceStrings.MaterialAllowPartialAllocationConditionDisplayName(),
				Description = ResourceStrings.MaterialAllowPartialAllocationConditionDescription(),
				CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
				DefaultString = string.Empty,
				RequiredValue = false,
			};

			// Backorder policy chooser, switched by LocationBasedInventory like the ranking rule;
			// the four backorder properties below are nested under it and switch on its member
			// names.
			var propallowbackorderpolicy = new EnumProperty("AllowBackorderPolicy", typeof(AllowBackorderPolicy))
			{
				DisplayName = ResourceStrings.MaterialAllowBackorderPolicyDisplayName(),
				Description = ResourceStrings.MaterialAllowBackorderPolicyDescription(),
				CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
				DefaultString = default(AllowBackorderPolicy).ToString(),
				SwitchProperty = proploc,
				SwitchNumericCondition = SwitchNumericConditions.Equal,
			};
			propallowbackorderpolicy.SetSwitchValue(0.0);

			// Shown only for BackorderBalkingAndReneging or BackorderAllRequests; SwitchValues is
			// a comma-separated list of enum names, so renaming an enum member changes which
			// values match. It has no CategoryName and sits under its parent.
			var propballkconditionorprob = new ExpressionProperty("BalkConditionOrProbability")
			{
				DisplayName = ResourceStrings.MaterialBalkConditionOrProbabilityDisplayName(),
				Description = ResourceStrings.MaterialBalkConditionOrProbabilityDescription(),
				ParentProperty = propallowbackorderpolicy,
				DefaultString = "0.0",
				SwitchProperty = propallowbackorderpolicy,
				SwitchValues = AllowBackorderPolicy.BackorderBalkingAndReneging.ToString() + "," + AllowBackorderPolicy.BackorderAllRequests.ToString(),
			};

			// Balk process reference, listed for three policies: BackorderAtStockout,
			// BackorderBalkingAndReneging and BackorderAllRequests, but not for the default
			// member.
			var proponbalkedatbackorder = new ElementReferenceProperty("OnBalkedAtBackorderProcess", typeof(ProcessElement))
			{
				DisplayName = ResourceStrings.MaterialOnBalkedAtBackorderProcessDisplayName(),
				Description = ResourceStrings.MaterialOnBalkedAtBackorderProcessDescription(),
				ParentProperty = propallowbackorderpolicy,
				DefaultString = string.Empty,
				RequiredValue = false,
				SwitchProperty = propallowbackorderpolicy,
				SwitchValues = AllowBackorderPolicy.BackorderAtStockout.ToString() + ","
														+ AllowBackorderPolicy.BackorderBalkingAndReneging.ToString() + ","
														+ AllowBackorderPolicy.BackorderAllRequests.ToString(),
				allowProcessReturnValues = false,
			};

			// Maximum wait time; unlike the others its switch and default are set after
			// construction rather than in the initializer.
			var propbackordermaxwaittime = new ExpressionProperty("BackorderMaxWaitTime")
			{
				DisplayName = ResourceStrings.MaterialBackorderMaxWaitTimeDisplayName(),
				Description = ResourceStrings.MaterialBackorderMaxWaitTimeDescription(),
				ParentProperty = propallowbackorderpolicy,
			};
			// Time unit type, with "Infinity" as default so a request with no limit set keeps
			// waiting.
			propbackordermaxwaittime.SetUnitType(NumericProperty.NumericPropertyUnitType.Time);
			propbackordermaxwaittime.DefaultString = "Infinity";
			propbackordermaxwaittime.SwitchProperty = propallowbackorderpolicy;
			// Active for the default policy member plus BackorderBalkingAndReneging and
			// BackorderAllRequests, so its set differs from the balk process set above by the
			// first entry.
			propbackordermaxwaittime.SwitchValues = default(AllowBackorderPolicy).ToString() + ","
														+ AllowBackorderPolicy.BackorderBalkingAndReneging.ToString() + ","
														+ AllowBackorderPolicy.BackorderAllRequests.ToString();

			// Renege process reference, switched by the same three policy names as
			// BackorderMaxWaitTime and, like the other process references, configured with
			// allowProcessReturnValues false.
			var proponrenegedatbackorder = new ElementReferenceProperty("OnRenegedBackorderProcess", typeof(ProcessElement))
			{
				DisplayName = ResourceStrings.MaterialOnRenegedBackorderProcessDisplayName(),
				Description = ResourceStrings.MaterialOnRenegedBackorderProcessDescription(),
				ParentProperty = propallowbackorderpolicy,
				DefaultString = string.Empty,
				RequiredValue = false,
				SwitchProperty = propallowbackorderpolicy,
				SwitchValues = default(AllowBackorderPolicy).ToString() + ","
														+ AllowBackorderPolicy.BackorderBalkingAndReneging.ToString() + ","
														+ AllowBackorderPolicy.BackorderAllRequests.ToString(),
				allowProcessReturnValues = false,
			};

			// Usage logging flag, defaulting to "False"; older files name it "LogUsage", which
			// GetPropertyForLoad maps here.
			var proplog = new BooleanPropertyDefinition("LogMaterialUsage")
			{
				DisplayName = ResourceStrings.MaterialLogMaterialUsageDisplayName(),
				Description = ResourceStrings.MaterialLogMaterialUsageDescription(),
				CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
				DefaultString = "False",
			};

			// Display color, defaulting to the color name "Green".
			var prop3d = new ColorProperty("DisplayColor")
			{
				DisplayName = ResourceStrings.MaterialDisplayColorDisplayName(),
				Description = ResourceStrings.MaterialDisplayColorDescription(),
				CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
				DefaultString = "Green",
			};



			// Registration happens only after every property exists, because several initializers
			// above reference earlier properties as SwitchProperty or ParentProperty. Each
			// property is added once, in this order.
			props.Add(proploc);
			props.Add(propquant);
			props.Add(reacquant);
			props.Add(propreviewperiod);
			props.Add(proplotsizingresults);
			props.Add(propreplpolicy);
			props.Add(proplogreviews);
			props.Add(proponreviewprocess);
			props.Add(propbom);
			props.Add(propvolume);
			props.Add(propweight);
			props.Add(propcapacityusage);
			props.Add(propcost);
			props.Add(proprankingrule);
			props.Add(proprankingexpression);
			props.Add(propassumeinfavail);
			props.Add(propallowpartialalloc);
			props.Add(propallowbackorderpolicy);
			props.Add(propballkconditionorprob);
			props.Add(proponbalkedatbackorder);
			props.Add(propbackordermaxwaittime);
			props.Add(proponrenegedatbackorder);
			props.Add(proplog);
			props.Add(prop3d);




			// State variables; QuantityInStock must stay the first appended state, because
			// StateForBinding returns index 0 for the old "QuantityAvailable" name.
			var qstate = new StateVariableDefinition("QuantityInStock", false, false)
			{
				Description = ResourceStrings.MaterialQuantityInStockDescription(),
			};
			var qstate2 = new StateVariableDefinition("QuantityOnOrder", false, false)
			{
				Description = ResourceStrings.MaterialQuantityOnOrderDescription(),
			};

			// Allocation queue state holding TokenStockAllocation items, typed as a material
			// allocation queue.
			var state = new QueueStateDefinition<TokenStockAllocation>("AllocationQueue", Containers.QueueStateType.MaterialAllocationQueue)
			{
				Description = ResourceStrings.MaterialAllocationQueueDescription(),
			};
			// Marks this queue state as removable.
			state.CanRemove = true;

			// Append order fixes the state indexes: 0 is QuantityInStock, 1 is QuantityOnOrder, 2
			// is AllocationQueue.
			GetStates().AppendState(qstate);
			GetStates().AppendState(qstate2);
			GetStates().AppendState(state);

		}

		/// <summary>
		/// Gets the cached MaterialDefinition for this metadata manager and makes a named instance
		/// from it; the cast holds because CreateInstance below always returns an
		/// InventoryElement2.
		/// </summary>
		public static InventoryElement2 FindDefinition(string name, ServiceContainer metadataManager) { return (InventoryElement2)ElementDefinition.GetCachedDefinition(typeof(MaterialDefinition), metadataManager).CreateInstance(name); }

		/// <summary>
		/// Instances of this definition are InventoryElement2 objects, matching CreateInstance.
		/// </summary>
		public override System.Type ElementType
		{
			get { return typeof(InventoryElement2); }
		}

		/// <summary>
		/// At run time each material gets an InventoryRunSpace, which is why every expression
		/// function below can cast its element argument to that type.
		/// </summary>
		public override System.Type RunSpaceType
		{
			get { return typeof(InventoryRunSpace); }
		}

		/// <summary>
		/// New instances are created with private scope.
		/// </summary>
		public override ObjectInstance CreateInstance(string name)
		{
			return new InventoryElement2(this, name, Dorvetec.DorvetecEnums.ElementScope.Private);
		}

		/// <summary>
		/// Maps property names from older saved files onto current definitions. Each check pairs a
		/// file version threshold with an old name, so newer files using the same name fall through
		/// to the base lookup. Example: a version 40 file with "RankingRule" resolves to
		/// AllocationRankingRule; a version 44 file with the same name goes to the base class.
		/// </summary>
		public override PropertyDefinition GetPropertyForLoad(string propertyName, XmlReadContext context)
		{
			// Files older than version 37 stored the bill of materials as "BillOfMaterial"; the
			// whole repeating group is returned.
			if (context.GetFileVersion() < 37 && StringExtensions.IsSameIgnoreCaseAlt(propertyName, "BillOfMaterial"))
			{
				return GetRootPropertyGroup().FindProperty("BillOfMaterials", FactoryFlag.Flag0);
			}

			// Shortage ranking properties were renamed
			if (context.GetFileVersion() < 44 && StringExtensions.IsSameIgnoreCaseAlt(propertyName, "RankingRule"))
			{
				return GetRootPropertyGroup().FindProperty("AllocationRankingRule", FactoryFlag.Flag0);
			}
			if (context.GetFileVersion() < 44 && StringExtensions.IsSameIgnoreCaseAlt(propertyName, "RankingExpression"))
			{
				return GetRootPropertyGroup().FindProperty("AllocationRankingExpression", FactoryFlag.Flag0);
			}
			// Before version 87 the logging flag was stored as "LogUsage".
			if (context.GetFileVersion() < 87 && StringExtensions.IsSameIgnoreCaseAlt(propertyName, "LogUsage"))
			{
				return GetRootPropertyGroup().FindProperty("LogMaterialUsage", FactoryFlag.Flag0);
			}
			// Before version 112 the name "AlllocationRankingExpression" was stored, with three
			// l's as written here, and it maps to AllocationRankingExpression.
			if (context.GetFileVersion() < 112 && StringExtensions.IsSameIgnoreCaseAlt(propertyName, "AlllocationRankingExpression"))
			{
				return GetRootPropertyGroup().FindProperty("AllocationRankingExpression", FactoryFlag.Flag0);
			}
			// Before version 123 the bill of materials columns had short names; both the bare name
			// and the "BillOfMaterials."-prefixed form resolve to the nested column inside the
			// repeating group.
			if (context.GetFileVersion() < 123)
			{
				if (StringExtensions.IsSameIgnoreCaseAlt(propertyName, "MaterialName") || StringExtensions.IsSameIgnoreCaseAlt(propertyName, "BillOfMaterials.MaterialName"))
				{
					// The cast relies on BillOfMaterials being registered as a
					// RepeatingPropertyDefinition in the constructor; the column is then found in
					// that group's own definitions, not the root group.
					return ((RepeatingPropertyDefinition)GetRootPropertyGroup().FindProperty("BillOfMaterials", FactoryFlag.Flag0)).Definitions.FindProperty("ComponentMaterialName", FactoryFlag.Flag0);
				}
			}
			// Same version threshold as above, this time for the quantity column.
			if (context.GetFileVersion() < 123)
			{
				if (StringExtensions.IsSameIgnoreCaseAlt(propertyName, "Quantity") || StringExtensions.IsSameIgnoreCaseAlt(propertyName, "BillOfMaterials.Quantity"))
				{
					return ((RepeatingPropertyDefinition)GetRootPropertyGroup().FindProperty("BillOfMaterials", FactoryFlag.Flag0)).Definitions.FindProperty("ComponentQuantity", FactoryFlag.Flag0);
				}
			}

			// Any name not matched above, or matched in a file at or past its threshold, is
			// resolved by the base definition.
			return base.GetPropertyForLoad(propertyName, context);
		}

		/// <summary>
		/// Lets bindings that use the older name "QuantityAvailable" reach the first appended
		/// state, QuantityInStock; other names go to the base.
		/// </summary>
		public override StateVariableDefinition StateForBinding(string stateName)
		{
			if (StringExtensions.IsSameIgnoreCaseAlt(stateName, "QuantityAvailable"))
			{
				return GetStates().GetStateAt(0);
			}

			return base.StateForBinding(stateName);
		}

		/// <summary>
		/// Statistic functions from here on all cast the run space to InventoryRunSpace and return
		/// a value computed by InventoryLogic; this one returns its average on-hand quantity.
		/// </summary>
		[Containers.ElementFunction("AverageQuantityInStock", IsStatisticFunction = true)]
		public static double AverageQuantityInStock(ElementRunSpace element, ExecutionContext context)
		{
			return ((InventoryRunSpace)element).InventoryLogic.AverageOnHandQuantity();
		}

		[Containers.ElementFunction("MinimumQuantityInStock", IsStatisticFunction = true)]
		public static double MinimumQuantityInStock(ElementRunSpace element, ExecutionContext context)
		{
			return ((InventoryRunSpace)element).InventoryLogic.MinimumOnHandQuantity();
		}

		[Containers.ElementFunction("MaximumQuantityInStock", IsStatisticFunction = true)]
		public static double MaximumQuantityInStock(ElementRunSpace element, ExecutionContext context)
		{
			return ((InventoryRunSpace)element).InventoryLogic.MaximumOnHandQuantity();
		}

		/// <summary>
		/// QuantityConsumed is answered by total withdrawn and QuantityProduced below by total
		/// received.
		/// </summary>
		[Containers.ElementFunction("QuantityConsumed", IsStatisticFunction = true)]
		public static double QuantityConsumed(ElementRunSpace element, ExecutionContext context)
		{
			return ((InventoryRunSpace)element).InventoryLogic.TotalWithdrawn();
		}

		[Containers.ElementFunction("QuantityProduced", IsStatisticFunction = true)]
		public static double QuantityProduced(ElementRunSpace element, ExecutionContext context)
		{
			return ((InventoryRunSpace)element).InventoryLogic.TotalReceived();
		}

		/// <summary>
		/// Not flagged as a statistic function, unlike the stock averages; returns the total
		/// requested quantity.
		/// </summary>
		[Containers.ElementFunction("QuantityReserved")]
		public static double QuantityReserved(ElementRunSpace element, ExecutionContext context)
		{
			return ((InventoryRunSpace)element).InventoryLogic.TotalRequested();
		}

		/// <summary>
		/// Takes one argument, the owner whose reserved quantity is asked for.
		/// </summary>
		[Containers.ElementFunction("QuantityReservedTo", new string[]
		{
			"owner"
		})]
		public static double QuantityReservedTo(ElementRunSpace element, ExecutionContext context, ExpressionValue[] arguments)
		{
			InventoryRunSpace runSpace = (InventoryRunSpace)element;
			// The argument is converted to an element and kept only if it is an ObjectRunSpace;
			// anything else becomes null.
			ObjectRunSpace owner = arguments[0].GetElement() as ObjectRunSpace;
			// A missing or wrong-type owner yields 0.0 rather than an error.
			if (owner == null)
			{
				return 0.0;
			}
			return runSpace.InventoryLogic.GetQuantityByOwner(owner);
		}

		/// <summary>
		/// First function in the "Pegged" namespace; the lot ID argument is read as a string.
		/// </summary>
		[Containers.FunctionNamespace("Pegged", 48)]
		[Containers.ElementFunction("Pegged.QuantityInStock", new string[]
		{
			"lotID"
		})]
		public static double PeggedQuantityInStock(ElementRunSpace element, ExecutionContext context, ExpressionValue[] arguments)
		{
			// A null lot string is replaced by an empty string before the lookup, so the logic
			// never receives null.
			return ((InventoryRunSpace)element).InventoryLogic.GetQuantityByLot(arguments[0].GetString() ?? string.Empty);
		}

		[Containers.ElementFunction("Pegged.QuantityReserved", new string[]
		{
			"lotID"
		})]
		public static double PeggedQuantityReserved(ElementRunSpace element, ExecutionContext context, ExpressionValue[] arguments)
		{
			// Pegged.QuantityReserved reads its lot argument the same way but asks InventoryLogic
			// by component rather than by lot.
			return ((InventoryRunSpace)element).InventoryLogic.GetQuantityByComponent(arguments[0].GetString() ?? string.Empty);
		}

		[Containers.ElementFunction("Pegged.QuantityReservedTo", new string[]
		{
			"owner",
			"lotID"
		})]
		public static double PeggedQuantityReservedTo(ElementRunSpace element, ExecutionContext context, ExpressionValue[] arguments)
		{
			InventoryRunSpace runSpace = (InventoryRunSpace)element;
			ObjectRunSpace owner = arguments[0].GetElement() as ObjectRunSpace;
			if (owner == null)
			{
				return 0.0;
			}
			// Only reached with a valid owner; a null lot again becomes an empty string.
			return runSpace.InventoryLogic.GetQuantityByOwnerAndLot(owner, arguments[1].GetString() ?? string.Empty);
		}

		/// <summary>
		/// Backorder figures: the current total here, and average, minimum and maximum statistics
		/// below.
		/// </summary>
		[Containers.ElementFunction("QuantityBackordered")]
		public static double QuantityBackordered(ElementRunSpace element, ExecutionContext context)
		{
			return ((InventoryRunSpace)element).InventoryLogic.TotalBackorderedQuantity();
		}

		[Containers.ElementFunction("AverageQuantityBackordered", IsStatisticFunction = true)]
		public static double AverageQuantityBackordered(ElementRunSpace element, ExecutionContext context)
		{
			return ((InventoryRunSpace)element).InventoryLogic.AverageBackorderedQuantity();
		}

		[Containers.ElementFunction("MinimumQuantityBackordered", IsStatisticFunction = true)]
		public static double MinimumQuantityBackordered(ElementRunSpace element, ExecutionContext context)
		{
			return ((InventoryRunSpace)element).InventoryLogic.MinimumBackorderedQuantity();
		}

		[Containers.ElementFunction("MaximumQuantityBackordered", IsStatisticFunction = true)]
		public static double MaximumQuantityBackordered(ElementRunSpace element, ExecutionContext context)
		{
			return ((InventoryRunSpace)element).InventoryLogic.MaximumBackorderedQuantity();
		}

		/// <summary>
		/// Demand namespace: order counts and quantities, balked and reneged counts, and two fill
		/// rates, each read directly from InventoryLogic.
		/// </summary>
		[Containers.FunctionNamespace("Demand", 45)]
		[Containers.ElementFunction("Demand.NumberOrders", IsStatisticFunction = true)]
		public static double DemandNumberOrders(ElementRunSpace element, ExecutionContext context)
		{
			return ((InventoryRunSpace)element).InventoryLogic.GetOrderCount();
		}

		[Containers.ElementFunction("Demand.QuantityDemanded", IsStatisticFunction = true)]
		public static double DemandQuantityDemanded(ElementRunSpace element, ExecutionContext context)
		{
			return ((InventoryRunSpace)element).InventoryLogic.GetOrderQuantity();
		}

		[Containers.ElementFunction("Demand.NumberBalked", IsStatisticFunction = true)]
		public static double DemandNumberBalked(ElementRunSpace element, ExecutionContext context)
		{
			return ((InventoryRunSpace)element).InventoryLogic.GetShortOrderCount();
		}

		[Containers.ElementFunction("Demand.QuantityBalked", IsStatisticFunction = true)]
		public static double DemandQuantityBalked(ElementRunSpace element, ExecutionContext context)
		{
			return ((InventoryRunSpace)element).InventoryLogic.GetShortOrderQuantity();
		}

		[Containers.ElementFunction("Demand.NumberReneged", IsStatisticFunction = true)]
		public static double DemandNumberReneged(ElementRunSpace element, ExecutionContext context)
		{
			return ((InventoryRunSpace)element).InventoryLogic.GetRemainingOrderCount();
		}

		[Containers.ElementFunction("Demand.QuantityReneged", IsStatisticFunction = true)]
		public static double DemandQuantityReneged(ElementRunSpace element, ExecutionContext context)
		{
			return ((InventoryRunSpace)element).InventoryLogic.GetRemainingOrderQuantity();
		}

		[Containers.ElementFunction("Demand.OrderFillRate", IsStatisticFunction = true)]
		public static double DemandOrderFillRate(ElementRunSpace element, ExecutionContext context)
		{
			return ((InventoryRunSpace)element).InventoryLogic.GetFillRate();
		}

		[Containers.ElementFunction("Demand.QuantityFillRate", IsStatisticFunction = true)]
		public static double DemandQuantityFillRate(ElementRunSpace element, ExecutionContext context)
		{
			return ((InventoryRunSpace)element).InventoryLogic.GetFillQuantityRate();
		}

		/// <summary>
		/// Stockout namespace: total time, percent of time, number of occurrences and average
		/// duration.
		/// </summary>
		[Containers.FunctionNamespace("Stockout", 45)]
		[Containers.ElementFunction("Stockout.TotalTime", IsStatisticFunction = true)]
		public static double StockoutTotalTime(ElementRunSpace element, ExecutionContext context)
		{
			return ((InventoryRunSpace)element).InventoryLogic.GetStockOutTime();
		}

		[Containers.ElementFunction("Stockout.PercentTime", IsStatisticFunction = true)]
		public static double StockoutPercentTime(ElementRunSpace element, ExecutionContext context)
		{
			return ((InventoryRunSpace)element).InventoryLogic.GetStockOutPercentage();
		}

		[Containers.ElementFunction("Stockout.NumberOccurrences", IsStatisticFunction = true)]
		public static double StockoutNumberOccurrences(ElementRunSpace element, ExecutionContext context)
		{
			return ((InventoryRunSpace)element).InventoryLogic.GetStockOutCount();
		}

		[Containers.ElementFunction("Stockout.AverageTime", IsStatisticFunction = true)]
		public static double StockoutAverageTime(ElementRunSpace element, ExecutionContext context)
		{
			return ((InventoryRunSpace)element).InventoryLogic.GetAverageStockOutDuration();
		}

		/// <summary>
		/// Reported in currency units through the attribute's UnitType; the deprecated
		/// MaterialCostCharged forwards here.
		/// </summary>
		[Containers.ElementFunction("UsageCostCharged", IsStatisticFunction = true, UnitType = UnitType.Currency)]
		public static double UsageCostCharged(ElementRunSpace element, ExecutionContext context)
		{
			return ((InventoryRunSpace)element).InventoryLogic.TotalCost();
		}

		[Containers.ElementFunction("InventoryPosition")]
		public static double InventoryPosition(ElementRunSpace element, ExecutionContext context)
		{
			return ((InventoryRunSpace)element).InventoryLogic.InventoryPosition();
		}

		/// <summary>
		/// Returns a reference to another inventory run space for a given site, typed through
		/// ElementReferenceReturnType.
		/// </summary>
		[Containers.ElementFunction("Inventory", new string[]
		{
			"site"
		}, ElementReferenceReturnType = typeof(InventoryDefinition))]
		public static ExpressionValue Inventory(ElementRunSpace element, ExecutionContext context, ExpressionValue[] arguments)
		{
			InventoryRunSpace runSpace = (InventoryRunSpace)element;
			// The site must be a FixedObjectRunSpace; other elements become null.
			FixedObjectRunSpace site = arguments[0].GetElement() as FixedObjectRunSpace;
			// A missing or wrong-type site gives a null result; otherwise the lookup goes through
			// FindRunSpace on this run space.
			return (ExpressionValue)(site != null ? runSpace.FindRunSpace(site) : null);
		}

		/// <summary>
		/// The functions from here to GreenZoneSize return nullable values from InventoryLogic; a
		/// null result is reported as NaN, so a missing value never turns into zero.
		/// </summary>
		[Containers.ElementFunction("QualifiedSpikeDemand")]
		public static double QualifiedSpikeDemand(ElementRunSpace element, ExecutionContext context)
		{
			return ((InventoryRunSpace)element).InventoryLogic.QualifiedSpikeDemand() ?? double.NaN;
		}

		[Containers.ElementFunction("NetFlowPosition")]
		public static double NetFlowPosition(ElementRunSpace element, ExecutionContext context)
		{
			return ((InventoryRunSpace)element).InventoryLogic.NetFlowPosition() ?? double.NaN;
		}

		[Containers.ElementFunction("RedZoneSize")]
		public static double RedZoneSize(ElementRunSpace element, ExecutionContext context)
		{
			return ((InventoryRunSpace)element).InventoryLogic.RedZoneSize() ?? double.NaN;
		}

		[Containers.ElementFunction("YellowZoneSize")]
		public static double YellowZoneSize(ElementRunSpace element, ExecutionContext context)
		{
			return ((InventoryRunSpace)element).InventoryLogic.YellowZoneSize() ?? double.NaN;
		}

		[Containers.ElementFunction("GreenZoneSize")]
		public static double GreenZoneSize(ElementRunSpace element, ExecutionContext context)
		{
			return ((InventoryRunSpace)element).InventoryLogic.GreenZoneSize() ?? double.NaN;
		}

		/// <summary>
		/// Exposes a single collection, "CurrentStockReservations", to expressions as stock
		/// reservation references.
		/// </summary>
		protected override IEnumerable<ITableSource> BuildExpressionResultCollectionProviders()
		{
			// The first delegate accepts every run space, the second takes the items from
			// InventoryLogic.Allocations, and the third converts each reservation into an
			// ExpressionValue.
			yield return new ChoiceProvider<StockReservation2>("CurrentStockReservations", ExpressionResultType.InventoryStockReservationReference,
				delegate (ElementRunSpace entity)
				{
					return true;
				},
				delegate (ElementRunSpace entity)
				{
					return ((InventoryRunSpace)entity).InventoryLogic.Allocations();
				},
				delegate (StockReservation2 reservation)
				{
					return (ExpressionValue)reservation;
				});
		}

		/// <summary>
		/// Deprecated names kept so older expressions still evaluate; each forwards to its current
		/// function and returns the same number.
		/// </summary>
		[Containers.DeprecatedElementFunction("AverageQuantityAvailable", IsStatisticFunction = true)]
		public static double AverageQuantityAvailable(ElementRunSpace element, ExecutionContext context)
		{
			return AverageQuantityInStock(element, context);
		}

		[Containers.DeprecatedElementFunction("MinimumQuantityAvailable", IsStatisticFunction = true)]
		public static double MinimumQuantityAvailable(ElementRunSpace element, ExecutionContext context)
		{
			return MinimumQuantityInStock(element, context);
		}

		[Containers.DeprecatedElementFunction("MaximumQuantityAvailable", IsStatisticFunction = true)]
		public static double MaximumQuantityAvailable(ElementRunSpace element, ExecutionContext context)
		{
			return MaximumQuantityInStock(element, context);
		}

		/// <summary>
		/// Forwards to UsageCostCharged and keeps the currency unit type, so old and new names
		/// report identical cost.
		/// </summary>
		[Containers.DeprecatedElementFunction("MaterialCostCharged", IsStatisticFunction = true, UnitType = UnitType.Currency)]
		public static double MaterialCostCharged(ElementRunSpace element, ExecutionContext context)
		{
			return UsageCostCharged(element, context);
		}
	}
}
