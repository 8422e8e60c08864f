// Stand-in for the host: the Android barcode writer of ZXing.Net.Bindings.Android; encodes with ZXing.Net into a PNG held by a Bitmap; not part of the app.
using System.IO;
using System.IO.Compression;
using ZXing.Common;
using ZXing.Rendering;

namespace ZXing.Android
{
    public class BarcodeWriter : BarcodeWriter<global::Android.Graphics.Bitmap>
    {
        public BarcodeWriter() { Renderer = new BitmapRenderer(); }
    }

    public class BitmapRenderer : IBarcodeRenderer<global::Android.Graphics.Bitmap>
    {
        public global::Android.Graphics.Bitmap Render(BitMatrix matrix, BarcodeFormat format, string content) => Render(matrix, format, content, null);

        public global::Android.Graphics.Bitmap Render(BitMatrix matrix, BarcodeFormat format, string content, EncodingOptions options)
        {
            // Set modules are always black and the rest white here; ZXing's Android renderer takes
            // these colors from its Foreground and Background properties.
            byte[] png = Png(matrix);
            return global::Android.Graphics.BitmapFactory.DecodeByteArray(png, 0, png.Length);
        }

        /// <summary>A 1-bit greyscale PNG: set modules black, the rest white.</summary>
        static byte[] Png(BitMatrix m)
        {
            int w = m.Width, h = m.Height, stride = (w + 7) / 8;
            var raw = new byte[h * (stride + 1)];
            for (int y = 0; y < h; y++)
            {
                int row = y * (stride + 1);
                for (int x = 0; x < w; x++)
                    if (!m[x, y]) raw[row + 1 + x / 8] |= (byte)(0x80 >> (x % 8));
            }
            byte[] idat;
            using (var ms = new MemoryStream())
            {
                using (var z = new ZLibStream(ms, CompressionLevel.Optimal, true)) z.Write(raw, 0, raw.Length);
                idat = ms.ToArray();
            }
            using var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            var ihdr = new byte[13];
            BigEndian(ihdr, 0, w);
            BigEndian(ihdr, 4, h);
            ihdr[8] = 1;
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", idat);
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void BigEndian(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            BigEndian(head, 0, data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8; i++) crc = Crc(crc, head[i]);
            foreach (byte b in data) crc = Crc(crc, b);
            var tail = new byte[4];
            BigEndian(tail, 0, (int)~crc);
            s.Write(tail, 0, 4);
        }

        static uint Crc(uint crc, byte b)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            return crc;
        }
    }
}
