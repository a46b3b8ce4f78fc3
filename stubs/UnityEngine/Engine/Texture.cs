// Stand-in for Unity's UnityEngine.Texture, Texture2D, RenderTexture and Sprite (not the engine): sizes and pixels held in memory.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        private Color[] pixels;

        public Texture2D(int width, int height) => Resize(width, height);

        private void Resize(int w, int h)
        {
            width = w;
            height = h;
            pixels = new Color[Math.Max(0, w * h)];
        }

        /// <summary>
        /// Out-of-range coordinates are always clamped here, while Unity clamps or repeats them by
        /// the texture's wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) => pixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];
        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;
        public Color[] GetPixels() => (Color[])pixels.Clone();

        public void SetPixels(Color[] colors)
        {
            if (colors.Length != pixels.Length) throw new ArgumentException("Texture2D.SetPixels: size of data to be filled was larger than the size of data in the texture.");
            colors.CopyTo(pixels, 0);
        }

        // Apply uploads the pixels to the GPU; there is none here, the pixels above are the texture.
        public void Apply() { }

        /// <summary>The pixels as an 8-bit RGBA PNG, bottom row last as Unity stores rows bottom-up.</summary>
        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    Color c = pixels[y * width + x];
                    raw.WriteByte((byte)Math.Clamp((int)Math.Round(c.r * 255f), 0, 255));
                    raw.WriteByte((byte)Math.Clamp((int)Math.Round(c.g * 255f), 0, 255));
                    raw.WriteByte((byte)Math.Clamp((int)Math.Round(c.b * 255f), 0, 255));
                    raw.WriteByte((byte)Math.Clamp((int)Math.Round(c.a * 255f), 0, 255));
                }
            }
            var packed = new MemoryStream();
            using (var z = new ZLibStream(packed, CompressionLevel.Optimal, true)) raw.WriteTo(z);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            WriteBigEndian(header, 0, width);
            WriteBigEndian(header, 4, height);
            header[8] = 8;
            header[9] = 6;
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", packed.ToArray());
            WriteChunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        private static void WriteBigEndian(byte[] target, int offset, int value)
        {
            target[offset] = (byte)(value >> 24);
            target[offset + 1] = (byte)(value >> 16);
            target[offset + 2] = (byte)(value >> 8);
            target[offset + 3] = (byte)value;
        }

        private static void WriteChunk(Stream s, string type, byte[] body)
        {
            var head = new byte[8];
            WriteBigEndian(head, 0, body.Length);
            byte[] typeBytes = System.Text.Encoding.ASCII.GetBytes(type);
            Array.Copy(typeBytes, 0, head, 4, 4);
            s.Write(head);
            s.Write(body);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in typeBytes) crc = Crc(crc, b);
            foreach (byte b in body) crc = Crc(crc, b);
            var tail = new byte[4];
            WriteBigEndian(tail, 0, (int)(crc ^ 0xFFFFFFFF));
            s.Write(tail);
        }

        private static uint Crc(uint crc, byte b)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            return crc;
        }

        /// <summary>
        /// Loads a PNG (8 bits a channel, grey, grey+alpha, RGB or RGBA, not interlaced) into this texture,
        /// resizing it to the image; false for data it cannot read, leaving the texture as it was.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            try
            {
                // Only PNG is read here, while Unity's LoadImage also reads JPG data, which
                // returns false here.
                return Png.Decode(data, this);
            }
            catch (Exception e) when (e is IOException || e is InvalidDataException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                return false;
            }
        }

        private static class Png
        {
            public static bool Decode(byte[] data, Texture2D texture)
            {
                byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
                if (data == null || data.Length < 8 || !data.AsSpan(0, 8).SequenceEqual(signature)) return false;
                int w = 0, h = 0, channels = 0;
                var idat = new MemoryStream();
                for (int pos = 8; pos + 8 <= data.Length;)
                {
                    int length = BigEndian(data, pos);
                    string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
                    int body = pos + 8;
                    if (type == "IHDR")
                    {
                        w = BigEndian(data, body);
                        h = BigEndian(data, body + 4);
                        int bitDepth = data[body + 8], colorType = data[body + 9], interlace = data[body + 12];
                        channels = colorType switch { 0 => 1, 4 => 2, 2 => 3, 6 => 4, _ => 0 };
                        if (bitDepth != 8 || interlace != 0 || channels == 0) return false;
                    }
                    else if (type == "IDAT") idat.Write(data, body, length);
                    else if (type == "IEND") break;
                    pos = body + length + 4;
                }
                if (w <= 0 || h <= 0) return false;

                idat.Position = 0;
                int stride = w * channels;
                var raw = new byte[h * (stride + 1)];
                using (var z = new ZLibStream(idat, CompressionMode.Decompress))
                {
                    int read = 0, n;
                    while (read < raw.Length && (n = z.Read(raw, read, raw.Length - read)) > 0) read += n;
                    if (read < raw.Length) return false;
                }

                var rows = new byte[h * stride];
                for (int y = 0; y < h; y++)
                {
                    int filter = raw[y * (stride + 1)];
                    for (int x = 0; x < stride; x++)
                    {
                        int i = y * stride + x;
                        int a = x >= channels ? rows[i - channels] : 0;
                        int b = y > 0 ? rows[i - stride] : 0;
                        int c = x >= channels && y > 0 ? rows[i - stride - channels] : 0;
                        int predictor = filter switch
                        {
                            0 => 0,
                            1 => a,
                            2 => b,
                            3 => (a + b) / 2,
                            4 => Paeth(a, b, c),
                            _ => throw new InvalidDataException("PNG filter " + filter),
                        };
                        rows[i] = (byte)(raw[y * (stride + 1) + 1 + x] + predictor);
                    }
                }

                texture.Resize(w, h);
                for (int y = 0; y < h; y++)
                {
                    for (int x = 0; x < w; x++)
                    {
                        int i = y * stride + x * channels;
                        byte r = rows[i], g = channels >= 3 ? rows[i + 1] : r, bl = channels >= 3 ? rows[i + 2] : r;
                        byte al = channels == 2 ? rows[i + 1] : channels == 4 ? rows[i + 3] : (byte)255;
                        // PNG rows run top to bottom; Unity's row 0 is the bottom one.
                        texture.pixels[(h - 1 - y) * w + x] = new Color32(r, g, bl, al);
                    }
                }
                return true;
            }

            private static int BigEndian(byte[] d, int i) => d[i] << 24 | d[i + 1] << 16 | d[i + 2] << 8 | d[i + 3];

            private static int Paeth(int a, int b, int c)
            {
                int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
            }
        }
    }

    public class RenderTexture : Texture
    {
        public int depth;

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        /// <summary>In pixels from the rect's corner, as Unity gives it.</summary>
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit,
            };
    }
}
