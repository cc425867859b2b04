namespace GalteZa.Extensions
{
    /// <summary>
    /// A grid data provider whose sources are files.
    /// </summary>
    public interface IGridDataProviderWithFiles : IGridDataProvider
    {
    }
}
