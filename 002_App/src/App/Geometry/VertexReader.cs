/*
 * Decodes fixed-size binary mesh records from a stream: four-float vectors,
 * position/normal/texture/color vertices, skinning vertices with four index and weight pairs, and
 * bone transforms. Each reader sizes a byte buffer to one record and fills it through
 * StreamExtensions.ReadFully. It then pulls fields out with BitConverter at a running offset, so
 * the field order in the code is the record's byte order. The skinning and bone readers take the
 * file's format version, which decides both the record length and which fields are present.
 */
using System.IO;
namespace App.Geometry
{
    internal static class VertexReader
    {
        /// <summary>
        /// Byte length of one ReadPntcVertex record: eight 4-byte floats plus a 4-byte color, 9 × 4
        /// = 36. It must stay equal to that method's buffer size, because MeshXmlReader multiplies
        /// it by a vertex count to seek past whole vertex blocks.
        /// </summary>
        public static readonly int PntcVertexSize = 36;
        /// <summary>
        /// Byte length of one ReadVector4 record (four 4-byte floats); MeshXmlReader multiplies it
        /// by a count to skip a block.
        /// </summary>
        public static readonly int Vector4Size = 16;
        /// <summary>
        /// Skinning vertex lengths: up to format version 2 each of the four entries is a 1-byte
        /// bone index plus a 4-byte weight, 4 × (1 + 4) = 20. From version 3 the index is 2 bytes,
        /// 4 × (2 + 4) = 24.
        /// </summary>
        private static readonly int ByteIndexSkeletalVertexSize = 20;
        private static readonly int WordIndexSkeletalVertexSize = 24;
        public static DorvetecTypes.Vector4 ReadVector4(Stream stream)
        {
            byte[] buffer = new byte[16];
            Support.StreamExtensions.ReadFully(stream, buffer);
            DorvetecTypes.Vector4 result = default(DorvetecTypes.Vector4);
            int offset = 0;
            result.x = System.BitConverter.ToSingle(buffer, offset);
            offset += 4;
            result.y = System.BitConverter.ToSingle(buffer, offset);
            offset += 4;
            result.z = System.BitConverter.ToSingle(buffer, offset);
            offset += 4;
            result.w = System.BitConverter.ToSingle(buffer, offset);
            offset += 4;
            return result;
        }
        /// <summary>
        /// Layout is position xyz at bytes 0–11, normal xyz at 12–23, texture uv at 24–31 and a
        /// packed 32-bit color at 32–35, which SetAsARGB unpacks.
        /// </summary>
        public static DorvetecTypes.PNTCVert ReadPntcVertex(Stream stream)
        {
            byte[] buffer = new byte[36];
            Support.StreamExtensions.ReadFully(stream, buffer);
            DorvetecTypes.PNTCVert vertex = default(DorvetecTypes.PNTCVert);
            int offset = 0;
            vertex.Position.x = System.BitConverter.ToSingle(buffer, offset);
            offset += 4;
            vertex.Position.y = System.BitConverter.ToSingle(buffer, offset);
            offset += 4;
            vertex.Position.z = System.BitConverter.ToSingle(buffer, offset);
            offset += 4;
            vertex.Normal.x = System.BitConverter.ToSingle(buffer, offset);
            offset += 4;
            vertex.Normal.y = System.BitConverter.ToSingle(buffer, offset);
            offset += 4;
            vertex.Normal.z = System.BitConverter.ToSingle(buffer, offset);
            offset += 4;
            vertex.TexCoord.x = System.BitConverter.ToSingle(buffer, offset);
            offset += 4;
            vertex.TexCoord.y = System.BitConverter.ToSingle(buffer, offset);
            offset += 4;
            vertex.Color.SetAsARGB(System.BitConverter.ToUInt32(buffer, offset));
            offset += 4;
            return vertex;
        }
        /// <summary>
        /// Any version at or below 2, including negative ones, gets the 20-byte layout; everything
        /// else gets 24. ReadSkeletalVertex and MeshXmlReader both depend on this to agree on the
        /// record length.
        /// </summary>
        public static int GetSkeletalVertexSize(int formatVersion)
        {
            if (formatVersion <= 2)
            {
                return ByteIndexSkeletalVertexSize;
            }
            return WordIndexSkeletalVertexSize;
        }
        public static DorvetecTypes.SkeletalVert ReadSkeletalVertex(Stream stream, int formatVersion)
        {
            byte[] buffer = new byte[GetSkeletalVertexSize(formatVersion)];
            Support.StreamExtensions.ReadFully(stream, buffer);
            DorvetecTypes.SkeletalVert vertex = default(DorvetecTypes.SkeletalVert);
            int offset = 0;
            // This test is the exact complement of the <= 2 test in GetSkeletalVertexSize, so the
            // branch taken always matches the buffer size just allocated.
            if (formatVersion >= 3)
            {
                vertex.Index0 = System.BitConverter.ToUInt16(buffer, offset);
                offset += 2;
                vertex.Weight0 = System.BitConverter.ToSingle(buffer, offset);
                offset += 4;
                vertex.Index1 = System.BitConverter.ToUInt16(buffer, offset);
                offset += 2;
                vertex.Weight1 = System.BitConverter.ToSingle(buffer, offset);
                offset += 4;
                vertex.Index2 = System.BitConverter.ToUInt16(buffer, offset);
                offset += 2;
                vertex.Weight2 = System.BitConverter.ToSingle(buffer, offset);
                offset += 4;
                vertex.Index3 = System.BitConverter.ToUInt16(buffer, offset);
                offset += 2;
                vertex.Weight3 = System.BitConverter.ToSingle(buffer, offset);
                offset += 4;
            }
            else
            {
                // In the older layout each index is a single byte widened into the index field, so
                // bone indices above 255 cannot occur.
                vertex.Index0 = buffer[offset];
                offset++;
                vertex.Weight0 = System.BitConverter.ToSingle(buffer, offset);
                offset += 4;
                vertex.Index1 = buffer[offset];
                offset++;
                vertex.Weight1 = System.BitConverter.ToSingle(buffer, offset);
                offset += 4;
                vertex.Index2 = buffer[offset];
                offset++;
                vertex.Weight2 = System.BitConverter.ToSingle(buffer, offset);
                offset += 4;
                vertex.Index3 = buffer[offset];
                offset++;
                vertex.Weight3 = System.BitConverter.ToSingle(buffer, offset);
                offset += 4;
            }
            return vertex;
        }
        /// <summary>
        /// Before version 2 a record holds 7 floats (28 bytes): position, then rotation. Version 2
        /// and later append a 3-float scale, for 10 floats (40 bytes).
        /// </summary>
        public static DorvetecTypes.SkeletonBonePosition ReadSkeletonBonePosition(Stream stream, int formatVersion)
        {
            int size = 40;
            if (formatVersion < 2)
            {
                size = 28;
            }
            byte[] buffer = new byte[size];
            Support.StreamExtensions.ReadFully(stream, buffer);
            DorvetecTypes.SkeletonBonePosition bone = default(DorvetecTypes.SkeletonBonePosition);
            int offset = 0;
            bone.Position.x = System.BitConverter.ToSingle(buffer, offset);
            offset += 4;
            bone.Position.y = System.BitConverter.ToSingle(buffer, offset);
            offset += 4;
            bone.Position.z = System.BitConverter.ToSingle(buffer, offset);
            offset += 4;
            // The rotation is stored w first, then x, y, z, unlike the x, y, z, w order
            // ReadVector4 uses.
            bone.Orientation.w = System.BitConverter.ToSingle(buffer, offset);
            offset += 4;
            bone.Orientation.x = System.BitConverter.ToSingle(buffer, offset);
            offset += 4;
            bone.Orientation.y = System.BitConverter.ToSingle(buffer, offset);
            offset += 4;
            bone.Orientation.z = System.BitConverter.ToSingle(buffer, offset);
            offset += 4;
            // Scale defaults to unit scale so older records without scale data still give a usable
            // transform; newer versions overwrite it from the buffer.
            bone.Scale = DorvetecTypes.Vector3.UNIT_SCALE;
            if (formatVersion >= 2)
            {
                bone.Scale.x = System.BitConverter.ToSingle(buffer, offset);
                offset += 4;
                bone.Scale.y = System.BitConverter.ToSingle(buffer, offset);
                offset += 4;
                bone.Scale.z = System.BitConverter.ToSingle(buffer, offset);
                offset += 4;
            }
            return bone;
        }
    }
}
