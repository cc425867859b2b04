/*
 * Defines a step that reserves storage stock for a traveling entity and passes the token on. The
 * definition's constructor builds the property tree: a repeating group of selection rules, three
 * assignable states to save results into, minimum and maximum quantity expressions, and the choice
 * of entity. The instance binds those properties by the same names in BindToPropertyInstances, and
 * Execute relies on them. Execute resolves the entity, takes a reservation request from the run
 * context's pool, and reserves against the element slot's requirements one at a time. Each success
 * goes through SaveReservation, then the request goes back to the pool and the original token
 * leaves by the primary exit.
 */
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using App.Inventory;
using Allocation;
using AllocationModel;
using Bindings;
using Constraints;
using Localization;
using LogExpressions;
using ModelElements;
using Nodes;
using Properties;
using Properties2;
using Resources2;
using Storage;
using Tables;
using StateReferenceProperty = Definitions.StateReferenceProperty;
using TokenRunSpace2 = Definitions.TokenRunSpace2;

namespace App.Reservations
{
	/// <summary>
	/// Step definition for reserving storage bins. The exit connector is renamed "Original", and
	/// the alternate exit "Reserved" carries a copy of the token for each reservation.
	/// </summary>
	[StepCategory("Regular")]
	class ReserveBinsStep : Definitions.SingletonStepDefinition<ReserveBinsStep>
	{
		/// <summary>
		/// The tuple passed to the base constructor declares the alternate exit. Every property
		/// name given in this constructor is a lookup key for
		/// ReserveBinsInstance.BindToPropertyInstances, so renaming one here without renaming it
		/// there leaves that instance field unbound.
		/// </summary>
		public ReserveBinsStep(ServiceContainer services)
			: base("ReserveBins", services, ("Reserved", "", ""))
		{
			this.SetDescription(ResourceStrings.StepDescriptionReserveBins());
			this.GetExitConnector().Name = "Original";
			// SelectionRules is a repeating definition, so each repetition carries its own copy of
			// the ten properties added to its Definitions below; none of them sit on the root
			// group.
			var selectionRules = new RepeatingPropertyDefinition("SelectionRules", this)
			{
				DisplayName = ResourceStrings.ReserveBins_SelectionRules_DisplayName,
				Description = ResourceStrings.ReserveBins_SelectionRules_Description,
				CategoryName = ResourceStrings.CategoryName_BasicLogic,
				RequiredValue = false
			};
			// Each rule property joins one of these two groups by setting its CategoryName to the
			// group's Name. The general group opens expanded and the advanced group opens
			// collapsed.
			var generalGroup = new PropertyGroup() { Name = ResourceStrings.CategoryName_SelectionRule, Description = ResourceStrings.CategoryName_SelectionRule, InitiallyExpanded = true };
			selectionRules.Definitions.AddGroup(generalGroup);
			var advancedGroup = new PropertyGroup() { Name = ResourceStrings.CategoryName_AdvancedOptions, Description = ResourceStrings.CategoryName_AdvancedOptions, InitiallyExpanded = false };
			selectionRules.Definitions.AddGroup(advancedGroup);
			// The default is the expression text "1", not a number, so each rule's phase number is
			// evaluated as an expression.
			var phaseNumber = new ExpressionProperty("PhaseNumber")
			{
				DisplayName = ResourceStrings.ReserveBinsPhaseNumberDisplayName(),
				Description = ResourceStrings.ReserveBinsPhaseNumberDescription(),
				CategoryName = generalGroup.Name,
				DefaultString = "1"
			};
			var startingStorageAreaName = new ElementReferenceProperty("StartingStorageAreaName", typeof(StorageAreaInstance))
			{
				DisplayName = ResourceStrings.ReserveBins_StartingStorageAreaName_DisplayName,
				Description = ResourceStrings.ReserveBins_StartingStorageAreaName_Description,
				CategoryName = generalGroup.Name,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			// FirstInFirstOut and Both are the starting values when a new rule is added.
			var ruleType = new EnumProperty("RuleType", typeof(StockSelectionRuleType))
			{
				DisplayName = ResourceStrings.ReserveBins_RuleType_DisplayName,
				Description = ResourceStrings.ReserveBinsRuleTypeDescription(),
				CategoryName = generalGroup.Name,
				DefaultString = StockSelectionRuleType.FirstInFirstOut.ToString()
			};
			var subRuleType = new EnumProperty("SubRuleType", typeof(StockSelectionSubRuleType))
			{
				DisplayName = ResourceStrings.ReserveBins_SubRuleType_DisplayName,
				Description = ResourceStrings.ReserveBins_SubRuleType_Description,
				CategoryName = generalGroup.Name,
				DefaultString = StockSelectionSubRuleType.Both.ToString()
			};
			// SupportForeignStates is set only on the selection condition, the sort value
			// expression and the parent storage area condition, not on the skip or stock
			// requirement conditions.
			var selectionCondition = new ExpressionProperty("SelectionCondition")
			{
				DisplayName = ResourceStrings.ReserveBins_SelectionCondition_DisplayName,
				Description = ResourceStrings.ReserveBins_SelectionCondition_Description,
				CategoryName = generalGroup.Name,
				DefaultString = string.Empty,
				RequiredValue = false
				,
				SupportForeignStates = true
			};
			// The selection condition is shown only when SubRuleType equals 0.
			selectionCondition.SwitchProperty = subRuleType;
			// The switch compares the numeric value of SubRuleType for equality, so the condition
			// appears for exactly one sub-rule value.
			selectionCondition.SwitchNumericCondition = SwitchNumericConditions.Equal;
			selectionCondition.SetSwitchValue(0d);
			var sortValueExpression = new ExpressionProperty("SortValueExpression")
			{
				DisplayName = ResourceStrings.ReserveBins_SortValueExpression_DisplayName,
				Description = ResourceStrings.ReserveBins_SortValueExpression_Description,
				CategoryName = generalGroup.Name,
				DefaultString = "0.0",
				RequiredValue = false
				,
				SupportForeignStates = true
			};
			// The sort value expression and the sort order below are shown only when SubRuleType
			// equals 1.
			sortValueExpression.SwitchProperty = subRuleType;
			// This uses the same equality test as the selection condition but with value 1, so the
			// selection condition and the sort settings are never shown together.
			sortValueExpression.SwitchNumericCondition = SwitchNumericConditions.Equal;
			sortValueExpression.SetSwitchValue(1d);
			var sortOrder = new EnumProperty("SortOrder", typeof(SortOrder))
			{
				DisplayName = ResourceStrings.ReserveBins_SortOrder_DisplayName,
				Description = ResourceStrings.ReserveBins_SortOrder_Description,
				CategoryName = generalGroup.Name,
				DefaultString = SortOrder.Ascending.ToString()
			};
			// The sort order is bound to the same switch as the sort value expression, so the two
			// always appear and disappear together.
			sortOrder.SwitchProperty = subRuleType;
			sortOrder.SwitchNumericCondition = SwitchNumericConditions.Equal;
			sortOrder.SetSwitchValue(1d);
			// The skip condition and the two conditions after it go into the collapsed advanced
			// group of each rule.
			var skipSelectionRuleCondition = new ExpressionProperty("SkipSelectionRuleCondition")
			{
				DisplayName = ResourceStrings.ReserveBins_SkipSelectionRuleCondition_DisplayName,
				Description = ResourceStrings.ReserveBins_SkipSelectionRuleCondition_Description,
				CategoryName = advancedGroup.Name,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			var stockRequirementCondition = new ExpressionProperty("StockRequirementCondition")
			{
				DisplayName = ResourceStrings.ReserveBins_StockRequirementCondition_DisplayName,
				Description = ResourceStrings.ReserveBins_StockRequirementCondition_Description,
				CategoryName = advancedGroup.Name,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			var parentStorageAreaCondition = new ExpressionProperty("ParentStorageAreaCondition")
			{
				DisplayName = ResourceStrings.ReserveBinsParentStorageAreaConditionDisplayName(),
				Description = ResourceStrings.ReserveBinsParentStorageAreaConditionDescription(),
				CategoryName = advancedGroup.Name,
				DefaultString = string.Empty,
				RequiredValue = false
			,
				SupportForeignStates = true
			};
			// The order of these Add calls sets the order of the properties inside each rule
			// repetition.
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
			// The three Save… properties are state references, not expressions: SetReferenceType
			// limits which state kind can be picked, and SetIsAssignable allows the step to write
			// into it.
			var saveStockReservationReference = new StateReferenceProperty("SaveStockReservationReference")
			{
				DisplayName = ResourceStrings.ReserveBins_SaveStockReservationReference_DisplayName,
				Description = ResourceStrings.ReserveBins_SaveStockReservationReference_Description,
				CategoryName = ResourceStrings.CategoryName_BasicLogic,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			// This reference type matches the StorageStockReservationReference data type that
			// SaveReservation asks for when it resolves this state.
			saveStockReservationReference.SetReferenceType(StateReferenceType.StorageStockReservationReference);
			saveStockReservationReference.SetIsAssignable(true);
			var savePhaseNumber = new StateReferenceProperty("SavePhaseNumber")
			{
				DisplayName = ResourceStrings.ReserveStock_SavePhaseNumber_DisplayName,
				Description = ResourceStrings.ReserveStock_SavePhaseNumber_Description,
				CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			// SavePhaseNumber and SaveStartingStorageAreaReference are not written in this file.
			// Execute passes them to TryReserve with each requirement.
			savePhaseNumber.SetReferenceType(StateReferenceType.Real);
			savePhaseNumber.SetIsAssignable(true);
			var saveStartingStorageAreaReference = new StateReferenceProperty("SaveStartingStorageAreaReference")
			{
				DisplayName = ResourceStrings.ReserveBins_SaveStartingStorageAreaReference_DisplayName,
				Description = ResourceStrings.ReserveBins_SaveStartingStorageAreaReference_Description,
				CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			saveStartingStorageAreaReference.SetReferenceType(StateReferenceType.Element);
			saveStartingStorageAreaReference.SetIsAssignable(true);
			// Both quantity bounds are expression strings, "0" and "Infinity", evaluated through
			// TryReserve for each requirement rather than once per step.
			var minimumStockReservationQuantity = new ExpressionProperty("MinimumStockReservationQuantity")
			{
				DisplayName = ResourceStrings.ReserveBinsMinimumStockReservationQuantityDisplayName(),
				Description = ResourceStrings.ReserveBinsMinimumStockReservationQuantityDescription(),
				CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
				DefaultString = "0"
			};
			var maximumStockReservationQuantity = new ExpressionProperty("MaximumStockReservationQuantity")
			{
				DisplayName = ResourceStrings.ReserveBinsMaximumStockReservationQuantityDisplayName(),
				Description = ResourceStrings.ReserveBinsMaximumStockReservationQuantityDescription(),
				CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
				DefaultString = "Infinity"
			};
			// Execute passes EntityType together with EntityObject to
			// ElementResolver.ResolveElementFromPropertyValue to pick which traveling entity is
			// reserved for.
			var entityType = new EnumProperty("EntityType", typeof(StockEntityType))
			{
				DisplayName = ResourceStrings.ReserveBinsEntityTypeDisplayName(),
				Description = ResourceStrings.ReserveBinsEntityTypeDescription(),
				CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
				DefaultString = StockEntityType.EntityObjectContainer.ToString()
			};
			var entityObject = new ElementReferenceProperty("EntityObject")
			{
				DisplayName = ResourceStrings.ReserveBinsEntityObjectDisplayName(),
				Description = ResourceStrings.ReserveBinsEntityObjectDescription(),
				CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			// The entity object is shown only when EntityType equals 2.
			entityObject.SwitchProperty = entityType;
			entityObject.SetSwitchValue(2d);
			// Only these eight properties are top-level. The rule properties reach the instance
			// through the SelectionRules repeat group.
			this.GetRootPropertyGroup().Add(selectionRules);
			this.GetRootPropertyGroup().Add(saveStockReservationReference);
			this.GetRootPropertyGroup().Add(savePhaseNumber);
			this.GetRootPropertyGroup().Add(saveStartingStorageAreaReference);
			this.GetRootPropertyGroup().Add(minimumStockReservationQuantity);
			this.GetRootPropertyGroup().Add(maximumStockReservationQuantity);
			this.GetRootPropertyGroup().Add(entityType);
			this.GetRootPropertyGroup().Add(entityObject);
		}
		/// <summary>
		/// The definition's Context is passed as the instance's service container.
		/// </summary>
		public override ObjectInstance CreateInstance(string name) { return new ReserveBinsInstance(name, this.Context); }
	}

    /// <summary>
    /// Runtime instance: resolves the entity, reserves against its stock entries one by one, saves
    /// each reservation and sends a token copy out through the alternate exit.
    /// </summary>
    class ReserveBinsInstance : Definitions.SeededDefinitionBase<ReserveBinsStep>
    {
        /// <summary>
        /// Each field holds a property instance bound by name. The private setters mean only
        /// BindToPropertyInstances assigns them.
        /// </summary>
        private RepeatGroup selectionRules;
        private ConnectionArgument saveStockReservationReference;
        private ConnectionArgument savePhaseNumber;
        private ConnectionArgument saveStartingStorageAreaReference;
        private NumericExpression minimumStockReservationQuantity;
        private NumericExpression maximumStockReservationQuantity;
        private EnumGridProperty entityType;
        private ElementPropertyInstance entityObject;
        public ReserveBinsInstance(string name, ServiceContainer services) : base(name, services) { }
        /// <summary>
        /// Each lookup uses a direct cast, so a property found under the right name but of another
        /// type throws InvalidCastException. A name that is not found leaves the field null. The
        /// base method is called after the fields are set.
        /// </summary>
        protected override void BindToPropertyInstances()
        {
            this.SelectionRules = (RepeatGroup)propertyGroup.Find(property => property.Name == "SelectionRules", FactoryFlag.Flag0);
            this.SaveStockReservationReference = (ConnectionArgument)propertyGroup.Find(property => property.Name == "SaveStockReservationReference", FactoryFlag.Flag0);
            this.SavePhaseNumber = (ConnectionArgument)propertyGroup.Find(property => property.Name == "SavePhaseNumber", FactoryFlag.Flag0);
            this.SaveStartingStorageAreaReference = (ConnectionArgument)propertyGroup.Find(property => property.Name == "SaveStartingStorageAreaReference", FactoryFlag.Flag0);
            this.MinimumStockReservationQuantity = (NumericExpression)propertyGroup.Find(property => property.Name == "MinimumStockReservationQuantity", FactoryFlag.Flag0);
            this.MaximumStockReservationQuantity = (NumericExpression)propertyGroup.Find(property => property.Name == "MaximumStockReservationQuantity", FactoryFlag.Flag0);
            this.EntityType = (EnumGridProperty)propertyGroup.Find(property => property.Name == "EntityType", FactoryFlag.Flag0);
            this.EntityObject = (ElementPropertyInstance)propertyGroup.Find(property => property.Name == "EntityObject", FactoryFlag.Flag0);
            base.BindToPropertyInstances();
        }
        /// <summary>
        /// SelectionRules is handed whole to the request pool, which reads the rule repetitions.
        /// This instance never walks them itself.
        /// </summary>
        public RepeatGroup SelectionRules
        {
            get { return this.selectionRules; }
            private set { this.selectionRules = value; }
        }
        public ConnectionArgument SaveStockReservationReference
        {
            get { return this.saveStockReservationReference; }
            private set { this.saveStockReservationReference = value; }
        }
        public ConnectionArgument SavePhaseNumber
        {
            get { return this.savePhaseNumber; }
            private set { this.savePhaseNumber = value; }
        }
        public ConnectionArgument SaveStartingStorageAreaReference
        {
            get { return this.saveStartingStorageAreaReference; }
            private set { this.saveStartingStorageAreaReference = value; }
        }
        public NumericExpression MinimumStockReservationQuantity
        {
            get { return this.minimumStockReservationQuantity; }
            private set { this.minimumStockReservationQuantity = value; }
        }
        public NumericExpression MaximumStockReservationQuantity
        {
            get { return this.maximumStockReservationQuantity; }
            private set { this.maximumStockReservationQuantity = value; }
        }
        public EnumGridProperty EntityType
        {
            get { return this.entityType; }
            private set { this.entityType = value; }
        }
        public ElementPropertyInstance EntityObject
        {
            get { return this.entityObject; }
            private set { this.entityObject = value; }
        }
        /// <summary>
        /// Control returns to the caller only after every alternate-exit copy has been executed and
        /// the primary exit has run.
        /// </summary>
        public override void Execute(Definitions.TokenRunSpace2 context)
        {
            // The two false flags are passed through unchanged to the resolver. A null result is
            // handled by the null-conditional check below.
            TravelingEntity entity = ElementResolver.ResolveElementFromPropertyValue<TravelingEntity>(context, this.EntityType, this.EntityObject, false, false);
            // Without an entity, or one with no element slot, nothing is reserved, but the token
            // still leaves by the primary exit.
            if (entity?.ElementSlot != null)
            {
                // The request comes from a pool on the run context and is handed back through
                // Release once the loop ends. It is tied to this entity, the token context and the
                // rule group.
                StockReservationRequest request = ((ElementRunSpace)context).GetRunContext().GetStockReservationRequestPool().Acquire(entity, context, this.SelectionRules);
                // Requirements() is called again on every test and access, so the loop always
                // reads the current list and its current count, not a snapshot.
                int index = 0;
                // The loop stops once the request no longer has this entity as its source. This
                // also covers a source changed by saving a reservation or by a token sent from the
                // alternate exit.
                while (entity == request.Source && index < entity.ElementSlot.Requirements().Count)
                {
                    // TryReserve fills this out variable only on the call made for the current
                    // index.
                    StockReservation reservation;
                    // Entries whose value is zero or less are passed over. The null check on
                    // reservation lets TryReserve succeed without handing back a reservation, and
                    // that case counts as a miss.
                    if (entity.ElementSlot.Requirements()[index].GetUnreservedQuantity() > 0d && request.TryReserve(entity.ElementSlot.Requirements()[index], this.SavePhaseNumber, this.SaveStartingStorageAreaReference, this.MinimumStockReservationQuantity, this.MaximumStockReservationQuantity, out reservation) && reservation != null)
                    {
                        // SaveReservation runs before the index reset and before the loop test.
                        // Any change it causes to the request's source or the requirement list is
                        // therefore seen on the very next check.
                        this.SaveReservation(context, reservation);
                        // After a successful reservation the scan restarts at the first entry,
                        // because reserving can change the list or the quantities. The loop ends
                        // only when a full pass reserves nothing or the source changes. For
                        // example, with entries A, B, C, a reservation on B restarts at A, and the
                        // loop ends only after A, B and C all miss.
                        index = 0;
                    }
                    else { index++; }
                }
                ((ElementRunSpace)context).GetRunContext().GetStockReservationRequestPool().Release(request);
            }
            // The original token always leaves by the primary exit, after any copies have gone out
            // through the alternate exit.
            PrimaryExit.Execute(context, true);
        }
        /// <summary>
        /// Stores the reservation in the configured state, then sends a copy of the token out
        /// through the alternate exit when it is connected.
        /// </summary>
        private void SaveReservation(Definitions.TokenRunSpace2 context, StockReservation reservation)
        {
            // The state is resolved anew for every reservation, so each copy of the token gets its
            // own assignment attempt.
            var binding = ElementResolver.ResolveStateOfType(context, this.SaveStockReservationReference, ElementResolver.StateValueDataType.StorageStockReservationReference);
            // The reservation is stored only when the state resolves with status 0; otherwise the
            // assignment is skipped, but the copy is still sent.
            if (binding.GetStatus() == 0) { StateAssignmentHelper.AssignStateVariable(context, new ElementHandle<ConnectionArgument>(this.SaveStockReservationReference), binding, reservation); }
            // One new token is created per reservation, carrying the parent, data source, pending
            // transfer and table row references of this context.
            if (AlternateExit.HasDestination()) { TokenRunSpace2 created = context.GetOwner().SpawnToken(context, this, context.ParentOverride, context.DataSourceParent, context.GetPendingTransfer(), context.Allocation, context.tableRowReferences); AlternateExit.Execute(created, true); }
        }
    }
}
