#pragma warning disable 1591

namespace Localization {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal partial class ResourceStrings {
        
        /// <summary>
        /// SpecialName sets the specialname flag in this method's metadata and does nothing to its
        /// body; every accessor in the class carries the same marker.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageAreaCurrentStockQuantityAvailableDescription() {
            // The string literal, not the method name, decides which entry is read, so renaming
            // the method keeps the text while editing the literal points the lookup at a different
            // entry.
            return Manager.GetString("StorageArea_CurrentStock_QuantityAvailable_Description", resourceCulture);
        }
        
        /// <summary>
        /// Each accessor is a public member of an internal class, so callers outside this assembly
        /// cannot reach it despite the public modifier.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageAreaCurrentStockQuantityInStockDescription() {
            // Same CurrentStock branch as the accessor above; only the quantity segment of the key
            // differs, here QuantityInStock instead of QuantityAvailable.
            return Manager.GetString("StorageArea_CurrentStock_QuantityInStock_Description", resourceCulture);
        }
        
        /// <summary>
        /// Third member of the QuantityAvailable, QuantityInStock and QuantityReserved trio.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageAreaCurrentStockQuantityReservedDescription() {
            // All three quantity keys share the StorageArea_CurrentStock_ prefix and the
            // _Description suffix, so a new quantity key must keep both to fit the group.
            return Manager.GetString("StorageArea_CurrentStock_QuantityReserved_Description", resourceCulture);
        }
        
        /// <summary>
        /// Keys under StorageArea_CurrentStock_Quants_ add one more segment before _Description,
        /// which makes them the deepest keys in the class.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageAreaCurrentStockQuantsContainsDescription() {
            // Four underscores vanish when forming the method name: StorageArea, CurrentStock,
            // Quants, Contains and Description are joined in that order.
            return Manager.GetString("StorageArea_CurrentStock_Quants_Contains_Description", resourceCulture);
        }
        
        /// <summary>
        /// Parent of the Quants group; its key has no item segment between Quants and _Description.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageAreaCurrentStockQuantsDescription() {
            // The result is returned with no null check or fallback, so whatever GetString yields
            // for this key reaches the caller as is.
            return Manager.GetString("StorageArea_CurrentStock_Quants_Description", resourceCulture);
        }
        
        /// <summary>
        /// FirstItem, LastItem, IndexOfItem, ItemAtIndex, NumberItems and Contains each get their
        /// own key under Quants, so each can be translated separately.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageAreaCurrentStockQuantsFirstItemDescription() {
            // Read fresh on every call with the current resourceCulture, like every other accessor
            // here.
            return Manager.GetString("StorageArea_CurrentStock_Quants_FirstItem_Description", resourceCulture);
        }
        
        /// <summary>
        /// IndexOfItem and ItemAtIndex use the same words in a different order; they are distinct
        /// keys and must not be confused.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageAreaCurrentStockQuantsIndexOfItemDescription() {
            // Swapping this literal with the ItemAtIndex one would swap the texts the two methods
            // return, and nothing at compile time would notice.
            return Manager.GetString("StorageArea_CurrentStock_Quants_IndexOfItem_Description", resourceCulture);
        }
        
        /// <summary>
        /// ItemAtIndex is the counterpart of IndexOfItem within the Quants group.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageAreaCurrentStockQuantsItemAtIndexDescription() {
            // The key is matched as written, so its letter case and segment order have to match
            // the resource entry exactly.
            return Manager.GetString("StorageArea_CurrentStock_Quants_ItemAtIndex_Description", resourceCulture);
        }
        
        /// <summary>
        /// LastItem is the counterpart of FirstItem within the Quants group.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageAreaCurrentStockQuantsLastItemDescription() {
            // Both ends of the Quants list have separate keys, so a translation change to one
            // leaves the other as it was.
            return Manager.GetString("StorageArea_CurrentStock_Quants_LastItem_Description", resourceCulture);
        }
        
        /// <summary>
        /// NumberItems closes the StorageArea Quants keys; the StorageBin accessors further on
        /// repeat the same segments under a different prefix.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageAreaCurrentStockQuantsNumberItemsDescription() {
            // Like its siblings, this accessor takes no arguments; the culture comes only from the
            // shared resourceCulture.
            return Manager.GetString("StorageArea_CurrentStock_Quants_NumberItems_Description", resourceCulture);
        }
        
        /// <summary>
        /// Volume and Weight hang directly off CurrentStock rather than off Quants, so their keys
        /// have one segment fewer.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageAreaCurrentStockVolumeDescription() {
            // StorageArea_CurrentStock_Volume_Description turns into
            // StorageAreaCurrentStockVolumeDescription by dropping its three underscores.
            return Manager.GetString("StorageArea_CurrentStock_Volume_Description", resourceCulture);
        }
        
        /// <summary>
        /// Weight pairs with Volume as the two measures under CurrentStock.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageAreaCurrentStockWeightDescription() {
            // A typo in this literal would still compile and would only show up when the lookup
            // runs.
            return Manager.GetString("StorageArea_CurrentStock_Weight_Description", resourceCulture);
        }
        
        /// <summary>
        /// The capacity keys drop the CurrentStock segment and fold Current into the segment
        /// itself, as in CurrentTotalCapacity.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageAreaCurrentTotalCapacityDescription() {
            // Total, volume and weight capacity each come in a plain form and an Available form,
            // giving six capacity keys for StorageArea.
            return Manager.GetString("StorageArea_CurrentTotalCapacity_Description", resourceCulture);
        }
        
        /// <summary>
        /// The Available variant extends the same segment, CurrentTotalCapacityAvailable, instead
        /// of adding a new underscore-separated part.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageAreaCurrentTotalCapacityAvailableDescription() {
            // Because Available is appended inside the segment, this key has only three parts:
            // StorageArea, CurrentTotalCapacityAvailable and Description.
            return Manager.GetString("StorageArea_CurrentTotalCapacityAvailable_Description", resourceCulture);
        }
        
        /// <summary>
        /// Volume capacity follows the total capacity pattern segment for segment.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageAreaCurrentVolumeCapacityDescription() {
            // The method name and key differ only by the two underscores, which makes a mismatch
            // between them easy to spot.
            return Manager.GetString("StorageArea_CurrentVolumeCapacity_Description", resourceCulture);
        }
        
        /// <summary>
        /// Available form of the volume capacity key.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageAreaCurrentVolumeCapacityAvailableDescription() {
            // Paired with the plain CurrentVolumeCapacity key above; the two are looked up
            // independently.
            return Manager.GetString("StorageArea_CurrentVolumeCapacityAvailable_Description", resourceCulture);
        }
        
        /// <summary>
        /// Weight capacity follows the same plain and Available pair as total and volume.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageAreaCurrentWeightCapacityDescription() {
            // Reads StorageArea_CurrentWeightCapacity_Description through the shared Manager.
            return Manager.GetString("StorageArea_CurrentWeightCapacity_Description", resourceCulture);
        }
        
        /// <summary>
        /// Available form of the weight capacity key, the last of the six StorageArea capacity
        /// keys.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageAreaCurrentWeightCapacityAvailableDescription() {
            // Like every accessor, it passes resourceCulture along instead of a culture chosen per
            // call.
            return Manager.GetString("StorageArea_CurrentWeightCapacityAvailable_Description", resourceCulture);
        }
        
        /// <summary>
        /// The IncomingStock keys mirror the CurrentStock ones, but with a CapacityUsage segment
        /// and without the Quants group.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageAreaIncomingStockCapacityUsageDescription() {
            // StorageArea_IncomingStock_CapacityUsage_Description keeps the four-part shape of the
            // CurrentStock quantity keys.
            return Manager.GetString("StorageArea_IncomingStock_CapacityUsage_Description", resourceCulture);
        }
        
        /// <summary>
        /// Parent key of the IncomingStock group; like the Quants parent, it has no segment between
        /// the group name and _Description.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageAreaIncomingStockDescription() {
            // Returned unchanged, so formatting or trimming, if any is needed, is up to the
            // caller.
            return Manager.GetString("StorageArea_IncomingStock_Description", resourceCulture);
        }
        
        /// <summary>
        /// IncomingStock has a single Quantity segment, while CurrentStock splits quantity into
        /// available, in stock and reserved.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageAreaIncomingStockQuantityDescription() {
            // Quantity is read under IncomingStock, so it never collides with the three
            // CurrentStock quantity keys.
            return Manager.GetString("StorageArea_IncomingStock_Quantity_Description", resourceCulture);
        }
        
        /// <summary>
        /// Volume under IncomingStock parallels Volume under CurrentStock.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageAreaIncomingStockVolumeDescription() {
            // StorageArea_IncomingStock_Volume_Description and
            // StorageArea_CurrentStock_Volume_Description differ only in the group segment.
            return Manager.GetString("StorageArea_IncomingStock_Volume_Description", resourceCulture);
        }
        
        /// <summary>
        /// Weight closes the StorageArea IncomingStock group.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageAreaIncomingStockWeightDescription() {
            // Last StorageArea accessor here; the StorageBin accessors that follow use the same
            // shapes of key.
            return Manager.GetString("StorageArea_IncomingStock_Weight_Description", resourceCulture);
        }
        
        /// <summary>
        /// Each StorageBin_ key mirrors its StorageArea_ counterpart with only the prefix changed.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageBinCurrentStockCapacityUsageDescription() {
            // For example, StorageArea_IncomingStock_CapacityUsage_Description corresponds to
            // StorageBin_CurrentStock_CapacityUsage_Description only in shape; here the group is
            // CurrentStock, not IncomingStock.
            return Manager.GetString("StorageBin_CurrentStock_CapacityUsage_Description", resourceCulture);
        }
        
        /// <summary>
        /// Parent key of the StorageBin CurrentStock group, with nothing between CurrentStock and
        /// _Description.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageBinCurrentStockDescription() {
            // Changing only the prefix literal, StorageBin to StorageArea, would make this method
            // return the storage area text.
            return Manager.GetString("StorageBin_CurrentStock_Description", resourceCulture);
        }
        
        /// <summary>
        /// Begins the StorageBin quantity trio, the counterpart of the StorageArea trio.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageBinCurrentStockQuantityAvailableDescription() {
            // StorageBin_CurrentStock_QuantityAvailable_Description corresponds to
            // StorageArea_CurrentStock_QuantityAvailable_Description.
            return Manager.GetString("StorageBin_CurrentStock_QuantityAvailable_Description", resourceCulture);
        }
        
        /// <summary>
        /// In-stock member of the StorageBin quantity trio.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageBinCurrentStockQuantityInStockDescription() {
            // Each call performs its own lookup; two calls in a row with the same culture get the
            // same entry.
            return Manager.GetString("StorageBin_CurrentStock_QuantityInStock_Description", resourceCulture);
        }
        
        /// <summary>
        /// Reserved member of the StorageBin quantity trio.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageBinCurrentStockQuantityReservedDescription() {
            // The two prefixes have separate entries, so the storage bin and storage area texts
            // can be translated differently.
            return Manager.GetString("StorageBin_CurrentStock_QuantityReserved_Description", resourceCulture);
        }
        
        /// <summary>
        /// Opens the StorageBin Quants keys, which use the same six item segments as the
        /// StorageArea ones.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageBinCurrentStockQuantsContainsDescription() {
            // Contains sits under Quants, giving a five-part key: StorageBin, CurrentStock,
            // Quants, Contains and Description.
            return Manager.GetString("StorageBin_CurrentStock_Quants_Contains_Description", resourceCulture);
        }
        
        /// <summary>
        /// Parent key of the StorageBin Quants group.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageBinCurrentStockQuantsDescription() {
            // Returned with no null check, in the same way as the StorageArea Quants parent.
            return Manager.GetString("StorageBin_CurrentStock_Quants_Description", resourceCulture);
        }
        
        /// <summary>
        /// FirstItem under the StorageBin Quants group.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageBinCurrentStockQuantsFirstItemDescription() {
            // Leaving out the Quants segment would address a different key from the one the
            // resource entry uses.
            return Manager.GetString("StorageBin_CurrentStock_Quants_FirstItem_Description", resourceCulture);
        }
        
        /// <summary>
        /// IndexOfItem under StorageBin, the counterpart of the StorageArea key of the same name.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageBinCurrentStockQuantsIndexOfItemDescription() {
            // As with StorageArea, IndexOfItem and ItemAtIndex are separate keys despite sharing
            // the same words.
            return Manager.GetString("StorageBin_CurrentStock_Quants_IndexOfItem_Description", resourceCulture);
        }
        
        /// <summary>
        /// ItemAtIndex under StorageBin.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageBinCurrentStockQuantsItemAtIndexDescription() {
            // The key order Quants, ItemAtIndex and Description matches the StorageArea version,
            // so the two stay aligned for translators.
            return Manager.GetString("StorageBin_CurrentStock_Quants_ItemAtIndex_Description", resourceCulture);
        }
        
        /// <summary>
        /// LastItem under StorageBin.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageBinCurrentStockQuantsLastItemDescription() {
            // Read with the shared resourceCulture; no culture is taken per call.
            return Manager.GetString("StorageBin_CurrentStock_Quants_LastItem_Description", resourceCulture);
        }
        
        /// <summary>
        /// NumberItems closes the StorageBin Quants keys.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageBinCurrentStockQuantsNumberItemsDescription() {
            // Four underscores are dropped from this key to form the method name.
            return Manager.GetString("StorageBin_CurrentStock_Quants_NumberItems_Description", resourceCulture);
        }
        
        /// <summary>
        /// Volume directly under CurrentStock for StorageBin, one segment shorter than the Quants
        /// keys.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageBinCurrentStockVolumeDescription() {
            // Counterpart of StorageArea_CurrentStock_Volume_Description.
            return Manager.GetString("StorageBin_CurrentStock_Volume_Description", resourceCulture);
        }
        
        /// <summary>
        /// Weight directly under CurrentStock for StorageBin.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageBinCurrentStockWeightDescription() {
            // Paired with the StorageBin volume key; each has its own resource entry.
            return Manager.GetString("StorageBin_CurrentStock_Weight_Description", resourceCulture);
        }
        
        /// <summary>
        /// StorageBin capacity keys repeat the plain and Available pairs for total, volume and
        /// weight.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageBinCurrentTotalCapacityDescription() {
            // CurrentTotalCapacity is a single segment, so this key has three parts.
            return Manager.GetString("StorageBin_CurrentTotalCapacity_Description", resourceCulture);
        }
        
        /// <summary>
        /// Available form of the StorageBin total capacity key.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageBinCurrentTotalCapacityAvailableDescription() {
            // Available is folded into the segment name, not added after a new underscore.
            return Manager.GetString("StorageBin_CurrentTotalCapacityAvailable_Description", resourceCulture);
        }
        
        /// <summary>
        /// Plain form of the StorageBin volume capacity key.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageBinCurrentVolumeCapacityDescription() {
            // Counterpart of StorageArea_CurrentVolumeCapacity_Description.
            return Manager.GetString("StorageBin_CurrentVolumeCapacity_Description", resourceCulture);
        }
        
        /// <summary>
        /// Available form of the StorageBin volume capacity key.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageBinCurrentVolumeCapacityAvailableDescription() {
            // Returned as GetString gives it; no default text is supplied here.
            return Manager.GetString("StorageBin_CurrentVolumeCapacityAvailable_Description", resourceCulture);
        }
        
        /// <summary>
        /// Plain form of the StorageBin weight capacity key.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageBinCurrentWeightCapacityDescription() {
            // The weight capacity keys complete the set of six StorageBin Current capacity keys.
            return Manager.GetString("StorageBin_CurrentWeightCapacity_Description", resourceCulture);
        }
        
        /// <summary>
        /// Available form of the StorageBin weight capacity key.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageBinCurrentWeightCapacityAvailableDescription() {
            // Same shape as the StorageArea key, with the prefix changed.
            return Manager.GetString("StorageBin_CurrentWeightCapacityAvailable_Description", resourceCulture);
        }
        
        /// <summary>
        /// StorageBin IncomingStock keys mirror the StorageArea IncomingStock group.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageBinIncomingStockCapacityUsageDescription() {
            // CapacityUsage under IncomingStock, parallel to CapacityUsage under StorageBin
            // CurrentStock.
            return Manager.GetString("StorageBin_IncomingStock_CapacityUsage_Description", resourceCulture);
        }
        
        /// <summary>
        /// Parent key of the StorageBin IncomingStock group.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageBinIncomingStockDescription() {
            // No segment sits between IncomingStock and _Description, as in the other parent keys.
            return Manager.GetString("StorageBin_IncomingStock_Description", resourceCulture);
        }
        
        /// <summary>
        /// A single Quantity segment under IncomingStock, as in the StorageArea version.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageBinIncomingStockQuantityDescription() {
            // Kept apart from the three CurrentStock quantity keys by its group segment.
            return Manager.GetString("StorageBin_IncomingStock_Quantity_Description", resourceCulture);
        }
        
        /// <summary>
        /// Volume under StorageBin IncomingStock.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageBinIncomingStockVolumeDescription() {
            // Differs from StorageBin_CurrentStock_Volume_Description only in the group segment.
            return Manager.GetString("StorageBin_IncomingStock_Volume_Description", resourceCulture);
        }
        
        /// <summary>
        /// Weight closes the StorageBin IncomingStock group.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageBinIncomingStockWeightDescription() {
            // Read through the shared Manager like every accessor in the class.
            return Manager.GetString("StorageBin_IncomingStock_Weight_Description", resourceCulture);
        }
        
        /// <summary>
        /// The Initial capacity keys come in Description and DisplayName pairs, whereas the Current
        /// capacity keys above come only with _Description.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageBinInitialTotalCapacityDescription() {
            // StorageBin_InitialTotalCapacity_Description is the description half of the
            // InitialTotalCapacity pair.
            return Manager.GetString("StorageBin_InitialTotalCapacity_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the InitialTotalCapacity pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageBinInitialTotalCapacityDisplayName() {
            // It shares its first two segments with the description key and differs only in the
            // suffix, DisplayName.
            return Manager.GetString("StorageBin_InitialTotalCapacity_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Description half of the InitialVolumeCapacity pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageBinInitialVolumeCapacityDescription() {
            // Initial keys use Initial plus the measure as one segment, in the same way the
            // Current keys do.
            return Manager.GetString("StorageBin_InitialVolumeCapacity_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the InitialVolumeCapacity pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageBinInitialVolumeCapacityDisplayName() {
            // Renaming the suffix to Name would address a different key; this group uses
            // DisplayName.
            return Manager.GetString("StorageBin_InitialVolumeCapacity_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Description half of the InitialWeightCapacity pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageBinInitialWeightCapacityDescription() {
            // The three Initial pairs cover total, volume and weight, matching the measures in the
            // Current keys.
            return Manager.GetString("StorageBin_InitialWeightCapacity_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the InitialWeightCapacity pair, the last StorageBin accessor.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StorageBinInitialWeightCapacityDisplayName() {
            // Like the other DisplayName accessors, it returns the text as looked up, without
            // changing its case.
            return Manager.GetString("StorageBin_InitialWeightCapacity_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// StringState keys use ClassDescription and ClassName as the single segment after the
        /// prefix.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StringStateClassDescription() {
            // StringState_ClassDescription has only two parts, so the method name drops one
            // underscore.
            return Manager.GetString("StringState_ClassDescription", resourceCulture);
        }
        
        /// <summary>
        /// ClassName counterpart of StringState_ClassDescription.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StringStateClassName() {
            // The Table and TableArrivalProperty keys further down follow the same ClassName and
            // ClassDescription pattern.
            return Manager.GetString("StringState_ClassName", resourceCulture);
        }
        
        /// <summary>
        /// StudentEdition has no underscore, so the method name and the key are identical.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StudentEdition() {
            // The key is passed exactly as written, with the same letter case as the method name.
            return Manager.GetString("StudentEdition", resourceCulture);
        }
        
        /// <summary>
        /// Short form of the StudentEdition text, under its own key.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StudentEditionShort() {
            // StudentEditionShort is a separate entry, so the long and short texts can differ
            // freely.
            return Manager.GetString("StudentEditionShort", resourceCulture);
        }
        
        /// <summary>
        /// StudentLimitedStartupMessage and StudentUnlimitedStartupMessage form a pair of
        /// underscore-free keys.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StudentLimitedStartupMessage() {
            // Returned unchanged; any choice between the limited and unlimited texts lies with the
            // caller.
            return Manager.GetString("StudentLimitedStartupMessage", resourceCulture);
        }
        
        /// <summary>
        /// Unlimited counterpart of StudentLimitedStartupMessage.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StudentUnlimitedStartupMessage() {
            // Like every accessor, it takes no arguments and depends only on Manager and
            // resourceCulture.
            return Manager.GetString("StudentUnlimitedStartupMessage", resourceCulture);
        }
        
        /// <summary>
        /// Subscribe keys come in pairs that differ only in the suffix, _Description or
        /// _DisplayName.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SubscribeEventConditionDescription() {
            // Subscribe_EventCondition_Description is the description half of the EventCondition
            // pair.
            return Manager.GetString("Subscribe_EventCondition_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the EventCondition pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SubscribeEventConditionDisplayName() {
            // The Subscribe group uses DisplayName, whereas the Table group uses Name for the same
            // role.
            return Manager.GetString("Subscribe_EventCondition_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// EventName pair, the description half.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SubscribeEventNameDescription() {
            // Keeps the three-part Subscribe shape: prefix, setting and suffix.
            return Manager.GetString("Subscribe_EventName_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the EventName pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SubscribeEventNameDisplayName() {
            // Each half is a separate entry, so the label and description can be translated
            // independently.
            return Manager.GetString("Subscribe_EventName_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Events pair, the description half.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SubscribeEventsDescription() {
            // Events and EventName are different segments and so different keys, despite the
            // shared stem.
            return Manager.GetString("Subscribe_Events_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the Events pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SubscribeEventsDisplayName() {
            // Read with the shared resourceCulture on each call.
            return Manager.GetString("Subscribe_Events_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// ProcessName pair for Subscribe, the description half.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SubscribeProcessNameDescription() {
            // Subscribe_ProcessName_Description and Suspend_ProcessName_Description differ only in
            // the prefix, so each has its own text.
            return Manager.GetString("Subscribe_ProcessName_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the Subscribe ProcessName pair, the last Subscribe accessor.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SubscribeProcessNameDisplayName() {
            // Returned with no fallback to the description text if the lookup yields nothing.
            return Manager.GetString("Subscribe_ProcessName_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Suspend keys use the same Description and DisplayName pairing as Subscribe.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SuspendBatchLogicNameDescription() {
            // Suspend_BatchLogicName_Description is the description half of the BatchLogicName
            // pair.
            return Manager.GetString("Suspend_BatchLogicName_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the BatchLogicName pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SuspendBatchLogicNameDisplayName() {
            // Three parts in the key, two underscores dropped in the method name.
            return Manager.GetString("Suspend_BatchLogicName_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// FlowRegulatorName pair, the description half.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SuspendFlowRegulatorNameDescription() {
            // Read through the shared Manager in the same way as the BatchLogicName keys.
            return Manager.GetString("Suspend_FlowRegulatorName_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the FlowRegulatorName pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SuspendFlowRegulatorNameDisplayName() {
            // Editing this literal alone would leave the description half pointing at its old
            // entry.
            return Manager.GetString("Suspend_FlowRegulatorName_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Object pair for Suspend, the description half.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SuspendObjectDescription() {
            // Suspend_Object and Suspend_ObjectType are separate keys; the longer one is not
            // derived from the shorter.
            return Manager.GetString("Suspend_Object_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the Object pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SuspendObjectDisplayName() {
            // Returned unchanged, as every accessor in the class does.
            return Manager.GetString("Suspend_Object_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// ObjectType pair, the description half.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SuspendObjectTypeDescription() {
            // ObjectType is one segment, so the key has three parts.
            return Manager.GetString("Suspend_ObjectType_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the ObjectType pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SuspendObjectTypeDisplayName() {
            // Taken from the shared resourceCulture; no culture argument can override it.
            return Manager.GetString("Suspend_ObjectType_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// ProcessName pair for Suspend, the description half.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SuspendProcessNameDescription() {
            // Counterpart of Subscribe_ProcessName_Description under the Suspend prefix.
            return Manager.GetString("Suspend_ProcessName_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the Suspend ProcessName pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SuspendProcessNameDisplayName() {
            // Kept apart from the Subscribe entry by its prefix alone.
            return Manager.GetString("Suspend_ProcessName_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// SkipSuspendCondition pair, the description half.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SuspendSkipSuspendConditionDescription() {
            // Suspend appears both as the prefix and inside the segment, so the method name
            // repeats it.
            return Manager.GetString("Suspend_SkipSuspendCondition_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the SkipSuspendCondition pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SuspendSkipSuspendConditionDisplayName() {
            // The doubled Suspend in the method name comes straight from the key and is required
            // for the lookup to match.
            return Manager.GetString("Suspend_SkipSuspendCondition_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// SuspendActions pair, the description half.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SuspendSuspendActionsDescription() {
            // Suspend_SuspendActions_Description becomes SuspendSuspendActionsDescription by
            // dropping two underscores.
            return Manager.GetString("Suspend_SuspendActions_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the SuspendActions pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SuspendSuspendActionsDisplayName() {
            // Looked up fresh each time, so a culture change takes effect on the next call.
            return Manager.GetString("Suspend_SuspendActions_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// SuspendType pair, the description half.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SuspendSuspendTypeDescription() {
            // Same doubled-prefix shape as SuspendActions.
            return Manager.GetString("Suspend_SuspendType_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the SuspendType pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SuspendSuspendTypeDisplayName() {
            // Returned as GetString gives it.
            return Manager.GetString("Suspend_SuspendType_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// TokenMatchCondition pair, the description half, which opens the last Suspend pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SuspendTokenMatchConditionDescription() {
            // Three-part key: Suspend, TokenMatchCondition and Description.
            return Manager.GetString("Suspend_TokenMatchCondition_Description", resourceCulture);
        }
        
        /// <summary>
        /// DisplayName half of the TokenMatchCondition pair, the last Suspend accessor.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SuspendTokenMatchConditionDisplayName() {
            // Like the rest of the Suspend group, its label uses the DisplayName suffix.
            return Manager.GetString("Suspend_TokenMatchCondition_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Table keys use _Name, not _DisplayName, as the label suffix, so a new Table setting
        /// would be read as Table_X_Name.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableAutoSetTableRowReferenceDescription() {
            // Description half of the AutoSetTableRowReference pair.
            return Manager.GetString("Table_AutoSetTableRowReference_Description", resourceCulture);
        }
        
        /// <summary>
        /// Name half of the AutoSetTableRowReference pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableAutoSetTableRowReferenceName() {
            // Table_AutoSetTableRowReference_Name drops two underscores to give
            // TableAutoSetTableRowReferenceName.
            return Manager.GetString("Table_AutoSetTableRowReference_Name", resourceCulture);
        }
        
        /// <summary>
        /// Table class keys follow the ClassDescription and ClassName pattern seen with
        /// StringState.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableClassDescription() {
            // Two-part key, so only one underscore is removed from the method name.
            return Manager.GetString("Table_ClassDescription", resourceCulture);
        }
        
        /// <summary>
        /// ClassName for Table.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableClassName() {
            // Distinct from Table_ClassName_Output, which adds a third segment.
            return Manager.GetString("Table_ClassName", resourceCulture);
        }
        
        /// <summary>
        /// Output is added after ClassName as its own segment, giving a separate entry from the
        /// plain class name.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableClassNameOutput() {
            // Table_ClassName_Output becomes TableClassNameOutput; dropping the Output segment
            // would read the plain class name instead.
            return Manager.GetString("Table_ClassName_Output", resourceCulture);
        }
        
        /// <summary>
        /// KeepValuesBetweenRuns pair, the description half.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableKeepValuesBetweenRunsDescription() {
            // Table_KeepValuesBetweenRuns and Table_StateKeepValuesBetweenRuns are separate keys
            // with separate texts.
            return Manager.GetString("Table_KeepValuesBetweenRuns_Description", resourceCulture);
        }
        
        /// <summary>
        /// Name half of the KeepValuesBetweenRuns pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableKeepValuesBetweenRunsName() {
            // Read with the shared resourceCulture like every other accessor.
            return Manager.GetString("Table_KeepValuesBetweenRuns_Name", resourceCulture);
        }
        
        /// <summary>
        /// The PropertyOperationalPlanning keys nest Property, OperationalPlanning and the setting
        /// inside one segment.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TablePropertyOperationalPlanningCategoryNameDescription() {
            // Description half of the PropertyOperationalPlanningCategoryName pair.
            return Manager.GetString("Table_PropertyOperationalPlanningCategoryName_Description", resourceCulture);
        }
        
        /// <summary>
        /// The segment ends in Name and the suffix is _Name, which is why Name appears twice in the
        /// method name.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TablePropertyOperationalPlanningCategoryNameName() {
            // Dropping one Name from the literal would address a different key.
            return Manager.GetString("Table_PropertyOperationalPlanningCategoryName_Name", resourceCulture);
        }
        
        /// <summary>
        /// PropertyOperationalPlanningEditable pair, the description half.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TablePropertyOperationalPlanningEditableDescription() {
            // Editable appears both with and without Gantt; the two are separate keys.
            return Manager.GetString("Table_PropertyOperationalPlanningEditable_Description", resourceCulture);
        }
        
        /// <summary>
        /// Name half of the PropertyOperationalPlanningEditable pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TablePropertyOperationalPlanningEditableName() {
            // Returned with no null check.
            return Manager.GetString("Table_PropertyOperationalPlanningEditable_Name", resourceCulture);
        }
        
        /// <summary>
        /// The Gantt variants put Gantt between OperationalPlanning and the setting name.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TablePropertyOperationalPlanningGanttCategoryNameDescription() {
            // Description half of the Gantt CategoryName pair.
            return Manager.GetString("Table_PropertyOperationalPlanningGanttCategoryName_Description", resourceCulture);
        }
        
        /// <summary>
        /// Name half of the Gantt CategoryName pair; Name is again doubled by segment and suffix.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TablePropertyOperationalPlanningGanttCategoryNameName() {
            // Counterpart of Table_PropertyOperationalPlanningCategoryName_Name with Gantt
            // inserted.
            return Manager.GetString("Table_PropertyOperationalPlanningGanttCategoryName_Name", resourceCulture);
        }
        
        /// <summary>
        /// Gantt Editable pair, the description half.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TablePropertyOperationalPlanningGanttEditableDescription() {
            // Read through the shared Manager.
            return Manager.GetString("Table_PropertyOperationalPlanningGanttEditable_Description", resourceCulture);
        }
        
        /// <summary>
        /// Name half of the Gantt Editable pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TablePropertyOperationalPlanningGanttEditableName() {
            // Each of the Gantt keys has its own entry, apart from the non-Gantt ones.
            return Manager.GetString("Table_PropertyOperationalPlanningGanttEditable_Name", resourceCulture);
        }
        
        /// <summary>
        /// Gantt Visible pair, the description half.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TablePropertyOperationalPlanningGanttVisibleDescription() {
            // Visible appears in both Gantt and non-Gantt forms, as Editable does.
            return Manager.GetString("Table_PropertyOperationalPlanningGanttVisible_Description", resourceCulture);
        }
        
        /// <summary>
        /// Name half of the Gantt Visible pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TablePropertyOperationalPlanningGanttVisibleName() {
            // Looked up again on every call.
            return Manager.GetString("Table_PropertyOperationalPlanningGanttVisible_Name", resourceCulture);
        }
        
        /// <summary>
        /// TargetReportVisible pair, the description half.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TablePropertyOperationalPlanningTargetReportVisibleDescription() {
            // TargetReport replaces Gantt in the same position within the segment.
            return Manager.GetString("Table_PropertyOperationalPlanningTargetReportVisible_Description", resourceCulture);
        }
        
        /// <summary>
        /// Name half of the TargetReportVisible pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TablePropertyOperationalPlanningTargetReportVisibleName() {
            // Returned unchanged to the caller.
            return Manager.GetString("Table_PropertyOperationalPlanningTargetReportVisible_Name", resourceCulture);
        }
        
        /// <summary>
        /// Plain Visible pair, the description half, with neither Gantt nor TargetReport.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TablePropertyOperationalPlanningVisibleDescription() {
            // Shortest of the three Visible keys.
            return Manager.GetString("Table_PropertyOperationalPlanningVisible_Description", resourceCulture);
        }
        
        /// <summary>
        /// Name half of the plain Visible pair, the last PropertyOperationalPlanning accessor.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TablePropertyOperationalPlanningVisibleName() {
            // Follows the Table group's _Name suffix convention.
            return Manager.GetString("Table_PropertyOperationalPlanningVisible_Name", resourceCulture);
        }
        
        /// <summary>
        /// The TableState keys begin with State inside the segment after Table_.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableStateKeepValuesBetweenRunsDescription() {
            // Table_StateKeepValuesBetweenRuns_Description is separate from
            // Table_KeepValuesBetweenRuns_Description.
            return Manager.GetString("Table_StateKeepValuesBetweenRuns_Description", resourceCulture);
        }
        
        /// <summary>
        /// Name half of the StateKeepValuesBetweenRuns pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableStateKeepValuesBetweenRunsName() {
            // Read with the shared resourceCulture.
            return Manager.GetString("Table_StateKeepValuesBetweenRuns_Name", resourceCulture);
        }
        
        /// <summary>
        /// StateOperationalPlanningCategoryName pair, the description half.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableStateOperationalPlanningCategoryNameDescription() {
            // Counterpart of the Property version, with State in place of Property.
            return Manager.GetString("Table_StateOperationalPlanningCategoryName_Description", resourceCulture);
        }
        
        /// <summary>
        /// Name half; Name is doubled by segment and suffix in the same way as in the Property
        /// version.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableStateOperationalPlanningCategoryNameName() {
            // Returned as looked up.
            return Manager.GetString("Table_StateOperationalPlanningCategoryName_Name", resourceCulture);
        }
        
        /// <summary>
        /// StateOperationalPlanningDisplayName pair, the description half.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableStateOperationalPlanningDisplayNameDescription() {
            // DisplayName here is part of the segment, not the suffix; the suffix stays
            // _Description.
            return Manager.GetString("Table_StateOperationalPlanningDisplayName_Description", resourceCulture);
        }
        
        /// <summary>
        /// The segment ends in DisplayName and the suffix is _Name, giving DisplayNameName in the
        /// method name.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableStateOperationalPlanningDisplayNameName() {
            // Changing this suffix to _DisplayName would address another key.
            return Manager.GetString("Table_StateOperationalPlanningDisplayName_Name", resourceCulture);
        }
        
        /// <summary>
        /// StateOperationalPlanningVisible pair, the description half.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableStateOperationalPlanningVisibleDescription() {
            // Parallel to the Property Visible keys, with State in place of Property.
            return Manager.GetString("Table_StateOperationalPlanningVisible_Description", resourceCulture);
        }
        
        /// <summary>
        /// Name half of the State Visible pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableStateOperationalPlanningVisibleName() {
            // Each call does its own lookup.
            return Manager.GetString("Table_StateOperationalPlanningVisible_Name", resourceCulture);
        }
        
        /// <summary>
        /// TargetOperationalPlanningCategoryName pair, the description half.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTargetOperationalPlanningCategoryNameDescription() {
            // Target replaces Property or State at the start of the segment.
            return Manager.GetString("Table_TargetOperationalPlanningCategoryName_Description", resourceCulture);
        }
        
        /// <summary>
        /// Name half of the Target CategoryName pair, with Name again doubled.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTargetOperationalPlanningCategoryNameName() {
            // Follows the Table _Name convention.
            return Manager.GetString("Table_TargetOperationalPlanningCategoryName_Name", resourceCulture);
        }
        
        /// <summary>
        /// TimeIndexed keys: a base pair followed by IntervalProcess, IntervalSize, StartingTime
        /// and StartingTimeType pairs.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTimeIndexedDescription() {
            // Description half of the base TimeIndexed pair.
            return Manager.GetString("Table_TimeIndexed_Description", resourceCulture);
        }
        
        /// <summary>
        /// Name half of the base TimeIndexed pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTimeIndexedName() {
            // Table_TimeIndexed_Name drops two underscores to give TableTimeIndexedName.
            return Manager.GetString("Table_TimeIndexed_Name", resourceCulture);
        }
        
        /// <summary>
        /// IntervalProcess pair, the description half.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTimeIndexedIntervalProcessDescription() {
            // The TimeIndexed extensions fold the extra word into the segment instead of adding a
            // new part.
            return Manager.GetString("Table_TimeIndexedIntervalProcess_Description", resourceCulture);
        }
        
        /// <summary>
        /// Name half of the IntervalProcess pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTimeIndexedIntervalProcessName() {
            // Returned without any change.
            return Manager.GetString("Table_TimeIndexedIntervalProcess_Name", resourceCulture);
        }
        
        /// <summary>
        /// IntervalSize pair, the description half.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTimeIndexedIntervalSizeDescription() {
            // Read with the shared resourceCulture.
            return Manager.GetString("Table_TimeIndexedIntervalSize_Description", resourceCulture);
        }
        
        /// <summary>
        /// Name half of the IntervalSize pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTimeIndexedIntervalSizeName() {
            // Kept separate from IntervalProcess by the last word of its segment.
            return Manager.GetString("Table_TimeIndexedIntervalSize_Name", resourceCulture);
        }
        
        /// <summary>
        /// StartingTime pair, the description half.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTimeIndexedStartingTimeDescription() {
            // StartingTime and StartingTimeType are different keys; one is not a prefix lookup of
            // the other.
            return Manager.GetString("Table_TimeIndexedStartingTime_Description", resourceCulture);
        }
        
        /// <summary>
        /// Name half of the StartingTime pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTimeIndexedStartingTimeName() {
            // Looked up fresh on every call.
            return Manager.GetString("Table_TimeIndexedStartingTime_Name", resourceCulture);
        }
        
        /// <summary>
        /// StartingTimeType pair, the description half.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTimeIndexedStartingTimeTypeDescription() {
            // Last TimeIndexed description key.
            return Manager.GetString("Table_TimeIndexedStartingTimeType_Description", resourceCulture);
        }
        
        /// <summary>
        /// Name half of the StartingTimeType pair, the last key under the Table_ prefix.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTimeIndexedStartingTimeTypeName() {
            // The accessors after this one use prefixes that run Table straight into another word.
            return Manager.GetString("Table_TimeIndexedStartingTimeType_Name", resourceCulture);
        }
        
        /// <summary>
        /// TableArrivalProperty is a prefix of its own and uses the ClassDescription and ClassName
        /// pattern.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableArrivalPropertyClassDescription() {
            // Two-part key, so one underscore is dropped.
            return Manager.GetString("TableArrivalProperty_ClassDescription", resourceCulture);
        }
        
        /// <summary>
        /// ClassName for TableArrivalProperty.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableArrivalPropertyClassName() {
            // Separate from Table_ClassName because its prefix differs.
            return Manager.GetString("TableArrivalProperty_ClassName", resourceCulture);
        }
        
        /// <summary>
        /// TableBinding keys have no underscores at all, so each method name equals its key.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableBindingConfigCategory() {
            // TableBindingConfigCategory stands alone, without a Desc sibling next to it.
            return Manager.GetString("TableBindingConfigCategory", resourceCulture);
        }
        
        /// <summary>
        /// Label key of the DescriptionProperty pair; TableBinding marks descriptions with a
        /// trailing Desc rather than a _Description segment.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableBindingDescriptionProperty() {
            // The Desc variant follows directly and differs only by that trailing word.
            return Manager.GetString("TableBindingDescriptionProperty", resourceCulture);
        }
        
        /// <summary>
        /// Desc half of the DescriptionProperty pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableBindingDescriptionPropertyDesc() {
            // Key and method name are identical, so a mismatch between them is visible at a
            // glance.
            return Manager.GetString("TableBindingDescriptionPropertyDesc", resourceCulture);
        }
        
        /// <summary>
        /// Label key of the NameProperty pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableBindingNameProperty() {
            // Read with the shared resourceCulture.
            return Manager.GetString("TableBindingNameProperty", resourceCulture);
        }
        
        /// <summary>
        /// Desc half of the NameProperty pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableBindingNamePropertyDesc() {
            // Returned unchanged.
            return Manager.GetString("TableBindingNamePropertyDesc", resourceCulture);
        }
        
        /// <summary>
        /// An underscore-free key whose name describes an import failure; the text is returned for
        /// the caller to show or use.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableImportFailedNoColumnNameMatch() {
            // No formatting is applied here, so any placeholders the text holds are left for the
            // caller to fill.
            return Manager.GetString("TableImportFailedNoColumnNameMatch", resourceCulture);
        }
        
        /// <summary>
        /// TableKeyProperty and TableKeyPropertyDesc use the same Desc pattern as TableBinding.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableKeyProperty() {
            // Label key of the KeyProperty pair.
            return Manager.GetString("TableKeyProperty", resourceCulture);
        }
        
        /// <summary>
        /// Desc half of the KeyProperty pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableKeyPropertyDesc() {
            // Looked up fresh on each call.
            return Manager.GetString("TableKeyPropertyDesc", resourceCulture);
        }
        
        /// <summary>
        /// TableProperty_ keys use ClassName plus Long and Short description segments.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TablePropertyClassName() {
            // TableProperty_ClassName is separate from Table_ClassName and from
            // TableArrivalProperty_ClassName.
            return Manager.GetString("TableProperty_ClassName", resourceCulture);
        }
        
        /// <summary>
        /// LongDescription and ShortDescription are separate entries, so the two lengths can be
        /// translated independently.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TablePropertyLongDescription() {
            // Two-part key, so one underscore is dropped.
            return Manager.GetString("TableProperty_LongDescription", resourceCulture);
        }
        
        /// <summary>
        /// Short counterpart of TableProperty_LongDescription.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TablePropertyShortDescription() {
            // Returned as GetString gives it.
            return Manager.GetString("TableProperty_ShortDescription", resourceCulture);
        }
        
        /// <summary>
        /// An underscore-free key; its text is returned unchanged and nothing here decides when it
        /// is shown.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableResultsOutOfDate() {
            // Key and method name match exactly.
            return Manager.GetString("TableResultsOutOfDate", resourceCulture);
        }
        
        /// <summary>
        /// TableRowClassName and TableRowDefaultIdentifier are underscore-free, unlike the
        /// TableProperty_ keys.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableRowClassName() {
            // Read with the shared resourceCulture.
            return Manager.GetString("TableRowClassName", resourceCulture);
        }
        
        /// <summary>
        /// Another underscore-free key; the method adds no suffix or numbering to the text.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableRowDefaultIdentifier() {
            // Whatever text the lookup gives is what callers receive.
            return Manager.GetString("TableRowDefaultIdentifier", resourceCulture);
        }
        
        /// <summary>
        /// TableTarget_ keys ending in _Header cover Average, Probability, ProbabilityChange,
        /// Status, StatusChange and Value.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTargetAverageHeader() {
            // Table_Target would be a different prefix; this group joins TableTarget into one
            // segment.
            return Manager.GetString("TableTarget_Average_Header", resourceCulture);
        }
        
        /// <summary>
        /// DisplayFormat pair, the description half.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTargetDisplayFormatDescription() {
            // The TableTarget setting pairs use _Name for the label, like the Table group.
            return Manager.GetString("TableTarget_DisplayFormat_Description", resourceCulture);
        }
        
        /// <summary>
        /// Name half of the DisplayFormat pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTargetDisplayFormatName() {
            // Returned unchanged.
            return Manager.GetString("TableTarget_DisplayFormat_Name", resourceCulture);
        }
        
        /// <summary>
        /// Ends in _Format instead of a label or description suffix; RiskCategory_Format is its
        /// counterpart.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTargetPlanCategoryFormat() {
            // No arguments are filled in here, so the text comes back exactly as stored.
            return Manager.GetString("TableTarget_PlanCategory_Format", resourceCulture);
        }
        
        /// <summary>
        /// Probability header; its Change variant has both a description and a header key.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTargetProbabilityHeader() {
            // Read with the shared resourceCulture.
            return Manager.GetString("TableTarget_Probability_Header", resourceCulture);
        }
        
        /// <summary>
        /// Description half of the ProbabilityChange keys, paired with a Header instead of a Name.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTargetProbabilityChangeDescription() {
            // TableTarget_ProbabilityChange_Description and TableTarget_ProbabilityChange_Header
            // share the middle segment.
            return Manager.GetString("TableTarget_ProbabilityChange_Description", resourceCulture);
        }
        
        /// <summary>
        /// Header half of the ProbabilityChange keys.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTargetProbabilityChangeHeader() {
            // Looked up fresh each time.
            return Manager.GetString("TableTarget_ProbabilityChange_Header", resourceCulture);
        }
        
        /// <summary>
        /// The Property* keys of TableTarget come in Description and Name pairs, beginning here
        /// with PropertyAboveUpperBound.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTargetPropertyAboveUpperBoundDescription() {
            // Description half of the PropertyAboveUpperBound pair.
            return Manager.GetString("TableTarget_PropertyAboveUpperBound_Description", resourceCulture);
        }
        
        /// <summary>
        /// Name half of the PropertyAboveUpperBound pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTargetPropertyAboveUpperBoundName() {
            // Two underscores dropped to form the method name.
            return Manager.GetString("TableTarget_PropertyAboveUpperBound_Name", resourceCulture);
        }
        
        /// <summary>
        /// PropertyBelowLowerBound pair, the description half.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTargetPropertyBelowLowerBoundDescription() {
            // Together with PropertyAboveUpperBound and PropertyWithinBounds, it covers a value's
            // relation to its bounds.
            return Manager.GetString("TableTarget_PropertyBelowLowerBound_Description", resourceCulture);
        }
        
        /// <summary>
        /// Name half of the PropertyBelowLowerBound pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTargetPropertyBelowLowerBoundName() {
            // Returned without change.
            return Manager.GetString("TableTarget_PropertyBelowLowerBound_Name", resourceCulture);
        }
        
        /// <summary>
        /// PropertyDataFormat pair, the description half.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTargetPropertyDataFormatDescription() {
            // Separate from TableTarget_DisplayFormat, which lacks the Property prefix in its
            // segment.
            return Manager.GetString("TableTarget_PropertyDataFormat_Description", resourceCulture);
        }
        
        /// <summary>
        /// Name half of the PropertyDataFormat pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTargetPropertyDataFormatName() {
            // Read through the shared Manager.
            return Manager.GetString("TableTarget_PropertyDataFormat_Name", resourceCulture);
        }
        
        /// <summary>
        /// PropertyDescription plus the _Description suffix gives DescriptionDescription in the
        /// method name.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTargetPropertyDescriptionDescription() {
            // Removing either Description from the literal would address a different key.
            return Manager.GetString("TableTarget_PropertyDescription_Description", resourceCulture);
        }
        
        /// <summary>
        /// PropertyDisplayName with the _Description suffix; DisplayName is here part of the
        /// segment.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTargetPropertyDisplayNameDescription() {
            // Read with the shared resourceCulture.
            return Manager.GetString("TableTarget_PropertyDisplayName_Description", resourceCulture);
        }
        
        /// <summary>
        /// PropertyExpression pair, the description half.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTargetPropertyExpressionDescription() {
            // Returned unchanged.
            return Manager.GetString("TableTarget_PropertyExpression_Description", resourceCulture);
        }
        
        /// <summary>
        /// Name half of the PropertyExpression pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTargetPropertyExpressionName() {
            // Looked up fresh each time.
            return Manager.GetString("TableTarget_PropertyExpression_Name", resourceCulture);
        }
        
        /// <summary>
        /// PropertyFalseStatus pair, the description half; PropertyTrueStatus is its counterpart.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTargetPropertyFalseStatusDescription() {
            // The two status keys differ only in True or False within the segment.
            return Manager.GetString("TableTarget_PropertyFalseStatus_Description", resourceCulture);
        }
        
        /// <summary>
        /// Name half of the PropertyFalseStatus pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTargetPropertyFalseStatusName() {
            // Returned as GetString gives it.
            return Manager.GetString("TableTarget_PropertyFalseStatus_Name", resourceCulture);
        }
        
        /// <summary>
        /// PropertyLowerBound pair, the description half.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTargetPropertyLowerBoundDescription() {
            // Distinct from PropertyBelowLowerBound, a longer segment with its own entry.
            return Manager.GetString("TableTarget_PropertyLowerBound_Description", resourceCulture);
        }
        
        /// <summary>
        /// Name half of the PropertyLowerBound pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTargetPropertyLowerBoundName() {
            // Two underscores dropped to form the method name.
            return Manager.GetString("TableTarget_PropertyLowerBound_Name", resourceCulture);
        }
        
        /// <summary>
        /// PropertyName pair, the description half.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTargetPropertyNameDescription() {
            // Segment and suffix are both about a name, but they address a single key.
            return Manager.GetString("TableTarget_PropertyName_Description", resourceCulture);
        }
        
        /// <summary>
        /// PropertyName plus the _Name suffix gives NameName in the method name.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTargetPropertyNameName() {
            // Follows the _Name label convention of the TableTarget group.
            return Manager.GetString("TableTarget_PropertyName_Name", resourceCulture);
        }
        
        /// <summary>
        /// PropertyNoValue pair, the description half.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTargetPropertyNoValueDescription() {
            // Read with the shared resourceCulture.
            return Manager.GetString("TableTarget_PropertyNoValue_Description", resourceCulture);
        }
        
        /// <summary>
        /// Name half of the PropertyNoValue pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTargetPropertyNoValueName() {
            // Returned unchanged.
            return Manager.GetString("TableTarget_PropertyNoValue_Name", resourceCulture);
        }
        
        /// <summary>
        /// PropertyTrueStatus pair, the description half.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTargetPropertyTrueStatusDescription() {
            // Counterpart of TableTarget_PropertyFalseStatus_Description.
            return Manager.GetString("TableTarget_PropertyTrueStatus_Description", resourceCulture);
        }
        
        /// <summary>
        /// Name half of the PropertyTrueStatus pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTargetPropertyTrueStatusName() {
            // Looked up fresh each time.
            return Manager.GetString("TableTarget_PropertyTrueStatus_Name", resourceCulture);
        }
        
        /// <summary>
        /// PropertyUnits pair, the description half.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTargetPropertyUnitsDescription() {
            // PropertyUnits and PropertyUnitType are separate segments and separate keys.
            return Manager.GetString("TableTarget_PropertyUnits_Description", resourceCulture);
        }
        
        /// <summary>
        /// Name half of the PropertyUnits pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTargetPropertyUnitsName() {
            // Returned as looked up.
            return Manager.GetString("TableTarget_PropertyUnits_Name", resourceCulture);
        }
        
        /// <summary>
        /// PropertyUnitType pair, the description half.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTargetPropertyUnitTypeDescription() {
            // UnitType is singular Unit followed by Type, so it is not the same key as Units.
            return Manager.GetString("TableTarget_PropertyUnitType_Description", resourceCulture);
        }
        
        /// <summary>
        /// Name half of the PropertyUnitType pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTargetPropertyUnitTypeName() {
            // Read through the shared Manager.
            return Manager.GetString("TableTarget_PropertyUnitType_Name", resourceCulture);
        }
        
        /// <summary>
        /// PropertyUpperBound pair, the description half.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTargetPropertyUpperBoundDescription() {
            // Distinct from PropertyAboveUpperBound.
            return Manager.GetString("TableTarget_PropertyUpperBound_Description", resourceCulture);
        }
        
        /// <summary>
        /// Name half of the PropertyUpperBound pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTargetPropertyUpperBoundName() {
            // Returned unchanged.
            return Manager.GetString("TableTarget_PropertyUpperBound_Name", resourceCulture);
        }
        
        /// <summary>
        /// PropertyWithinBounds pair, the description half.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTargetPropertyWithinBoundsDescription() {
            // Completes the below, within and above set of bound keys.
            return Manager.GetString("TableTarget_PropertyWithinBounds_Description", resourceCulture);
        }
        
        /// <summary>
        /// Name half of the PropertyWithinBounds pair, the last Property* accessor.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTargetPropertyWithinBoundsName() {
            // Looked up fresh each time.
            return Manager.GetString("TableTarget_PropertyWithinBounds_Name", resourceCulture);
        }
        
        /// <summary>
        /// Counterpart of TableTarget_PlanCategory_Format; both end in _Format.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTargetRiskCategoryFormat() {
            // The stored text is returned without any formatting arguments applied.
            return Manager.GetString("TableTarget_RiskCategory_Format", resourceCulture);
        }
        
        /// <summary>
        /// Status header; StatusChange has a description and a header in the same way as
        /// ProbabilityChange.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTargetStatusHeader() {
            // Read with the shared resourceCulture.
            return Manager.GetString("TableTarget_Status_Header", resourceCulture);
        }
        
        /// <summary>
        /// Description half of the StatusChange keys.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTargetStatusChangeDescription() {
            // Parallel to TableTarget_ProbabilityChange_Description.
            return Manager.GetString("TableTarget_StatusChange_Description", resourceCulture);
        }
        
        /// <summary>
        /// Header half of the StatusChange keys.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTargetStatusChangeHeader() {
            // Returned unchanged.
            return Manager.GetString("TableTarget_StatusChange_Header", resourceCulture);
        }
        
        /// <summary>
        /// Value header, the last TableTarget_ key.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableTargetValueHeader() {
            // The Header suffix marks it, along with Average, Probability and Status.
            return Manager.GetString("TableTarget_Value_Header", resourceCulture);
        }
        
        /// <summary>
        /// TableWorkSchedule_ keys use a trailing Desc inside the segment rather than a
        /// _Description part.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableWorkScheduleClassName() {
            // TableWorkSchedule_ClassName is separate from Table_ClassName because of its prefix.
            return Manager.GetString("TableWorkSchedule_ClassName", resourceCulture);
        }
        
        /// <summary>
        /// Label key of the CostMultiplier pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableWorkScheduleCostMultiplier() {
            // Two-part key, so one underscore is dropped.
            return Manager.GetString("TableWorkSchedule_CostMultiplier", resourceCulture);
        }
        
        /// <summary>
        /// Desc half of the CostMultiplier pair, with Desc appended to the same segment.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableWorkScheduleCostMultiplierDesc() {
            // TableWorkSchedule_CostMultiplierDesc has two parts, not three.
            return Manager.GetString("TableWorkSchedule_CostMultiplierDesc", resourceCulture);
        }
        
        /// <summary>
        /// Label key of the EndDateTime pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableWorkScheduleEndDateTime() {
            // Read with the shared resourceCulture.
            return Manager.GetString("TableWorkSchedule_EndDateTime", resourceCulture);
        }
        
        /// <summary>
        /// Desc half of the EndDateTime pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableWorkScheduleEndDateTimeDesc() {
            // Returned unchanged.
            return Manager.GetString("TableWorkSchedule_EndDateTimeDesc", resourceCulture);
        }
        
        /// <summary>
        /// The segment has no trailing Desc, so by this group's naming this is the label form of
        /// ExceptionCostMultiplier.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string TableWorkScheduleExceptionCostMultiplier() {
            // Distinct from TableWorkSchedule_CostMultiplier; the Exception prefix inside the
            // segment makes a separate entry.
            return Manager.GetString("TableWorkSchedule_ExceptionCostMultiplier", resourceCulture);
        }
    }
}
