using System;
using System.IO;
using System.Text;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ControlLibrary
{
    /// <summary>
    /// Reads the Netpbm images: PBM, PGM and PPM, plain (P1-P3) and raw (P4-P6).
    /// </summary>
    public class PNMReader
    {
        /// <summary>
        /// Samples are scaled from the file's maxval to 0-255 (raw files above 255 hold two bytes,
        /// high first); in a bitmap 1 is black.
        /// </summary>
        public ImageSource Convert(string file)
        {
            byte[] data = File.ReadAllBytes(file);
            int pos = 0;
            string magic = Token(data, ref pos);
            // Only "P1" to "P6" are accepted; any other first token throws before the sizes are
            // read.
            if (2 != magic.Length || 'P' != magic[0] || magic[1] < '1' || '6' < magic[1])
                throw new InvalidDataException(file);
            int type = magic[1] - '0';
            int width = int.Parse(Token(data, ref pos));
            int height = int.Parse(Token(data, ref pos));
            // Bitmap headers carry no maxval field, so none is read for P1 and P4.
            int maxval = (1 == type || 4 == type) ? 1 : int.Parse(Token(data, ref pos));
            int channels = (3 == type || 6 == type) ? 3 : 1;
            var pixels = new byte[width * height * channels];

            if (1 == type)
            {
                // The bits may stand without spaces between them.
                for (int i = 0; i < pixels.Length; i++)
                {
                    // Comments and white space may come before each bit, and bits may run
                    // together, so "0110" gives four pixels.
                    SkipSpace(data, ref pos);
                    pixels[i] = (byte)('1' == data[pos++] ? 0 : 255);
                }
            }
            else if (type <= 3)
            {
                for (int i = 0; i < pixels.Length; i++)
                    pixels[i] = (byte)(int.Parse(Token(data, ref pos)) * 255 / maxval);
            }
            else if (4 == type)
            {
                // Token stops on the single white space byte after the header without consuming
                // it, so the raw data starts one byte later.
                pos++;  // the one white space after the header
                // Each row is padded to whole bytes; a width of 10 takes 2 bytes, and the last 6
                // bits of each row are unused.
                int rowBytes = (width + 7) / 8;
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        // Bits are read most significant first, so x = 0 is bit 7 of the row's
                        // first byte.
                        int bit = (data[pos + y * rowBytes + x / 8] >> (7 - x % 8)) & 1;
                        pixels[y * width + x] = (byte)(1 == bit ? 0 : 255);
                    }
                }
            }
            else
            {
                pos++;
                bool wide = 255 < maxval;
                for (int i = 0; i < pixels.Length; i++)
                {
                    // Example: with maxval 65535, the bytes 0xFF 0x00 give 65280 * 255 / 65535 =
                    // 254.
                    int value = wide ? (data[pos + 2 * i] << 8) | data[pos + 2 * i + 1] : data[pos + i];
                    pixels[i] = (byte)(value * 255 / maxval);
                }
            }

            var format = 3 == channels ? PixelFormats.Rgb24 : PixelFormats.Gray8;
            var image = BitmapSource.Create(width, height, 96, 96, format, null, pixels, width * channels);
            // Freezing makes the image read-only so it can be used from threads other than the
            // reading one.
            image.Freeze();
            return image;
        } // Convert

        private static void SkipSpace(byte[] data, ref int pos)
        {
            while (pos < data.Length)
            {
                // A comment runs to the end of its line; the newline itself is consumed by the
                // pos++ below.
                if ('#' == data[pos])
                {
                    while (pos < data.Length && '\n' != data[pos]) pos++;
                }
                else if (!char.IsWhiteSpace((char)data[pos]))
                {
                    return;
                }
                pos++;
            }
        } // SkipSpace

        private static string Token(byte[] data, ref int pos)
        {
            SkipSpace(data, ref pos);
            int start = pos;
            while (pos < data.Length && !char.IsWhiteSpace((char)data[pos]) && '#' != data[pos]) pos++;
            // At end of data this returns an empty string, which makes the int.Parse callers
            // throw.
            return Encoding.ASCII.GetString(data, start, pos - start);
        } // Token
    } // PNMReader
}
