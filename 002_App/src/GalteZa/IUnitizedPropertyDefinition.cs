namespace GalteZa
{
    public interface IUnitizedPropertyDefinition : IPropertyDefinition
    {
        /// <summary>
        /// UnitTypeProperty is a string set alongside the typed UnitType; both are settable.
        /// </summary>
        DorvetecUnitType UnitType { get; set; }
        string UnitTypeProperty { get; set; }
    }
}
