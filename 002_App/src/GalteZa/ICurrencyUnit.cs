namespace GalteZa
{
    public interface ICurrencyUnit : IUnitBase
    {
        /// <summary>
        /// A plain string, so the type itself enforces no set of allowed currencies.
        /// </summary>
        string Currency { get; set; }
    }
}
