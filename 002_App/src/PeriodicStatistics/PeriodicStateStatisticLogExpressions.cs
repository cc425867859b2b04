/*
 * A collection of periodic state statistic log expressions tied to a model. It creates and parses
 * its items and passes inserts, removals and changes on to the model's element publisher. Because
 * of the null-conditional calls, no notification is sent when there is no model context. The value
 * returned on removal is what the publisher collected, and it travels with the change so records
 * can have their results restored.
 */
using System.Xml;
using Dorvetec.Utils;
using PropertyGrid;
using Storage;
using LogExpressions;
using Xml;
using GalteZa;
using GalteZa.Extensions;

namespace PeriodicStatistics
{
    class PeriodicStateStatisticLogExpressions : LogExpressionCollectionBase<PeriodicStateStatisticLogExpression>
    {
        public PeriodicStateStatisticLogExpressions(ObjectDefinition model) : base(model) { }

        protected override PeriodicStateStatisticLogExpression CreateLogExpression(ObjectDefinition model) { return new PeriodicStateStatisticLogExpression(model); }
        protected override void NotifyLogExpressionInserted(PeriodicStateStatisticLogExpression expression, int index, object old_value) { this.GetContext()?.elementPublisherN.InsertItem(expression, index, old_value); }
        protected override object NotifyLogExpressionRemoved(PeriodicStateStatisticLogExpression expression) { return this.GetContext()?.elementPublisherN.RemoveAndCollectValue(expression); }
        protected override void NotifyLogExpressionChanged(PeriodicStateStatisticLogExpression expression, int expression_index) { this.GetContext()?.elementPublisherN.RemoveItem(expression, expression_index); }
        protected override string LogExpressionsXmlElement { get { return "PeriodicStateStatisticLogExpressions"; } }

        /// <summary>
        /// Parsing uses the collection's own context as the model. FromXml returns null for
        /// elements of other names.
        /// </summary>
        protected override PeriodicStateStatisticLogExpression CreateFromXml(XmlReader reader, XmlReadContext share_what_to_write) { return PeriodicStateStatisticLogExpression.FromXml(reader, share_what_to_write, this.GetContext()); }
    }
}
