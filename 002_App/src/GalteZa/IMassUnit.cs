namespace GalteZa
{
    public interface IMassUnit : IUnitBase
    {
        /// <summary>
        /// Typed MassUnit, the same type used for the mass part of flow rates.
        /// </summary>
        MassUnit Mass { get; set; }
    }
}
