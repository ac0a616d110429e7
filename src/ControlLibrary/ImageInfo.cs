/*
 * Loads an image file into a WPF ImageSource, choosing the decoder by extension: PBM, PGM and PPM
 * go through one shared PNMReader, WMF and EMF go through Meta, and every other extension goes
 * through a frozen BitmapImage. The constructor runs Decode and then fills Width, Height, Original
 * and Title from the result. Tip builds hover text from those values and the file's size on disk.
 * SaveToFile stands apart and writes a BitmapSource with an encoder chosen by extension.
 */
using System;
using System.Text;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ControlLibrary
{
    public class ImageInfo
    {
        [System.Runtime.InteropServices.DllImport("Shlwapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern int StrFormatByteSize(
            long fileSize,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)]
            System.Text.StringBuilder buffer,
            int bufferSize);
        /// <summary>
        /// Formats the byte count with the Windows shell into a 20-character buffer, then replaces
        /// the Japanese word for bytes with "Byte".
        /// </summary>
        public static string ToFileSizeApi(long file_size)
        {
            StringBuilder result = new StringBuilder(20);
            StrFormatByteSize(file_size, result, 20);
            return result.ToString().Replace("バイト","Byte");
        } // ToFileSizeApi

        /// <summary>
        /// Static, so setting it changes the Tip text of every instance at once.
        /// </summary>
        public static bool Spotlight { get; set; } = false;
        public ImageSource Screen { get; private set; }
        public string Tip
        {
            get
            {
                try
                {
                    FileInfo fi = new FileInfo(Original);
                    var file = Path.GetDirectoryName(Original);
                    var name = Path.GetFileName(Original);
                    return Spotlight
                      ? string.Format("size:{0}x{1}\n{2}.", Width, Height, ToFileSizeApi(fi.Length))
                      : file + "\n" + name + "\n" + ToFileSizeApi(fi.Length) + ".";
                }
                catch
                {
                    // Reached when the file cannot be inspected, for example when Original is null
                    // after a failed load, in which case the text is size:0x0.
                    return string.Format("size:{0}x{1}", Width, Height);
                }
            }
        }
        public string Original { get; private set; }
        public string Title { get; private set; } = string.Empty;
        private static PNMReader _pnm = new PNMReader();
        public int Width { get; private set; }
        public int Height { get; private set; }

        public ImageInfo(string file)
        {
            try
            {
                // A decode failure lands in the empty catch, leaving Screen null, Width and Height
                // 0, Original null and Title empty, so callers must check these rather than expect
                // an exception.
                Decode(file);
                Width = (int)Screen.Width;
                Height = (int)Screen.Height;
                Original = file;
                Title = string.Format("{0}x{1}", Width, Height);
            }
            catch (Exception) { }
        }// ImageInfo

        private void Decode(string file)
        {
            string ext = Path.GetExtension(file).ToLower();
            switch (ext)
            {
                case ".pbm":
                case ".pgm":
                case ".ppm":
                    Screen = _pnm.Convert(file);
                    break;
                case ".wmf":
                case ".emf":
                    Screen = Meta.Convert(file); // Meta Viewer
                    break;
                default:
                    BitmapImage img = new BitmapImage();
                    img.BeginInit();
                    // OnLoad reads the whole file during EndInit, and Freeze makes the image
                    // usable from other threads.
                    img.CacheOption = BitmapCacheOption.OnLoad;
                    img.CreateOptions = BitmapCreateOptions.None;
                    img.UriSource = Libs.MediaUri(file);
                    img.EndInit();
                    img.Freeze();
                    Screen = img;
                    break;
            }
        } // Decode

        public static bool SaveToFile(ImageSource image, string file)
        {
            try
            {
                BitmapEncoder encoder;
                switch (Path.GetExtension(file).ToLower())
                {
                    // Unlisted extensions return false before any file is opened; matching ignores
                    // case because of ToLower.
                    default: return false;
                    case ".bmp": encoder = new BmpBitmapEncoder(); break;
                    case ".png": encoder = new PngBitmapEncoder(); break;
                    case ".gif": encoder = new GifBitmapEncoder(); break;
                    case ".wdp": encoder = new WmpBitmapEncoder(); break;
                    case ".jpg":
                    case ".jpeg": encoder = new JpegBitmapEncoder(); break;
                    case ".tif":
                    case ".tiff": encoder = new TiffBitmapEncoder(); break;
                }
                using (var fs = new FileStream(file, FileMode.Create))
                {
                    // Writes a single frame; an image that is not a BitmapSource makes this throw,
                    // and the catch turns that into false.
                    encoder.Frames.Add(BitmapFrame.Create(image as BitmapSource));
                    encoder.Save(fs);
                }
                return true;
            }
            catch (Exception) { }
            return false;
        }

    } // ImageInfo
}
