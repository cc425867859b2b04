/*
 * Holds typed references to the five properties of one OutputStatistic element and creates the run
 * space that evaluates them. The references are filled by position in
 * BindPropertyInstanceReferences; until that runs, every getter returns null because the setters
 * are private and called nowhere else.
 */
namespace App.Inventory
{
	using App.Experiments;
	using LogExpressions;
	using Properties2;
	using Dorvetec.DorvetecEnums;
	using Storage;
	internal class OutputStatisticInstance : ModelElement
	{
		private EnumGridProperty _unitTypeProperty;
		private NumericExpression _valueExpression;
		private PropertyInstance _dataSourceProperty;
		private PropertyInstance _categoryProperty;
		private PropertyInstance _dataItemProperty;

		public EnumGridProperty UnitTypeProperty()
		{
			return _unitTypeProperty;
		}

		private void SetUnitTypeProperty(EnumGridProperty value)
		{
			_unitTypeProperty = value;
		}

		public NumericExpression ValueExpression()
		{
			return _valueExpression;
		}

		private void SetValueExpression(NumericExpression value)
		{
			_valueExpression = value;
		}

		public PropertyInstance DataSourceProperty()
		{
			return _dataSourceProperty;
		}

		private void SetDataSourceProperty(PropertyInstance value)
		{
			_dataSourceProperty = value;
		}

		public PropertyInstance CategoryProperty()
		{
			return _categoryProperty;
		}

		private void SetCategoryProperty(PropertyInstance value)
		{
			_categoryProperty = value;
		}

		public PropertyInstance DataItemProperty()
		{
			return _dataItemProperty;
		}

		private void SetDataItemProperty(PropertyInstance value)
		{
			_dataItemProperty = value;
		}

		public OutputStatisticInstance(OutputStatisticElement definition, string name, ElementScope scope) : base(definition, name, scope)
		{
		}

		/// <summary>
		/// Reads five consecutive slots, starting where the base class stopped, in the order
		/// OutputStatisticElement added them. For example, if the base returns 3, this binds slots
		/// 3 to 7 and returns 8. If the order changes, the casts on the first two slots throw.
		/// </summary>
		protected override int BindPropertyInstanceReferences(int iProp)
		{
			iProp = base.BindPropertyInstanceReferences(iProp);
			this.SetUnitTypeProperty((EnumGridProperty)propertyGroup[iProp++]);
			this.SetValueExpression((NumericExpression)propertyGroup[iProp++]);
			this.SetDataSourceProperty(propertyGroup[iProp++]);
			this.SetCategoryProperty(propertyGroup[iProp++]);
			this.SetDataItemProperty(propertyGroup[iProp++]);
			return iProp;
		}

		/// <summary>
		/// Each model run gets its own run space, which reads this instance's properties when it
		/// initializes.
		/// </summary>
		public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace parent, ModelRun run)
		{
			return new OutputStatisticRunSpace(parent, run, this);
		}

		public override int IconIndex
		{
			get
			{
				return 7;
			}
		}
	}
}
