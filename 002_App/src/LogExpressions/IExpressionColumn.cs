using Localization;
using Properties2;
using Storage;
using System.Xml;

namespace LogExpressions
{
    /// <summary>
    /// A log expression of the task state log: a value logged into its own column for every task
    /// state record.
    /// </summary>
    internal class IExpressionColumn : LogExpressionBase
    {
        /// <summary>
        /// The XML element name. ReadExpression returns an expression only when the reader is on
        /// this element.
        /// </summary>
        private const string ElementName = "TaskStateLogExpression";

        public IExpressionColumn(ObjectDefinition model) : base(model)
        {
        }

        /// <summary>
        /// Counts and name checks go against the model's task state expression collection.
        /// </summary>
        protected override int GetLogExpressionCount(ObjectDefinition model)
        {
            return model.getStatisticsSettings().Count;
        }

        protected override bool HasNamedExpression(ObjectDefinition model, string expressionName)
        {
            return model.getStatisticsSettings().Find(lx => lx.GetExpressionName() == expressionName) != null;
        }

        protected override string WarningNomenPrefix => "TaskStateLogExpression_";
        protected override string WarningHeading => ResourceStrings.TaskStateLogExpressionWarningHeading();
        protected override string WarningContent => string.Format(ResourceStrings.TaskStateLogExpressionWarningContent(), GetExpressionName());
        protected override string ExpressionPropertyDescription => ResourceStrings.TaskStateLogExpressionPropertyDescriptionExpression();
        protected override string LogExpressionXmlElement { get { return ElementName; } }

        internal static IExpressionColumn ReadExpression(System.Xml.XmlReader reader, Xml.XmlReadContext settings, ObjectDefinition model)
        {
            if (reader.Name == ElementName)
            {
                IExpressionColumn expression = new IExpressionColumn(model);
                expression.ReadXml(reader, settings);
                return expression;
            }
            return null;
        }
    }
}
