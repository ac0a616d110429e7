using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace ControlLibrary
{
    class Tiff
    {
        /// <summary>
        /// Only the first frame is returned. The frames are read on load, so the file is closed
        /// on return.
        /// </summary>
        public static ImageSource Convert(string file)
        {
            using Stream istream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read);
            var decoder = new TiffBitmapDecoder(istream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            return decoder.Frames[0];
        }

    } // Tiff
}
