/*
 * Holds one StateStatistic element's configured properties in typed form, bound from the shared
 * property group, and creates the run space that uses them during a model run.
 * BindPropertyInstanceReferences reads eight entries by position after the base class's entries
 * and stores each in a private field. StateStatisticRunSpace reads the state reference, text
 * settings, logging flag, confidence level and stopping condition through the public getters. The
 * setters are private, so these fields change only during binding.
 */
using App.Experiments;
using Bindings;
using Definitions;
using LogExpressions;
using Properties2;
using Storage;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using ConnectionArgument = ModelElements.ConnectionArgument;

namespace App.Inventory
{
    /// <summary>
    /// Element class
    /// </summary>
    internal class StateStatisticInstance : ModelElement
    {
        /// <summary>
        /// Reference to the tracked state. The run space resolves it with ElementResolver at the
        /// start of each run.
        /// </summary>
        private ModelElements.ConnectionArgument stateVariableName;

        public ModelElements.ConnectionArgument GetStateVariableName()
        {
            return stateVariableName;
        }

        private void SetStateVariableName(ModelElements.ConnectionArgument value)
        {

            stateVariableName = value;

        }
        /// <summary>
        /// Expression text for the results source, category and data item. The run space reads
        /// these as trimmed text, not as numbers.
        /// </summary>
        private PropertyInstance dataSource;
        private PropertyInstance category;
        private PropertyInstance dataItem;

        public PropertyInstance GetDataSource()
        {
            return dataSource;
        }

        private void SetDataSource(PropertyInstance value)
        {

            dataSource = value;

        }
        public PropertyInstance GetCategory()
        {
            return category;
        }

        private void SetCategory(PropertyInstance value)
        {

            category = value;

        }
        public PropertyInstance GetDataItem()
        {
            return dataItem;
        }

        private void SetDataItem(PropertyInstance value)
        {

            dataItem = value;

        }
        /// <summary>
        /// Resolved to a boolean once per run to decide whether snapshots are logged.
        /// </summary>
        private BoolExpression logObservations;

        public BoolExpression GetLogObservations()
        {
            return logObservations;
        }

        private void SetLogObservations(BoolExpression value)
        {

            logObservations = value;

        }
        private PropertyInstance displayCategory;

        public PropertyInstance GetDisplayCategory()
        {
            return displayCategory;
        }

        private void SetDisplayCategory(PropertyInstance value)
        {

            displayCategory = value;

        }
        /// <summary>
        /// Read as an enum value at each replication start, then possibly overridden by the run's
        /// replication count.
        /// </summary>
        private EnumGridProperty confidenceLevel;

        public EnumGridProperty GetConfidenceLevel()
        {
            return confidenceLevel;
        }

        private void SetConfidenceLevel(EnumGridProperty value)
        {

            confidenceLevel = value;

        }
        /// <summary>
        /// Evaluated after each recorded snapshot when a condition was given; a result above zero
        /// stops the model.
        /// </summary>
        private NumericExpression stoppingCondition;

        public NumericExpression GetStoppingCondition()
        {
            return stoppingCondition;
        }

        private void SetStoppingCondition(NumericExpression value)
        {

            stoppingCondition = value;

        }
        /// <summary>
        /// Fields stay null until BindPropertyInstanceReferences runs, so the getters are
        /// meaningful only after binding.
        /// </summary>
        public StateStatisticInstance(StateStatisticDefinition definition,
            string name,
            Dorvetec.DorvetecEnums.ElementScope scope) : base(definition, name, scope) { }

        /// <summary>
        /// Starts at the index the base class returns and reads one entry per property, in the
        /// definition's add order. It returns the index just past the last entry read. If the
        /// group's order or types differ from this sequence, a cast throws InvalidCastException.
        /// </summary>
        protected override int BindPropertyInstanceReferences(int index)
        {

            index = base.BindPropertyInstanceReferences(index);

            this.SetStateVariableName((ConnectionArgument)(propertyGroup[index++]));

            this.SetDataSource((PropertyInstance)(propertyGroup[index++]));

            this.SetCategory((PropertyInstance)(propertyGroup[index++]));

            this.SetDataItem((PropertyInstance)(propertyGroup[index++]));

            this.SetLogObservations((BoolExpression)(propertyGroup[index++]));

            this.SetDisplayCategory((PropertyInstance)(propertyGroup[index++]));

            this.SetConfidenceLevel((EnumGridProperty)(propertyGroup[index++]));

            this.SetStoppingCondition((NumericExpression)(propertyGroup[index++]));

            return index;
        }

        /// <summary>
        /// Each run gets its own run space, which keeps this instance as its definition.
        /// </summary>
        public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace parent,
            ModelRun run)
        {
            return new StateStatisticRunSpace(parent, run, this);
        }

        public override int IconIndex { get { return 9; } }
    }
}
