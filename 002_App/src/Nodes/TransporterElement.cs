/*
 * Model element for transporters. After the volume element's own bindings, it captures three
 * numeric expressions in a fixed order. For each run it builds a TransporterRunSpace, either
 * static with no entity pool or drawn from the given pool.
 */
namespace Nodes
{
	internal class TransporterElement : VolumeElement
	{
		private Storage.NumericExpression _travelModeLink;
		private Storage.NumericExpression _elementState;
		private Storage.NumericExpression _entityLink;

		public Storage.NumericExpression GetTravelModeLink() => _travelModeLink;

		public Storage.NumericExpression GetElementState() => _elementState;

		public Storage.NumericExpression GetEntityLink() => _entityLink;

		public TransporterElement(TransporterDefinition definition, string name, Dorvetec.DorvetecEnums.ElementScope scope) : base(definition, name, scope)
		{
		}

		/// <summary>
		/// Reads the three entries directly after those claimed by the base and returns the next
		/// free index. If the base returns 5, slots 5, 6 and 7 are read and 8 is returned, so the
		/// property group must list them in this order.
		/// </summary>
		protected override int BindPropertyInstanceReferences(int i)
		{
			i = base.BindPropertyInstanceReferences(i);

			this._travelModeLink = (Storage.NumericExpression)propertyGroup[i++];
			this._elementState = (Storage.NumericExpression)propertyGroup[i++];
			this._entityLink = (Storage.NumericExpression)propertyGroup[i++];
			return i;
		}

		public override LogExpressions.ElementRunSpace CreateElementRunSpace(Storage.ObjectRunSpace owner, App.Experiments.ModelRun samplePath)
		{
			return new TransporterRunSpace(owner, samplePath, this, null);
		}

		public override Textures.PopulationAgent CreateDynamicRunSpace(Storage.ObjectRunSpace owner, App.Experiments.ModelRun samplePath, Constraints.EntityPool procInstance)
		{
			return new TransporterRunSpace(owner, samplePath, this, procInstance);
		}
		#region ModelEntity Members

		public override Dorvetec.AutoCompleteChoiceType AutoCompleteChoiceType
		{
			get { return Dorvetec.AutoCompleteChoiceType.TransporterTypeInstance; }
		}

		public override Expressions2.ValueKind AutoCompleteChoiceIconIndex
		{
			get { return Expressions2.ValueKind.Value10; }
		}
		#endregion
	}
}
