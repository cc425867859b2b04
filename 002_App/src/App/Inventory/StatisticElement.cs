/*
 * Defines a configurable statistic element and binds its ten property instances, in a fixed order,
 * from the shared property group after the base class's own. Each bound value is stored through a
 * private setter and read back through a public getter. For each model run, the element creates a
 * StatisticRunSpace that reads these properties during its setup.
 */
namespace App.Inventory {
    internal class StatisticElement : LogExpressions.ModelElement {
        /// <summary>
        /// Each field below holds one configured property. The setters are private and are called
        /// only from BindPropertyInstanceReferences, so the values change only when binding runs.
        /// </summary>
        private Storage.EnumGridProperty statisticTypeExpr;
        public Storage.EnumGridProperty GetStatisticTypeExpr() {
            return statisticTypeExpr;
        }
        private void SetStatisticTypeExpr(Storage.EnumGridProperty value) {
            statisticTypeExpr = value;
        }
        private LogExpressions.ElementPropertyInstance tallyResultsSource;
        public LogExpressions.ElementPropertyInstance GetTallyResultsSource() {
            return tallyResultsSource;
        }
        private void SetTallyResultsSource(LogExpressions.ElementPropertyInstance value) {
            tallyResultsSource = value;
        }
        private LogExpressions.ElementPropertyInstance timePersistentResultsSource;
        public LogExpressions.ElementPropertyInstance GetTimePersistentResultsSource() {
            return timePersistentResultsSource;
        }
        private void SetTimePersistentResultsSource(LogExpressions.ElementPropertyInstance value) {
            timePersistentResultsSource = value;
        }
        private LogExpressions.ElementPropertyInstance countResultsSource;
        public LogExpressions.ElementPropertyInstance GetCountResultsSource() {
            return countResultsSource;
        }
        private void SetCountResultsSource(LogExpressions.ElementPropertyInstance value) {
            countResultsSource = value;
        }
        private Storage.EnumGridProperty anchorDateTypeExpr;
        public Storage.EnumGridProperty GetAnchorDateTypeExpr() {
            return anchorDateTypeExpr;
        }
        private void SetAnchorDateTypeExpr(Storage.EnumGridProperty value) {
            anchorDateTypeExpr = value;
        }
        private Storage.RealExpression anchorTimeExpr;
        public Storage.RealExpression GetAnchorTimeExpr() {
            return anchorTimeExpr;
        }
        private void SetAnchorTimeExpr(Storage.RealExpression value) {
            anchorTimeExpr = value;
        }
        private Tables.RepeatGroup observationCountSource;
        public Tables.RepeatGroup GetObservationCountSource() {
            return observationCountSource;
        }
        private void SetObservationCountSource(Tables.RepeatGroup value) {
            observationCountSource = value;
        }
        private Storage.BoolExpression usePeriodicSnapshotsExpr;
        public Storage.BoolExpression GetUsePeriodicSnapshotsExpr() {
            return usePeriodicSnapshotsExpr;
        }
        private void SetUsePeriodicSnapshotsExpr(Storage.BoolExpression value) {
            usePeriodicSnapshotsExpr = value;
        }
        private Properties2.PropertyInstance labelExpr;
        public Properties2.PropertyInstance GetLabelExpr() {
            return labelExpr;
        }
        private void SetLabelExpr(Properties2.PropertyInstance value) {
            labelExpr = value;
        }
        private Storage.BoolExpression defaultedResultsDataItemExpr;
        public Storage.BoolExpression GetDefaultedResultsDataItemExpr() {
            return defaultedResultsDataItemExpr;
        }
        private void SetDefaultedResultsDataItemExpr(Storage.BoolExpression value) {
            defaultedResultsDataItemExpr = value;
        }
        /// <summary>
        /// All construction work is done by the base element. The definition and scope are passed
        /// through unchanged.
        /// </summary>
        public StatisticElement(PeriodicStatisticElement definition, string name, Dorvetec.DorvetecEnums.ElementScope scope) : base(definition, name, scope) {
        }
        /// <summary>
        /// Takes ten consecutive slots starting at the index returned by the base binding. It
        /// returns the index just past them, so any further binding continues from there. The order
        /// of the assignments must match the order of the property group's slots, or every later
        /// slot lands in the wrong field.
        /// </summary>
        protected override int BindPropertyInstanceReferences(int index) {
            // The base class binds its slots first, so this element's slots start wherever the
            // base stops.
            index = base.BindPropertyInstanceReferences(index);
            // The explicit cast through object throws InvalidCastException if a slot holds a
            // different type than the field expects.
            this.SetStatisticTypeExpr((Storage.EnumGridProperty)(object)propertyGroup[index++]);
            this.SetTallyResultsSource((LogExpressions.ElementPropertyInstance)(object)propertyGroup[index++]);
            this.SetTimePersistentResultsSource((LogExpressions.ElementPropertyInstance)(object)propertyGroup[index++]);
            this.SetCountResultsSource((LogExpressions.ElementPropertyInstance)(object)propertyGroup[index++]);
            this.SetAnchorDateTypeExpr((Storage.EnumGridProperty)(object)propertyGroup[index++]);
            this.SetAnchorTimeExpr((Storage.RealExpression)(object)propertyGroup[index++]);
            this.SetObservationCountSource((Tables.RepeatGroup)(object)propertyGroup[index++]);
            this.SetUsePeriodicSnapshotsExpr((Storage.BoolExpression)(object)propertyGroup[index++]);
            // The label slot needs no cast, because the field has the group's element type.
            this.SetLabelExpr(propertyGroup[index++]);
            this.SetDefaultedResultsDataItemExpr((Storage.BoolExpression)(object)propertyGroup[index++]);
            // With a starting index of n, the method returns n plus the base's slots plus 10.
            return index;
        }
        /// <summary>
        /// A fresh run space is created per call and gets this element as its definition.
        /// </summary>
        public override LogExpressions.ElementRunSpace CreateElementRunSpace(Storage.ObjectRunSpace runSpace, App.Experiments.ModelRun modelRun) {
            return new StatisticRunSpace(runSpace, modelRun, this);
        }
        /// <summary>
        /// A fixed icon index that is the same for every instance.
        /// </summary>
        public override int IconIndex {
            get {
                return 24;
            }
        }
    }
}
