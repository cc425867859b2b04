/*
 * Defines the capacity log's expression column by filling in LogExpressionBase's hooks.
 * Expressions are counted and found by exact name in the owner's data collection, and warnings,
 * the property description and the XML element name come from fixed strings. ReadExpression
 * creates an expression through the owner and reads it only when the reader is on this element.
 */
using System.Xml;
using Localization;
using Properties2;
using Storage;
using Xml;

namespace Tables
{
	class ResourceCapacityLogExpression : LogExpressionBase
	{
		private const string XmlElementName = "ResourceCapacityLogExpression";

		public ResourceCapacityLogExpression(ObjectDefinition resource)
			: base(resource)
		{
		}

		protected override int GetLogExpressionCount(ObjectDefinition owner)
		{
			return owner.getDataCollection().Count;
		}

		protected override bool HasNamedExpression(ObjectDefinition owner, string name)
		{
			// Exact, case-sensitive comparison, unlike the ignore-case lookup
			// ResourceCapacityRecord uses for columns.
			return owner.getDataCollection().Find(e => e.GetExpressionName() == name) != null;
		}

		protected override string WarningNomenPrefix
		{
			get { return "ResourceCapacityLogExpression_"; }
		}

		protected override string WarningHeading
		{
			get { return ResourceStrings.ResourceCapacityLogExpressionWarningHeading; }
		}

		protected override string WarningContent
		{
			// The warning text is formatted with this expression's current name.
			get { return string.Format(ResourceStrings.ResourceCapacityLogExpressionWarningContent, GetExpressionName()); }
		}

		protected override string ExpressionPropertyDescription
		{
			get { return ResourceStrings.ResourceCapacityLogExpression_PropertyDescription_Expression; }
		}

		protected override string LogExpressionXmlElement
		{
			get { return XmlElementName; }
		}

		internal static ResourceCapacityLogExpression ReadExpression(XmlReader reader, XmlReadContext scopedENames, ObjectDefinition owner)
		{
			if (reader.Name == XmlElementName)
			{
				// The owner creates the instance and ReadXml then fills it; any other element
				// returns null without reading.
				ResourceCapacityLogExpression expr = owner.CreateResourceCapacityLogExpression();
				expr.ReadXml(reader, scopedENames);
				return expr;
			}
			return null;
		}

	}
}
