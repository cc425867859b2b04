using System.Collections.Generic;
using Dorvetec;
using LogExpressions;
using Storage;
using ExecutionContext = Calendars.ExecutionContext;
using ElementDefinition = Hosting.ElementDefinition;

namespace Expressions2
{
    /// <summary>
    /// A reference as an expression writes it, resolved against the model: an optional keyword
    /// (Foreign, Candidate, Owner), the definition or element named, the elements passed through
    /// on the way ("Obj.Sub.Element") and the element reached. At run time it finds the run space
    /// it stands for.
    /// </summary>
    internal struct ReferencePath
    {
        /// <summary>
        /// A reference to nothing.
        /// </summary>
        public static readonly ReferencePath Empty = default(ReferencePath);

        private ElementDefinition definition;
        private ElementType elementType;
        private string keyword;
        private ReferenceTarget target;
        private List<ReferenceTarget> hops;

        /// <summary>
        /// The definition named: the model itself ("My"), a definition, a table state or token
        /// definition, or the definition of the element reached.
        /// </summary>
        public ElementDefinition GetElementDefinition()
        {
            return definition;
        }

        public void SetDefinition(ElementDefinition value)
        {
            definition = value;
        }

        /// <summary>
        /// What kind of thing the reference names.
        /// </summary>
        public ElementType Kind()
        {
            return elementType;
        }

        public void SetElementType(ElementType value)
        {
            elementType = value;
        }

        public string GetKeyword()
        {
            return keyword;
        }

        public void SetKeyword(string value)
        {
            keyword = value;
        }

        /// <summary>
        /// True when the reference starts with a Foreign, Candidate or Owner keyword.
        /// </summary>
        public bool HasKeyword()
        {
            return !string.IsNullOrEmpty(keyword);
        }

        /// <summary>
        /// The element the reference ends on.
        /// </summary>
        public ReferenceTarget GetTarget()
        {
            return target;
        }

        public void SetTarget(ReferenceTarget value)
        {
            target = value;
        }

        /// <summary>
        /// The containers passed through before the target, outermost first; null when the
        /// target is reached directly.
        /// </summary>
        public List<ReferenceTarget> GetHops()
        {
            return hops;
        }

        public void SetHops(List<ReferenceTarget> value)
        {
            hops = value;
        }

        /// <summary>
        /// The reference written back as text: keyword, definition (unless the path starts at an
        /// element of the owning object), the elements passed through and the element reached,
        /// joined with dots; null for an empty reference.
        /// </summary>
        public string GetPathText()
        {
            List<string> parts = new List<string>();
            if (HasKeyword())
            {
                parts.Add(keyword);
            }
            if (definition != null && elementType != ElementType.MemberElement && elementType != ElementType.Object)
            {
                parts.Add(definition.Name);
            }
            if (hops != null)
            {
                foreach (ReferenceTarget hop in hops)
                {
                    if (hop.Item != null)
                    {
                        parts.Add(hop.Item.InstanceName);
                    }
                }
            }
            if (target.Item != null)
            {
                parts.Add(target.Item.InstanceName);
            }
            if (parts.Count == 0)
            {
                return elementType == ElementType.Object && definition != null ? string.Empty : null;
            }
            return PathUtilities.Join(parts, ".");
        }

        /// <summary>
        /// The run space the reference stands for, starting from runSpace (or, after a keyword,
        /// from the object the context gives for it). Failures go to the reporter and give null.
        /// </summary>
        public ElementRunSpace ResolveRunSpace(ExecutionContext context, ObjectRunSpace runSpace, Properties.IErrorReporter reporter)
        {
            ObjectRunSpace start = ResolveStart(context, runSpace, reporter);
            if (start == null)
            {
                return null;
            }
            if (elementType == ElementType.Object && target.Item == null)
            {
                return start;
            }
            ElementRunSpace current = start;
            if (hops != null)
            {
                foreach (ReferenceTarget hop in hops)
                {
                    current = Step(current, hop, context, reporter);
                    if (current == null)
                    {
                        return null;
                    }
                }
            }
            if (target.Item == null)
            {
                return current;
            }
            return Step(current, target, context, reporter);
        }

        private ObjectRunSpace ResolveStart(ExecutionContext context, ObjectRunSpace runSpace, Properties.IErrorReporter reporter)
        {
            if (!HasKeyword())
            {
                return runSpace;
            }
            ObjectRunSpace start = null;
            if (context != null)
            {
                if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(keyword, "Foreign"))
                {
                    start = context.ContextElementRunSpace as ObjectRunSpace;
                }
                else if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(keyword, "Candidate"))
                {
                    start = context.AssociatedObjectRunSpace;
                }
                else if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(keyword, "Owner"))
                {
                    start = context.ParentObjectRunSpace;
                }
            }
            if (start == null)
            {
                reporter?.ReportError(string.Format("The keyword '{0}' has no object in this context.", keyword), context, runSpace, null);
            }
            return start;
        }

        /// <summary>
        /// The run space of the step's element within the object run space reached so far; for a
        /// population, the member its subscript picks (numbered from 1).
        /// </summary>
        private static ElementRunSpace Step(ElementRunSpace current, ReferenceTarget step, ExecutionContext context, Properties.IErrorReporter reporter)
        {
            ObjectRunSpace container = current as ObjectRunSpace;
            ElementRunSpace found = container != null ? step.Item.FindRunSpace(container) : null;
            if (found == null)
            {
                reporter?.ReportError(string.Format("'{0}' cannot be found from '{1}'.", step.Item.InstanceName, current.HierarchicalName), context, container, current);
                return null;
            }
            if (step.IndexExpression == null)
            {
                return found;
            }
            Textures.PopulationAgent population = found as Textures.PopulationAgent;
            if (population == null)
            {
                reporter?.ReportError(string.Format("'{0}' is not an agent population and cannot be indexed.", step.Item.InstanceName), context, container, found);
                return null;
            }
            ExpressionValue value = step.IndexExpression.GetExpressionValue(context, container, found, Dorvetec.DorvetecEnums.UnitType.Unspecified, 0, null, false, reporter);
            int index = (int)value.GetNumber();
            var members = population.GetDisplayPath().Agents;
            if (members == null || index < 1 || index > members.Count)
            {
                reporter?.ReportError(string.Format("Index {0} is outside the {1} members of '{2}'.", index, members?.Count ?? 0, step.Item.InstanceName), context, container, found);
                return null;
            }
            return members[index - 1];
        }
    }
}
