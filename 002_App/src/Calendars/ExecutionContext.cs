using Descriptors;
using Expressions2;
using LogExpressions;
using Storage;

namespace Calendars
{
    /// <summary>
    /// The context that steps, functions and expressions evaluate in: the object they act for, the
    /// context element, the parent object whose properties they read, and the table rows in scope.
    /// Traces, warnings and errors raised while evaluating go through the same context.
    /// </summary>
    internal interface ExecutionContext : IRuntimeEventHandler
    {
        /// <summary>The element whose table rows are searched before the associated object's.</summary>
        ElementRunSpace ContextElementRunSpace { get; }

        /// <summary>The object the evaluation acts for (the entity or object of "this").</summary>
        ObjectRunSpace AssociatedObjectRunSpace { get; }

        /// <summary>The object whose properties and states the expressions read.</summary>
        ObjectRunSpace ParentObjectRunSpace { get; }

        /// <summary>The element definition of the associated object, or null when there is none.</summary>
        ModelElement MyElementInstance { get; }

        /// <summary>The table rows referenced in this context, or null when it holds none.</summary>
        RunSpaceTableCache GetTableRowReferences();
    }
}
