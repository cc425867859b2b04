/*
 * Keeps a model's ordered transporter usage log expressions. It gives the base collection its XML
 * element name and a factory, and supplies hooks that pass insertions and removals to the model
 * context's element publisher, so listeners such as a usage log can update their columns.
 */
using System.Xml;

using PropertyGrid;
using Storage;
using Tables;
using Xml;

namespace ModelHelpers
{
    internal class TransporterLogExpressions : LogExpressionCollectionBase<TransporterLogExpression>
    {
        public TransporterLogExpressions(ObjectDefinition parentModel) : base(parentModel) { }

        protected override string LogExpressionsXmlElement => "TransporterUsageLogExpressions";

        protected override TransporterLogExpression CreateFromXml(XmlReader reader, XmlReadContext dz)
            => TransporterLogExpression.ReadFrom(reader, dz, GetContext());

        protected override TransporterLogExpression CreateLogExpression(ObjectDefinition parentModel) => new TransporterLogExpression(parentModel);

        protected override void NotifyLogExpressionChanged(TransporterLogExpression logExpression, int index) => GetContext()?.elementPublisherH.RemoveItem(logExpression, index);

        protected override void NotifyLogExpressionInserted(TransporterLogExpression logExpression, int index, object state) => GetContext()?.elementPublisherH.InsertItem(logExpression, index, state);

        /// <summary>
        /// The publisher's collected value for the removed expression is returned to the base
        /// collection; it is null when GetContext returns null.
        /// </summary>
        protected override object NotifyLogExpressionRemoved(TransporterLogExpression logExpression) => GetContext()?.elementPublisherH.RemoveAndCollectValue(logExpression);
    }
}
