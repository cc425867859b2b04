/*
 * Holds a model's task log expressions and supplies the element name, XML factory and constructor
 * that the base collection needs. Insert, change and removal notices are forwarded to the model's
 * element publisher, which TaskLog subscribes to. When the collection has no model context, each
 * notice is skipped, and the removal notice then returns null instead of collected values.
 */
using LogExpressions;
using Storage;
using PropertyGrid;
using System.Xml;
using GalteZa;

namespace PeriodicStatistics
{
    /// <summary>
    /// The abstraction of the task log expression collection.
    /// </summary>
    /// <inheritdoc cref="ILogExpressions" />
    internal class TaskLogExpressionCollection : LogExpressionCollectionBase<TaskLogExpression>
    {
        public TaskLogExpressionCollection(ObjectDefinition model) : base(model)
        {
        }

        protected override string LogExpressionsXmlElement { get { return "TaskLogExpressions"; } }
        /// <summary>
        /// Passes this collection's own context as the model, so a loaded expression is created by
        /// the same model that holds the collection.
        /// </summary>
        protected override TaskLogExpression CreateFromXml(XmlReader reader, Xml.XmlReadContext settings) { return TaskLogExpression.ReadExpression(reader, settings, GetContext()); }
        protected override TaskLogExpression CreateLogExpression(ObjectDefinition model) { return new TaskLogExpression(model); }

        protected override void NotifyLogExpressionChanged(TaskLogExpression logExpression, int index)
        {
            GetContext()?.elementPublisherD.RemoveItem(logExpression, index);
        }

        protected override void NotifyLogExpressionInserted(TaskLogExpression logExpression, int property, object user_data)
        {
            GetContext()?.elementPublisherD.InsertItem(logExpression, property, user_data);
        }

        protected override object NotifyLogExpressionRemoved(TaskLogExpression logExpression)
        {
            return GetContext()?.elementPublisherD.RemoveAndCollectValue(logExpression);
        }
    }
}
