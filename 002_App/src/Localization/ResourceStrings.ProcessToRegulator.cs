/*
 * Supplies localized texts for process, produce, project, property, queue, rate table, real
 * property and regulator entries, each through a parameterless static method on the partial
 * ResourceStrings class. Every method here does one step: it passes a fixed key string and
 * resourceCulture to Manager.GetString and returns that result unchanged, with no trimming,
 * formatting or checking. This part of the class holds no state of its own, so each call repeats
 * the lookup and reads resourceCulture as it stands at that moment. Keys are written as literal
 * strings, and method names drop the key's underscores, so renaming a resource entry means editing
 * the matching string here too. Many settings come as a pair of keys that share a stem and differ
 * only in a suffix such as _Description against _DisplayName or _Name.
 */
namespace Localization {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal partial class ResourceStrings {
        
        /// <summary>
        /// SpecialNameAttribute only sets a metadata flag on the method and does not change what it
        /// returns; the text still comes from the Manager lookup made at call time.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProcessInitiallyEnabledDisplayName() {
            // Because resourceCulture is read on each call rather than captured once, a caller
            // that changes the culture between two calls can get two different texts for the same
            // key.
            return Manager.GetString("Process_InitiallyEnabled_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// The doubled Description follows the key: the setting is InputArgumentDescription and the
        /// suffix is _Description, so this is the description text of that setting.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProcessInputArgumentDescriptionDescription() {
            return Manager.GetString("Process_InputArgumentDescription_Description", resourceCulture);
        }
        
        /// <summary>
        /// Same InputArgumentDescription setting as the method above, read with the _DisplayName
        /// suffix instead of _Description.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProcessInputArgumentDescriptionDisplayName() {
            return Manager.GetString("Process_InputArgumentDescription_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Description half of the InputArgumentName pair; the next method reads the display-name
        /// half of the same stem.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProcessInputArgumentNameDescription() {
            return Manager.GetString("Process_InputArgumentName_Description", resourceCulture);
        }
        
        /// <summary>
        /// Display-name half of the InputArgumentName pair; both halves must keep the same stem for
        /// the pair to stay aligned.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProcessInputArgumentNameDisplayName() {
            return Manager.GetString("Process_InputArgumentName_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// InputArguments is the plural stem and a separate key from the singular InputArgument
        /// stems above, so editing one does not affect the other.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProcessInputArgumentsDescription() {
            return Manager.GetString("Process_InputArguments_Description", resourceCulture);
        }
        
        /// <summary>
        /// Display-name half of the plural InputArguments pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProcessInputArgumentsDisplayName() {
            return Manager.GetString("Process_InputArguments_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Description half of the InputArgumentStateVariableName pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProcessInputArgumentStateVariableNameDescription() {
            return Manager.GetString("Process_InputArgumentStateVariableName_Description", resourceCulture);
        }
        
        /// <summary>
        /// Display-name half of the InputArgumentStateVariableName pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProcessInputArgumentStateVariableNameDisplayName() {
            return Manager.GetString("Process_InputArgumentStateVariableName_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Easy to mix up with the next method: this key is the description of the ReturnValue
        /// setting, with the underscore after ReturnValue.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProcessReturnValueDescription() {
            return Manager.GetString("Process_ReturnValue_Description", resourceCulture);
        }
        
        /// <summary>
        /// Description of the ReturnValueDescription setting; it differs from the key above only by
        /// where the underscore falls, so the two must not be swapped.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProcessReturnValueDescriptionDescription() {
            return Manager.GetString("Process_ReturnValueDescription_Description", resourceCulture);
        }
        
        /// <summary>
        /// Display-name half of the ReturnValueDescription pair started in the method above.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProcessReturnValueDescriptionDisplayName() {
            return Manager.GetString("Process_ReturnValueDescription_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Description half of the ReturnValueExpression pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProcessReturnValueExpressionDescription() {
            return Manager.GetString("Process_ReturnValueExpression_Description", resourceCulture);
        }
        
        /// <summary>
        /// Display-name half of the ReturnValueExpression pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProcessReturnValueExpressionDisplayName() {
            return Manager.GetString("Process_ReturnValueExpression_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Description half of the ReturnValueName pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProcessReturnValueNameDescription() {
            return Manager.GetString("Process_ReturnValueName_Description", resourceCulture);
        }
        
        /// <summary>
        /// Display-name half of the ReturnValueName pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProcessReturnValueNameDisplayName() {
            return Manager.GetString("Process_ReturnValueName_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// ReturnValues is the plural stem, kept apart from the singular ReturnValue keys above.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProcessReturnValuesDescription() {
            return Manager.GetString("Process_ReturnValues_Description", resourceCulture);
        }
        
        /// <summary>
        /// Display-name half of the plural ReturnValues pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProcessReturnValuesDisplayName() {
            return Manager.GetString("Process_ReturnValues_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Description half of the TokenActionOnAssociatedObjectDestroyed pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProcessTokenActionOnAssociatedObjectDestroyedDescription() {
            return Manager.GetString("Process_TokenActionOnAssociatedObjectDestroyed_Description", resourceCulture);
        }
        
        /// <summary>
        /// Display-name half of the TokenActionOnAssociatedObjectDestroyed pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProcessTokenActionOnAssociatedObjectDestroyedDisplayName() {
            return Manager.GetString("Process_TokenActionOnAssociatedObjectDestroyed_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Description half of the TokenActionOnAssociatedObjectTransferRequested pair; the stem
        /// shares its opening words with the Destroyed pair above, so the full stem must be kept
        /// exact.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProcessTokenActionOnAssociatedObjectTransferRequestedDescription() {
            return Manager.GetString("Process_TokenActionOnAssociatedObjectTransferRequested_Description", resourceCulture);
        }
        
        /// <summary>
        /// Display-name half of the TokenActionOnAssociatedObjectTransferRequested pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProcessTokenActionOnAssociatedObjectTransferRequestedDisplayName() {
            return Manager.GetString("Process_TokenActionOnAssociatedObjectTransferRequested_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Description half of the TokenClassName pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProcessTokenClassNameDescription() {
            return Manager.GetString("Process_TokenClassName_Description", resourceCulture);
        }
        
        /// <summary>
        /// Display-name half of the TokenClassName pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProcessTokenClassNameDisplayName() {
            return Manager.GetString("Process_TokenClassName_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Opens a group of keys under Process_TokensInProcess that add a third underscore segment
        /// per member, here Contains, and only a _Description form is read for each.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProcessTokensInProcessContainsDescription() {
            return Manager.GetString("Process_TokensInProcess_Contains_Description", resourceCulture);
        }
        
        /// <summary>
        /// Description of TokensInProcess itself, with no member segment between the stem and the
        /// suffix.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProcessTokensInProcessDescription() {
            return Manager.GetString("Process_TokensInProcess_Description", resourceCulture);
        }
        
        /// <summary>
        /// Member segment FirstItem under TokensInProcess.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProcessTokensInProcessFirstItemDescription() {
            return Manager.GetString("Process_TokensInProcess_FirstItem_Description", resourceCulture);
        }
        
        /// <summary>
        /// FirstItemFor is its own segment and a separate key from FirstItem, so the two texts can
        /// differ.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProcessTokensInProcessFirstItemForDescription() {
            return Manager.GetString("Process_TokensInProcess_FirstItemFor_Description", resourceCulture);
        }
        
        /// <summary>
        /// Member segment IndexOfItem under TokensInProcess.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProcessTokensInProcessIndexOfItemDescription() {
            return Manager.GetString("Process_TokensInProcess_IndexOfItem_Description", resourceCulture);
        }
        
        /// <summary>
        /// Member segment ItemAtIndex; note the word order is the reverse of IndexOfItem above, and
        /// each is a distinct key.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProcessTokensInProcessItemAtIndexDescription() {
            return Manager.GetString("Process_TokensInProcess_ItemAtIndex_Description", resourceCulture);
        }
        
        /// <summary>
        /// Member segment LastItem under TokensInProcess.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProcessTokensInProcessLastItemDescription() {
            return Manager.GetString("Process_TokensInProcess_LastItem_Description", resourceCulture);
        }
        
        /// <summary>
        /// LastItemFor is a separate key from LastItem, matching the FirstItem and FirstItemFor
        /// split above.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProcessTokensInProcessLastItemForDescription() {
            return Manager.GetString("Process_TokensInProcess_LastItemFor_Description", resourceCulture);
        }
        
        /// <summary>
        /// Member segment NumberBlocked under TokensInProcess.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProcessTokensInProcessNumberBlockedDescription() {
            return Manager.GetString("Process_TokensInProcess_NumberBlocked_Description", resourceCulture);
        }
        
        /// <summary>
        /// Member segment NumberItems, the last of the TokensInProcess group.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProcessTokensInProcessNumberItemsDescription() {
            return Manager.GetString("Process_TokensInProcess_NumberItems_Description", resourceCulture);
        }
        
        /// <summary>
        /// Description half of the TriggeringEventCondition pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProcessTriggeringEventConditionDescription() {
            return Manager.GetString("Process_TriggeringEventCondition_Description", resourceCulture);
        }
        
        /// <summary>
        /// Display-name half of the TriggeringEventCondition pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProcessTriggeringEventConditionDisplayName() {
            return Manager.GetString("Process_TriggeringEventCondition_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Description half of the TriggeringEventName pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProcessTriggeringEventNameDescription() {
            return Manager.GetString("Process_TriggeringEventName_Description", resourceCulture);
        }
        
        /// <summary>
        /// Display-name half of the TriggeringEventName pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProcessTriggeringEventNameDisplayName() {
            return Manager.GetString("Process_TriggeringEventName_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// The key puts its underscore after ProcessInputArgument rather than after Process, so it
        /// does not follow the Process_ prefix used above. No values are substituted here; any
        /// formatting of the returned text is done by the caller.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProcessInputArgumentDescriptionTextFormat() {
            return Manager.GetString("ProcessInputArgument_DescriptionTextFormat", resourceCulture);
        }
        
        /// <summary>
        /// The key here is the same text as the method name, with no underscore at all.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProcessName() {
            return Manager.GetString("ProcessName", resourceCulture);
        }
        
        /// <summary>
        /// Like the input-argument format key above, the underscore sits after
        /// ProcessReturnedValue; note Returned here against ReturnValue in the Process_ keys.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProcessReturnedValueDescriptionTextFormat() {
            return Manager.GetString("ProcessReturnedValue_DescriptionTextFormat", resourceCulture);
        }
        
        /// <summary>
        /// Opens the Produce_ group, whose keys use stem plus _Description or _DisplayName; this is
        /// the description half of BOMGroupName.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProduceBOMGroupNameDescription() {
            return Manager.GetString("Produce_BOMGroupName_Description", resourceCulture);
        }
        
        /// <summary>
        /// Display-name half of the BOMGroupName pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProduceBOMGroupNameDisplayName() {
            return Manager.GetString("Produce_BOMGroupName_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Description half of the BOMName pair, a separate stem from BOMGroupName.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProduceBOMNameDescription() {
            return Manager.GetString("Produce_BOMName_Description", resourceCulture);
        }
        
        /// <summary>
        /// Display-name half of the BOMName pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProduceBOMNameDisplayName() {
            return Manager.GetString("Produce_BOMName_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Description half of the ImmediatelyTryAllocate pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProduceImmediatelyTryAllocateDescription() {
            return Manager.GetString("Produce_ImmediatelyTryAllocate_Description", resourceCulture);
        }
        
        /// <summary>
        /// Display-name half of the ImmediatelyTryAllocate pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProduceImmediatelyTryAllocateDisplayName() {
            return Manager.GetString("Produce_ImmediatelyTryAllocate_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Description half of the InventorySiteType pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProduceInventorySiteTypeDescription() {
            return Manager.GetString("Produce_InventorySiteType_Description", resourceCulture);
        }
        
        /// <summary>
        /// Display-name half of the InventorySiteType pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProduceInventorySiteTypeDisplayName() {
            return Manager.GetString("Produce_InventorySiteType_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Description half of the LotID pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProduceLotIDDescription() {
            return Manager.GetString("Produce_LotID_Description", resourceCulture);
        }
        
        /// <summary>
        /// Display-name half of the LotID pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProduceLotIDDisplayName() {
            return Manager.GetString("Produce_LotID_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Description half of the MaterialName pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProduceMaterialNameDescription() {
            return Manager.GetString("Produce_MaterialName_Description", resourceCulture);
        }
        
        /// <summary>
        /// Display-name half of the MaterialName pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProduceMaterialNameDisplayName() {
            return Manager.GetString("Produce_MaterialName_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Description half of the Materials pair; the two methods after the next one nest further
        /// segments under this stem.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProduceMaterialsDescription() {
            return Manager.GetString("Produce_Materials_Description", resourceCulture);
        }
        
        /// <summary>
        /// Display-name half of the Materials pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProduceMaterialsDisplayName() {
            return Manager.GetString("Produce_Materials_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Nested key Materials_OnProducedProcess with only a _Description form; it is distinct
        /// from the top-level OnProducedProcess keys further down.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProduceMaterialsOnProducedProcessDescription() {
            return Manager.GetString("Produce_Materials_OnProducedProcess_Description", resourceCulture);
        }
        
        /// <summary>
        /// Nested key Materials_RecordAsOrderReceivedCondition, distinct from the top-level
        /// RecordAsOrderReceivedCondition pair further down.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProduceMaterialsRecordAsOrderReceivedConditionDescription() {
            return Manager.GetString("Produce_Materials_RecordAsOrderReceivedCondition_Description", resourceCulture);
        }
        
        /// <summary>
        /// Top-level OnProducedProcess description, not to be confused with the Materials_ nested
        /// key above.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProduceOnProducedProcessDescription() {
            return Manager.GetString("Produce_OnProducedProcess_Description", resourceCulture);
        }
        
        /// <summary>
        /// Display-name half of the top-level OnProducedProcess pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProduceOnProducedProcessDisplayName() {
            return Manager.GetString("Produce_OnProducedProcess_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Description half of the OwnerObject pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProduceOwnerObjectDescription() {
            return Manager.GetString("Produce_OwnerObject_Description", resourceCulture);
        }
        
        /// <summary>
        /// Display-name half of the OwnerObject pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProduceOwnerObjectDisplayName() {
            return Manager.GetString("Produce_OwnerObject_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Description half of the OwnerType pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProduceOwnerTypeDescription() {
            return Manager.GetString("Produce_OwnerType_Description", resourceCulture);
        }
        
        /// <summary>
        /// Display-name half of the OwnerType pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProduceOwnerTypeDisplayName() {
            return Manager.GetString("Produce_OwnerType_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// The repeated Produce comes from the key itself, whose stem is ProduceOperationMaterials
        /// under the Produce_ prefix.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProduceProduceOperationMaterialsDescription() {
            return Manager.GetString("Produce_ProduceOperationMaterials_Description", resourceCulture);
        }
        
        /// <summary>
        /// Display-name half of the ProduceOperationMaterials pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProduceProduceOperationMaterialsDisplayName() {
            return Manager.GetString("Produce_ProduceOperationMaterials_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Description half of the ProductionDelayTime pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProduceProductionDelayTimeDescription() {
            return Manager.GetString("Produce_ProductionDelayTime_Description", resourceCulture);
        }
        
        /// <summary>
        /// Display-name half of the ProductionDelayTime pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProduceProductionDelayTimeDisplayName() {
            return Manager.GetString("Produce_ProductionDelayTime_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Description half of the ProductionType pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProduceProductionTypeDescription() {
            return Manager.GetString("Produce_ProductionType_Description", resourceCulture);
        }
        
        /// <summary>
        /// Display-name half of the ProductionType pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProduceProductionTypeDisplayName() {
            return Manager.GetString("Produce_ProductionType_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Description half of the Quantity pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProduceQuantityDescription() {
            return Manager.GetString("Produce_Quantity_Description", resourceCulture);
        }
        
        /// <summary>
        /// Display-name half of the Quantity pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProduceQuantityDisplayName() {
            return Manager.GetString("Produce_Quantity_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Top-level RecordAsOrderReceivedCondition description, separate from the Materials_
        /// nested key with the same words.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProduceRecordAsOrderReceivedConditionDescription() {
            return Manager.GetString("Produce_RecordAsOrderReceivedCondition_Description", resourceCulture);
        }
        
        /// <summary>
        /// Display-name half of the top-level RecordAsOrderReceivedCondition pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProduceRecordAsOrderReceivedConditionDisplayName() {
            return Manager.GetString("Produce_RecordAsOrderReceivedCondition_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Description half of the SiteObjectName pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProduceSiteObjectNameDescription() {
            return Manager.GetString("Produce_SiteObjectName_Description", resourceCulture);
        }
        
        /// <summary>
        /// Display-name half of the SiteObjectName pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProduceSiteObjectNameDisplayName() {
            return Manager.GetString("Produce_SiteObjectName_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Description half of the SkipProductionCondition pair, the last of the Produce_ group.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProduceSkipProductionConditionDescription() {
            return Manager.GetString("Produce_SkipProductionCondition_Description", resourceCulture);
        }
        
        /// <summary>
        /// Display-name half of the SkipProductionCondition pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProduceSkipProductionConditionDisplayName() {
            return Manager.GetString("Produce_SkipProductionCondition_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Key equals the method name with no underscore, as in the four methods after it.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProfessionalEdition() {
            return Manager.GetString("ProfessionalEdition", resourceCulture);
        }
        
        /// <summary>
        /// The Short form is its own key, so shortening or lengthening one text does not change the
        /// other.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProfessionalEditionShort() {
            return Manager.GetString("ProfessionalEditionShort", resourceCulture);
        }
        
        /// <summary>
        /// ProfessionalRuntimeEdition is a separate key from ProfessionalEdition above.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProfessionalRuntimeEdition() {
            return Manager.GetString("ProfessionalRuntimeEdition", resourceCulture);
        }
        
        /// <summary>
        /// Short form of the ProfessionalRuntimeEdition key.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProfessionalRuntimeEditionShort() {
            return Manager.GetString("ProfessionalRuntimeEditionShort", resourceCulture);
        }
        
        /// <summary>
        /// Read as a plain string like the others; the method takes no arguments and changes
        /// nothing.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProfessionalRuntimeVersionFailOpen() {
            return Manager.GetString("ProfessionalRuntimeVersionFailOpen", resourceCulture);
        }
        
        /// <summary>
        /// Opens the Project_ group; CsvSeparator pairs its description with a _Name suffix rather
        /// than _DisplayName.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProjectCsvSeparatorDescription() {
            return Manager.GetString("Project_CsvSeparator_Description", resourceCulture);
        }
        
        /// <summary>
        /// Name half of the CsvSeparator pair, using the _Name suffix.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProjectCsvSeparatorName() {
            return Manager.GetString("Project_CsvSeparator_Name", resourceCulture);
        }
        
        /// <summary>
        /// Description half of DisableGridDataCache, which also pairs with _Name.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProjectDisableGridDataCacheDescription() {
            return Manager.GetString("Project_DisableGridDataCache_Description", resourceCulture);
        }
        
        /// <summary>
        /// Name half of the DisableGridDataCache pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProjectDisableGridDataCacheName() {
            return Manager.GetString("Project_DisableGridDataCache_Name", resourceCulture);
        }
        
        /// <summary>
        /// MostRecentSaveDateTime switches to the _DisplayName suffix, so suffixes within Project_
        /// are not uniform and each key must be copied exactly.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProjectMostRecentSaveDateTimeDescription() {
            return Manager.GetString("Project_MostRecentSaveDateTime_Description", resourceCulture);
        }
        
        /// <summary>
        /// Display-name half of the MostRecentSaveDateTime pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProjectMostRecentSaveDateTimeDisplayName() {
            return Manager.GetString("Project_MostRecentSaveDateTime_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Description half of the MostRecentSaveVersion pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProjectMostRecentSaveVersionDescription() {
            return Manager.GetString("Project_MostRecentSaveVersion_Description", resourceCulture);
        }
        
        /// <summary>
        /// Display-name half of the MostRecentSaveVersion pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProjectMostRecentSaveVersionDisplayName() {
            return Manager.GetString("Project_MostRecentSaveVersion_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Description half of the ShowDocumentationOnLoad pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProjectShowDocumentationOnLoadDescription() {
            return Manager.GetString("Project_ShowDocumentationOnLoad_Description", resourceCulture);
        }
        
        /// <summary>
        /// Display-name half of the ShowDocumentationOnLoad pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProjectShowDocumentationOnLoadDisplayName() {
            return Manager.GetString("Project_ShowDocumentationOnLoad_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Description half of SupportSourceControl, paired with _Name.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProjectSupportSourceControlDescription() {
            return Manager.GetString("Project_SupportSourceControl_Description", resourceCulture);
        }
        
        /// <summary>
        /// Name half of the SupportSourceControl pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProjectSupportSourceControlName() {
            return Manager.GetString("Project_SupportSourceControl_Name", resourceCulture);
        }
        
        /// <summary>
        /// The method name ends in Desc because the key ends in _Desc, not _Description.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProjectSuppressWarnAboutOpeningNewerFileDesc() {
            return Manager.GetString("Project_SuppressWarnAboutOpeningNewerFile_Desc", resourceCulture);
        }
        
        /// <summary>
        /// Name half of the SuppressWarnAboutOpeningNewerFile pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProjectSuppressWarnAboutOpeningNewerFileName() {
            return Manager.GetString("Project_SuppressWarnAboutOpeningNewerFile_Name", resourceCulture);
        }
        
        /// <summary>
        /// Again uses the _Desc suffix, matched in the method name.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProjectWriteToMultipleFilesDesc() {
            return Manager.GetString("Project_WriteToMultipleFiles_Desc", resourceCulture);
        }
        
        /// <summary>
        /// Name half of the WriteToMultipleFiles pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProjectWriteToMultipleFilesName() {
            return Manager.GetString("Project_WriteToMultipleFiles_Name", resourceCulture);
        }
        
        /// <summary>
        /// Plain key with no underscore; the Extended variant below is a separate key.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProjectCommercialUseProhibited() {
            return Manager.GetString("ProjectCommercialUseProhibited", resourceCulture);
        }
        
        /// <summary>
        /// Extended form of the commercial-use key, read independently of the shorter one.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProjectCommercialUseProhibitedExtended() {
            return Manager.GetString("ProjectCommercialUseProhibitedExtended", resourceCulture);
        }
        
        /// <summary>
        /// Three keys start with ProjectDescription: this bare one, then Prop and PropDesc, each a
        /// separate entry.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProjectDescription() {
            return Manager.GetString("ProjectDescription", resourceCulture);
        }
        
        /// <summary>
        /// The Prop variant of ProjectDescription, distinct from the bare key above.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProjectDescriptionProp() {
            return Manager.GetString("ProjectDescriptionProp", resourceCulture);
        }
        
        /// <summary>
        /// The PropDesc variant, the third ProjectDescription key.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProjectDescriptionPropDesc() {
            return Manager.GetString("ProjectDescriptionPropDesc", resourceCulture);
        }
        
        /// <summary>
        /// Follows the same PropDesc ending as the description key above, for the icon.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProjectIconPropDesc() {
            return Manager.GetString("ProjectIconPropDesc", resourceCulture);
        }
        
        /// <summary>
        /// Plain key matching the method name.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProjectLibraryTitle() {
            return Manager.GetString("ProjectLibraryTitle", resourceCulture);
        }
        
        /// <summary>
        /// Bare ProjectName key; the two methods after it read its Prop and PropDesc variants.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProjectName() {
            return Manager.GetString("ProjectName", resourceCulture);
        }
        
        /// <summary>
        /// The Prop variant of ProjectName.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProjectNameProp() {
            return Manager.GetString("ProjectNameProp", resourceCulture);
        }
        
        /// <summary>
        /// The PropDesc variant of ProjectName.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProjectNamePropDesc() {
            return Manager.GetString("ProjectNamePropDesc", resourceCulture);
        }
        
        /// <summary>
        /// Opens the Property_ group, where the stem and suffix run together without an underscore,
        /// as in CategoryNameDescription.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PropertyCategoryNameDescription() {
            return Manager.GetString("Property_CategoryNameDescription", resourceCulture);
        }
        
        /// <summary>
        /// The doubled Name comes from stem CategoryName plus suffix Name joined with no separator.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PropertyCategoryNameName() {
            return Manager.GetString("Property_CategoryNameName", resourceCulture);
        }
        
        /// <summary>
        /// Property_ClassName has no pair in the keys around it.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PropertyClassName() {
            return Manager.GetString("Property_ClassName", resourceCulture);
        }
        
        /// <summary>
        /// Bare DefaultIndices key; its description follows.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PropertyDefaultIndices() {
            return Manager.GetString("Property_DefaultIndices", resourceCulture);
        }
        
        /// <summary>
        /// Description for DefaultIndices, suffix joined without an underscore.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PropertyDefaultIndicesDescription() {
            return Manager.GetString("Property_DefaultIndicesDescription", resourceCulture);
        }
        
        /// <summary>
        /// Bare DefaultTuples key; its description follows.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PropertyDefaultTuples() {
            return Manager.GetString("Property_DefaultTuples", resourceCulture);
        }
        
        /// <summary>
        /// Description for DefaultTuples.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PropertyDefaultTuplesDescription() {
            return Manager.GetString("Property_DefaultTuplesDescription", resourceCulture);
        }
        
        /// <summary>
        /// This key adds a segment: Property_DefaultValue_DefaultIndexDescription, so it sits under
        /// DefaultValue rather than beside it.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PropertyDefaultValueDefaultIndexDescription() {
            return Manager.GetString("Property_DefaultValue_DefaultIndexDescription", resourceCulture);
        }
        
        /// <summary>
        /// Description for DefaultValue, joined without an underscore.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PropertyDefaultValueDescription() {
            return Manager.GetString("Property_DefaultValueDescription", resourceCulture);
        }
        
        /// <summary>
        /// Description half of DefaultValueInheritance.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PropertyDefaultValueInheritanceDescription() {
            return Manager.GetString("Property_DefaultValueInheritanceDescription", resourceCulture);
        }
        
        /// <summary>
        /// Name half of DefaultValueInheritance.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PropertyDefaultValueInheritanceName() {
            return Manager.GetString("Property_DefaultValueInheritanceName", resourceCulture);
        }
        
        /// <summary>
        /// Name half for DefaultValue, pairing with the description read two methods above.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PropertyDefaultValueName() {
            return Manager.GetString("Property_DefaultValueName", resourceCulture);
        }
        
        /// <summary>
        /// Stem Description plus suffix Description gives the doubled word in both key and method
        /// name.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PropertyDescriptionDescription() {
            return Manager.GetString("Property_DescriptionDescription", resourceCulture);
        }
        
        /// <summary>
        /// Stem Description plus suffix Name.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PropertyDescriptionName() {
            return Manager.GetString("Property_DescriptionName", resourceCulture);
        }
        
        /// <summary>
        /// Stem DisplayName plus suffix Description.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PropertyDisplayNameDescription() {
            return Manager.GetString("Property_DisplayNameDescription", resourceCulture);
        }
        
        /// <summary>
        /// Stem DisplayName plus suffix Name, giving the doubled Name.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PropertyDisplayNameName() {
            return Manager.GetString("Property_DisplayNameName", resourceCulture);
        }
        
        /// <summary>
        /// Only a description key is read for DynamicallyVisible.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PropertyDynamicallyVisibleDescription() {
            return Manager.GetString("Property_DynamicallyVisibleDescription", resourceCulture);
        }
        
        /// <summary>
        /// Description half of the Expanded pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PropertyExpandedDescription() {
            return Manager.GetString("Property_ExpandedDescription", resourceCulture);
        }
        
        /// <summary>
        /// Name half of the Expanded pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PropertyExpandedName() {
            return Manager.GetString("Property_ExpandedName", resourceCulture);
        }
        
        /// <summary>
        /// Bare LinkDefaultHeight key with no suffix; its description is read next.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PropertyLinkDefaultHeight() {
            return Manager.GetString("Property_LinkDefaultHeight", resourceCulture);
        }
        
        /// <summary>
        /// Description for LinkDefaultHeight.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PropertyLinkDefaultHeightDescription() {
            return Manager.GetString("Property_LinkDefaultHeightDescription", resourceCulture);
        }
        
        /// <summary>
        /// Bare LinkDefaultWidth key, mirroring the height pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PropertyLinkDefaultWidth() {
            return Manager.GetString("Property_LinkDefaultWidth", resourceCulture);
        }
        
        /// <summary>
        /// Description for LinkDefaultWidth.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PropertyLinkDefaultWidthDescription() {
            return Manager.GetString("Property_LinkDefaultWidthDescription", resourceCulture);
        }
        
        /// <summary>
        /// LongDescription is a stem on its own here, read separately from ShortDescription further
        /// down.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PropertyLongDescription() {
            return Manager.GetString("Property_LongDescription", resourceCulture);
        }
        
        /// <summary>
        /// Stem Name plus suffix Description.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PropertyNameDescription() {
            return Manager.GetString("Property_NameDescription", resourceCulture);
        }
        
        /// <summary>
        /// Stem Name plus suffix Name.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PropertyNameName() {
            return Manager.GetString("Property_NameName", resourceCulture);
        }
        
        /// <summary>
        /// Description half of ParentPropertyName.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PropertyParentPropertyNameDescription() {
            return Manager.GetString("Property_ParentPropertyNameDescription", resourceCulture);
        }
        
        /// <summary>
        /// Name half of ParentPropertyName.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PropertyParentPropertyNameName() {
            return Manager.GetString("Property_ParentPropertyNameName", resourceCulture);
        }
        
        /// <summary>
        /// Description half of RequiredValue.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PropertyRequiredValueDescription() {
            return Manager.GetString("Property_RequiredValueDescription", resourceCulture);
        }
        
        /// <summary>
        /// Name half of RequiredValue.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PropertyRequiredValueName() {
            return Manager.GetString("Property_RequiredValueName", resourceCulture);
        }
        
        /// <summary>
        /// Short counterpart of the LongDescription key above.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PropertyShortDescription() {
            return Manager.GetString("Property_ShortDescription", resourceCulture);
        }
        
        /// <summary>
        /// Description half of SwitchCondition; three Switch pairs follow in the same pattern.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PropertySwitchConditionDescription() {
            return Manager.GetString("Property_SwitchConditionDescription", resourceCulture);
        }
        
        /// <summary>
        /// Name half of SwitchCondition.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PropertySwitchConditionName() {
            return Manager.GetString("Property_SwitchConditionName", resourceCulture);
        }
        
        /// <summary>
        /// Description half of SwitchPropertyName.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PropertySwitchPropertyNameDescription() {
            return Manager.GetString("Property_SwitchPropertyNameDescription", resourceCulture);
        }
        
        /// <summary>
        /// Name half of SwitchPropertyName.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PropertySwitchPropertyNameName() {
            return Manager.GetString("Property_SwitchPropertyNameName", resourceCulture);
        }
        
        /// <summary>
        /// Description half of SwitchValue.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PropertySwitchValueDescription() {
            return Manager.GetString("Property_SwitchValueDescription", resourceCulture);
        }
        
        /// <summary>
        /// Name half of SwitchValue.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PropertySwitchValueName() {
            return Manager.GetString("Property_SwitchValueName", resourceCulture);
        }
        
        /// <summary>
        /// Unlike the rest of Property_, this key puts underscores around its suffix: _Description.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PropertyUseZeroTuplesWhenInstantiatingDescription() {
            return Manager.GetString("Property_UseZeroTuplesWhenInstantiating_Description", resourceCulture);
        }
        
        /// <summary>
        /// Name half of UseZeroTuplesWhenInstantiating, also underscore-separated as _Name.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PropertyUseZeroTuplesWhenInstantiatingName() {
            return Manager.GetString("Property_UseZeroTuplesWhenInstantiating_Name", resourceCulture);
        }
        
        /// <summary>
        /// Only a description key is read for Visible.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PropertyVisibleDescription() {
            return Manager.GetString("Property_VisibleDescription", resourceCulture);
        }
        
        /// <summary>
        /// Despite the Property prefix in the method name, the key has no underscore at all and is
        /// outside the Property_ pattern.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PropertyDisplayFormatDescription() {
            return Manager.GetString("PropertyDisplayFormatDescription", resourceCulture);
        }
        
        /// <summary>
        /// Name counterpart of the PropertyDisplayFormat key, also with no underscore.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PropertyDisplayFormatName() {
            return Manager.GetString("PropertyDisplayFormatName", resourceCulture);
        }
        
        /// <summary>
        /// Opens keys prefixed QueueSet with no underscore; most come as a bare key and a Desc key.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string QueueSetCoordinateGrid() {
            return Manager.GetString("QueueSetCoordinateGrid", resourceCulture);
        }
        
        /// <summary>
        /// Desc half of the QueueSetCoordinateGrid pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string QueueSetCoordinateGridDesc() {
            return Manager.GetString("QueueSetCoordinateGridDesc", resourceCulture);
        }
        
        /// <summary>
        /// Read as plain text; the method does not check any property itself.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string QueueSetCoordinateMustBeNumericProperty() {
            return Manager.GetString("QueueSetCoordinateMustBeNumericProperty", resourceCulture);
        }
        
        /// <summary>
        /// Plain key with no matching Desc key beside it.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string QueueSetCoordinateRequired() {
            return Manager.GetString("QueueSetCoordinateRequired", resourceCulture);
        }
        
        /// <summary>
        /// Plain key, read like the two above.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string QueueSetCoordinateSameColumnError() {
            return Manager.GetString("QueueSetCoordinateSameColumnError", resourceCulture);
        }
        
        /// <summary>
        /// Bare QueueSetXPosition key; the Y and Z pairs follow the same shape.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string QueueSetXPosition() {
            return Manager.GetString("QueueSetXPosition", resourceCulture);
        }
        
        /// <summary>
        /// Desc half of the X position pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string QueueSetXPositionDesc() {
            return Manager.GetString("QueueSetXPositionDesc", resourceCulture);
        }
        
        /// <summary>
        /// Bare QueueSetYPosition key.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string QueueSetYPosition() {
            return Manager.GetString("QueueSetYPosition", resourceCulture);
        }
        
        /// <summary>
        /// Desc half of the Y position pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string QueueSetYPositionDesc() {
            return Manager.GetString("QueueSetYPositionDesc", resourceCulture);
        }
        
        /// <summary>
        /// Bare QueueSetZPosition key.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string QueueSetZPosition() {
            return Manager.GetString("QueueSetZPosition", resourceCulture);
        }
        
        /// <summary>
        /// Desc half of the Z position pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string QueueSetZPositionDesc() {
            return Manager.GetString("QueueSetZPositionDesc", resourceCulture);
        }
        
        /// <summary>
        /// Opens the QueueState_ group, which uses a member segment and a _Description suffix, here
        /// AverageCostWaiting.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string QueueStateAverageCostWaitingDescription() {
            return Manager.GetString("QueueState_AverageCostWaiting_Description", resourceCulture);
        }
        
        /// <summary>
        /// AverageNumberWaiting member; Cost, Number and Time recur under Average, Maximum and
        /// Minimum.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string QueueStateAverageNumberWaitingDescription() {
            return Manager.GetString("QueueState_AverageNumberWaiting_Description", resourceCulture);
        }
        
        /// <summary>
        /// AverageTimeWaiting member.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string QueueStateAverageTimeWaitingDescription() {
            return Manager.GetString("QueueState_AverageTimeWaiting_Description", resourceCulture);
        }
        
        /// <summary>
        /// ClassDescription joins its words with no underscore, unlike the member keys around it.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string QueueStateClassDescription() {
            return Manager.GetString("QueueState_ClassDescription", resourceCulture);
        }
        
        /// <summary>
        /// ClassName, joined the same way as ClassDescription.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string QueueStateClassName() {
            return Manager.GetString("QueueState_ClassName", resourceCulture);
        }
        
        /// <summary>
        /// Contains member, the first of five list members that mirror the TokensInProcess group
        /// earlier.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string QueueStateContainsDescription() {
            return Manager.GetString("QueueState_Contains_Description", resourceCulture);
        }
        
        /// <summary>
        /// FirstItem member of QueueState.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string QueueStateFirstItemDescription() {
            return Manager.GetString("QueueState_FirstItem_Description", resourceCulture);
        }
        
        /// <summary>
        /// IndexOfItem member of QueueState.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string QueueStateIndexOfItemDescription() {
            return Manager.GetString("QueueState_IndexOfItem_Description", resourceCulture);
        }
        
        /// <summary>
        /// ItemAtIndex member of QueueState.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string QueueStateItemAtIndexDescription() {
            return Manager.GetString("QueueState_ItemAtIndex_Description", resourceCulture);
        }
        
        /// <summary>
        /// LastItem member of QueueState; unlike TokensInProcess there are no ...For variants here.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string QueueStateLastItemDescription() {
            return Manager.GetString("QueueState_LastItem_Description", resourceCulture);
        }
        
        /// <summary>
        /// MaximumCostWaiting member.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string QueueStateMaximumCostWaitingDescription() {
            return Manager.GetString("QueueState_MaximumCostWaiting_Description", resourceCulture);
        }
        
        /// <summary>
        /// MaximumNumberWaiting member.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string QueueStateMaximumNumberWaitingDescription() {
            return Manager.GetString("QueueState_MaximumNumberWaiting_Description", resourceCulture);
        }
        
        /// <summary>
        /// MaximumTimeWaiting member.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string QueueStateMaximumTimeWaitingDescription() {
            return Manager.GetString("QueueState_MaximumTimeWaiting_Description", resourceCulture);
        }
        
        /// <summary>
        /// MinimumCostWaiting member.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string QueueStateMinimumCostWaitingDescription() {
            return Manager.GetString("QueueState_MinimumCostWaiting_Description", resourceCulture);
        }
        
        /// <summary>
        /// MinimumNumberWaiting member.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string QueueStateMinimumNumberWaitingDescription() {
            return Manager.GetString("QueueState_MinimumNumberWaiting_Description", resourceCulture);
        }
        
        /// <summary>
        /// MinimumTimeWaiting member.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string QueueStateMinimumTimeWaitingDescription() {
            return Manager.GetString("QueueState_MinimumTimeWaiting_Description", resourceCulture);
        }
        
        /// <summary>
        /// NumberWaiting member without an Average, Maximum or Minimum prefix.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string QueueStateNumberWaitingDescription() {
            return Manager.GetString("QueueState_NumberWaiting_Description", resourceCulture);
        }
        
        /// <summary>
        /// TimeWaiting member without a prefix.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string QueueStateTimeWaitingDescription() {
            return Manager.GetString("QueueState_TimeWaiting_Description", resourceCulture);
        }
        
        /// <summary>
        /// Volume member; the Rate variant that follows adds one more underscore segment.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string QueueStateVolumeDescription() {
            return Manager.GetString("QueueState_Volume_Description", resourceCulture);
        }
        
        /// <summary>
        /// The key is QueueState_Volume_Rate_Description with an underscore between Volume and Rate
        /// that the method name omits.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string QueueStateVolumeRateDescription() {
            return Manager.GetString("QueueState_Volume_Rate_Description", resourceCulture);
        }
        
        /// <summary>
        /// Weight member, parallel to Volume.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string QueueStateWeightDescription() {
            return Manager.GetString("QueueState_Weight_Description", resourceCulture);
        }
        
        /// <summary>
        /// Key has an underscore between Weight and Rate, as in the volume rate key.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string QueueStateWeightRateDescription() {
            return Manager.GetString("QueueState_Weight_Rate_Description", resourceCulture);
        }
        
        /// <summary>
        /// Key has two underscores, RateTable_ClassName_PluralForm, all dropped in the method name.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RateTableClassNamePluralForm() {
            return Manager.GetString("RateTable_ClassName_PluralForm", resourceCulture);
        }
        
        /// <summary>
        /// Plain key joined with no underscore.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RateTableDesc() {
            return Manager.GetString("RateTableDesc", resourceCulture);
        }
        
        /// <summary>
        /// Bare RateTableIntervalSize key; its Desc key follows.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RateTableIntervalSize() {
            return Manager.GetString("RateTableIntervalSize", resourceCulture);
        }
        
        /// <summary>
        /// Desc half of RateTableIntervalSize.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RateTableIntervalSizeDesc() {
            return Manager.GetString("RateTableIntervalSizeDesc", resourceCulture);
        }
        
        /// <summary>
        /// Plain key joined with no underscore.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RateTableName() {
            return Manager.GetString("RateTableName", resourceCulture);
        }
        
        /// <summary>
        /// Bare RateTableNumberOfIntervals key; its Desc key follows.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RateTableNumberOfIntervals() {
            return Manager.GetString("RateTableNumberOfIntervals", resourceCulture);
        }
        
        /// <summary>
        /// Desc half of RateTableNumberOfIntervals.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RateTableNumberOfIntervalsDesc() {
            return Manager.GetString("RateTableNumberOfIntervalsDesc", resourceCulture);
        }
        
        /// <summary>
        /// RateTableProperty_ keys use ClassName, LongDescription and ShortDescription, the same
        /// three as RealProperty_ below.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RateTablePropertyClassName() {
            return Manager.GetString("RateTableProperty_ClassName", resourceCulture);
        }
        
        /// <summary>
        /// LongDescription for RateTableProperty.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RateTablePropertyLongDescription() {
            return Manager.GetString("RateTableProperty_LongDescription", resourceCulture);
        }
        
        /// <summary>
        /// ShortDescription for RateTableProperty.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RateTablePropertyShortDescription() {
            return Manager.GetString("RateTableProperty_ShortDescription", resourceCulture);
        }
        
        /// <summary>
        /// ClassName for RealProperty.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RealPropertyClassName() {
            return Manager.GetString("RealProperty_ClassName", resourceCulture);
        }
        
        /// <summary>
        /// LongDescription for RealProperty.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RealPropertyLongDescription() {
            return Manager.GetString("RealProperty_LongDescription", resourceCulture);
        }
        
        /// <summary>
        /// ShortDescription for RealProperty.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RealPropertyShortDescription() {
            return Manager.GetString("RealProperty_ShortDescription", resourceCulture);
        }
        
        /// <summary>
        /// Opens the Regulator_ group, which uses a stem and a _Description suffix.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RegulatorCanMergeFlowProportionallyBasedOnLinkWeightsDescription() {
            return Manager.GetString("Regulator_CanMergeFlowProportionallyBasedOnLinkWeights_Description", resourceCulture);
        }
        
        /// <summary>
        /// Description for CurrentDesiredOutputEntityType; like every method here, it returns the
        /// Manager result as is.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RegulatorCurrentDesiredOutputEntityTypeDescription() {
            return Manager.GetString("Regulator_CurrentDesiredOutputEntityType_Description", resourceCulture);
        }
    }
}
