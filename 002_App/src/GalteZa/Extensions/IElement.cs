namespace GalteZa.Extensions
{
    /// <summary>
    /// Runtime object created by an add-in element definition.
    /// </summary>
    public interface IElement
    {
        void Initialize();
        void Shutdown();
    }
}
