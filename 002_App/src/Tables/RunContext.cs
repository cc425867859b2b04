/*
 * Execution context for evaluating against one table in a model run. It is bound to up to three
 * run spaces (associated object, context element and parent object) and holds a cache of table row
 * references. Instances come from the run's RunSpacePool: Rent calls Initialize, and Dispose
 * returns the context. The pool then clears its run-space links and uses ParentContext as its
 * free-list link. Tracing, warnings and errors are forwarded to the first non-null of the
 * associated object, parent object and context run spaces.
 */
namespace Tables
{
    using System;
    using App.Experiments;
    using Bindings;
    using Descriptors;
    using Calendars;
    using Localization;
    using LogExpressions;
    using Properties2;
    using Definitions;
    using Storage;
    using ElementRunSpace = LogExpressions.ElementRunSpace;

    internal sealed class RunContext : ExecutionContext, Expressions2.IRuntimeEventHandler, IDisposable
    {
        private ModelRun modelRun;
        /// <summary>
        /// RunSpacePool uses this as its free-list link; it is null while the context is rented.
        /// </summary>
        private RunContext parentContext;
        private ObjectRunSpace associatedObjectRunSpace;
        private ElementRunSpace contextElementRunSpace;
        private ObjectRunSpace parentObjectRunSpace;
        /// <summary>
        /// Created once per context and kept across rentals; Initialize releases it and reformats
        /// it for each new table.
        /// </summary>
        private RunSpaceTableCache tableRowReferences;

        public RunContext(ModelRun run)
        {
            this.modelRun = run;
            this.tableRowReferences = new RunSpaceTableCache(this.modelRun, null);
        }

        public void Initialize(ObjectRunSpace associatedObject, ElementRunSpace contextElement, ObjectRunSpace parentObject, BoundTable table, ObjectRunSpace tableRunSpace, int token)
        {
            this.associatedObjectRunSpace = associatedObject;
            this.contextElementRunSpace = contextElement;
            this.parentObjectRunSpace = parentObject;
            // Releases first so that no row references from the previous rental carry over to the
            // new table.
            this.tableRowReferences.Release();
            // The int token is cast to FenceToken, and the context passes itself as the execution
            // context.
            this.tableRowReferences.FormatTable(table, tableRunSpace, (FenceToken)token, (ExecutionContext)this);
        }


        public RunContext ParentContext
        {
            get
            {
                return this.parentContext;
            }
            set
            {
                this.parentContext = value;
            }
        }

        /// <summary>
        /// Leaves tableRowReferences in place; it is released on the next Initialize.
        /// </summary>
        internal void ClearReferences()
        {
            this.associatedObjectRunSpace = null;
            this.contextElementRunSpace = null;
            this.parentObjectRunSpace = null;
            this.parentContext = null;
        }

        public ObjectRunSpace AssociatedObjectRunSpace
        {
            get
            {
                return this.associatedObjectRunSpace;
            }
        }


        public ObjectRunSpace GetContextRunSpace()
        {
            // Null when the context element is not an ObjectRunSpace.
            return this.ContextElementRunSpace as ObjectRunSpace;
        }

        public ElementRunSpace ContextElementRunSpace
        {
            get
            {
                return this.contextElementRunSpace;
            }
        }

        public ObjectRunSpace ParentObjectRunSpace
        {
            get
            {
                return this.parentObjectRunSpace;
            }
        }

        public ModelElement MyElementInstance
        {
            get
            {
                // Null when no associated object is set.
                return this.associatedObjectRunSpace?.ElementDefinition;
            }
        }

        public RunSpaceTableCache GetTableRowReferences()
        {
            return this.tableRowReferences;
        }


        private ObjectRunSpace EffectiveRunSpace
        {
            get
            {
                // Prefers the associated object, then the parent object, then the context element
                // as an object run space. If all three are null, the forwarding members below
                // throw NullReferenceException.
                return this.AssociatedObjectRunSpace ?? this.ParentObjectRunSpace ?? this.GetContextRunSpace();
            }
        }

        public bool TraceFlag
        {
            get
            {
                return this.EffectiveRunSpace.TraceFlag;
            }
        }

        public void traceMethod(TokenRunSpace2 token, ScopeKind scope, string text)
        {
            this.EffectiveRunSpace.traceMethod(token, scope, text);
        }

        public void traceMethod(double time, TokenRunSpace2 token, ScopeKind scope, string text)
        {
            this.EffectiveRunSpace.traceMethod(time, token, scope, text);
        }

        public void runtimeWarningHandler(ObjectRunSpace objectRunSpace, RuntimeWarning warning, TokenRunSpace2 token, string source, string message, string details)
        {
            this.EffectiveRunSpace.runtimeWarningHandler(objectRunSpace, warning, token, source, message, details);
        }

        public void runtimeWarningHandler(ObjectRunSpace objectRunSpace, RuntimeWarning warning, double time, TokenRunSpace2 token, string source, string message, string details)
        {
            this.EffectiveRunSpace.runtimeWarningHandler(objectRunSpace, warning, time, token, source, message, details);
        }

        public void runtimeErrorHandler(ExecutionContext context, ObjectInstance instance, PropertyInstance property, string message, ElementRunSpace foreignElementRunSpace)
        {
            this.EffectiveRunSpace.runtimeErrorHandler(context, instance, property, message, foreignElementRunSpace);
        }

        public void runtimeErrorHandler(double time, ExecutionContext context, ObjectInstance instance, PropertyInstance property, string message, ElementRunSpace foreignElementRunSpace)
        {
            this.EffectiveRunSpace.runtimeErrorHandler(time, context, instance, property, message, foreignElementRunSpace);
        }

        /// <summary>
        /// Returns the context to the run's pool rather than freeing resources, so a using block
        /// around a rented context hands it back. Do not use the context after disposal, because it
        /// may already have been rented again.
        /// </summary>
        public void Dispose()
        {
            this.modelRun.GetRunSpacePool().Return(this);
        }
    }
}
