/*
 * Builds a list-format property definition whose instances reference a table column, and supplies
 * the choices offered for it. The value provider walks every bound table of an object definition
 * and collects each numeric property as a "Table.Property" string. It sorts them and puts the
 * definition's NullString first when that is set. A separate holder pairs a bound table, a run
 * space and a property definition.
 */
using System.Collections.Generic;
using AllocationModel;
using Bindings;
using Localization;
using ModelElements;
using Properties2;
using Storage;
using Tables;
using ValueProviders;

namespace Tables
{
	[Dorvetec.Containers.PropertyDefinitionName("TableAndColumnProperty")]
	internal class TableAndColumnPropertyDefinition : PropertyDefinition
	{
		public TableAndColumnPropertyDefinition(string name) : base(name)
		{

			// The default and the provider's leading entry both use NullString, so the default is
			// one of the offered values.
			this.DefaultString = NullString;
			this.DataFormat = Dorvetec.DataFormat.List;

		}

		public override PropertyInstance CreateInstance(TableRow context)
		{

			return new TableColumnReference(this, context);
		}

		public override string GetGridObjectClassName()
		{

			return ResourceStrings.TableArrivalPropertyClassName();
		}

		public override string GetGridObjectDescription()
		{

			return ResourceStrings.TableArrivalPropertyClassDescription();
		}

		/// <summary>
		/// Each access builds a new provider.
		/// </summary>
		internal override IValueLookup ValueProvider =>
			new TableColumnValueProvider(NullString);
	}
}

namespace Descriptors
{
	internal class NodeBinding
	{
		public readonly BoundTable Node;
		public readonly ObjectRunSpace Context;
		public readonly PropertyDefinition Property;

		public NodeBinding(BoundTable node, ObjectRunSpace context, PropertyDefinition property)
		{
			this.Node = node;
			this.Context = context;
			this.Property = property;
		}
	}
}

namespace ValueProviders
{
	internal class TableColumnValueProvider : IValueLookup
	{
		private readonly string _nullString;

		public TableColumnValueProvider(string nullString) => _nullString = nullString;
		public string[] GetValuesUnder(Storage.ObjectDefinition element)
		{
			List<string> foundValues = new List<string>();
			// A null element yields null, not an empty array.
			if (element == null) return null;

			foreach (BoundTable dataTableList in element.GetScheduleHelper())
			{
				dataTableList.GetModel().ForEachProperty(delegate (PropertyDefinition propDef)
				{
					// Only NumericProperty definitions, including subclasses, are listed; other
					// properties are skipped.
					if (propDef is NumericProperty)
						foundValues.Add(dataTableList.Name + "." + propDef.Name);
				});
			}

			// Sorting comes before the insert so the null entry stays at index 0, e.g.
			// ["T2.Rate","T1.Qty"] becomes [NullString, "T1.Qty", "T2.Rate"].
			foundValues.Sort();
			if (_nullString != null)
				foundValues.Insert(0, _nullString);
			return foundValues.ToArray();
		}

	}
}
