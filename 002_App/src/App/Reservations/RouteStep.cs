/*
 * Defines a routing step and runs it for each token. The definition constructor builds the
 * editable properties, several of which switch on EntityType, SelectionGoal or the material
 * consumption choice, and it groups constraint logic and required materials as repeating rows;
 * CreateInstance yields a RouteStepInstance, which binds those properties by name. Execute
 * resolves the entity and routing group, gets a pooled node selector, rents a transfer request and
 * tries the transfer, sending the token on at once after a failed lookup, an empty candidate list
 * or an immediate success. The load overrides map older files' defaults and property names onto
 * the current ones.
 */
namespace App.Reservations
{
	/// <summary>
	/// Definition of the Route step.
	/// </summary>
    [Dorvetec.Containers.StepCategory("Node")]

    internal class RouteStep : global::Definitions.SingletonStepDefinition<RouteStep>
	{
        /// <summary>
        /// Constructor for step definition.
        /// </summary>
        /// <param name="projectRepository">Repository containing definition.</param>
        public RouteStep(global::Constraints.ServiceContainer projectRepository)
                : base("Route", projectRepository)
        {
			this.SetDescription(global::Localization.ResourceStrings.StepDescriptionRoute());

			// DefaultString holds the enum name as text, here "UseEntity"; EntityObject further
			// down uses this property as its switch.
			global::Storage.EnumProperty entityTypeListValueProp = new global::Storage.EnumProperty("EntityType", typeof(Dorvetec.DorvetecEnums.SetValueObjectType))
			{
				DisplayName = global::Localization.ResourceStrings.Route_EntityType_DisplayName,
				Description = global::Localization.ResourceStrings.Route_EntityType_Description,
                CategoryName = global::Localization.ResourceStrings.CategoryName_AdvancedOptions,
                DefaultString = Dorvetec.DorvetecEnums.SetValueObjectType.UseEntity.ToString(),
            };
			// EntityObject starts empty and is optional; Execute decides which entity to act on by
			// resolving it together with EntityType.
			global::LogExpressions.ElementReferenceProperty entityObjectProp = new global::LogExpressions.ElementReferenceProperty("EntityObject")
			{
				DisplayName = global::Localization.ResourceStrings.Route_EntityObject_DisplayName,
				Description = global::Localization.ResourceStrings.Route_EntityObject_Description,
                CategoryName = global::Localization.ResourceStrings.CategoryName_AdvancedOptions,
                DefaultString = string.Empty,
                RequiredValue = false,
                SwitchProperty = entityTypeListValueProp,
            };
            // Ties EntityObject to switch value 2 of EntityType; unlike most switched properties
            // further down, no SwitchNumericCondition is set for it.
            entityObjectProp.SetSwitchValue(2);
			// Only RoutingGroupElement objects can be referenced; although the value is not
			// required, Execute sends the token on through the primary exit without routing when
			// it does not resolve.
			global::LogExpressions.ElementReferenceProperty routingGroupProp = new global::LogExpressions.ElementReferenceProperty("RoutingGroupName", typeof(global::App.Inventory.RoutingGroupElement))
			{
				DisplayName = global::Localization.ResourceStrings.Route_RoutingGroupName_DisplayName,
				Description = global::Localization.ResourceStrings.Route_RoutingGroupName_Description,
                CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
                DefaultString = string.Empty,
                RequiredValue = false,
            };
            // SelectionGoal drives three dependents: SelectionValueExpression, SourceNode and
            // RandomNumberStream all name it as their switch property. It defaults to the text
            // "SelectRandomly".
            global::Storage.EnumProperty selectionGoalProp = new global::Storage.EnumProperty("SelectionGoal", typeof(Dorvetec.DorvetecEnums.NodeSelectionGoal))
            {
                DisplayName = global::Localization.ResourceStrings.Route_SelectionGoal_DisplayName,
                Description = global::Localization.ResourceStrings.Route_SelectionGoal_Description,
                CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
                DefaultString = Dorvetec.DorvetecEnums.NodeSelectionGoal.SelectRandomly.ToString(),
            };
            // SwitchValues concatenates enum names with a comma, giving the text
            // "Minimize,BasedOnValue", compared with EqualTo. SupportForeignStates is set only
            // here and on SelectionCondition.
            global::Storage.ExpressionProperty selectionValueExpressionProp = new global::Storage.ExpressionProperty("SelectionValueExpression")
            {
                DisplayName = global::Localization.ResourceStrings.Route_SelectionValueExpression_DisplayName,
                Description = global::Localization.ResourceStrings.Route_SelectionValueExpression_Description,
                ParentProperty = selectionGoalProp,
                DefaultString = "Candidate.Node.AssociatedStationOverload",
                RequiredValue = false,
                SupportForeignStates = true,
                SwitchProperty = selectionGoalProp,
                SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.EqualTo,
                SwitchValues = Dorvetec.DorvetecEnums.NodeSelectionGoal.Minimize + "," + Dorvetec.DorvetecEnums.NodeSelectionGoal.BasedOnValue,
            };
            // Same pattern as the value expression, here with the text
            // "BasedOnEstimates,SelectQuickest", so the source node is tied to those two goals.
            global::Definitions.NodePropertyDefinition sourceNodeProp = new global::Definitions.NodePropertyDefinition("SourceNode")
            {
                DisplayName = global::Localization.ResourceStrings.Route_SourceNode_DisplayName,
                Description = global::Localization.ResourceStrings.Route_SourceNode_Description,
                ParentProperty = selectionGoalProp,
                DefaultString = string.Empty,
                RequiredValue = false,
                SwitchProperty = selectionGoalProp,
                SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.EqualTo,
                SwitchValues = Dorvetec.DorvetecEnums.NodeSelectionGoal.BasedOnEstimates + "," + Dorvetec.DorvetecEnums.NodeSelectionGoal.SelectQuickest,
            };
            // Wait is the current default, which LoadOldDefaultValuesForLoadFrom replaces with
            // Follow for older files.
            global::Storage.EnumProperty blockedDestinationRuleProp = new global::Storage.EnumProperty("BlockedDestinationRule", typeof(Dorvetec.DorvetecEnums.BlockedRoutingRule))
            {
                DisplayName = global::Localization.ResourceStrings.Route_BlockedDestinationRule_DisplayName,
                Description = global::Localization.ResourceStrings.Route_BlockedDestinationRule_Description,
                CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
                DefaultString = Dorvetec.DorvetecEnums.BlockedRoutingRule.Wait.ToString(),
            };
            // Empty by default and optional; Execute passes it with the other selection settings
            // to the node selector.
            global::Storage.ExpressionProperty selectionConditionProp = new global::Storage.ExpressionProperty("SelectionCondition")
            {
                DisplayName = global::Localization.ResourceStrings.Route_SelectionCondition_DisplayName,
                Description = global::Localization.ResourceStrings.Route_SelectionCondition_Description,
                CategoryName = global::Localization.ResourceStrings.CategoryName_AdvancedOptions,
                DefaultString = string.Empty,
                RequiredValue = false,
                SupportForeignStates = true,
            };
            // Only this expression has infinity disallowed among the properties defined here.
            selectionConditionProp.SetInfinityAllowed(false);
            // A repeating group owned by this definition; its row layout comes from its own
            // Definitions list filled below, not from the root group.
            global::ModelElements.RepeatingPropertyDefinition routeConstraintLogicListProp = new global::ModelElements.RepeatingPropertyDefinition("RouteConstraintLogic", this)
			{
				DisplayName = global::Localization.ResourceStrings.Route_RouteConstraintLogic_DisplayName,
				Description = global::Localization.ResourceStrings.Route_RouteConstraintLogic_Description,
				CategoryName = global::Localization.ResourceStrings.CategoryName_AdvancedOptions,
				RequiredValue = false,
            };
            global::LogExpressions.ElementReferenceProperty constraintLogicNameProp = new global::LogExpressions.ElementReferenceProperty("ConstraintLogicName", typeof(global::App.Inventory.ConstraintLogicElement))
			{
				DisplayName = global::Localization.ResourceStrings.Route_ConstraintLogicName_DisplayName,
				Description = global::Localization.ResourceStrings.Route_ConstraintLogicName_Description,
                CategoryName = global::Localization.ResourceStrings.CategoryName_ConstraintLogic,
                DefaultString = string.Empty,
                RequiredValue = false,
            };
            // Each RouteConstraintLogic row therefore has one ConstraintLogicName column, which
            // references a ConstraintLogicElement.
            routeConstraintLogicListProp.Definitions.Add(constraintLogicNameProp);
            // Default text "0"; like SelectionValueExpression it switches on SelectionGoal, but
            // through the single switch value 4 set next rather than a SwitchValues list.
            global::Storage.ExpressionProperty randomNumberStreamProp = new global::Storage.ExpressionProperty("RandomNumberStream")
            {
                DisplayName = global::Localization.ResourceStrings.Route_RandomNumberStream_DisplayName,
                Description = global::Localization.ResourceStrings.Route_RandomNumberStream_Description,
                CategoryName = global::Localization.ResourceStrings.CategoryName_AdvancedOptions,
                DefaultString = "0",
                SwitchProperty = selectionGoalProp,
            };
            // Value 4 is the only switch value given; no SwitchNumericCondition is set, as with
            // EntityObject.
            randomNumberStreamProp.SetSwitchValue(4);
            // Required material rows are built from six column definitions that are added only
            // after all of them and their switch links are configured.
            global::ModelElements.RepeatingPropertyDefinition requiredMaterialsListProp = new global::ModelElements.RepeatingPropertyDefinition("RequiredMaterials", this)
            {
                DisplayName = global::Localization.ResourceStrings.Route_RequiredMaterials_DisplayName,
                Description = global::Localization.ResourceStrings.Route_RequiredMaterials_Description,
                CategoryName = global::Localization.ResourceStrings.CategoryName_MaterialRequirements,
                RequiredValue = false,
            };
            // Unlike RouteConstraintLogic, this group is marked to be expanded by default.
            requiredMaterialsListProp.SetExpandedByDefault(true);
            // Default text "DoNotConsumeDoNotReturn"; the site type, quantity and lot columns all
            // switch on this property with NotEqualTo.
            global::Storage.EnumProperty requiredMaterialActionListProp = new global::Storage.EnumProperty("RequiredMaterialConsumptionType", typeof(Dorvetec.DorvetecEnums.BOMActionRules))
            {
                DisplayName = global::Localization.ResourceStrings.Route_RequiredMaterialConsumptionType_DisplayName,
                Description = global::Localization.ResourceStrings.Route_RequiredMaterialConsumptionType_Description,
                CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
                DefaultString = Dorvetec.DorvetecEnums.BOMActionRules.DoNotConsumeDoNotReturn.ToString(),
            };
            // Four flags are passed with only the first two true.
            requiredMaterialActionListProp.SetVisibleValues(new[] { true, true, false, false });
            global::LogExpressions.ElementReferenceProperty requiredMaterialNameProp = new global::LogExpressions.ElementReferenceProperty("RequiredMaterialName", typeof(global::App.Inventory.InventoryElement2))
            {
                DisplayName = global::Localization.ResourceStrings.Route_RequiredMaterialName_DisplayName,
                Description = global::Localization.ResourceStrings.Route_RequiredMaterialName_Description,
                CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
                DefaultString = string.Empty,
                RequiredValue = false,
            };
            // Default text "Repository"; it switches on the consumption type and is itself the
            // switch for the site object, forming a two-level chain.
            global::Storage.EnumProperty inventorySiteTypeListProp = new global::Storage.EnumProperty("RequiredMaterialInventorySiteType", typeof(Dorvetec.DorvetecEnums.InventorySiteType))
            {
                DisplayName = global::Localization.ResourceStrings.Route_RequiredMaterialInventorySiteType_DisplayName,
                Description = global::Localization.ResourceStrings.Route_RequiredMaterialInventorySiteType_Description,
                CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
                DefaultString = Dorvetec.DorvetecEnums.InventorySiteType.Repository.ToString(),
                SwitchProperty = requiredMaterialActionListProp,
                SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.NotEqualTo,
            };
            // Switch value 2 here matches the value used for the quantity and lot columns, so all
            // three share one NotEqualTo condition on the consumption type.
            inventorySiteTypeListProp.SetSwitchValue(2);
            global::ModelElements.ObjectReferenceProperty inventorySiteProp = new global::ModelElements.ObjectReferenceProperty("RequiredMaterialSiteObjectName")
            {
                DisplayName = global::Localization.ResourceStrings.Route_RequiredMaterialSiteObjectName_DisplayName,
                Description = global::Localization.ResourceStrings.Route_RequiredMaterialSiteObjectName_Description,
                CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
                DefaultString = string.Empty,
                RequiredValue = false,
                SwitchProperty = inventorySiteTypeListProp,
                SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.EqualTo,
            };
            // The site object ties to the site type with EqualTo and switch value 3, so it depends
            // on a setting that itself depends on the consumption type.
            inventorySiteProp.SetSwitchValue(3);
            // Default text "1.0"; it shares the consumption-type switch with the site type and lot
            // columns.
            global::Storage.ExpressionProperty requiredMaterialQuantityProp = new global::Storage.ExpressionProperty("RequiredMaterialQuantity")
            {
                DisplayName = global::Localization.ResourceStrings.Route_RequiredMaterialQuantity_DisplayName,
                Description = global::Localization.ResourceStrings.Route_RequiredMaterialQuantity_Description,
                CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
                DefaultString = "1.0",
                SwitchProperty = requiredMaterialActionListProp,
                SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.NotEqualTo,
            };
            requiredMaterialQuantityProp.SetSwitchValue(2);
            global::Storage.ExpressionProperty requiredMaterialLotProp = new global::Storage.ExpressionProperty("RequiredMaterialLotID")
            {
                DisplayName = global::Localization.ResourceStrings.Route_RequiredMaterialLotID_DisplayName,
                Description = global::Localization.ResourceStrings.Route_RequiredMaterialLotID_Description,
                CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
                DefaultString = string.Empty,
                RequiredValue = false,
                SwitchProperty = requiredMaterialActionListProp,
                SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.NotEqualTo,
            };
            requiredMaterialLotProp.SetSwitchValue(2);
            // These column properties go only into the repeat group, never into the root group.
            requiredMaterialsListProp.Definitions.Add(requiredMaterialActionListProp);
            requiredMaterialsListProp.Definitions.Add(requiredMaterialNameProp);
            requiredMaterialsListProp.Definitions.Add(inventorySiteTypeListProp);
            requiredMaterialsListProp.Definitions.Add(inventorySiteProp);
            requiredMaterialsListProp.Definitions.Add(requiredMaterialQuantityProp);
            requiredMaterialsListProp.Definitions.Add(requiredMaterialLotProp);
            // Eleven top-level properties are registered; each name must match a lookup string in
            // BindToPropertyInstances, and each switch property is added before the properties
            // that depend on it.
            this.GetRootPropertyGroup().Add(entityTypeListValueProp);
            this.GetRootPropertyGroup().Add(entityObjectProp);
            this.GetRootPropertyGroup().Add(routingGroupProp);
            this.GetRootPropertyGroup().Add(selectionGoalProp);
            this.GetRootPropertyGroup().Add(selectionValueExpressionProp);
            this.GetRootPropertyGroup().Add(sourceNodeProp);
            this.GetRootPropertyGroup().Add(blockedDestinationRuleProp);
            this.GetRootPropertyGroup().Add(selectionConditionProp);
            this.GetRootPropertyGroup().Add(routeConstraintLogicListProp);
            this.GetRootPropertyGroup().Add(randomNumberStreamProp);
            this.GetRootPropertyGroup().Add(requiredMaterialsListProp);
		}

        /// <summary>
        /// Creates an instance using this definition-as-a-template.
        /// </summary>
        /// <param name="name">The name of the new instance.</param>
        /// <returns>The newly created instance.</returns>
        public override global::Bindings.ObjectInstance CreateInstance(string name)
		{
			// Every instance receives this definition's Context as its service container.
			return new RouteStepInstance(name, this.Context);
		}
	}

    /// <summary>
	/// Custom step instance, containing actual definition, property values, and the logic.
	/// </summary>
	internal class RouteStepInstance : global::Definitions.SeededDefinitionBase<RouteStep>
	{
        #region Instance bindings to step definition properties. Used to speed up execution.
		/// <summary>
		/// Each field starts null and is filled only by BindToPropertyInstances; Execute and the
		/// load overrides read them through the getters.
		/// </summary>
		private global::Storage.EnumGridProperty entityType;
		private global::LogExpressions.ElementPropertyInstance entityObject;
		private global::LogExpressions.ElementPropertyInstance routingGroupName;
		private global::Storage.EnumGridProperty selectionGoal;
		private global::Storage.NumericExpression selectionValueExpression;
		private global::Definitions.ItemSelectionValue sourceNode;
		private global::Storage.EnumGridProperty blockedDestinationRule;
		private global::Storage.NumericExpression selectionCondition;
		private global::Tables.RepeatGroup routeConstraintLogic;
		private global::Storage.NumericExpression randomNumberStream;
		private global::Tables.RepeatGroup requiredMaterials;
        #endregion

		/// <summary>
		/// No binding happens here; the fields stay null until BindToPropertyInstances runs.
		/// </summary>
		public RouteStepInstance(string name, global::Constraints.ServiceContainer projectRepository)
			: base(name, projectRepository)
		{
        }

		/// <summary>
		/// Looks up properties by name, binding to them to optimize future use.
		/// </summary>
		protected override void BindToPropertyInstances()
        {
			// Each lookup uses ordinal equality against the exact name given in the RouteStep
			// constructor; a property of another type yields null through the as cast instead of
			// an exception.
			this.SetEntityType(this.propertyGroup.Find(x => x.Name == "EntityType", global::AllocationModel.FactoryFlag.Flag0) as global::Storage.EnumGridProperty);
			this.SetEntityObject(this.propertyGroup.Find(x => x.Name == "EntityObject", global::AllocationModel.FactoryFlag.Flag0) as global::LogExpressions.ElementPropertyInstance);
			this.SetRoutingGroupName(this.propertyGroup.Find(x => x.Name == "RoutingGroupName", global::AllocationModel.FactoryFlag.Flag0) as global::LogExpressions.ElementPropertyInstance);
			this.SetSelectionGoal(this.propertyGroup.Find(x => x.Name == "SelectionGoal", global::AllocationModel.FactoryFlag.Flag0) as global::Storage.EnumGridProperty);
			this.SetSelectionValueExpression(this.propertyGroup.Find(x => x.Name == "SelectionValueExpression", global::AllocationModel.FactoryFlag.Flag0) as global::Storage.NumericExpression);
			this.SetSourceNode(this.propertyGroup.Find(x => x.Name == "SourceNode", global::AllocationModel.FactoryFlag.Flag0) as global::Definitions.ItemSelectionValue);
			this.SetBlockedDestinationRule(this.propertyGroup.Find(x => x.Name == "BlockedDestinationRule", global::AllocationModel.FactoryFlag.Flag0) as global::Storage.EnumGridProperty);
			this.SetSelectionCondition(this.propertyGroup.Find(x => x.Name == "SelectionCondition", global::AllocationModel.FactoryFlag.Flag0) as global::Storage.NumericExpression);
			// RouteConstraintLogic and RequiredMaterials bind to the whole repeat group, so their
			// column properties are never looked up one by one.
			this.SetRouteConstraintLogic(this.propertyGroup.Find(x => x.Name == "RouteConstraintLogic", global::AllocationModel.FactoryFlag.Flag0) as global::Tables.RepeatGroup);
			this.SetRandomNumberStream(this.propertyGroup.Find(x => x.Name == "RandomNumberStream", global::AllocationModel.FactoryFlag.Flag0) as global::Storage.NumericExpression);
			this.SetRequiredMaterials(this.propertyGroup.Find(x => x.Name == "RequiredMaterials", global::AllocationModel.FactoryFlag.Flag0) as global::Tables.RepeatGroup);
			// The base binding runs only after this class's own fields are set.
			base.BindToPropertyInstances();
		}

		/// <summary>
		/// Gets the EntityType value.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public global::Storage.EnumGridProperty EntityType()
		{
			// Returns the bound field, which is null before binding; the other getters below
			// behave the same way.
			return this.entityType;
		}

		/// <summary>
		/// Sets the EntityType value.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		private void SetEntityType(global::Storage.EnumGridProperty value)
		{
			// The setters are private, so only BindToPropertyInstances changes these bindings.
			this.entityType = value;
		}

		/// <summary>
		/// Gets the EntityObject value.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public global::LogExpressions.ElementPropertyInstance EntityObject()
		{
			return this.entityObject;
		}

		/// <summary>
		/// Sets the EntityObject value.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		private void SetEntityObject(global::LogExpressions.ElementPropertyInstance value)
		{
			this.entityObject = value;
		}

		/// <summary>
		/// Gets the RoutingGroupName value.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public global::LogExpressions.ElementPropertyInstance RoutingGroupName()
		{
			return this.routingGroupName;
		}

		/// <summary>
		/// Sets the RoutingGroupName value.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		private void SetRoutingGroupName(global::LogExpressions.ElementPropertyInstance value)
		{
			this.routingGroupName = value;
		}

		/// <summary>
		/// Gets the SelectionGoal value.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public global::Storage.EnumGridProperty SelectionGoal()
		{
			return this.selectionGoal;
		}

		/// <summary>
		/// Sets the SelectionGoal value.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		private void SetSelectionGoal(global::Storage.EnumGridProperty value)
		{
			this.selectionGoal = value;
		}

		/// <summary>
		/// Gets the SelectionValueExpression value.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public global::Storage.NumericExpression SelectionValueExpression()
		{
			return this.selectionValueExpression;
		}

		/// <summary>
		/// Sets the SelectionValueExpression value.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		private void SetSelectionValueExpression(global::Storage.NumericExpression value)
		{
			this.selectionValueExpression = value;
		}

		/// <summary>
		/// Gets the SourceNode value.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public global::Definitions.ItemSelectionValue SourceNode()
		{
			return this.sourceNode;
		}

		/// <summary>
		/// Sets the SourceNode value.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		private void SetSourceNode(global::Definitions.ItemSelectionValue value)
		{
			this.sourceNode = value;
		}

		/// <summary>
		/// Gets the BlockedDestinationRule value.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public global::Storage.EnumGridProperty BlockedDestinationRule()
		{
			return this.blockedDestinationRule;
		}

		/// <summary>
		/// Sets the BlockedDestinationRule value.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		private void SetBlockedDestinationRule(global::Storage.EnumGridProperty value)
		{
			this.blockedDestinationRule = value;
		}

		/// <summary>
		/// Gets the SelectionCondition value.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public global::Storage.NumericExpression SelectionCondition()
		{
			return this.selectionCondition;
		}

		/// <summary>
		/// Sets the SelectionCondition value.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		private void SetSelectionCondition(global::Storage.NumericExpression value)
		{
			this.selectionCondition = value;
		}

		/// <summary>
		/// Gets the RouteConstraintLogic value.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public global::Tables.RepeatGroup RouteConstraintLogic()
		{
			return this.routeConstraintLogic;
		}

		/// <summary>
		/// Sets the RouteConstraintLogic value.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		private void SetRouteConstraintLogic(global::Tables.RepeatGroup value)
		{
			this.routeConstraintLogic = value;
		}

		/// <summary>
		/// Gets the RandomNumberStream value.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public global::Storage.NumericExpression RandomNumberStream()
		{
			return this.randomNumberStream;
		}

		/// <summary>
		/// Sets the RandomNumberStream value.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		private void SetRandomNumberStream(global::Storage.NumericExpression value)
		{
			this.randomNumberStream = value;
		}

		/// <summary>
		/// Gets the RequiredMaterials value.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public global::Tables.RepeatGroup RequiredMaterials()
		{
			return this.requiredMaterials;
		}

		/// <summary>
		/// Sets the RequiredMaterials value.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		private void SetRequiredMaterials(global::Tables.RepeatGroup value)
		{
			this.requiredMaterials = value;
		}

		/// <summary>
		/// Executes when the step needs to run.
		/// </summary>
		/// <param name="executionContext">The process execution context.</param>
		public override void Execute(global::Definitions.TokenRunSpace2 executionContext)
		{
            // Resolves the entity from the EntityType and EntityObject pair as a TravelingEntity;
            // a null result means there is nothing to move.
            global::Nodes.TravelingEntity entityToMove = global::Properties.ElementResolver.ResolveElementFromPropertyValue<global::Nodes.TravelingEntity>(executionContext, this.EntityType(), this.EntityObject(), false, false);
            global::App.Inventory.RoutingGroupRunSpace routingGroup = global::Properties.ElementResolver.ResolveSpecificElement<global::App.Inventory.RoutingGroupRunSpace>(executionContext, this.RoutingGroupName(), false, false);
            // Either lookup failing sends the token straight on through the primary exit, before
            // any selector or transfer request is created.
            if (entityToMove == null || routingGroup == null)
            {
                PrimaryExit.Execute(executionContext, false);
                return;
            }

            // The selector is taken from a pool on the token's run context and receives every
            // selection setting, including SelectionCondition and BlockedDestinationRule.
            global::Steps2.NodeSelector nodeSelector = ((LogExpressions.ElementRunSpace)executionContext).GetRunContext().GetNodeSelectorPool().Acquire(executionContext, entityToMove, routingGroup, this.SelectionGoal(), this.SelectionValueExpression(), this.SourceNode(), this.RandomNumberStream(), this.SelectionCondition(), this.BlockedDestinationRule());
            // With no candidate nodes the selector is disposed here, since it has not been handed
            // to a transfer request, and the token leaves through the primary exit.
            if (nodeSelector.GetCandidatesView().Count == 0)
            {
                nodeSelector.Dispose();
                PrimaryExit.Execute(executionContext, false);
                return;
            }

            // The transfer request comes from the entity's own run context rather than the
            // token's, and is given the selector with the material and constraint-logic groups;
            // this method does not dispose the selector after this point.
            global::App.Experiments.TransferRequest transferRequest = entityToMove.GetRunContext().GetTransferRequestPool().Rent(nodeSelector, this.RequiredMaterials(), this.RouteConstraintLogic());
            // A true result ends the step like the earlier early exits: the request is disposed
            // and the token continues at once.
            if (transferRequest.TryTransfer(null))
            {
                transferRequest.Dispose();
                PrimaryExit.Execute(executionContext, false);
                return;
            }

            // When the transfer does not happen, Execute returns without calling the primary exit
            // and without disposing the request; if a blocker exists its constraints are
            // re-evaluated, and a null blocker is skipped by the null-conditional call.
            transferRequest.Blocker()?.UpdateAllConstraints();
		}

        /// <inheritdoc />
        public override void LoadOldDefaultValuesForLoadFrom(global::Xml.XmlReadContext loader)
        {
            // Example: a file of version 33 gets Follow as the default, while version 34 or newer
            // keeps Wait; the default is changed before the base method runs.
            if (loader.GetFileVersion() <= 33)
            {
                // Up to version 33, the default value for "BlockedDestinationRule" was "Follow", but now it is "Wait".
                // We need to set this value so that existing models that upgrade maintain the previous behavior.
                this.BlockedDestinationRule().DefaultValue = Dorvetec.DorvetecEnums.BlockedRoutingRule.Follow.ToString();
            }

            base.LoadOldDefaultValuesForLoadFrom(loader);
        }

        /// <inheritdoc />
        public override global::Properties2.PropertyInstance GetPropertyForLoad(string propName, global::Xml.XmlReadContext loader)
        {
            // Maps names from older files to current properties, each with its own version bound:
            // at version 47, "BlockedRoutingRule" maps to BlockedDestinationRule, but at version
            // 48 that name goes to the base lookup.
            if (loader.GetFileVersion() < 48 && global::ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(propName, "BlockedRoutingRule"))
            {
                return this.BlockedDestinationRule();
            }

            // "ObjectType" is read into EntityType only for files below version 78.
            if (loader.GetFileVersion() < 78 && global::ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(propName, "ObjectType"))
            {
                return this.EntityType();
            }

            // Example: a version 100 file still maps "SelectionExpression" to
            // SelectionValueExpression, since 100 is below 217.
            if (loader.GetFileVersion() < 217 && global::ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(propName, "SelectionExpression"))
            {
                return this.SelectionValueExpression();
            }

            // Every other name, and any old name from a new enough file, is resolved by the base
            // class.
            return base.GetPropertyForLoad(propName, loader);
        }
	}
}
