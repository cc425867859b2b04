/*
 * Supplies the state-observation specifics to the generic log-expression collection: its XML
 * element name, how to read and create an expression, and which publisher calls carry change,
 * insert and remove notices. When the collection has no context, notices are skipped and removal
 * returns null.
 */
namespace PeriodicStatistics {
internal class StateObservationExpressions : PropertyGrid.LogExpressionCollectionBase<LogExpressions.StateObservationExpression> {

		public StateObservationExpressions(Storage.ObjectDefinition definition) : base(definition) {
		}

		protected override string LogExpressionsXmlElement => "StateObservationLogExpressions";

		protected override LogExpressions.StateObservationExpression CreateFromXml(System.Xml.XmlReader reader, global::Xml.XmlReadContext context) {
			return LogExpressions.StateObservationExpression.Read(reader, context, this.GetContext());
		}

		protected override LogExpressions.StateObservationExpression CreateLogExpression(Storage.ObjectDefinition definition) {
			return new LogExpressions.StateObservationExpression(definition);
		}

		protected override void NotifyLogExpressionChanged(LogExpressions.StateObservationExpression expression, int index) {
			this.GetContext()?.elementPublisherK.RemoveItem(expression, index);
		}

		protected override void NotifyLogExpressionInserted(LogExpressions.StateObservationExpression expression, int index, object value) {
			this.GetContext()?.elementPublisherK.InsertItem(expression, index, value);
		}

		protected override object NotifyLogExpressionRemoved(LogExpressions.StateObservationExpression expression) {
			return this.GetContext()?.elementPublisherK.RemoveAndCollectValue(expression);
		}
	}
}
