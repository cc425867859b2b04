namespace GalteZa
{
    public interface IFunctionTableEntry
    {
        /// <summary>
        /// Fx and X are both settable, so entries can be edited in place.
        /// </summary>
        double Fx { get; set; }
        double X { get; set; }
    }
}
