/*
 * Runtime element for a Storage definition that caches two of its bound properties, a grid
 * property and a numeric expression, and creates a StorageRunSpace for each run.
 */
namespace Storage
{
	using App.Experiments;
	using LogExpressions;

	/// <summary>
	/// Runtime instance that represents Storage definition.
	/// </summary>
	internal class StorageElement : ModelElement
	{
		[System.Runtime.CompilerServices.SpecialName]
		public EnumGridProperty Queue()
		{
			return queue;
		}

		private EnumGridProperty queue;
		[System.Runtime.CompilerServices.SpecialName]
		private void SetQueue(EnumGridProperty value)
		{
			queue = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public NumericExpression SelectionCondition()
		{
			return selectionCondition;
		}

		private NumericExpression selectionCondition;
		[System.Runtime.CompilerServices.SpecialName]
		private void SetSelectionCondition(NumericExpression value)
		{
			selectionCondition = value;
		}

		public StorageElement(StorageDefinition definition, string name, Dorvetec.DorvetecEnums.ElementScope scope) : base(definition, name, scope)
		{
		}

		/// <summary>
		/// Reads the two slots right after those the base class consumed and returns the advanced
		/// index; if the properties sit in a different order, the casts throw.
		/// </summary>
		protected override int BindPropertyInstanceReferences(int index)
		{
			index = base.BindPropertyInstanceReferences(index);

			SetQueue((EnumGridProperty)this.propertyGroup[index++]);
			SetSelectionCondition((NumericExpression)this.propertyGroup[index++]);

			return index;
		}

		/// <summary>
		/// Each call builds a new run space tied to this element.
		/// </summary>
		public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace objectRunSpace, ModelRun modelRun)
		{
			return new StorageRunSpace(objectRunSpace, modelRun, this);
		}

		public override int IconIndex => 15;
	}
}
