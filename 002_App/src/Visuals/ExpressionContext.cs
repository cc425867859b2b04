/*
 * Acts as the expression execution context for one object run space, held as the associated
 * object. Its properties resolve the context and parent run spaces through fallbacks. Every trace,
 * warning and error call is forwarded to the associated object, and the overloads without a time
 * first stamp the model's current hours. A table-row cache is built once in the constructor from
 * the associated object's run context.
 */
using System;

namespace Visuals
{
	internal class ExpressionContext : Calendars.ExecutionContext, Expressions2.IRuntimeEventHandler
	{
		private Storage.ObjectRunSpace associatedObject;
		private Storage.ObjectRunSpace parentObject;
		private Storage.ObjectRunSpace contextElement;
		private readonly Descriptors.RunSpaceTableCache tableRowReferences;

		public ExpressionContext(Storage.ObjectRunSpace agent, Storage.ObjectRunSpace pop = null, Storage.ObjectRunSpace contextRunSpace = null)
		{
			associatedObject = agent;
			parentObject = pop;
			contextElement = contextRunSpace;
			// With no associated object, the cache gets a null run context; otherwise the object
			// must be an ElementRunSpace or the cast throws.
			tableRowReferences = new Descriptors.RunSpaceTableCache(associatedObject == null ? null : ((LogExpressions.ElementRunSpace)associatedObject).GetRunContext(), null);
		}

		public LogExpressions.ElementRunSpace ContextElementRunSpace
		{
			get
			{
				// Resolution order: first the explicit context run space. Next, for an agent that
				// is a population member, the parent run space of its display path's owner.
				// Otherwise, the associated object's own parent. Returns null when neither object
				// was given.
				if (contextElement != null)
				{
					return contextElement;
				}
				if (associatedObject != null)
				{
					Storage.ObjectRunSpace current = associatedObject;
					Textures.PopulationAgent populationAgent = current as Textures.PopulationAgent;
					if (populationAgent != null)
					{
						if (populationAgent.IsAgentPopulationMember)
						{
							return populationAgent.GetDisplayPath().Owner().ParentRunSpace;
						}
					}
					return current.ParentRunSpace;
				}
				return null;
			}
		}

		public Storage.ObjectRunSpace AssociatedObjectRunSpace
		{
			get
			{
				return associatedObject;
			}
		}

		public Storage.ObjectRunSpace ParentObjectRunSpace
		{
			get
			{
				// Falls back to the associated object when no parent was supplied, so this is null
				// only if both are null.
				return parentObject ?? associatedObject;
			}
		}

		public LogExpressions.ModelElement MyElementInstance
		{
      get
      {
				return null;
      }
    }

		public Descriptors.RunSpaceTableCache GetTableRowReferences()
		{
			return tableRowReferences;
		}

		public bool TraceFlag
		{
			get
			{
				// Unlike the resolution properties, this reads the associated object directly with
				// no null check.
				return associatedObject.TraceFlag;
			}
		}

		public void traceMethod(Definitions.TokenRunSpace2 token, Localization.ScopeKind scope, String message)
		{
			traceMethod(associatedObject.GetModelContext().CurrentHours(), token, scope, message);
		}

		public void traceMethod(double time, Definitions.TokenRunSpace2 token, Localization.ScopeKind scope, String message)
		{
			associatedObject.traceMethod(time, token, scope, message);
		}

		public void runtimeWarningHandler(Storage.ObjectRunSpace source, Localization.RuntimeWarning warning, Definitions.TokenRunSpace2 token, string message, string detail, string extra)
		{
			runtimeWarningHandler(source, warning, associatedObject.GetModelContext().CurrentHours(), token, message, detail, extra);
		}

		public void runtimeWarningHandler(Storage.ObjectRunSpace source, Localization.RuntimeWarning warning, double time, Definitions.TokenRunSpace2 token, string message, string detail, string extra)
		{
			associatedObject.runtimeWarningHandler(source, warning, time, token, message, detail, extra);
		}

		public void runtimeErrorHandler(Calendars.ExecutionContext context, Bindings.ObjectInstance instance, Properties2.PropertyInstance property, string message, LogExpressions.ElementRunSpace foreignElementRunSpace)
		{
			runtimeErrorHandler(associatedObject.GetModelContext().CurrentHours(), context, instance, property, message, foreignElementRunSpace);
		}

		public void runtimeErrorHandler(double time, Calendars.ExecutionContext context, Bindings.ObjectInstance instance, Properties2.PropertyInstance property, string message, LogExpressions.ElementRunSpace foreignElementRunSpace)
		{
			associatedObject.runtimeErrorHandler(time, context, instance, property, message, foreignElementRunSpace);
		}
	}
}
