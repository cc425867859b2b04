/*
 * Defines the states of one table model, binding each definition to that table and building
 * private-scope TableStateElement instances from it. The base name comes from a static counter,
 * and the context comes from the parent of the table's output table. Expressions refer to these
 * states by the output table's name. State renames reach the table before the base handling runs.
 */
namespace Definitions
{
    using System;

    using ValueProviders;
    using LogExpressions;

    using Storage;
    using App.Experiments;
    using Bindings;

    /// <summary>
    /// StatesDefinition class, defines table states.
    /// </summary>
    internal class TableStateDefinition : Hosting.ElementDefinition
    {
        /// <summary>
        /// Shared by every instance and post-incremented, so the first definition is named
        /// "TableStatesDefinition0" and the next is named "TableStatesDefinition1".
        /// </summary>
        private static int instanceCounter = 0;
        private Tables.TableModel table;

        private static int NextInstanceNumber()
        {
            return instanceCounter++;
        }

        /// <summary>
        /// The base call dereferences y, its output table and that table's parent, so none of them
        /// can be null.
        /// </summary>
        public TableStateDefinition(Tables.TableModel y)
            : base("TableStatesDefinition" + NextInstanceNumber().ToString(), y.GetOutputTable().Parent.Context)
        {
            this.table = y;
        }

        internal Tables.TableModel GetParentElement()
        {
            return this.table;
        }

        /// <summary>
        /// Gets the element type associated with these definitions.
        /// </summary>
        public override System.Type ElementType
        {
            get { return typeof(TableStateElement); }
        }

        /// <summary>
        /// Gets the run space type associated with these definitions.
        /// </summary>
        public override System.Type RunSpaceType
        {
            get { return typeof(ElementRunSpace); }
        }

        public override Hosting.ElementDefinition DefaultDefinition
        {
            // The definition acts as its own default.
            get { return this; }
        }

        public override ObjectInstance CreateInstance(string y)
        {
            return new TableStateElement(this, y, Dorvetec.DorvetecEnums.ElementScope.Private);
        }

        public override string ExpressionIdentifier
        {
            get { return this.table.GetOutputTable().Name; }
        }

        public override bool IsJustAFactory
        {
            get { return false; }
        }

        public override void NotifyStateDefinitionRenamed(StateVariableDefinition y, string z)
        {
            // The table updates its copy of the state first, and only then does the base class
            // process the rename.
            this.table.OnStateRenamed(y, z);

            base.NotifyStateDefinitionRenamed(y, z);
        }
    }
}
