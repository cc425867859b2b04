/*
 * Defines a material usage log expression whose count and name checks read the definition's view
 * settings list and whose warning texts come from localized resource strings. Read builds one from
 * XML only when the reader sits on its element.
 */
namespace Experimentation
{
	using Localization;
	using Properties2;
	using Storage;
	using Xml;

	class MaterialUsageLogExpression : LogExpressionBase
	{
		const string ElementName = "MaterialUsageLogExpression";

		public MaterialUsageLogExpression(ObjectDefinition definition) : base(definition)
		{
		}

		protected override int GetLogExpressionCount(ObjectDefinition definition)
		{
			return definition.getViewSettings().Count;
		}

		protected override bool HasNamedExpression(ObjectDefinition definition, string name)
		{
			// Compares names exactly and case-sensitively, unlike the case-insensitive lookups in
			// MaterialUsageLog and MaterialUsageRecord.
			return definition.getViewSettings().Find(e => e.GetExpressionName() == name) != null;
		}

		/// <summary>
		/// Reports that an evaluation type is not supported; MaterialUsageRecord evaluates with the
		/// default type.
		/// </summary>
		protected override bool SupportsEvaluationType => false;

		protected override string WarningNomenPrefix => "MaterialUsageLogExpression_";
		protected override string WarningHeading => ResourceStrings.MaterialUsageLogExpressionWarningHeading();
		protected override string WarningContent => string.Format(ResourceStrings.MaterialUsageLogExpressionWarningContent(), GetExpressionName());
		protected override string ExpressionPropertyDescription => ResourceStrings.MaterialUsageLogExpressionPropertyDescriptionExpression();

		protected override string LogExpressionXmlElement => ElementName;

		internal static MaterialUsageLogExpression Read(System.Xml.XmlReader reader, XmlReadContext context, ObjectDefinition definition)
		{
			// Returns null without calling ReadXml when the reader is on another element.
			// Otherwise the definition creates the instance and it reads its own XML.
			if (reader.Name == ElementName)
			{
				MaterialUsageLogExpression expression = definition.CreateMaterialUsageLogExpression();
				expression.ReadXml(reader, context);
				return expression;
			}
			else
				return null;
		}
	}
}
