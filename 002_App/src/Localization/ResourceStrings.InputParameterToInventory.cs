/*
 * Exposes localized text as static accessors on the partial ResourceStrings class, one
 * parameterless method per resource key. Each accessor passes a fixed key literal and the shared
 * resourceCulture value to Manager.GetString and returns the string it gets back, so all of them
 * read the same culture setting. A change to that value affects every later call at once. No
 * accessor caches its result or calls another, so they can be called in any order, and each call
 * does its own lookup. In every accessor here the method name is its key with the underscores
 * dropped; most keys have underscores, and a few have none.
 */
namespace Localization {
    using System.Runtime.CompilerServices;
    
    
    internal partial class ResourceStrings {
        
        /// <summary>
        /// Opens the InputParameter entries. The key InputParameter_ClassDescription becomes the
        /// method name by dropping its underscore. Renaming the method leaves the looked-up entry
        /// unchanged, while editing the literal changes which entry is read.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterClassDescription() {
            // The culture comes from resourceCulture, the value every accessor in the class
            // passes. The text returned therefore follows whatever that value holds at the moment
            // of the call, not when the class was first used.
            return Manager.GetString("InputParameter_ClassDescription", resourceCulture);
        }
        
        /// <summary>
        /// SpecialNameAttribute on each accessor sets the metadata flag that marks the method as
        /// specially named. It has no part in building the returned string. This accessor is the
        /// class-name counterpart of the one above and differs from it only in the last key
        /// segment.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterClassName() {
            return Manager.GetString("InputParameter_ClassName", resourceCulture);
        }
        
        /// <summary>
        /// Description half of the IncludeInResponseSensitivity pair. The key has three segments,
        /// InputParameter, IncludeInResponseSensitivity and Description, joined by underscores.
        /// Removing them gives the method name.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterIncludeInResponseSensitivityDescription() {
            return Manager.GetString("InputParameter_IncludeInResponseSensitivity_Description", resourceCulture);
        }
        
        /// <summary>
        /// Display-name half of the pair above. Its key differs from the description key only in
        /// the final segment, DisplayName instead of Description, which is the pattern every
        /// Description/DisplayName pair in the class follows.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterIncludeInResponseSensitivityDisplayName() {
            return Manager.GetString("InputParameter_IncludeInResponseSensitivity_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// The IncludeInSampleSizeError pair starts here, with the Description accessor placed
        /// before the DisplayName one as in the other pairs.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterIncludeInSampleSizeErrorDescription() {
            return Manager.GetString("InputParameter_IncludeInSampleSizeError_Description", resourceCulture);
        }
        
        /// <summary>
        /// Reads the DisplayName entry for IncludeInSampleSizeError. It shares its first two key
        /// segments with the accessor above.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterIncludeInSampleSizeErrorDisplayName() {
            return Manager.GetString("InputParameter_IncludeInSampleSizeError_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Start of the InputParameterDistribution entries, which run through the StandardDeviation
        /// pair. Alpha1 and Alpha2 below are separate key segments, each looked up on its own, so
        /// text for one never comes back from the other.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterDistributionAlpha1Description() {
            return Manager.GetString("InputParameterDistribution_Alpha1_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName partner of Alpha1. The digit stays in both the key segment and the method
        /// name unchanged.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterDistributionAlpha1DisplayName() {
            return Manager.GetString("InputParameterDistribution_Alpha1_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Alpha2 pair. A lookup for it does not fall back to Alpha1; the literal names only the
        /// Alpha2 entry.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterDistributionAlpha2Description() {
            return Manager.GetString("InputParameterDistribution_Alpha2_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the Alpha2 pair. It differs from the Alpha1 display-name key by the
        /// single digit.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterDistributionAlpha2DisplayName() {
            return Manager.GetString("InputParameterDistribution_Alpha2_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// A single ClassName entry for the distribution group, not a Description/DisplayName pair.
        /// It takes the same two-segment form as InputParameter_ClassName above.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterDistributionClassName() {
            return Manager.GetString("InputParameterDistribution_ClassName", resourceCulture);
        }
        
        /// <summary>
        /// The method name repeats Distribution because the key
        /// InputParameterDistribution_DistributionType_Description has the word in both its group
        /// prefix and its property segment.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterDistributionDistributionTypeDescription() {
            return Manager.GetString("InputParameterDistribution_DistributionType_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the DistributionType pair. Like its partner, its name doubles the
        /// word Distribution for the same reason.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterDistributionDistributionTypeDisplayName() {
            return Manager.GetString("InputParameterDistribution_DistributionType_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// K pair. The one-letter segment is used as it stands in the key and carries over
        /// unchanged into the method name.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterDistributionKDescription() {
            return Manager.GetString("InputParameterDistribution_K_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the K pair. Only the final segment differs from the description key
        /// above.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterDistributionKDisplayName() {
            return Manager.GetString("InputParameterDistribution_K_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Location pair. It follows the Group_Property_Description layout, so the key reads
        /// InputParameterDistribution_Location_Description.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterDistributionLocationDescription() {
            return Manager.GetString("InputParameterDistribution_Location_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the Location pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterDistributionLocationDisplayName() {
            return Manager.GetString("InputParameterDistribution_Location_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Maximum and Minimum below are separate pairs with their own keys. Neither lookup touches
        /// the other's entries.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterDistributionMaximumDescription() {
            return Manager.GetString("InputParameterDistribution_Maximum_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the Maximum pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterDistributionMaximumDisplayName() {
            return Manager.GetString("InputParameterDistribution_Maximum_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Mean pair. It is distinct from the NormalMean pair further down, whose property segment
        /// is a different word and so reads a different entry.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterDistributionMeanDescription() {
            return Manager.GetString("InputParameterDistribution_Mean_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the Mean pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterDistributionMeanDisplayName() {
            return Manager.GetString("InputParameterDistribution_Mean_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Minimum pair, the counterpart of the Maximum keys above within the same group prefix.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterDistributionMinimumDescription() {
            return Manager.GetString("InputParameterDistribution_Minimum_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the Minimum pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterDistributionMinimumDisplayName() {
            return Manager.GetString("InputParameterDistribution_Minimum_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Mode pair in the distribution group.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterDistributionModeDescription() {
            return Manager.GetString("InputParameterDistribution_Mode_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the Mode pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterDistributionModeDisplayName() {
            return Manager.GetString("InputParameterDistribution_Mode_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// NormalMean is a single key segment, not Normal plus Mean. It therefore reads a different
        /// entry from the Mean pair above even though both names end in Mean.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterDistributionNormalMeanDescription() {
            return Manager.GetString("InputParameterDistribution_NormalMean_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the NormalMean pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterDistributionNormalMeanDisplayName() {
            return Manager.GetString("InputParameterDistribution_NormalMean_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// NormalStandardDeviation is its own segment and stays separate from the StandardDeviation
        /// pair at the end of the group.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterDistributionNormalStandardDeviationDescription() {
            return Manager.GetString("InputParameterDistribution_NormalStandardDeviation_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the NormalStandardDeviation pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterDistributionNormalStandardDeviationDisplayName() {
            return Manager.GetString("InputParameterDistribution_NormalStandardDeviation_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// NumberOfDataSamples pair. The multi-word segment is written as one token in the key, so
        /// no underscores are dropped inside it.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterDistributionNumberOfDataSamplesDescription() {
            return Manager.GetString("InputParameterDistribution_NumberOfDataSamples_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the NumberOfDataSamples pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterDistributionNumberOfDataSamplesDisplayName() {
            return Manager.GetString("InputParameterDistribution_NumberOfDataSamples_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// NumberOfSuccesses pair. It is separate from NumberOfTrials below.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterDistributionNumberOfSuccessesDescription() {
            return Manager.GetString("InputParameterDistribution_NumberOfSuccesses_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the NumberOfSuccesses pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterDistributionNumberOfSuccessesDisplayName() {
            return Manager.GetString("InputParameterDistribution_NumberOfSuccesses_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// NumberOfTrials pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterDistributionNumberOfTrialsDescription() {
            return Manager.GetString("InputParameterDistribution_NumberOfTrials_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the NumberOfTrials pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterDistributionNumberOfTrialsDisplayName() {
            return Manager.GetString("InputParameterDistribution_NumberOfTrials_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// ProbabilityOfSuccess pair. It is kept apart from NumberOfSuccesses above by its
        /// different property segment.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterDistributionProbabilityOfSuccessDescription() {
            return Manager.GetString("InputParameterDistribution_ProbabilityOfSuccess_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the ProbabilityOfSuccess pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterDistributionProbabilityOfSuccessDisplayName() {
            return Manager.GetString("InputParameterDistribution_ProbabilityOfSuccess_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// RandomStream appears under both the InputParameterDistribution and
        /// InputParameterTableColumn prefixes. The prefix keeps the two keys apart, so each group
        /// can carry different text for the same property segment.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterDistributionRandomStreamDescription() {
            return Manager.GetString("InputParameterDistribution_RandomStream_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the distribution group's RandomStream pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterDistributionRandomStreamDisplayName() {
            return Manager.GetString("InputParameterDistribution_RandomStream_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Scale pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterDistributionScaleDescription() {
            return Manager.GetString("InputParameterDistribution_Scale_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the Scale pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterDistributionScaleDisplayName() {
            return Manager.GetString("InputParameterDistribution_Scale_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Shape pair. The ShapeA and ShapeB pairs below use longer segments and do not share this
        /// entry.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterDistributionShapeDescription() {
            return Manager.GetString("InputParameterDistribution_Shape_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the Shape pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterDistributionShapeDisplayName() {
            return Manager.GetString("InputParameterDistribution_Shape_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// ShapeA is a distinct segment. Dropping the trailing letter from the literal would read
        /// the Shape entry above instead.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterDistributionShapeADescription() {
            return Manager.GetString("InputParameterDistribution_ShapeA_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the ShapeA pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterDistributionShapeADisplayName() {
            return Manager.GetString("InputParameterDistribution_ShapeA_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// ShapeB pair, the sibling of ShapeA, differing from it by one letter in the key.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterDistributionShapeBDescription() {
            return Manager.GetString("InputParameterDistribution_ShapeB_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the ShapeB pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterDistributionShapeBDisplayName() {
            return Manager.GetString("InputParameterDistribution_ShapeB_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Last pair of the distribution group. Unlike NormalStandardDeviation above, its segment
        /// has no Normal prefix, so it is a separate entry.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterDistributionStandardDeviationDescription() {
            return Manager.GetString("InputParameterDistribution_StandardDeviation_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the StandardDeviation pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterDistributionStandardDeviationDisplayName() {
            return Manager.GetString("InputParameterDistribution_StandardDeviation_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// InputParameterExpression_ClassName keeps the underscore layout, while the two Expression
        /// keys after it have no underscores at all.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterExpressionClassName() {
            return Manager.GetString("InputParameterExpression_ClassName", resourceCulture);
        }
        
        /// <summary>
        /// This key has no underscores, so the method name and key are identical. A key written
        /// InputParameterExpression_Expression would map to this same method name and could not sit
        /// beside it, because both would be parameterless static methods of one class.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterExpressionExpression() {
            // The literal here has no separators, so a search for an underscore form of this key
            // will not find this accessor.
            return Manager.GetString("InputParameterExpressionExpression", resourceCulture);
        }
        
        /// <summary>
        /// Uses a Desc suffix instead of a _Description segment. The suffix is part of the key
        /// literal and has to match the entry name exactly for the lookup to find it.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterExpressionExpressionDesc() {
            return Manager.GetString("InputParameterExpressionExpressionDesc", resourceCulture);
        }
        
        /// <summary>
        /// Three keys share the InputParameterTableColumn_Error_ prefix and differ only in a fourth
        /// segment: InvalidColumn, InvalidReference or InvalidTable.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterTableColumnErrorInvalidColumn() {
            return Manager.GetString("InputParameterTableColumn_Error_InvalidColumn", resourceCulture);
        }
        
        /// <summary>
        /// Second of the three Error keys. Its last segment, InvalidReference, is the only part
        /// that differs from its neighbours.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterTableColumnErrorInvalidReference() {
            return Manager.GetString("InputParameterTableColumn_Error_InvalidReference", resourceCulture);
        }
        
        /// <summary>
        /// Third of the Error keys, ending in InvalidTable.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterTableColumnErrorInvalidTable() {
            return Manager.GetString("InputParameterTableColumn_Error_InvalidTable", resourceCulture);
        }
        
        /// <summary>
        /// IgnoreZeroValues pair for the table-column group.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterTableColumnIgnoreZeroValuesDescription() {
            return Manager.GetString("InputParameterTableColumn_IgnoreZeroValues_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the IgnoreZeroValues pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterTableColumnIgnoreZeroValuesDisplayName() {
            return Manager.GetString("InputParameterTableColumn_IgnoreZeroValues_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// The table-column group's RandomStream pair. Its prefix keeps it separate from the
        /// distribution group's RandomStream keys above.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterTableColumnRandomStreamDescription() {
            return Manager.GetString("InputParameterTableColumn_RandomStream_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the table-column RandomStream pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterTableColumnRandomStreamDisplayName() {
            return Manager.GetString("InputParameterTableColumn_RandomStream_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// RowEnd pair. It is separate from RowStart below, which sits after it in the key list.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterTableColumnRowEndDescription() {
            return Manager.GetString("InputParameterTableColumn_RowEnd_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the RowEnd pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterTableColumnRowEndDisplayName() {
            return Manager.GetString("InputParameterTableColumn_RowEnd_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// RowStart pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterTableColumnRowStartDescription() {
            return Manager.GetString("InputParameterTableColumn_RowStart_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the RowStart pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterTableColumnRowStartDisplayName() {
            return Manager.GetString("InputParameterTableColumn_RowStart_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// The property segment TableColumn repeats the end of the group prefix, which gives the
        /// doubled TableColumnTableColumn in the method name.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterTableColumnTableColumnDescription() {
            return Manager.GetString("InputParameterTableColumn_TableColumn_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the TableColumn pair. The same doubling appears in its name.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterTableColumnTableColumnDisplayName() {
            return Manager.GetString("InputParameterTableColumn_TableColumn_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// InputParameterTableValue is a prefix distinct from InputParameterTableColumn. It
        /// contributes only this ClassName entry.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterTableValueClassName() {
            return Manager.GetString("InputParameterTableValue_ClassName", resourceCulture);
        }
        
        /// <summary>
        /// Another key with no underscores. It is paired with the Desc accessor below in the same
        /// way as the Expression keys above.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterUnitType() {
            return Manager.GetString("InputParameterUnitType", resourceCulture);
        }
        
        /// <summary>
        /// Desc suffix again. The key is InputParameterUnitType with Desc appended, not a separate
        /// Description segment.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InputParameterUnitTypeDesc() {
            return Manager.GetString("InputParameterUnitTypeDesc", resourceCulture);
        }
        
        /// <summary>
        /// The Insert group has four properties, Object, ObjectType, QueueStateName and
        /// RankPlacement. Each has a Description key and a DisplayName key.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InsertObjectDescription() {
            return Manager.GetString("Insert_Object_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the Insert Object pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InsertObjectDisplayName() {
            return Manager.GetString("Insert_Object_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Object and ObjectType are separate key segments. The ObjectType accessors read different
        /// entries even though the two names share a prefix.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InsertObjectTypeDescription() {
            return Manager.GetString("Insert_ObjectType_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the ObjectType pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InsertObjectTypeDisplayName() {
            return Manager.GetString("Insert_ObjectType_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// QueueStateName pair in the Insert group.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InsertQueueStateNameDescription() {
            return Manager.GetString("Insert_QueueStateName_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the QueueStateName pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InsertQueueStateNameDisplayName() {
            return Manager.GetString("Insert_QueueStateName_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// RankPlacement pair, the last of the four Insert properties.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InsertRankPlacementDescription() {
            return Manager.GetString("Insert_RankPlacement_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the RankPlacement pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InsertRankPlacementDisplayName() {
            return Manager.GetString("Insert_RankPlacement_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// The Instance group pairs each property's Description with a Name key rather than
        /// DisplayName. Its four properties are CategoryProperty, DescriptionProperty, NameProperty
        /// and PublicProperty.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InstanceCategoryPropertyDescription() {
            return Manager.GetString("Instance_CategoryProperty_Description", resourceCulture);
        }
        
        /// <summary>
        /// Name half of the CategoryProperty pair. The final segment is Name, not DisplayName, so a
        /// DisplayName-style literal would not match it.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InstanceCategoryPropertyName() {
            return Manager.GetString("Instance_CategoryProperty_Name", resourceCulture);
        }
        
        /// <summary>
        /// The method name ends in DescriptionDescription because the property segment
        /// DescriptionProperty is followed by the Description suffix. Only one of the two words
        /// belongs to the property segment.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InstanceDescriptionPropertyDescription() {
            return Manager.GetString("Instance_DescriptionProperty_Description", resourceCulture);
        }
        
        /// <summary>
        /// Name half of the DescriptionProperty pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InstanceDescriptionPropertyName() {
            return Manager.GetString("Instance_DescriptionProperty_Name", resourceCulture);
        }
        
        /// <summary>
        /// NameProperty pair. Its Name half below ends in PropertyName, because the segment itself
        /// already contains Name.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InstanceNamePropertyDescription() {
            return Manager.GetString("Instance_NameProperty_Description", resourceCulture);
        }
        
        /// <summary>
        /// Name half of the NameProperty pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InstanceNamePropertyName() {
            return Manager.GetString("Instance_NameProperty_Name", resourceCulture);
        }
        
        /// <summary>
        /// PublicProperty pair, the last of the Instance group.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InstancePublicPropertyDescription() {
            return Manager.GetString("Instance_PublicProperty_Description", resourceCulture);
        }
        
        /// <summary>
        /// Name half of the PublicProperty pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InstancePublicPropertyName() {
            return Manager.GetString("Instance_PublicProperty_Name", resourceCulture);
        }
        
        /// <summary>
        /// IntegerProperty has three entries: a ClassName plus LongDescription and ShortDescription
        /// keys in place of a Description/DisplayName pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntegerPropertyClassName() {
            return Manager.GetString("IntegerProperty_ClassName", resourceCulture);
        }
        
        /// <summary>
        /// LongDescription is a single segment after the prefix, not Long plus Description.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntegerPropertyLongDescription() {
            return Manager.GetString("IntegerProperty_LongDescription", resourceCulture);
        }
        
        /// <summary>
        /// ShortDescription is the counterpart of LongDescription above. Each reads its own entry.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntegerPropertyShortDescription() {
            return Manager.GetString("IntegerProperty_ShortDescription", resourceCulture);
        }
        
        /// <summary>
        /// The IntegerState group consists of ClassDescription and ClassName, the same two-entry
        /// form as the InputParameter class keys.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntegerStateClassDescription() {
            return Manager.GetString("IntegerState_ClassDescription", resourceCulture);
        }
        
        /// <summary>
        /// ClassName half of the IntegerState pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntegerStateClassName() {
            return Manager.GetString("IntegerState_ClassName", resourceCulture);
        }
        
        /// <summary>
        /// The IntegratedState group has a ClassDescription/ClassName pair plus a RateEquation
        /// pair. Like the Instance keys, the RateEquation pair ends in Name rather than
        /// DisplayName.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntegratedStateClassDescription() {
            return Manager.GetString("IntegratedState_ClassDescription", resourceCulture);
        }
        
        /// <summary>
        /// ClassName half of the IntegratedState class pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntegratedStateClassName() {
            return Manager.GetString("IntegratedState_ClassName", resourceCulture);
        }
        
        /// <summary>
        /// RateEquation Description entry.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntegratedStateRateEquationDescription() {
            return Manager.GetString("IntegratedState_RateEquation_Description", resourceCulture);
        }
        
        /// <summary>
        /// RateEquation Name entry. Its final segment is Name, matching the Instance group's
        /// layout.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntegratedStateRateEquationName() {
            return Manager.GetString("IntegratedState_RateEquation_Name", resourceCulture);
        }
        
        /// <summary>
        /// The IntelligentObject group begins here. AllocationQueue has only a Description key, as
        /// do CapacityChangedEvent, CostRateParameter, CostState, CurrentCapacity, Size and
        /// TraceFlag; none of them has a DisplayName accessor.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectAllocationQueueDescription() {
            return Manager.GetString("IntelligentObject_AllocationQueue_Description", resourceCulture);
        }
        
        /// <summary>
        /// Single Description entry for CapacityChangedEvent, with no DisplayName partner.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectCapacityChangedEventDescription() {
            return Manager.GetString("IntelligentObject_CapacityChangedEvent_Description", resourceCulture);
        }
        
        /// <summary>
        /// CapacityType is a full pair, unlike the description-only entries around it.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectCapacityTypeDescription() {
            return Manager.GetString("IntelligentObject_CapacityType_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the CapacityType pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectCapacityTypeDisplayName() {
            return Manager.GetString("IntelligentObject_CapacityType_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Description-only entry for CostRateParameter.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectCostRateParameterDescription() {
            return Manager.GetString("IntelligentObject_CostRateParameter_Description", resourceCulture);
        }
        
        /// <summary>
        /// Description-only entry for CostState.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectCostStateDescription() {
            return Manager.GetString("IntelligentObject_CostState_Description", resourceCulture);
        }
        
        /// <summary>
        /// CurrentCapacity is separate from InitialCapacity further down. Each reads its own key
        /// and has its own text.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectCurrentCapacityDescription() {
            return Manager.GetString("IntelligentObject_CurrentCapacity_Description", resourceCulture);
        }
        
        /// <summary>
        /// CurrentSizeIndex has a full pair, unlike CurrentCapacity above.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectCurrentSizeIndexDescription() {
            return Manager.GetString("IntelligentObject_CurrentSizeIndex_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the CurrentSizeIndex pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectCurrentSizeIndexDisplayName() {
            return Manager.GetString("IntelligentObject_CurrentSizeIndex_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// DisplayCategory pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectDisplayCategoryDescription() {
            return Manager.GetString("IntelligentObject_DisplayCategory_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the DisplayCategory pair. The word Display appears in both the
        /// segment and the suffix.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectDisplayCategoryDisplayName() {
            return Manager.GetString("IntelligentObject_DisplayCategory_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// DisplayColor pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectDisplayColorDescription() {
            return Manager.GetString("IntelligentObject_DisplayColor_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the DisplayColor pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectDisplayColorDisplayName() {
            return Manager.GetString("IntelligentObject_DisplayColor_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// The property segment is itself DisplayName, so the key reads
        /// IntelligentObject_DisplayName_Description.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectDisplayNameDescription() {
            return Manager.GetString("IntelligentObject_DisplayName_Description", resourceCulture);
        }
        
        /// <summary>
        /// With the segment DisplayName followed by the DisplayName suffix, the method name doubles
        /// the word. The key is IntelligentObject_DisplayName_DisplayName.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectDisplayNameDisplayName() {
            return Manager.GetString("IntelligentObject_DisplayName_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// DynamicSelectionRule pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectDynamicSelectionRuleDescription() {
            return Manager.GetString("IntelligentObject_DynamicSelectionRule_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the DynamicSelectionRule pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectDynamicSelectionRuleDisplayName() {
            return Manager.GetString("IntelligentObject_DynamicSelectionRule_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// IncludeInPlanResourceConstraints pair. The whole phrase is one segment of the key.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectIncludeInPlanResourceConstraintsDescription() {
            return Manager.GetString("IntelligentObject_IncludeInPlanResourceConstraints_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the IncludeInPlanResourceConstraints pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectIncludeInPlanResourceConstraintsDisplayName() {
            return Manager.GetString("IntelligentObject_IncludeInPlanResourceConstraints_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// InitialCapacity pair, distinct from the description-only CurrentCapacity entry above.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectInitialCapacityDescription() {
            return Manager.GetString("IntelligentObject_InitialCapacity_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the InitialCapacity pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectInitialCapacityDisplayName() {
            return Manager.GetString("IntelligentObject_InitialCapacity_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// InitialCost and InitialCostRate are separate segments. This pair reads only the
        /// InitialCost entries.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectInitialCostDescription() {
            return Manager.GetString("IntelligentObject_InitialCost_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the InitialCost pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectInitialCostDisplayName() {
            return Manager.GetString("IntelligentObject_InitialCost_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// InitialCostRate pair. The Rate suffix makes it a different key from InitialCost above.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectInitialCostRateDescription() {
            return Manager.GetString("IntelligentObject_InitialCostRate_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the InitialCostRate pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectInitialCostRateDisplayName() {
            return Manager.GetString("IntelligentObject_InitialCostRate_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// InitialWorkSchedule pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectInitialWorkScheduleDescription() {
            return Manager.GetString("IntelligentObject_InitialWorkSchedule_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the InitialWorkSchedule pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectInitialWorkScheduleDisplayName() {
            return Manager.GetString("IntelligentObject_InitialWorkSchedule_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// LogResourceUsage pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectLogResourceUsageDescription() {
            return Manager.GetString("IntelligentObject_LogResourceUsage_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the LogResourceUsage pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectLogResourceUsageDisplayName() {
            return Manager.GetString("IntelligentObject_LogResourceUsage_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// ParentCostCenter pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectParentCostCenterDescription() {
            return Manager.GetString("IntelligentObject_ParentCostCenter_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the ParentCostCenter pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectParentCostCenterDisplayName() {
            return Manager.GetString("IntelligentObject_ParentCostCenter_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// RankingExpression and RankingRule are separate pairs, each with its own two keys.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectRankingExpressionDescription() {
            return Manager.GetString("IntelligentObject_RankingExpression_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the RankingExpression pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectRankingExpressionDisplayName() {
            return Manager.GetString("IntelligentObject_RankingExpression_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// RankingRule pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectRankingRuleDescription() {
            return Manager.GetString("IntelligentObject_RankingRule_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the RankingRule pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectRankingRuleDisplayName() {
            return Manager.GetString("IntelligentObject_RankingRule_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Three cost keys follow, ResourceCostPerUse, ResourceIdleCostRate and
        /// ResourceUsageCostRate. Each is a full pair with its own segment.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectResourceCostPerUseDescription() {
            return Manager.GetString("IntelligentObject_ResourceCostPerUse_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the ResourceCostPerUse pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectResourceCostPerUseDisplayName() {
            return Manager.GetString("IntelligentObject_ResourceCostPerUse_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// ResourceIdleCostRate pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectResourceIdleCostRateDescription() {
            return Manager.GetString("IntelligentObject_ResourceIdleCostRate_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the ResourceIdleCostRate pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectResourceIdleCostRateDisplayName() {
            return Manager.GetString("IntelligentObject_ResourceIdleCostRate_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// ResourceUsageCostRate pair, separate from the idle-rate keys above by its segment.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectResourceUsageCostRateDescription() {
            return Manager.GetString("IntelligentObject_ResourceUsageCostRate_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the ResourceUsageCostRate pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectResourceUsageCostRateDisplayName() {
            return Manager.GetString("IntelligentObject_ResourceUsageCostRate_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Description-only entry for Size. It is separate from the CurrentSizeIndex pair despite
        /// the shared word.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectSizeDescription() {
            return Manager.GetString("IntelligentObject_Size_Description", resourceCulture);
        }
        
        /// <summary>
        /// Description-only entry for TraceFlag.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectTraceFlagDescription() {
            return Manager.GetString("IntelligentObject_TraceFlag_Description", resourceCulture);
        }
        
        /// <summary>
        /// WorkDayExceptions has a pair of its own plus nested pairs whose keys add a fourth
        /// segment, as in IntelligentObject_WorkDayExceptions_WorkDayExceptionsDate_Description.
        /// The nested segment repeats the parent name, which is why the method names repeat it too.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectWorkDayExceptionsDescription() {
            return Manager.GetString("IntelligentObject_WorkDayExceptions_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the top-level WorkDayExceptions pair, with three segments only.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectWorkDayExceptionsDisplayName() {
            return Manager.GetString("IntelligentObject_WorkDayExceptions_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// First nested pair, WorkDayExceptionsDate. Its four-segment key collapses into one long
        /// method name.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectWorkDayExceptionsWorkDayExceptionsDateDescription() {
            return Manager.GetString("IntelligentObject_WorkDayExceptions_WorkDayExceptionsDate_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the WorkDayExceptionsDate pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectWorkDayExceptionsWorkDayExceptionsDateDisplayName() {
            return Manager.GetString("IntelligentObject_WorkDayExceptions_WorkDayExceptionsDate_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Second nested pair, WorkDayExceptionsDayPattern.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectWorkDayExceptionsWorkDayExceptionsDayPatternDescription() {
            return Manager.GetString("IntelligentObject_WorkDayExceptions_WorkDayExceptionsDayPattern_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the WorkDayExceptionsDayPattern pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectWorkDayExceptionsWorkDayExceptionsDayPatternDisplayName() {
            return Manager.GetString("IntelligentObject_WorkDayExceptions_WorkDayExceptionsDayPattern_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// The nested segment WorkDayExceptionsDescription followed by the Description suffix gives
        /// the DescriptionDescription ending. It is the third and last nested pair under
        /// WorkDayExceptions.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectWorkDayExceptionsWorkDayExceptionsDescriptionDescription() {
            return Manager.GetString("IntelligentObject_WorkDayExceptions_WorkDayExceptionsDescription_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the nested WorkDayExceptionsDescription pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectWorkDayExceptionsWorkDayExceptionsDescriptionDisplayName() {
            return Manager.GetString("IntelligentObject_WorkDayExceptions_WorkDayExceptionsDescription_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// WorkPeriodExceptions follows the WorkDayExceptions layout, with six nested pairs:
        /// CostMultiplier, Description, EndTime, StartTime, Type and Value.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectWorkPeriodExceptionsDescription() {
            return Manager.GetString("IntelligentObject_WorkPeriodExceptions_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the top-level WorkPeriodExceptions pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectWorkPeriodExceptionsDisplayName() {
            return Manager.GetString("IntelligentObject_WorkPeriodExceptions_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// First nested WorkPeriodExceptions pair, CostMultiplier. The key has four
        /// underscore-separated segments.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectWorkPeriodExceptionsWorkPeriodExceptionsCostMultiplierDescription() {
            return Manager.GetString("IntelligentObject_WorkPeriodExceptions_WorkPeriodExceptionsCostMultiplier_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the CostMultiplier pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectWorkPeriodExceptionsWorkPeriodExceptionsCostMultiplierDisplayName() {
            return Manager.GetString("IntelligentObject_WorkPeriodExceptions_WorkPeriodExceptionsCostMultiplier_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// The nested Description segment doubles the word before the suffix, as in the
        /// WorkDayExceptions group.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectWorkPeriodExceptionsWorkPeriodExceptionsDescriptionDescription() {
            return Manager.GetString("IntelligentObject_WorkPeriodExceptions_WorkPeriodExceptionsDescription_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the nested WorkPeriodExceptionsDescription pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectWorkPeriodExceptionsWorkPeriodExceptionsDescriptionDisplayName() {
            return Manager.GetString("IntelligentObject_WorkPeriodExceptions_WorkPeriodExceptionsDescription_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// EndTime nested pair. It is a separate key from StartTime below.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectWorkPeriodExceptionsWorkPeriodExceptionsEndTimeDescription() {
            return Manager.GetString("IntelligentObject_WorkPeriodExceptions_WorkPeriodExceptionsEndTime_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the EndTime pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectWorkPeriodExceptionsWorkPeriodExceptionsEndTimeDisplayName() {
            return Manager.GetString("IntelligentObject_WorkPeriodExceptions_WorkPeriodExceptionsEndTime_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// StartTime nested pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectWorkPeriodExceptionsWorkPeriodExceptionsStartTimeDescription() {
            return Manager.GetString("IntelligentObject_WorkPeriodExceptions_WorkPeriodExceptionsStartTime_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the StartTime pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectWorkPeriodExceptionsWorkPeriodExceptionsStartTimeDisplayName() {
            return Manager.GetString("IntelligentObject_WorkPeriodExceptions_WorkPeriodExceptionsStartTime_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Type nested pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectWorkPeriodExceptionsWorkPeriodExceptionsTypeDescription() {
            return Manager.GetString("IntelligentObject_WorkPeriodExceptions_WorkPeriodExceptionsType_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the Type pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectWorkPeriodExceptionsWorkPeriodExceptionsTypeDisplayName() {
            return Manager.GetString("IntelligentObject_WorkPeriodExceptions_WorkPeriodExceptionsType_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Value nested pair, the last of the six under WorkPeriodExceptions.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectWorkPeriodExceptionsWorkPeriodExceptionsValueDescription() {
            return Manager.GetString("IntelligentObject_WorkPeriodExceptions_WorkPeriodExceptionsValue_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the Value pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string IntelligentObjectWorkPeriodExceptionsWorkPeriodExceptionsValueDisplayName() {
            return Manager.GetString("IntelligentObject_WorkPeriodExceptions_WorkPeriodExceptionsValue_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Interactive keys have no underscores. This one and InteractiveResultsOutOfDate form no
        /// pair; each is a standalone string whose key equals the method name.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InteractiveResultsNotGenerateBecauseOfReportStatistics() {
            return Manager.GetString("InteractiveResultsNotGenerateBecauseOfReportStatistics", resourceCulture);
        }
        
        /// <summary>
        /// Standalone key with no underscores.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InteractiveResultsOutOfDate() {
            return Manager.GetString("InteractiveResultsOutOfDate", resourceCulture);
        }
        
        /// <summary>
        /// Standalone key. It shares the Interactive prefix with the two above but reads an
        /// unrelated entry.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InteractiveScenarioName() {
            return Manager.GetString("InteractiveScenarioName", resourceCulture);
        }
        
        /// <summary>
        /// InternalVersionProp and the accessor below are another underscore-free pair. The second
        /// adds Description spelled in full, not the Desc suffix used by the InputParameter keys.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InternalVersionProp() {
            return Manager.GetString("InternalVersionProp", resourceCulture);
        }
        
        /// <summary>
        /// Key is InternalVersionProp with Description appended directly, without a separator.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InternalVersionPropDescription() {
            return Manager.GetString("InternalVersionPropDescription", resourceCulture);
        }
        
        /// <summary>
        /// The Interrupt group has nine properties, each with a Description and DisplayName key:
        /// InterruptedExit, InterruptedProcessAction, Limit, OriginalExit, ProcessName,
        /// ProcessNames, SaveNumberInterrupted, SaveRemainingTime and SelectionRule.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InterruptInterruptedExitDescription() {
            return Manager.GetString("Interrupt_InterruptedExit_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the InterruptedExit pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InterruptInterruptedExitDisplayName() {
            return Manager.GetString("Interrupt_InterruptedExit_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// InterruptedProcessAction pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InterruptInterruptedProcessActionDescription() {
            return Manager.GetString("Interrupt_InterruptedProcessAction_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the InterruptedProcessAction pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InterruptInterruptedProcessActionDisplayName() {
            return Manager.GetString("Interrupt_InterruptedProcessAction_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Limit pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InterruptLimitDescription() {
            return Manager.GetString("Interrupt_Limit_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the Limit pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InterruptLimitDisplayName() {
            return Manager.GetString("Interrupt_Limit_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// OriginalExit pair. It is separate from the InterruptedExit keys above.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InterruptOriginalExitDescription() {
            return Manager.GetString("Interrupt_OriginalExit_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the OriginalExit pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InterruptOriginalExitDisplayName() {
            return Manager.GetString("Interrupt_OriginalExit_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// ProcessName and ProcessNames differ by one letter but are separate keys. Each accessor
        /// reads only its own entry.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InterruptProcessNameDescription() {
            return Manager.GetString("Interrupt_ProcessName_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the ProcessName pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InterruptProcessNameDisplayName() {
            return Manager.GetString("Interrupt_ProcessName_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// The plural ProcessNames pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InterruptProcessNamesDescription() {
            return Manager.GetString("Interrupt_ProcessNames_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the ProcessNames pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InterruptProcessNamesDisplayName() {
            return Manager.GetString("Interrupt_ProcessNames_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// SaveNumberInterrupted pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InterruptSaveNumberInterruptedDescription() {
            return Manager.GetString("Interrupt_SaveNumberInterrupted_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the SaveNumberInterrupted pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InterruptSaveNumberInterruptedDisplayName() {
            return Manager.GetString("Interrupt_SaveNumberInterrupted_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// SaveRemainingTime pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InterruptSaveRemainingTimeDescription() {
            return Manager.GetString("Interrupt_SaveRemainingTime_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the SaveRemainingTime pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InterruptSaveRemainingTimeDisplayName() {
            return Manager.GetString("Interrupt_SaveRemainingTime_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// SelectionRule pair, the last of the Interrupt properties.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InterruptSelectionRuleDescription() {
            return Manager.GetString("Interrupt_SelectionRule_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the SelectionRule pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InterruptSelectionRuleDisplayName() {
            return Manager.GetString("Interrupt_SelectionRule_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Standalone key with no underscores and no group prefix. The key and method name are the
        /// same text.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InvalidTableKey() {
            return Manager.GetString("InvalidTableKey", resourceCulture);
        }
        
        /// <summary>
        /// The segment AllocationQueue also appears under IntelligentObject. The Inventory prefix
        /// makes this a separate key, so the two can hold different text.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InventoryAllocationQueueDescription() {
            return Manager.GetString("Inventory_AllocationQueue_Description", resourceCulture);
        }
        
        /// <summary>
        /// AllocationRankingExpression is one segment under the Inventory prefix. It is distinct
        /// from IntelligentObject_RankingExpression_Description, which reads a different entry.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InventoryAllocationRankingExpressionDescription() {
            // Like every accessor in the class, this passes resourceCulture along with the key, so
            // its text comes from the same culture as all the others at the time of the call.
            return Manager.GetString("Inventory_AllocationRankingExpression_Description", resourceCulture);
        }
    }
}
