// Stand-in for the engine's image codecs behind Texture2D.EncodeToPNG and LoadImage (PNG, JPEG size).
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    internal static class ImageCodec
    {
        static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        static uint[] crcTable;

        /// <summary>Pixels are bottom row first, as Texture2D keeps them; null is transparent black.</summary>
        public static byte[] EncodePng(int width, int height, Color[] pixels)
        {
            int stride = width * 4;
            var raw = new byte[(stride + 1) * height];
            if (pixels != null)
            {
                for (int row = 0; row < height; row++)
                {
                    int src = (height - 1 - row) * width;
                    int dst = row * (stride + 1) + 1;
                    for (int x = 0; x < width; x++)
                    {
                        Color c = pixels[src + x];
                        raw[dst++] = ToByte(c.r);
                        raw[dst++] = ToByte(c.g);
                        raw[dst++] = ToByte(c.b);
                        raw[dst++] = ToByte(c.a);
                    }
                }
            }
            var compressed = new MemoryStream();
            using (var z = new ZLibStream(compressed, CompressionLevel.Optimal, true)) z.Write(raw, 0, raw.Length);

            var png = new MemoryStream();
            png.Write(Signature, 0, Signature.Length);
            var header = new byte[13];
            WriteInt(header, 0, width);
            WriteInt(header, 4, height);
            header[8] = 8;
            header[9] = 6;
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", compressed.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static byte ToByte(float f)
        {
            return (byte)Math.Round(Math.Clamp(f, 0f, 1f) * 255f);
        }

        static void WriteInt(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24);
            b[at + 1] = (byte)(v >> 16);
            b[at + 2] = (byte)(v >> 8);
            b[at + 3] = (byte)v;
        }

        static int ReadInt(byte[] b, int at)
        {
            return (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3];
        }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            var len = new byte[4];
            WriteInt(len, 0, data.Length);
            s.Write(len, 0, 4);
            byte[] typeBytes = Encoding.ASCII.GetBytes(type);
            s.Write(typeBytes, 0, 4);
            s.Write(data, 0, data.Length);
            uint crc = Crc32(0xFFFFFFFFu, typeBytes);
            crc = Crc32(crc, data) ^ 0xFFFFFFFFu;
            var crcBytes = new byte[4];
            WriteInt(crcBytes, 0, (int)crc);
            s.Write(crcBytes, 0, 4);
        }

        static uint Crc32(uint crc, byte[] data)
        {
            if (crcTable == null)
            {
                var table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    table[n] = c;
                }
                crcTable = table;
            }
            foreach (byte b in data) crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return crc;
        }

        public static bool IsPng(byte[] data)
        {
            if (data == null || data.Length < 33) return false;
            for (int i = 0; i < 8; i++) if (data[i] != Signature[i]) return false;
            return data[12] == 'I' && data[13] == 'H' && data[14] == 'D' && data[15] == 'R';
        }

        /// <summary>Reads a PNG's size, and its pixels (bottom row first) when they are 8-bit and not
        /// interlaced; otherwise pixels is null.</summary>
        public static bool DecodePng(byte[] data, out int width, out int height, out Color[] pixels)
        {
            width = height = 0;
            pixels = null;
            if (!IsPng(data)) return false;
            width = ReadInt(data, 16);
            height = ReadInt(data, 20);
            try
            {
                pixels = DecodePixels(data, width, height);
            }
            catch (Exception)
            {
                pixels = null;
            }
            return true;
        }

        static Color[] DecodePixels(byte[] data, int width, int height)
        {
            int bitDepth = data[24], colorType = data[25], interlace = data[28];
            int channels = colorType == 0 ? 1 : colorType == 2 ? 3 : colorType == 3 ? 1 : colorType == 4 ? 2 : colorType == 6 ? 4 : 0;
            // Unity's LoadImage also decodes 16-bit, low-bit-depth and interlaced PNGs. Here such
            // images give a size but no pixels.
            if (bitDepth != 8 || interlace != 0 || channels == 0) return null;
            byte[] palette = null, alpha = null;
            var idat = new MemoryStream();
            for (int at = 8; at + 8 <= data.Length;)
            {
                int length = ReadInt(data, at);
                string type = Encoding.ASCII.GetString(data, at + 4, 4);
                if (length < 0 || at + 12 + length > data.Length) return null;
                if (type == "IDAT") idat.Write(data, at + 8, length);
                else if (type == "PLTE") palette = Slice(data, at + 8, length);
                else if (type == "tRNS") alpha = Slice(data, at + 8, length);
                else if (type == "IEND") break;
                at += 12 + length;
            }
            int stride = width * channels;
            var raw = new byte[(stride + 1) * height];
            idat.Position = 0;
            using (var z = new ZLibStream(idat, CompressionMode.Decompress))
            {
                int read = 0, n;
                while (read < raw.Length && (n = z.Read(raw, read, raw.Length - read)) > 0) read += n;
                if (read < raw.Length) return null;
            }
            var cur = new byte[stride];
            var prev = new byte[stride];
            var pixels = new Color[width * height];
            for (int row = 0; row < height; row++)
            {
                int filter = raw[row * (stride + 1)];
                Array.Copy(raw, row * (stride + 1) + 1, cur, 0, stride);
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= channels ? cur[i - channels] : 0;
                    int b = prev[i];
                    int c = i >= channels ? prev[i - channels] : 0;
                    int add = filter == 1 ? a : filter == 2 ? b : filter == 3 ? (a + b) / 2 : filter == 4 ? Paeth(a, b, c) : 0;
                    cur[i] = (byte)(cur[i] + add);
                }
                int dst = (height - 1 - row) * width;
                for (int x = 0; x < width; x++)
                {
                    int p = x * channels;
                    byte r, g, bl, al = 255;
                    switch (colorType)
                    {
                        case 0: r = g = bl = cur[p]; break;
                        case 2: r = cur[p]; g = cur[p + 1]; bl = cur[p + 2]; break;
                        case 3:
                            int index = cur[p];
                            if (palette == null || index * 3 + 2 >= palette.Length) return null;
                            r = palette[index * 3]; g = palette[index * 3 + 1]; bl = palette[index * 3 + 2];
                            if (alpha != null && index < alpha.Length) al = alpha[index];
                            break;
                        case 4: r = g = bl = cur[p]; al = cur[p + 1]; break;
                        default: r = cur[p]; g = cur[p + 1]; bl = cur[p + 2]; al = cur[p + 3]; break;
                    }
                    pixels[dst + x] = new Color(r / 255f, g / 255f, bl / 255f, al / 255f);
                }
                byte[] t = prev; prev = cur; cur = t;
            }
            return pixels;
        }

        static byte[] Slice(byte[] data, int at, int length)
        {
            var s = new byte[length];
            Array.Copy(data, at, s, 0, length);
            return s;
        }

        static int Paeth(int a, int b, int c)
        {
            int p = a + b - c;
            int pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }

        /// <summary>Reads the size from a JPEG's start-of-frame marker.</summary>
        public static bool ReadJpegSize(byte[] data, out int width, out int height)
        {
            width = height = 0;
            if (data == null || data.Length < 4 || data[0] != 0xFF || data[1] != 0xD8) return false;
            int at = 2;
            while (at + 4 <= data.Length)
            {
                if (data[at] != 0xFF) return false;
                int marker = data[at + 1];
                if (marker == 0xFF) { at++; continue; }
                if (marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7)) { at += 2; continue; }
                if (marker == 0xD9 || marker == 0xDA) return false;
                int length = (data[at + 2] << 8) | data[at + 3];
                bool frame = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
                if (frame)
                {
                    if (at + 9 > data.Length) return false;
                    height = (data[at + 5] << 8) | data[at + 6];
                    width = (data[at + 7] << 8) | data[at + 8];
                    return width > 0 && height > 0;
                }
                at += 2 + length;
            }
            return false;
        }
    }
}
