// Stand-in for the host: Android.Graphics (colours, and bitmaps that keep their encoded bytes and size); not part of the app.
using System;
using System.IO;

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;
        Color(uint argb) { this.argb = unchecked((int)argb); }
        public static implicit operator int(Color c) => c.argb;
        public static Color Black => new Color(0xFF000000);
        public static Color Red => new Color(0xFFFF0000);
        public static Color IndianRed => new Color(0xFFCD5C5C);
        public static Color Transparent => new Color(0);
        public override string ToString() => "#" + ((uint)argb).ToString("X8");
    }

    /// <summary>A bitmap keeps its encoded bytes and its size; Compress writes the bytes out.</summary>
    public sealed class Bitmap : Java.Lang.Object
    {
        public enum CompressFormat { Jpeg, Png, Webp }

        readonly byte[] encoded;
        readonly string format;
        public int Width { get; }
        public int Height { get; }

        Bitmap(byte[] encoded, string format, int width, int height) { this.encoded = encoded; this.format = format; Width = width; Height = height; }

        /// <summary>The bitmap, or null for bytes that are no PNG, JPEG, GIF, BMP or WebP image.</summary>
        internal static Bitmap Decode(byte[] data, int offset, int length)
        {
            if (data == null || length <= 0) return null;
            var bytes = new byte[length];
            Array.Copy(data, offset, bytes, 0, length);
            // Only the header is read, so bytes with a valid header but broken image data still
            // give a bitmap; Android would return null.
            var size = Measure(bytes, out string format);
            return size == null ? null : new Bitmap(bytes, format, size.Value.W, size.Value.H);
        }

        /// <summary>
        /// Format and quality are ignored: the original encoded bytes are written as they are,
        /// where Android re-encodes the pixels.
        /// </summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            stream.Write(encoded, 0, encoded.Length);
            return true;
        }

        public override string ToString() => format + " " + Width + "x" + Height + " " + encoded.Length + " bytes";

        /// <summary>Width and height from the image header.</summary>
        static (int W, int H)? Measure(byte[] b, out string format)
        {
            format = null;
            int BE16(int i) => (b[i] << 8) | b[i + 1];
            int BE32(int i) => (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3];
            int LE16(int i) => b[i] | (b[i + 1] << 8);
            int LE32(int i) => b[i] | (b[i + 1] << 8) | (b[i + 2] << 16) | (b[i + 3] << 24);
            try
            {
                if (b.Length >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
                { format = "png"; return (BE32(16), BE32(20)); }
                if (b.Length >= 10 && b[0] == 'G' && b[1] == 'I' && b[2] == 'F')
                { format = "gif"; return (LE16(6), LE16(8)); }
                if (b.Length >= 26 && b[0] == 'B' && b[1] == 'M')
                { format = "bmp"; return (LE32(18), Math.Abs(LE32(22))); }
                if (b.Length >= 30 && b[0] == 'R' && b[1] == 'I' && b[2] == 'F' && b[3] == 'F' && b[8] == 'W' && b[9] == 'E' && b[10] == 'B' && b[11] == 'P')
                {
                    format = "webp";
                    if (b[15] == ' ') return (LE16(26) & 0x3FFF, LE16(28) & 0x3FFF);
                    if (b[15] == 'L') { int v = LE32(21); return ((v & 0x3FFF) + 1, ((v >> 14) & 0x3FFF) + 1); }
                    if (b[15] == 'X') return ((b[24] | (b[25] << 8) | (b[26] << 16)) + 1, (b[27] | (b[28] << 8) | (b[29] << 16)) + 1);
                    return null;
                }
                if (b.Length >= 4 && b[0] == 0xFF && b[1] == 0xD8)
                {
                    format = "jpeg";
                    int i = 2;
                    while (i + 9 < b.Length)
                    {
                        if (b[i] != 0xFF) return null;
                        int marker = b[i + 1];
                        if (marker == 0xFF) { i++; continue; }
                        if (marker >= 0xD0 && marker <= 0xD9 || marker == 0x01) { i += 2; continue; }
                        if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                            return (BE16(i + 7), BE16(i + 5));
                        i += 2 + BE16(i + 2);
                    }
                }
            }
            catch (IndexOutOfRangeException) { }
            return null;
        }
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => Bitmap.Decode(data, offset, length);

        public static Bitmap DecodeStream(Stream stream)
        {
            if (stream == null) return null;
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            return Bitmap.Decode(ms.GetBuffer(), 0, (int)ms.Length);
        }
    }
}
