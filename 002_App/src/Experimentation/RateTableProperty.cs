namespace Experimentation
{
    using System;
    using Bindings;
    using Calendars;
    using Properties2;

    /// <summary>
    /// Value of a rate table property: the name of a rate table, resolved for a run against the
    /// rate tables of the model that owns the run space.
    /// </summary>
    internal class RateTableProperty : PropertyInstance
    {
        public RateTableProperty(RateTableReferenceProperty definition, TableRow row) : base(definition, row)
        {
        }

        /// <summary>
        /// The named rate table, looked up in the run space's model and then in the models of its
        /// parents; null when the name is blank, is the null choice, or is not found.
        /// </summary>
        public RateTable ResolveRateTable(ExecutionContext context, Storage.ObjectRunSpace runSpace)
        {
            var name = StringValue?.Trim();
            if (string.IsNullOrEmpty(name) || name == GetDefinition().NullString)
                return null;
            for (var space = runSpace ?? context?.ParentObjectRunSpace; space != null; space = space.ParentRunSpace)
            {
                var found = Find(space.ElementDefinition?.definition as Storage.ObjectDefinition, name);
                if (found != null)
                    return found;
            }
            return Find(GetOwningModel(), name);
        }

        private static RateTable Find(Storage.ObjectDefinition model, string name)
        {
            if (model == null)
                return null;
            foreach (RateTable table in model.GetBehaviorHelper())
            {
                if (string.Equals(table.Name, name, StringComparison.OrdinalIgnoreCase))
                    return table;
            }
            return null;
        }
    }
}
