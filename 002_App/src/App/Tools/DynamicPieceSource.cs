/*
 * Keeps a geometry piece entirely in memory as public lists of vertices, indices, tangents and
 * skeletal vertices, which the caller fills. OpenData returns a lightweight view that reads those
 * lists through a reference to the source on every call. Changes made after opening are therefore
 * visible, and Dispose has nothing to release.
 */
using System.Collections.Generic;
using System.Linq;
using App.Geometry;
using DorvetecTypes;

namespace App.Tools
{
    internal class DynamicPieceSource : GeometryPieceSource
    {
        private class DynamicPieceData : IGeometryPieceSourceData
        {
            private DynamicPieceSource source;

            public DynamicPieceData(DynamicPieceSource y)
            {
                source = y;
            }

            public GeometryType Type
            {
                get
                {
                    return source.Kind;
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
                    // Vertices and Indices must be set before the data is read; unlike tangents
                    // and skeletal vertices they have no null check.
                    return source.Vertices.Count;
                }
            }

            public IEnumerable<PNTCVert> Vertices
            {
                get
                {
                    return source.Vertices;
                }
            }

            public int NumTangents
            {
                get
                {
                    // A null tangent list counts as none, and Tangents likewise substitutes an
                    // empty sequence.
                    return source.Tangents?.Count ?? 0;
                }
            }

            public IEnumerable<Vector4> Tangents
            {
                get
                {
                    IList<Vector4> tangents = source.Tangents;
                    return tangents ?? Enumerable.Empty<Vector4>();
                }
            }

            public int NumSkeletalVertices
            {
                get
                {
                    if (source.SkeletalVertices == null)
                    {
                        return 0;
                    }
                    return source.SkeletalVertices.Count;
                }
            }

            public IEnumerable<SkeletalVert> SkeletalVertices
            {
                get
                {
                    // Unlike Tangents, this returns null when no skeletal list is set, while
                    // NumSkeletalVertices reports 0.
                    return source.SkeletalVertices;
                }
            }

            public int NumIndices
            {
                get
                {
                    return source.Indices.Count;
                }
            }

            public IEnumerable<ushort> Indices
            {
                get
                {
                    return source.Indices;
                }
            }

            /// <summary>
            /// Reads the lists by position with no bounds check of its own, so the index must be
            /// below NumIndices here and below NumVertices in GetVertex.
            /// </summary>
            public ushort GetIndex(int y)
            {
                return source.Indices[y];
            }

            public PNTCVert GetVertex(int y)
            {
                return source.Vertices[y];
            }

            public void Dispose()
            {
            }
        }
        public IList<PNTCVert> Vertices;

        public IList<ushort> Indices;

        public IList<Vector4> Tangents;

        public IList<SkeletalVert> SkeletalVertices;

        /// <summary>
        /// A null vertex list counts as empty.
        /// </summary>
        public override bool IsEmpty
        {
            get
            {
                if (Vertices != null)
                {
                    return Vertices.Count == 0;
                }
                return true;
            }
        }

        public override int ByteCount
        {
            get
            {
                // Each tangent counts as 16 bytes (four 4-byte floats) and each index as 2;
                // skeletal vertices are not counted. For example, 4 vertices, no tangents and 6
                // indices give 4 × PNTCVert.ByteSize + 12. Vertices and Indices must be non-null.
                return Vertices.Count * PNTCVert.ByteSize + (Tangents?.Count ?? 0) * 4 * 4 + Indices.Count * 2;
            }
        }

        public override IGeometryPieceSourceData OpenData()
        {
            // Each call returns a new view over the same source.
            return new DynamicPieceData(this);
        }

        /// <summary>
        /// Only passes the owner to the base; all lists start null until the caller sets them.
        /// </summary>
        public DynamicPieceSource(MeshGeometrySource y) : base(y)
        {
        }
    }
}
