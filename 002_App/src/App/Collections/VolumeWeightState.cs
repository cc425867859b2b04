/*
 * Defines the volume and weight queue state type. It names four read-only parameters in a fixed
 * index order (Volume, Volume.Rate, Weight, Weight.Rate) together with their unit types. For each
 * container it creates a VolumeWeightStateInstance, which in turn creates a VolumeWeightRunSpace
 * for each element run space.
 */
using Dorvetec;
using DorvetecEnums = Dorvetec.DorvetecEnums;
using Dorvetec.Containers;
using Localization;

namespace App.Collections
{
    internal class VolumeWeightState : Definitions.QueueStateDefinition<Nodes.TravelingEntity>
    {
        public VolumeWeightState(string name, QueueStateType queueStateType = QueueStateType.Undefined)
            : base(name, queueStateType)
        {
        }

        public override Bindings.StateVariable2 CreateInstance(Properties.StateTableList container)
        {
            return new VolumeWeightStateInstance(this, container);
        }

        /// <summary>
        /// This static array is shared by every instance, and its order fixes the parameter ids
        /// used by the run space and by GetUnitTypeForParameter.
        /// </summary>
        private static Properties.NameValue[] parameters = new Properties.NameValue[]
        {
            new Properties.NameValue("Volume", ResourceStrings.QueueStateVolumeDescription()),
            new Properties.NameValue("Volume.Rate", ResourceStrings.QueueStateVolumeRateDescription()),
            new Properties.NameValue("Weight", ResourceStrings.QueueStateWeightDescription()),
            new Properties.NameValue("Weight.Rate", ResourceStrings.QueueStateWeightRateDescription())
        };

        public override Properties.NameValue[] Parameters
        {
            get
            {
                return parameters;
            }
        }

        internal override bool ParameterIsReadOnly(int paramId)
        {
            // Every id reports as read-only, including any handled by the base type.
            return true;
        }

        public override DorvetecEnums.UnitType GetUnitTypeForParameter(int param)
        {
            // Each index maps to the unit used when the matching value is formatted. Any index
            // above 3 goes to the base.
            switch (param)
            {
                case 0: return DorvetecEnums.UnitType.Volume;
                case 1: return DorvetecEnums.UnitType.VolumeRate;
                case 2: return DorvetecEnums.UnitType.Weight;
                case 3: return DorvetecEnums.UnitType.WeightRate;
                default: return base.GetUnitTypeForParameter(param);
            }
        }
    }
}
