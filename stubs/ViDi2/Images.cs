// Stand-in for the host's SDK: the image types that the plug-in and CLIPLib name, written from
// their callers. Not the host's code.
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace ViDi2
{
    /// <summary>
    /// File formats an image can be saved in.
    /// </summary>
    public enum ImageFormat
    {
        Png,
    }

    /// <summary>
    /// Bit depth of one channel of a raw image.
    /// </summary>
    public enum ImageChannelDepth
    {
        Depth_8,
    }

    /// <summary>
    /// An image of the host, readable as a bitmap.
    /// </summary>
    public interface IImage : IDisposable
    {
        int Width { get; }

        int Height { get; }

        /// <summary>
        /// The image as a bitmap; it belongs to the image.
        /// </summary>
        Bitmap Bitmap { get; }

        void Save(Stream stream, ImageFormat format);
    }

    /// <summary>
    /// An image over a bitmap, which it disposes with itself.
    /// </summary>
    public class FormsImage : IImage
    {
        public FormsImage(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public int Width => Bitmap.Width;

        public int Height => Bitmap.Height;

        public Bitmap Bitmap { get; }

        public void Save(Stream stream, ImageFormat format)
        {
            Bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
        }

        public void Dispose()
        {
            Bitmap.Dispose();
        }
    }

    /// <summary>
    /// An image over a copy of a raw buffer of 8-bit grey pixels, row by row with the given stride.
    /// </summary>
    public class RawImage : FormsImage
    {
        public RawImage(int width, int height, int channels, ImageChannelDepth depth, IntPtr data, int stride)
            : base(ToBitmap(width, height, channels, data, stride))
        {
        }

        private static Bitmap ToBitmap(int width, int height, int channels, IntPtr data, int stride)
        {
            var row = new byte[stride];
            var bitmap = new Bitmap(width, height);
            for (var y = 0; y < height; y++)
            {
                Marshal.Copy(data + y * stride, row, 0, stride);
                for (var x = 0; x < width; x++)
                {
                    int v = row[x * channels];
                    bitmap.SetPixel(x, y, Color.FromArgb(v, v, v));
                }
            }
            return bitmap;
        }
    }

    /// <summary>
    /// A 2D affine transform.
    /// </summary>
    [Serializable]
    public struct Matrix
    {
        public double M11 { get; set; }
        public double M12 { get; set; }
        public double M21 { get; set; }
        public double M22 { get; set; }
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
    }
}
