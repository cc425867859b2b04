/*
 * Keeps the resource log expressions of an object definition and forwards inserts and removals to
 * the context's elementPublisherA, dropping them when there is no context. When writing XML, the
 * selected element's expression name is stored in the OwnerGanttGroupingExpression attribute. When
 * reading, that attribute's value is returned as state, and AfterReadXml uses it to reselect the
 * first expression whose name matches, ignoring case. The state only reaches AfterReadXml after
 * ReadXmlAttributes has run.
 */
using System;
using System.Xml;

namespace Properties
{
    internal sealed class ExpressionPickupLog : PropertyGrid.LogExpressionCollectionBase<Tables.ResourceLogExpression>
    {
        public ExpressionPickupLog(Storage.ObjectDefinition definition)
            : base(definition)
        {
        }

        protected override Tables.ResourceLogExpression CreateLogExpression(Storage.ObjectDefinition definition)
        {
            return new Tables.ResourceLogExpression(definition);
        }

        /// <summary>
        /// With no context, the insert is not published.
        /// </summary>
        protected override void NotifyLogExpressionInserted(Tables.ResourceLogExpression expression, int index, object state)
        {
            this.GetContext()?.elementPublisherA.InsertItem(expression, index, state);
        }

        protected override object NotifyLogExpressionRemoved(Tables.ResourceLogExpression expression)
        {
            // Returns null when there is no context.
            return this.GetContext()?.elementPublisherA.RemoveAndCollectValue(expression);
        }

        protected override void NotifyLogExpressionChanged(Tables.ResourceLogExpression expression, int index)
        {
            this.GetContext()?.elementPublisherA.RemoveItem(expression, index);
        }

        protected override string LogExpressionsXmlElement
        {
            get
            {
                return "ResourceLogExpressions";
            }
        }

        protected override void WriteXmlAttributes(XmlWriter writer)
        {
            base.WriteXmlAttributes(writer);
            // The attribute is only written when an element is selected.
            if ((object)this.GetContext().getSelectedElement() != null)
            {
                global::Xml.XmlFormatter.WriteAttributeIfNotEmpty(writer, "OwnerGanttGroupingExpression", this.GetContext().getSelectedElement().GetExpressionName());
            }
        }

        protected override object ReadXmlAttributes(XmlReader reader)
        {
            string groupingName = null;
            // groupingName starts as null and changes only if the callback is invoked; it becomes
            // the state passed to AfterReadXml.
            global::Xml.XmlFormatter.ReadBoolAttribute(reader, "OwnerGanttGroupingExpression", new Action<string>(value => groupingName = value));
            return groupingName;
        }

        protected override Tables.ResourceLogExpression CreateFromXml(XmlReader reader, Xml.XmlReadContext context)
        {
            return Tables.ResourceLogExpression.ReadExpression(reader, context, this.GetContext());
        }

        protected override void AfterReadXml(object state)
        {
            var groupingName = (string)state;
            // If no expression's name matches, FirstOrDefault yields null, and null becomes the
            // selected element.
            this.GetContext().setSelectedElement(System.Linq.Enumerable.FirstOrDefault<Tables.ResourceLogExpression>((System.Collections.Generic.IEnumerable<Tables.ResourceLogExpression>)this.GetContext().getAnimationSettings(), new Func<Tables.ResourceLogExpression, bool>(expression => ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(expression.GetExpressionName(), groupingName))));
            base.AfterReadXml(state);
        }
    }
}
