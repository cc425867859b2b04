/*
 * Builds mesh geometry from an XML element that points at a binary mesh file inside an archive.
 * Parsing walks the element's children. A MeshData/FileRef child stores a factory that reopens the
 * file and scans its header to create one StreamPieceSource per piece. A GeometryDataPieces child
 * applies per-piece XML settings, and otherwise a child may supply skeleton data. The scan records
 * only vertex counts; byte offsets into the file are computed later, once, by OpenDataStream. When
 * saving, the raw file is copied through unless some piece is not stream-backed.
 */
using App.Geometry;
using Buffers;
using Decorations;
using Support;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Xml;
namespace App.Tools
{
    internal class MeshXmlReader : MeshGeometrySource
    {
        /// <summary>
        /// Reopens the archive file on each call. It is set by ReadFileData and stays null when no
        /// FileRef was read; in that case OpenDataStream returns null and WriteDataStream writes
        /// nothing.
        /// </summary>
        private Func<Stream> streamFactory;
        /// <summary>
        /// Per-piece byte offsets from StreamPieceSource.ReadOffsets. All three lists stay null
        /// until OpenDataStream first obtains a non-null stream.
        /// </summary>
        private List<int> primaryOffsets;
        private List<int> secondaryOffsets;
        private List<int> tertiaryOffsets;
        public int FormatVersion
        {
            get
            {
                return formatVersion;
            }
        }
        private int formatVersion = -1;
        public MeshXmlReader()
        {
        }
        protected override void WriteDataStream(Stream output)
        {
            // A piece that is not a StreamPieceSource cannot be reproduced by copying the original
            // file, so the base class serializes everything instead.
            if (pieces != null)
            {
                if (pieces.Count((GeometryPieceSource piece) => !(piece is StreamPieceSource)) > 0)
                {
                    base.WriteDataStream(output);
                    return;
                }
            }
            if (streamFactory != null)
            {
                using (Stream source = streamFactory())
                {
                    if (source != null)
                    {
                        source.CopyTo(output);
                    }
                }
            }
        }
        internal int GetPrimaryOffset(int index)
        {
            // Returns -1 while the offsets are not loaded; once they are loaded, an index outside
            // the list throws from the List indexer.
            return primaryOffsets?[index] ?? (-1);
        }
        internal int GetSecondaryOffset(int index)
        {
            return secondaryOffsets?[index] ?? (-1);
        }
        internal int GetTertiaryOffset(int index)
        {
            return tertiaryOffsets?[index] ?? (-1);
        }
        internal Stream OpenDataStream()
        {
            if (streamFactory != null)
            {
                // Offsets are computed only on the first call, from a separate stream that is
                // disposed here, so the factory runs twice on that call. If that stream is null
                // the lists stay null and the next call tries again.
                if (primaryOffsets == null)
                {
                    using (Stream stream = streamFactory())
                    {
                        if (stream != null)
                        {
                            Tuple<List<int>, List<int>, List<int>> offsets = StreamPieceSource.ReadOffsets(stream, PieceCount(), FormatVersion);
                            primaryOffsets = offsets.Item1;
                            secondaryOffsets = offsets.Item2;
                            tertiaryOffsets = offsets.Item3;
                        }
                    }
                }
                // A fresh stream is returned on each call; the caller owns it and must dispose it.
                return streamFactory();
            }
            return null;
        }
        private void ReadPieceHeader(Stream stream, int index, int version)
        {
            byte[] buffer = new byte[4];
            // A piece header is 4 skipped bytes, a 4-byte vertex count, 36-byte vertices, a 4-byte
            // index count and 2-byte indices. For example, 10 vertices and 30 indices take 4 + 4 +
            // 360 + 4 + 60 = 432 bytes.
            stream.Position += 4L;
            StreamExtensions.ReadFully(stream, buffer);
            int vertexCount = BitConverter.ToInt32(buffer, 0);
            stream.Position += vertexCount * VertexReader.PntcVertexSize;
            // A piece already created from XML is replaced by a stream-backed one. Its materials
            // are carried over, so settings read before the file are kept.
            if (pieces != null && index < pieces.Count)
            {
                GeometryPieceSource piece = pieces[index];
                MaterialBase materials = piece.Materials;
                piece = new StreamPieceSource(this, index, vertexCount, version);
                piece.Materials = materials;
                pieces[index] = piece;
            }
            else
            {
                GeometryPieceSource newPiece = new StreamPieceSource(this, index, vertexCount, version);
                pieces?.Add(newPiece);
            }
            StreamExtensions.ReadFully(stream, buffer);
            int indexCount = BitConverter.ToInt32(buffer, 0);
            stream.Position += indexCount * 2;
        }
        private void SkipSkeletalVertices(Stream stream, int index, int version)
        {
            byte[] buffer = new byte[4];
            StreamExtensions.ReadFully(stream, buffer);
            int vertexCount = BitConverter.ToInt32(buffer, 0);
            stream.Position += vertexCount * VertexReader.GetSkeletalVertexSize(version);
        }
        private void SkipVector4Data(Stream stream, int index, int version)
        {
            byte[] buffer = new byte[4];
            StreamExtensions.ReadFully(stream, buffer);
            int count = BitConverter.ToInt32(buffer, 0);
            stream.Position += count * VertexReader.Vector4Size;
        }
        internal bool ParseMeshXml(XmlReader reader, XmlReadContext context)
        {
            // The end callback runs after the body, so a mesh whose piece list exists but is empty
            // still ends up with one placeholder piece.
            return XmlFormatter.ReadElementWithoutEmptyBody(reader, DataElementName, null, null, delegate(XmlReader bodyReader)
            {
                return ReadRootElement(bodyReader, reader, context);
            }, delegate(XmlReader endReader)
            {
                EnsureDefaultPiece();
            });
        }
        public static MeshXmlReader TryCreateFromXml(XmlReader reader, XmlReadContext context)
        {
            if (reader.Name == DataElementName)
            {
                MeshXmlReader mesh = new MeshXmlReader();
                mesh.ParseMeshXml(reader, context);
                return mesh;
            }
            return null;
        }
        private bool ReadRootElement(XmlReader element, XmlReader reader, XmlReadContext context)
        {
            // Children are tried in order: file reference, XML piece list, then skeleton data. The
            // first that accepts the element wins, and false leaves the element unhandled.
            if (XmlFormatter.ReadSimpleElement(element, "MeshData", null, delegate(XmlReader meshDataReader)
            {
                return ReadFileRef(meshDataReader, context);
            }))
            {
                return true;
            }
            if (XmlFormatter.ReadSimpleElement(element, "GeometryDataPieces", null, delegate(XmlReader piecesReader)
            {
                return ReadPieceElement(reader, context);
            }))
            {
                return true;
            }
            SkeletonData skeleton = SkeletonData.Read(reader, context);
            if (skeleton != null)
            {
                data = skeleton;
                return true;
            }
            return false;
        }
        private bool ReadFileRef(XmlReader element, XmlReadContext context)
        {
            return XmlFormatter.ReadSimpleElement(element, "FileRef", delegate(XmlReader fileRefReader)
            {
                ReadFileData(fileRefReader, context);
            }, null);
        }
        private void ReadFileData(XmlReader reader, XmlReadContext context)
        {
            if (pieces == null)
            {
                pieces = new List<GeometryPieceSource>();
            }
            string fileName = reader.GetAttribute("Name") ?? string.Empty;
            IArchiveStore archive = ((global::Xml.XmlReadContext)context).Archive();
            // The archive and file name are captured so the same file can be reopened later for
            // offsets and for saving.
            streamFactory = () => archive.OpenReadStream(fileName);
            using (Stream stream = ((global::Xml.XmlReadContext)context).Archive().OpenReadStream(fileName))
            {
                // A missing or zero-length file produces a warning and leaves formatVersion and
                // the pieces unchanged.
                if (stream != null && stream.Length > 0L)
                {
                    byte[] buffer = new byte[4];
                    StreamExtensions.ReadFully(stream, buffer);
                    formatVersion = BitConverter.ToInt32(buffer, 0);
                    StreamExtensions.ReadFully(stream, buffer);
                    int pieceCount = BitConverter.ToInt32(buffer, 0);
                    for (int i = 0; i < pieceCount; i++)
                    {
                        ReadPieceHeader(stream, i, formatVersion);
                    }
                    // Two optional trailing sections follow the piece headers, each read only if 4
                    // more bytes are available. Each starts with a 4-byte count of bytes to skip,
                    // followed by one block per piece: skinning vertices in the first section,
                    // Vector4 records in the second.
                    if (stream.Position < stream.Length && stream.Read(buffer, 0, 4) == 4)
                    {
                        int skipBytes = BitConverter.ToInt32(buffer, 0);
                        stream.Seek(skipBytes, SeekOrigin.Current);
                        for (int i = 0; i < pieceCount; i++)
                        {
                            SkipSkeletalVertices(stream, i, formatVersion);
                        }
                    }
                    if (stream.Position < stream.Length && stream.Read(buffer, 0, 4) == 4)
                    {
                        int skipBytes = BitConverter.ToInt32(buffer, 0);
                        stream.Seek(skipBytes, SeekOrigin.Current);
                        for (int i = 0; i < pieceCount; i++)
                        {
                            SkipVector4Data(stream, i, formatVersion);
                        }
                        return;
                    }
                }
                else
                {
                    context.AddWarning(string.Format(global::Localization.ResourceStrings.MeshFileFormatNotRecognizedWarning(), fileName), null);
                }
            }
        }
        private bool ReadPieceElement(XmlReader reader, XmlReadContext context)
        {
            if (reader.Name == "GeometryDataPiece")
            {
                if (pieces == null)
                {
                    pieces = new List<GeometryPieceSource>();
                }
                int pieceId = 0;
                XmlFormatter.ReadBoolAttribute(reader, "Id", (Action<int>)delegate(int id)
                {
                    pieceId = id;
                });
                // Pads the list with empty placeholder pieces up to the requested id, so XML
                // pieces can arrive before the file and in any order. For example, with 1 piece
                // and Id 3, pieces 1, 2 and 3 are added.
                if (pieceId >= pieces.Count)
                {
                    while (pieceId >= pieces.Count)
                    {
                        pieces.Add(new StreamPieceSource(this, pieces.Count, 0, 0));
                    }
                }
                GeometryPieceSource piece = pieces[pieceId];
                piece.ReadXml(reader, context);
                pieces[pieceId] = piece;
                return true;
            }
            return false;
        }
        private void EnsureDefaultPiece()
        {
            // Only a list that exists but is empty gets a piece; a null list stays null, because
            // null?.Count is not equal to 0.
            if (pieces?.Count == 0)
            {
                pieces.Add(new StreamPieceSource(this, 0, 0, 0));
            }
        }
    }
}
