/*
 * Draws a WMF, EMF or other System.Drawing image onto a new bitmap scaled by rate, and returns it
 * as a WPF ImageSource.
 */
using System.Windows;
using System.Windows.Media;

namespace ControlLibrary
{
  class Meta
  {
    public static ImageSource Convert(string path, double rate = 1)
    {
      using (System.Drawing.Image img = System.Drawing.Image.FromFile(path))
      using (System.Drawing.Bitmap newImg =
        new System.Drawing.Bitmap(
          (int)(img.Size.Width * rate),
          (int)(img.Size.Height * rate)))
      using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(newImg))
      {
        // Sizes truncate, so rate 0.5 on 301 pixels gives 150.
        g.DrawImage(img, 0, 0, (int)(img.Size.Width * rate), (int)(img.Size.Height * rate));
        return ImageConv.ToImageSource(newImg);
      }

    }// Convert
  }//Meta
}//ControlLib
