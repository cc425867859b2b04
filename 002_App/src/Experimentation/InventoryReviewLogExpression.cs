/*
 * Defines an inventory review log expression whose count and name checks read the definition's
 * task settings list and whose warning heading, content and property description come from
 * localized resource strings. Read builds one from XML only when the reader sits on its element.
 */
namespace Experimentation
{
	using Localization;
	using Properties2;
	using Storage;
	using Xml;

	class InventoryReviewLogExpression : LogExpressionBase
	{
		const string ElementName = "InventoryReviewLogExpression";

		public InventoryReviewLogExpression(ObjectDefinition definition) : base(definition)
		{
		}

		protected override int GetLogExpressionCount(ObjectDefinition definition)
		{
			return definition.getTaskSettings().Count;
		}

		protected override bool HasNamedExpression(ObjectDefinition definition, string name)
		{
			// Compares names exactly and case-sensitively, unlike the case-insensitive match used
			// when loading a log.
			return definition.getTaskSettings().Find(e => e.GetExpressionName() == name) != null;
		}

		protected override string WarningNomenPrefix => "InventoryReviewLogExpression_";
		protected override string WarningHeading => ResourceStrings.InventoryReviewLogExpressionWarningHeading();
		/// <summary>
		/// The expression's name fills the resource text's format placeholder.
		/// </summary>
		protected override string WarningContent => string.Format(ResourceStrings.InventoryReviewLogExpressionWarningContent(), GetExpressionName());
		protected override string ExpressionPropertyDescription => ResourceStrings.InventoryReviewLogExpressionPropertyDescriptionExpression();

		protected override string LogExpressionXmlElement => ElementName;

		/// <summary>
		/// Returns null without calling ReadXml when the reader is on another element. Otherwise
		/// the definition creates the instance, which reads its own XML.
		/// </summary>
		internal static InventoryReviewLogExpression Read(System.Xml.XmlReader reader, XmlReadContext context, ObjectDefinition definition)
		{
			if (reader.Name == ElementName)
			{
				InventoryReviewLogExpression expression = definition.CreateInventoryReviewLogExpression();
				expression.ReadXml(reader, context);
				return expression;
			}
			else
				return null;
		}
	}
}
