using System;
using System.Collections.Generic;

namespace DorvetecTypes
{
    /// <summary>
    /// The opened data of one geometry piece. Dispose releases the stream or map behind it.
    /// </summary>
    internal interface IGeometryPieceSourceData : IDisposable
    {
        GeometryType Type { get; }

        string MaterialName { get; }

        int NumVertices { get; }

        IEnumerable<PNTCVert> Vertices { get; }

        int NumSkeletalVertices { get; }

        IEnumerable<SkeletalVert> SkeletalVertices { get; }

        int NumTangents { get; }

        IEnumerable<Vector4> Tangents { get; }

        int NumIndices { get; }

        IEnumerable<ushort> Indices { get; }

        ushort GetIndex(int index);

        PNTCVert GetVertex(int index);
    }
}
