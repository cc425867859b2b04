/*
 * Holds the tally log expressions of one definition and gives its base class the XML element name,
 * a factory for new and XML-read expressions, and three notifications. Each notification forwards
 * to the owning definition's elementPublisherL, which raises the events the log subscribes to.
 * When GetContext() is null the notifications do nothing.
 */
using System.Xml;
using GalteZa;


namespace PeriodicStatistics
{
    internal class TallyLogExpressionCollection : PropertyGrid.LogExpressionCollectionBase<LogExpressions.TallyLogExpression>
    {
        public TallyLogExpressionCollection(Storage.ObjectDefinition definition) : base(definition)
        {
        }

        protected override string LogExpressionsXmlElement => "TallyObservationLogExpressions";

        /// <summary>
        /// Reading passes this collection's context as the definition for each expression built
        /// from XML.
        /// </summary>
        protected override LogExpressions.TallyLogExpression CreateFromXml(XmlReader y, Xml.XmlReadContext z) => LogExpressions.TallyLogExpression.FromXml(y, z, GetContext());
        protected override LogExpressions.TallyLogExpression CreateLogExpression(Storage.ObjectDefinition y)
        {
            return new LogExpressions.TallyLogExpression(y);
        }

        protected override void NotifyLogExpressionChanged(LogExpressions.TallyLogExpression y, int z)
        {
            GetContext()?.elementPublisherL.RemoveItem(y, z);
        }

        protected override void NotifyLogExpressionInserted(LogExpressions.TallyLogExpression y, int z, object aa)
        {
            GetContext()?.elementPublisherL.InsertItem(y, z, aa);
        }

        protected override object NotifyLogExpressionRemoved(LogExpressions.TallyLogExpression y)
        {
            // Returns whatever the publisher collects for the removed expression, or null when
            // there is no context.
            return GetContext()?.elementPublisherL.RemoveAndCollectValue(y);
        }
    }
}
