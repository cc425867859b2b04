namespace DorvetecTypes
{
    /// <summary>
    /// One piece of a geometry, opened for reading with OpenData.
    /// </summary>
    internal interface IGeometryPieceSource
    {
        bool IsEmpty { get; }

        int ByteCount { get; }

        IGeometryPieceSourceData OpenData();
    }
}
