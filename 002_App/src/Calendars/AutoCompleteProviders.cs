/*
 * Provides the completion providers for the expression editor. Each provider adds the member names
 * that can follow a value of some kind. For a typed name, it returns the provider for the next
 * segment, or null when nothing follows. ObjectPathAutoComplete walks a dotted path on an element.
 * Once a name resolves to a function, it picks the next provider from the function's hidden flag
 * or result type, which leads to the stock singletons, to ExpressionResultAutoComplete or to
 * providers held elsewhere. The stock providers chain into one another and end in
 * TypedObjectAutoComplete. ParameterAutoComplete steps through a state variable's dotted parameter
 * names one level at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ComponentExtensions;
using Expressions2;
using Localization;
using Storage;

namespace Calendars
{
    /// <summary>
    /// Lists the members of a stock replenishment order reference. It resolves the material,
    /// inventory and site-object members to providers over those definition types.
    /// </summary>
    internal sealed class StockReplenishmentOrderAutoComplete : IAutoCompleteProvider
    {
        private StockReplenishmentOrderAutoComplete() { } // enforce singleton

        /// <summary>
        /// Returns the one instance built by the static constructor, so every caller shares the
        /// same stateless provider.
        /// </summary>
        public static StockReplenishmentOrderAutoComplete Instance()
        {
            return instance;
        }

        private static void SetInstance(StockReplenishmentOrderAutoComplete value)
        {
            instance = value;
        }

        static StockReplenishmentOrderAutoComplete()
        {
            instance = new StockReplenishmentOrderAutoComplete();
        }

        private static StockReplenishmentOrderAutoComplete instance;

        public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices,
                                           AutoCompleteOptions options, ObjectDefinition owner)
        {
            // Nothing is added when the caller asks for tables. Exactly five choices are marked,
            // and they are exactly the names GetAutoCompleteObject resolves; Quantity and LotID
            // are preferred but lead nowhere.
            if (!options.HasFlag(AutoCompleteOptions.IncludeTables))
            {
                var material = new AutoCompleteChoice("Material", Dorvetec.AutoCompleteChoiceType.Function, 2,
                    ResourceStrings.InventoryStockReplenishmentOrderMaterialDescription(), null);
                material.SetMarked(true);
                material.SetPreferred(true);
                choices.Add(material);

                var sourceInventory = new AutoCompleteChoice("SourceInventory", Dorvetec.AutoCompleteChoiceType.Function, 2,
                    ResourceStrings.InventoryStockReplenishmentOrderSourceInventoryDescription(), null);
                sourceInventory.SetMarked(true);
                sourceInventory.SetPreferred(true);
                choices.Add(sourceInventory);

                var sourceSiteObject = new AutoCompleteChoice("SourceSiteObject", Dorvetec.AutoCompleteChoiceType.Function, 2,
                    ResourceStrings.InventoryStockReplenishmentOrderSourceSiteObjectDescription(), null);
                sourceSiteObject.SetMarked(true);
                sourceSiteObject.SetPreferred(true);
                choices.Add(sourceSiteObject);

                var destinationInventory = new AutoCompleteChoice("DestinationInventory", Dorvetec.AutoCompleteChoiceType.Function, 2,
                    ResourceStrings.InventoryStockReplenishmentOrderDestinationInventoryDescription(), null);
                destinationInventory.SetMarked(true);
                destinationInventory.SetPreferred(true);
                choices.Add(destinationInventory);

                var destinationSiteObject = new AutoCompleteChoice("DestinationSiteObject", Dorvetec.AutoCompleteChoiceType.Function, 2,
                    ResourceStrings.InventoryStockReplenishmentOrderDestinationSiteObjectDescription(), null);
                destinationSiteObject.SetMarked(true);
                destinationSiteObject.SetPreferred(true);
                choices.Add(destinationSiteObject);

                var quantity = new AutoCompleteChoice("Quantity", Dorvetec.AutoCompleteChoiceType.Function, 2,
                    ResourceStrings.InventoryStockReplenishmentOrderQuantityDescription(), null);
                quantity.SetPreferred(true);
                choices.Add(quantity);

                var lotId = new AutoCompleteChoice("LotID", Dorvetec.AutoCompleteChoiceType.Function, 2,
                    ResourceStrings.InventoryStockReplenishmentOrderLotIDDescription(), null);
                lotId.SetPreferred(true);
                choices.Add(lotId);
            }
        }

        /// <summary>
        /// Source and destination members share a target type, so each pair maps to the same kind
        /// of provider. A new TypedObjectAutoComplete is created on every call, and any other name,
        /// Quantity and LotID included, yields null.
        /// </summary>
        public IAutoCompleteProvider GetAutoCompleteObject(string text,
            AutoCompleteOptions options, ObjectDefinition owner)
        {
            if (StringExtensions.IsSameIgnoreCaseAlt(text, "Material"))
            {
                return new TypedObjectAutoComplete(typeof(App.Inventory.MaterialDefinition));
            }

            if (StringExtensions.IsSameIgnoreCaseAlt(text, "SourceInventory") ||
                StringExtensions.IsSameIgnoreCaseAlt(text, "DestinationInventory"))
            {
                return new TypedObjectAutoComplete(typeof(App.Inventory.InventoryDefinition));
            }

            if (StringExtensions.IsSameIgnoreCaseAlt(text, "SourceSiteObject") ||
                StringExtensions.IsSameIgnoreCaseAlt(text, "DestinationSiteObject"))
            {
                return new TypedObjectAutoComplete(typeof(Textures.FixedObjectDefinition));
            }

            return null;
        }
    }

    /// <summary>
    /// Root-level provider whose only member, Requirement, leads to the shared
    /// StockRequirementAutoComplete instance.
    /// </summary>
    internal sealed class RequirementAutoComplete : IAutoCompleteProvider
    {
        // Make this a singleton
        private RequirementAutoComplete() { } // enforce singleton

        public static RequirementAutoComplete Instance()
        {
            return instance;
        }

        private static void SetInstance(RequirementAutoComplete value)
        {
            instance = value;
        }

        static RequirementAutoComplete()
        {
            instance = new RequirementAutoComplete();
        }

        private static RequirementAutoComplete instance;

        /// <summary>
        /// Returns the fixed keyword "Stock"; Caption pairs it with a localized description.
        /// </summary>
        public string Name()
        {
            return "Stock";
        }

        public string Caption()
        {
            return ResourceStrings.StockDescription();
        }

        public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices,
                                           AutoCompleteOptions options, ObjectDefinition owner)
        {
            // Adds the single Requirement choice, marked because GetAutoCompleteObject resolves
            // that name, and nothing when tables are requested.
            if (!options.HasFlag(AutoCompleteOptions.IncludeTables))
            {
                var requirement = new AutoCompleteChoice("Requirement", Dorvetec.AutoCompleteChoiceType.Function, 2,
                    ResourceStrings.StockGroupRequirementDescription(), null);
                requirement.SetPreferred(true);
                requirement.SetMarked(true);
                choices.Add(requirement);
            }
        }

        public IAutoCompleteProvider GetAutoCompleteObject(string text,
            AutoCompleteOptions options, ObjectDefinition owner)
        {
            if (StringExtensions.IsSameIgnoreCaseAlt(text, "Requirement"))
            {
                return StockRequirementAutoComplete.Instance();
            }

            return null;
        }
    }

    /// <summary>
    /// Members of a stock requirement. The one instance is reached from the Requirement member of
    /// RequirementAutoComplete, from the StockRequirement member of a reservation, and from
    /// ObjectPathAutoComplete for StockRequirementReference results.
    /// </summary>
    internal sealed class StockRequirementAutoComplete : IAutoCompleteProvider
    {
        // Make this a singleton
        private StockRequirementAutoComplete() { } // enforce singleton

        public static StockRequirementAutoComplete Instance()
        {
            return instance;
        }

        private static void SetInstance(StockRequirementAutoComplete value)
        {
            instance = value;
        }

        static StockRequirementAutoComplete()
        {
            instance = new StockRequirementAutoComplete();
        }

        private static StockRequirementAutoComplete instance;

        public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices,
                                           AutoCompleteOptions options, ObjectDefinition owner)
        {
            if (!options.HasFlag(AutoCompleteOptions.IncludeTables))
            {
                var idNumber = new AutoCompleteChoice("IDNumber", Dorvetec.AutoCompleteChoiceType.Function, 2,
                    ResourceStrings.StockRequirementIDNumberDescription(), null);
                idNumber.SetPreferred(true);
                choices.Add(idNumber);

                var material = new AutoCompleteChoice("Material", Dorvetec.AutoCompleteChoiceType.Function, 2,
                    ResourceStrings.StockRequirementMaterialDescription(), null);
                material.SetPreferred(true);
                material.SetMarked(true);
                choices.Add(material);

                var quantity = new AutoCompleteChoice("Quantity", Dorvetec.AutoCompleteChoiceType.Function, 2,
                    ResourceStrings.StockRequirementQuantityDescription(), null);
                quantity.SetPreferred(true);
                choices.Add(quantity);

                var unreservedQuantity = new AutoCompleteChoice("UnreservedQuantity", Dorvetec.AutoCompleteChoiceType.Function, 2,
                    ResourceStrings.StockRequirementUnreservedQuantityDescription(), null);
                unreservedQuantity.SetPreferred(true);
                choices.Add(unreservedQuantity);

                // Unlike the other choices, this text includes the argument placeholders.
                // GetAutoCompleteObject compares whole names and has no case for HitCount, so this
                // choice resolves to nothing.
                var hitCount = new AutoCompleteChoice("HitCount( type, areaOrBin )", Dorvetec.AutoCompleteChoiceType.Function, 2,
                    ResourceStrings.StockRequirementHitCountDescription(), null);
                hitCount.SetPreferred(true);
                choices.Add(hitCount);

                var entity = new AutoCompleteChoice("Entity", Dorvetec.AutoCompleteChoiceType.Function, 2,
                    ResourceStrings.StockRequirementEntityDescription(), null);
                entity.SetPreferred(true);
                entity.SetMarked(true);
                choices.Add(entity);
            }
        }

        /// <summary>
        /// Only the two marked members resolve: Material gives material definitions and Entity
        /// gives entity definitions. IDNumber, Quantity, UnreservedQuantity and HitCount yield
        /// null.
        /// </summary>
        public IAutoCompleteProvider GetAutoCompleteObject(string text,
            AutoCompleteOptions options, ObjectDefinition owner)
        {
            if (StringExtensions.IsSameIgnoreCaseAlt(text, "Material"))
            {
                return new TypedObjectAutoComplete(typeof(App.Inventory.MaterialDefinition));
            }

            if (StringExtensions.IsSameIgnoreCaseAlt(text, "Entity"))
            {
                return new TypedObjectAutoComplete(typeof(Nodes.EntityDefinition));
            }

            return null;
        }
    }

    /// <summary>
    /// Members of a storage stock reservation. StockRequirement reuses the shared requirement
    /// instance, so a reservation's requirement completes the same way as one reached from the
    /// Stock root.
    /// </summary>
    internal sealed class StorageStockReservationAutoComplete : IAutoCompleteProvider
    {
        // Make this a singleton
        private StorageStockReservationAutoComplete() { } // enforce singleton

        public static StorageStockReservationAutoComplete Instance()
        {
            return instance;
        }

        private static void SetInstance(StorageStockReservationAutoComplete value)
        {
            instance = value;
        }

        static StorageStockReservationAutoComplete()
        {
            instance = new StorageStockReservationAutoComplete();
        }

        private static StorageStockReservationAutoComplete instance;

        public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices,
                                           AutoCompleteOptions options, ObjectDefinition owner)
        {
            if (!options.HasFlag(AutoCompleteOptions.IncludeTables))
            {
                var idNumber = new AutoCompleteChoice("IDNumber", Dorvetec.AutoCompleteChoiceType.Function, 2,
                    ResourceStrings.StockReservationIDNumberDescription(), null);
                idNumber.SetPreferred(true);
                choices.Add(idNumber);

                var type = new AutoCompleteChoice("Type", Dorvetec.AutoCompleteChoiceType.Function, 2,
                    ResourceStrings.StockReservationTypeDescription(), null);
                type.SetPreferred(true);
                choices.Add(type);

                var quantity = new AutoCompleteChoice("Quantity", Dorvetec.AutoCompleteChoiceType.Function, 2,
                    ResourceStrings.StockReservationQuantityDescription(), null);
                quantity.SetPreferred(true);
                choices.Add(quantity);

                var stockRequirement = new AutoCompleteChoice("StockRequirement", Dorvetec.AutoCompleteChoiceType.Function, 2,
                    ResourceStrings.StockReservationStockRequirementDescription(), null);
                stockRequirement.SetPreferred(true);
                stockRequirement.SetMarked(true);
                choices.Add(stockRequirement);

                var stockQuant = new AutoCompleteChoice("StockQuant", Dorvetec.AutoCompleteChoiceType.Function, 2,
                    ResourceStrings.StockReservationStockQuantDescription(), null);
                stockQuant.SetPreferred(true);
                stockQuant.SetMarked(true);
                choices.Add(stockQuant);
            }
        }

        public IAutoCompleteProvider GetAutoCompleteObject(string text,
            AutoCompleteOptions options, ObjectDefinition owner)
        {
            // StockRequirement returns the shared singleton, while StockQuant gets a fresh typed
            // provider over stock quant definitions. IDNumber, Type and Quantity are unmarked and
            // fall through to null.
            if (StringExtensions.IsSameIgnoreCaseAlt(text, "StockRequirement"))
            {
                return StockRequirementAutoComplete.Instance();
            }
            else if (StringExtensions.IsSameIgnoreCaseAlt(text, "StockQuant"))
            {
                return new TypedObjectAutoComplete(typeof(Allocation.StockQuantDefinition));
            }

            return null;
        }
    }

    /// <summary>
    /// Provider keyed by the matrix keyword. It offers only the name function and ends navigation,
    /// because GetAutoCompleteObject always returns null.
    /// </summary>
    internal sealed class NamedRootAutoComplete : IAutoCompleteProvider
    {
        // Make this a singleton
        private NamedRootAutoComplete() { } // enforce singleton

        public static NamedRootAutoComplete Instance()
        {
            return instance;
        }

        static NamedRootAutoComplete()
        {
            instance = new NamedRootAutoComplete();
        }

        /// <summary>
        /// Readonly and with no SetInstance, so the instance made in the static constructor can
        /// never be replaced.
        /// </summary>
        private static readonly NamedRootAutoComplete instance;

        public string Name()
        {
            return ReferenceNames.MatrixKeyword;
        }

        public string Caption()
        {
            return ResourceStrings.DescriptionForChangeoverMatrixPropertyMatrixKeyword();
        }

        public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices,
                                           AutoCompleteOptions options, ObjectDefinition owner)
        {
            if (!options.HasFlag(AutoCompleteOptions.IncludeTables))
            {
                var nameChoice = new AutoCompleteChoice(ReferenceNames.NameKeyword, Dorvetec.AutoCompleteChoiceType.Function, 2,
                    ResourceStrings.DescriptionForChangeoverMatrixFunctionName(), null);
                nameChoice.SetPreferred(true);
                choices.Add(nameChoice);
            }
        }

        public IAutoCompleteProvider GetAutoCompleteObject(string text,
            AutoCompleteOptions options, ObjectDefinition owner)
        {
            return null;
        }
    }

    /// <summary>
    /// Wraps a FunctionInfo and completes the members of its result data type through
    /// CompletionHelper.
    /// </summary>
    internal sealed class ExpressionResultAutoComplete : IAutoCompleteProvider
    {
        private readonly App.Collections.FunctionInfo functionInfo;

        public ExpressionResultAutoComplete(App.Collections.FunctionInfo functionInfo)
        {
            this.functionInfo = functionInfo;
        }

        public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices,
                                           AutoCompleteOptions options, ObjectDefinition owner)
        {
            // A deprecated function widens the options with IncludeObjects. Options is a by-value
            // parameter, so the caller's flags are not changed.
            if (functionInfo.isDeprecated)
            {
                options |= AutoCompleteOptions.IncludeObjects;
            }

            // Because && binds tighter than ||, the final flag is (data type is ObjectDefinition
            // and not deprecated) or (data type is TokenDefinition). A missing typeInfo makes the
            // data type null, so both tests fail and the flag is false. For example, a deprecated
            // function returning an ObjectDefinition passes false, while one returning a
            // TokenDefinition passes true either way.
            CompletionHelper.AddChoices(functionInfo.typeInfo?.GetDataType(), choices, options, owner,
                functionInfo.typeInfo?.GetDataType() is ObjectDefinition && !functionInfo.isDeprecated ||
                functionInfo.typeInfo?.GetDataType() is Definitions.TokenDefinition);
        }

        public IAutoCompleteProvider GetAutoCompleteObject(string text,
            AutoCompleteOptions options, ObjectDefinition owner)
        {
            if (functionInfo.isDeprecated)
            {
                options |= AutoCompleteOptions.IncludeObjects;
            }

            // Repeats the same option widening and flag as GetAutoCompleteChoices, so the lookup
            // of a typed name agrees with the list that was offered.
            return CompletionHelper.FindObject(functionInfo.typeInfo?.GetDataType(), text, options, owner,
                functionInfo.typeInfo?.GetDataType() is ObjectDefinition && !functionInfo.isDeprecated ||
                functionInfo.typeInfo?.GetDataType() is Definitions.TokenDefinition);
        }
    }

    /// <summary>
    /// Completes a dotted path on an element. Path holds the segments resolved so far, and each
    /// resolved segment creates a new instance with a longer path.
    /// </summary>
    internal sealed class ObjectPathAutoComplete : IAutoCompleteProvider
    {
        private Hosting.ElementDefinition element;
        private string path;
        /// <summary>
        /// Flags ORed into every request. When a segment resolves, the combined flags become the
        /// next instance's extraOptions, so they add up along the path.
        /// </summary>
        private AutoCompleteOptions extraOptions;

        public ObjectPathAutoComplete(Hosting.ElementDefinition element, string path, AutoCompleteOptions extraOptions)
        {
            this.element = element;
            this.path = path;
            this.extraOptions = extraOptions;
        }

        public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices,
                                           AutoCompleteOptions options, ObjectDefinition owner)
        {
            element.AddAutoCompleteChoices(choices, path, options | extraOptions);
        }

        public IAutoCompleteProvider GetAutoCompleteObject(string text,
            AutoCompleteOptions options, ObjectDefinition owner)
        {
            // Names from GetUniqueFunctionNames count as intermediate segments, and a match yields
            // a provider one level deeper. For example, path "Model" with text "Stock" gives path
            // "Model.Stock". This check runs first, so such a name never reaches the result-type
            // dispatch below.
            foreach (var name in App.Collections.FunctionLookup.GetUniqueFunctionNames(element, path, true, true,
                true, true, true, true))
            {
                if (StringExtensions.IsSameIgnoreCaseAlt(text, name))
                {
                    return new ObjectPathAutoComplete(element, path + "." + name, options | extraOptions);
                }
            }

            // Drops any call arguments before matching, so "HitCount(1, 2)" is looked up as
            // "HitCount". Text without a parenthesis is used whole.
            string property_name = (text.Contains("(")) ?
                text.Substring(0, text.IndexOf("(")) : text;

            // The first matching name decides the result. A match whose result type is not listed
            // below returns null at once, without trying later names.
            foreach (var name in App.Collections.FunctionLookup.GetFunctionNames(element, path,
                true, true, true, true, true, true))
            {
                if (StringExtensions.IsSameIgnoreCaseAlt(property_name, name))
                {
                    // Looked up by the argument-free name joined to the current path, for example
                    // "Model.HitCount".
                    var function = App.Collections.FunctionLookup.GetFunction(element, $"{path}.{property_name}");
                    // The hidden flag is checked before the result type, so a hidden function gets
                    // an ExpressionResultAutoComplete whatever its result type.
                    if (function.isHidden)
                    {
                        return new ExpressionResultAutoComplete(function);
                    }
                    else if (function.resultType ==
                        Dorvetec.ExpressionResultType.Location)
                    {
                        return Support.LocationCompletionProvider.GetInstance();
                    }
                    else if (function.resultType ==
                        Dorvetec.ExpressionResultType.ScheduleReference)
                    {
                        return DateTimeCompletion.Instance;
                    }
                    else if (function.resultType ==
                        Dorvetec.ExpressionResultType.TaskReference)
                    {
                        return TokenCompletion.Instance;
                    }
                    else if (function.resultType ==
                        Dorvetec.ExpressionResultType.StockReplenishmentOrderReference)
                    {
                        return StockReplenishmentOrderAutoComplete.Instance();
                    }
                    else if (function.resultType ==
                        Dorvetec.ExpressionResultType.StockRequirementReference)
                    {
                        return StockRequirementAutoComplete.Instance();
                    }
                    else if (function.resultType ==
                        Dorvetec.ExpressionResultType.StorageStockReservationReference)
                    {
                        return StorageStockReservationAutoComplete.Instance();
                    }

                    return null;
                }
            }

            return null;
        }
    }

    internal sealed class ParameterAutoComplete : IAutoCompleteProvider
    {
        private Bindings.StateVariableDefinition stateVariable;
        /// <summary>
        /// Dotted parameter path whose direct children this instance lists; null means the top
        /// level.
        /// </summary>
        private string prefix;

        public ParameterAutoComplete(Bindings.StateVariableDefinition stateVariable) : this(stateVariable, null)
        {
        }

        public ParameterAutoComplete(Bindings.StateVariableDefinition stateVariable, string prefix)
        {
            this.stateVariable = stateVariable;
            this.prefix = prefix;
        }

        public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices,
                                           AutoCompleteOptions options, ObjectDefinition owner)
        {
            // Each direct child under the prefix becomes one choice; nothing is added when tables
            // are requested.
            if (!options.HasFlag(AutoCompleteOptions.IncludeTables))
            {
                var temp = GetEntries()
                    .Select(this.ToChoice);
                choices.AddRange(temp);
            }
        }

        public IAutoCompleteProvider GetAutoCompleteObject(string text,
            AutoCompleteOptions options, ObjectDefinition owner)
        {
            // Matches the typed text against short names, ignoring case. With no match,
            // FirstOrDefault returns a default ParameterEntry whose fullName is null, which gives
            // null instead of a child provider.
            var result = GetEntries()
                .FirstOrDefault(q => StringExtensions.IsSameIgnoreCase(q.shortName, text));

            return (result.fullName != null) ?
                new ParameterAutoComplete(stateVariable, result.fullName) : null;
        }

        /// <summary>
        /// Yields the direct children of prefix. Take parameters "Order", "Order.Qty" and
        /// "Order.Item.Id" with prefix "Order". "Order" is dropped as the prefix itself,
        /// "Order.Qty" becomes "Qty" and is kept, and "Order.Item.Id" becomes "Item.Id" and is
        /// dropped for its remaining dot. A level appears only if a parameter with exactly that
        /// name exists, so "Item" is not offered here. With a null prefix, only "Order" survives.
        /// </summary>
        private IEnumerable<ParameterEntry> GetEntries()
        {
            return stateVariable.Parameters
                .Select((parameter, index) =>
                    new ParameterEntry
                    {
                        fullName = parameter.name,
                        shortName = parameter.name,
                        typeName = parameter.value
                    })
                .Where(this.IsUnderPrefix)
                .Select(this.StripPrefix)
                .Where(q => !q.shortName.Contains('.'));
        }

        /// <summary>
        /// Passes the parameter's value where other providers pass a description. The choice is
        /// marked when a provider rooted at this entry's full name would list at least one child,
        /// which scans all parameters again for every entry.
        /// </summary>
        private AutoCompleteChoice ToChoice(ParameterEntry entry)
        {
            var result = new AutoCompleteChoice(entry.shortName,
                Dorvetec.AutoCompleteChoiceType.StateParameter, 43, entry.typeName, null);
            result.SetPreferred(true);
            result.SetMarked(new ParameterAutoComplete(stateVariable, entry.fullName).GetEntries().Any());

            return result;
        }

        /// <summary>
        /// Keeps an entry only if it lies strictly below prefix. The full name must differ from
        /// prefix and start with prefix plus a dot, ignoring case, so prefix "Order" keeps
        /// "order.Qty" but not "OrderLine".
        /// </summary>
        private bool IsUnderPrefix(ParameterEntry entry)
        {
            return prefix == null ||
                   (entry.fullName != prefix &&
                    entry.fullName.StartsWith(prefix + ".", StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Removes the prefix and its dot from the short name, and the length arithmetic depends on
        /// IsUnderPrefix having filtered first. For example, prefix "Order" removes 6 characters
        /// from "Order.Qty", leaving "Qty".
        /// </summary>
        private ParameterEntry StripPrefix(ParameterEntry entry)
        {
            return new ParameterEntry
            {
                fullName = entry.fullName,
                shortName = (prefix != null) ? entry.shortName.Remove(0, prefix.Length + 1) : entry.shortName,
                typeName = entry.typeName
            };
        }

        /// <summary>
        /// fullName is the whole dotted name, used to root child providers. shortName is the part
        /// after the prefix, shown in choices and matched against typed text. typeName is the
        /// parameter's value.
        /// </summary>
        private struct ParameterEntry
        {
            public string fullName;
            public string shortName;
            public string typeName;
        }
    }

    /// <summary>
    /// Lists every object of one definition type and ends navigation, since GetAutoCompleteObject
    /// always returns null.
    /// </summary>
    internal sealed class TypedObjectAutoComplete : IAutoCompleteProvider
    {
        private System.Type definitionType;

        public TypedObjectAutoComplete(System.Type definitionType)
        {
            this.definitionType = definitionType;
        }

        public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices,
                                           AutoCompleteOptions options, ObjectDefinition owner)
        {
            // Looks for an existing definition whose runtime type equals definitionType exactly,
            // so a subclass instance does not match. Owner supplies the context and must not be
            // null.
            var object_set = Hosting.ElementDefinition.GetAllDefinitions(owner.Context)
                .Find(this.IsRequestedType);

            // When no such definition is found, the listed types fall back on their own accessors,
            // several of which create the definition. Any other type leaves object_set null, and
            // no choices are added.
            if (object_set == null)
            {
                if (definitionType == typeof(ObjectDefinition))
                {
                    object_set = ObjectDefinition.GetDefinition(owner.Context);
                }
                else if (definitionType == typeof(Textures.FixedObjectDefinition))
                {
                    object_set = Textures.FixedObjectDefinition.GetOrCreate(owner.Context);
                }
                else if (definitionType == typeof(Nodes.LinkElement))
                {
                    object_set = Nodes.LinkElement.GetOrCreate(owner.Context);
                }
                else if (definitionType == typeof(Nodes.NodeObject))
                {
                    object_set = Nodes.NodeObject.GetOrCreate(owner.Context);
                }
                else if (definitionType == typeof(Textures.NestedCollection))
                {
                    object_set = Textures.NestedCollection.GetOrAddDefinition(owner.Context);
                }
                else if (definitionType == typeof(Nodes.EntityDefinition))
                {
                    object_set = Nodes.EntityDefinition.GetOrAddDefinition(owner.Context);
                }
                else if (definitionType == typeof(Nodes.TransporterDefinition))
                {
                    object_set = Nodes.TransporterDefinition.GetOrAddDefinition(owner.Context);
                }
                else if (definitionType == typeof(Definitions.TokenDefinition))
                {
                    object_set = Definitions.TokenDefinition.GetDefinition(owner.Context);
                }
            }

            if (object_set != null)
            {
                CompletionHelper.AddChoices(object_set, choices, options, owner, true);
            }
        }

        public IAutoCompleteProvider GetAutoCompleteObject(string text,
            AutoCompleteOptions options, ObjectDefinition owner)
        {
            return null;
        }

        private bool IsRequestedType(Hosting.ElementDefinition definition)
        {
            return definition.GetType() == definitionType;
        }
    }
}
