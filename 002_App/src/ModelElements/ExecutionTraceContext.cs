/*
 * Adapts two object run spaces to the ExecutionContext and IRuntimeEventHandler contracts. The
 * owning run space answers the element and parent queries, while every trace, warning and error
 * call is forwarded to the global-data run space. Each overload without a timestamp reads the
 * current hours from the global run space's model context and then calls its timestamped twin, so
 * both paths end in the same handler. No element instance or table-row cache is held here.
 */
using Localization;
using Descriptors;
using Calendars;
using Properties2;
using Bindings;
using LogExpressions;
using Storage;
using Definitions;

using Expressions2;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using ExecutionContext = Calendars.ExecutionContext;

namespace ModelElements
{
  class ExecutionTraceContext : ExecutionContext, IRuntimeEventHandler
  {
    private readonly ObjectRunSpace owningRunSpace;
    /// <summary>
    /// Receives every trace, warning and error call, and supplies both the trace flag and the clock
    /// used for stamping.
    /// </summary>
    private readonly ObjectRunSpace globalDataRunSpace;

    public ExecutionTraceContext( ObjectRunSpace executionOwningRunSpace, ObjectRunSpace globalDataRunSpace )
    {
      owningRunSpace = executionOwningRunSpace;
      this.globalDataRunSpace = globalDataRunSpace;
    }

    public ElementRunSpace ContextElementRunSpace => owningRunSpace;

    public ObjectRunSpace AssociatedObjectRunSpace => globalDataRunSpace;

    public ObjectRunSpace ParentObjectRunSpace => owningRunSpace;

    /// <summary>
    /// Always null, so callers must not rely on an element instance from this context.
    /// </summary>
    public ModelElement MyElementInstance
    {
      get { return null; }
    }

    /// <summary>
    /// Always null; this context has no table-row cache to hand out.
    /// </summary>
    public RunSpaceTableCache GetTableRowReferences()
    {
      return null;
    }

    public bool TraceFlag
    {
      // Read on each access, so a change to the global run space's flag takes effect at once.
      get { return globalDataRunSpace.TraceFlag; }
    }

    public void traceMethod( TokenRunSpace2 method, ScopeKind code, string specific )
    {
      // Stamps the trace with the model's current hours at the moment of the call.
      traceMethod( globalDataRunSpace.GetModelContext().CurrentHours(), method, code, specific );
    }

    public void traceMethod( double timeStamp, TokenRunSpace2 method, ScopeKind code, string specific )
    {
      globalDataRunSpace.traceMethod( timeStamp, method, code, specific );
    }

    public void runtimeWarningHandler( ObjectRunSpace elmt, RuntimeWarning msgID, TokenRunSpace2 method, string elmtSpecific, string foreignObjClass, string foreignObjSpecific )
    {
      runtimeWarningHandler( elmt, msgID, globalDataRunSpace.GetModelContext().CurrentHours(), method, elmtSpecific, foreignObjClass, foreignObjSpecific );
    }

    public void runtimeWarningHandler( ObjectRunSpace elmt, RuntimeWarning msgID, double timeStamp, TokenRunSpace2 method, string elmtSpecific, string foreignObjClass, string foreignObjSpecific )
    {
      globalDataRunSpace.runtimeWarningHandler( elmt, msgID, timeStamp, method, elmtSpecific, foreignObjClass, foreignObjSpecific );
    }

    public void runtimeErrorHandler( ExecutionContext element, ObjectInstance msgID, PropertyInstance ex, string elementSpecific, ElementRunSpace foreignElementRunSpace )
    {
      // The event is stamped with the current hours before forwarding; the parameters pass through
      // unchanged.
      runtimeErrorHandler( globalDataRunSpace.GetModelContext().CurrentHours(), element, msgID, ex, elementSpecific, foreignElementRunSpace );
    }

    public void runtimeErrorHandler( double timeStamp, ExecutionContext element, ObjectInstance msgID, PropertyInstance ex, string elementSpecific, ElementRunSpace foreignElementRunSpace )
    {
      globalDataRunSpace.runtimeErrorHandler( timeStamp, element, msgID, ex, elementSpecific, foreignElementRunSpace );
    }
  }
}
