/*
 * Connects the material usage expression collection to its definition. XML reading goes through
 * MaterialUsageLogExpression.Read, new items get the given definition, and insert, change and
 * remove notifications go to the definition's elementPublisherI, which MaterialUsageLog subscribes
 * to. Without a context the notifications do nothing.
 */
namespace PeriodicStatistics
{
	using Experimentation;
	using PropertyGrid;
	using Storage;
	using Xml;

	class MaterialUsageLogExpressions : LogExpressionCollectionBase<MaterialUsageLogExpression>
	{
		public MaterialUsageLogExpressions(ObjectDefinition definition) : base(definition)
		{
		}

		protected override string LogExpressionsXmlElement => "MaterialUsageLogExpressions";

		protected override MaterialUsageLogExpression CreateFromXml(System.Xml.XmlReader reader, XmlReadContext context)
		{
			return MaterialUsageLogExpression.Read(reader, context, GetContext());
		}

		protected override MaterialUsageLogExpression CreateLogExpression(ObjectDefinition definition)
		{
			return new MaterialUsageLogExpression(definition);
		}

		protected override void NotifyLogExpressionChanged(MaterialUsageLogExpression expression, int index)
		{
			GetContext()?.elementPublisherI.RemoveItem(expression, index);
		}

		protected override void NotifyLogExpressionInserted(MaterialUsageLogExpression expression, int index, object state)
		{
			GetContext()?.elementPublisherI.InsertItem(expression, index, state);
		}

		/// <summary>
		/// Returns whatever the publisher collects for the removed expression, or null when there
		/// is no context.
		/// </summary>
		protected override object NotifyLogExpressionRemoved(MaterialUsageLogExpression expression)
		{
			return GetContext()?.elementPublisherI.RemoveAndCollectValue(expression);
		}
	}
}
