// Stand-in for Cognex VisionPro, written from the product's callers: reading and writing image files, and the
// image-processing operations CogCopyRegion and CogAffineTransform on 8-bit images.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Cognex.VisionPro.ImageFile
{
    public enum CogImageFileModeConstants { Read, Write }

    /// <summary>One image per file (bmp, png, jpg, tif): 8-bit indexed files read as CogImage8Grey, others as colour.</summary>
    public class CogImageFile : IDisposable
    {
        private string fileName;
        private ICogImage image;

        public void Open(string fileName, CogImageFileModeConstants mode)
        {
            this.fileName = fileName;
            image = null;
            if (mode != CogImageFileModeConstants.Read) return;
            using (var bitmap = new Bitmap(fileName))
                image = bitmap.PixelFormat == PixelFormat.Format8bppIndexed ? new CogImage8Grey(bitmap) : (ICogImage)new CogImage24PlanarColor(bitmap);
        }

        public int Count => image == null ? 0 : 1;
        public ICogImage this[int index] => index == 0 && image != null ? image : throw new ArgumentOutOfRangeException(nameof(index));

        /// <summary>Writes the image to the open file, in the format its extension names.</summary>
        public void Append(ICogImage image)
        {
            this.image = image;
            using (var bitmap = image.ToBitmap())
            {
                switch (Path.GetExtension(fileName).ToLowerInvariant())
                {
                    case ".bmp": bitmap.Save(fileName, ImageFormat.Bmp); break;
                    case ".jpg": case ".jpeg": bitmap.Save(fileName, ImageFormat.Jpeg); break;
                    case ".tif": case ".tiff": bitmap.Save(fileName, ImageFormat.Tiff); break;
                    default: bitmap.Save(fileName, ImageFormat.Png); break;
                }
            }
        }

        public void Close() => fileName = null;
        public void Dispose() => Close();
    }
}

namespace Cognex.VisionPro.ImageProcessing
{
    /// <summary>Copies pixels of one 8-bit image into another at the same pixel positions.</summary>
    public class CogCopyRegion
    {
        /// <summary>Copies the whole input where it overlaps the destination (a new image when it is null); no region is supported.</summary>
        public ICogImage Execute(ICogImage input, ICogRegion region, ICogImage destination,
            out bool inputClipped, out bool destinationClipped, out ICogRegion destinationRegion)
        {
            if (region != null) throw new NotSupportedException("CogCopyRegion copies whole images only.");
            var src = (CogImage8Grey)input;
            var dst = (CogImage8Grey)destination ?? new CogImage8Grey(src.Width, src.Height);
            int width = Math.Min(src.Width, dst.Width), height = Math.Min(src.Height, dst.Height);
            for (int y = 0; y < height; y++) Array.Copy(src.Pixels, y * src.Width, dst.Pixels, y * dst.Width, width);
            inputClipped = width < src.Width || height < src.Height;
            destinationClipped = width < dst.Width || height < dst.Height;
            destinationRegion = null;
            return dst;
        }
    }

    /// <summary>Samples a grey or colour image inside an affine rectangle into a new upright image, one pixel per unit of side length.</summary>
    public class CogAffineTransform
    {
        public ICogImage Execute(ICogImage input, CogRectangleAffine region, out ICogImage outputMask)
        {
            int width = (int)Math.Round(region.SideXLength), height = (int)Math.Round(region.SideYLength);
            var colour = input as CogImage24PlanarColor;
            var dst = colour == null ? new CogImage8Grey(width, height) : (ICogImage)new CogImage24PlanarColor(width, height);
            byte[][] from = colour?.Planes ?? new[] { ((CogImage8Grey)input).Pixels };
            byte[][] to = (dst as CogImage24PlanarColor)?.Planes ?? new[] { ((CogImage8Grey)dst).Pixels };
            var toPixels = input.GetTransform("#", region.SelectedSpaceName);
            double ox = region.CornerOriginX, oy = region.CornerOriginY;
            double xx = region.CornerXX - ox, xy = region.CornerXY - oy, yx = region.CornerYX - ox, yy = region.CornerYY - oy;
            for (int j = 0; j < height; j++)
                for (int i = 0; i < width; i++)
                {
                    double u = (i + 0.5) / width, v = (j + 0.5) / height;
                    toPixels.MapPoint(ox + u * xx + v * yx, oy + u * xy + v * yy, out double px, out double py);
                    int sx = (int)Math.Floor(px), sy = (int)Math.Floor(py);
                    if (sx >= 0 && sy >= 0 && sx < input.Width && sy < input.Height)
                        for (int p = 0; p < to.Length; p++) to[p][j * width + i] = from[p][sy * input.Width + sx];
                }
            outputMask = null;
            return dst;
        }
    }
}
