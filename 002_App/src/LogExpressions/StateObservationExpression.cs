/*
 * Ties state-observation log expressions to the shared log-expression base. It counts expressions
 * and finds them by name in the owning definition's resource collection, supplies the localized
 * warning and property texts, and reads one expression from XML when the reader is on its element.
 */
namespace LogExpressions {
internal class StateObservationExpression : Properties2.LogExpressionBase {

		private const string ElementName = "StateObservationLogExpression";

		public StateObservationExpression(Storage.ObjectDefinition definition) : base(definition) {
		}

		protected override int GetLogExpressionCount(Storage.ObjectDefinition definition) {
			return definition.GetResourceCollection().Count;
		}

		protected override bool HasNamedExpression(Storage.ObjectDefinition definition, string name) {
			return (definition.GetResourceCollection().Find(expression => (expression.GetExpressionName() == name)) != null);
		}

		protected override string WarningNomenPrefix => "StateObservationLogExpression_";

		protected override string WarningHeading => global::Localization.ResourceStrings.StateObservationLogExpressionWarningHeading();

		/// <summary>
		/// The localized content is a format string, and its placeholder receives this expression's
		/// name.
		/// </summary>
		protected override string WarningContent => string.Format(global::Localization.ResourceStrings.StateObservationLogExpressionWarningContent(), this.GetExpressionName());

		protected override string ExpressionPropertyDescription => global::Localization.ResourceStrings.StateObservationLogExpressionPropertyDescriptionExpression();

		protected override string LogExpressionXmlElement => ElementName;

		internal static StateObservationExpression Read(System.Xml.XmlReader reader, global::Xml.XmlReadContext context, Storage.ObjectDefinition definition) {
			// Any other element yields null, and the caller has to handle that. The expression is
			// created through the definition before its XML is read.
			if ((reader.Name == ElementName)) {
				StateObservationExpression expression = definition.CreateStateObservationExpression();
				expression.ReadXml(reader, context);
				return expression;
			}
			return null;
		}
	}
}
