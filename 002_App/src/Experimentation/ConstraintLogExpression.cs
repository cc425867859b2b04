/*
 * Defines the runtime log expression used by the constraint log and the list that owns such
 * expressions. The expression subclass gets its count and name checks from the owner's expression
 * store, and also supplies its warning texts and XML element name. The list subclass builds
 * expressions from XML or for an owner. It relays inserts, changes and removals to the owner's
 * element publisher, which the constraint log subscribes to.
 */
using System;
using System.Xml;
using Experimentation;
using Localization;
using Properties2;
using PropertyGrid;
using Storage;
using Xml;

namespace Experimentation
{
    internal class ConstraintExpression : LogExpressionBase
	{
		private const string ConstraintLogExpressionElement = "ConstraintLogExpression";

		public ConstraintExpression(ObjectDefinition owner) : base(owner)
		{
		}

        protected override int GetLogExpressionCount(ObjectDefinition owner)
        {
            // The count is taken from the owner's expression store, so the owner must not be null.
            return owner.getExpressionStore().Count;
        }

        protected override bool HasNamedExpression(ObjectDefinition owner, string name)
        {
            // Name matching here is exact and case-sensitive. This differs from the
            // case-insensitive matching used when reading binary logs.
            return owner.getExpressionStore().Find(e => e.GetExpressionName() == name) != null;
        }

        protected override bool SupportsGanttShowInTooltips
        {
            get { return true; }
        }

		protected override string WarningNomenPrefix
		{
            get { return "ConstraintLogExpression_"; }
		}

        protected override string WarningHeading
        {
            get { return ResourceStrings.ConstraintLogExpressionWarningHeading; }
        }

        protected override string WarningContent
        {
            get { return string.Format(ResourceStrings.ConstraintLogExpressionWarningContent, GetExpressionName()); }
        }

        protected override string ExpressionPropertyDescription
        {
            get { return ResourceStrings.ConstraintLogExpressionPropertyDescriptionExpression; }
        }

        protected override string LogExpressionXmlElement
        {
            get { return ConstraintLogExpressionElement; }
        }

        internal static ConstraintExpression ReadExpression(XmlReader xmlReader, XmlReadContext deserializer, ObjectDefinition owner)
		{
            // Only a ConstraintLogExpression element is read. Any other element returns null
            // without the reader being advanced.
            if (xmlReader.Name == ConstraintLogExpressionElement)
            {
                // The expression is created through the owner's factory rather than the
                // constructor, then filled from the XML.
                var expression = owner.CreateConstraintLogExpression();
                expression.ReadXml(xmlReader, deserializer);
				return expression;
			}

			return null;
		}
	}
}

namespace Allocation
{
    internal class ConstraintExpressionList : LogExpressionCollectionBase<ConstraintExpression>
    {
        public ConstraintExpressionList(ObjectDefinition owner) : base(owner)
        {
        }

        protected override string LogExpressionsXmlElement
        {
            get { return "ConstraintLogExpressions"; }
        }

        protected override ConstraintExpression CreateFromXml(XmlReader xmlReader, XmlReadContext deserializer)
        {
            return ConstraintExpression.ReadExpression(xmlReader, deserializer, GetContext());
        }

        protected override ConstraintExpression CreateLogExpression(ObjectDefinition owner)
        {
            return new ConstraintExpression(owner);
        }

        protected override void NotifyLogExpressionChanged(ConstraintExpression expression, int index)
        {
            // With no owner context, the null-conditional skips the publisher and nothing is sent.
            GetContext()?.elementPublisherG.RemoveItem(expression, index);
        }

        protected override void NotifyLogExpressionInserted(ConstraintExpression expression, int index, Object value)
        {
            // The insert carries a value to the publisher, and the constraint log's insert handler
            // reads that value back to refill records.
            GetContext()?.elementPublisherG.InsertItem(expression, index, value);
        }

        protected override Object NotifyLogExpressionRemoved(ConstraintExpression expression)
        {
            // Returns the value the publisher collects for the removed expression. It returns null
            // when there is no owner context.
            return GetContext()?.elementPublisherG.RemoveAndCollectValue(expression);
        }
    }
}
