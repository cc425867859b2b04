/*
 * Connects the inventory review expression collection to its definition. XML reading goes through
 * InventoryReviewLogExpression.Read, new items get the given definition, and insert, change and
 * remove notifications go to the definition's elementPublisherJ, which InventoryReviewLog
 * subscribes to. Without a context the notifications do nothing.
 */
namespace Allocation
{
	using Experimentation;
	using PropertyGrid;
	using Storage;
	using Xml;

	class InventoryReviewLogExpressions : LogExpressionCollectionBase<InventoryReviewLogExpression>
	{
		public InventoryReviewLogExpressions(ObjectDefinition definition) : base(definition)
		{
		}

		protected override string LogExpressionsXmlElement => "InventoryReviewLogExpressions";

		protected override InventoryReviewLogExpression CreateFromXml(System.Xml.XmlReader reader, XmlReadContext context)
		{
			return InventoryReviewLogExpression.Read(reader, context, GetContext());
		}

		protected override InventoryReviewLogExpression CreateLogExpression(ObjectDefinition definition)
		{
			return new InventoryReviewLogExpression(definition);
		}

		protected override void NotifyLogExpressionChanged(InventoryReviewLogExpression expression, int index)
		{
			GetContext()?.elementPublisherJ.RemoveItem(expression, index);
		}

		protected override void NotifyLogExpressionInserted(InventoryReviewLogExpression expression, int index, object state)
		{
			GetContext()?.elementPublisherJ.InsertItem(expression, index, state);
		}

		/// <summary>
		/// Returns whatever the publisher collects for the removed expression, or null when there
		/// is no context.
		/// </summary>
		protected override object NotifyLogExpressionRemoved(InventoryReviewLogExpression expression)
		{
			return GetContext()?.elementPublisherJ.RemoveAndCollectValue(expression);
		}
	}
}
