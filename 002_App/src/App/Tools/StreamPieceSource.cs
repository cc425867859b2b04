/*
 * Describes a geometry piece stored in the owner's binary data file by its index, vertex count and
 * skeletal vertex format, and opens its data on demand. ReadOffsets walks that file once to find
 * where each piece's main, skeletal and tangent blocks start. OpenData asks the owner, which must
 * be a MeshXmlReader, for a new stream and the piece's offsets, and wraps them in a
 * StreamPieceData. A piece with no vertices opens as a fixed unit quad instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using App.Geometry;
using Support;
using DorvetecTypes;

namespace App.Tools
{
    internal class StreamPieceSource : GeometryPieceSource
    {
        /// <summary>
        /// Fixed data for a piece with zero vertices: a 1 × 1 square in the XZ plane, centred on
        /// the origin, facing +Y and white, with texture coordinates on its corners. It has no
        /// material, no tangents and no skeletal vertices.
        /// </summary>
        private class QuadPieceData : IGeometryPieceSourceData
        {
            private static readonly List<PNTCVert> QuadVertices;

            private static readonly List<ushort> QuadIndices;

            public GeometryType Type
            {
                get
                {
                    return GeometryType.Triangles;
                }
            }

            public string MaterialName
            {
                get
                {
                    return null;
                }
            }

            public int NumVertices
            {
                get
                {
                    return QuadVertices.Count;
                }
            }

            public IEnumerable<PNTCVert> Vertices
            {
                get
                {
                    return QuadVertices;
                }
            }

            public int NumSkeletalVertices
            {
                get
                {
                    return 0;
                }
            }

            public IEnumerable<SkeletalVert> SkeletalVertices
            {
                get
                {
                    // Returns null rather than an empty sequence, so callers should go by
                    // NumSkeletalVertices.
                    return null;
                }
            }

            public int NumTangents
            {
                get
                {
                    return 0;
                }
            }

            public IEnumerable<Vector4> Tangents
            {
                get
                {
                    return Enumerable.Empty<Vector4>();
                }
            }

            public int NumIndices
            {
                get
                {
                    return QuadIndices.Count;
                }
            }

            public IEnumerable<ushort> Indices
            {
                get
                {
                    return QuadIndices;
                }
            }

            static QuadPieceData()
            {
                QuadVertices = new List<PNTCVert>
                    {
                        new PNTCVert(new Vector3(-0.5, 0.0, -0.5), Vector3.UNIT_Y, ColourValue.White, new Vector2(0.0, 0.0)),
                        new PNTCVert(new Vector3(0.5, 0.0, -0.5), Vector3.UNIT_Y, ColourValue.White, new Vector2(1.0, 0.0)),
                        new PNTCVert(new Vector3(0.5, 0.0, 0.5), Vector3.UNIT_Y, ColourValue.White, new Vector2(1.0, 1.0)),
                        new PNTCVert(new Vector3(-0.5, 0.0, 0.5), Vector3.UNIT_Y, ColourValue.White, new Vector2(0.0, 1.0))
                    };
                // The two triangles, over corners 2-1-0 and 0-3-2, split the square along its 0-2
                // diagonal.
                QuadIndices = new List<ushort> { 2, 1, 0, 0, 3, 2 };
            }

            public ushort GetIndex(int y)
            {
                return QuadIndices[y];
            }

            public PNTCVert GetVertex(int y)
            {
                return QuadVertices[y];
            }

            public void Dispose()
            {
            }
        }
        private readonly int vertexCount;

        private readonly int pieceIndex;

        private readonly int skeletalFormat;

        /// <summary>
        /// True for a zero vertex count, even though OpenData still returns the quad in that case.
        /// </summary>
        public override bool IsEmpty
        {
            get
            {
                return vertexCount == 0;
            }
        }

        public override int ByteCount
        {
            get
            {
                // Derived from the vertex count alone, at 2 bytes per vertex for the index part;
                // 100 vertices give 100 × PNTCVert.ByteSize + 200.
                return vertexCount * PNTCVert.ByteSize + vertexCount * 2;
            }
        }

        /// <summary>
        /// Returns, for each piece, the absolute offsets of its main block, skeletal block and
        /// tangent block. The last two lists are null when their section is absent from the file.
        /// </summary>
        public static Tuple<List<int>, List<int>, List<int>> ReadOffsets(Stream stream, int pieceCount, int vertexFormat)
        {
            List<int> primaryOffsets = new List<int>(pieceCount);
            List<int> skeletalOffsets = null;
            List<int> tangentOffsets = null;
            byte[] buffer = new byte[4];
            // The first piece starts at byte 8. Each piece holds a type, a vertex count, the
            // vertices, an index count and 16-bit indices. With S bytes per vertex, a first piece
            // of 3 vertices and 6 indices starts at 8, and the next piece at 8 + 4 + 4 + 3S + 4 +
            // 12.
            int offset = 8;
            for (int i = 0; i < pieceCount; i++)
            {
                primaryOffsets.Add(offset);
                offset += 4;
                stream.Position = offset;
                StreamExtensions.ReadFully(stream, buffer);
                int pieceVertexCount = BitConverter.ToInt32(buffer, 0);
                offset += 4;
                offset += pieceVertexCount * VertexReader.PntcVertexSize;
                stream.Position = offset;
                StreamExtensions.ReadFully(stream, buffer);
                int indexCount = BitConverter.ToInt32(buffer, 0);
                offset += 4;
                offset += indexCount * 2;
            }
            // A section is read only if bytes remain past the end of the main blocks. It begins
            // with a 32-bit length whose bytes are skipped, followed by one count-prefixed block
            // per piece. A single trailing section is always taken as the skeletal one.
            if (stream.Position < stream.Length && offset < stream.Length)
            {
                stream.Position = offset;
                StreamExtensions.ReadFully(stream, buffer);
                int skeletalHeaderLength = BitConverter.ToInt32(buffer, 0);
                offset += 4 + skeletalHeaderLength;
                for (int j = 0; j < pieceCount; j++)
                {
                    if (skeletalOffsets == null)
                    {
                        skeletalOffsets = new List<int>(pieceCount);
                    }
                    skeletalOffsets.Add(offset);
                    stream.Position = offset;
                    StreamExtensions.ReadFully(stream, buffer);
                    int skeletalVertexCount = BitConverter.ToInt32(buffer, 0);
                    offset += 4;
                    // Block size depends on the skeletal vertex format passed in, so that format
                    // must match the file.
                    offset += skeletalVertexCount * VertexReader.GetSkeletalVertexSize(vertexFormat);
                }
            }
            if (stream.Position < stream.Length && offset < stream.Length)
            {
                stream.Position = offset;
                StreamExtensions.ReadFully(stream, buffer);
                int tangentHeaderLength = BitConverter.ToInt32(buffer, 0);
                offset += 4 + tangentHeaderLength;
                for (int k = 0; k < pieceCount; k++)
                {
                    if (tangentOffsets == null)
                    {
                        tangentOffsets = new List<int>(pieceCount);
                    }
                    tangentOffsets.Add(offset);
                    stream.Position = offset;
                    StreamExtensions.ReadFully(stream, buffer);
                    int tangentCount = BitConverter.ToInt32(buffer, 0);
                    offset += 4;
                    offset += tangentCount * VertexReader.Vector4Size;
                }
            }
            return Tuple.Create(primaryOffsets, skeletalOffsets, tangentOffsets);
        }

        public override IGeometryPieceSourceData OpenData()
        {
            // Zero vertices go straight to the quad without touching the file.
            if (vertexCount == 0)
            {
                return new QuadPieceData();
            }
            // Each call opens a new stream, which the returned StreamPieceData owns and closes on
            // Dispose, so callers must dispose it. StreamPieceData treats a negative skeletal or
            // tangent offset as an absent block.
            Stream stream = OpenStream();
            return new StreamPieceData(this, stream, GetPrimaryOffset(), GetSecondaryOffset(), GetTertiaryOffset(), skeletalFormat);
        }

        private Stream OpenStream()
        {
            // The as-cast gives null for any other owner type, and the call then throws.
            return (GetOwner() as MeshXmlReader).OpenDataStream();
        }

        private int GetPrimaryOffset()
        {
            return (GetOwner() as MeshXmlReader).GetPrimaryOffset(pieceIndex);
        }

        private int GetSecondaryOffset()
        {
            return (GetOwner() as MeshXmlReader).GetSecondaryOffset(pieceIndex);
        }

        private int GetTertiaryOffset()
        {
            return (GetOwner() as MeshXmlReader).GetTertiaryOffset(pieceIndex);
        }

        public int GetPieceCount()
        {
            return GetOwner().PieceCount();
        }

        /// <summary>
        /// z becomes the piece index used for the owner's offset lookups, aa the vertex count, and
        /// ab the skeletal vertex format handed to StreamPieceData.
        /// </summary>
        public StreamPieceSource(MeshXmlReader y, int z, int aa, int ab) : base(y)
        {
            pieceIndex = z;
            vertexCount = aa;
            skeletalFormat = ab;
        }
    }
}
