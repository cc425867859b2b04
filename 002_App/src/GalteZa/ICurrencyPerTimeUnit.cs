namespace GalteZa
{
    public interface ICurrencyPerTimeUnit : IUnitBase
    {
        /// <summary>
        /// A plain string, unlike the LengthUnit- and TimeUnit-typed members of sibling unit
        /// interfaces.
        /// </summary>
        string CurrencyPerTimeUnit { get; set; }
    }
}
