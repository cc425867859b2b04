/*
 * Supplies a run context that code can execute in when no token is available, standing in for one
 * by holding an associated object, a context element, a parent object and a row-reference cache.
 * Instances come from the run's TokenRunSpacePool: Acquire calls Initialize, and Dispose hands the
 * instance back, where ResetState clears the references and links it into the free list through
 * nextPooled. Trace, warning and error calls go to the first object run space that is set, and are
 * skipped when none is.
 */
using App.Experiments;
using Bindings;
using Calendars;
using Definitions;
using Descriptors;
using Expressions2;
using Hosting;
using Localization;
using Properties2;
using Storage;
using System;
using ExecutionContext = Calendars.ExecutionContext;

namespace DataTable2
{
    /// <summary>A reusable run context for logic that runs without a token of its own.</summary>
    internal sealed class PooledRunSpace : ExecutionContext, IRuntimeEventHandler, IDisposable
    {
        /// <summary>
        /// Dispose uses this to reach the pool that the instance goes back to.
        /// </summary>
        private ModelRun modelRun;
        /// <summary>
        /// Link to the next free instance while this one sits in the pool; null while it is handed
        /// out.
        /// </summary>
        private PooledRunSpace nextPooled;
        /// <summary>
        /// Created once per instance and reused; Initialize empties and refills it on each acquire
        /// instead of allocating a new cache.
        /// </summary>
        private RunSpaceTableCache tableRowReferences;

        public PooledRunSpace(ModelRun run)
        {
            modelRun = run;
            tableRowReferences = new RunSpaceTableCache(modelRun, null);
        }

        public void Initialize(ObjectRunSpace associatedObjectRunSpace, LogExpressions.ElementRunSpace contextElementRunSpace, ObjectRunSpace parentObjectRunSpace, RunSpaceTableCache rowReferences)
        {
            AssociatedObjectRunSpace = associatedObjectRunSpace;
            ContextRunSpace = contextElementRunSpace;
            ParentRunSpace = parentObjectRunSpace;
            // Releasing before merging keeps entries from the previous use out of the new one.
            // ResetState leaves the cache alone, so old entries stay until this point.
            tableRowReferences.Release();
            tableRowReferences.MergeFrom(rowReferences);
        }

        public PooledRunSpace GetNextPooled()
        {
            return nextPooled;
        }

        public void SetNextPooled(PooledRunSpace value)
        {
            nextPooled = value;
        }

        internal void ResetState()
        {
            AssociatedObjectRunSpace = null;
            ContextRunSpace = null;
            ParentRunSpace = null;
            // Also clears the pool link, which Release then sets again to the current head.
            SetNextPooled(null);
        }

        public ObjectRunSpace AssociatedObjectRunSpace { get; private set; }

        public ObjectRunSpace GetContextObjectRunSpace()
        {
            // Null when the context element is not an object run space.
            return ContextRunSpace as ObjectRunSpace;
        }

        public LogExpressions.ElementRunSpace ContextRunSpace { get; private set; }

        public ObjectRunSpace ParentRunSpace { get; private set; }

        public LogExpressions.ElementRunSpace ContextElementRunSpace => ContextRunSpace;

        public ObjectRunSpace ParentObjectRunSpace => ParentRunSpace;

        public LogExpressions.ModelElement MyElementInstance
        {
            // Null when no associated object is set.
            get { return AssociatedObjectRunSpace?.ElementDefinition; }
        }

        public RunSpaceTableCache GetTableRowReferences()
        {
            return tableRowReferences;
        }

        private ObjectRunSpace TraceTarget()
        {
            // Preference order is the associated object, then the parent, then the context element
            // if it is an object. Example: with no associated object and a parent set, output goes
            // to the parent.
            return AssociatedObjectRunSpace ?? ParentRunSpace ?? GetContextObjectRunSpace();
        }

        public Boolean TraceFlag
        {
            // Like the trace and error methods, a missing target is skipped, so reading it with no
            // target gives false.
            get { return TraceTarget()?.TraceFlag ?? false; }
        }

        public void traceMethod(TokenRunSpace2 token, ScopeKind scope, String message)
        {
            TraceTarget()?.traceMethod(token, scope, message);
        }

        public void traceMethod(Double time, TokenRunSpace2 token, ScopeKind scope, String message)
        {
            TraceTarget()?.traceMethod(time, token, scope, message);
        }

        public void runtimeWarningHandler(ObjectRunSpace runSpace, RuntimeWarning warning, TokenRunSpace2 token, String message, String detail, String source)
        {
            TraceTarget()?.runtimeWarningHandler(runSpace, warning, token, message, detail, source);
        }

        public void runtimeWarningHandler(ObjectRunSpace runSpace, RuntimeWarning warning, Double time, TokenRunSpace2 token, String message, String detail, String source)
        {
            TraceTarget()?.runtimeWarningHandler(runSpace, warning, time, token, message, detail, source);
        }

        public void runtimeErrorHandler(ExecutionContext context, ObjectInstance instance, PropertyInstance property, String message, LogExpressions.ElementRunSpace foreignElementRunSpace)
        {
            TraceTarget()?.runtimeErrorHandler(context, instance, property, message, foreignElementRunSpace);
        }

        public void runtimeErrorHandler(Double time, ExecutionContext context, ObjectInstance instance, PropertyInstance property, String message, LogExpressions.ElementRunSpace foreignElementRunSpace)
        {
            TraceTarget()?.runtimeErrorHandler(time, context, instance, property, message, foreignElementRunSpace);
        }

        public void Dispose()
        {
            // Puts this instance back on the pool's free list, where the next Acquire may hand it
            // out again with new references.
            modelRun.GetTokenRunSpacePool().Release(this);
        }
    }
}
