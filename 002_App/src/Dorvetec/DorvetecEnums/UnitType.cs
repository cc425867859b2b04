namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Values 1 to 12 are stored in files and cast to and from the API unit type, so their numbers are fixed. Other names are aliases of the same values.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum UnitType
    {
        Unspecified = 0,
        None = Unspecified,
        Undefined = Unspecified,
        Unitless = Unspecified,
        NoUnits = Unspecified,
        Time = 1,
        TimeUnit = Time,
        TravelRate = 2,
        Travel_Rate = TravelRate,
        Speed = TravelRate,
        Length = 3,
        Distance = Length,
        Currency = 4,
        Money = Currency,
        COST = Currency,
        CurrencyPerTimeUnit = 5,
        Currency_Per_Time = CurrencyPerTimeUnit,
        CurrencyPerTime = CurrencyPerTimeUnit,
        Volume = 6,
        Weight = 7,
        Mass = Weight,
        VolumeFlowRate = 8,
        Volume_Flow = VolumeFlowRate,
        VolumeRate = VolumeFlowRate,
        WeightFlowRate = 9,
        Mass_Flow = WeightFlowRate,
        MassFlowRate = WeightFlowRate,
        WeightRate = WeightFlowRate,
        TravelAcceleration = 10,
        Travel_Acceleration = TravelAcceleration,
        TravelAccel = TravelAcceleration,
        Acceleration = TravelAcceleration,
        Area = 11,
        AreaFlowRate = 12,
        AreaRate = AreaFlowRate,
        Entity = 13,
    }
}
