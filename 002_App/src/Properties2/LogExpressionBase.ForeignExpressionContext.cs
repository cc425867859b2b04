using Bindings;
using Calendars;
using Descriptors;
using Expressions2;
using Hosting;
using Localization;
using Resources2;
using Storage;
using ExecutionContext = Calendars.ExecutionContext;

namespace Properties2
{
    internal abstract partial class LogExpressionBase
    {
        #region Contextual value evaluation class

        /// <summary>
        /// Class which provides a reference to the self object and has no typed instance associated (that's for later)
        /// </summary>
        private class ForeignExpressionContext : ExecutionContext, IRuntimeEventHandler
        {
            /// <summary>The parent's run space (typically a log expression)</summary>
            private readonly ObjectRunSpace _parentRS;

            /// <summary>The runspace which this expression is associated with (typically a parameter or table column's log expr)</summary>
            private readonly ObjectRunSpace _expressionObjectRS;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="parentRunSpace">The runspace of the owning parent</param>
            /// <param name="associatedObjectRunSpace">The runspace of the associated object (e.g. this - typically the log expr object's)</param>
            public ForeignExpressionContext(ObjectRunSpace parentRunSpace, ObjectRunSpace associatedObjectRunSpace)
            {
                // The parent run space is used as an ElementRunSpace, so callers must pass one
                // when they rely on ContextElementRunSpace.
                _parentRS = parentRunSpace;
                _expressionObjectRS = associatedObjectRunSpace;
            }

            /// <summary>Gets the evaluation runspace (of parent)</summary>
            public LogExpressions.ElementRunSpace ContextElementRunSpace => _parentRS;

            /// <summary>Gets the runspace which this expression is associated with</summary>
            public ObjectRunSpace AssociatedObjectRunSpace => _expressionObjectRS;

            public ObjectRunSpace ParentObjectRunSpace => _parentRS;

            /// <summary>
            /// No typed element instance or table rows are available in this context, so references
            /// that need them cannot resolve.
            /// </summary>
            public LogExpressions.ModelElement MyElementInstance => null;

            public RunSpaceTableCache GetTableRowReferences() => null;

            /// <summary>Gets a flag which indicates that the element code is being traced</summary>
            public bool TraceFlag => _expressionObjectRS.TraceFlag;

            /// <summary>Trace a method call</summary>
            /// <param name="elementName">Method name</param>
            /// <param name="phase">Method phase</param>
            /// <param name="text">Trace messages</param>
            public void traceMethod(Definitions.TokenRunSpace2 elementName, ScopeKind phase, string text) => traceMethod(_expressionObjectRS.GetModelContext().CurrentHours(), elementName, phase, text);

            /// <summary>Trace a method call</summary>
            /// <param name="scheduledTime">The time the event was raised</param>
            /// <param name="elementName">Method name</param>
            /// <param name="phase">Method phase</param>
            /// <param name="text">Trace messages</param>
            public void traceMethod(double scheduledTime, Definitions.TokenRunSpace2 elementName, ScopeKind phase, string text) => _expressionObjectRS.traceMethod(scheduledTime, elementName, phase, text);

            /// <summary>Runtime warning reporting</summary>
            /// <param name="caller">The calling runspace</param>
            /// <param name="warningType">Warning classification</param>
            /// <param name="elementName">The element spawning error</param>
            /// <param name="warning">Warning heading</param>
            /// <param name="description">Warning description</param>
            /// <param name="message">Message posted</param>
            public void runtimeWarningHandler(ObjectRunSpace caller, RuntimeWarning warningType, Definitions.TokenRunSpace2 elementName, string warning, string description, string message) => runtimeWarningHandler(caller, warningType, _expressionObjectRS.GetModelContext().CurrentHours(), elementName, warning, description, message);

            /// <summary>Runtime warning reporting</summary>
            /// <param name="caller">The calling runspace</param>
            /// <param name="warningType">Warning classification</param>
            /// <param name="scheduledTime">The time the event was raised</param>
            /// <param name="elementName">The element spawning error</param>
            /// <param name="warning">Warning heading</param>
            /// <param name="description">Warning description</param>
            /// <param name="message">Message posted</param>
            public void runtimeWarningHandler(ObjectRunSpace caller, RuntimeWarning warningType, double scheduledTime, Definitions.TokenRunSpace2 elementName, string warning, string description, string message) => _expressionObjectRS.runtimeWarningHandler(caller, warningType, scheduledTime, elementName, warning, description, message);

            /// <summary>Runtime error reporting</summary>
            /// <param name="sender">The expression, table or connector spawning the error</param>
            /// <param name="element">The elemenet code spawning the error</param>
            /// <param name="exceptionKind">Runtime error code</param>
            /// <param name="message">Exception message</param>
            /// <param name="foreignElementRunSpace">Runspace to assume</param>
            public void runtimeErrorHandler(ExecutionContext sender, ObjectInstance element, PropertyInstance exceptionKind, string message, LogExpressions.ElementRunSpace foreignElementRunSpace) => runtimeErrorHandler(_expressionObjectRS.GetModelContext().CurrentHours(), sender, element, exceptionKind, message, foreignElementRunSpace);

            /// <summary>Runtime error reporting</summary>
            /// <param name="scheduledTime">The time the event was raised</param>
            /// <param name="sender">The expression, table or connector spawning the error</param>
            /// <param name="element">The elemenet code spawning the error</param>
            /// <param name="exceptionKind">Runtime error code</param>
            /// <param name="message">Exception message</param>
            /// <param name="foreignElementRunSpace">Runspace to assume</param>
            public void runtimeErrorHandler(double scheduledTime, ExecutionContext sender, ObjectInstance element, PropertyInstance exceptionKind, string message, LogExpressions.ElementRunSpace foreignElementRunSpace) => _expressionObjectRS.runtimeErrorHandler(scheduledTime, sender, element, exceptionKind, message, foreignElementRunSpace);
        }

        #endregion Contextual value evaluation class
    }
}
