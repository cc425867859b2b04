using System;
using Bindings;
using Calendars;
using ModelElements;
using Properties2;
using Storage;
using ExecutionContext = Calendars.ExecutionContext;

namespace PropertyGrid
{
    /// <summary>
    /// Value of a list property: the name of a list (or of a table column used as a list),
    /// resolved for a run into the list itself.
    /// </summary>
    internal class CollectionReference : PropertyInstance
    {
        public CollectionReference(ListProperty definition, TableRow row) : base(definition, row)
        {
        }

        public Dorvetec.ListType GetListType() => ((ListProperty)GetDefinition()).ListType;

        /// <summary>
        /// The table whose column the last resolution named; null when it named a list.
        /// </summary>
        public Tables.BoundTable ReferencedTable { get; private set; }

        /// <summary>
        /// Resolves the named list for the run space; null when the name is blank or names no
        /// list of the expected type.
        /// </summary>
        public ObjectList ResolveList(ExecutionContext context, ObjectRunSpace runSpace, int index)
        {
            if (IsBlank())
                return null;
            ListReference2 reference = Properties.ElementResolver.ResolveListInRunSpace(context, this, runSpace, GetListType());
            ReferencedTable = reference.GetTable();
            return reference.GetList();
        }
    }
}
