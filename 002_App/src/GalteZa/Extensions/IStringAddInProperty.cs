namespace GalteZa.Extensions
{
    public interface IStringAddInProperty : IAddInProperty
    {
        /// <summary>
        /// Settable after AddStringProperty hands back this handle.
        /// </summary>
        bool IsMultiLine { get; set; }
    }
}
