/*
 * Tests whether an element run space's definition matches an expected definition and, on request,
 * writes a message describing the mismatch. IsDefinitionMatch and IsDefinitionMatchWithReport are
 * thin layers over CheckDefinitionMatch, which also signals through an out flag whether the
 * mismatch is a revision mismatch. When both definitions are object definitions, the decision
 * rests on their inheritance relation; otherwise the run-time types of the definitions must be
 * equal, with an extra identity rule for token definitions. Messages are built only when report is
 * true, so callers can check cheaply first and repeat with reporting on failure.
 */
using System;
using System.Linq;
using ComponentExtensions;
using Hosting;
using Localization;
using Resources2;
using Storage;
using TokenDefinition = Definitions.TokenDefinition;

namespace ModelHelpers
{
    internal static class DefinitionMatcher
    {
        public static bool IsDefinitionMatch(LogExpressions.ElementRunSpace runspace, ElementDefinition definition)
        {
            bool report = false;
            string message = null;
            return IsDefinitionMatchWithReport(runspace, definition, report, ref message);
        }

        public static bool IsDefinitionMatchWithReport(LogExpressions.ElementRunSpace runSpace, ElementDefinition expectedDefinition, bool report, ref string message)
        {
            // The revision flag is discarded here; callers that need it use CheckDefinitionMatch
            // directly.
            bool revisionMismatch = false;
            return CheckDefinitionMatch(runSpace, expectedDefinition, report, ref message, out revisionMismatch);
        }

        public static bool CheckDefinitionMatch(LogExpressions.ElementRunSpace runSpace, ElementDefinition expectedDefinition, bool report, ref string message, out bool revisionMismatch)
        {
            // Captured for use in the predicate below
            ObjectDefinition targetDefinition = expectedDefinition as ObjectDefinition;

            revisionMismatch = false;
            // A null run space never matches, and when reporting, the message is the null
            // reference text.
            if (runSpace == null)
            {
                if (report)
                {
                    message = ResourceStrings.ErrorRuntimeReferenceNullElementReferenceException();
                }
                return false;
            }
            // When either definition is not an object definition, the later branch applies. It
            // fails when the definition types differ, or when an expected token definition is not
            // the run space's own, has a context and is not that context's GetDefinition result.
            ObjectDefinition actualDefinition = runSpace.ElementDefinition.Definition as ObjectDefinition;

            // expectedDefinition is an Object Reference
            if (actualDefinition != null && targetDefinition != null)
            {
                ObjectDefinition.DefinitionRelation relation = actualDefinition.GetInheritanceRelation(targetDefinition);
                // Beta marks a revision mismatch: revisionMismatch is set, and false is returned
                // whether or not a message is built.
                if (relation == ObjectDefinition.DefinitionRelation.Beta)
                {
                    revisionMismatch = true;
                    if (report)
                    {
                        message = string.Format(ResourceStrings.RuntimeErrorReferenceSpecificObjectDifferentRevision(), targetDefinition.Name);

                        // Give hints for object reference type mismatches
                        if (!actualDefinition.HasSameTypeId(targetDefinition))
                        {
                            // Walks the ParentFacility chain from the actual definition, stopping at a
                            // definition without a session (built in), so the addendum can name the
                            // path that leads to the target.
                            ObjectDefinition[] ancestors = CollectionHelper.EnumerateChain<ObjectDefinition>(actualDefinition, c => c.ParentFacility, c => c.Coordinator != null).ToArray();
                            // lastIndex is the last ancestor with the target's type id;
                            // -1 means none does and no addendum is added.
                            int lastIndex = CollectionHelper.FindIndex<ObjectDefinition>(ancestors, c => c.HasSameTypeId(targetDefinition));

                            // The chain holds ancestors 0 through lastIndex, so for lastIndex 2
                            // the addendum joins three names as "A > B > C".
                            if (lastIndex != -1)
                            {
                                ObjectDefinition[] chain = new ObjectDefinition[lastIndex + 1];
                                Array.Copy(ancestors, chain, lastIndex + 1);

                                message += string.Format(ResourceStrings.RuntimeErrorReferenceSpecificObjectDifferentRevisionAddendum(), string.Join(" > ", chain.Select(c => c.Name)));
                            }
                        }
                    }
                    return false;
                }
                // Any relation other than Beta or Gamma is treated as a plain type mismatch.
                if (relation != ObjectDefinition.DefinitionRelation.Gamma)
                {
                    if (report)
                    {
                        if (targetDefinition.Name == actualDefinition.Name)
                        {
                            // When both types share a name, the first four characters of each
                            // model id are added so the message can tell the two apart.
                            message = String.Format(ResourceStrings.ErrorReferencedObjectTypeDoesNotMatchExecutingTypeSameName(), targetDefinition.Name, targetDefinition.GetModelId().ToString().Substring(0, 4), actualDefinition.Name, actualDefinition.GetModelId().ToString().Substring(0, 4));
                        }
                        else
                        {
                            message = String.Format(ResourceStrings.ErrorReferencedObjectTypeDoesNotMatchExecutingType(), targetDefinition.Name, actualDefinition.Name);
                        }
                    }
                    return false;
                }
            }
            else if (runSpace.ElementDefinition.Definition.GetType() != expectedDefinition.GetType() || (expectedDefinition is TokenDefinition && (runSpace.ElementDefinition.Definition != expectedDefinition) && expectedDefinition.Context != null && expectedDefinition != TokenDefinition.GetDefinition(expectedDefinition.Context)))
            {
                if (report)
                {
                    message = String.Format(ResourceStrings.ErrorReferencedElementTypeDoesNotMatchExecutingType(), expectedDefinition.Name, runSpace.ElementDefinition.Definition.Name);
                }
                return false;
            }
            return true;
        }
    }
}
