/*
 * Reads one stored geometry piece straight from a binary stream. The piece is laid out as a 32-bit
 * geometry type, a 32-bit vertex count, the packed vertices, a 32-bit index count and then 16-bit
 * indices, with optional skeletal and tangent blocks that each start with their own 32-bit count.
 * The constructor reads only the counts, and the enumerable properties re-seek the shared stream
 * and decode on demand. GetIndex and GetVertex give random access, preferring a lazily created
 * memory-mapped view of the file and falling back to seeking. Dispose releases the view, the
 * mapping and the stream, which this object owns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using Support;
using DorvetecTypes;

namespace App.Geometry
{
    internal sealed class StreamPieceData : IGeometryPieceSourceData
    {
        /// <summary>
        /// Mirrors one stored vertex so the view accessor can fill it directly from raw bytes in
        /// declaration order. Reordering the fields would scramble positions, normals, texture
        /// coordinates and colour.
        /// </summary>
        private struct RawVertex
        {
            public float PositionX;

            public float PositionY;

            public float PositionZ;

            public float NormalX;

            public float NormalY;

            public float NormalZ;

            public float U;

            public float V;

            public uint ColourArgb;

            public static readonly RawVertex EmptyVertex = new RawVertex
            {
                PositionX = 0f,
                PositionY = 0f,
                PositionZ = 0f,
                NormalX = 0f,
                NormalY = 0f,
                NormalZ = 0f,
                U = 0f,
                V = 0f,
                ColourArgb = 0u
            };
        }
        /// <summary>
        /// Shared by every enumerator and by the stream fallback of GetIndex and GetVertex. Each
        /// sets Position only when it starts reading, so consume one sequence at a time instead of
        /// interleaving two over the same instance.
        /// </summary>
        private readonly Stream dataStream;

        /// <summary>
        /// Absolute stream position of the skeletal block's count, or negative when the piece has
        /// none; tangentDataOffset follows the same rule.
        /// </summary>
        private readonly int skeletalDataOffset;

        private readonly int pieceOffset;

        private readonly int tangentDataOffset;

        private readonly GeometryType geometryType;

        private readonly int skeletalVertexCount;

        private readonly int vertexCount;

        private readonly int tangentCount;

        private readonly int indexCount;

        private readonly GeometryPieceSource source;

        private readonly int skeletalVertexFormat;

        /// <summary>
        /// Process-wide switch, checked only on the first random-access call of each instance.
        /// Turning it off later does not drop a view that already exists.
        /// </summary>
        public static bool UseMemoryMapping = true;

        private MemoryMappedFile mappedFile;

        private MemoryMappedViewAccessor viewAccessor;

        /// <summary>
        /// Set before the mapping is tried, so a failed attempt is not repeated and later calls go
        /// straight to the stream.
        /// </summary>
        private bool mappingAttempted;

        public GeometryType Type
        {
            get
            {
                return geometryType;
            }
        }

        public string MaterialName
        {
            get
            {
                return source.GetMaterialName();
            }
        }

        public int NumVertices
        {
            get
            {
                return vertexCount;
            }
        }

        public IEnumerable<PNTCVert> Vertices
        {
            get
            {
                // Skips the geometry type and vertex count to land on the first vertex.
                dataStream.Position = pieceOffset + 4 + 4;
                for (int i = 0; i < vertexCount; i++)
                {
                    yield return VertexReader.ReadPntcVertex(dataStream);
                }
            }
        }

        public int NumSkeletalVertices
        {
            get
            {
                return skeletalVertexCount;
            }
        }

        public IEnumerable<SkeletalVert> SkeletalVertices
        {
            get
            {
                // A negative offset yields an empty sequence rather than null.
                if (skeletalDataOffset >= 0)
                {
                    dataStream.Position = skeletalDataOffset + 4;
                    for (int i = 0; i < skeletalVertexCount; i++)
                    {
                        yield return VertexReader.ReadSkeletalVertex(dataStream, skeletalVertexFormat);
                    }
                }
            }
        }

        public int NumTangents
        {
            get
            {
                return tangentCount;
            }
        }

        public IEnumerable<Vector4> Tangents
        {
            get
            {
                if (tangentDataOffset >= 0)
                {
                    dataStream.Position = tangentDataOffset + 4;
                    for (int i = 0; i < tangentCount; i++)
                    {
                        yield return VertexReader.ReadVector4(dataStream);
                    }
                }
            }
        }

        public int NumIndices
        {
            get
            {
                return indexCount;
            }
        }

        public IEnumerable<ushort> Indices
        {
            get
            {
                // With S bytes per vertex, a piece at offset 8 holding 3 vertices starts its
                // indices at 8 + 4 + 4 + 3S + 4, past the type, the vertex count, the vertices and
                // the index count.
                dataStream.Position = pieceOffset + 4 + 4 + VertexReader.PntcVertexSize * vertexCount + 4;
                byte[] buffer = new byte[2];
                for (int i = 0; i < indexCount; i++)
                {
                    StreamExtensions.ReadFully(dataStream, buffer);
                    // BitConverter decodes in the machine's byte order.
                    yield return BitConverter.ToUInt16(buffer, 0);
                }
            }
        }

        public StreamPieceData(GeometryPieceSource owner, Stream stream, int offset, int skeletalOffset, int tangentOffset, int skeletalFormat)
        {
            source = owner;
            dataStream = stream;
            pieceOffset = offset;
            skeletalDataOffset = skeletalOffset;
            tangentDataOffset = tangentOffset;
            skeletalVertexFormat = skeletalFormat;
            // Reads the header counts eagerly and skips the vertex bytes to reach the index count.
            // The stream is left where the last read stopped, which does no harm because every
            // reader seeks first.
            stream.Position = pieceOffset;
            byte[] buffer = new byte[4];
            StreamExtensions.ReadFully(stream, buffer);
            geometryType = (GeometryType)BitConverter.ToInt32(buffer, 0);
            StreamExtensions.ReadFully(stream, buffer);
            vertexCount = BitConverter.ToInt32(buffer, 0);
            stream.Position += VertexReader.PntcVertexSize * vertexCount;
            StreamExtensions.ReadFully(stream, buffer);
            indexCount = BitConverter.ToInt32(buffer, 0);
            skeletalVertexCount = 0;
            if (skeletalDataOffset >= 0)
            {
                dataStream.Position = skeletalDataOffset;
                StreamExtensions.ReadFully(dataStream, buffer);
                skeletalVertexCount = BitConverter.ToInt32(buffer, 0);
            }
            tangentCount = 0;
            if (tangentDataOffset >= 0)
            {
                dataStream.Position = tangentDataOffset;
                StreamExtensions.ReadFully(dataStream, buffer);
                tangentCount = BitConverter.ToInt32(buffer, 0);
            }
        }

        private MemoryMappedViewAccessor GetViewAccessor()
        {
            if (!mappingAttempted && UseMemoryMapping)
            {
                mappingAttempted = true;
                try
                {
                    if (dataStream is FileStream fileStream)
                    {
                        // Maps the whole file through a second handle opened by file name, with
                        // sharing flags that let the original stream stay open. leaveOpen false
                        // hands that handle to the mapping, which closes it when disposed.
                        mappedFile = MemoryMappedFile.CreateFromFile(new FileStream(fileStream.Name, FileMode.Open, FileAccess.ReadWrite, FileShare.Read | FileShare.Write | FileShare.Delete, 512, FileOptions.None), null, 0L, MemoryMappedFileAccess.ReadWrite, HandleInheritability.None, leaveOpen: false);
                        // The view begins 8 bytes into the piece, after the type and the vertex
                        // count, so view offset 0 is the first vertex.
                        viewAccessor = mappedFile.CreateViewAccessor(pieceOffset + 8, 0L, MemoryMappedFileAccess.Read);
                    }
                }
                catch
                {
                    // Any failure to map leaves both fields null, so GetIndex and GetVertex fall
                    // back to seeking the stream.
                    mappedFile = null;
                    viewAccessor = null;
                }
            }
            return viewAccessor;
        }

        public ushort GetIndex(int y)
        {
            MemoryMappedViewAccessor accessor = GetViewAccessor();
            if (accessor != null)
            {
                ushort index = 0;
                // Offsets are relative to the view: skip the vertex bytes and the 4-byte index
                // count, then add 2 bytes per index. Index 5 of a 3-vertex piece therefore sits at
                // 3S + 4 + 10.
                accessor.Read(VertexReader.PntcVertexSize * vertexCount + 4 + y * 2, out index);
                return index;
            }
            int offset = pieceOffset + 4;
            offset += 4;
            offset += VertexReader.PntcVertexSize * vertexCount;
            offset += 4;
            offset += y * 2;
            dataStream.Position = offset;
            byte[] buffer = new byte[2];
            StreamExtensions.ReadFully(dataStream, buffer);
            return BitConverter.ToUInt16(buffer, 0);
        }

        public PNTCVert GetVertex(int y)
        {
            MemoryMappedViewAccessor accessor = GetViewAccessor();
            PNTCVert result;
            if (accessor != null)
            {
                RawVertex raw = RawVertex.EmptyVertex;
                accessor.Read(y * VertexReader.PntcVertexSize, out raw);
                PNTCVert vertex = new PNTCVert(new Vector3(raw.PositionX, raw.PositionY, raw.PositionZ), new Vector3(raw.NormalX, raw.NormalY, raw.NormalZ), ColourValue.ZERO, new Vector2(raw.U, raw.V));
                // The packed 32-bit colour is applied after construction, replacing the zero
                // colour used to build the vertex.
                vertex.Color.SetAsARGB(raw.ColourArgb);
                result = vertex;
            }
            else
            {
                int offset = pieceOffset + 4;
                offset += 4;
                offset += y * VertexReader.PntcVertexSize;
                dataStream.Position = offset;
                result = VertexReader.ReadPntcVertex(dataStream);
            }
            return result;
        }

        public void Dispose()
        {
            if (viewAccessor != null)
            {
                // Flush is tried up to four times and stops at the first success. If all four
                // throw IOException, the view is disposed anyway.
                for (int attempt = 0; attempt < 4; attempt++)
                {
                    bool failed = false;
                    try
                    {
                        viewAccessor.Flush();
                    }
                    catch (IOException)
                    {
                        failed = true;
                    }
                    if (!failed)
                    {
                        break;
                    }
                }
                try
                {
                    viewAccessor.Dispose();
                }
                catch (System.Exception ex)
                {
                    // Errors while disposing the view are traced rather than rethrown, so the
                    // mapping and stream below are still released.
                    Trace.Write(string.Format("[MMF View] {0}\n\n{1}\n", ex.Message, ex.StackTrace));
                }
                viewAccessor = null;
                mappedFile.Dispose();
                mappedFile = null;
            }
            // The stream belongs to this object, because StreamPieceSource opens a new one for
            // each OpenData call. Nothing can be read after disposal.
            dataStream.Close();
            dataStream.Dispose();
        }
    }
}
