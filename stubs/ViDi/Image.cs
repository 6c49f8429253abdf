// Stand-in for the ViDi2 runtime's image interfaces (ViDi2.IImage and its locks), written from the
// product's callers: EiImage (012) wraps VisionPro images behind them, and the score maps are read back.
using System;
using System.Runtime.InteropServices;

namespace ViDi2
{
    public enum ImageChannelDepth { Bits8, Bits16 }

    public enum ImageRGBOrder { Undefined }

    public enum ImageFormat { Bmp, Jpeg, Tiff, Png }

    /// <summary>
    /// An image the runtime processes: 1 channel (8 or 16 bits) or 3 planar 8-bit channels.
    /// </summary>
    public interface IImage : IDisposable
    {
        int Width { get; }
        int Height { get; }
        int Channels { get; }
        ImageChannelDepth ChannelDepth { get; }
        IImageLock Lock { get; }
    }

    /// <summary>
    /// Pixel access of a 1-channel image: the first row at PixelData, Step bytes per row.
    /// </summary>
    public interface IImageLock : IDisposable
    {
        IntPtr PixelData { get; }
        int Step { get; }
    }

    /// <summary>
    /// Pixel access of a multi-channel image, one plane per channel.
    /// </summary>
    public interface IPlanarImageLock : IImageLock
    {
        IntPtr[] PixelDatas { get; }
        int[] Steps { get; }
    }

    /// <summary>
    /// What the runtime's tools compute from an image: the mean grey level (0..1) and the pixels
    /// brighter than half scale (count, centroid, bounding box and their mean grey level).
    /// </summary>
    internal class ImageStats
    {
        public int Width, Height, Bright, MinX = int.MaxValue, MinY = int.MaxValue, MaxX = -1, MaxY = -1;
        public double Mean, BrightMean, CenterX, CenterY;

        public double BoxWidth => Bright == 0 ? 0 : MaxX - MinX + 1;
        public double BoxHeight => Bright == 0 ? 0 : MaxY - MinY + 1;

        public static ImageStats Of(IImage image)
        {
            var s = new ImageStats { Width = image.Width, Height = image.Height };
            int bytes = image.ChannelDepth == ImageChannelDepth.Bits16 ? 2 : 1;
            double full = bytes == 2 ? 65535.0 : 255.0;
            using (var lk = image.Lock)
            {
                IntPtr[] planes = image.Channels == 1 ? new[] { lk.PixelData } : ((IPlanarImageLock)lk).PixelDatas;
                int[] steps = image.Channels == 1 ? new[] { lk.Step } : ((IPlanarImageLock)lk).Steps;
                var row = new byte[s.Width * bytes];
                var grey = new double[s.Width];
                double sum = 0, brightSum = 0, sx = 0, sy = 0;
                for (int y = 0; y < s.Height; y++)
                {
                    Array.Clear(grey, 0, grey.Length);
                    for (int p = 0; p < planes.Length; p++)
                    {
                        Marshal.Copy(planes[p] + y * steps[p], row, 0, row.Length);
                        for (int x = 0; x < s.Width; x++)
                            grey[x] += (bytes == 2 ? BitConverter.ToUInt16(row, 2 * x) : row[x]) / full / planes.Length;
                    }
                    for (int x = 0; x < s.Width; x++)
                    {
                        sum += grey[x];
                        if (grey[x] < 0.5)
                            continue;
                        s.Bright++;
                        brightSum += grey[x];
                        sx += x;
                        sy += y;
                        s.MinX = Math.Min(s.MinX, x); s.MaxX = Math.Max(s.MaxX, x);
                        s.MinY = Math.Min(s.MinY, y); s.MaxY = Math.Max(s.MaxY, y);
                    }
                }
                s.Mean = s.Width * s.Height == 0 ? 0 : sum / (s.Width * s.Height);
                if (s.Bright > 0)
                {
                    s.BrightMean = brightSum / s.Bright;
                    s.CenterX = sx / s.Bright;
                    s.CenterY = sy / s.Bright;
                }
            }
            return s;
        }
    }
}
