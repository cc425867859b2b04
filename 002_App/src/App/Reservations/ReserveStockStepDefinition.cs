/*
 * Defines a ReserveStock step and the run-time logic that reserves stock against an entity's
 * requirements. ReserveStockStep builds the property layout once: a repeating list of selection
 * rules, plus root settings for where to save results, quantity limits and which entity to use.
 * CreateInstance gives each placed step a ReserveStockInstance, whose BindToPropertyInstances
 * finds those properties by name and keeps them in fields. Execute then resolves the entity and
 * borrows a StockReservationRequest from the run's pool. It reserves against the entity's
 * requirements again and again, saves each reservation and may spawn a token for it. Finally it
 * returns the request to the pool and sends the token out the primary exit.
 */
using Allocation;
using AllocationModel;
using App.Inventory;
using Bindings;
using Calendars;
using Constraints;
using Definitions;
using Localization;
using LogExpressions;
using ModelElements;
using Nodes;
using Properties;
using Properties2;
using Storage;
using Tables;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using System;
using ElementRunSpace = LogExpressions.ElementRunSpace;

namespace App.Reservations
{
	[StepCategory("Regular")]
	internal class ReserveStockStep : SingletonStepDefinition<ReserveStockStep>
	{
		/// <summary>
		/// Registers the step under the name ReserveStock and hands the base a ("Reserved", "", "")
		/// tuple. It then renames the exit connector to Original and builds every property the
		/// instance binds by name later.
		/// </summary>
		public ReserveStockStep(ServiceContainer container) : base("ReserveStock", container, new Nullable<ValueTuple<string, string, string>>(new ValueTuple<string, string, string>("Reserved", "", "")))
		{
			SetDescription(ResourceStrings.StepDescriptionReserveStock());
			GetExitConnector().Name = "Original";
			// Each row of SelectionRules has its own phase, starting area, rule type and
			// conditions. Execute passes the bound row group as a whole to the request pool.
			RepeatingPropertyDefinition selectionRules = new RepeatingPropertyDefinition("SelectionRules", this)
			{
				DisplayName = ResourceStrings.ReserveStock_SelectionRules_DisplayName,
				Description = ResourceStrings.ReserveStock_SelectionRules_Description,
				CategoryName = ResourceStrings.CategoryName_BasicLogic,
				RequiredValue = false
			};
			// Rows get two groups, a primary one shown expanded and an advanced one shown
			// collapsed. Each row property points at its group by copying that group's Name into
			// its own CategoryName.
			PropertyGroup primaryGroupSetup = new PropertyGroup();
			primaryGroupSetup.Name = ResourceStrings.CategoryName_SelectionRule;
			primaryGroupSetup.Description = ResourceStrings.CategoryName_SelectionRule;
			primaryGroupSetup.InitiallyExpanded = true;
			PropertyGroup primaryGroup = primaryGroupSetup;
			selectionRules.Definitions.AddGroup(primaryGroup);
			PropertyGroup advancedGroupSetup = new PropertyGroup();
			advancedGroupSetup.Name = ResourceStrings.CategoryName_AdvancedOptions;
			advancedGroupSetup.Description = ResourceStrings.CategoryName_AdvancedOptions;
			advancedGroupSetup.InitiallyExpanded = false;
			PropertyGroup advancedGroup = advancedGroupSetup;
			selectionRules.Definitions.AddGroup(advancedGroup);
			// A new row starts with the phase expression 1.
			ExpressionProperty phaseNumber = new ExpressionProperty("PhaseNumber")
			{
				DisplayName = ResourceStrings.ReserveStock_PhaseNumber_DisplayName,
				Description = ResourceStrings.ReserveStock_PhaseNumber_Description,
				CategoryName = primaryGroup.Name,
				DefaultString = "1"
			};
			ElementReferenceProperty startingStorageAreaName = new ElementReferenceProperty("StartingStorageAreaName", typeof(StorageAreaInstance))
			{
				DisplayName = ResourceStrings.ReserveStock_StartingStorageAreaName_DisplayName,
				Description = ResourceStrings.ReserveStock_StartingStorageAreaName_Description,
				CategoryName = primaryGroup.Name,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			// RuleType defaults to AggregateAllOneReservation and SubRuleType to OneAtATime.
			// SubRuleType is the switch property for the three properties that follow it.
			EnumProperty ruleType = new EnumProperty("RuleType", typeof(StockSelectionRuleType))
			{
				DisplayName = ResourceStrings.ReserveStock_RuleType_DisplayName,
				Description = ResourceStrings.ReserveStock_RuleType_Description,
				CategoryName = primaryGroup.Name,
				DefaultString = StockSelectionRuleType.AggregateAllOneReservation.ToString()
			};
			EnumProperty subRuleType = new EnumProperty("SubRuleType", typeof(StockSelectionSubRuleType))
			{
				DisplayName = ResourceStrings.ReserveStock_SubRuleType_DisplayName,
				Description = ResourceStrings.ReserveStock_SubRuleType_Description,
				CategoryName = primaryGroup.Name,
				DefaultString = StockSelectionSubRuleType.OneAtATime.ToString()
			};
			ExpressionProperty selectionConditionSetup = new ExpressionProperty("SelectionCondition")
			{
				DisplayName = ResourceStrings.ReserveStock_SelectionCondition_DisplayName,
				Description = ResourceStrings.ReserveStock_SelectionCondition_Description,
				CategoryName = primaryGroup.Name,
				DefaultString = string.Empty,
				RequiredValue = false,
				SupportForeignStates = true
			};
			// SelectionCondition is tied to SubRuleType with an Equal test against 0.
			selectionConditionSetup.SwitchProperty = subRuleType;
			selectionConditionSetup.SwitchNumericCondition = SwitchNumericConditions.Equal;
			selectionConditionSetup.SetSwitchValue(0);
			ExpressionProperty selectionCondition = selectionConditionSetup;
			ExpressionProperty sortValueExpressionSetup = new ExpressionProperty("SortValueExpression")
			{
				DisplayName = ResourceStrings.ReserveStock_SortValueExpression_DisplayName,
				Description = ResourceStrings.ReserveStock_SortValueExpression_Description,
				CategoryName = primaryGroup.Name,
				DefaultString = "0.0",
				RequiredValue = false,
				SupportForeignStates = true
			};
			// SortValueExpression and SortOrder are both switched on SubRuleType equal to 1, so
			// they apply together. With its default of 0.0, every candidate gets the same sort
			// value until the expression is changed.
			sortValueExpressionSetup.SwitchProperty = subRuleType;
			sortValueExpressionSetup.SwitchNumericCondition = SwitchNumericConditions.Equal;
			sortValueExpressionSetup.SetSwitchValue(1);
			ExpressionProperty sortValueExpression = sortValueExpressionSetup;
			EnumProperty sortOrderSetup = new EnumProperty("SortOrder", typeof(SortOrder))
			{
				DisplayName = ResourceStrings.ReserveStock_SortOrder_DisplayName,
				Description = ResourceStrings.ReserveStock_SortOrder_Description,
				CategoryName = primaryGroup.Name,
				DefaultString = SortOrder.Ascending.ToString()
			};
			sortOrderSetup.SwitchProperty = subRuleType;
			sortOrderSetup.SwitchNumericCondition = SwitchNumericConditions.Equal;
			sortOrderSetup.SetSwitchValue(1);
			EnumProperty sortOrder = sortOrderSetup;
			// This condition and the next two go into the collapsed advanced group rather than the
			// primary one.
			ExpressionProperty skipSelectionRuleCondition = new ExpressionProperty("SkipSelectionRuleCondition")
			{
				DisplayName = ResourceStrings.ReserveBins_SkipSelectionRuleCondition_DisplayName,
				Description = ResourceStrings.ReserveBins_SkipSelectionRuleCondition_Description,
				CategoryName = advancedGroup.Name,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			ExpressionProperty stockRequirementCondition = new ExpressionProperty("StockRequirementCondition")
			{
				DisplayName = ResourceStrings.ReserveStock_StockRequirementCondition_DisplayName,
				Description = ResourceStrings.ReserveStock_StockRequirementCondition_Description,
				CategoryName = advancedGroup.Name,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			ExpressionProperty parentStorageAreaCondition = new ExpressionProperty("ParentStorageAreaCondition")
			{
				DisplayName = ResourceStrings.ReserveStock_ParentStorageAreaCondition_DisplayName,
				Description = ResourceStrings.ReserveStock_ParentStorageAreaCondition_Description,
				CategoryName = advancedGroup.Name,
				DefaultString = string.Empty,
				RequiredValue = false,
				SupportForeignStates = true
			};
			// Ten properties make up each selection rule row, and all switches are set before the
			// properties are added.
			selectionRules.Definitions.Add(phaseNumber);
			selectionRules.Definitions.Add(startingStorageAreaName);
			selectionRules.Definitions.Add(ruleType);
			selectionRules.Definitions.Add(subRuleType);
			selectionRules.Definitions.Add(selectionCondition);
			selectionRules.Definitions.Add(sortValueExpression);
			selectionRules.Definitions.Add(sortOrder);
			selectionRules.Definitions.Add(skipSelectionRuleCondition);
			selectionRules.Definitions.Add(stockRequirementCondition);
			selectionRules.Definitions.Add(parentStorageAreaCondition);
			// The three Save properties are assignable state references, each with a fixed
			// reference type. SaveReservation writes each reservation into
			// SaveStockReservationReference. SavePhaseNumber and SaveStartingStorageAreaReference
			// are passed to TryReserve along with each requirement.
			StateReferenceProperty saveStockReservationReferenceSetup = new StateReferenceProperty("SaveStockReservationReference")
			{
				DisplayName = ResourceStrings.ReserveStock_SaveStockReservationReference_DisplayName,
				Description = ResourceStrings.ReserveStock_SaveStockReservationReference_Description,
				CategoryName = ResourceStrings.CategoryName_BasicLogic,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			saveStockReservationReferenceSetup.SetReferenceType(StateReferenceType.StorageStockReservationReference);
			saveStockReservationReferenceSetup.SetIsAssignable(true);
			StateReferenceProperty saveStockReservationReference = saveStockReservationReferenceSetup;
			StateReferenceProperty savePhaseNumberSetup = new StateReferenceProperty("SavePhaseNumber")
			{
				DisplayName = ResourceStrings.ReserveStock_SavePhaseNumber_DisplayName,
				Description = ResourceStrings.ReserveStock_SavePhaseNumber_Description,
				CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			savePhaseNumberSetup.SetReferenceType(StateReferenceType.Numeric);
			savePhaseNumberSetup.SetIsAssignable(true);
			StateReferenceProperty savePhaseNumber = savePhaseNumberSetup;
			StateReferenceProperty saveStartingStorageAreaReferenceSetup = new StateReferenceProperty("SaveStartingStorageAreaReference")
			{
				DisplayName = ResourceStrings.ReserveBins_SaveStartingStorageAreaReference_DisplayName,
				Description = ResourceStrings.ReserveBins_SaveStartingStorageAreaReference_Description,
				CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			saveStartingStorageAreaReferenceSetup.SetReferenceType(StateReferenceType.StorageArea);
			saveStartingStorageAreaReferenceSetup.SetIsAssignable(true);
			StateReferenceProperty saveStartingStorageAreaReference = saveStartingStorageAreaReferenceSetup;
			// The quantity bounds default to the expressions 0 and Infinity, and both are passed
			// to TryReserve as expressions.
			ExpressionProperty minimumStockReservationQuantity = new ExpressionProperty("MinimumStockReservationQuantity")
			{
				DisplayName = ResourceStrings.ReserveStock_MinimumStockReservationQuantity_DisplayName,
				Description = ResourceStrings.ReserveStock_MinimumStockReservationQuantity_Description,
				CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
				DefaultString = "0"
			};
			ExpressionProperty maximumStockReservationQuantity = new ExpressionProperty("MaximumStockReservationQuantity")
			{
				DisplayName = ResourceStrings.ReserveStock_MaximumStockReservationQuantity_DisplayName,
				Description = ResourceStrings.ReserveStock_MaximumStockReservationQuantity_Description,
				CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
				DefaultString = "Infinity"
			};
			// EntityType defaults to EntityObject and is the switch for EntityObject, which is
			// tied to EntityType value 2.
			EnumProperty entityType = new EnumProperty("EntityType", typeof(StockEntityType))
			{
				DisplayName = ResourceStrings.ReserveStock_EntityType_DisplayName,
				Description = ResourceStrings.ReserveStock_EntityType_Description,
				CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
				DefaultString = StockEntityType.EntityObject.ToString()
			};
			ElementReferenceProperty entityObjectSetup = new ElementReferenceProperty("EntityObject")
			{
				DisplayName = ResourceStrings.ReserveStock_EntityObject_DisplayName,
				Description = ResourceStrings.ReserveStock_EntityObject_Description,
				CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			entityObjectSetup.SwitchProperty = entityType;
			entityObjectSetup.SetSwitchValue(2);
			ElementReferenceProperty entityObject = entityObjectSetup;
			// Only these eight go on the root; the ten row properties reach it through
			// selectionRules.
			GetRootPropertyGroup().Add(selectionRules);
			GetRootPropertyGroup().Add(saveStockReservationReference);
			GetRootPropertyGroup().Add(savePhaseNumber);
			GetRootPropertyGroup().Add(saveStartingStorageAreaReference);
			GetRootPropertyGroup().Add(minimumStockReservationQuantity);
			GetRootPropertyGroup().Add(maximumStockReservationQuantity);
			GetRootPropertyGroup().Add(entityType);
			GetRootPropertyGroup().Add(entityObject);
		}

		/// <summary>
		/// Each call builds a new ReserveStockInstance that shares this definition's Context.
		/// </summary>
		public override ObjectInstance CreateInstance(string name)
		{
			return new ReserveStockInstance(name, Context);
		}
	}
	internal class ReserveStockInstance : SeededDefinitionBase<ReserveStockStep>
	{
		/// <summary>
		/// These fields stay null until BindToPropertyInstances runs, and the getters below just
		/// return them. Execute and SaveReservation therefore rely on binding having happened
		/// first.
		/// </summary>
		private RepeatGroup selectionRules;

		private ConnectionArgument saveStockReservationReference;

		private ConnectionArgument savePhaseNumber;

		private ConnectionArgument saveStartingStorageAreaReference;

		private NumericExpression minimumStockReservationQuantity;

		private NumericExpression maximumStockReservationQuantity;

		private EnumGridProperty entityType;

		private ElementPropertyInstance entityObject;

		public RepeatGroup GetSelectionRules()
		{
			return selectionRules;
		}

		private void SetSelectionRules(RepeatGroup value)
		{
			selectionRules = value;
		}

		public ConnectionArgument GetSaveStockReservationReference()
		{
			return saveStockReservationReference;
		}

		private void SetSaveStockReservationReference(ConnectionArgument value)
		{
			saveStockReservationReference = value;
		}

		public ConnectionArgument GetSavePhaseNumber()
		{
			return savePhaseNumber;
		}

		private void SetSavePhaseNumber(ConnectionArgument value)
		{
			savePhaseNumber = value;
		}

		public ConnectionArgument GetSaveStartingStorageAreaReference()
		{
			return saveStartingStorageAreaReference;
		}

		private void SetSaveStartingStorageAreaReference(ConnectionArgument value)
		{
			saveStartingStorageAreaReference = value;
		}

		public NumericExpression GetMinimumStockReservationQuantity()
		{
			return minimumStockReservationQuantity;
		}

		private void SetMinimumStockReservationQuantity(NumericExpression value)
		{
			minimumStockReservationQuantity = value;
		}

		public NumericExpression GetMaximumStockReservationQuantity()
		{
			return maximumStockReservationQuantity;
		}

		private void SetMaximumStockReservationQuantity(NumericExpression value)
		{
			maximumStockReservationQuantity = value;
		}

		public EnumGridProperty GetEntityType()
		{
			return entityType;
		}

		private void SetEntityType(EnumGridProperty value)
		{
			entityType = value;
		}

		public ElementPropertyInstance GetEntityObject()
		{
			return entityObject;
		}

		private void SetEntityObject(ElementPropertyInstance value)
		{
			entityObject = value;
		}

		public ReserveStockInstance(string name, ServiceContainer container) : base(name, container)
		{
		}

		protected override void BindToPropertyInstances()
		{
			// Each lookup string must match the Name used in ReserveStockStep's constructor. Each
			// cast matches its definition kind: RepeatingPropertyDefinition binds as RepeatGroup,
			// StateReferenceProperty as ConnectionArgument, ExpressionProperty as
			// NumericExpression, EnumProperty as EnumGridProperty and ElementReferenceProperty as
			// ElementPropertyInstance.
			SetSelectionRules((RepeatGroup)propertyGroup.Find(property => property.Name == "SelectionRules", FactoryFlag.Flag0));
			SetSaveStockReservationReference((ConnectionArgument)propertyGroup.Find(property => property.Name == "SaveStockReservationReference", FactoryFlag.Flag0));
			SetSavePhaseNumber((ConnectionArgument)propertyGroup.Find(property => property.Name == "SavePhaseNumber", FactoryFlag.Flag0));
			SetSaveStartingStorageAreaReference((ConnectionArgument)propertyGroup.Find(property => property.Name == "SaveStartingStorageAreaReference", FactoryFlag.Flag0));
			SetMinimumStockReservationQuantity((NumericExpression)propertyGroup.Find(property => property.Name == "MinimumStockReservationQuantity", FactoryFlag.Flag0));
			SetMaximumStockReservationQuantity((NumericExpression)propertyGroup.Find(property => property.Name == "MaximumStockReservationQuantity", FactoryFlag.Flag0));
			SetEntityType((EnumGridProperty)propertyGroup.Find(property => property.Name == "EntityType", FactoryFlag.Flag0));
			SetEntityObject((ElementPropertyInstance)propertyGroup.Find(property => property.Name == "EntityObject", FactoryFlag.Flag0));
			// The base binding runs after this class's own fields are set.
			base.BindToPropertyInstances();
		}

		/// <summary>
		/// Reserves what it can for the resolved entity's requirements. Afterwards it sends the
		/// incoming token out the primary exit with true on every path, even when nothing was
		/// reserved or no entity was found.
		/// </summary>
		public override void Execute(TokenRunSpace2 executionContext)
		{
			// EntityType and EntityObject decide which entity is used. If the result is null or
			// has no ElementSlot, no request is acquired and the step goes straight to the primary
			// exit.
			TravelingEntity entity = ElementResolver.ResolveElementFromPropertyValue<TravelingEntity>((ExecutionContext)executionContext, GetEntityType(), GetEntityObject(), false, false);
			if (entity != null && entity.ElementSlot != null)
			{
				// The pool is given the entity, the token context and the bound SelectionRules
				// group. The request it returns is handed back through Release after the loop.
				StockReservationRequest request = ((ElementRunSpace)executionContext).GetRunContext().GetStockReservationRequestPool().Acquire(entity, executionContext, GetSelectionRules());
				// A successful reservation resets i to 0, so the scan starts again from the first
				// requirement. The loop ends when a full pass reserves nothing or when
				// request.Source is no longer this entity. For example, take A with 0 unreserved
				// and B with 5. i=0 skips A, then i=1 reserves on B and resets to 0. A is skipped
				// again and B is tried again. If B now has 0 unreserved or TryReserve fails, i
				// reaches 2 and the loop stops.
				int i = 0;
				while (entity == request.Source && i < entity.ElementSlot.Requirements().Count)
				{
					// TryReserve is called only when the requirement's unreserved quantity is
					// above 0. A false result or a null reservation both count as a miss.
					// Requirements() is read again at each use, so the count and items are current
					// after every reservation.
					if (entity.ElementSlot.Requirements()[i].GetUnreservedQuantity() > 0 && request.TryReserve(entity.ElementSlot.Requirements()[i], GetSavePhaseNumber(), GetSaveStartingStorageAreaReference(), GetMinimumStockReservationQuantity(), GetMaximumStockReservationQuantity(), out StockReservation reservation) && reservation != null)
					{
						// Each reservation is saved, and its token spawned, before the scan
						// restarts. Reservations are therefore handled one at a time, in the order
						// they are made.
						SaveReservation(executionContext, reservation);
						i = 0;
					}
					else
					{
						++i;
					}
				}
				((ElementRunSpace)executionContext).GetRunContext().GetStockReservationRequestPool().Release(request);
			}
			// Reached on every path, including when no entity or slot was found.
			PrimaryExit.Execute(executionContext, true);
		}

		/// <summary>
		/// Stores one reservation in the SaveStockReservationReference state. When the alternate
		/// exit has a destination, it also spawns a new token that leaves by that exit; the calling
		/// token stays in Execute's loop.
		/// </summary>
		private void SaveReservation(TokenRunSpace2 executionContext, StockReservation itemStockReservation)
		{
			VariableBinding binding = ElementResolver.ResolveStateOfType((ExecutionContext)executionContext, GetSaveStockReservationReference(), ElementResolver.StateValueDataType.StorageStockReservationReference);
			// The state is written only when the binding's status equals its default value. Any
			// other status skips the assignment but does not stop the spawn below.
			if (binding.GetStatus() == default)
			{
				StateAssignmentHelper.AssignStateVariable(executionContext, new ElementHandle<ConnectionArgument>(GetSaveStockReservationReference()), binding, itemStockReservation);
			}
			if (AlternateExit.HasDestination())
			{
				// The new token is spawned from the caller's owner and is passed this step. It
				// copies the caller's parent override, data source parent, pending transfer,
				// allocation and table row references, so each reservation gets its own token with
				// the same context.
				TokenRunSpace2 rerunExecutionContext = executionContext.GetOwner().SpawnToken(executionContext, this, executionContext.ParentOverride, executionContext.DataSourceParent, executionContext.GetPendingTransfer(), executionContext.Allocation, executionContext.tableRowReferences);
				AlternateExit.Execute(rerunExecutionContext, true);
			}
		}
	}
}
