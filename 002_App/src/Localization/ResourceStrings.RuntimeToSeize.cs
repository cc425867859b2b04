/*
 * Exposes static accessors that each turn one fixed resource key into text by passing that key and
 * the shared resourceCulture value to Manager.GetString and returning the result unchanged. No
 * method takes arguments or keeps state of its own. Manager and resourceCulture are read at the
 * moment of each call, so the caller gets text for whatever culture is set at that time, and
 * nothing here caches a result. Most keys come in Description and DisplayName pairs for search and
 * seize step properties; the rest cover runtime error, runtime limit, scheduling edition and
 * second order state text.
 */
namespace Localization {
    internal partial class ResourceStrings {

        /// <summary>
        /// The key literal, not the method name, decides which entry comes back. Renaming the
        /// method leaves the returned text unchanged, while editing the literal points the method
        /// at a different entry.
        /// </summary>
        public static string RunnableProp() {
            return Manager.GetString("RunnableProp", resourceCulture);
        }

        /// <summary>
        /// Reads the RunnableProp key with a Description suffix. It is a separate lookup from
        /// RunnableProp, so fetching one text never fetches the other, and a caller that needs both
        /// makes two calls.
        /// </summary>
        public static string RunnablePropDescription() {
            return Manager.GetString("RunnablePropDescription", resourceCulture);
        }

        /// <summary>
        /// The RuntimeError_FullMessageDetails_ keys from here down to the Token variant share one
        /// prefix and differ only in their last segment. A caller picks a segment by calling the
        /// matching method, since no method here accepts a key or builds one.
        /// </summary>
        public static string RuntimeErrorFullMessageDetailsAssociatedObject() {
            return Manager.GetString("RuntimeError_FullMessageDetails_Associated_Object", resourceCulture);
        }

        public static string RuntimeErrorFullMessageDetailsContextObject() {
            return Manager.GetString("RuntimeError_FullMessageDetails_Context_Object", resourceCulture);
        }

        /// <summary>
        /// Entity, Item, Object and ObjectOrElement below are four distinct keys. ObjectOrElement
        /// is not the Object key with something appended at lookup time; it is its own literal and
        /// returns its own entry.
        /// </summary>
        public static string RuntimeErrorFullMessageDetailsEntity() {
            return Manager.GetString("RuntimeError_FullMessageDetails_Entity", resourceCulture);
        }

        public static string RuntimeErrorFullMessageDetailsItem() {
            return Manager.GetString("RuntimeError_FullMessageDetails_Item", resourceCulture);
        }

        public static string RuntimeErrorFullMessageDetailsObject() {
            return Manager.GetString("RuntimeError_FullMessageDetails_Object", resourceCulture);
        }

        public static string RuntimeErrorFullMessageDetailsObjectOrElement() {
            return Manager.GetString("RuntimeError_FullMessageDetails_ObjectOrElement", resourceCulture);
        }

        /// <summary>
        /// Parent_Object keeps an underscore between its two words in the key, while the method
        /// name runs them together as ParentObject. GetString receives only the underscored
        /// literal.
        /// </summary>
        public static string RuntimeErrorFullMessageDetailsParentObject() {
            return Manager.GetString("RuntimeError_FullMessageDetails_Parent_Object", resourceCulture);
        }

        public static string RuntimeErrorFullMessageDetailsProcess() {
            return Manager.GetString("RuntimeError_FullMessageDetails_Process", resourceCulture);
        }

        /// <summary>
        /// Property and Property_Value are two distinct keys. For example,
        /// RuntimeErrorFullMessageDetailsPropertyValue passes
        /// RuntimeError_FullMessageDetails_Property_Value, so dropping underscores from the key
        /// gives the method name, but the lookup still needs the underscored form.
        /// </summary>
        public static string RuntimeErrorFullMessageDetailsProperty() {
            return Manager.GetString("RuntimeError_FullMessageDetails_Property", resourceCulture);
        }

        public static string RuntimeErrorFullMessageDetailsPropertyValue() {
            return Manager.GetString("RuntimeError_FullMessageDetails_Property_Value", resourceCulture);
        }

        public static string RuntimeErrorFullMessageDetailsStep() {
            return Manager.GetString("RuntimeError_FullMessageDetails_Step", resourceCulture);
        }

        /// <summary>
        /// The plain Time key returns a different entry from the Time_TokenRunSpaceContext key that
        /// follows. Calling this method never yields the longer key's text, because the whole
        /// literal is matched, not its start.
        /// </summary>
        public static string RuntimeErrorFullMessageDetailsTime() {
            return Manager.GetString("RuntimeError_FullMessageDetails_Time", resourceCulture);
        }

        public static string RuntimeErrorFullMessageDetailsTimeTokenRunSpaceContext() {
            return Manager.GetString("RuntimeError_FullMessageDetails_Time_TokenRunSpaceContext", resourceCulture);
        }

        /// <summary>
        /// Token closes the FullMessageDetails_ group; the keys after it name single runtime error
        /// conditions rather than detail segments.
        /// </summary>
        public static string RuntimeErrorFullMessageDetailsToken() {
            return Manager.GetString("RuntimeError_FullMessageDetails_Token", resourceCulture);
        }

        /// <summary>
        /// From here the RuntimeError_ keys name one condition each, such as an index out of range,
        /// an invalid color component, an invalid date argument or a table row problem. Each is
        /// fetched on demand with no arguments, and the method adds nothing to the returned text.
        /// </summary>
        public static string RuntimeErrorIndexOutOfRange() {
            return Manager.GetString("RuntimeError_IndexOutOfRange", resourceCulture);
        }

        public static string RuntimeErrorInvalidColorComponent() {
            return Manager.GetString("RuntimeError_InvalidColorComponent", resourceCulture);
        }

        public static string RuntimeErrorInvalidDateTimeArgumentPassedToFunction() {
            return Manager.GetString("RuntimeError_InvalidDateTimeArgumentPassedToFunction", resourceCulture);
        }

        public static string RuntimeErrorInvalidDestination() {
            return Manager.GetString("RuntimeError_InvalidDestination", resourceCulture);
        }

        /// <summary>
        /// The Month and Year DaysInMonth argument messages are two keys with two accessors.
        /// Nothing here checks which argument was at fault, so calling the Year method where the
        /// month was the problem returns the Year text.
        /// </summary>
        public static string RuntimeErrorInvalidMonthArgumentPassedToDateTimeDaysInMonthFunction() {
            return Manager.GetString("RuntimeError_InvalidMonthArgumentPassedToDateTimeDaysInMonthFunction", resourceCulture);
        }

        /// <summary>
        /// Network, Node and Station are separate keys within the RuntimeError_Invalid family,
        /// alongside Destination and TokenType. Each accessor returns only its own entry.
        /// </summary>
        public static string RuntimeErrorInvalidNetwork() {
            return Manager.GetString("RuntimeError_InvalidNetwork", resourceCulture);
        }

        public static string RuntimeErrorInvalidNode() {
            return Manager.GetString("RuntimeError_InvalidNode", resourceCulture);
        }

        public static string RuntimeErrorInvalidStation() {
            return Manager.GetString("RuntimeError_InvalidStation", resourceCulture);
        }

        public static string RuntimeErrorInvalidTokenType() {
            return Manager.GetString("RuntimeError_InvalidTokenType", resourceCulture);
        }

        public static string RuntimeErrorInvalidYearArgumentPassedToDateTimeDaysInMonthFunction() {
            return Manager.GetString("RuntimeError_InvalidYearArgumentPassedToDateTimeDaysInMonthFunction", resourceCulture);
        }

        /// <summary>
        /// RuntimeError_TableRowOutOfRange and RuntimeError_TableRowReferenceException are distinct
        /// keys despite the shared TableRow stem; the lookup matches the full literal.
        /// </summary>
        public static string RuntimeErrorTableRowOutOfRange() {
            return Manager.GetString("RuntimeError_TableRowOutOfRange", resourceCulture);
        }

        public static string RuntimeErrorTableRowReferenceException() {
            return Manager.GetString("RuntimeError_TableRowReferenceException", resourceCulture);
        }

        /// <summary>
        /// Both comment keys extend RuntimeError_TableRowReferenceException with one more segment,
        /// InitialNumberInSystemPropertyComment here and RepeatingPropertyComment next. That makes
        /// three separate entries, and a caller wanting the base text plus a comment calls two
        /// methods.
        /// </summary>
        public static string RuntimeErrorTableRowReferenceExceptionInitialNumberInSystemPropertyComment() {
            return Manager.GetString("RuntimeError_TableRowReferenceException_InitialNumberInSystemPropertyComment", resourceCulture);
        }

        public static string RuntimeErrorTableRowReferenceExceptionRepeatingPropertyComment() {
            return Manager.GetString("RuntimeError_TableRowReferenceException_RepeatingPropertyComment", resourceCulture);
        }

        /// <summary>
        /// The Removed key differs from the Reference keys above by one word in the middle, so it
        /// is a separate entry and returns its own text.
        /// </summary>
        public static string RuntimeErrorTableRowRemovedException() {
            return Manager.GetString("RuntimeError_TableRowRemovedException", resourceCulture);
        }

        public static string RuntimeErrorUnableToGetValueOfProperty() {
            return Manager.GetString("RuntimeError_UnableToGetValueOfProperty", resourceCulture);
        }

        /// <summary>
        /// These revision keys are written with no underscore after RuntimeError, unlike the
        /// RuntimeError_ keys above. The literal has to stay as written rather than be rebuilt from
        /// the underscored pattern, or GetString is asked for a different key.
        /// </summary>
        public static string RuntimeErrorReferenceObjectDifferentRevision() {
            return Manager.GetString("RuntimeErrorReferenceObjectDifferentRevision", resourceCulture);
        }

        public static string RuntimeErrorReferenceSpecificObjectDifferentRevision() {
            return Manager.GetString("RuntimeErrorReferenceSpecificObjectDifferentRevision", resourceCulture);
        }

        /// <summary>
        /// The key extends the RuntimeErrorReferenceSpecificObjectDifferentRevision key with an
        /// underscore suffix, so it returns a separate string. A caller that wants both texts calls
        /// both methods and joins the results itself.
        /// </summary>
        public static string RuntimeErrorReferenceSpecificObjectDifferentRevisionAddendum() {
            return Manager.GetString("RuntimeErrorReferenceSpecificObjectDifferentRevision_Addedum", resourceCulture);
        }

        /// <summary>
        /// RuntimeLimitsExceeded, RuntimeLimitsExceeded_Enterprise and
        /// RuntimeLimitsExceeded_Partner are three separate entries. Which one a caller receives
        /// depends only on which of the three methods it calls.
        /// </summary>
        public static string RuntimeLimitsExceeded() {
            return Manager.GetString("RuntimeLimitsExceeded", resourceCulture);
        }

        public static string RuntimeLimitsExceededEnterprise() {
            return Manager.GetString("RuntimeLimitsExceeded_Enterprise", resourceCulture);
        }

        public static string RuntimeLimitsExceededPartner() {
            return Manager.GetString("RuntimeLimitsExceeded_Partner", resourceCulture);
        }

        /// <summary>
        /// Here the suffix is appended to RuntimeLimitsExceeded with no underscore, unlike the two
        /// variants above. The key literal is kept exactly as written, whatever form the method
        /// name takes.
        /// </summary>
        public static string RuntimeLimitsExceededWithInternalDocument() {
            return Manager.GetString("RuntimeLimitsExceededWithInternalDocument", resourceCulture);
        }

        /// <summary>
        /// From here the RuntimeLimits keys name one limit or condition each, such as too many
        /// steps, targets or object instances. None of these methods takes a count or a limit
        /// value, so each returns only the stored text for resourceCulture.
        /// </summary>
        public static string RuntimeLimitsNotUsingStandardLibraryOrExpressOrNoProcesses() {
            return Manager.GetString("RuntimeLimitsNotUsingStandardLibraryOrExpressOrNoProcesses", resourceCulture);
        }

        public static string RuntimeLimitsStudentMessage() {
            return Manager.GetString("RuntimeLimitsStudentMessage", resourceCulture);
        }

        public static string RuntimeLimitsTooManyDashboards() {
            return Manager.GetString("RuntimeLimitsTooManyDashboards", resourceCulture);
        }

        public static string RuntimeLimitsTooManyLoggedResources() {
            return Manager.GetString("RuntimeLimitsTooManyLoggedResources", resourceCulture);
        }

        public static string RuntimeLimitsTooManyObjectDefinitions() {
            return Manager.GetString("RuntimeLimitsTooManyObjectDefinitions", resourceCulture);
        }

        public static string RuntimeLimitsTooManyObjectInstances() {
            return Manager.GetString("RuntimeLimitsTooManyObjectInstances", resourceCulture);
        }

        public static string RuntimeLimitsTooManyOutputTables() {
            return Manager.GetString("RuntimeLimitsTooManyOutputTables", resourceCulture);
        }

        public static string RuntimeLimitsTooManySteps() {
            return Manager.GetString("RuntimeLimitsTooManySteps", resourceCulture);
        }

        public static string RuntimeLimitsTooManyTableStates() {
            return Manager.GetString("RuntimeLimitsTooManyTableStates", resourceCulture);
        }

        public static string RuntimeLimitsTooManyTargets() {
            return Manager.GetString("RuntimeLimitsTooManyTargets", resourceCulture);
        }

        /// <summary>
        /// The key spells RPS in capitals while the method name uses Rps. Only the literal is
        /// passed to GetString, so it, not the method name, has to agree with the stored key.
        /// </summary>
        public static string RuntimeLimitsUsingEnterpriseOrRpsFeatures() {
            return Manager.GetString("RuntimeLimitsUsingEnterpriseOrRPSFeatures", resourceCulture);
        }

        public static string RuntimeLimitsUsingProfessionalFeatures() {
            return Manager.GetString("RuntimeLimitsUsingProfessionalFeatures", resourceCulture);
        }

        public static string RuntimeLimitsUsingTeamFeatures() {
            return Manager.GetString("RuntimeLimitsUsingTeamFeatures", resourceCulture);
        }

        /// <summary>
        /// Two introduction keys differ by context: one for a step execution context and one for an
        /// unspecified context. The caller chooses by calling one method or the other, and neither
        /// method falls back to the other's text.
        /// </summary>
        public static string RuntimeWarningDetailsMessageFormatIntroductionForStepExecutionErrorContext() {
            return Manager.GetString("RuntimeWarningDetailsMessageFormat_Introduction_ForStepExecutionErrorContext", resourceCulture);
        }

        public static string RuntimeWarningDetailsMessageFormatIntroductionForUnspecifiedErrorContext() {
            return Manager.GetString("RuntimeWarningDetailsMessageFormat_Introduction_ForUnspecifiedErrorContext", resourceCulture);
        }

        /// <summary>
        /// The SaveWarning_ key is fetched the same way as the rest, with no argument for the image
        /// file involved.
        /// </summary>
        public static string SaveWarningCouldNotSaveImageFile() {
            return Manager.GetString("SaveWarning_CouldNotSaveImageFile", resourceCulture);
        }

        /// <summary>
        /// Scan_Condition uses the Description and DisplayName pairing that the Search_ and Seize_
        /// groups below also follow.
        /// </summary>
        public static string ScanConditionDescription() {
            return Manager.GetString("Scan_Condition_Description", resourceCulture);
        }

        public static string ScanConditionDisplayName() {
            return Manager.GetString("Scan_Condition_DisplayName", resourceCulture);
        }

        /// <summary>
        /// ScheduleProperty has three keys, ClassName, LongDescription and ShortDescription, rather
        /// than a DisplayName and Description pair. The long and short texts are two separate
        /// lookups.
        /// </summary>
        public static string SchedulePropertyClassName() {
            return Manager.GetString("ScheduleProperty_ClassName", resourceCulture);
        }

        public static string SchedulePropertyLongDescription() {
            return Manager.GetString("ScheduleProperty_LongDescription", resourceCulture);
        }

        public static string SchedulePropertyShortDescription() {
            return Manager.GetString("ScheduleProperty_ShortDescription", resourceCulture);
        }

        /// <summary>
        /// SchedulingEdition, SchedulingEditionFailOpen and SchedulingEditionShort are three
        /// separate entries with no underscores in their keys, each fetched by its own method.
        /// </summary>
        public static string SchedulingEdition() {
            return Manager.GetString("SchedulingEdition", resourceCulture);
        }

        public static string SchedulingEditionFailOpen() {
            return Manager.GetString("SchedulingEditionFailOpen", resourceCulture);
        }

        public static string SchedulingEditionShort() {
            return Manager.GetString("SchedulingEditionShort", resourceCulture);
        }

        /// <summary>
        /// From here to the TransporterListName pair, every Search_ property appears as a
        /// _Description key followed by a _DisplayName key. The method name drops the underscores,
        /// so Search_CollectionType_Description becomes SearchCollectionTypeDescription.
        /// </summary>
        public static string SearchCollectionTypeDescription() {
            return Manager.GetString("Search_CollectionType_Description", resourceCulture);
        }

        public static string SearchCollectionTypeDisplayName() {
            return Manager.GetString("Search_CollectionType_DisplayName", resourceCulture);
        }

        public static string SearchCopyOverTableRowReferencesDescription() {
            return Manager.GetString("Search_CopyOverTableRowReferences_Description", resourceCulture);
        }

        public static string SearchCopyOverTableRowReferencesDisplayName() {
            return Manager.GetString("Search_CopyOverTableRowReferences_DisplayName", resourceCulture);
        }

        /// <summary>
        /// Search_EndingIndex and Search_StartingIndex further down are separate key pairs. Each
        /// lookup returns its own text and never the other's.
        /// </summary>
        public static string SearchEndingIndexDescription() {
            return Manager.GetString("Search_EndingIndex_Description", resourceCulture);
        }

        public static string SearchEndingIndexDisplayName() {
            return Manager.GetString("Search_EndingIndex_DisplayName", resourceCulture);
        }

        public static string SearchEntityTypeDescription() {
            return Manager.GetString("Search_EntityType_Description", resourceCulture);
        }

        public static string SearchEntityTypeDisplayName() {
            return Manager.GetString("Search_EntityType_DisplayName", resourceCulture);
        }

        /// <summary>
        /// FoundExit and OriginalExit are distinct key pairs, so the found-exit text and the
        /// original-exit text are fetched by different methods.
        /// </summary>
        public static string SearchFoundExitDescription() {
            return Manager.GetString("Search_FoundExit_Description", resourceCulture);
        }

        public static string SearchFoundExitDisplayName() {
            return Manager.GetString("Search_FoundExit_DisplayName", resourceCulture);
        }

        public static string SearchLimitDescription() {
            return Manager.GetString("Search_Limit_Description", resourceCulture);
        }

        public static string SearchLimitDisplayName() {
            return Manager.GetString("Search_Limit_DisplayName", resourceCulture);
        }

        public static string SearchMatchConditionDescription() {
            return Manager.GetString("Search_MatchCondition_Description", resourceCulture);
        }

        public static string SearchMatchConditionDisplayName() {
            return Manager.GetString("Search_MatchCondition_DisplayName", resourceCulture);
        }

        public static string SearchNetworkNameDescription() {
            return Manager.GetString("Search_NetworkName_Description", resourceCulture);
        }

        public static string SearchNetworkNameDisplayName() {
            return Manager.GetString("Search_NetworkName_DisplayName", resourceCulture);
        }

        /// <summary>
        /// NodeListName and NodeName are separate pairs even though one name starts with the other.
        /// The whole literal is used, so the longer key never returns the shorter one's text.
        /// </summary>
        public static string SearchNodeListNameDescription() {
            return Manager.GetString("Search_NodeListName_Description", resourceCulture);
        }

        public static string SearchNodeListNameDisplayName() {
            return Manager.GetString("Search_NodeListName_DisplayName", resourceCulture);
        }

        public static string SearchNodeNameDescription() {
            return Manager.GetString("Search_NodeName_Description", resourceCulture);
        }

        public static string SearchNodeNameDisplayName() {
            return Manager.GetString("Search_NodeName_DisplayName", resourceCulture);
        }

        public static string SearchObjectInstanceNameDescription() {
            return Manager.GetString("Search_ObjectInstanceName_Description", resourceCulture);
        }

        public static string SearchObjectInstanceNameDisplayName() {
            return Manager.GetString("Search_ObjectInstanceName_DisplayName", resourceCulture);
        }

        public static string SearchObjectListNameDescription() {
            return Manager.GetString("Search_ObjectListName_Description", resourceCulture);
        }

        public static string SearchObjectListNameDisplayName() {
            return Manager.GetString("Search_ObjectListName_DisplayName", resourceCulture);
        }

        public static string SearchOriginalExitDescription() {
            return Manager.GetString("Search_OriginalExit_Description", resourceCulture);
        }

        public static string SearchOriginalExitDisplayName() {
            return Manager.GetString("Search_OriginalExit_DisplayName", resourceCulture);
        }

        /// <summary>
        /// Search_OwnerObject shares the OwnerObject segment with Seize_OwnerObject below but has a
        /// different prefix. They are separate entries, and one never stands in for the other.
        /// </summary>
        public static string SearchOwnerObjectDescription() {
            return Manager.GetString("Search_OwnerObject_Description", resourceCulture);
        }

        public static string SearchOwnerObjectDisplayName() {
            return Manager.GetString("Search_OwnerObject_DisplayName", resourceCulture);
        }

        public static string SearchOwnerTypeDescription() {
            return Manager.GetString("Search_OwnerType_Description", resourceCulture);
        }

        public static string SearchOwnerTypeDisplayName() {
            return Manager.GetString("Search_OwnerType_DisplayName", resourceCulture);
        }

        public static string SearchQueueStateNameDescription() {
            return Manager.GetString("Search_QueueStateName_Description", resourceCulture);
        }

        public static string SearchQueueStateNameDisplayName() {
            return Manager.GetString("Search_QueueStateName_DisplayName", resourceCulture);
        }

        public static string SearchResourceObjectDescription() {
            return Manager.GetString("Search_ResourceObject_Description", resourceCulture);
        }

        public static string SearchResourceObjectDisplayName() {
            return Manager.GetString("Search_ResourceObject_DisplayName", resourceCulture);
        }

        public static string SearchResourceTypeDescription() {
            return Manager.GetString("Search_ResourceType_Description", resourceCulture);
        }

        public static string SearchResourceTypeDisplayName() {
            return Manager.GetString("Search_ResourceType_DisplayName", resourceCulture);
        }

        public static string SearchSaveIndexFoundDescription() {
            return Manager.GetString("Search_SaveIndexFound_Description", resourceCulture);
        }

        public static string SearchSaveIndexFoundDisplayName() {
            return Manager.GetString("Search_SaveIndexFound_DisplayName", resourceCulture);
        }

        /// <summary>
        /// SaveNumberFound and SaveNumberRemoved differ only in their last word, and SaveIndexFound
        /// differs only in Index versus Number. Each of these three is its own key pair.
        /// </summary>
        public static string SearchSaveNumberFoundDescription() {
            return Manager.GetString("Search_SaveNumberFound_Description", resourceCulture);
        }

        public static string SearchSaveNumberFoundDisplayName() {
            return Manager.GetString("Search_SaveNumberFound_DisplayName", resourceCulture);
        }

        public static string SearchSaveNumberRemovedDescription() {
            return Manager.GetString("Search_SaveNumberRemoved_Description", resourceCulture);
        }

        public static string SearchSaveNumberRemovedDisplayName() {
            return Manager.GetString("Search_SaveNumberRemoved_DisplayName", resourceCulture);
        }

        /// <summary>
        /// SaveSearchExpressionSum is a separate key pair from SearchExpression below, so the two
        /// texts are fetched by different methods.
        /// </summary>
        public static string SearchSaveSearchExpressionSumDescription() {
            return Manager.GetString("Search_SaveSearchExpressionSum_Description", resourceCulture);
        }

        public static string SearchSaveSearchExpressionSumDisplayName() {
            return Manager.GetString("Search_SaveSearchExpressionSum_DisplayName", resourceCulture);
        }

        /// <summary>
        /// The doubled Search comes from the Search_ prefix plus a property named SearchExpression.
        /// Search_SearchExpression_Description therefore maps to SearchSearchExpressionDescription.
        /// </summary>
        public static string SearchSearchExpressionDescription() {
            return Manager.GetString("Search_SearchExpression_Description", resourceCulture);
        }

        public static string SearchSearchExpressionDisplayName() {
            return Manager.GetString("Search_SearchExpression_DisplayName", resourceCulture);
        }

        /// <summary>
        /// The same doubling applies to SearchRelatedRowsOnly and SearchType: prefix Search_ plus a
        /// property name that itself starts with Search.
        /// </summary>
        public static string SearchSearchRelatedRowsOnlyDescription() {
            return Manager.GetString("Search_SearchRelatedRowsOnly_Description", resourceCulture);
        }

        public static string SearchSearchRelatedRowsOnlyDisplayName() {
            return Manager.GetString("Search_SearchRelatedRowsOnly_DisplayName", resourceCulture);
        }

        public static string SearchSearchTypeDescription() {
            return Manager.GetString("Search_SearchType_Description", resourceCulture);
        }

        public static string SearchSearchTypeDisplayName() {
            return Manager.GetString("Search_SearchType_DisplayName", resourceCulture);
        }

        public static string SearchSetTableRowConflictResolutionDescription() {
            return Manager.GetString("Search_SetTableRowConflictResolution_Description", resourceCulture);
        }

        public static string SearchSetTableRowConflictResolutionDisplayName() {
            return Manager.GetString("Search_SetTableRowConflictResolution_DisplayName", resourceCulture);
        }

        public static string SearchStartingIndexDescription() {
            return Manager.GetString("Search_StartingIndex_Description", resourceCulture);
        }

        public static string SearchStartingIndexDisplayName() {
            return Manager.GetString("Search_StartingIndex_DisplayName", resourceCulture);
        }

        public static string SearchTableNameDescription() {
            return Manager.GetString("Search_TableName_Description", resourceCulture);
        }

        public static string SearchTableNameDisplayName() {
            return Manager.GetString("Search_TableName_DisplayName", resourceCulture);
        }

        public static string SearchTokenWaitActionDescription() {
            return Manager.GetString("Search_TokenWaitAction_Description", resourceCulture);
        }

        public static string SearchTokenWaitActionDisplayName() {
            return Manager.GetString("Search_TokenWaitAction_DisplayName", resourceCulture);
        }

        public static string SearchTransporterListNameDescription() {
            return Manager.GetString("Search_TransporterListName_Description", resourceCulture);
        }

        public static string SearchTransporterListNameDisplayName() {
            return Manager.GetString("Search_TransporterListName_DisplayName", resourceCulture);
        }

        /// <summary>
        /// SecondOrderState keys use ClassDescription and ClassName for the class itself, and
        /// PropertyDescription_ and PropertyName_ segments for its properties. For example,
        /// SecondOrderState_PropertyName_InitialAccelerationValue maps to
        /// SecondOrderStatePropertyNameInitialAccelerationValue.
        /// </summary>
        public static string SecondOrderStateClassDescription() {
            return Manager.GetString("SecondOrderState_ClassDescription", resourceCulture);
        }

        public static string SecondOrderStateClassName() {
            return Manager.GetString("SecondOrderState_ClassName", resourceCulture);
        }

        /// <summary>
        /// InitialAccelerationDurationValue and InitialAccelerationValue are separate keys although
        /// they share the InitialAcceleration stem. The full literal is looked up, so neither
        /// accessor returns the other's text.
        /// </summary>
        public static string SecondOrderStatePropertyDescriptionInitialAccelerationDurationValue() {
            return Manager.GetString("SecondOrderState_PropertyDescription_InitialAccelerationDurationValue", resourceCulture);
        }

        public static string SecondOrderStatePropertyDescriptionInitialAccelerationValue() {
            return Manager.GetString("SecondOrderState_PropertyDescription_InitialAccelerationValue", resourceCulture);
        }

        public static string SecondOrderStatePropertyNameInitialAccelerationDurationValue() {
            return Manager.GetString("SecondOrderState_PropertyName_InitialAccelerationDurationValue", resourceCulture);
        }

        public static string SecondOrderStatePropertyNameInitialAccelerationValue() {
            return Manager.GetString("SecondOrderState_PropertyName_InitialAccelerationValue", resourceCulture);
        }

        /// <summary>
        /// Seize_ keys start here, in the same _Description then _DisplayName order as the Search_
        /// group. Seize_ConstraintLogicName and Seize_SeizeConstraintLogic further down are two
        /// different pairs.
        /// </summary>
        public static string SeizeConstraintLogicNameDescription() {
            return Manager.GetString("Seize_ConstraintLogicName_Description", resourceCulture);
        }

        public static string SeizeConstraintLogicNameDisplayName() {
            return Manager.GetString("Seize_ConstraintLogicName_DisplayName", resourceCulture);
        }

        public static string SeizeDestinationNodeDescription() {
            return Manager.GetString("Seize_DestinationNode_Description", resourceCulture);
        }

        public static string SeizeDestinationNodeDisplayName() {
            return Manager.GetString("Seize_DestinationNode_DisplayName", resourceCulture);
        }

        public static string SeizeImmediatelyTrySeizeDescription() {
            return Manager.GetString("Seize_ImmediatelyTrySeize_Description", resourceCulture);
        }

        public static string SeizeImmediatelyTrySeizeDisplayName() {
            return Manager.GetString("Seize_ImmediatelyTrySeize_DisplayName", resourceCulture);
        }

        public static string SeizeMovePriorityDescription() {
            return Manager.GetString("Seize_MovePriority_Description", resourceCulture);
        }

        public static string SeizeMovePriorityDisplayName() {
            return Manager.GetString("Seize_MovePriority_DisplayName", resourceCulture);
        }

        public static string SeizeMustSimultaneouslySeizeDescription() {
            return Manager.GetString("Seize_MustSimultaneouslySeize_Description", resourceCulture);
        }

        public static string SeizeMustSimultaneouslySeizeDisplayName() {
            return Manager.GetString("Seize_MustSimultaneouslySeize_DisplayName", resourceCulture);
        }

        public static string SeizeNumberOfResourcesDescription() {
            return Manager.GetString("Seize_NumberOfResources_Description", resourceCulture);
        }

        public static string SeizeNumberOfResourcesDisplayName() {
            return Manager.GetString("Seize_NumberOfResources_DisplayName", resourceCulture);
        }

        public static string SeizeOnCapacityChangedProcessDescription() {
            return Manager.GetString("Seize_OnCapacityChangedProcess_Description", resourceCulture);
        }

        public static string SeizeOnCapacityChangedProcessDisplayName() {
            return Manager.GetString("Seize_OnCapacityChangedProcess_DisplayName", resourceCulture);
        }

        public static string SeizeOnSeizedProcessDescription() {
            return Manager.GetString("Seize_OnSeizedProcess_Description", resourceCulture);
        }

        public static string SeizeOnSeizedProcessDisplayName() {
            return Manager.GetString("Seize_OnSeizedProcess_DisplayName", resourceCulture);
        }

        /// <summary>
        /// Seize_OwnerObject, Seize_OwnerType and Seize_ResourceType have the same property
        /// segments as their Search_ counterparts above. Only the prefix tells the entries apart.
        /// </summary>
        public static string SeizeOwnerObjectDescription() {
            return Manager.GetString("Seize_OwnerObject_Description", resourceCulture);
        }

        public static string SeizeOwnerObjectDisplayName() {
            return Manager.GetString("Seize_OwnerObject_DisplayName", resourceCulture);
        }

        public static string SeizeOwnerTypeDescription() {
            return Manager.GetString("Seize_OwnerType_Description", resourceCulture);
        }

        public static string SeizeOwnerTypeDisplayName() {
            return Manager.GetString("Seize_OwnerType_DisplayName", resourceCulture);
        }

        public static string SeizePerUseCostAccrualMethodDescription() {
            return Manager.GetString("Seize_PerUseCostAccrualMethod_Description", resourceCulture);
        }

        public static string SeizePerUseCostAccrualMethodDisplayName() {
            return Manager.GetString("Seize_PerUseCostAccrualMethod_DisplayName", resourceCulture);
        }

        public static string SeizeQuantityTypeDescription() {
            return Manager.GetString("Seize_QuantityType_Description", resourceCulture);
        }

        public static string SeizeQuantityTypeDisplayName() {
            return Manager.GetString("Seize_QuantityType_DisplayName", resourceCulture);
        }

        public static string SeizeRandomNumberStreamDescription() {
            return Manager.GetString("Seize_RandomNumberStream_Description", resourceCulture);
        }

        public static string SeizeRandomNumberStreamDisplayName() {
            return Manager.GetString("Seize_RandomNumberStream_DisplayName", resourceCulture);
        }

        public static string SeizeRecordResourceCostDescription() {
            return Manager.GetString("Seize_RecordResourceCost_Description", resourceCulture);
        }

        public static string SeizeRecordResourceCostDisplayName() {
            return Manager.GetString("Seize_RecordResourceCost_DisplayName", resourceCulture);
        }

        public static string SeizeRequestMoveDescription() {
            return Manager.GetString("Seize_RequestMove_Description", resourceCulture);
        }

        public static string SeizeRequestMoveDisplayName() {
            return Manager.GetString("Seize_RequestMove_DisplayName", resourceCulture);
        }

        public static string SeizeResourceEfficiencyDescription() {
            return Manager.GetString("Seize_ResourceEfficiency_Description", resourceCulture);
        }

        public static string SeizeResourceEfficiencyDisplayName() {
            return Manager.GetString("Seize_ResourceEfficiency_DisplayName", resourceCulture);
        }

        public static string SeizeResourceListNameDescription() {
            return Manager.GetString("Seize_ResourceListName_Description", resourceCulture);
        }

        public static string SeizeResourceListNameDisplayName() {
            return Manager.GetString("Seize_ResourceListName_DisplayName", resourceCulture);
        }

        public static string SeizeResourceNameDescription() {
            return Manager.GetString("Seize_ResourceName_Description", resourceCulture);
        }

        public static string SeizeResourceNameDisplayName() {
            return Manager.GetString("Seize_ResourceName_DisplayName", resourceCulture);
        }

        /// <summary>
        /// Seize_ResourceSeizes and Seize_SeizeOperationResources are separate pairs that both
        /// contain the words Seize and Resource. Each returns only the text stored under its own
        /// literal.
        /// </summary>
        public static string SeizeResourceSeizesDescription() {
            return Manager.GetString("Seize_ResourceSeizes_Description", resourceCulture);
        }

        public static string SeizeResourceSeizesDisplayName() {
            return Manager.GetString("Seize_ResourceSeizes_DisplayName", resourceCulture);
        }

        public static string SeizeResourceTypeDescription() {
            return Manager.GetString("Seize_ResourceType_Description", resourceCulture);
        }

        public static string SeizeResourceTypeDisplayName() {
            return Manager.GetString("Seize_ResourceType_DisplayName", resourceCulture);
        }

        /// <summary>
        /// As with the Search group, the doubled Seize comes from the Seize_ prefix plus a property
        /// that starts with Seize. Seize_SeizeConstraintLogic_Description therefore maps to
        /// SeizeSeizeConstraintLogicDescription.
        /// </summary>
        public static string SeizeSeizeConstraintLogicDescription() {
            return Manager.GetString("Seize_SeizeConstraintLogic_Description", resourceCulture);
        }

        public static string SeizeSeizeConstraintLogicDisplayName() {
            return Manager.GetString("Seize_SeizeConstraintLogic_DisplayName", resourceCulture);
        }

        /// <summary>
        /// The three SeizedResourcesFilter keys differ only in their last word, Task, Token or
        /// Type, and each has its own pair of accessors.
        /// </summary>
        public static string SeizeSeizedResourcesFilterTaskDescription() {
            return Manager.GetString("Seize_SeizedResourcesFilterTask_Description", resourceCulture);
        }

        public static string SeizeSeizedResourcesFilterTaskDisplayName() {
            return Manager.GetString("Seize_SeizedResourcesFilterTask_DisplayName", resourceCulture);
        }

        public static string SeizeSeizedResourcesFilterTokenDescription() {
            return Manager.GetString("Seize_SeizedResourcesFilterToken_Description", resourceCulture);
        }

        public static string SeizeSeizedResourcesFilterTokenDisplayName() {
            return Manager.GetString("Seize_SeizedResourcesFilterToken_DisplayName", resourceCulture);
        }

        public static string SeizeSeizedResourcesFilterTypeDescription() {
            return Manager.GetString("Seize_SeizedResourcesFilterType_Description", resourceCulture);
        }

        public static string SeizeSeizedResourcesFilterTypeDisplayName() {
            return Manager.GetString("Seize_SeizedResourcesFilterType_DisplayName", resourceCulture);
        }

        public static string SeizeSeizeOperationResourcesDescription() {
            return Manager.GetString("Seize_SeizeOperationResources_Description", resourceCulture);
        }

        public static string SeizeSeizeOperationResourcesDisplayName() {
            return Manager.GetString("Seize_SeizeOperationResources_DisplayName", resourceCulture);
        }

        /// <summary>
        /// SelectionCondition, SelectionGoal and SelectionValueExpression are three separate key
        /// pairs sharing the Selection stem. Each is a full literal of its own.
        /// </summary>
        public static string SeizeSelectionConditionDescription() {
            return Manager.GetString("Seize_SelectionCondition_Description", resourceCulture);
        }

        public static string SeizeSelectionConditionDisplayName() {
            return Manager.GetString("Seize_SelectionCondition_DisplayName", resourceCulture);
        }

        public static string SeizeSelectionGoalDescription() {
            return Manager.GetString("Seize_SelectionGoal_Description", resourceCulture);
        }

        public static string SeizeSelectionGoalDisplayName() {
            return Manager.GetString("Seize_SelectionGoal_DisplayName", resourceCulture);
        }

        public static string SeizeSelectionValueExpressionDescription() {
            return Manager.GetString("Seize_SelectionValueExpression_Description", resourceCulture);
        }

        public static string SeizeSelectionValueExpressionDisplayName() {
            return Manager.GetString("Seize_SelectionValueExpression_DisplayName", resourceCulture);
        }

        public static string SeizeSkipSeizeConditionDescription() {
            return Manager.GetString("Seize_SkipSeizeCondition_Description", resourceCulture);
        }

        public static string SeizeSkipSeizeConditionDisplayName() {
            return Manager.GetString("Seize_SkipSeizeCondition_DisplayName", resourceCulture);
        }

        public static string SeizeUnitsPerResourceDescription() {
            return Manager.GetString("Seize_UnitsPerResource_Description", resourceCulture);
        }

        public static string SeizeUnitsPerResourceDisplayName() {
            return Manager.GetString("Seize_UnitsPerResource_DisplayName", resourceCulture);
        }

        /// <summary>
        /// The UseStrictListReferencing Description key is looked up the same way as the keys
        /// above: a fixed literal plus resourceCulture, read afresh on every call.
        /// </summary>
        public static string SeizeUseStrictListReferencingDescription() {
            return Manager.GetString("Seize_UseStrictListReferencing_Description", resourceCulture);
        }
    }
}
