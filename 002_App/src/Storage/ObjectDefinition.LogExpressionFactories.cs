using LogExpressions;
using Tables;

namespace Storage
{
    /// <summary>
    /// New log expressions of the definition's logs. Reading a log from XML creates each
    /// expression through its model, so the expression is tied to it before it reads itself.
    /// </summary>
    internal partial class ObjectDefinition
    {
        /// <summary>
        /// Every factory here hands over this definition and nothing else, so each new expression
        /// is bound to it before any of its own XML is read.
        /// </summary>
        public ResourceLogExpression CreateResourceLogExpression() => new ResourceLogExpression(this);

        public ResourceCapacityLogExpression CreateResourceCapacityLogExpression() => new ResourceCapacityLogExpression(this);

        public TransporterLogExpression CreateTransporterUsageLogExpression() => new TransporterLogExpression(this);

        public TallyLogExpression CreateTallyLogExpression() => new TallyLogExpression(this);

        public StateObservationExpression CreateStateObservationExpression() => new StateObservationExpression(this);

        public TaskLogExpression CreateTaskLogExpression() => new TaskLogExpression(this);

        public PeriodicStateStatisticLogExpression CreatePeriodicStateStatisticLogExpression() => new PeriodicStateStatisticLogExpression(this);

        /// <summary>
        /// This makes the output statistic kind of periodic expression. The state and tally kinds
        /// have their own factories, one above and one below.
        /// </summary>
        public PeriodicOutputStatisticLogExpression CreatePeriodicLogExpression() => new PeriodicOutputStatisticLogExpression(this);

        public PeriodicTallyLogExpression CreatePeriodicTallyLogExpression() => new PeriodicTallyLogExpression(this);

        public Experimentation.ConstraintExpression CreateConstraintLogExpression() => new Experimentation.ConstraintExpression(this);

        public Experimentation.InventoryReviewLogExpression CreateInventoryReviewLogExpression() => new Experimentation.InventoryReviewLogExpression(this);

        public Experimentation.MaterialUsageLogExpression CreateMaterialUsageLogExpression() => new Experimentation.MaterialUsageLogExpression(this);
    }
}
