namespace GalteZa
{
    public interface IStatePropertyDefaultIndex
    {
        /// <summary>
        /// Dimension is read-only; only the default value text can change.
        /// </summary>
        int Dimension { get; }
        string DefaultIndexValue { get; set; }
    }
}
