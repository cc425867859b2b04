namespace GalteZa
{
    public interface IControlValues
    {
        /// <summary>
        /// Values go in and out as strings, whatever kind of control the name refers to.
        /// </summary>
        string this[string controlName] { get; set; }
    }
}
