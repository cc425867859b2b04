/*
 * Two rate definitions that differ only in unit kind. The primary one fixes its unit type to
 * Volume and builds Volume run-space factories, and the secondary one does the same with Weight.
 */
using Bindings;
using Properties;
using Storage;

namespace Nodes
{
	internal class PrimaryUnitDefinition : RateObject
	{
		public PrimaryUnitDefinition(string name, bool flag1, bool flag2) : base(name, flag1, flag2)
		{
			this.SetUnitType(Dorvetec.DorvetecEnums.UnitType.Volume);
		}

		/// <summary>
		/// Each call makes a new factory bound to this definition and the given state table list.
		/// </summary>
		public override StateVariable2 CreateInstance(StateTableList states)
		{
			return new VolumeRunSpaceFactory(this, states);
		}
	}

	internal class SecondaryUnitDefinition : RateObject
	{
		public SecondaryUnitDefinition(string name, bool flag1, bool flag2) : base(name, flag1, flag2)
		{
			this.SetUnitType(Dorvetec.DorvetecEnums.UnitType.Weight);
		}

		public override StateVariable2 CreateInstance(StateTableList states)
		{
			return new WeightRunSpaceFactory(this, states);
		}
	}
}
