/*
 * Holds a reference to either a bound table (Group) or a repeat group (Table), along with the run
 * spaces it is evaluated in and a label. The constructor moves Parent up the run-space chain until
 * it reaches an object whose definition has the Gamma relation to the group's parent. Row count,
 * name and the other queries check Group first, then fall back to Table, and finally to 0, an
 * empty string or false. Empty is the instance with all fields null.
 */
using LogExpressions;
using Storage;
using Tables;

namespace Descriptors
{
    internal struct ItemReference
    {
        public readonly BoundTable Group;
        public readonly RepeatGroup Table;
        public readonly ObjectRunSpace Parent;
        public readonly ElementRunSpace Context;
        public readonly string Label;

        public ItemReference(BoundTable instance, RepeatGroup reference, ObjectRunSpace compare, ElementRunSpace exp, string msg)
        {
            this.Group = instance;
            this.Table = reference;
            this.Parent = compare;
            this.Context = exp;
            this.Label = msg;

            // Runs only when both Group and Parent are set. If no ancestor has the Gamma relation,
            // the loop ends with Parent null, and FullName then returns the bare Name.
            while (this.Group != null && this.Parent != null &&
                (this.Parent.ElementDefinition.definition as ObjectDefinition).GetInheritanceRelation(this.Group.Parent) != ObjectDefinition.DefinitionRelation.Gamma)
            {
                this.Parent = this.Parent.ParentRunSpace;
            }
        }

        public int GetRowCount()
        {
            // Group takes precedence over Table. LocateRow receives null together with the Context
            // and Parent run spaces.
            if (this.Group != null)
                return this.Group.LocateRow(null, this.Context, this.Parent);
            if (this.Table != null)
                return this.Table.Rows.Count;
            return 0;
        }

        /// <summary>
        /// Works like the parameterless overload, but asks the group for its row index through the
        /// supplied cache and Parent.
        /// </summary>
        public int GetRowCount(RunSpaceTableCache cache)
        {
            if (this.Group != null)
                return this.Group.GetRowIndex(cache, this.Parent);
            if (this.Table != null)
                return this.Table.Rows.Count;
            return 0;
        }

        public string Name
        {
            get
            {
                if (this.Group != null)
                    return this.Group.Name;
                if (this.Table != null)
                    return this.Table.Name;
                return string.Empty;
            }
        }
        /// <summary>
        /// Gets the hierarchical name
        /// </summary>
        public string FullName
        {
            get
            {
                // If Parent is a root run space, or is null, the result has no prefix. Otherwise a
                // parent named "A.B" with Name "Rows" gives "A.B.Rows".
                if (this.Parent == null || ((ElementRunSpace)this.Parent).IsRoot())
                    return this.Name;
                return this.Parent.HierarchicalName + "." + this.Name;
            }
        }

        public bool IsGroup()
        {
            return this.Group != null && this.Group.HasValidIndexPosition();
        }

        public bool IsTable()
        {
            // Any Group counts as a table, while a repeat group counts only when it is not a
            // reference.
            return this.Group != null || (this.Table != null && !this.Table.IsAReference());
        }

        /// <summary>
        /// Because every field is null, both row counts return 0, Name is empty and both tests
        /// return false.
        /// </summary>
        public static readonly ItemReference Empty = new ItemReference(null, null, null, null, null);
    }
}
