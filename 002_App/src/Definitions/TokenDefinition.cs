/*
 * Defines the token element type, in two forms: a shared default definition that is cached in a
 * service container slot, and named tokens that belong to an object definition. Every definition
 * starts with a ReturnValue state and keeps a registry of its state names, which it builds on
 * first use. It passes state additions, removals, renames and dimension changes on to its owner
 * when there is one. The static functions marked with ElementFunction attributes cast their
 * element to TokenRunSpace2 and return run-time data to expressions, such as time values, seized
 * resources and the pending transfer. The class also provides property-grid rows, list and search
 * metadata, and XML reading and writing.
 */
using Expressions2;
using Schedules;
using Localization;
using Routing;
using Constraints;
using PropertyGrid2;
using PropertyGrid;
using ComponentExtensions;
using App.Experiments;
using Calendars;
using Bindings;
using Hosting;
using Properties2;
using Dorvetec;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Xml;
using Storage;
using Xml;
using ExecutionContext = Calendars.ExecutionContext;

namespace Definitions
{
    /// <summary>
    /// Implements several item interfaces, so one object can serve as list entry, property-grid
    /// source, search item and change-notifying binding source.
    /// </summary>
    internal class TokenDefinition : Hosting.ElementDefinition, IItemDescriptor, IHasListData, IOwnedByBag, INotifyPropertyChanged, ISearchableItem
    {
        public static readonly string DefaultTokenTypeName = "Token";
        /// <summary>
        /// Fixed id for the default definition built from a container. Tokens made through Create
        /// get a new random Guid instead.
        /// </summary>
        public static readonly Guid DefaultTokenId = new Guid("08106CA5-0813-4514-AD74-104AAA9F3088");
        private readonly Guid tokenId;
        /// <summary>
        /// Null for the container default. Set for tokens made through Create. The notification
        /// overrides below check it before they forward anything.
        /// </summary>
        private readonly Storage.ObjectDefinition owner;
        /// <summary>
        /// Stays null until GetIdentifierRegistry first runs.
        /// </summary>
        private IdentifierRegistry identifiers;
        public const string TokenTypeName = "Token";
        /// <summary>
        /// Factory handed to the container slot. It passes construction on to the base
        /// GetDefinition helper.
        /// </summary>
        private static readonly Func<ServiceContainer, TokenDefinition> DefinitionFactory = new Func<ServiceContainer, TokenDefinition>(context => ElementDefinition.GetDefinition<TokenDefinition>(context));
        private static readonly PropertyChangedEventArgs NameChangedArgs = new PropertyChangedEventArgs("Name");

        public event PropertyChangedEventHandler PropertyChanged;

        public override Hosting.ElementDefinition DefaultDefinition
        {
            get
            {
                // Resolves through the container slot, so definitions that share a Context report
                // the same default.
                return GetDefinition(Context);
            }
        }

        public static TokenDefinition GetDefinition(ServiceContainer context)
        {
            // Looks up Slot7 of the container and uses DefinitionFactory to fill it.
            return context.GetOrCreateSlot<TokenDefinition>(ServiceContainer.ServiceSlot.Slot7, DefinitionFactory);
        }

        /// <summary>
        /// Container default: fixed name and id, and no owner.
        /// </summary>
        private TokenDefinition(ServiceContainer context) : this(DefaultTokenTypeName, DefaultTokenId, null, context)
        {
        }

        /// <summary>
        /// The base receives the owner's Context when an owner is given. The explicit context is
        /// used only when ownerDefinition is null, and Create passes none, so Create relies on its
        /// owner for a context.
        /// </summary>
        private TokenDefinition(string name, Guid id, Storage.ObjectDefinition ownerDefinition, ServiceContainer context = null) : base(name, ownerDefinition?.Context ?? context)
        {
            tokenId = id;
            // The owner is assigned before the state append below. If appending raises
            // NotifyStateAdded, that override can already forward to the owner.
            owner = ownerDefinition;
            // Every definition, default or named, carries a ReturnValue state that starts at 0.0.
            StateVariableDefinition item = new StateVariableDefinition("ReturnValue", false, false);
            item.CurrentValue = 0.0;
            item.Description = ResourceStrings.TokenReturnValueStateDescription();
            GetStates().AppendState(item);
        }

        public static TokenDefinition Create(string name, Storage.ObjectDefinition ownerDefinition)
        {
            // Each call draws a fresh Guid, so two tokens with the same name still have different
            // ids.
            return new TokenDefinition(name, Guid.NewGuid(), ownerDefinition);
        }

        public Guid GetTokenId()
        {
            return tokenId;
        }

        public Storage.ObjectDefinition GetOwner()
        {
            return owner;
        }

        public override ObjectInstance CreateInstance(string name)
        {
            // Every instance is a TokenInstance with private scope.
            return new TokenInstance(this, name, ElementScope.Private);
        }

        public override bool IsJustAFactory
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// No element type or run-space type is reported here. Run spaces come from
        /// TokenInstance.CreateElementRunSpace instead.
        /// </summary>
        public override Type ElementType
        {
            get
            {
                return null;
            }
        }

        public override Type RunSpaceType
        {
            get
            {
                return null;
            }
        }

        [ElementFunction("TimeCreated", UnitType = Dorvetec.DorvetecEnums.UnitType.Time)]
        public static double GetTimeCreated(LogExpressions.ElementRunSpace element, ExecutionContext context)
        {
            // Reads the time stored on the run space. TimeInProcess below measures elapsed time
            // from this same value.
            return ((TokenRunSpace2)element).GetCurrentTime();
        }

        [ElementFunction("TimeInProcess", UnitType = Dorvetec.DorvetecEnums.UnitType.Time)]
        public static double GetTimeInProcess(LogExpressions.ElementRunSpace element, ExecutionContext context)
        {
            TokenRunSpace2 token = (TokenRunSpace2)element;
            // Elapsed time is the model clock minus the stored time. For example, a token stamped
            // at 2.5 and evaluated at 4.0 reports 1.5.
            return element.GetModelContext().CurrentHours() - token.GetCurrentTime();
        }

        [ElementFunction("AssociatedObject", ElementReferenceReturnType = typeof(Storage.ObjectDefinition))]
        public static ExpressionValue GetAssociatedObject(LogExpressions.ElementRunSpace element, ExecutionContext context)
        {
            // ParentOverride is returned as it stands. When no associated object is set this is
            // null, which is what HasAssociatedObject below tests.
            return ((TokenRunSpace2)element).ParentOverride;
        }

        [ElementFunction("ContextObject", ElementReferenceReturnType = typeof(Storage.ObjectDefinition))]
        public static ExpressionValue GetContextObject(LogExpressions.ElementRunSpace element, ExecutionContext context)
        {
            return ((TokenRunSpace2)element).DataSourceParent;
        }

        /// <summary>
        /// The bare SeizedResources name evaluates to the item count, the same result as
        /// NumberItems.
        /// </summary>
        [FunctionNamespace("SeizedResources", 7)]
        [ElementFunction("SeizedResources")]
        public static double GetSeizedResources(LogExpressions.ElementRunSpace element, ExecutionContext context)
        {
            return GetSeizedResourceCount(element, context);
        }

        [ElementFunction("SeizedResources.NumberItems")]
        public static double GetSeizedResourceCount(LogExpressions.ElementRunSpace element, ExecutionContext context)
        {
            var items = ((TokenRunSpace2)element).GetSeizures();
            // A null seizure list counts as 0 instead of failing.
            return items != null ? items.Count : 0;
        }

        [ElementFunction("SeizedResources.FirstItem", ElementReferenceReturnType = typeof(Storage.ObjectDefinition))]
        public static ExpressionValue GetFirstSeizedResource(LogExpressions.ElementRunSpace element, ExecutionContext context)
        {
            var items = ((TokenRunSpace2)element).GetSeizures();
            // A null or empty list gives null instead of an index error. LastItem below follows
            // the same rule.
            return items != null && items.Count > 0 ? items[0].GetOrigin() : null;
        }

        [ElementFunction("SeizedResources.LastItem", ElementReferenceReturnType = typeof(Storage.ObjectDefinition))]
        public static ExpressionValue GetLastSeizedResource(LogExpressions.ElementRunSpace element, ExecutionContext context)
        {
            var items = ((TokenRunSpace2)element).GetSeizures();
            return items != null && items.Count > 0 ? items[items.Count - 1].GetOrigin() : null;
        }

        [ElementFunction("SeizedResources.ItemAtIndex", new string[]
        {
            "index"
        }, ElementReferenceReturnType = typeof(Storage.ObjectDefinition))]
        public static ExpressionValue GetSeizedResourceAtIndex(LogExpressions.ElementRunSpace element, ExecutionContext context, ExpressionValue[] arguments)
        {
            TokenRunSpace2 token = (TokenRunSpace2)element;
            // The expression index is 1-based. The int cast truncates it toward zero, so 2.9
            // becomes 2.
            int index = (int)arguments[0].GetNumber();
            var resources = token.GetSeizures();
            // The valid range is 1 to Count. With 3 seizures, index 3 passes and reads
            // resources[2], while 0 or 4 takes the error branch.
            if (resources == null || resources.Count < index || index < 1)
            {
                // The run context decides between raising a report failure and quietly returning
                // ExpressionValue.ElementValue.
                if (((LogExpressions.ElementRunSpace)token).GetRunContext().ThrowErrorIfIndexOutOfRangeWhenEvaluatingAnItemAtIndexFunction())
                {
                    throw new ReportFailedException(string.Format(ResourceStrings.ErrorRuntimeReferenceIndexOutOfRangeException(), "SeizedResources.ItemAtIndex"));
                }
                return ExpressionValue.ElementValue;
            }
            else
            {
                return resources[index - 1].GetOrigin();
            }
        }

        [ElementFunction("SeizedResources.IndexOfItem", new string[]
        {
            "resource"
        })]
        public static double GetSeizedResourceIndex(LogExpressions.ElementRunSpace element, ExecutionContext context, ExpressionValue[] arguments)
        {
            TokenRunSpace2 token = (TokenRunSpace2)element;
            // An argument that is not an ObjectRunSpace becomes null here, which gives 0 below.
            ObjectRunSpace resource = arguments[0].GetElement() as ObjectRunSpace;
            double result;
            if (resource != null)
            {
                // FindOriginIndex gives a 0-based position, and adding 1 makes it 1-based.
                // Contains below treats a negative result as not found, so a -1 result comes out
                // as 0 here.
                result = (double)(SeizeRecordQueries.FindOriginIndex(resource, token.GetSeizures()) + 1);
            }
            else
            {
                result = 0.0;
            }
            return result;
        }

        [ElementFunction("SeizedResources.Contains", new string[]
        {
            "resource"
        })]
        public static double ContainsSeizedResource(LogExpressions.ElementRunSpace element, ExecutionContext context, ExpressionValue[] arguments)
        {
            TokenRunSpace2 token = (TokenRunSpace2)element;
            ObjectRunSpace resource = arguments[0].GetElement() as ObjectRunSpace;
            // Returns 1 when the resource's origin appears among the seizures. Returns 0
            // otherwise, including when the argument is not an object.
            return (resource != null && SeizeRecordQueries.FindOriginIndex(resource, token.GetSeizures()) >= 0) ? 1 : 0;
        }

        [ElementFunction("SeizedResources.CapacitySeizedOf", new string[]
        {
            "resource"
        })]
        public static double GetCapacitySeizedOf(LogExpressions.ElementRunSpace element, ExecutionContext context, ExpressionValue[] arguments)
        {
            TokenRunSpace2 token = (TokenRunSpace2)element;
            ObjectRunSpace resource = arguments[0].GetElement() as ObjectRunSpace;
            double result;
            if (resource == null)
            {
                result = 0.0;
            }
            else
            {
                // Sums over this token's own seizures through SeizeRecordQueries.SumSequences. A
                // null resource gives 0 without calling it.
                result = SeizeRecordQueries.SumSequences(resource, token.GetSeizures());
            }
            return result;
        }

        [ElementFunction("SeizedResources.AggregateEfficiency", new string[]
        {
            "type"
        })]
        public static double GetAggregateEfficiency(LogExpressions.ElementRunSpace element, ExecutionContext context, ExpressionValue[] arguments)
        {
            TokenRunSpace2 token = (TokenRunSpace2)element;
            // The numeric argument is cast straight to the enum, so the expression must pass the
            // enum's integer value.
            AggregateEfficiencyType efficiencyType = (AggregateEfficiencyType)(int)arguments[0].GetNumber();
            return SeizeRecordQueries.Aggregate(token.GetSeizures(), efficiencyType);
        }

        [ElementFunction("Task", ExpressionResultTypeHint = Dorvetec.ExpressionResultType.TaskReference)]
        public static ExpressionValue GetTask(LogExpressions.ElementRunSpace element, ExecutionContext context)
        {
            // Null when there is no pending transfer. The deprecated TaskInfo functions below test
            // this same value before they use it.
            return ((TokenRunSpace2)element).GetPendingTransfer();
        }

        [ElementFunction("MaterialOrderDetail", ExpressionResultTypeHint = Dorvetec.ExpressionResultType.StockReplenishmentOrderReference)]
        public static ExpressionValue GetMaterialOrderDetail(LogExpressions.ElementRunSpace element, ExecutionContext context)
        {
            return ((TokenRunSpace2)element).Allocation;
        }

        [DeprecatedElementFunction("TableRow")]
        public static double GetTableRow(LogExpressions.ElementRunSpace element, ExecutionContext context)
        {
            // Adds 1 to LastCount, which turns it into a 1-based row number.
            return ((TokenRunSpace2)element).tableRowReferences.LastCount() + 1;
        }

        [DeprecatedElementFunction("TableRowCount")]
        public static double GetTableRowCount(LogExpressions.ElementRunSpace element, ExecutionContext context)
        {
            return ((TokenRunSpace2)element).tableRowReferences.LastSize();
        }

        [DeprecatedElementFunction("HasAssociatedObject")]
        public static double HasAssociatedObject(LogExpressions.ElementRunSpace element, ExecutionContext context)
        {
            // 1 when an associated object is set, 0 when it is not.
            return ((TokenRunSpace2)element).ParentOverride == null ? 0 : 1;
        }

        [DeprecatedElementFunction("TaskInfo.Name")]
        public static ExpressionValue GetTaskName(LogExpressions.ElementRunSpace element, ExecutionContext context)
        {
            TokenRunSpace2 token = (TokenRunSpace2)element;
            // No pending transfer gives an empty name rather than null.
            return token.GetPendingTransfer() != null ? token.GetPendingTransfer().Name : string.Empty;
        }

        [DeprecatedElementFunction("TaskInfo.IDNumber")]
        public static double GetTaskIdNumber(LogExpressions.ElementRunSpace element, ExecutionContext context)
        {
            TokenRunSpace2 token = (TokenRunSpace2)element;
            // -1 marks the absence of a pending transfer.
            return (token.GetPendingTransfer() != null) ? token.GetPendingTransfer().InstanceId : -1;
        }

        [DeprecatedElementFunction("TaskInfo.AssociatedObject", ElementReferenceReturnType = typeof(Storage.ObjectDefinition))]
        public static ExpressionValue GetTaskAssociatedObject(LogExpressions.ElementRunSpace element, ExecutionContext context)
        {
            // Returns null when there is no pending transfer.
            return ((TokenRunSpace2)element).GetPendingTransfer()?.Owner.Owner();
        }

        [DeprecatedElementFunction("TaskInfo.TimeStarted", UnitType = Dorvetec.DorvetecEnums.UnitType.Time)]
        public static double GetTaskTimeStarted(LogExpressions.ElementRunSpace element, ExecutionContext context)
        {
            TokenRunSpace2 token = (TokenRunSpace2)element;
            if (token.GetPendingTransfer() == null)
            {
                // NaN, not 0, reports that there is no task, so a real start time of 0 can still
                // be told apart.
                return double.NaN;
            }
            return token.GetPendingTransfer().CachedEvaluation;
        }

        [DeprecatedElementFunction("TaskInfo.SeizedResources")]
        public static double GetTaskSeizedResources(LogExpressions.ElementRunSpace element, ExecutionContext context)
        {
            return GetTaskSeizedResourceCount(element, context);
        }

        [DeprecatedElementFunction("TaskInfo.SeizedResources.NumberItems")]
        public static double GetTaskSeizedResourceCount(LogExpressions.ElementRunSpace element, ExecutionContext context)
        {
            // The TaskInfo variants read GetAvailableTokens from the pending transfer instead of
            // the token's own seizures. A missing transfer counts as 0.
            var items = ((TokenRunSpace2)element).GetPendingTransfer()?.GetAvailableTokens();
            return items != null ? items.Count : 0;
        }

        [DeprecatedElementFunction("TaskInfo.SeizedResources.FirstItem", ElementReferenceReturnType = typeof(Storage.ObjectDefinition))]
        public static ExpressionValue GetTaskFirstSeizedResource(LogExpressions.ElementRunSpace element, ExecutionContext context)
        {
            var items = ((TokenRunSpace2)element).GetPendingTransfer()?.GetAvailableTokens();
            return items != null && items.Count > 0 ? items[0].GetOrigin() : null;
        }

        [DeprecatedElementFunction("TaskInfo.SeizedResources.LastItem", ElementReferenceReturnType = typeof(Storage.ObjectDefinition))]
        public static ExpressionValue GetTaskLastSeizedResource(LogExpressions.ElementRunSpace element, ExecutionContext context)
        {
            var items = ((TokenRunSpace2)element).GetPendingTransfer()?.GetAvailableTokens();
            return items != null && items.Count > 0 ? items[items.Count - 1].GetOrigin() : null;
        }

        [DeprecatedElementFunction("TaskInfo.SeizedResources.ItemAtIndex", new string[]
        {
            "index"
        }, ElementReferenceReturnType = typeof(Storage.ObjectDefinition))]
        public static ExpressionValue GetTaskSeizedResourceAtIndex(LogExpressions.ElementRunSpace element, ExecutionContext context, ExpressionValue[] arguments)
        {
            TokenRunSpace2 token = (TokenRunSpace2)element;
            int index = (int)arguments[0].GetNumber();
            var resources = token.GetPendingTransfer()?.GetAvailableTokens();
            // Uses the same 1-based bounds as SeizedResources.ItemAtIndex. A missing transfer is
            // handled as an out-of-range index.
            if (resources == null || resources.Count < index || index < 1)
            {
                if (((LogExpressions.ElementRunSpace)token).GetRunContext().ThrowErrorIfIndexOutOfRangeWhenEvaluatingAnItemAtIndexFunction())
                {
                    throw new ReportFailedException(string.Format(ResourceStrings.ErrorRuntimeReferenceIndexOutOfRangeException(), "TaskInfo.SeizedResources.ItemAtIndex"));
                }
                return ExpressionValue.ElementValue;
            }
            else
            {
                return resources[index - 1].GetOrigin();
            }
        }

        [DeprecatedElementFunction("TaskInfo.SeizedResources.IndexOfItem", new string[]
        {
            "resource"
        })]
        public static double GetTaskSeizedResourceIndex(LogExpressions.ElementRunSpace element, ExecutionContext context, ExpressionValue[] arguments)
        {
            TokenRunSpace2 token = (TokenRunSpace2)element;
            ObjectRunSpace resource = arguments[0].GetElement() as ObjectRunSpace;
            // Returns 0 both for a missing transfer and for an argument that is not an object;
            // otherwise the 0-based index plus 1.
            return token.GetPendingTransfer() != null && resource != null ? (double)(SeizeRecordQueries.FindOriginIndex(resource, token.GetPendingTransfer().GetAvailableTokens()) + 1) : 0;
        }

        [DeprecatedElementFunction("TaskInfo.SeizedResources.Contains", new string[]
        {
            "resource"
        })]
        public static double TaskSeizedResourceContains(LogExpressions.ElementRunSpace element, ExecutionContext context, ExpressionValue[] arguments)
        {
            TokenRunSpace2 token = (TokenRunSpace2)element;
            ObjectRunSpace resource = arguments[0].GetElement() as ObjectRunSpace;
            // Returns 1 only when a transfer exists, the argument is an object and its origin is
            // found.
            return (token.GetPendingTransfer() != null && resource != null && SeizeRecordQueries.FindOriginIndex(resource, token.GetPendingTransfer().GetAvailableTokens()) >= 0) ? 1 : 0;
        }

        [DeprecatedElementFunction("TaskInfo.SeizedResources.CapacitySeizedOf", new string[]
        {
            "resource"
        })]
        public static double GetTaskCapacitySeizedOf(LogExpressions.ElementRunSpace element, ExecutionContext context, ExpressionValue[] arguments)
        {
            TokenRunSpace2 token = (TokenRunSpace2)element;
            ObjectRunSpace resource = arguments[0].GetElement() as ObjectRunSpace;
            double result;
            // A missing transfer and a non-object argument both give 0.
            if (token.GetPendingTransfer() == null || resource == null)
            {
                result = 0.0;
            }
            else
            {
                result = SeizeRecordQueries.SumSequences(resource, token.GetPendingTransfer().GetAvailableTokens());
            }
            return result;
        }

        public override TreeItemList GetGridPropertyItemList(TreeItemList items, Bindings.ObjectDefinition parent)
        {
            // Both rows go into the General category, which is created if absent. The base class
            // then appends its own rows after them.
            TreeItem category = items.FindOrAdd(ResourceStrings.CategoryName_General);
            // The name row writes through SetNameValue, which trims the value, and uses
            // CanRenameTo as its validator.
            items.Add(new TreeItem(ResourceStrings.TokenNameProperty(), category, Name, null, PropertyGridFeel.none, ResourceStrings.TokenNamePropertyDescription(), new DelegatedProperty<string>(GetNameValue, new Action<string>(SetNameValue), new NameValidatorHandler<string>(CanRenameTo)))
            {
            });
            // Description is edited as multiline text. An empty string is its default, and it is
            // written through SetDescription.
            items.Add(new TreeItem(ResourceStrings.InstanceDescriptionPropertyName(), category, Description, string.Empty, PropertyGridFeel.multilineedit, ResourceStrings.InstanceDescriptionPropertyDescription(), new DelegatedProperty<string>(GetDescriptionValue, new Action<string>(SetDescriptionValue))));
            return base.GetGridPropertyItemList(items, parent);
        }

        protected override void OnDescriptionChanged()
        {
            base.OnDescriptionChanged();
            // After the base handling, raises PropertyChanged for Description so that bound views
            // refresh.
            this.NotifyPropertyChanged(new PropertyChangedEventArgs("Description"));
        }

        public object Item
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Puts every token into the same list group, "Tokens".
        /// </summary>
        public string Group
        {
            get
            {
                return "Tokens";
            }
        }

        public int GroupImportance
        {
            get
            {
                return 0;
            }
        }

        public string DisplayName
        {
            get
            {
                return Name;
            }
        }

        public string ObjectType
        {
            get
            {
                return "Token";
            }
        }

        public string Category
        {
            get
            {
                return null;
            }
        }

        public int IconIndex
        {
            get
            {
                return 6;
            }
        }

        public Image Icon
        {
            get
            {
                return null;
            }
        }

        public int StateIconIndex
        {
            get
            {
                return -1;
            }
        }

        public string Summary
        {
            get
            {
                return null;
            }
        }

        public void Rename(string newName)
        {
            Name = newName;
        }

        /// <summary>
        /// Checks run in order: name syntax first, then uniqueness within the owner. The owner
        /// check runs only when the name changes other than by case, so renaming token to Token
        /// skips it.
        /// </summary>
        public bool CanRenameTo(string newName, ref string error)
        {
            bool result;
            if (!NameValidator.IsValidName(newName, ref error))
            {
                result = false;
            }
            else if (!StringExtensions.IsSameIgnoreCaseAlt(Name, newName) && !GetOwner().IsValidIdentifier(newName, ref error))
            {
                result = false;
            }
            else
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Exposes the state collection itself as the bindable list data.
        /// </summary>
        public System.ComponentModel.IBindingList ListData
        {
            get
            {
                return GetStates().States;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public bool IsOwnedBy(Bindings.ObjectDefinition definition)
        {
            // Compares references, so only the exact owner object counts.
            return (object)GetOwner() == (object)definition;
        }

        public override string Name
        {
            get
            {
                return base.Name;
            }

            set
            {
                // The old name is captured before assignment, so the owner is told both the token
                // and its previous name.
                string name = Name;
                base.Name = value;
                if (GetOwner() != null)
                {
                    GetOwner().RaiseWtChange(this, name);
                }
                // Listeners are notified whether or not there is an owner.
                this.NotifyPropertyChanged(NameChangedArgs);
            }
        }

        /// <summary>
        /// Built from the states present at the first call. After that, the Notify overrides below
        /// keep it in step with additions, removals and renames.
        /// </summary>
        private IdentifierRegistry GetIdentifierRegistry()
        {
            if (identifiers == null)
            {
                identifiers = new IdentifierRegistry();
                foreach (StateVariableDefinition item in GetStates())
                {
                    identifiers.Add(item.Name, item);
                }
            }
            return identifiers;
        }

        private void AddIdentifier(string name, object item)
        {
            GetIdentifierRegistry().Add(name, item);
        }

        private void RemoveIdentifier(string name, object item)
        {
            GetIdentifierRegistry().Remove(name, item);
        }

        internal void RenameState(string oldName, string newName, object item)
        {
            // Moves the same item from oldName to newName in the registry.
            GetIdentifierRegistry().Move(oldName, newName, item);
        }

        public override void NotifyStateAdded(StateCollection states, StateVariableDefinition state, int index)
        {
            // On addition the base runs first, then the name is registered and the owner is told.
            // On removal below the order is reversed, and the base runs last.
            base.NotifyStateAdded(states, state, index);
            AddIdentifier(state.Name, state);
            if (GetOwner() != null)
            {
                GetOwner().OnTokenDefinitionStateChanged(this, states, state);
            }
        }

        public override void NotifyStateRemoved(StateCollection states, StateVariableDefinition state)
        {
            // The identifier is dropped and the owner updated before the base removal runs.
            RemoveIdentifier(state.Name, state);
            if (GetOwner() != null)
            {
                GetOwner().RemoveStateVariable(state);
            }
            base.NotifyStateRemoved(states, state);
        }

        public override void NotifyStateDefinitionRenamed(StateVariableDefinition state, string oldName)
        {
            // The registry switches to the new name before the owner and the base hear of the
            // rename.
            RenameState(oldName, state.Name, state);
            if (GetOwner() != null)
            {
                GetOwner().NotifyTokenStateRenamed(state, oldName);
            }
            base.NotifyStateDefinitionRenamed(state, oldName);
        }

        public override void NotifyStateDefinitionChangedDimensions(StateVariableDefinition state)
        {
            if (GetOwner() != null)
            {
                GetOwner().NotifyStateDefinitionChangedDimensions(state);
            }
            base.NotifyStateDefinitionChangedDimensions(state);
        }

        public override bool IsValidIdentifier(string name, ref string error)
        {
            // Uniqueness is judged only against this token's own state names, as held in the
            // registry.
            return GetIdentifierRegistry().IsValidIdentifier(name, ref error);
        }

        public override string GetUniqueName(string name, bool forceNumber)
        {
            return GetIdentifierRegistry().MakeUnique(name, forceNumber);
        }

        internal void ReplaceFirstState()
        {
            // Acts only when the first root property is an ExpressionProperty. It inserts a
            // report-statistics property at 0 and removes the old one, which has moved to index 1.
            if (GetRootPropertyGroup()[0].GetType() == typeof(ExpressionProperty))
            {
                GetRootPropertyGroup().Insert(0, (PropertyDefinition)CreateReportStatistics());
                GetRootPropertyGroup().RemoveAt(1);
                // Each existing instance's property group gets the same swap, using an instance of
                // the new property, so definition and instances stay lined up by position.
                foreach (TokenInstance item in GetInstances())
                {
                    item.propertyGroup.Insert(0, GetRootPropertyGroup()[0].CreateInstance(item.propertyGroup));
                    item.propertyGroup.RemoveAt(1);
                }
            }
        }

        public void WriteXml(XmlWriter writer, ItemsDocumentWriter documentWriter = null)
        {
            // Writes a Token element containing the Name attribute, a Description attribute only
            // when it is not empty, and the states nested inside.
            writer.WriteStartElement("Token");
            XmlFormatter.WriteAttribute(writer, "Name", Name);
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "Description", Description);
            GetStates().WriteXml(writer, documentWriter);
            writer.WriteEndElement();
        }

        public void ReadXml(XmlReader reader, XmlReadContext readContext, Storage.ObjectDefinition ownerDefinition)
        {
            // The first callback handles the Token element's attributes. The second reads the
            // element body into this definition's states.
            XmlFormatter.ReadSimpleElement(reader, "Token", delegate (XmlReader tokenReader)
            {
                string attribute = tokenReader.GetAttribute("Name");
                // An empty name, or one that differs only in case, leaves the current name
                // unchanged.
                if (!string.IsNullOrEmpty(attribute) && !StringExtensions.IsSameIgnoreCaseAlt(Name, attribute))
                {
                    // In import mode with an owner, the name passes through the owner's
                    // GetUniqueName. Otherwise the name from the file is taken as it stands.
                    if (readContext.GetImportMode() == XmlReadContext.ImportMode.Import && GetOwner() != null)
                    {
                        Name = GetOwner().GetUniqueName(attribute, false);
                    }
                    else
                    {
                        Name = attribute;
                    }
                }
                XmlFormatter.ReadBoolAttribute(reader, "Description", delegate (string description)
                {
                    SetDescription(description);
                });
            }, (XmlReader bodyReader) => GetStates().ReadXml(reader, readContext));
        }

        public static TokenDefinition CreateFromXml(XmlReader reader, XmlReadContext readContext, Storage.ObjectDefinition ownerDefinition)
        {
            TokenDefinition token = null;
            // Any other element name returns null and leaves the reader as it was.
            if (reader.Name == "Token")
            {
                // The new definition is added to the owner's collection before its content is
                // read.
                token = ownerDefinition.GetTokenDefinitions().AddNew();
                token.ReadXml(reader, readContext, ownerDefinition);
            }
            return token;
        }

        private void NotifyPropertyChanged(PropertyChangedEventArgs e)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, e);
            }
        }

        public string ProjectItemName()
        {
            // Null when there is no owner, no coordinator or no project.
            if (GetOwner() != null && GetOwner().Coordinator?.Project != null)
            {
                return GetOwner().Coordinator?.Project.Name;
            }
            return null;
        }

        public string ItemName()
        {
            return Name;
        }

        public string ItemTypeName()
        {
            return GetGridObjectClassName();
        }

        public string GetNameForKey(object key)
        {
            // Keys are compared by reference with SearchResultSet's key objects. Unknown keys give
            // null, as in the two methods below.
            if (key == SearchResultSet.NameKey)
            {
                return "Name";
            }
            if (key == SearchResultSet.DescriptionKey)
            {
                return "Description";
            }
            return null;
        }

        public string GetDisplayNameForKey(object key)
        {
            if (key == SearchResultSet.NameKey)
            {
                return "Name";
            }
            if (key == SearchResultSet.DescriptionKey)
            {
                return "Description";
            }
            return null;
        }

        public string SearchableValueFor(object key)
        {
            if (key == SearchResultSet.NameKey)
            {
                return Name;
            }
            if (key == SearchResultSet.DescriptionKey)
            {
                return Description;
            }
            return null;
        }

        public void SubmitToSearch(ISearchItemReceiver receiver, ModelSession session)
        {
            // The name is always submitted. The description is submitted only when this token
            // belongs to the session's current object definition.
            receiver.SetSearchItem(this, SearchResultSet.NameKey, session);
            if (IsOwnedBy(session.GetObjectDefinition()))
            {
                receiver.SetSearchItem(this, SearchResultSet.DescriptionKey, session);
            }
        }

        private string GetNameValue()
        {
            return Name;
        }

        private void SetNameValue(string value)
        {
            // Trims the value before assigning it, so the grid never stores leading or trailing
            // spaces.
            Name = value.Trim();
        }

        private string GetDescriptionValue()
        {
            return Description;
        }

        private void SetDescriptionValue(string value)
        {
            SetDescription(value);
        }
    }
}
