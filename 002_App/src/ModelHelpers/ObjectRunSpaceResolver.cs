namespace ModelHelpers;

using System.Collections.Generic;
using Calendars;
using Hosting;
using Storage;
using ModelElement = LogExpressions.ModelElement;

/// <summary>
/// Static helper methods for finding object run spaces.
/// </summary>
internal static class ObjectRunSpaceResolver {
    /// <summary>
    /// Returns the run space reachable from <paramref name="y"/> for the object definition
    /// <paramref name="referencedIntelligentObjectDefinition"/>.
    /// </summary>
    /// <param name="y">The execution context to start from.</param>
    /// <param name="referencedIntelligentObjectDefinition">The reference to the target object definition.</param>
    /// <param name="objectInstancePath">
    /// A optional look up of a sequence of containing object instances to the
    /// ObjectRunSpace to retrieve.
    /// </param>
    /// <param name="z">An optional element whose run space is retrieved from the found object run space.</param>
    /// <returns>The run space found, or null.</returns>
    public static LogExpressions.ElementRunSpace ResolveObjectRunSpace(ExecutionContext y, ObjectDefinition referencedIntelligentObjectDefinition, List<IExportContext2> objectInstancePath, LogExpressions.ModelElement z) {
        // With a null context there is nothing to search from, and the result is null.
        if (y != null) {
            // First try to treat the sender object run space's associated object
            // as the starting context for the search.
            if (y.AssociatedObjectRunSpace != null) {
                // The associated object run space is tried first; the context element run space is
                // used only if the first does not reach the definition.
                ObjectDefinition io = y.AssociatedObjectRunSpace.ElementDefinition.definition as ObjectDefinition;
                // A run space is used only when its definition can reach the target. Any other
                // relation falls through to the next option.
                if (io != null && io.GetInheritanceRelation(referencedIntelligentObjectDefinition) == ObjectDefinition.DefinitionRelation.Gamma) {
                    return FollowInstancePath(y.AssociatedObjectRunSpace, objectInstancePath, z);
                }
            }

            // Otherwise see if we can get a valid answer starting from the context of the
            // sender's context element run space.
            if (y.ContextElementRunSpace is ObjectRunSpace contextElementRunSpace) {
                // This reads the definition through the property again, not through the local that
                // was pattern-matched, but the two refer to the same run space.
                ObjectDefinition referencedIntelligentObject = y.ContextElementRunSpace.ElementDefinition.definition as ObjectDefinition;
                if (referencedIntelligentObject != null && referencedIntelligentObject.GetInheritanceRelation(referencedIntelligentObjectDefinition) == ObjectDefinition.DefinitionRelation.Gamma) {
                    return FollowInstancePath(contextElementRunSpace, objectInstancePath, z);
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Returns a run space from <paramref name="objectRunSpace"/> by following the
    /// specified chain of object instances <paramref name="objectInstancePath"/>.
    /// </summary>
    /// <param name="objectRunSpace">The ObjectRunSpace to start the search from.</param>
    /// <param name="objectInstancePath">A sequence of containing object instances to the ObjectRunSpace to retrieve.</param>
    /// <param name="y">An optional element whose run space is retrieved from the found object run space.</param>
    /// <returns>A run space found in the specified context.</returns>
    private static LogExpressions.ElementRunSpace FollowInstancePath(ObjectRunSpace objectRunSpace, List<IExportContext2> objectInstancePath, LogExpressions.ModelElement y) {
        if (objectInstancePath != null) {
            foreach (IExportContext2 nextObject in objectInstancePath) {
                // Each step goes one level into a contained object. The walk stops at the first
                // instance that has no object run space, and keeps the deepest one found so far.
                if (((ModelElement)nextObject).FindRunSpace(objectRunSpace) is ObjectRunSpace io) {
                    // Swap the object run space being searched with the one matching the current object instance reference.
                    objectRunSpace = io;
                } else {
                    // Stopping early means a path that only partly matches gives its deepest
                    // match, not null.
                    break;
                }
            }
        }
        if (y != null) {
            // An element that is given is looked up in the final object run space. Without one,
            // the object run space itself is returned.
            return y.FindRunSpace(objectRunSpace);
        } else {
            return objectRunSpace;
        }

    }
}
