/*
 * Evaluates repeat-group property values inside the row context they belong to. ElementHandle
 * pairs a property instance with an optional resolver. Each Resolve method opens a scope by
 * renting a RowSetFence from a FencePool, evaluates the property through a typed cast, and
 * disposes the fence when the using block ends. ResolutionScope binds one repeat-group row to
 * either a bound table or a subgroup, holds its own fence for its lifetime and builds
 * ElementHandles for properties in that row. ResolutionScopePool keeps disposed scopes on a stack
 * and reinitializes them on the next Acquire, so one scope object can serve many rows in turn.
 */
namespace AllocationModel
{
    using System;
    using System.Collections.Generic;
    using AddInLoading;
    using Allocation;
    using Bindings;
    using Calendars;
    using Descriptors;
    using Experimentation;
    using LogExpressions;
    using ModelElements;
    using Nodes;
    using PeriodicStatistics;
    using Properties;
    using Properties2;
    using PropertyGrid;
    using Recording;
    using Resources2;
    using Storage;
    using Tables;
    using ItemSelectionValue = Definitions.ItemSelectionValue;

    /// <summary>
    /// The resolver field holds a RowResolver when a table context was given, a ColumnResolver when
    /// only a subgroup was given, and null otherwise. That one field decides which fence EnterScope
    /// rents.
    /// </summary>
    struct ElementHandle<TProperty> where TProperty : PropertyInstance
    {
        /// <summary>
        /// It is typed as object so that either resolver kind fits. EnterScope, GetReference and
        /// IsSameTarget pick the kind with type tests.
        /// </summary>
        private readonly object gridObjCastObject;
        private readonly TProperty obj;
        /// <summary>
        /// This field is never assigned, so it equals default: the target is null, there is no
        /// resolver and HasTarget returns false.
        /// </summary>
        public static readonly ElementHandle<TProperty> Empty;

        /// <summary>
        /// With no resolver, EnterScope returns null and the property is evaluated in whatever
        /// context is already current.
        /// </summary>
        public ElementHandle(TProperty obj)
        {
            this.obj = obj;
            this.gridObjCastObject = null;
        }

        public ElementHandle(TProperty obj, BoundTable rgValueDefiningContext, RepeatGroup contextSubgroupOrTableGridObject, ObjectRunSpace contextTable, ElementRunSpace contextTableElementRunSpace, FenceToken token, FencePool cache, string fullPropertyNameTokenRepresentation)
        {
            this.obj = obj;
            this.gridObjCastObject = null;

            // The table context takes precedence. When both a table and a subgroup are passed, as
            // CreateHandle does, only the RowResolver is built and the subgroup is ignored.
            if (rgValueDefiningContext != null)
                this.gridObjCastObject = new RowResolver(rgValueDefiningContext, contextTable, contextTableElementRunSpace, token, cache, fullPropertyNameTokenRepresentation);
            else if (contextSubgroupOrTableGridObject != null)
                this.gridObjCastObject = new ColumnResolver(contextSubgroupOrTableGridObject, contextTable, token, cache);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public bool HasTarget()
        {
            return this.obj != null;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public PropertyInstance GetTarget()
        {
            return this.obj;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public BoundTable GetReference()
        {
            // Returns null for a column resolver or when there is no resolver, because the as cast
            // fails and the ?. operator stops there.
            return (this.gridObjCastObject as RowResolver)?.GetReference();
        }

        public Expressions2.ExpressionValue Resolve(ExecutionContext tokenRunSpace, ObjectRunSpace objectRunSpace, int index)
        {
            // The context flag is true only when a run space is given and its run context reports
            // randomness disabled. A null run space gives false.
            return Resolve(tokenRunSpace, objectRunSpace, null, objectRunSpace != null && objectRunSpace.GetRunContext().RandomnessDisabled(), index);
        }

        public Expressions2.ExpressionValue Resolve(ExecutionContext tokenRunSpace, ObjectRunSpace objectRunSpace, ElementRunSpace elementRunSpace, int index)
        {
            return Resolve(tokenRunSpace, objectRunSpace, elementRunSpace, objectRunSpace != null && objectRunSpace.GetRunContext().RandomnessDisabled(), index);
        }

        public Expressions2.ExpressionValue Resolve(ExecutionContext tokenRunSpace, ObjectRunSpace objectRunSpace, ElementRunSpace elementRunSpace, ColumnValue columnValue, int index)
        {
            return ResolveCore(tokenRunSpace, objectRunSpace, elementRunSpace, columnValue, objectRunSpace != null && objectRunSpace.GetRunContext().RandomnessDisabled(), index);
        }

        public Expressions2.ExpressionValue Resolve(ExecutionContext tokenRunSpace, ObjectRunSpace objectRunSpace, ElementRunSpace elementRunSpace, bool contextFlag, int index)
        {
            // Overloads without a column value pass ColumnValue.Empty, so every path ends in
            // ResolveCore.
            return ResolveCore(tokenRunSpace, objectRunSpace, elementRunSpace, ColumnValue.Empty, contextFlag, index);
        }

        /// <summary>
        /// Return null or Disposable object that must be disposed when you don't need it.
        /// </summary>
        public IDisposable EnterScope(ExecutionContext tokenRunSpace, ElementRunSpace elementRunSpace)
        {
            // Both resolver kinds rent a RowSetFence. A non-null FenceLabel is reported as an
            // error on the property, but the fence is still returned so that the caller's using
            // block disposes it.
            if (this.gridObjCastObject is RowResolver over)
            {
                var context = over.Evaluate(tokenRunSpace);
                if (context.FenceLabel != null)
                    this.obj.ReportError(context.FenceLabel, tokenRunSpace, tokenRunSpace.ParentObjectRunSpace, elementRunSpace);
                return context;
            }
            if (this.gridObjCastObject is ColumnResolver gl)
            {
                var context = gl.Evaluate(tokenRunSpace);
                if (context.FenceLabel != null)
                    this.obj.ReportError(context.FenceLabel, tokenRunSpace, tokenRunSpace.ParentObjectRunSpace, elementRunSpace);
                return context;
            }
            // Returning null is allowed inside using, which then skips disposal. Handles without a
            // resolver therefore need no special case in the Resolve methods.
            return null;
        }

        /// <summary>
        /// This method restores grid object values within the context of rgValueDefiningContext (tRow) and SubgroupOrTableGridObject (tableGridObject or tableRow).
        /// Returns .NET value of the object property.
        /// </summary>
        public Expressions2.ExpressionValue ResolveCore(ExecutionContext tokenRunSpace, ObjectRunSpace objectRunSpace, ElementRunSpace elementRunSpace, ColumnValue columnValue, bool contextFlag, int index)
        {
            // The fence stays rented only while the evaluation runs, and it is disposed when the
            // using block exits, even if Evaluate throws.
            using (EnterScope(tokenRunSpace, elementRunSpace))
                return this.obj.Evaluate(tokenRunSpace, objectRunSpace, elementRunSpace, columnValue, contextFlag, index);
        }

        public System.DateTime? ResolveDate(ExecutionContext tokenRunSpace, ObjectRunSpace objectRunSpace, ElementRunSpace elementRunSpace, int index)
        {
            // The target must be a RealExpression here, because the as cast gives null for any
            // other property type before the call is made.
            using (EnterScope(tokenRunSpace, elementRunSpace))
                return (this.obj as RealExpression).GetDateTimeValue(tokenRunSpace, objectRunSpace, elementRunSpace, index);
        }

        public ElementRunSpace ResolveSpace(ExecutionContext tokenRunSpace, ObjectRunSpace objectRunSpace, int index)
        {
            using (EnterScope(tokenRunSpace, null))
                return (this.obj as ElementPropertyInstance).Evaluate(tokenRunSpace, objectRunSpace, null, null, true, index).GetElement();
        }

        public EventSource ResolveEvent(ExecutionContext tokenRunSpace, ObjectRunSpace objectRunSpace, int index)
        {
            using (EnterScope(tokenRunSpace, null))
                return (this.obj as LogExpressions.EventDefinition).ResolveEvent(tokenRunSpace, objectRunSpace, index);
        }

        public StockReservation ResolveStockReservation(ExecutionContext tokenRunSpace, ObjectRunSpace objectRunSpace, int index)
        {
            // This is the only typed resolver that uses ?. after its cast, so a target that is not
            // a StockReference returns null instead of failing.
            using (EnterScope(tokenRunSpace, null))
                return (this.obj as StockReference)?.ResolveReservation(tokenRunSpace, objectRunSpace, index);
        }

        public bool ResolveFlag(ExecutionContext tokenRunSpace, ObjectRunSpace objectRunSpace, int index)
        {
            return EvaluateFlag(tokenRunSpace, objectRunSpace, ColumnValue.Empty, index);
        }

        public bool EvaluateFlag(ExecutionContext tokenRunSpace, ObjectRunSpace objectRunSpace, ColumnValue columnValue, int index)
        {
            using (EnterScope(tokenRunSpace, null))
                return this.obj.GetDefinitionMode(tokenRunSpace, objectRunSpace, columnValue, index) == 1;
        }

        public string ResolveText(ExecutionContext tokenRunSpace, ObjectRunSpace objectRunSpace)
        {
            // Uses index -1, evaluates the string in context (firstFlag true) and leaves
            // secondFlag false.
            return ResolveText(tokenRunSpace, objectRunSpace, -1, true, false);
        }

        public string ResolveText(ExecutionContext tokenRunSpace, ObjectRunSpace objectRunSpace, int index, bool firstFlag = true, bool secondFlag = false)
        {
            using (EnterScope(tokenRunSpace, null))
                return firstFlag ? this.obj.GetStringValue(tokenRunSpace, objectRunSpace) : this.obj.StringValue;
        }

        public PropertyInstance ResolveTarget(ExecutionContext tokenRunSpace, ObjectRunSpace objectRunSpace)
        {
            // Index -1 is passed, which ResolveTargetAt forwards unchanged.
            return ResolveTargetAt(tokenRunSpace, objectRunSpace, -1);
        }

        public PropertyInstance ResolveTargetAt(ExecutionContext tokenRunSpace, ObjectRunSpace objectRunSpace, int index)
        {
            // The scope is a local copy passed by ref, so any run space that ResolveInstance
            // writes back is dropped when the method returns.
            ObjectRunSpace scope = objectRunSpace;
            using (EnterScope(tokenRunSpace, null))
                return this.obj.ResolveInstance(tokenRunSpace, objectRunSpace, ref scope);
        }

        public Enum ResolveEnum(ExecutionContext tokenRunSpace, ObjectRunSpace objectRunSpace, int index)
        {
            using (EnterScope(tokenRunSpace, null))
                return (this.obj as EnumGridProperty).GetEnumValueAt(tokenRunSpace, objectRunSpace, index);
        }

        public ObjectRunSpace ResolveElement(ExecutionContext tokenRunSpace, ObjectRunSpace objectRunSpace, int index)
        {
            using (EnterScope(tokenRunSpace, null))
                return (this.obj as CollectionArgument).ResolveValue(tokenRunSpace, objectRunSpace, index, null) as Storage.ObjectRunSpace;
        }

        public TransferNode ResolveNode(ExecutionContext tokenRunSpace, ObjectRunSpace objectRunSpace, int index)
        {
            using (EnterScope(tokenRunSpace, null))
                return (this.obj as ItemSelectionValue).Render(tokenRunSpace, objectRunSpace, index);
        }

        public ObjectList ResolveList(ExecutionContext tokenRunSpace, ObjectRunSpace objectRunSpace, int index)
        {
            using (EnterScope(tokenRunSpace, null))
                return (this.obj as CollectionReference).ResolveList(tokenRunSpace, objectRunSpace, index);
        }

        public ChangeoverMatrix ResolveChangeoverMatrix(ExecutionContext tokenRunSpace, ObjectRunSpace objectRunSpace, int index)
        {
            using (EnterScope(tokenRunSpace, null))
                return (this.obj as ChangeoverMatrixDefinition).FindElement(tokenRunSpace, objectRunSpace, index);
        }

        public DayPattern2 ResolveDayPattern(ExecutionContext tokenRunSpace, ObjectRunSpace objectRunSpace, int index)
        {
            using (EnterScope(tokenRunSpace, null))
                return (this.obj as ListItemProperty).GetListItem(tokenRunSpace, objectRunSpace, index);
        }

        public VariableBinding ResolveVariableBinding(ExecutionContext tokenRunSpace, ObjectRunSpace objectRunSpace, int index)
        {
            using (EnterScope(tokenRunSpace, null))
                return new VariableBinding(this.obj as ConnectionArgument, tokenRunSpace, objectRunSpace, index, null);
        }

        public System.Nullable<SequenceNumber> ResolveOptionalValue(ExecutionContext tokenRunSpace, ObjectRunSpace objectRunSpace, int index)
        {
            using (EnterScope(tokenRunSpace, null))
                return (this.obj as Experimentation.SequenceNumberProperty).ResolveValue(tokenRunSpace, objectRunSpace, index);
        }

        public int[] ResolveIndices(ExecutionContext tokenRunSpace, ObjectRunSpace objectRunSpace, int index)
        {
            using (EnterScope(tokenRunSpace, null))
                return (this.obj as Experimentation.IntListSetting).LoadIntValues(tokenRunSpace, objectRunSpace, index);
        }

        public bool IsSameTarget(ExecutionContext tokenRunSpace, ObjectRunSpace objectRunSpace, int index)
        {
            // Resolves the target first, which rents and releases a fence, and then compares
            // identities without holding a scope.
            var ownerDcObj = this.ResolveTargetAt(tokenRunSpace, objectRunSpace, index);

            // Gives true only when the row resolver's bound table is the same object as the table
            // referenced by a CollectionReference target. A column resolver, no resolver, or a
            // target of another type gives false.
            if (this.gridObjCastObject is RowResolver over && over.GetReference() != null)
                return ReferenceEquals(over.GetReference(), (ownerDcObj as CollectionReference)?.ReferencedTable);

            return false;
        }
        /// <summary>
        /// Stores grid object that holds the object in the context of rgValueDefiningContext (row) and SubgroupOrTableGridObject (tableGridObject or tableRow).
        /// This object is jsut a storage of references. There is no IDispose to it. This is sort of a cast for value resolution, which is full GridObject.
        /// </summary>
        class RowResolver
        {
            /// <summary>
            /// This bound table is passed to RentRowSet on every Evaluate and is also exposed by
            /// GetReference.
            /// </summary>
            private readonly BoundTable rgValueDefiningContext;
            private readonly ObjectRunSpace contextTable;
            private readonly ElementRunSpace contextTableElementRunSpace;
            private readonly FenceToken token;
            private readonly FencePool cache;
            /// <summary>
            /// This label is kept only for GetLabel and is not passed to RentRowSet.
            /// </summary>
            private readonly string fullPropertyNameTokenRepresentation;

            public RowResolver(BoundTable rgValueDefiningContext, ObjectRunSpace contextTable, ElementRunSpace contextTableElementRunSpace, FenceToken token, FencePool cache, string fullPropertyNameTokenRepresentation)
            {
                this.rgValueDefiningContext = rgValueDefiningContext;
                this.contextTable = contextTable;
                this.contextTableElementRunSpace = contextTableElementRunSpace;
                this.token = token;
                this.cache = cache;
                this.fullPropertyNameTokenRepresentation = fullPropertyNameTokenRepresentation;
            }
            [System.Runtime.CompilerServices.SpecialName]
            public BoundTable GetReference()
            {
                return this.rgValueDefiningContext;
            }
            [System.Runtime.CompilerServices.SpecialName]
            public string GetLabel()
            {
                return this.fullPropertyNameTokenRepresentation;
            }
            /// <summary>
            /// Use this method for automatic context restore operation in side 0 of using (O.OK tokenRunspace).
            /// </summary>
            public RowSetFence Evaluate(ExecutionContext tokenRunSpace)
            {
                // Each call rents a new fence from the pool, and the caller owns the returned
                // object and must dispose it.
                return this.cache.RentRowSet(tokenRunSpace, this.rgValueDefiningContext, this.contextTable, this.contextTableElementRunSpace, this.token);
            }
        }

        /// <summary>
        /// Stores grid object that holds the object in the context of SubgroupOrTableGridObject (tableGridObject).
        /// This object is jsut a storage of references. There is no IDispose to it. Use Evaluate() instance method for resolution.
        /// </summary>
        class ColumnResolver
        {
            /// <summary>
            /// A subgroup context takes no element run space or label, unlike RowResolver.
            /// </summary>
            private readonly RepeatGroup contextSubgroupOrTableGridObject;
            private readonly ObjectRunSpace contextTable;
            private readonly FenceToken token;
            private readonly FencePool cache;

            public ColumnResolver(RepeatGroup contextSubgroupOrTableGridObject, ObjectRunSpace contextTable, FenceToken token, FencePool cache)
            {
                this.contextSubgroupOrTableGridObject = contextSubgroupOrTableGridObject;
                this.contextTable = contextTable;
                this.token = token;
                this.cache = cache;
            }
            /// <summary>
            /// Use this method for automatic context restore operation in side 0 of using (O.OK tokenRunspace).
            /// </summary>
            public RowSetFence Evaluate(ExecutionContext tokenRunSpace)
            {
                // Uses RentRowSetForAccess keyed by the subgroup instead of a bound table.
                return this.cache.RentRowSetForAccess(tokenRunSpace, this.contextSubgroupOrTableGridObject, this.contextTable, this.token);
            }
        }
    }

    /// <summary>
    /// One scope covers one repeat-group row at a time. Initialize rents a fence and Dispose
    /// returns both the fence and the scope itself to its pool.
    /// </summary>
    sealed class ResolutionScope : IDisposable
    {
        // These are mutable because repeat definition can be visited multiple times.
        private RepeatGroup definingContext;
        /// <summary>
        /// These references are cleared on Dispose, so a released scope holds no run-space
        /// references while it waits on the pool's stack.
        /// </summary>
        private ExecutionContext tokenRunSpace;
        private TableRow repeatRow;
        private BoundTable table;
        private RepeatGroup subgroup;
        private ObjectRunSpace tableRunSpace;
        /// <summary>
        /// The fence is rented in Initialize and kept until Dispose, so every handle created in
        /// between evaluates while it is held.
        /// </summary>
        private RowSetFence databaseContext;
        private ObjectRunSpace rgParentObjectRunSpace;
        private ElementRunSpace tableElementRunSpace;
        private int rowIndex;
        private ResolutionScopePool pool;
        private FencePool cache;
        private string fullPropertyNameTokenRepresentation;
        /// <summary>
        /// A value of -1 means there is no remapped row. It is set only on the table path with
        /// StatisticsOption.Option1, and only when a row mapping is found.
        /// </summary>
        private int zeroTupleRowIndex = -1;

        /// <summary>
        /// The constructor delegates to Initialize, so new and pooled scopes both go through the
        /// same setup path.
        /// </summary>
        internal ResolutionScope(RepeatGroup contextRgValueDefiningContext, ExecutionContext tokenRunSpace, ObjectRunSpace contextTable, ElementRunSpace tableElementRunSpace, int rowIndex, ResolutionScopePool pool, FencePool cache, StatisticsOption contextType)
        {
            this.pool = pool;
            this.cache = cache;
            this.Initialize(contextRgValueDefiningContext, tokenRunSpace, contextTable, tableElementRunSpace, rowIndex, contextType);
        }

        internal void Initialize(RepeatGroup definingContext, ExecutionContext tokenRunSpace, ObjectRunSpace parentRunSpace, ElementRunSpace tableElementRunSpace, int rowIndex, StatisticsOption contextType)
        {
            this.definingContext = definingContext;
            this.tokenRunSpace = tokenRunSpace;
            this.rgParentObjectRunSpace = parentRunSpace;
            this.tableElementRunSpace = tableElementRunSpace;
            this.rowIndex = rowIndex;
            // This resets the fields set per visit because a pooled scope still carries values
            // from its previous row.
            this.repeatRow = null;
            this.fullPropertyNameTokenRepresentation = null;
            this.tableRunSpace = null;
            // ResolveTable may fill the table run space, element run space and label through its
            // ref and out parameters. Those outputs feed both the fence rental and CreateHandle.
            this.table = this.definingContext.ResolveTable(tokenRunSpace, parentRunSpace, ref this.tableRunSpace, ref this.tableElementRunSpace, out this.fullPropertyNameTokenRepresentation);
            // Reference groups and groups whose rows come from a table have no row of their own
            // for the index; GetRows and CreateHandle then fall back to row 0 of ejT.
            if (!this.definingContext.IsAReference() && this.table == null)
                this.repeatRow = this.definingContext.Rows[rowIndex];
            // On the table path, the fence is rented with the scope's row index used as the token.
            if (this.table != null)
            {
                this.databaseContext = this.cache.RentRowSet(this.tokenRunSpace, this.table, this.tableRunSpace, this.tableElementRunSpace, (FenceToken)rowIndex);
                // A fence label is reported against the defining group, but initialization
                // continues and the fence is still kept.
                if (this.databaseContext.FenceLabel != null)
                    definingContext.ReportError(this.databaseContext.FenceLabel, this.tokenRunSpace, this.rgParentObjectRunSpace, null);

                // With Option1 the row index is mapped through the row indexes found for the
                // table. For example, a mapping of [4, 7, 9] with rowIndex 1 sets
                // zeroTupleRowIndex to 7. If no mapping is found, the value stays -1.
                if (contextType == StatisticsOption.Option1)
                {
                    var defaultTuples = FenceLookup.FindFenceOut(this.table, parentRunSpace, this.tokenRunSpace, this.tableElementRunSpace, this.rgParentObjectRunSpace?.GetRunContext(), StatisticsLevel.Level0, "Repeat Group Resolution Initialization")?.GetRowIndexes(this.table, this.tableRunSpace);
                    if (defaultTuples != null)
                        this.zeroTupleRowIndex = defaultTuples[this.GetRowIndex()];
                }
            }
            else
            {
                // On the subgroup path, the group is resolved at index -1 and cast to RepeatGroup,
                // so a result of any other type leaves subgroup null.
                this.subgroup = this.definingContext.ResolveGroup(tokenRunSpace, parentRunSpace, -1, true, false) as RepeatGroup;
                // Uses the parent's own parent run space when it has one, and otherwise the parent
                // run space itself.
                this.tableRunSpace = parentRunSpace?.ParentRunSpace ?? parentRunSpace;
                this.databaseContext = this.cache.RentRowSetForAccess(this.tokenRunSpace, this.subgroup, this.tableRunSpace, (FenceToken)this.rowIndex);
            }
        }

        private int GetRowIndex()
        {
            return this.rowIndex;
        }

        public TableRow GetRows()
        {
            if (repeatRow != null)
                return repeatRow;
            // After Dispose the defining context is null, so this returns null instead of
            // throwing.
            return definingContext?.Rows[0];
        }

        public ElementHandle<TProperty> CreateHandle<TProperty>(int rowIndex) where TProperty : PropertyInstance
        {
            // The parameter rowIndex picks a property within the TableRow, while the fence token
            // comes from the scope's row. For example, zeroTupleRowIndex 7 gives a marked token
            // for row 7, and -1 with row 3 gives a plain token 3.
            var effectiveIndex = this.zeroTupleRowIndex > -1 ? FenceToken.CreateWithMarker(this.zeroTupleRowIndex) : (FenceToken)this.GetRowIndex();

            // Both table and subgroup are passed, and ElementHandle then picks a RowResolver when
            // the table is set, otherwise a ColumnResolver.
            if (this.repeatRow != null)
                return new ElementHandle<TProperty>(this.repeatRow[rowIndex] as TProperty, this.table, this.subgroup, this.tableRunSpace, this.tableElementRunSpace, effectiveIndex, this.cache, this.fullPropertyNameTokenRepresentation);
            else
                return new ElementHandle<TProperty>(this.definingContext.Rows[0][rowIndex] as TProperty, this.table, this.subgroup, this.tableRunSpace, this.tableElementRunSpace, effectiveIndex, this.cache, this.fullPropertyNameTokenRepresentation);
        }

        public void Dispose()
        {
            // The fence is released before the fields are cleared, because once databaseContext is
            // nulled the fence can no longer be reached.
            this.databaseContext?.Dispose();
            this.definingContext = null;
            this.tokenRunSpace = null;
            this.repeatRow = null;
            this.table = null;
            this.subgroup = null;
            this.databaseContext = null;
            this.rgParentObjectRunSpace = null;
            this.rowIndex = -1;
            this.zeroTupleRowIndex = -1;
            // The scope goes back onto the stack, so it must not be used again until Acquire
            // initializes it for a new row.
            this.pool?.Release(this);
        }
    }

    /// <summary>
    /// Reuses disposed scopes in last-in, first-out order. Every scope created here is bound to
    /// this pool and its cache, so its Dispose returns it here.
    /// </summary>
    class ResolutionScopePool
    {
        private FencePool cache;
        private Stack<ResolutionScope> available = new Stack<ResolutionScope>();
        public ResolutionScopePool(FencePool databaseResolutionCache)
        {
            this.cache = databaseResolutionCache;
        }
        public ResolutionScope Acquire(RepeatGroup contextRgValueDefiningContext, ExecutionContext tokenRunSpace, ObjectRunSpace contextTable, ElementRunSpace tableElementRunSpace, int rowIndex, StatisticsOption contextType)
        {
            // A popped scope was cleared by Dispose and is filled again by Initialize. When the
            // stack is empty, a new scope is built with this pool and cache.
            if(this.available.Count > 0)
            {
                var context1 = this.available.Pop();
                context1.Initialize(contextRgValueDefiningContext, tokenRunSpace, contextTable, tableElementRunSpace, rowIndex, contextType);
                return context1;
            }
            return new ResolutionScope(contextRgValueDefiningContext, tokenRunSpace, contextTable, tableElementRunSpace, rowIndex, this, this.cache, contextType);
        }
        public void Release(ResolutionScope context)
        {
            // The pushed scope is handed out by the next Acquire call.
            this.available.Push(context);
        }
    }

    /// <summary>
    /// Pairs a repeat-group row with the run space it is evaluated in. Both fields are read-only,
    /// so a key cannot change after it is built.
    /// </summary>
    struct ResolutionKey
    {
        public readonly TableRow rows;
        public readonly ObjectRunSpace context;

        public ResolutionKey(TableRow rows, ObjectRunSpace context)
        {
            this.rows = rows;
            this.context = context;
        }
    }
}
