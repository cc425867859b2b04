/*
 * Defines the tally-observation kind of log expression by filling in its base class's hooks: how
 * many expressions a definition holds, whether a name is taken, the warning and description texts,
 * and the XML element name. FromXml is the read entry point: it builds an expression only when the
 * reader is on the matching element, so callers can try it on any element and get null otherwise.
 */
using System.Xml;
using Dorvetec.DorvetecEnums;
using GalteZa;


namespace LogExpressions
{
    internal class TallyLogExpression : Properties2.LogExpressionBase
    {
        private const string XmlElementName = "TallyObservationLogExpression";

        public TallyLogExpression(Storage.ObjectDefinition definition) : base(definition) { }

        protected override int GetLogExpressionCount(Storage.ObjectDefinition y)
        {
            return y.GetNodeCollection().Count;
        }

        protected override bool HasNamedExpression(Storage.ObjectDefinition y, string z)
        {
            // Names are compared with ==, so this check is exact and case-sensitive, unlike the
            // String.Compare lookup the record uses for column names.
            return y.GetNodeCollection().Find(x => x.GetExpressionName() == z) != null;
        }

        protected override bool SupportsEvaluationType => false;

        protected override string WarningNomenPrefix => "TallyObservationLogExpression_";

        protected override string WarningHeading => Localization.ResourceStrings.TallyObservationLogExpressionWarningHeading();

        /// <summary>
        /// The expression's current name from GetExpressionName() is formatted into the localized
        /// warning text.
        /// </summary>
        protected override string WarningContent => string.Format(Localization.ResourceStrings.TallyObservationLogExpressionWarningContent(), GetExpressionName());
     
        protected override string ExpressionPropertyDescription => Localization.ResourceStrings.TallyObservationLogExpressionPropertyDescriptionExpression();

        protected override string LogExpressionXmlElement => XmlElementName;

        internal static TallyLogExpression FromXml(XmlReader reader, Xml.XmlReadContext context, Storage.ObjectDefinition definition)
        {
            if (reader.Name == XmlElementName)
            {
                // The definition creates the expression, which then reads its own content; on any
                // other element the reader is left untouched and null comes back.
                var dr = definition.CreateTallyLogExpression();
                dr.ReadXml(reader, context);
                return dr;
            }
            return null;
        }
    }
}
