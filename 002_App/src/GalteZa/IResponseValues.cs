namespace GalteZa
{
    public interface IResponseValues
    {
        /// <summary>
        /// Read-only lookup by response name; there is no setter.
        /// </summary>
        double this[string responseName] { get; }
    }
}
