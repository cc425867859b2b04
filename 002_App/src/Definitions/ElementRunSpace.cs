/*
 * Extends the logging run space for a table-state element: it reports whether a parent run space
 * exists, names itself through the parent element's output table, and merges state instances from
 * another run space.
 */
namespace Definitions
{
    internal class ElementRunSpace : LogExpressions.ElementRunSpace
    {
        public ElementRunSpace(Storage.ObjectRunSpace parent, App.Experiments.ModelRun modelRun, TableStateElement element)
            : base(parent, modelRun, element)
        {
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public bool HasTarget()
        {
            // A target counts as present only when a parent run space was set.
            return ParentRunSpace != null;
        }

        public override string HierarchicalName => (ElementDefinition.Definition as TableStateDefinition).GetParentElement().GetOutputTable().GetHierarchicalName(ParentRunSpace, this);

        internal void MergeFrom(ElementRunSpace other)
        {
            // Length mismatch silently skips the merge, so with 3 versus 4 states nothing changes.
            if (StateRunSpaces.Length == other.StateRunSpaces.Length)
            {
                for (global::System.Int32 i = 0; i < StateRunSpaces.Length; i++)
                {
                    Bindings.StateInstance target = StateRunSpaces[i];
                    Bindings.StateInstance source = other.StateRunSpaces[i];
                    target.CopyFrom(source);
                }
            }
        }
    }
}
