#nullable enable

using System.Diagnostics.CodeAnalysis;
using App.Experiments;
using Calendars;
using Hosting;
using Resources2;
using Storage;
using ExecutionContext = Calendars.ExecutionContext;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using TokenRunSpace2 = Definitions.TokenRunSpace2;

namespace ModelHelpers;

#region RandomStreamLocator

/// <summary>
/// A class with a static method for retrieving the RandomNumberProvider when the parent runspace is known and when it is not known.
/// </summary>
internal static class RandomStreamLocator
{
    /// <summary>
    /// Get the captive RNProvider.
    /// </summary>
    [return: NotNullIfNotNull("objectRunSpace")]

    public static ModelRun? GetRandomStream(ObjectRunSpace? objectRunSpace, ExecutionContext executionContext)
    {
        // The object's own run space takes precedence over the context's parent object run space.
        if (objectRunSpace != null && ((ElementRunSpace)objectRunSpace).GetRunContext() != null)
        {
            return ((ElementRunSpace)objectRunSpace).GetRunContext();
        }

        // The parent object run space of the execution context is tried next.
        if (executionContext != null && executionContext.ParentObjectRunSpace != null && ((ElementRunSpace)executionContext.ParentObjectRunSpace).GetRunContext() != null)
        {
            return ((ElementRunSpace)executionContext.ParentObjectRunSpace).GetRunContext();
        }

        // As a last resort the context is checked as a token run space; otherwise null is
        // returned.
        return (object)executionContext is TokenRunSpace2 tokenRunSpace ? ((ElementRunSpace)tokenRunSpace).GetRunContext() : null;
    }
}

#endregion
