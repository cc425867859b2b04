namespace GalteZa
{
    public interface ILengthUnit : IUnitBase
    {
        /// <summary>
        /// A typed LengthUnit, not free text as in the currency interfaces.
        /// </summary>
        LengthUnit Length { get; set; }
    }
}
