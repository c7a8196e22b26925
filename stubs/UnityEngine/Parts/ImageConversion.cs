// Stand-in of the engine's image encoding and decoding: real PNG files, JPG files of 8 x 8 block averages.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public static class ImageConversion
    {
        /// <summary>An 8-bit RGBA PNG of the texture's pixels.</summary>
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            int w = tex.width, h = tex.height;
            Color[] px = tex.GetPixels();
            var raw = new MemoryStream();
            for (int y = h - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < w; x++)
                {
                    Color c = px[y * w + x];
                    raw.Write(new[] { ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a) }, 0, 4);
                }
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true))
            {
                raw.Position = 0;
                raw.CopyTo(zs);
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var ihdr = new byte[13];
            PutInt(ihdr, 0, w);
            PutInt(ihdr, 4, h);
            ihdr[8] = 8;
            ihdr[9] = 6;
            WriteChunk(png, "IHDR", ihdr);
            WriteChunk(png, "IDAT", z.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        /// <summary>A baseline JPG in which each 8 x 8 block keeps only its average colour (quality is not used).</summary>
        public static byte[] EncodeToJPG(this Texture2D tex, int quality = 75)
        {
            return JpegWriter.Write(tex.width, tex.height, tex.GetPixels());
        }

        /// <summary>Reads the size from a PNG or JPG and resizes the texture to it. The pixels of
        /// non-interlaced 8-bit grey, RGB and RGBA PNGs are decoded; other images stay blank.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable = false)
        {
            if (data == null || data.Length < 24)
            {
                return false;
            }
            try
            {
                if (data[0] == 137 && data[1] == 80 && data[2] == 78 && data[3] == 71)
                {
                    return ReadPng(tex, data);
                }
                if (data[0] == 0xFF && data[1] == 0xD8)
                {
                    return ReadJpegSize(tex, data);
                }
            }
            catch (Exception e) when (e is IndexOutOfRangeException || e is InvalidDataException || e is ArgumentException)
            {
            }
            return false;
        }

        private static byte ToByte(float v) => (byte)Math.Round(Math.Clamp(v, 0f, 1f) * 255f);

        private static void PutInt(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24);
            b[at + 1] = (byte)(v >> 16);
            b[at + 2] = (byte)(v >> 8);
            b[at + 3] = (byte)v;
        }

        private static int GetInt(byte[] b, int at) => (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3];

        private static uint[] crcTable;

        private static uint Crc(byte[] type, byte[] data)
        {
            if (crcTable == null)
            {
                var t = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++)
                    {
                        c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    }
                    t[n] = c;
                }
                crcTable = t;
            }
            uint crc = 0xFFFFFFFFu;
            foreach (byte[] part in new[] { type, data })
            {
                foreach (byte b in part)
                {
                    crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
                }
            }
            return crc ^ 0xFFFFFFFFu;
        }

        private static void WriteChunk(Stream s, string type, byte[] data)
        {
            var head = new byte[4];
            PutInt(head, 0, data.Length);
            s.Write(head, 0, 4);
            byte[] t = System.Text.Encoding.ASCII.GetBytes(type);
            s.Write(t, 0, 4);
            s.Write(data, 0, data.Length);
            PutInt(head, 0, (int)Crc(t, data));
            s.Write(head, 0, 4);
        }

        private static bool ReadPng(Texture2D tex, byte[] data)
        {
            int pos = 8, w = 0, h = 0, depth = 0, type = 0, interlace = 0;
            var idat = new MemoryStream();
            while (pos + 8 <= data.Length)
            {
                int len = GetInt(data, pos);
                string name = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
                if (name == "IHDR")
                {
                    w = GetInt(data, pos + 8);
                    h = GetInt(data, pos + 12);
                    depth = data[pos + 16];
                    type = data[pos + 17];
                    interlace = data[pos + 20];
                }
                else if (name == "IDAT")
                {
                    idat.Write(data, pos + 8, len);
                }
                else if (name == "IEND")
                {
                    break;
                }
                pos += 12 + len;
            }
            if (w <= 0 || h <= 0)
            {
                return false;
            }
            tex.SetSize(w, h);
            int channels = type == 0 ? 1 : type == 2 ? 3 : type == 4 ? 2 : type == 6 ? 4 : 0;
            if (depth != 8 || channels == 0 || interlace != 0)
            {
                return true;
            }
            idat.Position = 0;
            var raw = new MemoryStream();
            using (var zs = new ZLibStream(idat, CompressionMode.Decompress))
            {
                zs.CopyTo(raw);
            }
            byte[] r = raw.ToArray();
            int stride = w * channels;
            var prev = new byte[stride];
            var cur = new byte[stride];
            var px = new Color[w * h];
            for (int row = 0; row < h; row++)
            {
                int at = row * (stride + 1);
                byte filter = r[at];
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= channels ? cur[i - channels] : 0;
                    int b = prev[i];
                    int c = i >= channels ? prev[i - channels] : 0;
                    int add = filter switch
                    {
                        1 => a,
                        2 => b,
                        3 => (a + b) / 2,
                        4 => Paeth(a, b, c),
                        _ => 0,
                    };
                    cur[i] = (byte)(r[at + 1 + i] + add);
                }
                for (int x = 0; x < w; x++)
                {
                    int o = x * channels;
                    float g = cur[o] / 255f;
                    px[(h - 1 - row) * w + x] = channels switch
                    {
                        1 => new Color(g, g, g, 1f),
                        2 => new Color(g, g, g, cur[o + 1] / 255f),
                        3 => new Color(g, cur[o + 1] / 255f, cur[o + 2] / 255f, 1f),
                        _ => new Color(g, cur[o + 1] / 255f, cur[o + 2] / 255f, cur[o + 3] / 255f),
                    };
                }
                (prev, cur) = (cur, prev);
            }
            tex.SetPixels(px);
            return true;
        }

        private static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }

        private static bool ReadJpegSize(Texture2D tex, byte[] data)
        {
            int pos = 2;
            while (pos + 9 < data.Length && data[pos] == 0xFF)
            {
                byte marker = data[pos + 1];
                int len = (data[pos + 2] << 8) | data[pos + 3];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    int h = (data[pos + 5] << 8) | data[pos + 6];
                    int w = (data[pos + 7] << 8) | data[pos + 8];
                    if (w <= 0 || h <= 0)
                    {
                        return false;
                    }
                    tex.SetSize(w, h);
                    return true;
                }
                pos += 2 + len;
            }
            return false;
        }

        /// <summary>Baseline JPG writer, 3 components without subsampling; each block is coded by its DC
        /// coefficient alone (one end-of-block code for the rest).</summary>
        private static class JpegWriter
        {
            private static readonly byte[] DcCounts = { 0, 1, 5, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0, 0, 0 };

            public static byte[] Write(int w, int h, Color[] px)
            {
                var s = new MemoryStream();
                s.Write(new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 16, (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 1, 1, 0, 0, 1, 0, 1, 0, 0 });
                var dqt = new List<byte> { 0xFF, 0xDB, 0, 67, 0 };
                for (int i = 0; i < 64; i++)
                {
                    dqt.Add(8);
                }
                s.Write(dqt.ToArray());
                s.Write(new byte[] { 0xFF, 0xC0, 0, 17, 8, (byte)(h >> 8), (byte)h, (byte)(w >> 8), (byte)w, 3, 1, 0x11, 0, 2, 0x11, 0, 3, 0x11, 0 });
                var dht = new List<byte> { 0xFF, 0xC4, 0, 2 + 17 + 12 + 17 + 2, 0x00 };
                dht.AddRange(DcCounts);
                for (byte v = 0; v < 12; v++)
                {
                    dht.Add(v);
                }
                dht.AddRange(new byte[] { 0x10, 1, 1, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0x00, 0xF0 });
                s.Write(dht.ToArray());
                s.Write(new byte[] { 0xFF, 0xDA, 0, 12, 3, 1, 0, 2, 0, 3, 0, 0, 63, 0 });

                // Canonical codes of the DC table: category -> (code, length).
                var codes = new int[12];
                var lengths = new int[12];
                int code = 0, k = 0;
                for (int len = 1; len <= 16; len++)
                {
                    for (int i = 0; i < DcCounts[len - 1]; i++)
                    {
                        codes[k] = code++;
                        lengths[k++] = len;
                    }
                    code <<= 1;
                }

                var bits = new BitWriter(s);
                var last = new int[3];
                for (int by = 0; by < (h + 7) / 8; by++)
                {
                    for (int bx = 0; bx < (w + 7) / 8; bx++)
                    {
                        var sum = new float[3];
                        for (int y = 0; y < 8; y++)
                        {
                            for (int x = 0; x < 8; x++)
                            {
                                int ix = Math.Min(bx * 8 + x, w - 1), iy = h - 1 - Math.Min(by * 8 + y, h - 1);
                                Color c = px[iy * w + ix];
                                float r = c.r * 255f, g = c.g * 255f, b = c.b * 255f;
                                sum[0] += 0.299f * r + 0.587f * g + 0.114f * b;
                                sum[1] += -0.1687f * r - 0.3313f * g + 0.5f * b + 128f;
                                sum[2] += 0.5f * r - 0.4187f * g - 0.0813f * b + 128f;
                            }
                        }
                        for (int comp = 0; comp < 3; comp++)
                        {
                            int dc = Math.Clamp((int)Math.Round(sum[comp] / 64f - 128f), -128, 127);
                            int diff = dc - last[comp];
                            last[comp] = dc;
                            int mag = Math.Abs(diff), cat = 0;
                            while (mag >> cat != 0)
                            {
                                cat++;
                            }
                            bits.Put(codes[cat], lengths[cat]);
                            if (cat > 0)
                            {
                                bits.Put(diff < 0 ? diff + (1 << cat) - 1 : diff, cat);
                            }
                            bits.Put(0, 1);
                        }
                    }
                }
                bits.Flush();
                s.Write(new byte[] { 0xFF, 0xD9 });
                return s.ToArray();
            }

            private sealed class BitWriter
            {
                private readonly Stream s;
                private int acc, count;

                public BitWriter(Stream s)
                {
                    this.s = s;
                }

                public void Put(int value, int length)
                {
                    for (int i = length - 1; i >= 0; i--)
                    {
                        acc = (acc << 1) | ((value >> i) & 1);
                        if (++count == 8)
                        {
                            Emit();
                        }
                    }
                }

                public void Flush()
                {
                    while (count != 0)
                    {
                        Put(1, 1);
                    }
                }

                private void Emit()
                {
                    s.WriteByte((byte)acc);
                    if (acc == 0xFF)
                    {
                        s.WriteByte(0);
                    }
                    acc = 0;
                    count = 0;
                }
            }
        }
    }
}
