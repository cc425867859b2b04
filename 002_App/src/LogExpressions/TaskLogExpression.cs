/*
 * Defines the task-log kind of log expression by supplying the task-specific settings the base
 * class asks for. Counting and name lookup go through the model's state collection, the warning
 * and property-description texts come from resource strings, and the XML element name is fixed.
 * ReadExpression is the loading entry point: it acts only when the reader sits on the matching
 * element, has the model create the expression, and then lets the base class read its contents.
 */
using Localization;
using Properties2;
using Storage;
using System.Xml;

namespace LogExpressions
{
    /// <summary>
    /// The log expression represents values to log into the log table in predefined columns per row. 
    /// </summary>
    internal class TaskLogExpression : LogExpressionBase
    {
        private const string ElementName = "TaskLogExpression";

        public TaskLogExpression(ObjectDefinition model) : base(model)
        {
        }

        protected override int GetLogExpressionCount(ObjectDefinition model)
        {
            return model.getStateCollection().Count;
        }

        protected override bool HasNamedExpression(ObjectDefinition model, string expressionName)
        {
            // The name match is exact and case-sensitive, unlike the case-insensitive name lookup
            // TaskLog.ReadBinary uses. It is true as soon as any expression in the collection has
            // the name.
            return model.getStateCollection().Find(lx => lx.GetExpressionName() == expressionName) != null;
        }

        protected override bool SupportsGanttShowInTooltips => true;
        protected override bool SupportsGanttShowInDropdowns => true;
        protected override string WarningNomenPrefix => "TaskLogExpression_";
        protected override string WarningHeading => ResourceStrings.TaskLogExpressionWarningHeading();
        /// <summary>
        /// The expression's current name is formatted into the resource text on every read, so the
        /// warning follows renames.
        /// </summary>
        protected override string WarningContent => string.Format(ResourceStrings.TaskLogExpressionWarningContent(), GetExpressionName());
        protected override string ExpressionPropertyDescription => ResourceStrings.TaskLogExpressionPropertyDescriptionExpression();
        protected override string LogExpressionXmlElement { get { return ElementName; } }

        internal static TaskLogExpression ReadExpression(System.Xml.XmlReader reader, Xml.XmlReadContext settings, ObjectDefinition model)
        {
            if (reader.Name == ElementName)
            {
                TaskLogExpression expression = model.CreateTaskLogExpression();
                expression.ReadXml(reader, settings);
                return expression;
            }
            // On any other element this returns null and leaves the reader untouched.
            return null;
        }
    }
}
