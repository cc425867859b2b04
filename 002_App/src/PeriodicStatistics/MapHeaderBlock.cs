using LogExpressions;
using Storage;
using PropertyGrid;
using System.Xml;
using GalteZa;

namespace PeriodicStatistics
{
    /// <summary>
    /// The task state log expressions of a model.
    /// </summary>
    /// <inheritdoc cref="ILogExpressions" />
    internal class MapHeaderBlock : LogExpressionCollectionBase<IExpressionColumn>
    {
        /// <summary>
        /// Wires expression changes to the model's task state expression events. Each hook does
        /// nothing when there is no context.
        /// </summary>
        public MapHeaderBlock(ObjectDefinition model) : base(model)
        {
        }

        /// <summary>
        /// The expressions of the session's model; a collection without a session stands alone,
        /// as when stored results are read back.
        /// </summary>
        public MapHeaderBlock(App.Experiments.ModelSession session) : this(session?.GetObjectDefinition())
        {
        }

        protected override string LogExpressionsXmlElement { get { return "TaskStateLogExpressions"; } }
        protected override IExpressionColumn CreateFromXml(XmlReader reader, Xml.XmlReadContext settings) { return IExpressionColumn.ReadExpression(reader, settings, GetContext()); }
        protected override IExpressionColumn CreateLogExpression(ObjectDefinition model) { return new IExpressionColumn(model); }

        /// <summary>
        /// A change is raised as RemoveItem, which the task state log handles by deleting the
        /// stored values.
        /// </summary>
        protected override void NotifyLogExpressionChanged(IExpressionColumn logExpression, int index)
        {
            GetContext()?.elementPublisherE.RemoveItem(logExpression, index);
        }

        protected override void NotifyLogExpressionInserted(IExpressionColumn logExpression, int property, object user_data)
        {
            GetContext()?.elementPublisherE.InsertItem(logExpression, property, user_data);
        }

        /// <summary>
        /// Returns the values collected from the records, handed back at insert time to restore
        /// them.
        /// </summary>
        protected override object NotifyLogExpressionRemoved(IExpressionColumn logExpression)
        {
            return GetContext()?.elementPublisherE.RemoveAndCollectValue(logExpression);
        }
    }
}
