namespace GalteZa
{
    /// <summary>
    /// Adds a settable unit type and a unit-type property name to a state definition.
    /// </summary>
    public interface IUnitizedStateDefinition : IStateDefinition
    {
        DorvetecUnitType UnitType { get; set; }
        string UnitTypeProperty { get; set; }
    }
}
