/*
 * Defines one transporter usage log expression by filling in the base class's hooks: this log's
 * XML element name, warning texts and tooltip support, plus checks against the model's transporter
 * log expression list. ReadFrom turns the current XML element into an expression created through
 * the model, or gives null for any other element.
 */
using System.Xml;

using Localization;
using Properties2;
using Storage;
using Xml;

namespace Tables
{
    internal class TransporterLogExpression : LogExpressionBase
    {
        private const string ElementName = "TransporterUsageLogExpression";

        public TransporterLogExpression(ObjectDefinition parentModel) : base(parentModel) { }

        protected override int GetLogExpressionCount(ObjectDefinition model) => model.getResourceSettings().Count;

        /// <summary>
        /// Names are compared with plain ordinal equality, so names that differ only in case count
        /// as different here.
        /// </summary>
        protected override bool HasNamedExpression(ObjectDefinition model, string parameterName)
            => model.getResourceSettings().Find(logExpr => logExpr.GetExpressionName() == parameterName) != null;

        protected override bool SupportsGanttShowInTooltips => true;

        protected override string WarningNomenPrefix => "TransporterUsageLogExpression_";

        protected override string WarningHeading
        {
            get
            {
                return ResourceStrings.TransporterUsageLogExpressionWarningHeading();
            }
        }

        protected override string WarningContent
        {
            get
            {
                // The localized format string gets the expression's name as its argument.
                return string.Format(ResourceStrings.TransporterUsageLogExpressionWarningContent(), GetExpressionName());
            }
        }

        protected override string ExpressionPropertyDescription
        {
            get
            {
                return ResourceStrings.TransporterUsageLogExpressionPropertyDescriptionExpression();
            }
        }

        protected override string LogExpressionXmlElement => ElementName;

        internal static TransporterLogExpression ReadFrom(XmlReader reader, XmlReadContext dz, ObjectDefinition parentModel)
        {
            // The reader must already be on the element; nothing is read when the name does not
            // match.
            if (reader.Name == ElementName)
            {
                var newItem = parentModel.CreateTransporterUsageLogExpression();
                newItem.ReadXml(reader, dz);
                return newItem;
            }

            return null;
        }
    }
}
