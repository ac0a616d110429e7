using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace ControlLibrary
{
    class Tiff
    {
        /// <summary>
        /// Only the first frame is returned. With the default cache option the stream must stay
        /// readable.
        /// </summary>
        public static ImageSource Convert(string file)
        {
            Stream istream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read);
            var decoder = new TiffBitmapDecoder(istream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
            return decoder.Frames[0];
        }

    } // Tiff
}
