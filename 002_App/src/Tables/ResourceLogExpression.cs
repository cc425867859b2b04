/*
 * A resource usage log expression that counts and looks up names in the parent's expression list.
 * It enables the three Gantt display options and supplies its own warning texts, property
 * description and XML element name.
 */
using System.Xml;
using Localization;
using GalteZa;

namespace Tables
{
    internal class ResourceLogExpression : Properties2.LogExpressionBase
    {
        public ResourceLogExpression(Storage.ObjectDefinition parent) : base(parent)
        {
        }

        protected override int GetLogExpressionCount(Storage.ObjectDefinition parent)
        {
            // Counts every expression in the parent's list.
            return parent.getAnimationSettings().Count;
        }

        protected override bool HasNamedExpression(Storage.ObjectDefinition parent, string id)
        {
            // Exact, case-sensitive name comparison.
            return parent.getAnimationSettings().Find(u => u.GetExpressionName() == id) != null;
        }

        protected override bool SupportsGanttDisplayType => true;
        protected override bool SupportsGanttShowInTooltips => true;
        protected override bool SupportsGanttShowInDropdowns => true;
        protected override string WarningNomenPrefix => "ResourceUsageLogExpression_";
        protected override string WarningHeading => ResourceStrings.ResourceUsageLogExpressionWarningHeading;
        protected override string WarningContent => string.Format(ResourceStrings.ResourceUsageLogExpressionWarningContent, GetExpressionName());
        protected override string ExpressionPropertyDescription => ResourceStrings.ResourceUsageLogExpression_PropertyDescription_Expression;
        protected override string LogExpressionXmlElement => XmlElementName;

        private const string XmlElementName = "ResourceLogExpression";

        internal static ResourceLogExpression ReadExpression(XmlReader reader, Xml.XmlReadContext ctx, Storage.ObjectDefinition parent)
        {
            // Returns null without reading when the reader is not on this element; otherwise the
            // parent creates the expression, which then reads its own content.
            if (reader.Name == XmlElementName)
            {
                var se = parent.CreateResourceLogExpression();
                se.ReadXml(reader, ctx);
                return se;
            }
            return null;
        }
    }
}
