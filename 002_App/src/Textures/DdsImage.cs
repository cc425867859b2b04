using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace Textures
{
    /// <summary>
    /// Reads a DirectDraw Surface (.dds) texture file: its header and, unless only the header is
    /// asked for, each mipmap level of the main surface as a 32-bit ARGB bitmap. Uncompressed
    /// RGB/RGBA/luminance surfaces and the DXT1, DXT3 and DXT5 (BC1-BC3) block formats are read,
    /// also when a DX10 header names them; any other format throws NotSupportedException.
    /// </summary>
    internal class DdsImage
    {
        private const uint Magic = 0x20534444; // "DDS "
        private const int HeaderSize = 124;

        private const uint PixelFormatAlphaPixels = 0x1;
        private const uint PixelFormatAlpha = 0x2;
        private const uint PixelFormatFourCC = 0x4;
        private const uint PixelFormatRgb = 0x40;
        private const uint PixelFormatLuminance = 0x20000;

        private const uint FourCCDxt1 = 0x31545844; // "DXT1"
        private const uint FourCCDxt2 = 0x32545844; // "DXT2"
        private const uint FourCCDxt3 = 0x33545844; // "DXT3"
        private const uint FourCCDxt4 = 0x34545844; // "DXT4"
        private const uint FourCCDxt5 = 0x35545844; // "DXT5"
        private const uint FourCCDx10 = 0x30315844; // "DX10"

        private enum SurfaceFormat
        {
            Uncompressed,
            Dxt1,
            Dxt3,
            Dxt5,
            B8G8R8A8,
            R8G8B8A8
        }

        /// <summary>The DDS_PIXELFORMAT part of the header.</summary>
        public class PixelFormatInfo
        {
            public uint Flags;
            public uint FourCC;
            public uint RgbBitCount;
            public uint RBitMask;
            public uint GBitMask;
            public uint BBitMask;
            public uint ABitMask;
        }

        /// <summary>The DDS_HEADER that follows the file's magic number.</summary>
        public class HeaderInfo
        {
            public uint Flags;
            public int Height;
            public int Width;
            public uint PitchOrLinearSize;
            public uint Depth;
            public int MipMapCount;
            public PixelFormatInfo PixelFormat = new PixelFormatInfo();
            public uint Caps;
            public uint Caps2;
            /// <summary>The DXGI format of a DX10 header; 0 when the file has none.</summary>
            public uint DxgiFormat;
        }

        private readonly HeaderInfo header;
        private readonly Bitmap[] images;

        /// <summary>
        /// Reads the file from the stream's current position. With leaveOpen false the stream is
        /// closed once read; with headerOnly true only the header is read and Images is empty.
        /// </summary>
        public DdsImage(Stream stream, bool leaveOpen, bool headerOnly)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            try
            {
                // BinaryReader reads little-endian, which matches how DDS stores its fields.
                BinaryReader reader = new BinaryReader(stream);
                if (reader.ReadUInt32() != Magic)
                {
                    throw new InvalidDataException("Not a DDS file");
                }
                header = ReadHeader(reader);
                if (headerOnly)
                {
                    images = new Bitmap[0];
                    return;
                }
                SurfaceFormat format = GetSurfaceFormat(header);
                // A count of 0, or one that became negative through the int cast, still reads one
                // level.
                int levels = Math.Max(1, header.MipMapCount);
                Bitmap[] read = new Bitmap[levels];
                int width = header.Width;
                int height = header.Height;
                int count = 0;
                for (int level = 0; level < levels; level++)
                {
                    // A file cut short after its first levels keeps the levels read so far.
                    byte[] data = reader.ReadBytes(GetLevelSize(format, header.PixelFormat, width, height));
                    // ReadBytes returns fewer bytes at the end of the stream instead of throwing.
                    // A short first level is an error, but a short later level just ends the list.
                    if (data.Length < GetLevelSize(format, header.PixelFormat, width, height))
                    {
                        if (level == 0)
                        {
                            throw new EndOfStreamException("DDS surface data is incomplete");
                        }
                        break;
                    }
                    read[count++] = CreateBitmap(Decode(format, header.PixelFormat, data, width, height), width, height);
                    // Halving stops at 1 on each side, so 8x2 gives 4x1, then 2x1, then 1x1.
                    width = Math.Max(1, width / 2);
                    height = Math.Max(1, height / 2);
                }
                // The result is trimmed to the levels actually decoded, which may be fewer than
                // the header's count.
                images = new Bitmap[count];
                Array.Copy(read, images, count);
            }
            finally
            {
                // This runs on both success and failure, so with leaveOpen false the stream is
                // closed even when reading throws.
                if (!leaveOpen)
                {
                    stream.Dispose();
                }
            }
        }

        public HeaderInfo Header => header;

        /// <summary>The mipmap levels of the main surface, largest first.</summary>
        public Bitmap[] Images => images;

        private static HeaderInfo ReadHeader(BinaryReader reader)
        {
            // The header starts with its own size field, which must equal 124.
            if (reader.ReadUInt32() != HeaderSize)
            {
                throw new InvalidDataException("Invalid DDS header size");
            }
            HeaderInfo result = new HeaderInfo();
            result.Flags = reader.ReadUInt32();
            // Sizes above int.MaxValue become negative here and are rejected once the whole header
            // is read.
            result.Height = (int)reader.ReadUInt32();
            result.Width = (int)reader.ReadUInt32();
            result.PitchOrLinearSize = reader.ReadUInt32();
            result.Depth = reader.ReadUInt32();
            result.MipMapCount = (int)reader.ReadUInt32();
            // These reserved bytes are skipped so that the following fields line up with the
            // 124-byte layout.
            reader.ReadBytes(11 * 4); // dwReserved1
            reader.ReadUInt32(); // DDS_PIXELFORMAT.dwSize
            result.PixelFormat.Flags = reader.ReadUInt32();
            result.PixelFormat.FourCC = reader.ReadUInt32();
            result.PixelFormat.RgbBitCount = reader.ReadUInt32();
            result.PixelFormat.RBitMask = reader.ReadUInt32();
            result.PixelFormat.GBitMask = reader.ReadUInt32();
            result.PixelFormat.BBitMask = reader.ReadUInt32();
            result.PixelFormat.ABitMask = reader.ReadUInt32();
            result.Caps = reader.ReadUInt32();
            result.Caps2 = reader.ReadUInt32();
            reader.ReadBytes(3 * 4); // dwCaps3, dwCaps4, dwReserved2
            // The DX10 extension is read only when both the FourCC flag and the DX10 code are
            // present. This keeps the stream positioned at the pixel data either way.
            if ((result.PixelFormat.Flags & PixelFormatFourCC) != 0 && result.PixelFormat.FourCC == FourCCDx10)
            {
                // DDS_HEADER_DXT10: dxgiFormat, resourceDimension, miscFlag, arraySize, miscFlags2.
                result.DxgiFormat = reader.ReadUInt32();
                // This skips the last four of the five extension fields, 16 bytes.
                reader.ReadBytes(4 * 4);
            }
            // Zero or negative sizes would give empty or negative level sizes and an invalid
            // Bitmap.
            if (result.Width <= 0 || result.Height <= 0)
            {
                throw new InvalidDataException("Invalid DDS image size");
            }
            return result;
        }

        private static SurfaceFormat GetSurfaceFormat(HeaderInfo header)
        {
            PixelFormatInfo pixelFormat = header.PixelFormat;
            if ((pixelFormat.Flags & PixelFormatFourCC) != 0)
            {
                switch (pixelFormat.FourCC)
                {
                    case FourCCDxt1:
                        return SurfaceFormat.Dxt1;
                    // DXT2 and DXT4 share their block layout with DXT3 and DXT5 and are decoded
                    // the same way.
                    case FourCCDxt2:
                    case FourCCDxt3:
                        return SurfaceFormat.Dxt3;
                    case FourCCDxt4:
                    case FourCCDxt5:
                        return SurfaceFormat.Dxt5;
                    case FourCCDx10:
                        switch (header.DxgiFormat)
                        {
                            case 70: // BC1_TYPELESS
                            case 71: // BC1_UNORM
                            case 72: // BC1_UNORM_SRGB
                                return SurfaceFormat.Dxt1;
                            // The three values after the BC1 group map to DXT3, and the next three
                            // map to DXT5.
                            case 73:
                            case 74:
                            case 75:
                                return SurfaceFormat.Dxt3;
                            case 76:
                            case 77:
                            case 78:
                                return SurfaceFormat.Dxt5;
                            case 87: // B8G8R8A8_UNORM
                            case 91: // B8G8R8A8_UNORM_SRGB
                                return SurfaceFormat.B8G8R8A8;
                            case 28: // R8G8B8A8_UNORM
                            case 29: // R8G8B8A8_UNORM_SRGB
                                return SurfaceFormat.R8G8B8A8;
                        }
                        throw new NotSupportedException("Unsupported DDS DXGI format " + header.DxgiFormat);
                }
                throw new NotSupportedException("Unsupported DDS compression format 0x" + pixelFormat.FourCC.ToString("X8"));
            }
            // Only whole-byte bit counts are accepted, so bytes per pixel is always an exact
            // integer from 1 to 4.
            if ((pixelFormat.Flags & (PixelFormatRgb | PixelFormatLuminance | PixelFormatAlpha)) != 0
                && (pixelFormat.RgbBitCount == 8 || pixelFormat.RgbBitCount == 16 || pixelFormat.RgbBitCount == 24 || pixelFormat.RgbBitCount == 32))
            {
                return SurfaceFormat.Uncompressed;
            }
            throw new NotSupportedException("Unsupported DDS pixel format");
        }

        private static int GetLevelSize(SurfaceFormat format, PixelFormatInfo pixelFormat, int width, int height)
        {
            // The block count rounds each side up to whole 4x4 blocks. A 5x3 level has 2 * 1 = 2
            // blocks, so DXT1 needs 16 bytes for it.
            int blocks = ((width + 3) / 4) * ((height + 3) / 4);
            switch (format)
            {
                case SurfaceFormat.Dxt1:
                    return blocks * 8;
                case SurfaceFormat.Dxt3:
                case SurfaceFormat.Dxt5:
                    return blocks * 16;
                case SurfaceFormat.B8G8R8A8:
                case SurfaceFormat.R8G8B8A8:
                    return width * height * 4;
                default:
                    // A 10x10 level at 24 bits takes 10 * 10 * 3 = 300 bytes.
                    return width * height * (int)(pixelFormat.RgbBitCount / 8);
            }
        }

        /// <summary>Decodes one level into BGRA bytes, top row first, as Format32bppArgb lays them out.</summary>
        private static byte[] Decode(SurfaceFormat format, PixelFormatInfo pixelFormat, byte[] data, int width, int height)
        {
            byte[] pixels = new byte[width * height * 4];
            switch (format)
            {
                case SurfaceFormat.Dxt1:
                case SurfaceFormat.Dxt3:
                case SurfaceFormat.Dxt5:
                    DecodeBlocks(format, data, pixels, width, height);
                    break;
                case SurfaceFormat.B8G8R8A8:
                    // B8G8R8A8 already matches the B, G, R, A byte order that Format32bppArgb uses
                    // in memory.
                    Buffer.BlockCopy(data, 0, pixels, 0, pixels.Length);
                    break;
                case SurfaceFormat.R8G8B8A8:
                    // Only red and blue trade places; green and alpha keep their positions.
                    for (int i = 0; i < pixels.Length; i += 4)
                    {
                        pixels[i] = data[i + 2];
                        pixels[i + 1] = data[i + 1];
                        pixels[i + 2] = data[i];
                        pixels[i + 3] = data[i + 3];
                    }
                    break;
                default:
                    DecodeMasked(pixelFormat, data, pixels, width, height);
                    break;
            }
            return pixels;
        }

        private static void DecodeMasked(PixelFormatInfo pixelFormat, byte[] data, byte[] pixels, int width, int height)
        {
            int bytesPerPixel = (int)(pixelFormat.RgbBitCount / 8);
            // Alpha is taken from the mask only when an alpha flag is set and the mask is nonzero.
            // Otherwise every pixel is opaque.
            bool hasAlpha = (pixelFormat.Flags & (PixelFormatAlphaPixels | PixelFormatAlpha)) != 0 && pixelFormat.ABitMask != 0;
            bool luminance = (pixelFormat.Flags & PixelFormatLuminance) != 0;
            // Alpha-only surfaces decode as black, with alpha from the mask.
            bool alphaOnly = (pixelFormat.Flags & PixelFormatAlpha) != 0 && (pixelFormat.Flags & (PixelFormatRgb | PixelFormatLuminance)) == 0;
            for (int i = 0, p = 0; i < width * height; i++, p += bytesPerPixel)
            {
                uint value = 0;
                for (int b = 0; b < bytesPerPixel; b++)
                {
                    // The pixel value is assembled little-endian, so bytes 0x12, 0x34 give 0x3412.
                    value |= (uint)data[p + b] << (8 * b);
                }
                byte a = hasAlpha ? Scale(value, pixelFormat.ABitMask) : (byte)255;
                byte r, g, bl;
                if (alphaOnly)
                {
                    r = g = bl = 0;
                }
                else if (luminance)
                {
                    // Luminance uses the red mask as the grey level for all three channels.
                    r = g = bl = Scale(value, pixelFormat.RBitMask);
                }
                else
                {
                    r = Scale(value, pixelFormat.RBitMask);
                    g = Scale(value, pixelFormat.GBitMask);
                    bl = Scale(value, pixelFormat.BBitMask);
                }
                pixels[i * 4] = bl;
                pixels[i * 4 + 1] = g;
                pixels[i * 4 + 2] = r;
                pixels[i * 4 + 3] = a;
            }
        }

        /// <summary>The masked bits of the value, scaled to 0..255; 0 for an empty mask.</summary>
        private static byte Scale(uint value, uint mask)
        {
            if (mask == 0)
            {
                return 0;
            }
            int shift = 0;
            // The mask is nonzero here, so the loop ends at its lowest set bit.
            while (((mask >> shift) & 1) == 0)
            {
                shift++;
            }
            uint max = mask >> shift;
            uint component = (value & mask) >> shift;
            // Rounds to the nearest step of 0..255. For a 5-bit mask 0x1F, a component of 16 gives
            // (16 * 255 + 15) / 31 = 132.
            return (byte)((component * 255 + max / 2) / max);
        }

        private static void DecodeBlocks(SurfaceFormat format, byte[] data, byte[] pixels, int width, int height)
        {
            int blockSize = format == SurfaceFormat.Dxt1 ? 8 : 16;
            int offset = 0;
            byte[] alpha = new byte[16];
            uint[] colors = new uint[4];
            // Every block, even a partial one at an edge, advances the offset by a full block.
            // This matches the rounded block count in GetLevelSize.
            for (int by = 0; by < height; by += 4)
            {
                for (int bx = 0; bx < width; bx += 4, offset += blockSize)
                {
                    int colorOffset = offset;
                    if (format == SurfaceFormat.Dxt3)
                    {
                        // 4-bit explicit alpha per pixel, row by row.
                        for (int i = 0; i < 16; i++)
                        {
                            // Two pixels share a byte, low nibble first. Multiplying by 17 maps
                            // 0..15 onto 0..255, since 15 * 17 = 255.
                            int nibble = (data[offset + i / 2] >> ((i % 2) * 4)) & 0xF;
                            alpha[i] = (byte)(nibble * 17);
                        }
                        // In DXT3 and DXT5 the colour half follows the 8 alpha bytes.
                        colorOffset = offset + 8;
                    }
                    else if (format == SurfaceFormat.Dxt5)
                    {
                        DecodeDxt5Alpha(data, offset, alpha);
                        colorOffset = offset + 8;
                    }
                    // The endpoints are little-endian 5:6:5 values. The c0 > c1 test below
                    // compares these raw values, not the expanded colours.
                    ushort c0 = (ushort)(data[colorOffset] | (data[colorOffset + 1] << 8));
                    ushort c1 = (ushort)(data[colorOffset + 2] | (data[colorOffset + 3] << 8));
                    colors[0] = Rgb565(c0);
                    colors[1] = Rgb565(c1);
                    // DXT1 blocks with c0 <= c1 have three colours and transparent black; the
                    // other formats always use four colours.
                    if (format != SurfaceFormat.Dxt1 || c0 > c1)
                    {
                        colors[2] = Blend(colors[0], colors[1], 2, 1, 3);
                        colors[3] = Blend(colors[0], colors[1], 1, 2, 3);
                    }
                    else
                    {
                        colors[2] = Blend(colors[0], colors[1], 1, 1, 2);
                        // Alpha 0 here only reaches the bitmap for DXT1, because the other formats
                        // overwrite alpha.
                        colors[3] = 0x00000000;
                    }
                    uint indices = (uint)(data[colorOffset + 4] | (data[colorOffset + 5] << 8) | (data[colorOffset + 6] << 16) | (data[colorOffset + 7] << 24));
                    for (int i = 0; i < 16; i++)
                    {
                        int x = bx + (i % 4);
                        int y = by + (i / 4);
                        // When the width or height is not a multiple of 4, edge blocks still hold
                        // 16 pixels. The ones outside the image are dropped here.
                        if (x >= width || y >= height)
                        {
                            continue;
                        }
                        // Each pixel takes two index bits, pixel 0 lowest, in row order within the
                        // block.
                        uint color = colors[(indices >> (2 * i)) & 0x3];
                        int p = (y * width + x) * 4;
                        pixels[p] = (byte)color;
                        pixels[p + 1] = (byte)(color >> 8);
                        pixels[p + 2] = (byte)(color >> 16);
                        // DXT1 alpha comes from the colour itself: 255, or 0 for the transparent
                        // entry. DXT3 and DXT5 take it from the decoded alpha array.
                        pixels[p + 3] = format == SurfaceFormat.Dxt1 ? (byte)(color >> 24) : alpha[i];
                    }
                }
            }
        }

        private static void DecodeDxt5Alpha(byte[] data, int offset, byte[] alpha)
        {
            int a0 = data[offset];
            int a1 = data[offset + 1];
            int[] values = new int[8];
            values[0] = a0;
            values[1] = a1;
            // When a0 > a1 there are six interpolated values. Otherwise there are four, plus fixed
            // 0 and 255. With a0 = 255 and a1 = 0, values[2] is (6 * 255 + 3) / 7 = 219.
            if (a0 > a1)
            {
                for (int i = 1; i < 7; i++)
                {
                    values[i + 1] = ((7 - i) * a0 + i * a1 + 3) / 7;
                }
            }
            else
            {
                for (int i = 1; i < 5; i++)
                {
                    values[i + 1] = ((5 - i) * a0 + i * a1 + 2) / 5;
                }
                values[6] = 0;
                values[7] = 255;
            }
            ulong bits = 0;
            // The six index bytes form 48 bits, three bits per pixel for 16 pixels, with pixel 0
            // in the lowest bits.
            for (int b = 0; b < 6; b++)
            {
                bits |= (ulong)data[offset + 2 + b] << (8 * b);
            }
            for (int i = 0; i < 16; i++)
            {
                alpha[i] = (byte)values[(int)((bits >> (3 * i)) & 0x7)];
            }
        }

        /// <summary>An opaque ARGB colour from a 5:6:5 value.</summary>
        private static uint Rgb565(ushort value)
        {
            uint r = (uint)((value >> 11) & 0x1F);
            uint g = (uint)((value >> 5) & 0x3F);
            uint b = (uint)(value & 0x1F);
            // Bit replication widens 5 bits to 8, so 31 becomes 255, 0 stays 0, and 16 becomes
            // 132.
            r = (r << 3) | (r >> 2);
            g = (g << 2) | (g >> 4);
            b = (b << 3) | (b >> 2);
            return 0xFF000000 | (r << 16) | (g << 8) | b;
        }

        /// <summary>(w0 * first + w1 * second) / divisor per channel, opaque.</summary>
        private static uint Blend(uint first, uint second, uint w0, uint w1, uint divisor)
        {
            uint result = 0xFF000000;
            for (int shift = 0; shift < 24; shift += 8)
            {
                // The division truncates. With channels 255 and 0 and weights 2, 1 over 3, the
                // result is 170.
                uint channel = (w0 * ((first >> shift) & 0xFF) + w1 * ((second >> shift) & 0xFF)) / divisor;
                result |= channel << shift;
            }
            return result;
        }

        private static Bitmap CreateBitmap(byte[] pixels, int width, int height)
        {
            // Rows are copied one at a time because Stride can be larger than width * 4.
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            try
            {
                for (int y = 0; y < height; y++)
                {
                    Marshal.Copy(pixels, y * width * 4, bits.Scan0 + y * bits.Stride, width * 4);
                }
            }
            finally
            {
                // Unlocking in finally keeps the bitmap usable even if a copy throws.
                bitmap.UnlockBits(bits);
            }
            return bitmap;
        }
    }
}
