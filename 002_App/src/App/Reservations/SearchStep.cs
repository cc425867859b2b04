/*
 * Builds the design-time definition of a step named "Search" by registering its exits and
 * twenty-seven editable properties on the root property group. A collection-type enum property is
 * the hub: most source properties (entity type, object instance, list, queue state, table, node
 * list, transporter list, network and others) point to it through SwitchProperty with a numeric
 * switch value or a comma-joined list of enum names. The owner-type and resource-type properties
 * form a second tier, each with one property switched off it. A search-type enum plays the same
 * role for the expression and result settings used by sorting, summing and maximum searches.
 * CreateInstance turns each step usage into a SearchStep2 that shares the definition's Context.
 */
using Dorvetec.DorvetecEnums;
using App.Inventory;
using Bindings;
using Constraints;
using Definitions;
using Localization;
using LogExpressions;
using ModelElements;
using Steps;
using Storage;
using Tables;

namespace App.Reservations {
    using SPECIALTYPE = SearchCollectionType;
    using ListProperty = PropertyGrid.ListProperty;

    // Below is the step Definition class, which contains the metadata about the step (SearchStep2 is the step instance class)
    [Dorvetec.Containers.StepCategory("Common Steps", typeof(FindStep))]

    /// <summary>
    /// Search step definition
    /// </summary>
    internal class SearchStep : SingletonStepDefinition<SearchStep> {

        /// <summary>
        /// The base call receives the step name "Search", the service container and a (name,
        /// display name, description) tuple defining the "Found" exit. Every property object below
        /// is created locally and only joins the definition when it is added to the root group at
        /// the end.
        /// </summary>
        public SearchStep(ServiceContainer services)
            : base("Search", services, ("Found", ResourceStrings.SearchFoundExitDisplayName(), ResourceStrings.SearchFoundExitDescription())) {
            SetDescription(ResourceStrings.StepDescriptionSearch());

            // Whatever connector ExitConnector returns is relabelled in place after the base
            // constructor has run: its name becomes "Original" and its display texts come from the
            // Original resource strings.
            var originalExit = ExitConnector();
            originalExit.DisplayName = ResourceStrings.SearchOriginalExitDisplayName();
            originalExit.Description = ResourceStrings.SearchOriginalExitDescription();
            // The Name is a fixed literal while DisplayName and Description are localized, so the
            // name stays the same in every language.
            originalExit.Name = "Original";

            // Below we create various properties that are displayed to the users, to customize the step behavior
            var pCollectionType = new EnumProperty("CollectionType", typeof(SPECIALTYPE)) {
                DisplayName = ResourceStrings.SearchCollectionTypeDisplayName(), Description = ResourceStrings.SearchCollectionTypeDescription(), CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = SPECIALTYPE.EntityPopulation.ToString(),
            };

            // No DefaultString is set here; UseDefaultEntity is true instead, and RequiredValue
            // false lets the field stay blank.
            var pEntityType = new DynamicObjectReferenceProperty("EntityType") {
                DisplayName = ResourceStrings.SearchEntityTypeDisplayName(), Description = ResourceStrings.SearchEntityTypeDescription(), CategoryName = ResourceStrings.CategoryName_BasicLogic, UseDefaultEntity = true,
                RequiredValue = false, SwitchProperty = pCollectionType
            };
            // Links this property to pCollectionType with switch value 0. Each sibling on
            // pCollectionType gets its own number, except the table-related properties, which
            // share 2.
            pEntityType.SetSwitchValue(0.0d);

            var pObjectInstanceName = new ObjectReferenceProperty("ObjectInstanceName") {
                DisplayName = ResourceStrings.SearchObjectInstanceNameDisplayName(), Description = ResourceStrings.SearchObjectInstanceNameDescription(), CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = string.Empty, RequiredValue = false, SwitchProperty = pCollectionType,
            };
            // Switch value 12 on pCollectionType, distinct from every other value used in this
            // constructor.
            pObjectInstanceName.SetSwitchValue(12.0d);

            // ListProperty is the alias for PropertyGrid.ListProperty, and this one is restricted
            // to lists of ListType.Object.
            var pListObject = new ListProperty("ObjectListName", Dorvetec.ListType.Object) {
                DisplayName = ResourceStrings.SearchObjectListNameDisplayName(), Description = ResourceStrings.SearchObjectListNameDescription(), CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = string.Empty, RequiredValue = false, SwitchProperty = pCollectionType,
            };
            pListObject.SetSwitchValue(3.0d);

            var pQueueStateName = new StateReferenceProperty("QueueStateName") {
                DisplayName = ResourceStrings.SearchQueueStateNameDisplayName(), Description = ResourceStrings.SearchQueueStateNameDescription(), CategoryName = ResourceStrings.CategoryName_BasicLogic,
            };
            // Queue is the reference type here, unlike the save properties further down, which
            // refer to plain states.
            pQueueStateName.SetReferenceType(StateReferenceType.Queue);
            // These four assignments come after construction rather than in an initializer;
            // together they make the field optional with an empty default and give it switch value
            // 1.
            pQueueStateName.DefaultString = string.Empty;
            pQueueStateName.RequiredValue = false;
            pQueueStateName.SwitchProperty = pCollectionType;
            pQueueStateName.SetSwitchValue(1.0d);

            var pTable = new TableDefinition2("TableName") {
                DisplayName = ResourceStrings.SearchTableNameDisplayName(), Description = ResourceStrings.SearchTableNameDescription(), CategoryName = ResourceStrings.CategoryName_BasicLogic, DefaultString = string.Empty,
                RequiredValue = false, SwitchProperty = pCollectionType,
            };
            // Switch value 2 is also used by pSearchRelatedRows and pTableRowConflict, so these
            // three properties share one collection-type value.
            pTable.SetSwitchValue(2.0d);

            // A yes/no choice modelled as an EnumProperty over BooleanType with default True;
            // unlike its siblings it sets no RequiredValue.
            var pSearchRelatedRows = new EnumProperty("SearchRelatedRowsOnly", typeof(BooleanType)) {
                DisplayName = ResourceStrings.SearchSearchRelatedRowsOnlyDisplayName(), Description = ResourceStrings.SearchSearchRelatedRowsOnlyDescription(), CategoryName = ResourceStrings.CategoryName_BasicLogic, DefaultString = BooleanType.True.ToString(),
                SwitchProperty = pCollectionType,
            };
            pSearchRelatedRows.SetSwitchValue(2.0d);

            var pOwnerType = new EnumProperty("OwnerType", typeof(OwnerType)) {
                DisplayName = ResourceStrings.SearchOwnerTypeDisplayName(), Description = ResourceStrings.SearchOwnerTypeDescription(), CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = OwnerType.ThisObjectOwner.ToString(), SwitchProperty = pCollectionType,
            };
            // Switch value 6 on pCollectionType; pOwnerObject below depends on this property in
            // turn.
            pOwnerType.SetSwitchValue(6.0d);

            // SwitchProperty is pOwnerType, not pCollectionType, which makes a two-level chain:
            // collection type selects owner type, and owner type selects this property.
            var pOwnerObject = new ElementReferenceProperty("OwnerObject") {
                DisplayName = ResourceStrings.SearchOwnerObjectDisplayName(), Description = ResourceStrings.SearchOwnerObjectDescription(), CategoryName = ResourceStrings.CategoryName_BasicLogic, DefaultString = string.Empty,
                RequiredValue = false, SwitchProperty = pOwnerType,
            };
            // This 2 is compared against pOwnerType, so it is unrelated to the value 2 used with
            // pCollectionType for the table properties.
            pOwnerObject.SetSwitchValue(2.0d);

            var pNodeList = new NodeListPropertyDefinition("NodeListName") {
                DisplayName = ResourceStrings.SearchNodeListNameDisplayName(), Description = ResourceStrings.SearchNodeListNameDescription(), CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = string.Empty, RequiredValue = false, SwitchProperty = pCollectionType,
            };
            // Switch value 4 on pCollectionType.
            pNodeList.SetSwitchValue(4.0d);

            var pTransporterList = new TransporterListDefinition("TransporterListName") {
                DisplayName = ResourceStrings.SearchTransporterListNameDisplayName(), Description = ResourceStrings.SearchTransporterListNameDescription(), CategoryName = ResourceStrings.CategoryName_BasicLogic, DefaultString = string.Empty,
                RequiredValue = false, SwitchProperty = pCollectionType,
            };
            // Switch value 5 on pCollectionType.
            pTransporterList.SetSwitchValue(5.0d);

            // Instead of SetSwitchValue, SwitchValues takes a comma-joined list of enum names,
            // here "NodeInboundLinks,NodeOutboundLinks", so one property serves two collection
            // types. Interpolating the enum members keeps the string in step if they are renamed.
            var pNodeName = new NodePropertyDefinition("NodeName") {
                DisplayName = ResourceStrings.SearchNodeNameDisplayName(), Description = ResourceStrings.SearchNodeNameDescription(), CategoryName = ResourceStrings.CategoryName_BasicLogic, DefaultString = string.Empty,
                SwitchProperty = pCollectionType, SwitchValues = $"{SPECIALTYPE.NodeInboundLinks},{SPECIALTYPE.NodeOutboundLinks}",
                RequiredValue = false,
            };

            // The reference is limited to NetworkElement, defaults to
            // NetworkDefinition.GlobalScope and uses switch value 9.
            var pNetwork = new ElementReferenceProperty("NetworkName", typeof(NetworkElement)) {
                DisplayName = ResourceStrings.SearchNetworkNameDisplayName(), Description = ResourceStrings.SearchNetworkNameDescription(), CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = NetworkDefinition.GlobalScope, RequiredValue = false, SwitchProperty = pCollectionType,
            };
            pNetwork.SetSwitchValue(9.0d);

            // Uses the same name-list form as pNodeName: it is tied to the ResourcePool and Fleet
            // collection types and defaults to ResourceType.Resource.
            var pResourceType = new EnumProperty("ResourceType", typeof(ResourceType)) {
                DisplayName = ResourceStrings.SearchResourceTypeDisplayName(), Description = ResourceStrings.SearchResourceTypeDescription(), CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = ResourceType.Resource.ToString(), SwitchProperty = pCollectionType,
                SwitchValues = $"{SPECIALTYPE.ResourcePool},{SPECIALTYPE.Fleet}",
            };

            // Second tier again, switched by pResourceType rather than pCollectionType, mirroring
            // pOwnerObject.
            var pResourceObject = new ElementReferenceProperty("ResourceObject") {
                DisplayName = ResourceStrings.SearchResourceObjectDisplayName(), Description = ResourceStrings.SearchResourceObjectDescription(), CategoryName = ResourceStrings.CategoryName_BasicLogic, DefaultString = string.Empty,
                RequiredValue = false, SwitchProperty = pResourceType,
            };
            // This 2 is read against pResourceType's values, not against the collection type.
            pResourceObject.SetSwitchValue(2.0d);

            // Search property definitions
            var pSearchType = new EnumProperty("SearchType", typeof(SearchType)) {
                DisplayName = ResourceStrings.SearchSearchTypeDisplayName(), Description = ResourceStrings.SearchSearchTypeDescription(), CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = SearchType.Condition.ToString(),
            };

            // No SwitchProperty is set, so the match condition is not tied to pSearchType even
            // though Condition is the default search type. SupportForeignStates is true, as for
            // pSearchExpression.
            var pMatchCondition = new ExpressionProperty("MatchCondition") {
                DisplayName = ResourceStrings.SearchMatchConditionDisplayName(), Description = ResourceStrings.SearchMatchConditionDescription(), CategoryName = ResourceStrings.CategoryName_BasicLogic, DefaultString = string.Empty,
                RequiredValue = false, SupportForeignStates = true,
            };

            // The default is the expression text "0.0". The switch list expands to
            // "DescendingSort,AscendingSort,AttributeSum,MaximumValue", the four search types that
            // need a value per item.
            var pSearchExpression = new ExpressionProperty("SearchExpression") {
                DisplayName = ResourceStrings.SearchSearchExpressionDisplayName(), Description = ResourceStrings.SearchSearchExpressionDescription(), CategoryName = ResourceStrings.CategoryName_BasicLogic, DefaultString = "0.0",
                RequiredValue = false, SupportForeignStates = true, SwitchProperty = pSearchType,
                SwitchValues = $"{SearchType.DescendingSort},{SearchType.AscendingSort},{SearchType.AttributeSum},{SearchType.MaximumValue}",
            };

            // The default "Token.ReturnValue" is given as reference text for where the expression
            // result is stored.
            var pSaveSearchExprSum = new StateReferenceProperty("SaveSearchExpressionSum") {
                DisplayName = ResourceStrings.SearchSaveSearchExpressionSumDisplayName(), Description = ResourceStrings.SearchSaveSearchExpressionSumDescription(), CategoryName = ResourceStrings.CategoryName_BasicLogic, DefaultString = "Token.ReturnValue",
            };
            pSaveSearchExprSum.SetReferenceType(StateReferenceType.State);
            pSaveSearchExprSum.RequiredValue = false;
            // Being assignable marks this reference as a place the step writes to, not one it only
            // reads.
            pSaveSearchExprSum.SetIsAssignable(true);
            pSaveSearchExprSum.SwitchProperty = pSearchType;
            // This is the same four-name list as pSearchExpression, so the result target appears
            // together with the expression that feeds it; a change to one list should be matched
            // in the other.
            pSaveSearchExprSum.SwitchValues = $"{SearchType.DescendingSort},{SearchType.AscendingSort},{SearchType.AttributeSum},{SearchType.MaximumValue}";

            // The default "1" is expression text, not a number, and no switch applies, so the
            // limit is available for every search type.
            var pLimit = new ExpressionProperty("Limit") {
                DisplayName = ResourceStrings.SearchLimitDisplayName(), Description = ResourceStrings.SearchLimitDescription(), CategoryName = ResourceStrings.CategoryName_BasicLogic, DefaultString = "1",
                RequiredValue = false,
            };

            // Indexing properties
            var pStartingIndex = new ExpressionProperty("StartingIndex") {
                DisplayName = ResourceStrings.SearchStartingIndexDisplayName(), Description = ResourceStrings.SearchStartingIndexDescription(), CategoryName = ResourceStrings.CategoryName_AdvancedOptions, DefaultString = string.Empty,
                RequiredValue = false,
            };

            // Like pStartingIndex, this is optional with an empty default and sits in the
            // AdvancedOptions category.
            var pEndingIndex = new ExpressionProperty("EndingIndex") {
                DisplayName = ResourceStrings.SearchEndingIndexDisplayName(), Description = ResourceStrings.SearchEndingIndexDescription(), CategoryName = ResourceStrings.CategoryName_AdvancedOptions, DefaultString = string.Empty,
                RequiredValue = false,
            };

            // Optional with an empty default, so storing the found index is opt-in.
            var pSaveIndexFound = new StateReferenceProperty("SaveIndexFound") {
                DisplayName = ResourceStrings.SearchSaveIndexFoundDisplayName(), Description = ResourceStrings.SearchSaveIndexFoundDescription(), CategoryName = ResourceStrings.CategoryName_AdvancedOptions, DefaultString = string.Empty,
            };
            // Same three-step setup as pSaveNumberFound: a state reference that is optional and
            // assignable.
            pSaveIndexFound.SetReferenceType(StateReferenceType.State);
            pSaveIndexFound.RequiredValue = false;
            pSaveIndexFound.SetIsAssignable(true);

            // Mirrors pSaveIndexFound for the count of items found.
            var pSaveNumberFound = new StateReferenceProperty("SaveNumberFound") {
                DisplayName = ResourceStrings.SearchSaveNumberFoundDisplayName(), Description = ResourceStrings.SearchSaveNumberFoundDescription(), CategoryName = ResourceStrings.CategoryName_AdvancedOptions, DefaultString = string.Empty,
            };
            pSaveNumberFound.SetReferenceType(StateReferenceType.State);
            pSaveNumberFound.RequiredValue = false;
            pSaveNumberFound.SetIsAssignable(true);

            // Unlike pSearchRelatedRows, this flag uses BooleanPropertyDefinition with the literal
            // default "True" rather than an enum.
            var pCopyOverTableRowRefs = new BooleanPropertyDefinition("CopyOverTableRowReferences") {
                DisplayName = ResourceStrings.SearchCopyOverTableRowReferencesDisplayName(), Description = ResourceStrings.SearchCopyOverTableRowReferencesDescription(), CategoryName = ResourceStrings.CategoryName_AdvancedOptions, DefaultString = "True",
            };

            // Defaults to SetTableRowConflictResolution.IgnoreDuplicates.
            var pTableRowConflict = new EnumProperty("SetTableRowConflictResolution", typeof(SetTableRowConflictResolution)) {
                DisplayName = ResourceStrings.SearchSetTableRowConflictResolutionDisplayName(), Description = ResourceStrings.SearchSetTableRowConflictResolutionDescription(), CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
                DefaultString = SetTableRowConflictResolution.IgnoreDuplicates.ToString(), SwitchProperty = pCollectionType,
            };
            // Shares switch value 2 with pTable and pSearchRelatedRows.
            pTableRowConflict.SetSwitchValue(2.0d);

            // Defaults to SearchTokenWaitAction.Wait and has no switch, so it applies to every
            // collection type.
            var pTokenWaitAction = new EnumProperty("TokenWaitAction", typeof(SearchTokenWaitAction)) {
                DisplayName = ResourceStrings.SearchTokenWaitActionDisplayName(), Description = ResourceStrings.SearchTokenWaitActionDescription(), CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
                DefaultString = SearchTokenWaitAction.Wait.ToString(),
            };

            // Each of the twenty-seven properties created above is added exactly once, in creation
            // order, and pCollectionType and pSearchType come before the properties that switch on
            // them. A property built above but left out of this list would not be part of the root
            // group.
            GetRootPropertyGroup().Add(pCollectionType);
            GetRootPropertyGroup().Add(pEntityType);
            GetRootPropertyGroup().Add(pObjectInstanceName);
            GetRootPropertyGroup().Add(pListObject);
            GetRootPropertyGroup().Add(pQueueStateName);
            GetRootPropertyGroup().Add(pTable);
            GetRootPropertyGroup().Add(pSearchRelatedRows);
            GetRootPropertyGroup().Add(pOwnerType);
            GetRootPropertyGroup().Add(pOwnerObject);
            GetRootPropertyGroup().Add(pNodeList);
            GetRootPropertyGroup().Add(pTransporterList);
            GetRootPropertyGroup().Add(pNodeName);
            GetRootPropertyGroup().Add(pNetwork);
            GetRootPropertyGroup().Add(pResourceType);
            GetRootPropertyGroup().Add(pResourceObject);
            GetRootPropertyGroup().Add(pSearchType);
            GetRootPropertyGroup().Add(pMatchCondition);
            GetRootPropertyGroup().Add(pSearchExpression);
            GetRootPropertyGroup().Add(pSaveSearchExprSum);
            GetRootPropertyGroup().Add(pLimit);
            GetRootPropertyGroup().Add(pStartingIndex);
            GetRootPropertyGroup().Add(pEndingIndex);
            GetRootPropertyGroup().Add(pSaveIndexFound);
            GetRootPropertyGroup().Add(pSaveNumberFound);
            GetRootPropertyGroup().Add(pCopyOverTableRowRefs);
            GetRootPropertyGroup().Add(pTableRowConflict);
            // The last addition. pTokenWaitAction, like the other advanced options, follows all
            // the BasicLogic properties.
            GetRootPropertyGroup().Add(pTokenWaitAction);
        }


        /// <summary>
        /// Create instance
        /// </summary>
        /// <param name="p">The step process name</param>
        /// <returns></returns>
        public override ObjectInstance CreateInstance(string p) => new SearchStep2(p, Context);

    }    // class SearchStep



}
