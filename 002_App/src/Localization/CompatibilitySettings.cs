/*
 * Holds the project's compatibility settings, mostly boolean flags plus one integer and one string
 * setting, each exposed as a property backed by a nullable field. A null field means unset, and
 * the getter then returns a constant default. A setter stores a value and notifies the owning
 * RunSetup3 with the Settings change flag only when the value differs from the stored field.
 * ApplyVersionDefaults, ReadXml and Clone write the fields directly, without notification. The
 * System.ComponentModel attributes attach a display name, a description and the default to each
 * property.
 */
using System;
using System.ComponentModel;
using Storage;
#pragma warning disable S1104
namespace Localization
{
    partial class CompatibilitySettings
    {
        /// <summary>
        /// Owner that receives NotifyChanged from every setter call that changes a value. It is
        /// readonly, and Clone hands the same instance to the copy, so both instances report to one
        /// owner.
        /// </summary>
        private readonly RunSetup3 context_;
        
        /// <summary>
        /// Every backing field starts null, so a new instance reads all defaults and IsEmpty holds
        /// until a setter, ApplyVersionDefaults or ReadXml assigns something. The context is stored
        /// without a check; a null context would throw NullReferenceException at the first setter
        /// call that changes a value.
        /// </summary>
        public CompatibilitySettings(RunSetup3 context)
        {
            context_ = context;
        }
        
        #region Properties
        #region Public Properties
        #region ChangeNaNToZeroInExpressions
        /// <summary>
        /// Default for a null field. IsEmpty tests this setting as !ChangeNaNToZeroInExpressions
        /// and WriteXml writes it only when true, so both must change if this constant does.
        /// ApplyVersionDefaults pins true for files below version 74.
        /// </summary>
        private const bool ChangeNaNToZeroInExpressionsDefaultValue = false;
        [Description("If this setting is set to True, then for any element or state function with no parameters that is used in an expression, the engine will automatically adjust a NaN result returned by the function to zero. The recommended value for this setting is False.")]
        [DisplayName("Automatically Return Zero Instead of NaN In Expressions")]
        [DefaultValue(ChangeNaNToZeroInExpressionsDefaultValue)]
        public bool ChangeNaNToZeroInExpressions
        {
            // The field coalesces to the default, and the comparison with true turns the result
            // into a plain bool. Getters written without that comparison give the same values.
            get { return true == (changeNaNToZeroInExpressions_ ?? ChangeNaNToZeroInExpressionsDefaultValue); }
            set 
            {
                bool? oldValue = changeNaNToZeroInExpressions_;
                // A null field compares unequal to either bool, so the first assignment always
                // stores and notifies, even for the default value: setting false on a new instance
                // stores false instead of leaving null, which reads the same. Assigning the value
                // already stored does nothing. Every flag setter in this class follows this
                // pattern.
                if (false == (oldValue == value))
                {
                    changeNaNToZeroInExpressions_ = value;
                    // Raised after the field is updated, so an owner that reads the property in
                    // response sees the new value.
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Null means unset. ApplyVersionDefaults, ReadXml and Clone assign it directly, so those
        /// paths raise no notification.
        /// </summary>
        private bool? changeNaNToZeroInExpressions_;
        #endregion

        #region DontUnitConvertStateParameters
        /// <summary>
        /// Default false. ApplyVersionDefaults pins true for files below version 81, and WriteXml
        /// then writes the attribute because true differs from this value.
        /// </summary>
        private const bool DontUnitConvertStateParametersDefaultValue = false;
        [Description("If this setting is set to True, then the engine will not properly handle unit conversions of state parameters such the Weight or Volume parameters of a queue that is holding entities. The recommended value for this setting is False.")]
        [DisplayName("Do Not Perform Unit Conversions For State Parameters")]
        [DefaultValue(DontUnitConvertStateParametersDefaultValue)]
        public bool DontUnitConvertStateParameters
        {
            get { return true == (dontUnitConvertStateParameters_ ?? DontUnitConvertStateParametersDefaultValue); }
            set 
            {
                bool? oldValue = dontUnitConvertStateParameters_;
                if (false == (oldValue == value))
                {
                    dontUnitConvertStateParameters_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Cleared by ApplyVersionDefaults for version 81 and later, so ReadXml can fill it from
        /// the file.
        /// </summary>
        private bool? dontUnitConvertStateParameters_;
        #endregion

        #region MaxExpressionStackSize
        /// <summary>
        /// Default depth of 20, returned while the field is null. IsEmpty and WriteXml compare
        /// against this constant, and ApplyVersionDefaults clears the field for every file version,
        /// so no version pins a different size.
        /// </summary>
        private const int MaxExpressionStackSizeDefaultValue = 20;
        [Description("Indicates the size of the stack of expressions to evaluate before throwing a runtime error. For example, if expression A calls into expression B, which calls into expression C, a stack size of at least 3 would be necessary.")]
        [DisplayName("Maximum Expression Stack Size")]
        [DefaultValue(MaxExpressionStackSizeDefaultValue)]
        public int MaxExpressionStackSize
        {
            // The int? coalesces straight to an int, so no comparison with true is needed here.
            get { return maxExpressionStackSize_ ?? MaxExpressionStackSizeDefaultValue; }
            set 
            {
                int? oldValue = maxExpressionStackSize_;
                // Example: on a new instance the field is null, so setting 20 passes this test and
                // stores 20, which still reads as the default.
                if (false == (oldValue == value))
                {
                    // Values of 5 or less are dropped without error or notification: setting 5
                    // keeps the old value, and setting 6 stores 6. ReadXml and Clone assign the
                    // field directly, so this range check does not apply to them.
                    if (value > 5)
                    {                 
                        maxExpressionStackSize_ = value;
                        context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                    }
                }
            }    
        }
        /// <summary>
        /// Null means the default of 20; after a setter call it holds a value above 5.
        /// </summary>
        private int? maxExpressionStackSize_;
        #endregion

        #region EnsureForeignNodesCastToNonNodeTypesAreAssociatedNodes
        /// <summary>
        /// Default false. Files below version 82 are pinned true, and WriteXml then writes that
        /// true because it differs from this default.
        /// </summary>
        private const bool EnsureForeignNodesCastToNonNodeTypesAreAssociatedNodesDefaultValue = false;
        [Description("If this setting is set to True, then the engine will throw a runtime error if a node is referenced via the Foreign/Candidate/Owner keywords, the cast given is not a Node type, and the node is not associated with an object as an external input or output node. The recommended value for this setting is False.")]
        [DisplayName("Ensure Foreign Nodes Cast To Non Node Types Are Associated Nodes")]
        [DefaultValue(EnsureForeignNodesCastToNonNodeTypesAreAssociatedNodesDefaultValue)]
        public bool EnsureForeignNodesCastToNonNodeTypesAreAssociatedNodes
        {
            get { return true == (ensureForeignNodesCastToNonNodeTypesAreAssociatedNodes_ ?? EnsureForeignNodesCastToNonNodeTypesAreAssociatedNodesDefaultValue); }
            set 
            {
                bool? oldValue = ensureForeignNodesCastToNonNodeTypesAreAssociatedNodes_;
                if (false == (oldValue == value))
                {
                    ensureForeignNodesCastToNonNodeTypesAreAssociatedNodes_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Clone copies a null as is, so an unset copy stays unset and reads false.
        /// </summary>
        private bool? ensureForeignNodesCastToNonNodeTypesAreAssociatedNodes_;
        #endregion

        #region AlwaysAllowInfinityAsLinkSelectionWeightValue
        /// <summary>
        /// Default false; files below version 84 are pinned true. IsEmpty expects false, so a
        /// pinned true makes the whole element appear when saving.
        /// </summary>
        private const bool AlwaysAllowInfinityAsLinkSelectionWeightValueDefaultValue = false;
        [Description("Indicates whether 'Infinity' is always allowed as a possible value for a link selection weight. To ensure safe evaluation of link selection weight values by the simulation engine, the recommended value for this setting is False.")]
        [DisplayName("Always Allow 'Infinity' As Link Selection Weight Value")]
        [DefaultValue(AlwaysAllowInfinityAsLinkSelectionWeightValueDefaultValue)]
        public bool AlwaysAllowInfinityAsLinkSelectionWeightValue
        {
            get { return true == (alwaysAllowInfinityAsLinkSelectionWeightValue_ ?? AlwaysAllowInfinityAsLinkSelectionWeightValueDefaultValue); }
            set 
            {
                bool? oldValue = alwaysAllowInfinityAsLinkSelectionWeightValue_;
                if (false == (oldValue == value))
                {
                    alwaysAllowInfinityAsLinkSelectionWeightValue_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Cleared for version 84 and later, leaving ReadXml to supply a value.
        /// </summary>
        private bool? alwaysAllowInfinityAsLinkSelectionWeightValue_;
        #endregion

        #region AssumeInputNodeEntriesAreToAssociatedObjectIfNoDrawnOutboundLinks
        /// <summary>
        /// Default true, so IsEmpty needs this flag true and WriteXml writes it only as false.
        /// Files below version 94 are pinned false, which therefore always reaches the file.
        /// </summary>
        private const bool AssumeInputNodeEntriesAreToAssociatedObjectIfNoDrawnOutboundLinksDefaultValue = true;
        [Description("If this setting is set to True, then if an entity is entering a node with no drawn outbound links and that node is an external input node to enter another object, the engine will assume the entity's objective is to enter the input node's associated object and thus execute the node's standard 'OnEnteredToAssociatedObject' process (if specified). The recommended value for this setting is True.")]
        [DisplayName("Assume Input Node Entries Are To Associated Object If No Drawn Outbound Links")]
        [DefaultValue(AssumeInputNodeEntriesAreToAssociatedObjectIfNoDrawnOutboundLinksDefaultValue)]
        public bool AssumeInputNodeEntriesAreToAssociatedObjectIfNoDrawnOutboundLinks
        {
            get { return true == (assumeInputNodeEntriesAreToAssociatedObjectIfNoDrawnOutboundLinks_ ?? AssumeInputNodeEntriesAreToAssociatedObjectIfNoDrawnOutboundLinksDefaultValue); }
            set 
            {
                bool? oldValue = assumeInputNodeEntriesAreToAssociatedObjectIfNoDrawnOutboundLinks_;
                if (false == (oldValue == value))
                {
                    assumeInputNodeEntriesAreToAssociatedObjectIfNoDrawnOutboundLinks_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Reads as true when null; a stored false is the only state WriteXml records.
        /// </summary>
        private bool? assumeInputNodeEntriesAreToAssociatedObjectIfNoDrawnOutboundLinks_;
        #endregion

        #region IgnoreShortCircuitEvaluationInExpressions
        /// <summary>
        /// Default false. Files below version 95 are pinned true, so when ApplyVersionDefaults runs
        /// before ReadXml such a file reads true whatever its attribute says; WriteXml then writes
        /// true.
        /// </summary>
        private const bool IgnoreShortCircuitEvaluationInExpressionsDefaultValue = false;
        [Description("If this setting is set to True, then Dorvetec will not 'short circuit' evaluation of expressions using && or || in them. For example, 'MyRefState != Nothing && Random.Uniform(MyRefState.MyEntity.MyState, 100) < 5' will normally 'short circuit' evaluation if it sees that MyRefState is Nothing, and will not evaluate the latter part of the && statement. If this setting is True, then Dorvetec will evaluate both parts no matter what.")]
        [DisplayName("Ignore Short Circuit Evaluation In Expressions")]
        [DefaultValue(IgnoreShortCircuitEvaluationInExpressionsDefaultValue)]
        public bool IgnoreShortCircuitEvaluationInExpressions
        {
            get { return true == (ignoreShortCircuitEvaluationInExpressions_ ?? IgnoreShortCircuitEvaluationInExpressionsDefaultValue); }
            set 
            {
                bool? oldValue = ignoreShortCircuitEvaluationInExpressions_;
                if (false == (oldValue == value))
                {
                    ignoreShortCircuitEvaluationInExpressions_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Null from version 95 on after ApplyVersionDefaults, so the file's attribute can set it.
        /// </summary>
        private bool? ignoreShortCircuitEvaluationInExpressions_;
        #endregion

        #region IgnorePrimaryForeignKeyRelationshipsWhenEvaluatingTablePropertyRandomRowFunction
        /// <summary>
        /// Default false; pinned true below version 96. Example: a version-95 file pins this true
        /// but leaves IgnoreShortCircuitEvaluationInExpressions null, because 95 is not below 95.
        /// </summary>
        private const bool IgnorePrimaryForeignKeyRelationshipsWhenEvaluatingTablePropertyRandomRowFunctionDefaultValue = false;
        [Description("If using TableName.PropertyName.RandomRow function syntax in an expression and this setting is set to True, then the value returned by the RandomRow function will ignore any foreign-primary key relationships and always return a random row index into the entire table, regardless of whether or not the active token or object is referencing a row selection set in the table.")]
        [DisplayName("Ignore Primary-Foreign Key Relationships When Evaluating Table Property 'RandomRow' Function")]
        [DefaultValue(IgnorePrimaryForeignKeyRelationshipsWhenEvaluatingTablePropertyRandomRowFunctionDefaultValue)]
        public bool IgnorePrimaryForeignKeyRelationshipsWhenEvaluatingTablePropertyRandomRowFunction
        {
            get { return true == (ignorePrimaryForeignKeyRelationshipsWhenEvaluatingTablePropertyRandomRowFunction_ ?? IgnorePrimaryForeignKeyRelationshipsWhenEvaluatingTablePropertyRandomRowFunctionDefaultValue); }
            set 
            {
                bool? oldValue = ignorePrimaryForeignKeyRelationshipsWhenEvaluatingTablePropertyRandomRowFunction_;
                if (false == (oldValue == value))
                {
                    ignorePrimaryForeignKeyRelationshipsWhenEvaluatingTablePropertyRandomRowFunction_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Null reads as false; WriteXml writes the attribute only when it holds true.
        /// </summary>
        private bool? ignorePrimaryForeignKeyRelationshipsWhenEvaluatingTablePropertyRandomRowFunction_;
        #endregion

        #region ThrowErrorIfIndexOutOfRangeWhenEvaluatingAnItemAtIndexFunction
        /// <summary>
        /// Default true: IsEmpty expects true and WriteXml writes only a false value. Files below
        /// version 105 are pinned false.
        /// </summary>
        private const bool ThrowErrorIfIndexOutOfRangeWhenEvaluatingAnItemAtIndexFunctionDefaultValue = true;
        [Description("If using Collection.ItemAtIndex(index) function syntax in an expression and this setting is set to True, then when evaluating the function a runtime error will be thrown if the index argument is out of range. Otherwise, an undefined or null value will be returned without any error. The recommended value for this setting is True.")]
        [DisplayName("Throw Error If Index Out Of Range When Evaluating An 'ItemAtIndex' Function")]
        [DefaultValue(ThrowErrorIfIndexOutOfRangeWhenEvaluatingAnItemAtIndexFunctionDefaultValue)]
        public bool ThrowErrorIfIndexOutOfRangeWhenEvaluatingAnItemAtIndexFunction
        {
            get { return true == (throwErrorIfIndexOutOfRangeWhenEvaluatingAnItemAtIndexFunction_ ?? ThrowErrorIfIndexOutOfRangeWhenEvaluatingAnItemAtIndexFunctionDefaultValue); }
            set 
            {
                bool? oldValue = throwErrorIfIndexOutOfRangeWhenEvaluatingAnItemAtIndexFunction_;
                if (false == (oldValue == value))
                {
                    throwErrorIfIndexOutOfRangeWhenEvaluatingAnItemAtIndexFunction_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Cleared for version 105 and later; a false attribute in such a file then sets it.
        /// </summary>
        private bool? throwErrorIfIndexOutOfRangeWhenEvaluatingAnItemAtIndexFunction_;
        #endregion

        #region UsePerformanceOptimizedSteps
        /// <summary>
        /// Internal, so other types in the same assembly can use this default. ApplyVersionDefaults
        /// never assigns this field, so a load leaves any value it already holds, and ReadXml fills
        /// it only while it is still null.
        /// </summary>
        internal const bool defaultUsePerformanceOptimizedSteps = true;
        [Description("If this setting is True, then at runtime Dorvetec will attempt to use performance-tuned versions of certain steps where possible. The recommended value for this setting is True.")]
        [DisplayName("Use Performance-Optimized Steps")]
        [DefaultValue(defaultUsePerformanceOptimizedSteps)]
        public bool UsePerformanceOptimizedSteps
        {
            // Null reads as true; WriteXml writes the attribute only after the stored value
            // becomes false.
            get { return true == (usePerformanceOptimizedSteps_ ?? defaultUsePerformanceOptimizedSteps); }
            set 
            {
                bool? oldValue = usePerformanceOptimizedSteps_;
                if (false == (oldValue == value))
                {
                    usePerformanceOptimizedSteps_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Starts null and changes only through the setter, ReadXml or Clone.
        /// </summary>
        private bool? usePerformanceOptimizedSteps_;
        #endregion

        #region DefaultListStateResultsClassificationDataItemString
        /// <summary>
        /// Default classification text, returned whenever the field is null. Files below version 97
        /// get a different text pinned by ApplyVersionDefaults. IsEmpty and WriteXml compare
        /// against this constant with ordinal string equality, so that pinned text is always
        /// written.
        /// </summary>
        private const string DefaultListStateResultsClassificationDataItemStringDefaultValue = "Time$(StateValueLabel)";
        [Description("The default string used as the Data Item field for classifying results reported by list states in the model. \n\nNote that you may insert a state value label into the Data Item classification string by using the special parameter '$(StateValueLabel)'. When a list state is reporting statistics for an individual state value, if that parameter occurs within the Data Item classification string then it will be replaced with the actual state value label.")]
        [DisplayName("Default List State Results Classification Data Item String")]
        [DefaultValue(DefaultListStateResultsClassificationDataItemStringDefaultValue)]
        public string DefaultListStateResultsClassificationDataItemString
        {
            // Only null falls back to the default; an empty string is returned as empty.
            get { return defaultListStateResultsClassificationDataItemString_ ?? DefaultListStateResultsClassificationDataItemStringDefaultValue; }
            set 
            {
                string oldValue = defaultListStateResultsClassificationDataItemString_;
                // Ordinal comparison. A null field differs from any non-null value, so the first
                // non-null assignment stores and notifies. Assigning null to a set field clears
                // it, and the getter then returns the default again.
                if (oldValue != value)
                {
                    defaultListStateResultsClassificationDataItemString_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Plain string reference rather than a nullable value; null means unset.
        /// </summary>
        private string defaultListStateResultsClassificationDataItemString_;
        #endregion

        #region PreventMonitorTriggeringDuringStateInitialization
        /// <summary>
        /// Default true; files below version 117 are pinned false, and WriteXml writes only that
        /// false value.
        /// </summary>
        private const bool PreventMonitorTriggeringDuringStateInitializationDefaultValue = true;
        [Description("Indicates whether monitors in the model will be prevented from triggering during the value initialization of their monitored state variables. The recommended value for this setting is True.")]
        [DisplayName("Prevent Monitor Triggering During State Initialization")]
        [DefaultValue(PreventMonitorTriggeringDuringStateInitializationDefaultValue)]
        public bool PreventMonitorTriggeringDuringStateInitialization
        {
            get { return true == (preventMonitorTriggeringDuringStateInitialization_ ?? PreventMonitorTriggeringDuringStateInitializationDefaultValue); }
            set 
            {
                bool? oldValue = preventMonitorTriggeringDuringStateInitialization_;
                if (false == (oldValue == value))
                {
                    preventMonitorTriggeringDuringStateInitialization_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Null reads as true; cleared for version 117 and later.
        /// </summary>
        private bool? preventMonitorTriggeringDuringStateInitialization_;
        #endregion

        #region HarvestAvailableRowsViaUnionAcrossAllRowsReferencedFromOriginalTable
        /// <summary>
        /// Default false; files below version 128 are pinned true, which WriteXml then writes.
        /// </summary>
        private const bool HarvestAvailableRowsViaUnionAcrossAllRowsReferencedFromOriginalTableDefaultValue = false;
        [Description("Indicates whether calculation of available rows will result from the union of all row relations into an tables referenced via foreign key from the table explicitly selected. The recommended value for this setting is False.")]
        [DisplayName("Harvest Available Rows Via Union Across All Rows Referenced From Original Table")]
        [DefaultValue(HarvestAvailableRowsViaUnionAcrossAllRowsReferencedFromOriginalTableDefaultValue)]
        public bool HarvestAvailableRowsViaUnionAcrossAllRowsReferencedFromOriginalTable
        {
            get { return true == (harvestAvailableRowsViaUnionAcrossAllRowsReferencedFromOriginalTable_ ?? HarvestAvailableRowsViaUnionAcrossAllRowsReferencedFromOriginalTableDefaultValue); }
            set 
            {
                bool? oldValue = harvestAvailableRowsViaUnionAcrossAllRowsReferencedFromOriginalTable_;
                if (false == (oldValue == value))
                {
                    harvestAvailableRowsViaUnionAcrossAllRowsReferencedFromOriginalTable_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Null from version 128 on after ApplyVersionDefaults, leaving the value to the file or
        /// the default.
        /// </summary>
        private bool? harvestAvailableRowsViaUnionAcrossAllRowsReferencedFromOriginalTable_;
        #endregion

        #region AlwaysAssociateDynamicSelectionRuleEvaluationsWithTheObjectsMakingTheSelections
        /// <summary>
        /// Default true; pinned false below version 129. Example: version 128 pins this false but
        /// leaves HarvestAvailableRowsViaUnionAcrossAllRowsReferencedFromOriginalTable null,
        /// because that rule tests below 128.
        /// </summary>
        private const bool AlwaysAssociateDynamicSelectionRuleEvaluationsWithTheObjectsMakingTheSelectionsDefaultValue = true;
        [Description("Indicates whether expression evaluations when using a dynamic selection rule are always associated with the objects making the selections. The recommended value for this setting is True.")]
        [DisplayName("Always Associate Dynamic Selection Rule Evaluations With The Objects Making The Selections")]
        [DefaultValue(AlwaysAssociateDynamicSelectionRuleEvaluationsWithTheObjectsMakingTheSelectionsDefaultValue)]
        public bool AlwaysAssociateDynamicSelectionRuleEvaluationsWithTheObjectsMakingTheSelections
        {
            get { return true == (alwaysAssociateDynamicSelectionRuleEvaluationsWithTheObjectsMakingTheSelections_ ?? AlwaysAssociateDynamicSelectionRuleEvaluationsWithTheObjectsMakingTheSelectionsDefaultValue); }
            set 
            {
                bool? oldValue = alwaysAssociateDynamicSelectionRuleEvaluationsWithTheObjectsMakingTheSelections_;
                if (false == (oldValue == value))
                {
                    alwaysAssociateDynamicSelectionRuleEvaluationsWithTheObjectsMakingTheSelections_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Null reads as true; WriteXml writes the attribute only when it holds false.
        /// </summary>
        private bool? alwaysAssociateDynamicSelectionRuleEvaluationsWithTheObjectsMakingTheSelections_;
        #endregion

        #region SetCurrentJobStepWhenSettingRowOnSequenceDestinationTable
        /// <summary>
        /// Default false; pinned true below version 130, so a version-129 file reads true after
        /// loading.
        /// </summary>
        private const bool SetCurrentJobStepWhenSettingRowOnSequenceDestinationTableDefaultValue = false;
        [Description("Indicates if, when executing a SetRow on table, and that table contains sequence destinations, and a previous table selection was made with foreign keys into that table, if the CurrentJobStep should be set to the row indicated in the SetRow step. The recommended value for this setting is False.")]
        [DisplayName("Set CurrentJobStep When Setting Row On Sequence Destination Table")]
        [DefaultValue(SetCurrentJobStepWhenSettingRowOnSequenceDestinationTableDefaultValue)]
        public bool SetCurrentJobStepWhenSettingRowOnSequenceDestinationTable
        {
            get { return true == (setCurrentJobStepWhenSettingRowOnSequenceDestinationTable_ ?? SetCurrentJobStepWhenSettingRowOnSequenceDestinationTableDefaultValue); }
            set 
            {
                bool? oldValue = setCurrentJobStepWhenSettingRowOnSequenceDestinationTable_;
                if (false == (oldValue == value))
                {
                    setCurrentJobStepWhenSettingRowOnSequenceDestinationTable_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Cleared for version 130 and later.
        /// </summary>
        private bool? setCurrentJobStepWhenSettingRowOnSequenceDestinationTable_;
        #endregion

        #region UseConsistentTableReferenceSearches
        /// <summary>
        /// Default true; pinned false below version 135, which makes WriteXml emit the attribute as
        /// false.
        /// </summary>
        private const bool UseConsistentTableReferenceSearchesDefaultValue = true;
        [Description("Indicates how, when resolving a table reference, multiple references in the context will be searched. If true, then the object or element containing the property that is referencing the table will be searched first, then the active token, then the active token's associated object, then the active token's context object (if including the context object in the search). The recommended value for this setting is True.")]
        [DisplayName("Use Consistent Table Reference Searches")]
        [DefaultValue(UseConsistentTableReferenceSearchesDefaultValue)]
        public bool UseConsistentTableReferenceSearches
        {
            // Returns the coalesced value directly; this gives the same result as the comparison
            // with true used by other getters.
            get { return (useConsistentTableReferenceSearches_ ?? UseConsistentTableReferenceSearchesDefaultValue); }
            set 
            {
                bool? oldValue = useConsistentTableReferenceSearches_;
                if (false == (oldValue == value))
                {
                    useConsistentTableReferenceSearches_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Null reads as true; Clone carries the null over unchanged.
        /// </summary>
        private bool? useConsistentTableReferenceSearches_;
        #endregion

        #region IgnoreTableReferencesWhenResolvingScheduleExceptions
        /// <summary>
        /// Default false; pinned true below version 136. IsEmpty expects false, so a pinned value
        /// forces the element to be written.
        /// </summary>
        private const bool IgnoreTableReferencesWhenResolvingScheduleExceptionsDefaultValue = false;
        [Description("Indicates if, when resolving the exception repeat groups for a work schedule on a resource, the table references set on the resource will be ignored. The recommended value for this setting is False.")]
        [DisplayName("Ignore Table References When Resolving Schedule Exceptions")]
        [DefaultValue(IgnoreTableReferencesWhenResolvingScheduleExceptionsDefaultValue)]
        public bool IgnoreTableReferencesWhenResolvingScheduleExceptions
        {
            get { return (ignoreTableReferencesWhenResolvingScheduleExceptions_ ?? IgnoreTableReferencesWhenResolvingScheduleExceptionsDefaultValue); }
            set 
            {
                bool? oldValue = ignoreTableReferencesWhenResolvingScheduleExceptions_;
                if (false == (oldValue == value))
                {
                    ignoreTableReferencesWhenResolvingScheduleExceptions_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Cleared for version 136 and later.
        /// </summary>
        private bool? ignoreTableReferencesWhenResolvingScheduleExceptions_;
        #endregion

        #region IncludeContextObjectInTableReferenceSearches
        /// <summary>
        /// Default true; pinned false below version 141, so a version-140 file loads with the
        /// context object left out of table reference searches.
        /// </summary>
        private const bool IncludeContextObjectInTableReferenceSearchesDefaultValue = true;
        [Description("Indicates whether, when resolving a table reference, references held by the active token's context object will be included in the search. The recommended value for this setting is True.")]
        [DisplayName("Include Context Object In Table Reference Searches")]
        [DefaultValue(IncludeContextObjectInTableReferenceSearchesDefaultValue)]
        public bool IncludeContextObjectInTableReferenceSearches
        {
            get { return (includeContextObjectInTableReferenceSearches_ ?? IncludeContextObjectInTableReferenceSearchesDefaultValue); }
            set 
            {
                bool? oldValue = includeContextObjectInTableReferenceSearches_;
                if (false == (oldValue == value))
                {
                    includeContextObjectInTableReferenceSearches_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Null reads as true; only a stored false reaches the file.
        /// </summary>
        private bool? includeContextObjectInTableReferenceSearches_;
        #endregion

        #region AlwaysAllocateResourcesToFirstEligibleSeizeRequests
        /// <summary>
        /// Default true; pinned false below version 144. WriteXml writes the attribute only while
        /// it is false.
        /// </summary>
        private const bool AlwaysAllocateResourcesToFirstEligibleSeizeRequestsDefaultValue = true;
        [Description("Indicates whether to always allocate a resource's available capacity to the first eligible seize request(s) waiting in its allocation queue. If this setting is False and no dynamic selection rule is being used, then a resource will be unable to continue further checking of seize requests waiting in its allocation queue if the seize request at the front of the queue is ineligible. The recommended value for this setting is True so that further checking is allowed.")]
        [DisplayName("Always Allocate Resources To First Eligible Seize Requests")]
        [DefaultValue(AlwaysAllocateResourcesToFirstEligibleSeizeRequestsDefaultValue)]
        public bool AlwaysAllocateResourcesToFirstEligibleSeizeRequests
        {
            get { return (alwaysAllocateResourcesToFirstEligibleSeizeRequests_ ?? AlwaysAllocateResourcesToFirstEligibleSeizeRequestsDefaultValue); }
            set 
            {
                bool? oldValue = alwaysAllocateResourcesToFirstEligibleSeizeRequests_;
                if (false == (oldValue == value))
                {
                    alwaysAllocateResourcesToFirstEligibleSeizeRequests_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Cleared for version 144 and later so that the file's attribute can apply.
        /// </summary>
        private bool? alwaysAllocateResourcesToFirstEligibleSeizeRequests_;
        #endregion

        #region IgnoreTableReferencesWhenResolvingTableStatesIndexedByRow
        /// <summary>
        /// Default false; pinned true below version 146. Example: version 145 pins true; version
        /// 146 leaves the field null, so it reads false unless the file says true.
        /// </summary>
        private const bool IgnoreTableReferencesWhenResolvingTableStatesIndexedByRowDefaultValue = false;
        [Description("Indicates when resolving table states in the form TableName[RowNumber].StateName that existing table references on the object should be ignored. The recommended value for this setting is False.")]
        [DisplayName("Ignore Table References When Resolving Table States Indexed By Row")]
        [DefaultValue(IgnoreTableReferencesWhenResolvingTableStatesIndexedByRowDefaultValue)]
        public bool IgnoreTableReferencesWhenResolvingTableStatesIndexedByRow
        {
            get { return (ignoreTableReferencesWhenResolvingTableStatesIndexedByRow_ ?? IgnoreTableReferencesWhenResolvingTableStatesIndexedByRowDefaultValue); }
            set 
            {
                bool? oldValue = ignoreTableReferencesWhenResolvingTableStatesIndexedByRow_;
                if (false == (oldValue == value))
                {
                    ignoreTableReferencesWhenResolvingTableStatesIndexedByRow_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Null reads as false.
        /// </summary>
        private bool? ignoreTableReferencesWhenResolvingTableStatesIndexedByRow_;
        #endregion

        #region AutomaticallyClearEntityDestinationNodeFirstBeforeExecutingRouteStep
        /// <summary>
        /// Default false; pinned true below version 148, and WriteXml then writes true.
        /// </summary>
        private const bool AutomaticallyClearEntityDestinationNodeFirstBeforeExecutingRouteStepDefaultValue = false;
        [Description("Indicates whether to automatically clear an entity's reference to a destination node first before executing a Route step.")]
        [DisplayName("Automatically Clear Entity Destination Node First Before Executing Route Step")]
        [DefaultValue(AutomaticallyClearEntityDestinationNodeFirstBeforeExecutingRouteStepDefaultValue)]
        public bool AutomaticallyClearEntityDestinationNodeFirstBeforeExecutingRouteStep
        {
            get { return true == (automaticallyClearEntityDestinationNodeFirstBeforeExecutingRouteStep_ ?? AutomaticallyClearEntityDestinationNodeFirstBeforeExecutingRouteStepDefaultValue); }
            set 
            {
                bool? oldValue = automaticallyClearEntityDestinationNodeFirstBeforeExecutingRouteStep_;
                if (false == (oldValue == value))
                {
                    automaticallyClearEntityDestinationNodeFirstBeforeExecutingRouteStep_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Cleared for version 148 and later.
        /// </summary>
        private bool? automaticallyClearEntityDestinationNodeFirstBeforeExecutingRouteStep_;
        #endregion

        #region UseExecutingTokenToEvaluateRouteStepSelectionConditionExpression
        /// <summary>
        /// Default true. ApplyVersionDefaults pins this and
        /// NodeAssociatedStationHasSpaceForFunctionConsidersAllPossibleRedirectStations false
        /// together for files below version 149, so such files load both with the same value.
        /// </summary>
        private const bool UseExecutingTokenToEvaluateRouteStepSelectionConditionExpressionDefaultValue = true;
        [Description("Indicates whether to evaluate the Selection Condition expression property of a Route step using the executing token. The recommended value for this setting is True.")]
        [DisplayName("Use Executing Token To Evaluate Route Step Selection Condition Expression")]
        [DefaultValue(UseExecutingTokenToEvaluateRouteStepSelectionConditionExpressionDefaultValue)]
        public bool UseExecutingTokenToEvaluateRouteStepSelectionConditionExpression
        {
            get { return (useExecutingTokenToEvaluateRouteStepSelectionConditionExpression_ ?? UseExecutingTokenToEvaluateRouteStepSelectionConditionExpressionDefaultValue); }
            set 
            {
                bool? oldValue = useExecutingTokenToEvaluateRouteStepSelectionConditionExpression_;
                if (false == (oldValue == value))
                {
                    useExecutingTokenToEvaluateRouteStepSelectionConditionExpression_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Null reads as true; the field has its own attribute, independent of the setting it
        /// shares a version rule with.
        /// </summary>
        private bool? useExecutingTokenToEvaluateRouteStepSelectionConditionExpression_;
        #endregion

        #region NodeAssociatedStationHasSpaceForFunctionConsidersAllPossibleRedirectStations
        /// <summary>
        /// Default true. It shares the version-149 rule with
        /// UseExecutingTokenToEvaluateRouteStepSelectionConditionExpression but is written and read
        /// as its own attribute, so the two can hold different values after loading.
        /// </summary>
        private const bool NodeAssociatedStationHasSpaceForFunctionConsidersAllPossibleRedirectStationsDefaultValue = true;
        [Description("Indicates whether the AssociatedStationHasSpaceFor() function provided by an external input node considers all possible redirect stations in addition to the node's most immediate associated station location. For example, if the node is the input node of a server with an input buffer, this setting determines whether that node's AssociatedStationHasSpaceFor() function considers space in both the input buffer and processing station locations of that server or only in its input buffer. The recommended value for this setting is True.")]
        [DisplayName("Node.AssociatedStationHasSpaceFor() Function Considers All Possible Redirect Stations")]
        [DefaultValue(NodeAssociatedStationHasSpaceForFunctionConsidersAllPossibleRedirectStationsDefaultValue)]
        public bool NodeAssociatedStationHasSpaceForFunctionConsidersAllPossibleRedirectStations
        {
            get { return (nodeAssociatedStationHasSpaceForFunctionConsidersAllPossibleRedirectStations_ ?? NodeAssociatedStationHasSpaceForFunctionConsidersAllPossibleRedirectStationsDefaultValue); }
            set 
            {
                bool? oldValue = nodeAssociatedStationHasSpaceForFunctionConsidersAllPossibleRedirectStations_;
                if (false == (oldValue == value))
                {
                    nodeAssociatedStationHasSpaceForFunctionConsidersAllPossibleRedirectStations_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Cleared together with the executing-token field for version 149 and later.
        /// </summary>
        private bool? nodeAssociatedStationHasSpaceForFunctionConsidersAllPossibleRedirectStations_;
        #endregion

        #region AllowRouteRequestQueueBypassing
        /// <summary>
        /// Default false; pinned true below version 152. Example: version 150 pins this true while
        /// the version-149 rule clears its two fields.
        /// </summary>
        private const bool AllowRouteRequestQueueBypassingDefaultValue = false;
        [Description("Indicates whether an entity executing a Route step is allowed to immediately be assigned a destination node bypassing the route request queue. The recommended value for this setting is False.")]
        [DisplayName("Allow Route Request Queue Bypassing")]
        [DefaultValue(AllowRouteRequestQueueBypassingDefaultValue)]
        public bool AllowRouteRequestQueueBypassing
        {
            get { return true == (allowRouteRequestQueueBypassing_ ?? AllowRouteRequestQueueBypassingDefaultValue); }
            set 
            {
                bool? oldValue = allowRouteRequestQueueBypassing_;
                if (false == (oldValue == value))
                {
                    allowRouteRequestQueueBypassing_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Null reads as false; WriteXml writes the attribute only as true.
        /// </summary>
        private bool? allowRouteRequestQueueBypassing_;
        #endregion

        #region RunOnEvaluatingRouteRequestAsRegularProcess
        /// <summary>
        /// Default false; pinned true below version 153.
        /// </summary>
        private const bool RunOnEvaluatingRouteRequestAsRegularProcessDefaultValue = false;
        [Description("Indicates whether the OnEvaluatingRouteRequest process of a RoutingGroup element is executed as a 'regular' process instead of a 'decision' process. The recommended value for this setting is False.")]
        [DisplayName("Run OnEvaluatingRouteRequest As A Regular Process")]
        [DefaultValue(RunOnEvaluatingRouteRequestAsRegularProcessDefaultValue)]
        public bool RunOnEvaluatingRouteRequestAsRegularProcess
        {
            get { return true == (runOnEvaluatingRouteRequestAsRegularProcess_ ?? RunOnEvaluatingRouteRequestAsRegularProcessDefaultValue); }
            set 
            {
                bool? oldValue = runOnEvaluatingRouteRequestAsRegularProcess_;
                if (false == (oldValue == value))
                {
                    runOnEvaluatingRouteRequestAsRegularProcess_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Cleared for version 153 and later.
        /// </summary>
        private bool? runOnEvaluatingRouteRequestAsRegularProcess_;
        #endregion

        #region RunResourceOnCapacityAllocatedProcessAfterSeizeStepOnSeizedProcess
        /// <summary>
        /// Default true. Pinned false together with the release counterpart below version 155, so
        /// older files always load both as false.
        /// </summary>
        private const bool RunResourceOnCapacityAllocatedProcessAfterSeizeStepOnSeizedProcessDefaultValue = true;
        [Description("When a resource is seized, indicates whether the resource's OnCapacityAllocated process is executed after the On Seized Process optionally specified by the Seize step. The recommended value for this setting is True.")]
        [DisplayName("Run Resource OnCapacityAllocated Process After Seize Step On Seized Process")]
        [DefaultValue(RunResourceOnCapacityAllocatedProcessAfterSeizeStepOnSeizedProcessDefaultValue)]
        public bool RunResourceOnCapacityAllocatedProcessAfterSeizeStepOnSeizedProcess
        {
            get { return (runResourceOnCapacityAllocatedProcessAfterSeizeStepOnSeizedProcess_ ?? RunResourceOnCapacityAllocatedProcessAfterSeizeStepOnSeizedProcessDefaultValue); }
            set 
            {
                bool? oldValue = runResourceOnCapacityAllocatedProcessAfterSeizeStepOnSeizedProcess_;
                if (false == (oldValue == value))
                {
                    runResourceOnCapacityAllocatedProcessAfterSeizeStepOnSeizedProcess_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Null reads as true; only false is written out.
        /// </summary>
        private bool? runResourceOnCapacityAllocatedProcessAfterSeizeStepOnSeizedProcess_;
        #endregion

        #region RunResourceOnCapacityReleasedProcessAfterReleaseStepOnReleasedProcess
        /// <summary>
        /// Default true; shares the version-155 rule with the allocated-process flag above but
        /// keeps its own attribute.
        /// </summary>
        private const bool RunResourceOnCapacityReleasedProcessAfterReleaseStepOnReleasedProcessDefaultValue = true;
        [Description("When a resource is released, indicates whether the resource's OnCapacityReleased process is executed after the On Released Process optionally specified by the Release step. The recommended value for this setting is True.")]
        [DisplayName("Run Resource OnCapacityReleased Process After Release Step On Released Process")]
        [DefaultValue(RunResourceOnCapacityReleasedProcessAfterReleaseStepOnReleasedProcessDefaultValue)]
        public bool RunResourceOnCapacityReleasedProcessAfterReleaseStepOnReleasedProcess
        {
            get { return (runResourceOnCapacityReleasedProcessAfterReleaseStepOnReleasedProcess_ ?? RunResourceOnCapacityReleasedProcessAfterReleaseStepOnReleasedProcessDefaultValue); }
            set 
            {
                bool? oldValue = runResourceOnCapacityReleasedProcessAfterReleaseStepOnReleasedProcess_;
                if (false == (oldValue == value))
                {
                    runResourceOnCapacityReleasedProcessAfterReleaseStepOnReleasedProcess_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Cleared for version 155 and later, together with the allocated-process field.
        /// </summary>
        private bool? runResourceOnCapacityReleasedProcessAfterReleaseStepOnReleasedProcess_;
        #endregion

        #region ScheduleLateCurrentEventToTryAllocatingWhenResourceCapacityIncreased
        /// <summary>
        /// Default true; pinned false below version 192. WriteXml and ReadXml store it under the
        /// attribute name OnResourceCapacityIncreaseScheduleLateCurrentEventToTryAllocateCapacity
        /// rather than this property's name.
        /// </summary>
        private const bool ScheduleLateCurrentEventToTryAllocatingWhenResourceCapacityIncreasedDefaultValue = true;
        [Description("Indicates whether to schedule a late priority current event to try allocating whenever the capacity of a resource has been increased. Otherwise, allocation will be immediately attempted before the execution of any other simulation logic in the system. The recommended value for this setting is True.")]
        [DisplayName("Schedule Late Current Event To Try Allocating When Resource Capacity Increased")]
        [DefaultValue(ScheduleLateCurrentEventToTryAllocatingWhenResourceCapacityIncreasedDefaultValue)]
        public bool ScheduleLateCurrentEventToTryAllocatingWhenResourceCapacityIncreased
        {
            get { return (scheduleLateCurrentEventToTryAllocatingWhenResourceCapacityIncreased_ ?? ScheduleLateCurrentEventToTryAllocatingWhenResourceCapacityIncreasedDefaultValue); }
            set 
            {
                bool? oldValue = scheduleLateCurrentEventToTryAllocatingWhenResourceCapacityIncreased_;
                if (false == (oldValue == value))
                {
                    scheduleLateCurrentEventToTryAllocatingWhenResourceCapacityIncreased_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Null reads as true; cleared for version 192 and later.
        /// </summary>
        private bool? scheduleLateCurrentEventToTryAllocatingWhenResourceCapacityIncreased_;
        #endregion

        #region TokenIsSuspendedFunctionConsidersOnlySuspensionsAppliedExplicitlyToTheToken
        /// <summary>
        /// Default false; pinned true below version 161, so a version-160 file writes true when
        /// saved.
        /// </summary>
        private const bool TokenIsSuspendedFunctionConsidersOnlySuspensionsAppliedExplicitlyToTheTokenDefaultValue = false;
        [Description("Indicates whether the IsSuspended function provided by a token considers only suspensions applied explicitly to the token, not any suspensions applied to the token's parent process.The recommended value for this setting is False.")]
        [DisplayName("Token.IsSuspended Function Considers Only Suspensions Applied Explicitly To The Token")]
        [DefaultValue(TokenIsSuspendedFunctionConsidersOnlySuspensionsAppliedExplicitlyToTheTokenDefaultValue)]
        public bool TokenIsSuspendedFunctionConsidersOnlySuspensionsAppliedExplicitlyToTheToken
        {
            get { return true == (tokenIsSuspendedFunctionConsidersOnlySuspensionsAppliedExplicitlyToTheToken_ ?? TokenIsSuspendedFunctionConsidersOnlySuspensionsAppliedExplicitlyToTheTokenDefaultValue); }
            set 
            {
                bool? oldValue = tokenIsSuspendedFunctionConsidersOnlySuspensionsAppliedExplicitlyToTheToken_;
                if (false == (oldValue == value))
                {
                    tokenIsSuspendedFunctionConsidersOnlySuspensionsAppliedExplicitlyToTheToken_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Cleared for version 161 and later.
        /// </summary>
        private bool? tokenIsSuspendedFunctionConsidersOnlySuspensionsAppliedExplicitlyToTheToken_;
        #endregion

        #region RoutingGroupAsContextOnEvaluatingToken
        /// <summary>
        /// Default true; pinned false below version 166. IsEmpty expects true, so a pinned false
        /// makes the element appear.
        /// </summary>
        private const bool RoutingGroupAsContextOnEvaluatingTokenDefaultValue = true;
        [Description("Indicates whether when evaluating the Destination Node List Name and Destination Blocked Condition for a Routing Group Element, if the routing group should be set as the 'context' element for the executing token.The recommended value for this setting is True.\r\n\r\nNOTE: This setting is not applicable and is ignored if the Always Use Property Parent Table References advanced compatibility setting is True.")]
        [DisplayName("Routing Group As Context On Evaluating Token")]
        [DefaultValue(RoutingGroupAsContextOnEvaluatingTokenDefaultValue)]
        public bool RoutingGroupAsContextOnEvaluatingToken
        {
            get { return (routingGroupAsContextOnEvaluatingToken_ ?? RoutingGroupAsContextOnEvaluatingTokenDefaultValue); }
            set 
            {
                bool? oldValue = routingGroupAsContextOnEvaluatingToken_;
                if (false == (oldValue == value))
                {
                    routingGroupAsContextOnEvaluatingToken_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Null reads as true.
        /// </summary>
        private bool? routingGroupAsContextOnEvaluatingToken_;
        #endregion

        #region ScheduleLateCurrentEventToTryBatchingWhenBatchQueueItemInserted
        /// <summary>
        /// Default true; pinned false below version 173.
        /// </summary>
        private const bool ScheduleLateCurrentEventToTryBatchingWhenBatchQueueItemInsertedDefaultValue = true;
        [Description("Indicates whether to schedule a late priority current event to try batching whenever a new item has been inserted into the parent or member queue of a batch logic element. Otherwise, batching will be immediately attempted before the execution of any other simulation logic in the system. The recommended value for this setting is True.")]
        [DisplayName("Schedule Late Current Event To Try Batching When Batch Queue Item Inserted")]
        [DefaultValue(ScheduleLateCurrentEventToTryBatchingWhenBatchQueueItemInsertedDefaultValue)]
        public bool ScheduleLateCurrentEventToTryBatchingWhenBatchQueueItemInserted
        {
            get { return (scheduleLateCurrentEventToTryBatchingWhenBatchQueueItemInserted_ ?? ScheduleLateCurrentEventToTryBatchingWhenBatchQueueItemInsertedDefaultValue); }
            set 
            {
                bool? oldValue = scheduleLateCurrentEventToTryBatchingWhenBatchQueueItemInserted_;
                if (false == (oldValue == value))
                {
                    scheduleLateCurrentEventToTryBatchingWhenBatchQueueItemInserted_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Cleared for version 173 and later, leaving ReadXml to supply a false value if the file
        /// has one.
        /// </summary>
        private bool? scheduleLateCurrentEventToTryBatchingWhenBatchQueueItemInserted_;
        #endregion

        #region ExcludeUnrelatedRowsInTimerArrivalTables
        /// <summary>
        /// Default true; pinned false below version 175. Example: version 174 pins false; version
        /// 175 leaves null, so the value comes from the file or reads as true.
        /// </summary>
        private const bool ExcludeUnrelatedRowsInTimerArrivalTablesDefaultValue = true;
        [Description("Indicates whether to exclude unrelated rows if an arrival table used to schedule timer events has primary key/foreign key relationships. The recommended value for this setting is True.")]
        [DisplayName("Exclude Unrelated Rows In Timer Arrival Tables")]
        [DefaultValue(ExcludeUnrelatedRowsInTimerArrivalTablesDefaultValue)]
        public bool ExcludeUnrelatedRowsInTimerArrivalTables
        {
            get { return (excludeUnrelatedRowsInTimerArrivalTables_ ?? ExcludeUnrelatedRowsInTimerArrivalTablesDefaultValue); }
            set 
            {
                bool? oldValue = excludeUnrelatedRowsInTimerArrivalTables_;
                if (false == (oldValue == value))
                {
                    excludeUnrelatedRowsInTimerArrivalTables_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Only a stored false reaches the file.
        /// </summary>
        private bool? excludeUnrelatedRowsInTimerArrivalTables_;
        #endregion

        #region ReportMaterialConsumptionCostAsUsageCostCharged
        /// <summary>
        /// Default true; pinned false below version 178.
        /// </summary>
        private const bool ReportMaterialConsumptionCostAsUsageCostChargedDefaultValue = true;
        [Description("Indicates whether the total cost charged to consumers of a specific material is reported in the results as 'UsageCostCharged' instead of 'MaterialCostCharged'. The recommended value for this setting is True.")]
        [DisplayName("Report Material Consumption Cost As Usage Cost Charged")]
        [DefaultValue(ReportMaterialConsumptionCostAsUsageCostChargedDefaultValue)]
        public bool ReportMaterialConsumptionCostAsUsageCostCharged
        {
            get { return (reportMaterialConsumptionCostAsUsageCostCharged_ ?? ReportMaterialConsumptionCostAsUsageCostChargedDefaultValue); }
            set 
            {
                bool? oldValue = reportMaterialConsumptionCostAsUsageCostCharged_;
                if (false == (oldValue == value))
                {
                    reportMaterialConsumptionCostAsUsageCostCharged_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Cleared for version 178 and later.
        /// </summary>
        private bool? reportMaterialConsumptionCostAsUsageCostCharged_;
        #endregion

        #region AlwaysTryImmediatelyConsumeMaterial
        /// <summary>
        /// Default false; pinned true below version 180. For files from 180 to 234, ReadXml takes
        /// the value from the older attribute AllowMaterialAllocationQueueBypassing with the same
        /// meaning; from 235 on it reads this property's own name.
        /// </summary>
        private const bool AlwaysTryImmediatelyConsumeMaterialDefaultValue = false;
        [Description("When executing a Consume step, indicates whether to ignore the step's Immediate Try Consume property setting and always assume True. The recommended value for this setting is False.")]
        [DisplayName("Always Try Immediately Consume Material")]
        [DefaultValue(AlwaysTryImmediatelyConsumeMaterialDefaultValue)]
        public bool AlwaysTryImmediatelyConsumeMaterial
        {
            get { return true == (alwaysTryImmediatelyConsumeMaterial_ ?? AlwaysTryImmediatelyConsumeMaterialDefaultValue); }
            set 
            {
                bool? oldValue = alwaysTryImmediatelyConsumeMaterial_;
                if (false == (oldValue == value))
                {
                    alwaysTryImmediatelyConsumeMaterial_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Null reads as false; WriteXml always uses the newer attribute name.
        /// </summary>
        private bool? alwaysTryImmediatelyConsumeMaterial_;
        #endregion

        #region AlwaysTryImmediatelyAllocateMaterial
        /// <summary>
        /// Default false; pinned true below version 180. Files from 180 to 234 supply it through
        /// the older attribute ScheduleLateCurrentEventToTryAllocatingWhenMaterialProduced, whose
        /// value ReadXml negates: an old true becomes false here.
        /// </summary>
        private const bool AlwaysTryImmediatelyAllocateMaterialDefaultValue = false;
        [Description("When executing a Produce step, indicates whether to ignore the step's Immediate Try Allocate property setting and always assume True. The recommended value for this setting is False.")]
        [DisplayName("Always Try Immediately Allocate Material")]
        [DefaultValue(AlwaysTryImmediatelyAllocateMaterialDefaultValue)]
        public bool AlwaysTryImmediatelyAllocateMaterial
        {
            get { return true == (alwaysTryImmediatelyAllocateMaterial_ ?? AlwaysTryImmediatelyAllocateMaterialDefaultValue); }
            set 
            {
                bool? oldValue = alwaysTryImmediatelyAllocateMaterial_;
                if (false == (oldValue == value))
                {
                    alwaysTryImmediatelyAllocateMaterial_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Cleared with the consume field for version 180 and later, so that either attribute name
        /// can fill it.
        /// </summary>
        private bool? alwaysTryImmediatelyAllocateMaterial_;
        #endregion

        #region EvaluateExpressionFunctionsInExpressionsUsingUnitTypesOfExpression
        /// <summary>
        /// Default false; pinned true below version 186, so WriteXml writes true for such files.
        /// </summary>
        private const bool EvaluateExpressionFunctionsInExpressionsUsingUnitTypesOfExpressionDefaultValue = false;
        [Description("Indicates whether expression functions used in expressions will be evaluated using the units specified for the expression itself. The recommended value for this setting is False.")]
        [DisplayName("Evaluate Expression Functions In Expressions Using Units Of Expression")]
        [DefaultValue(EvaluateExpressionFunctionsInExpressionsUsingUnitTypesOfExpressionDefaultValue)]
        public bool EvaluateExpressionFunctionsInExpressionsUsingUnitTypesOfExpression
        {
            get { return true == (evaluateExpressionFunctionsInExpressionsUsingUnitTypesOfExpression_ ?? EvaluateExpressionFunctionsInExpressionsUsingUnitTypesOfExpressionDefaultValue); }
            set 
            {
                bool? oldValue = evaluateExpressionFunctionsInExpressionsUsingUnitTypesOfExpression_;
                if (false == (oldValue == value))
                {
                    evaluateExpressionFunctionsInExpressionsUsingUnitTypesOfExpression_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Null reads as false.
        /// </summary>
        private bool? evaluateExpressionFunctionsInExpressionsUsingUnitTypesOfExpression_;
        #endregion

        #region AlwaysDoFullChecksOfBatchLogicParentQueues
        /// <summary>
        /// Default true; pinned false below version 188.
        /// </summary>
        private const bool AlwaysDoFullChecksOfBatchLogicParentQueuesDefaultValue = true;
        [Description("If this setting is False, then a batch logic element will stop further checking of entities waiting in its parent queue if the entity waiting at the front of the queue cannot collect its required batch quantity. The recommended value for this setting is True so that further checking is always allowed.")]
        [DisplayName("Always Do Full Checks Of Batch Logic Parent Queues")]
        [DefaultValue(AlwaysDoFullChecksOfBatchLogicParentQueuesDefaultValue)]
        public bool AlwaysDoFullChecksOfBatchLogicParentQueues
        {
            get { return (alwaysDoFullChecksOfBatchLogicParentQueues_ ?? AlwaysDoFullChecksOfBatchLogicParentQueuesDefaultValue); }
            set 
            {
                bool? oldValue = alwaysDoFullChecksOfBatchLogicParentQueues_;
                if (false == (oldValue == value))
                {
                    alwaysDoFullChecksOfBatchLogicParentQueues_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Cleared for version 188 and later.
        /// </summary>
        private bool? alwaysDoFullChecksOfBatchLogicParentQueues_;
        #endregion

        #region AlwaysUseSeizeSelectionGoalWhenCheckingResourceAllocationQueue
        /// <summary>
        /// Default true; pinned false below version 193. Example: version 192 pins this false while
        /// the version-192 resource capacity rule already clears its field.
        /// </summary>
        private const bool AlwaysUseSeizeSelectionGoalWhenCheckingResourceAllocationQueueDefaultValue = true;
        [Description("Indicates whether a Seize step's selection goal should be used not only at the initial seize attempt but also whenever any resource allocation queue checks occur - if waiting for resources is necessary - regardless of the Must Simultaneous Seize option setting. The recommended value for this setting is True.")]
        [DisplayName("Always Use Seize Selection Goal When Checking Resource Allocation Queue")]
        [DefaultValue(AlwaysUseSeizeSelectionGoalWhenCheckingResourceAllocationQueueDefaultValue)]
        public bool AlwaysUseSeizeSelectionGoalWhenCheckingResourceAllocationQueue
        {
            get { return (alwaysUseSeizeSelectionGoalWhenCheckingResourceAllocationQueue_ ?? AlwaysUseSeizeSelectionGoalWhenCheckingResourceAllocationQueueDefaultValue); }
            set 
            {
                bool? oldValue = alwaysUseSeizeSelectionGoalWhenCheckingResourceAllocationQueue_;
                if (false == (oldValue == value))
                {
                    alwaysUseSeizeSelectionGoalWhenCheckingResourceAllocationQueue_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Null reads as true; only false is written.
        /// </summary>
        private bool? alwaysUseSeizeSelectionGoalWhenCheckingResourceAllocationQueue_;
        #endregion

        #region AutomaticallyAdjustTimerTargetTriggeringEventCountIfZeroToOne
        /// <summary>
        /// Default false; pinned true below version 194.
        /// </summary>
        private const bool AutomaticallyAdjustTimerTargetTriggeringEventCountIfZeroToOneDefaultValue = false;
        [Description("If this setting is True, and an event count-based timer's Triggering Event Count expression property has returned the value zero, then the target triggering event count for that timer will be automatically adjusted to one. The recommended value for this setting is False.")]
        [DisplayName("Automatically Adjust Timer's Target Triggering Event Count If Zero To One")]
        [DefaultValue(AutomaticallyAdjustTimerTargetTriggeringEventCountIfZeroToOneDefaultValue)]
        public bool AutomaticallyAdjustTimerTargetTriggeringEventCountIfZeroToOne
        {
            get { return (automaticallyAdjustTimerTargetTriggeringEventCountIfZeroToOne_ ?? AutomaticallyAdjustTimerTargetTriggeringEventCountIfZeroToOneDefaultValue); }
            set 
            {
                bool? oldValue = automaticallyAdjustTimerTargetTriggeringEventCountIfZeroToOne_;
                if (false == (oldValue == value))
                {
                    automaticallyAdjustTimerTargetTriggeringEventCountIfZeroToOne_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Cleared for version 194 and later.
        /// </summary>
        private bool? automaticallyAdjustTimerTargetTriggeringEventCountIfZeroToOne_;
        #endregion

        #region AutoDestroyZeroVolumeEntitiesInContainersWithZeroRateInflow
        /// <summary>
        /// Default true; pinned false below version 195. IsEmpty expects true.
        /// </summary>
        private const bool AutoDestroyZeroVolumeEntitiesInContainersWithZeroRateInflowDefaultValue = true;
        [Description("If this setting is False, entities in a container that fall to zero volume with an existing inflow, where the inflow rate is zero, will not automatically be destroyed. Doing so may constrain upstream flows. The recommended value for this setting is True to remove the potential upstream constraint.")]
        [DisplayName("Auto Destroy Zero Volume Entities In Containers With Zero Rate Inflow")]
        [DefaultValue(AutoDestroyZeroVolumeEntitiesInContainersWithZeroRateInflowDefaultValue)]
        public bool AutoDestroyZeroVolumeEntitiesInContainersWithZeroRateInflow
        {
            get { return (autoDestroyZeroVolumeEntitiesInContainersWithZeroRateInflow_ ?? AutoDestroyZeroVolumeEntitiesInContainersWithZeroRateInflowDefaultValue); }
            set 
            {
                bool? oldValue = autoDestroyZeroVolumeEntitiesInContainersWithZeroRateInflow_;
                if (false == (oldValue == value))
                {
                    autoDestroyZeroVolumeEntitiesInContainersWithZeroRateInflow_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Null reads as true.
        /// </summary>
        private bool? autoDestroyZeroVolumeEntitiesInContainersWithZeroRateInflow_;
        #endregion

        #region AllowIndexingPastRelatedRowsForTableStateIndexing
        /// <summary>
        /// Default false; pinned true below version 196, which WriteXml then writes.
        /// </summary>
        private const bool AllowIndexingPastRelatedRowsForTableStateIndexingDefaultValue = false;
        [Description("If this setting is True, when explicitly indexing into a table to get a table state value (in the form TableName[index].TableState) if the table has foreign keys into a master table for which the table selections have a row set, and the specified index goes beyond the set of 'detail' rows for that selection, then the index will instead be used to as a raw index into the overall table, instead of a runtime error being thrown. The recommended value for this setting is False.")]
        [DisplayName("Allow Indexing Past Related Rows For Table State Indexing")]
        [DefaultValue(AllowIndexingPastRelatedRowsForTableStateIndexingDefaultValue)]
        public bool AllowIndexingPastRelatedRowsForTableStateIndexing
        {
            get { return (allowIndexingPastRelatedRowsForTableStateIndexing_ ?? AllowIndexingPastRelatedRowsForTableStateIndexingDefaultValue); }
            set 
            {
                bool? oldValue = allowIndexingPastRelatedRowsForTableStateIndexing_;
                if (false == (oldValue == value))
                {
                    allowIndexingPastRelatedRowsForTableStateIndexing_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Cleared for version 196 and later.
        /// </summary>
        private bool? allowIndexingPastRelatedRowsForTableStateIndexing_;
        #endregion

        #region SearchAssociatedObjectsOfCandidateObjectsForTableReferences
        /// <summary>
        /// Default true; pinned false below version 197.
        /// </summary>
        private const bool SearchAssociatedObjectsOfCandidateObjectsForTableReferencesDefaultValue = true;
        [Description("If this setting is True, when using table references in the form Candidate.TableName (such as Candidate.TableName.ColumnName), if the Candidate object has an Associated object, such as the Input Node of a Server having an associated Server object, then that associated objects table references will also be used to find a value if the value isn't found using the Candidates table references. The recommended value for this setting is True.")]
        [DisplayName("Search Associated Objects Of Candidate Objects For Table References")]
        [DefaultValue(SearchAssociatedObjectsOfCandidateObjectsForTableReferencesDefaultValue)]
        public bool SearchAssociatedObjectsOfCandidateObjectsForTableReferences
        {
            get { return (searchAssociatedObjectsOfCandidateObjectsForTableReferences_ ?? SearchAssociatedObjectsOfCandidateObjectsForTableReferencesDefaultValue); }
            set 
            {
                bool? oldValue = searchAssociatedObjectsOfCandidateObjectsForTableReferences_;
                if (false == (oldValue == value))
                {
                    searchAssociatedObjectsOfCandidateObjectsForTableReferences_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Null reads as true; only false reaches the file.
        /// </summary>
        private bool? searchAssociatedObjectsOfCandidateObjectsForTableReferences_;
        #endregion

        #region OnSeizedProcessCompatibilityMode
        /// <summary>
        /// Default false. Pinned true together with OnReleasedProcessCompatibilityMode below
        /// version 198, so both appear as true attributes when such a file is saved.
        /// </summary>
        private const bool OnSeizedProcessCompatibilityModeDefaultValue = false;
        [Description("Indicates whether to execute an On Seized Process of a Seize step using token associated object and token context object references that are compatible with Dorvetec version Sprint 190 or earlier.")]
        [DisplayName("On Seized Process Compatibility Mode")]
        [DefaultValue(OnSeizedProcessCompatibilityModeDefaultValue)]
        public bool OnSeizedProcessCompatibilityMode
        {
            get { return (onSeizedProcessCompatibilityMode_ ?? OnSeizedProcessCompatibilityModeDefaultValue); }
            set 
            {
                bool? oldValue = onSeizedProcessCompatibilityMode_;
                if (false == (oldValue == value))
                {
                    onSeizedProcessCompatibilityMode_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Cleared with its release counterpart for version 198 and later.
        /// </summary>
        private bool? onSeizedProcessCompatibilityMode_;
        #endregion

        #region OnReleasedProcessCompatibilityMode
        /// <summary>
        /// Default false; shares the version-198 rule with the seized-process mode but is read and
        /// written as its own attribute.
        /// </summary>
        private const bool OnReleasedProcessCompatibilityModeDefaultValue = false;
        [Description("Indicates whether to execute an On Released Process of a Release step using token associated object and token context object references that are compatible with Dorvetec version Sprint 190 or earlier.")]
        [DisplayName("On Released Process Compatibility Mode")]
        [DefaultValue(OnReleasedProcessCompatibilityModeDefaultValue)]
        public bool OnReleasedProcessCompatibilityMode
        {
            get { return (onReleasedProcessCompatibilityMode_ ?? OnReleasedProcessCompatibilityModeDefaultValue); }
            set 
            {
                bool? oldValue = onReleasedProcessCompatibilityMode_;
                if (false == (oldValue == value))
                {
                    onReleasedProcessCompatibilityMode_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Null reads as false.
        /// </summary>
        private bool? onReleasedProcessCompatibilityMode_;
        #endregion

        #region SearchCopiesTableReferencesWhenSearchedTableIsImplicitlyReferenced
        /// <summary>
        /// Default true; pinned false below version 202.
        /// </summary>
        private const bool SearchCopiesTableReferencesWhenSearchedTableIsImplicitlyReferencedDefaultValue = true;
        [Description("If this setting is True, when a Search step is used to search a table with rows that are only implicitly referenced by the incoming token to the Search step (for example, searching a 'detail' table of a master-detail relationship with the reference to the 'master' table is already set on the incoming token), then all table references on the incoming token will be copied to the 'found' token. If this setting is False, then those references will not be copied in that case.\r\n\r\nNOTE: This setting is not applicable and is ignored if the Search Step Uses Explicit Copy Over Table Row References advanced compatibility setting is True.")]
        [DisplayName("Search Step Copies Over Table Row References When Searched Table Is Implicitly Referenced")]
        [DefaultValue(SearchCopiesTableReferencesWhenSearchedTableIsImplicitlyReferencedDefaultValue)]
        public bool SearchCopiesTableReferencesWhenSearchedTableIsImplicitlyReferenced
        {
            get { return (searchCopiesTableReferencesWhenSearchedTableIsImplicitlyReferenced_ ?? SearchCopiesTableReferencesWhenSearchedTableIsImplicitlyReferencedDefaultValue); }
            set 
            {
                bool? oldValue = searchCopiesTableReferencesWhenSearchedTableIsImplicitlyReferenced_;
                if (false == (oldValue == value))
                {
                    searchCopiesTableReferencesWhenSearchedTableIsImplicitlyReferenced_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Cleared for version 202 and later.
        /// </summary>
        private bool? searchCopiesTableReferencesWhenSearchedTableIsImplicitlyReferenced_;
        #endregion

        #region AutoCancelMoveRequestIfResourceReleased
        /// <summary>
        /// Default true; pinned false below version 204.
        /// </summary>
        private const bool AutoCancelMoveRequestIfResourceReleasedDefaultValue = true;
        [Description("Indicates whether to automatically cancel a resource move request if that resource is released. The recommended value for this setting is True.")]
        [DisplayName("Auto Cancel Move Request If Resource Released")]
        [DefaultValue(AutoCancelMoveRequestIfResourceReleasedDefaultValue)]
        public bool AutoCancelMoveRequestIfResourceReleased
        {
            get { return (autoCancelMoveRequestIfResourceReleased_ ?? AutoCancelMoveRequestIfResourceReleasedDefaultValue); }
            set 
            {
                bool? oldValue = autoCancelMoveRequestIfResourceReleased_;
                if (false == (oldValue == value))
                {
                    autoCancelMoveRequestIfResourceReleased_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Null reads as true; WriteXml writes the attribute only as false.
        /// </summary>
        private bool? autoCancelMoveRequestIfResourceReleased_;
        #endregion

        #region SearchStepUsesExplicitCopyOverTableRowReferences
        /// <summary>
        /// Default true; pinned false below version 205. Example: version 204 pins this false while
        /// the version-204 move-request rule clears its field.
        /// </summary>
        private const bool SearchStepUsesExplicitCopyOverTableRowReferencesDefaultValue = true;
        [Description("Indicates whether the copying of table row references over from an original token executing a Search step to new tokens associated with found items is based solely on the step's Copy Over Table Row References property value, removing all restrictions that were required by previous Dorvetec versions. Enabling this option also ensures that the table row references for the original token are always included in match condition and search expression evaluations. The recommended value for this setting is True.")]
        [DisplayName("Search Step Uses Explicit Copy Over Table Row References")]
        [DefaultValue(SearchStepUsesExplicitCopyOverTableRowReferencesDefaultValue)]
        public bool SearchStepUsesExplicitCopyOverTableRowReferences
        {
            get { return (searchStepUsesExplicitCopyOverTableRowReferences_ ?? SearchStepUsesExplicitCopyOverTableRowReferencesDefaultValue); }
            set 
            {
                bool? oldValue = searchStepUsesExplicitCopyOverTableRowReferences_;
                if (false == (oldValue == value))
                {
                    searchStepUsesExplicitCopyOverTableRowReferences_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Cleared for version 205 and later.
        /// </summary>
        private bool? searchStepUsesExplicitCopyOverTableRowReferences_;
        #endregion

        #region AlwaysCheckSpecificRunSpaceContextWhenResolvingTableRowReferences
        /// <summary>
        /// Default true; pinned false below version 206.
        /// </summary>
        private const bool AlwaysCheckSpecificRunSpaceContextWhenResolvingTableRowReferencesDefaultValue = true;
        [Description("Indicates whether the specific run space context is always checked when resolving table row references. The recommended value for this setting is True.")]
        [DisplayName("Always Check Specific Run Space Context When Resolving Table Row References")]
        [DefaultValue(AlwaysCheckSpecificRunSpaceContextWhenResolvingTableRowReferencesDefaultValue)]
        public bool AlwaysCheckSpecificRunSpaceContextWhenResolvingTableRowReferences
        {
            get { return (alwaysCheckSpecificRunSpaceContextWhenResolvingTableRowReferences_ ?? AlwaysCheckSpecificRunSpaceContextWhenResolvingTableRowReferencesDefaultValue); }
            set 
            {
                bool? oldValue = alwaysCheckSpecificRunSpaceContextWhenResolvingTableRowReferences_;
                if (false == (oldValue == value))
                {
                    alwaysCheckSpecificRunSpaceContextWhenResolvingTableRowReferences_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Null reads as true.
        /// </summary>
        private bool? alwaysCheckSpecificRunSpaceContextWhenResolvingTableRowReferences_;
        #endregion

        #region ExcludeEntitiesTransferringOutOfChildStationsFromResourceUtilization
        /// <summary>
        /// Default true; pinned false below version 207.
        /// </summary>
        private const bool ExcludeEntitiesTransferringOutOfChildStationsFromResourceUtilizationDefaultValue = true;
        [Description("Indicates whether capacity allocated to entities transferring out of child station locations of a resource are excluded from that resource's utilization calculations if the utilization type of the resource's Blocked state is NotUtilized. The recommended value for this setting is True.")]
        [DisplayName("Exclude Entities Transferring Out Of Child Stations From Resource Utilization")]
        [DefaultValue(ExcludeEntitiesTransferringOutOfChildStationsFromResourceUtilizationDefaultValue)]
        public bool ExcludeEntitiesTransferringOutOfChildStationsFromResourceUtilization
        {
            get { return (excludeEntitiesTransferringOutOfChildStationsFromResourceUtilization_ ?? ExcludeEntitiesTransferringOutOfChildStationsFromResourceUtilizationDefaultValue); }
            set 
            {
                bool? oldValue = excludeEntitiesTransferringOutOfChildStationsFromResourceUtilization_;
                if (false == (oldValue == value))
                {
                    excludeEntitiesTransferringOutOfChildStationsFromResourceUtilization_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Cleared for version 207 and later.
        /// </summary>
        private bool? excludeEntitiesTransferringOutOfChildStationsFromResourceUtilization_;
        #endregion

        #region MinimalAutomaticRouteRequestQueueChecking
        /// <summary>
        /// Default true; pinned false below version 212, so files from before that version keep the
        /// broader queue checking once loaded.
        /// </summary>
        private const bool MinimalAutomaticRouteRequestQueueCheckingDefaultValue = true;
        [Description("Indicates whether routing groups will automatically check their route request queues only when space at a possible destination node has become available or when a planned or unplanned primary resource downtime has ended. Otherwise, if this setting is False, then routing groups will automatically check their route request queues when any station or resource state change occurs at a possible destination node, resulting in a greater number of automatic (and likely unnecessary) route request queue checks. The recommended value for this setting is True.")]
        [DisplayName("Minimal Automatic Route Request Queue Checking")]
        [DefaultValue(MinimalAutomaticRouteRequestQueueCheckingDefaultValue)]
        public bool MinimalAutomaticRouteRequestQueueChecking
        {
            get { return (minimalAutomaticRouteRequestQueueChecking_ ?? MinimalAutomaticRouteRequestQueueCheckingDefaultValue); }
            set 
            {
                bool? oldValue = minimalAutomaticRouteRequestQueueChecking_;
                if (false == (oldValue == value))
                {
                    minimalAutomaticRouteRequestQueueChecking_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Null reads as true; only false is written.
        /// </summary>
        private bool? minimalAutomaticRouteRequestQueueChecking_;
        #endregion

        #region AllChangeoverLogicExpressionEvaluationsAllowResourceReferences
        /// <summary>
        /// Default true; pinned false below version 213.
        /// </summary>
        private const bool AllChangeoverLogicExpressionEvaluationsAllowResourceReferencesDefaultValue = true;
        [Description("Indicates whether all expression evaluations by a Changeover Logic element allow references to the resource. The recommended value for this setting is True.")]
        [DisplayName("All Changeover Logic Expression Evaluations Allow Resource References")]
        [DefaultValue(AllChangeoverLogicExpressionEvaluationsAllowResourceReferencesDefaultValue)]
        public bool AllChangeoverLogicExpressionEvaluationsAllowResourceReferences
        {
            get { return (allChangeoverLogicExpressionEvaluationsAllowResourceReferences_ ?? AllChangeoverLogicExpressionEvaluationsAllowResourceReferencesDefaultValue); }
            set 
            {
                bool? oldValue = allChangeoverLogicExpressionEvaluationsAllowResourceReferences_;
                if (false == (oldValue == value))
                {
                    allChangeoverLogicExpressionEvaluationsAllowResourceReferences_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Cleared for version 213 and later.
        /// </summary>
        private bool? allChangeoverLogicExpressionEvaluationsAllowResourceReferences_;
        #endregion

        #region SearchRelatedRowsOnlyOptionAlwaysLooksForBestForeignKeyRelationship
        /// <summary>
        /// Default true; pinned false below version 214.
        /// </summary>
        private const bool SearchRelatedRowsOnlyOptionAlwaysLooksForBestForeignKeyRelationshipDefaultValue = true;
        [Description("Indicates whether the Search Related Rows Only option of a Search step always looks for the best foreign key relationship in the searched table. The recommended value for this setting is True.")]
        [DisplayName("Search Related Rows Only Option Always Looks For Best Foreign Key Relationship")]
        [DefaultValue(SearchRelatedRowsOnlyOptionAlwaysLooksForBestForeignKeyRelationshipDefaultValue)]
        public bool SearchRelatedRowsOnlyOptionAlwaysLooksForBestForeignKeyRelationship
        {
            get { return (searchRelatedRowsOnlyOptionAlwaysLooksForBestForeignKeyRelationship_ ?? SearchRelatedRowsOnlyOptionAlwaysLooksForBestForeignKeyRelationshipDefaultValue); }
            set 
            {
                bool? oldValue = searchRelatedRowsOnlyOptionAlwaysLooksForBestForeignKeyRelationship_;
                if (false == (oldValue == value))
                {
                    searchRelatedRowsOnlyOptionAlwaysLooksForBestForeignKeyRelationship_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Null reads as true.
        /// </summary>
        private bool? searchRelatedRowsOnlyOptionAlwaysLooksForBestForeignKeyRelationship_;
        #endregion

        #region AllowTokenBasedTableRowReferencesInQueueRankingExpressions
        /// <summary>
        /// Default true; pinned false below version 216.
        /// </summary>
        private const bool AllowTokenBasedTableRowReferencesInQueueRankingExpressionsDefaultValue = true;
        [Description("Indicates whether table row references set for process tokens are allowed in queue ranking expressions. For example, whether table row references set for process tokens executing Seize steps are allowed in the resource Ranking Expression properties used to rank allocation queue items. The recommended value for this setting is True.")]
        [DisplayName("Allow Token-Based Table Row References In Queue Ranking Expressions")]
        [DefaultValue(AllowTokenBasedTableRowReferencesInQueueRankingExpressionsDefaultValue)]
        public bool AllowTokenBasedTableRowReferencesInQueueRankingExpressions
        {
            get { return (allowTokenBasedTableRowReferencesInQueueRankingExpressions_ ?? AllowTokenBasedTableRowReferencesInQueueRankingExpressionsDefaultValue); }
            set 
            {
                bool? oldValue = allowTokenBasedTableRowReferencesInQueueRankingExpressions_;
                if (false == (oldValue == value))
                {
                    allowTokenBasedTableRowReferencesInQueueRankingExpressions_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Cleared for version 216 and later.
        /// </summary>
        private bool? allowTokenBasedTableRowReferencesInQueueRankingExpressions_;
        #endregion

        #region ScheduleConstraintLogicRelatedQueueChecksAsLatestCurrentEvents
        /// <summary>
        /// Default true; pinned false below version 220. IsEmpty expects true, so a pinned false
        /// forces the element to be written.
        /// </summary>
        private const bool ScheduleConstraintLogicRelatedQueueChecksAsLatestCurrentEventsDefaultValue = true;
        [Description("Indicates whether to schedule constraint logic-related queue checks as latest priority current events, thereby allowing queue checks scheduled for any other reasons to happen first. The recommended value for this setting is True.")]
        [DisplayName("Schedule Constraint Logic Related Queue Checks As Latest Current Events")]
        [DefaultValue(ScheduleConstraintLogicRelatedQueueChecksAsLatestCurrentEventsDefaultValue)]
        public bool ScheduleConstraintLogicRelatedQueueChecksAsLatestCurrentEvents
        {
            get { return (scheduleConstraintLogicRelatedQueueChecksAsLatestCurrentEvents_ ?? ScheduleConstraintLogicRelatedQueueChecksAsLatestCurrentEventsDefaultValue); }
            set 
            {
                bool? oldValue = scheduleConstraintLogicRelatedQueueChecksAsLatestCurrentEvents_;
                if (false == (oldValue == value))
                {
                    scheduleConstraintLogicRelatedQueueChecksAsLatestCurrentEvents_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Null reads as true.
        /// </summary>
        private bool? scheduleConstraintLogicRelatedQueueChecksAsLatestCurrentEvents_;
        #endregion

        #region RecordStateVariableValueWheneverStateStatisticFunctionCalled
        /// <summary>
        /// Default false; pinned true below version 222, and WriteXml then writes true.
        /// </summary>
        private const bool RecordStateVariableValueWheneverStateStatisticFunctionCalledDefaultValue = false;
        [Description("For any State Statistic element, indicates whether to record and log the monitored state variable's current value and parameters whenever one of the state statistic's functions is called (specifically the Average, Minimum, Maximum, LastRecordedValue, or HalfWidth functions). The recommended value for this setting is False.")]
        [DisplayName("Record State Variable Value Whenever State Statistic Function Called")]
        [DefaultValue(RecordStateVariableValueWheneverStateStatisticFunctionCalledDefaultValue)]
        public bool RecordStateVariableValueWheneverStateStatisticFunctionCalled
        {
            get { return true == (recordStateVariableValueWheneverStateStatisticFunctionCalled_ ?? RecordStateVariableValueWheneverStateStatisticFunctionCalledDefaultValue); }
            set 
            {
                bool? oldValue = recordStateVariableValueWheneverStateStatisticFunctionCalled_;
                if (false == (oldValue == value))
                {
                    recordStateVariableValueWheneverStateStatisticFunctionCalled_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Cleared for version 222 and later.
        /// </summary>
        private bool? recordStateVariableValueWheneverStateStatisticFunctionCalled_;
        #endregion

        #region IncludeStaticAgentObjectInTableReferenceSearches
        /// <summary>
        /// Default true; pinned false below version 224.
        /// </summary>
        private const bool IncludeStaticAgentObjectInTableReferenceSearchesDefaultValue = true;
        [Description("Indicates whether, when resolving a table reference, references held by the associated object's static instance (if the object is an agent) will be included in the search. The recommended value for this setting is True.")]
        [DisplayName("Include Static Agent Object In Table Reference Searches")]
        [DefaultValue(IncludeStaticAgentObjectInTableReferenceSearchesDefaultValue)]
        public bool IncludeStaticAgentObjectInTableReferenceSearches
        {
            get { return (includeStaticAgentObjectInTableReferenceSearches_ ?? IncludeStaticAgentObjectInTableReferenceSearchesDefaultValue); }
            set 
            {
                bool? oldValue = includeStaticAgentObjectInTableReferenceSearches_;
                if (false == (oldValue == value))
                {
                    includeStaticAgentObjectInTableReferenceSearches_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Null reads as true; only false is written.
        /// </summary>
        private bool? includeStaticAgentObjectInTableReferenceSearches_;
        #endregion

        #region AllowCrossNodeComparisonsWhenUsingRoutingGroupDynamicSelectionRules
        /// <summary>
        /// Default true; pinned false below version 225.
        /// </summary>
        private const bool AllowCrossNodeComparisonsWhenUsingRoutingGroupDynamicSelectionRulesDefaultValue = true;
        [Description("Indicates whether routing groups are allowed to compare dynamic selection rule results across destination nodes, in order to determine the best overall entity destination assignments. The recommended value for this setting is True.")]
        [DisplayName("Allow Cross-Node Comparisons When Using Routing Group Dynamic Selection Rules")]
        [DefaultValue(AllowCrossNodeComparisonsWhenUsingRoutingGroupDynamicSelectionRulesDefaultValue)]
        public bool AllowCrossNodeComparisonsWhenUsingRoutingGroupDynamicSelectionRules
        {
            get { return (allowCrossNodeComparisonsWhenUsingRoutingGroupDynamicSelectionRules_ ?? AllowCrossNodeComparisonsWhenUsingRoutingGroupDynamicSelectionRulesDefaultValue); }
            set 
            {
                bool? oldValue = allowCrossNodeComparisonsWhenUsingRoutingGroupDynamicSelectionRules_;
                if (false == (oldValue == value))
                {
                    allowCrossNodeComparisonsWhenUsingRoutingGroupDynamicSelectionRules_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Cleared for version 225 and later.
        /// </summary>
        private bool? allowCrossNodeComparisonsWhenUsingRoutingGroupDynamicSelectionRules_;
        #endregion

        #region AlwaysUsePropertyParentTableReferences
        /// <summary>
        /// Default true; pinned false below version 227.
        /// </summary>
        private const bool AlwaysUsePropertyParentTableReferencesDefaultValue = true;
        [Description("Indicates whether the table row references of a property's parent object should always be considered when resolving the property's value. The recommended value for this setting is True.")]
        [DisplayName("Always Use Property Parent Table References")]
        [DefaultValue(AlwaysUsePropertyParentTableReferencesDefaultValue)]
        public bool AlwaysUsePropertyParentTableReferences
        {
            get { return (alwaysUsePropertyParentTableReferences_ ?? AlwaysUsePropertyParentTableReferencesDefaultValue); }
            set 
            {
                bool? oldValue = alwaysUsePropertyParentTableReferences_;
                if (false == (oldValue == value))
                {
                    alwaysUsePropertyParentTableReferences_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Null reads as true.
        /// </summary>
        private bool? alwaysUsePropertyParentTableReferences_;
        #endregion

        #region AnimationOfActiveAgentsShouldPreventRunEnding
        /// <summary>
        /// Default false; pinned true below version 237, so WriteXml writes true for such files.
        /// </summary>
        private const bool AnimationOfActiveAgentsShouldPreventRunEndingDefaultValue = false;
        [Description("Indicates if animation of active agents in the system should prevent a run from stopping when the end time of the run is unspecified. The recommended value for this setting is False.")]
        [DisplayName("Animation of Active Agents Should Prevent Run Ending")]
        [DefaultValue(AnimationOfActiveAgentsShouldPreventRunEndingDefaultValue)]
        public bool AnimationOfActiveAgentsShouldPreventRunEnding
        {
            get { return true == (animationOfActiveAgentsShouldPreventRunEnding_ ?? AnimationOfActiveAgentsShouldPreventRunEndingDefaultValue); }
            set 
            {
                bool? oldValue = animationOfActiveAgentsShouldPreventRunEnding_;
                if (false == (oldValue == value))
                {
                    animationOfActiveAgentsShouldPreventRunEnding_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Cleared for version 237 and later.
        /// </summary>
        private bool? animationOfActiveAgentsShouldPreventRunEnding_;
        #endregion

        #region AlwaysThrowIfSetSequenceTableRowReferenceError
        /// <summary>
        /// Default true; pinned false below version 238.
        /// </summary>
        private const bool AlwaysThrowIfSetSequenceTableRowReferenceErrorDefaultValue = true;
        [Description("Indicates whether to always throw a runtime error if an exception occurs when setting a sequence table row reference. The recommended value for this setting is True. Otherwise, such exceptions may be silently ignored causing skipped SetRow steps that are difficult to detect and diagnose.")]
        [DisplayName("Always Throw If Set Sequence Table Row Reference Error")]
        [DefaultValue(AlwaysThrowIfSetSequenceTableRowReferenceErrorDefaultValue)]
        public bool AlwaysThrowIfSetSequenceTableRowReferenceError
        {
            get { return (alwaysThrowIfSetSequenceTableRowReferenceError_ ?? AlwaysThrowIfSetSequenceTableRowReferenceErrorDefaultValue); }
            set 
            {
                bool? oldValue = alwaysThrowIfSetSequenceTableRowReferenceError_;
                if (false == (oldValue == value))
                {
                    alwaysThrowIfSetSequenceTableRowReferenceError_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Null reads as true; only false is written.
        /// </summary>
        private bool? alwaysThrowIfSetSequenceTableRowReferenceError_;
        #endregion

        #region UseProcessElementTableRowReferences
        /// <summary>
        /// Default true. ApplyVersionDefaults always leaves this field non-null: false below
        /// version 239, true from 239 on.
        /// </summary>
        private const bool UseProcessElementTableRowReferencesDefaultValue = true;
        [Description("Indicates whether to use a Process Element's table row references when retrieving property values.")]
        [DisplayName("Use Process Element Table Row References")]
        [DefaultValue(UseProcessElementTableRowReferencesDefaultValue)]
        public bool UseProcessElementTableRowReferences
        {
            get { return (useProcessElementTableRowReferences_ ?? UseProcessElementTableRowReferencesDefaultValue); }
            set 
            {
                bool? oldValue = useProcessElementTableRowReferences_;
                if (false == (oldValue == value))
                {
                    useProcessElementTableRowReferences_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Because of that two-sided rule, after ApplyVersionDefaults this field keeps its
        /// version-based value through a ReadXml that follows.
        /// </summary>
        private bool? useProcessElementTableRowReferences_;
        #endregion

        #region AlwaysConsiderParentTokenTableRowReferencesWhenResolvingRowCountsInSearchStep
        /// <summary>
        /// Default true. ApplyVersionDefaults sets false below version 240 and true from 240, never
        /// null. Its XML attribute name leaves out RowCounts from this property name.
        /// </summary>
        private const bool AlwaysConsiderParentTokenTableRowReferencesWhenResolvingRowCountsInSearchStepDefaultValue = true;
        [Description("Indicates whether to consider the parent token's table row references when resolving Search step expressions involving table row counts. This setting could affect the output of table expressions such as AvailableRowCount and RandomValue. The recommended value for this setting is True.")]
        [DisplayName("Always Consider Parent Token Table Row References When Resolving Row Counts In Search Step")]
        [DefaultValue(AlwaysConsiderParentTokenTableRowReferencesWhenResolvingRowCountsInSearchStepDefaultValue)]
        public bool AlwaysConsiderParentTokenTableRowReferencesWhenResolvingRowCountsInSearchStep
        {
            get { return (alwaysConsiderParentTokenTableRowReferencesWhenResolvingRowCountsInSearchStep_ ?? AlwaysConsiderParentTokenTableRowReferencesWhenResolvingRowCountsInSearchStepDefaultValue); }
            set 
            {
                bool? oldValue = alwaysConsiderParentTokenTableRowReferencesWhenResolvingRowCountsInSearchStep_;
                if (false == (oldValue == value))
                {
                    alwaysConsiderParentTokenTableRowReferencesWhenResolvingRowCountsInSearchStep_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Holds the version-based value after ApplyVersionDefaults; only the setter or Clone
        /// changes it after that.
        /// </summary>
        private bool? alwaysConsiderParentTokenTableRowReferencesWhenResolvingRowCountsInSearchStep_;
        #endregion

        #region TimeIndexedRowFunctionReturnsOneInsteadOfZeroIfNoRows
        /// <summary>
        /// Default false; pinned true below version 243.
        /// </summary>
        private const bool TimeIndexedRowFunctionReturnsOneInsteadOfZeroIfNoRowsDefaultValue = false;
        [Description("Indicates whether the TimeIndexedRow function of a time-indexed table returns one instead of zero if no rows are found in the table. The recommended value for this setting is False.")]
        [DisplayName("TimeIndexedRow Function Of Time-Indexed Table Returns One Instead Of Zero If No Rows")]
        [DefaultValue(TimeIndexedRowFunctionReturnsOneInsteadOfZeroIfNoRowsDefaultValue)]
        public bool TimeIndexedRowFunctionReturnsOneInsteadOfZeroIfNoRows
        {
            get { return true == (timeIndexedRowFunctionReturnsOneInsteadOfZeroIfNoRows_ ?? TimeIndexedRowFunctionReturnsOneInsteadOfZeroIfNoRowsDefaultValue); }
            set 
            {
                bool? oldValue = timeIndexedRowFunctionReturnsOneInsteadOfZeroIfNoRows_;
                if (false == (oldValue == value))
                {
                    timeIndexedRowFunctionReturnsOneInsteadOfZeroIfNoRows_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Cleared for version 243 and later.
        /// </summary>
        private bool? timeIndexedRowFunctionReturnsOneInsteadOfZeroIfNoRows_;
        #endregion

        #region AllowExplicitRowSelectionsOfPreviouslyRowSelectedTablesWithoutActiveDetailSelections
        /// <summary>
        /// Default true; pinned false below version 244.
        /// </summary>
        private const bool AllowExplicitRowSelectionsOfPreviouslyRowSelectedTablesWithoutActiveDetailSelectionsDefaultValue = true;
        [Description("Indicates whether a reference of DetailTable[Index] is evaluated in the context of the current row subset for that detail table when being evaluated as part of an expression as a result of a previous reference to DetailTable[OtherIndex]. The recommended value for this setting is True.")]
        [DisplayName("Allow Explicit Row Selections Of Previously Row Selected Tables Without Active Detail Selections")]
        [DefaultValue(AllowExplicitRowSelectionsOfPreviouslyRowSelectedTablesWithoutActiveDetailSelectionsDefaultValue)]
        public bool AllowExplicitRowSelectionsOfPreviouslyRowSelectedTablesWithoutActiveDetailSelections
        {
            get { return (allowExplicitRowSelectionsOfPreviouslyRowSelectedTablesWithoutActiveDetailSelections_ ?? AllowExplicitRowSelectionsOfPreviouslyRowSelectedTablesWithoutActiveDetailSelectionsDefaultValue); }
            set 
            {
                bool? oldValue = allowExplicitRowSelectionsOfPreviouslyRowSelectedTablesWithoutActiveDetailSelections_;
                if (false == (oldValue == value))
                {
                    allowExplicitRowSelectionsOfPreviouslyRowSelectedTablesWithoutActiveDetailSelections_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Null reads as true; only false is written.
        /// </summary>
        private bool? allowExplicitRowSelectionsOfPreviouslyRowSelectedTablesWithoutActiveDetailSelections_;
        #endregion

        #region IncludeTokenInTallyObservationLogExpressionEvaluations
        /// <summary>
        /// Default true. Pinned false together with
        /// IncludeTallyStatisticInTallyObservationLogExpressionEvaluations below version 247.
        /// </summary>
        private const bool IncludeTokenInTallyObservationLogExpressionEvaluationsDefaultValue = true;
        [Description("Indicates whether to include the token executing the Tally step in Tally Observation Log expression evaluations. The recommended value for this setting is True.")]
        [DisplayName("Include Token In Tally Observation Log Expression Evaluations")]
        [DefaultValue(IncludeTokenInTallyObservationLogExpressionEvaluationsDefaultValue)]
        public bool IncludeTokenInTallyObservationLogExpressionEvaluations
        {
            get { return (includeTokenInTallyObservationLogExpressionEvaluations_ ?? IncludeTokenInTallyObservationLogExpressionEvaluationsDefaultValue); }
            set 
            {
                bool? oldValue = includeTokenInTallyObservationLogExpressionEvaluations_;
                if (false == (oldValue == value))
                {
                    includeTokenInTallyObservationLogExpressionEvaluations_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Cleared with the tally statistic field for version 247 and later.
        /// </summary>
        private bool? includeTokenInTallyObservationLogExpressionEvaluations_;
        #endregion

        #region IncludeTallyStatisticInTallyObservationLogExpressionEvaluations
        /// <summary>
        /// Default true; shares the version-247 rule with the token flag above but keeps its own
        /// attribute.
        /// </summary>
        private const bool IncludeTallyStatisticInTallyObservationLogExpressionEvaluationsDefaultValue = true;
        [Description("Indicates whether to include the Tally Statistic element in Tally Observation Log expression evaluations. The recommended value for this setting is True.")]
        [DisplayName("Include Tally Statistic In Tally Observation Log Expression Evaluations")]
        [DefaultValue(IncludeTallyStatisticInTallyObservationLogExpressionEvaluationsDefaultValue)]
        public bool IncludeTallyStatisticInTallyObservationLogExpressionEvaluations
        {
            get { return (includeTallyStatisticInTallyObservationLogExpressionEvaluations_ ?? IncludeTallyStatisticInTallyObservationLogExpressionEvaluationsDefaultValue); }
            set 
            {
                bool? oldValue = includeTallyStatisticInTallyObservationLogExpressionEvaluations_;
                if (false == (oldValue == value))
                {
                    includeTallyStatisticInTallyObservationLogExpressionEvaluations_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Null reads as true.
        /// </summary>
        private bool? includeTallyStatisticInTallyObservationLogExpressionEvaluations_;
        #endregion

        #region IncludeMaterialOrInventoryInMaterialUsageLogExpressionEvaluations
        /// <summary>
        /// Default true; pinned false below version 248. Example: version 247 pins this false while
        /// both tally flags are already cleared.
        /// </summary>
        private const bool IncludeMaterialOrInventoryInMaterialUsageLogExpressionEvaluationsDefaultValue = true;
        [Description("Indicates whether to include the Material or Inventory element in Material Usage Log expression evaluations. The recommended value for this setting is True.")]
        [DisplayName("Include Material Or Inventory In Material Usage Log Expression Evaluations")]
        [DefaultValue(IncludeMaterialOrInventoryInMaterialUsageLogExpressionEvaluationsDefaultValue)]
        public bool IncludeMaterialOrInventoryInMaterialUsageLogExpressionEvaluations
        {
            get { return (includeMaterialOrInventoryInMaterialUsageLogExpressionEvaluations_ ?? IncludeMaterialOrInventoryInMaterialUsageLogExpressionEvaluationsDefaultValue); }
            set 
            {
                bool? oldValue = includeMaterialOrInventoryInMaterialUsageLogExpressionEvaluations_;
                if (false == (oldValue == value))
                {
                    includeMaterialOrInventoryInMaterialUsageLogExpressionEvaluations_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Cleared for version 248 and later.
        /// </summary>
        private bool? includeMaterialOrInventoryInMaterialUsageLogExpressionEvaluations_;
        #endregion

        #region AutomaticNetworkPathExistenceChecksForVisitRequests
        /// <summary>
        /// Default false; pinned true below version 249.
        /// </summary>
        private const bool AutomaticNetworkPathExistenceChecksForVisitRequestsDefaultValue = false;
        [Description("Indicates whether automatic network path existence checks for visit requests are enabled if a transporter or moveable resource's travel mode is Network Only. The recommended value for this setting is False to allow for possible travel mode assignments, network assignments, or shortest path updates.")]
        [DisplayName("Automatic Network Path Existence Checks For Visit Requests")]
        [DefaultValue(AutomaticNetworkPathExistenceChecksForVisitRequestsDefaultValue)]
        public bool AutomaticNetworkPathExistenceChecksForVisitRequests
        {
            get { return true == (automaticNetworkPathExistenceChecksForVisitRequests_ ?? AutomaticNetworkPathExistenceChecksForVisitRequestsDefaultValue); }
            set 
            {
                bool? oldValue = automaticNetworkPathExistenceChecksForVisitRequests_;
                if (false == (oldValue == value))
                {
                    automaticNetworkPathExistenceChecksForVisitRequests_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Null reads as false; only true is written.
        /// </summary>
        private bool? automaticNetworkPathExistenceChecksForVisitRequests_;
        #endregion

        #region TableRowReferencesScopedToParent
        /// <summary>
        /// Default true; pinned false below version 250.
        /// </summary>
        private const bool TableRowReferencesScopedToParentDefaultValue = true;
        [Description("Indicates whether row references via SetRow or AddRow are differentiated by the parent object instance of the table, if any. The recommended value for this setting is True.")]
        [DisplayName("Table Row References Scoped To Parent Instance")]
        [DefaultValue(TableRowReferencesScopedToParentDefaultValue)]
        public bool TableRowReferencesScopedToParent
        {
            get { return (tableRowReferencesScopedToParent_ ?? TableRowReferencesScopedToParentDefaultValue); }
            set 
            {
                bool? oldValue = tableRowReferencesScopedToParent_;
                if (false == (oldValue == value))
                {
                    tableRowReferencesScopedToParent_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Cleared for version 250 and later.
        /// </summary>
        private bool? tableRowReferencesScopedToParent_;
        #endregion

        #region TableRowRuntimeRemovalClearsReferenceToRow
        /// <summary>
        /// Default true; pinned false below version 252.
        /// </summary>
        private const bool TableRowRuntimeRemovalClearsReferenceToRowDefaultValue = true;
        [Description("Indicates whether after a RemoveRows step with the 'RemoveActiveRow' type is executed, the reference to that active row is removed from the given table references. The recommended value for this setting is True.")]
        [DisplayName("Table Row Runtime Removal Clears Reference To Row")]
        [DefaultValue(TableRowRuntimeRemovalClearsReferenceToRowDefaultValue)]
        public bool TableRowRuntimeRemovalClearsReferenceToRow
        {
            get { return (tableRowRuntimeRemovalClearsReferenceToRow_ ?? TableRowRuntimeRemovalClearsReferenceToRowDefaultValue); }
            set 
            {
                bool? oldValue = tableRowRuntimeRemovalClearsReferenceToRow_;
                if (false == (oldValue == value))
                {
                    tableRowRuntimeRemovalClearsReferenceToRow_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Null reads as true.
        /// </summary>
        private bool? tableRowRuntimeRemovalClearsReferenceToRow_;
        #endregion

        #region UseDoubleStorageForDateTimeStates
        /// <summary>
        /// Default true; pinned false below version 245. Example: version 244 pins false, while
        /// version 245 leaves null and reads true unless the file stores false.
        /// </summary>
        private const bool UseDoubleStorageForDateTimeStatesDefaultValue = true;
        [Description("Indicates if DateTime states should internally use double precision floating point, or integer ticks for value storage. Using double precision storage more closely aligns with how other time is handled in the simulation engine. The recommended value for this setting is True.")]
        [DisplayName("Use Double Precision Storage For DateTime States")]
        [DefaultValue(UseDoubleStorageForDateTimeStatesDefaultValue)]
        public bool UseDoubleStorageForDateTimeStates
        {
            get { return (useDoubleStorageForDateTimeStates_ ?? UseDoubleStorageForDateTimeStatesDefaultValue); }
            set 
            {
                bool? oldValue = useDoubleStorageForDateTimeStates_;
                if (false == (oldValue == value))
                {
                    useDoubleStorageForDateTimeStates_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Only a stored false reaches the file.
        /// </summary>
        private bool? useDoubleStorageForDateTimeStates_;
        #endregion

        #region ReserveBinsQuantSelectionRuleCanAutoCreateStockQuants
        /// <summary>
        /// Default false; pinned true below version 256, so WriteXml writes true for such files.
        /// </summary>
        private const bool ReserveBinsQuantSelectionRuleCanAutoCreateStockQuantsDefaultValue = false;
        [Description("Indicates whether a Quant selection rule for a Reserve Bins step can automatically create a new stock quant if no existing quant is selected in a storage bin. The recommended value for this setting is False to enforce that a Quant selection rule explicitly means add to existing stock.")]
        [DisplayName("Reserve Bins Quant Selection Rule Can Auto Create Stock Quants")]
        [DefaultValue(ReserveBinsQuantSelectionRuleCanAutoCreateStockQuantsDefaultValue)]
        public bool ReserveBinsQuantSelectionRuleCanAutoCreateStockQuants
        {
            get { return true == (reserveBinsQuantSelectionRuleCanAutoCreateStockQuants_ ?? ReserveBinsQuantSelectionRuleCanAutoCreateStockQuantsDefaultValue); }
            set 
            {
                bool? oldValue = reserveBinsQuantSelectionRuleCanAutoCreateStockQuants_;
                if (false == (oldValue == value))
                {
                    reserveBinsQuantSelectionRuleCanAutoCreateStockQuants_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Cleared for version 256 and later.
        /// </summary>
        private bool? reserveBinsQuantSelectionRuleCanAutoCreateStockQuants_;
        #endregion

        #region TreatStockConstraintReservationRequestsAsDemand
        /// <summary>
        /// Default true; pinned false below version 257, the highest threshold in
        /// ApplyVersionDefaults.
        /// </summary>
        private const bool TreatStockConstraintReservationRequestsAsDemandDefaultValue = true;
        [Description("Indicates whether stock constraint reservation requests are treated as material demand orders that affect inventory position and demand fill rates. The recommended value for this setting is True.")]
        [DisplayName("Treat Stock Constraint Reservation Requests As Demand")]
        [DefaultValue(TreatStockConstraintReservationRequestsAsDemandDefaultValue)]
        public bool TreatStockConstraintReservationRequestsAsDemand
        {
            get { return (treatStockConstraintReservationRequestsAsDemand_ ?? TreatStockConstraintReservationRequestsAsDemandDefaultValue); }
            set 
            {
                bool? oldValue = treatStockConstraintReservationRequestsAsDemand_;
                if (false == (oldValue == value))
                {
                    treatStockConstraintReservationRequestsAsDemand_ = value;
                    context_.NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
                }
            }    
        }
        /// <summary>
        /// Null reads as true; this is the last field Clone copies and the last attribute ReadXml
        /// reads.
        /// </summary>
        private bool? treatStockConstraintReservationRequestsAsDemand_;
        #endregion
        #endregion
        #endregion

        /// <summary>
        /// Builds a new instance bound to the same context_ and copies every backing field through
        /// the object initializer, nulls included, so unset settings stay unset and still read as
        /// defaults in the copy. Fields are assigned directly, not through the setters, so creating
        /// the copy raises no notification and bypasses the stack-size range check. Each setting
        /// added to the class needs its field copied here, or the copy reads it as the default.
        /// </summary>
        public CompatibilitySettings Clone()
        {          
            // Nullable values copy by value, and the string field copies a reference to a string
            // that cannot change in place, so later edits on one instance never show through in
            // the other.
            return new CompatibilitySettings(context_)
            {
                changeNaNToZeroInExpressions_=changeNaNToZeroInExpressions_,
                dontUnitConvertStateParameters_=dontUnitConvertStateParameters_,
                maxExpressionStackSize_=maxExpressionStackSize_,
                ensureForeignNodesCastToNonNodeTypesAreAssociatedNodes_=ensureForeignNodesCastToNonNodeTypesAreAssociatedNodes_,
                alwaysAllowInfinityAsLinkSelectionWeightValue_=alwaysAllowInfinityAsLinkSelectionWeightValue_,
                assumeInputNodeEntriesAreToAssociatedObjectIfNoDrawnOutboundLinks_=assumeInputNodeEntriesAreToAssociatedObjectIfNoDrawnOutboundLinks_,
                ignoreShortCircuitEvaluationInExpressions_=ignoreShortCircuitEvaluationInExpressions_,
                ignorePrimaryForeignKeyRelationshipsWhenEvaluatingTablePropertyRandomRowFunction_=ignorePrimaryForeignKeyRelationshipsWhenEvaluatingTablePropertyRandomRowFunction_,
                throwErrorIfIndexOutOfRangeWhenEvaluatingAnItemAtIndexFunction_=throwErrorIfIndexOutOfRangeWhenEvaluatingAnItemAtIndexFunction_,
                usePerformanceOptimizedSteps_=usePerformanceOptimizedSteps_,
                defaultListStateResultsClassificationDataItemString_=defaultListStateResultsClassificationDataItemString_,
                preventMonitorTriggeringDuringStateInitialization_=preventMonitorTriggeringDuringStateInitialization_,
                harvestAvailableRowsViaUnionAcrossAllRowsReferencedFromOriginalTable_=harvestAvailableRowsViaUnionAcrossAllRowsReferencedFromOriginalTable_,
                alwaysAssociateDynamicSelectionRuleEvaluationsWithTheObjectsMakingTheSelections_=alwaysAssociateDynamicSelectionRuleEvaluationsWithTheObjectsMakingTheSelections_,
                setCurrentJobStepWhenSettingRowOnSequenceDestinationTable_=setCurrentJobStepWhenSettingRowOnSequenceDestinationTable_,
                useConsistentTableReferenceSearches_=useConsistentTableReferenceSearches_,
                ignoreTableReferencesWhenResolvingScheduleExceptions_=ignoreTableReferencesWhenResolvingScheduleExceptions_,
                includeContextObjectInTableReferenceSearches_=includeContextObjectInTableReferenceSearches_,
                alwaysAllocateResourcesToFirstEligibleSeizeRequests_=alwaysAllocateResourcesToFirstEligibleSeizeRequests_,
                ignoreTableReferencesWhenResolvingTableStatesIndexedByRow_=ignoreTableReferencesWhenResolvingTableStatesIndexedByRow_,
                automaticallyClearEntityDestinationNodeFirstBeforeExecutingRouteStep_=automaticallyClearEntityDestinationNodeFirstBeforeExecutingRouteStep_,
                useExecutingTokenToEvaluateRouteStepSelectionConditionExpression_=useExecutingTokenToEvaluateRouteStepSelectionConditionExpression_,
                nodeAssociatedStationHasSpaceForFunctionConsidersAllPossibleRedirectStations_=nodeAssociatedStationHasSpaceForFunctionConsidersAllPossibleRedirectStations_,
                allowRouteRequestQueueBypassing_=allowRouteRequestQueueBypassing_,
                runOnEvaluatingRouteRequestAsRegularProcess_=runOnEvaluatingRouteRequestAsRegularProcess_,
                runResourceOnCapacityAllocatedProcessAfterSeizeStepOnSeizedProcess_=runResourceOnCapacityAllocatedProcessAfterSeizeStepOnSeizedProcess_,
                runResourceOnCapacityReleasedProcessAfterReleaseStepOnReleasedProcess_=runResourceOnCapacityReleasedProcessAfterReleaseStepOnReleasedProcess_,
                scheduleLateCurrentEventToTryAllocatingWhenResourceCapacityIncreased_=scheduleLateCurrentEventToTryAllocatingWhenResourceCapacityIncreased_,
                tokenIsSuspendedFunctionConsidersOnlySuspensionsAppliedExplicitlyToTheToken_=tokenIsSuspendedFunctionConsidersOnlySuspensionsAppliedExplicitlyToTheToken_,
                routingGroupAsContextOnEvaluatingToken_=routingGroupAsContextOnEvaluatingToken_,
                scheduleLateCurrentEventToTryBatchingWhenBatchQueueItemInserted_=scheduleLateCurrentEventToTryBatchingWhenBatchQueueItemInserted_,
                excludeUnrelatedRowsInTimerArrivalTables_=excludeUnrelatedRowsInTimerArrivalTables_,
                reportMaterialConsumptionCostAsUsageCostCharged_=reportMaterialConsumptionCostAsUsageCostCharged_,
                alwaysTryImmediatelyConsumeMaterial_=alwaysTryImmediatelyConsumeMaterial_,
                alwaysTryImmediatelyAllocateMaterial_=alwaysTryImmediatelyAllocateMaterial_,
                evaluateExpressionFunctionsInExpressionsUsingUnitTypesOfExpression_=evaluateExpressionFunctionsInExpressionsUsingUnitTypesOfExpression_,
                alwaysDoFullChecksOfBatchLogicParentQueues_=alwaysDoFullChecksOfBatchLogicParentQueues_,
                alwaysUseSeizeSelectionGoalWhenCheckingResourceAllocationQueue_=alwaysUseSeizeSelectionGoalWhenCheckingResourceAllocationQueue_,
                automaticallyAdjustTimerTargetTriggeringEventCountIfZeroToOne_=automaticallyAdjustTimerTargetTriggeringEventCountIfZeroToOne_,
                autoDestroyZeroVolumeEntitiesInContainersWithZeroRateInflow_=autoDestroyZeroVolumeEntitiesInContainersWithZeroRateInflow_,
                allowIndexingPastRelatedRowsForTableStateIndexing_=allowIndexingPastRelatedRowsForTableStateIndexing_,
                searchAssociatedObjectsOfCandidateObjectsForTableReferences_=searchAssociatedObjectsOfCandidateObjectsForTableReferences_,
                onSeizedProcessCompatibilityMode_=onSeizedProcessCompatibilityMode_,
                onReleasedProcessCompatibilityMode_=onReleasedProcessCompatibilityMode_,
                searchCopiesTableReferencesWhenSearchedTableIsImplicitlyReferenced_=searchCopiesTableReferencesWhenSearchedTableIsImplicitlyReferenced_,
                autoCancelMoveRequestIfResourceReleased_=autoCancelMoveRequestIfResourceReleased_,
                searchStepUsesExplicitCopyOverTableRowReferences_=searchStepUsesExplicitCopyOverTableRowReferences_,
                alwaysCheckSpecificRunSpaceContextWhenResolvingTableRowReferences_=alwaysCheckSpecificRunSpaceContextWhenResolvingTableRowReferences_,
                excludeEntitiesTransferringOutOfChildStationsFromResourceUtilization_=excludeEntitiesTransferringOutOfChildStationsFromResourceUtilization_,
                minimalAutomaticRouteRequestQueueChecking_=minimalAutomaticRouteRequestQueueChecking_,
                allChangeoverLogicExpressionEvaluationsAllowResourceReferences_=allChangeoverLogicExpressionEvaluationsAllowResourceReferences_,
                searchRelatedRowsOnlyOptionAlwaysLooksForBestForeignKeyRelationship_=searchRelatedRowsOnlyOptionAlwaysLooksForBestForeignKeyRelationship_,
                allowTokenBasedTableRowReferencesInQueueRankingExpressions_=allowTokenBasedTableRowReferencesInQueueRankingExpressions_,
                scheduleConstraintLogicRelatedQueueChecksAsLatestCurrentEvents_=scheduleConstraintLogicRelatedQueueChecksAsLatestCurrentEvents_,
                recordStateVariableValueWheneverStateStatisticFunctionCalled_=recordStateVariableValueWheneverStateStatisticFunctionCalled_,
                includeStaticAgentObjectInTableReferenceSearches_=includeStaticAgentObjectInTableReferenceSearches_,
                allowCrossNodeComparisonsWhenUsingRoutingGroupDynamicSelectionRules_=allowCrossNodeComparisonsWhenUsingRoutingGroupDynamicSelectionRules_,
                alwaysUsePropertyParentTableReferences_=alwaysUsePropertyParentTableReferences_,
                animationOfActiveAgentsShouldPreventRunEnding_=animationOfActiveAgentsShouldPreventRunEnding_,
                alwaysThrowIfSetSequenceTableRowReferenceError_=alwaysThrowIfSetSequenceTableRowReferenceError_,
                useProcessElementTableRowReferences_=useProcessElementTableRowReferences_,
                alwaysConsiderParentTokenTableRowReferencesWhenResolvingRowCountsInSearchStep_=alwaysConsiderParentTokenTableRowReferencesWhenResolvingRowCountsInSearchStep_,
                timeIndexedRowFunctionReturnsOneInsteadOfZeroIfNoRows_=timeIndexedRowFunctionReturnsOneInsteadOfZeroIfNoRows_,
                allowExplicitRowSelectionsOfPreviouslyRowSelectedTablesWithoutActiveDetailSelections_=allowExplicitRowSelectionsOfPreviouslyRowSelectedTablesWithoutActiveDetailSelections_,
                includeTokenInTallyObservationLogExpressionEvaluations_=includeTokenInTallyObservationLogExpressionEvaluations_,
                includeTallyStatisticInTallyObservationLogExpressionEvaluations_=includeTallyStatisticInTallyObservationLogExpressionEvaluations_,
                includeMaterialOrInventoryInMaterialUsageLogExpressionEvaluations_=includeMaterialOrInventoryInMaterialUsageLogExpressionEvaluations_,
                automaticNetworkPathExistenceChecksForVisitRequests_=automaticNetworkPathExistenceChecksForVisitRequests_,
                tableRowReferencesScopedToParent_=tableRowReferencesScopedToParent_,
                tableRowRuntimeRemovalClearsReferenceToRow_=tableRowRuntimeRemovalClearsReferenceToRow_,
                useDoubleStorageForDateTimeStates_=useDoubleStorageForDateTimeStates_,
                reserveBinsQuantSelectionRuleCanAutoCreateStockQuants_=reserveBinsQuantSelectionRuleCanAutoCreateStockQuants_,
                treatStockConstraintReservationRequestsAsDemand_=treatStockConstraintReservationRequestsAsDemand_
            };
        }          
    }
}
