// Stand-in for the ViDi2 runtime's image interfaces (ViDi2.IImage and its locks), written from the
// product's callers: EiImage wraps VisionPro images behind them, and the score maps are read back.
using System;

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
}
