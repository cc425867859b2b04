namespace GalteZa
{
    public interface IRealState : IState
    {
        /// <summary>
        /// Value sits beside the StateValue inherited from IState; both are settable doubles.
        /// </summary>
        double Value { get; set; }
        string Name { get; }
        void SetLengthValue(double value, LengthUnit units);
        void SetMassRateValue(double value, MassUnit massUnits, TimeUnit timeUnits);
        void SetMassValue(double value, MassUnit units);
        void SetTimeValue(double value, TimeUnit units);
        void SetTravelAccelerationValue(double lengthValue, LengthUnit lengthUnits, TimeUnit timeUnits);
        void SetTravelRateValue(double lengthValue, LengthUnit lengthUnits, TimeUnit timeUnits);
        /// <summary>
        /// SetValue takes a LengthUnit and so has the same signature as SetLengthValue; use Value
        /// to set a plain number.
        /// </summary>
        void SetValue(double value, LengthUnit units);
        void SetVolumeRateValue(double value, VolumeUnit volumeUnits, TimeUnit timeUnits);
        void SetVolumeValue(double value, VolumeUnit units);
    }
}
