/*
 * Defines the log expression kind used for periodic state statistics. Counting and name lookups go
 * to the model's route collection, warnings are built from localized resource strings, and the XML
 * element name is shared by the base class and FromXml. FromXml creates instances through the
 * model and then reads their content.
 */
using System;
using System.Xml;

using Dorvetec.Utils;

using GalteZa.Extensions;

using Localization;
using Properties2;
using Xml;
using Storage;

namespace LogExpressions
{
    class PeriodicStateStatisticLogExpression : LogExpressionBase
    {
        const string XmlElementName = "PeriodicStateStatisticLogExpression";

        public PeriodicStateStatisticLogExpression(ObjectDefinition model) : base(model) { }

        #region Base overrides
        protected override int GetLogExpressionCount(ObjectDefinition model) { return model.GetRouteCollection().Count; }
        /// <summary>
        /// Names must match exactly, because this uses == on the expression name; a null from Find
        /// means the name is free.
        /// </summary>
        protected override bool HasNamedExpression(ObjectDefinition model, string name) { return model.GetRouteCollection().Find(e => e.GetExpressionName() == name) != null; }

        protected override string WarningNomenPrefix { get { return "PeriodicStateStatisticLogExpression_"; } }
        protected override string WarningHeading { get { return ResourceStrings.PeriodicStateStatisticLogExpressionWarningHeading(); } }
        /// <summary>
        /// The localized content is a format string whose placeholder receives this expression's
        /// current name.
        /// </summary>
        protected override string WarningContent { get { return String.Format(ResourceStrings.PeriodicStateStatisticLogExpressionWarningContent(), GetExpressionName()); } }

        protected override string ExpressionPropertyDescription { get { return ResourceStrings.PeriodicStateStatisticLogExpressionPropertyDescriptionExpression(); } }
        #endregion

        protected override string LogExpressionXmlElement { get { return XmlElementName; } }

        #region Serialization
        /// <summary>
        /// Returns null when the reader is not on this type's element, so a caller can try other
        /// element types. Otherwise the model creates the instance, which then reads its own XML
        /// content.
        /// </summary>
        internal static PeriodicStateStatisticLogExpression FromXml(System.Xml.XmlReader reader, XmlReadContext share_what_to_write, ObjectDefinition model)
        {
            if (reader.Name == XmlElementName)
            {
                var result = model.CreatePeriodicStateStatisticLogExpression();
                result.ReadXml(reader, share_what_to_write);
                return result;
            }
            return null;
        }
        #endregion
    }
}
