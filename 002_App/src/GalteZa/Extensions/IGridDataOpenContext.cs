namespace GalteZa.Extensions
{
    /// <summary>
    /// Context given to a grid data provider when it opens data.
    /// </summary>
    public interface IGridDataOpenContext
    {
    }
}
