/*
 * Wraps a VisionPro ICogImage so it can be passed wherever a ViDi2.IImage is expected. It can also
 * build such a wrapper from a one-channel ViDi2 image by copying its pixels into a new 8- or
 * 16-bit grey Cognex image. Size, channel count and depth are taken from the runtime type of the
 * wrapped image: 8-bit grey, 16-bit grey or 24-bit planar color. Raw pixel access goes through
 * Lock, which returns a new ImageLock; it fetches Cognex pixel memory only when a getter asks for
 * it and releases all of it on Dispose. Bitmap, BitmapSource and Save each convert through a new
 * GDI+ bitmap made by ToBitmap.
 */
using System;
using System.Drawing.Imaging;
using System.Drawing;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using Cognex.VisionPro;

namespace RalveLix
{
    // EiImage is a wrapper around a native RalveLix image (ICogImage) to ViDiNet/ViDi2 can use.
    // To use it use the ViDi2.IImage interface but pass an instance of EiImage when required.
    // To correctly unlock a buffer the using statement wihtin the python script must be called one time
    //
    // Example:
    // EiImage img = new EiImage( inImage )
    // irs = gInspectStation.Process( img )
    public class EiImage : ViDi2.IImage
    {
        /// <summary>
        /// ImageLock reads this field directly and picks its pixel-memory call from its runtime
        /// type; every size, depth and conversion member depends on it.
        /// </summary>
        internal ICogImage _image;

        /// <summary>
        /// Keeps a reference to the given image without copying its pixels, so the wrapper reflects
        /// later changes to that image.
        /// </summary>
        public EiImage(ICogImage image)
        {
            _image = image;
        }

        /// <summary>
        /// Copies a ViDi2 image into a new Cognex image. Only one channel at 8 or 16 bits is
        /// accepted: any other combination throws NotSupportedException, and a null argument throws
        /// ArgumentNullException.
        /// </summary>
        public EiImage( ViDi2.IImage image )
        {
            if ( image == null )
                throw new ArgumentNullException( nameof( image ) );

            if ( image.Channels == 1 && image.ChannelDepth == ViDi2.ImageChannelDepth.Bits8 )
            {
                // The source lock stays open for the whole copy and is disposed when this block
                // ends, after _image has been set.
                using ( var mem = image.Lock )
                {
                    CogImage8Grey cogimage = new CogImage8Grey( image.Width, image.Height );
                    // The Cognex memory is opened in Write mode over the full Width by Height area
                    // and is disposed right after the copy.
                    using ( ICogImage8PixelMemory cogmem = cogimage.Get8GreyPixelMemory( CogImageDataModeConstants.Write, 0, 0, image.Width, image.Height ) )
                    {
                        // The Cognex pointer and stride are passed as the first and fifth
                        // arguments, the source pointer and step as the second and sixth, and the
                        // last argument is bytes per pixel.
                        Utils.CopyImageMemory( cogmem.Scan0, mem.PixelData, image.Width, image.Height, cogmem.Stride, mem.Step, 1 );
                    }
                    _image = cogimage;
                }
            }
            else if ( image.Channels == 1 && image.ChannelDepth == ViDi2.ImageChannelDepth.Bits16 )
            {
                using ( var mem = image.Lock )
                {
                    CogImage16Grey cogimage = new CogImage16Grey( image.Width, image.Height );
                    using ( ICogImage16PixelMemory cogmem = cogimage.Get16GreyPixelMemory( CogImageDataModeConstants.Write, 0, 0, image.Width, image.Height ) )
                    {
                        // As in ImageLock.Step, the 16-bit stride is scaled by 2 so both strides
                        // are in bytes for 2-byte pixels; for example, a stride of 1024 becomes
                        // 2048 bytes per row.
                        Utils.CopyImageMemory( cogmem.Scan0, mem.PixelData, image.Width, image.Height, cogmem.Stride * 2, mem.Step, 2 );
                    }
                    _image = cogimage;
                }
            }
            else
                throw new NotSupportedException( "ViDi2.IImage channel and depth combination not supported" );
        }

        // Add a property to access the internal native VisionPro image by using EiImage.InternalImage
        public ICogImage InternalImage
        {
            get => _image;
        }

        // Implementation of the ViDi2.IImage interface (to know more see ViDi doc)
        public int Width
        {
            get => _image.Width;
        }

        public int Height
        {
            get => _image.Height;
        }

        public int Channels
        {
            get
            {
                // Only planar color counts as 3 channels; every other type reports 1, including
                // types that ChannelDepth rejects.
                if ( _image is ICogImage24PlanarColorData )
                    return 3;
                return 1;
            }
        }

        public ViDi2.ImageRGBOrder RGBOrder
        {
            // Always Undefined, even for planar color images.
            get => ViDi2.ImageRGBOrder.Undefined;
        }

        public ViDi2.ImageChannelDepth ChannelDepth
        {
            get
            {
                // Planar color uses 8 bits per plane, so it also maps to Bits8. A 16-bit root type
                // that does not expose 16-bit grey data still maps to Bits16, and all other types
                // throw.
                if ( _image is ICogImage8GreyData )
                    return ViDi2.ImageChannelDepth.Bits8;
                if ( _image is ICogImage24PlanarColorData )
                    return ViDi2.ImageChannelDepth.Bits8;
                if ( _image is ICogImage16GreyData )
                    return ViDi2.ImageChannelDepth.Bits16;
                if ( _image is ICogImage16Root )
                    return ViDi2.ImageChannelDepth.Bits16;
                throw new NotSupportedException( string.Format( "unsupported image type {0}", _image.GetType() ) );
            }
        }

        /// <summary>
        /// Each read creates a new Bitmap, which the caller owns and should dispose.
        /// </summary>
        public Bitmap Bitmap
        {
            get => _image.ToBitmap();
        }

        public BitmapSource BitmapSource
        {
            get
            {
                // Only the six GDI+ formats below are mapped; any other format throws before the
                // bitmap is locked.
                System.Windows.Media.PixelFormat pixelFormat;
                using Bitmap bitmap = Bitmap;
                // Map the System.Drawing.Imaging.PixelFormat of the input 'image' to the 
                // appropriate System.Windows.Media.PixelFormat for colored images
                if ( bitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppArgb )
                    pixelFormat = PixelFormats.Bgra32;
                else if ( bitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format24bppRgb )
                    pixelFormat = PixelFormats.Bgr24;
                else if ( bitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed )
                    pixelFormat = PixelFormats.Gray8;
                else if ( bitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format64bppArgb )
                    pixelFormat = PixelFormats.Rgba64;
                else if ( bitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format48bppRgb )
                    pixelFormat = PixelFormats.Rgb48;
                else if ( bitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format16bppGrayScale )
                    pixelFormat = PixelFormats.Gray16;
                else
                    throw new NotSupportedException( string.Format( "pixel format '{0}' not supported", bitmap.PixelFormat.ToString() ) );

                // The bitmap is locked in its own format, so no conversion happens and Stride
                // matches the chosen pixelFormat.
                System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits( new Rectangle( 0, 0, bitmap.Width, bitmap.Height ), ImageLockMode.ReadOnly, bitmap.PixelFormat );

                // Uses a fixed 96 DPI and no palette, with a buffer size of Stride times Height;
                // for example, 640x480 Bgr24 with a 1920-byte stride gives 921600 bytes. It runs
                // before UnlockBits so Scan0 is still valid while it is read.
                BitmapSource bitmapSource = System.Windows.Media.Imaging.BitmapSource.Create(
                    bitmapData.Width, bitmapData.Height,
                    96.0, 96.0,
                    pixelFormat, null,
                    bitmapData.Scan0, bitmapData.Stride * bitmapData.Height, bitmapData.Stride);

                bitmap.UnlockBits( bitmapData );

                // Freezing makes the result read-only, so it can be used from other threads, such
                // as a WPF UI thread.
                bitmapSource.Freeze();
                return bitmapSource;
            }
        }

        public ViDi2.IImageLock Lock
        {
            get
            {
                // Each access returns a new lock, and fetched memory is cached only inside that
                // lock, so callers must dispose every lock they get, for example with using.
                return new ImageLock( this );
            }
        }

        /// <summary>
        /// Only Bmp, Jpeg, Tiff and Png are written, each through its own Bitmap that is disposed
        /// afterwards; any other format throws NotSupportedException before anything is written to
        /// the stream.
        /// </summary>
        public void Save( System.IO.Stream stream, ViDi2.ImageFormat imageFormat )
        {
            switch ( imageFormat )
            {
                case ViDi2.ImageFormat.Bmp:
                    using ( Bitmap bitmap = Bitmap ) bitmap.Save( stream, ImageFormat.Bmp );
                    break;
                case ViDi2.ImageFormat.Jpeg:
                    using ( Bitmap bitmap = Bitmap ) bitmap.Save( stream, ImageFormat.Jpeg );
                    break;
                case ViDi2.ImageFormat.Tiff:
                    using ( Bitmap bitmap = Bitmap ) bitmap.Save( stream, ImageFormat.Tiff );
                    break;
                case ViDi2.ImageFormat.Png:
                    using ( Bitmap bitmap = Bitmap ) bitmap.Save( stream, ImageFormat.Png );
                    break;
                default:
                    throw new NotSupportedException( "format not supported" );
            }
        }

        /// <summary>
        /// Releases nothing, and the wrapped ICogImage is not disposed, so it stays usable after
        /// the wrapper is disposed.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Pixel memory is fetched on demand by the getters, once per lock, and kept in fields so
        /// Dispose can release what was fetched.
        /// </summary>
        private class ImageLock : ViDi2.IPlanarImageLock
        {          
            /// <summary>
            /// The _image of this owner decides which Cognex pixel-memory call each getter makes.
            /// </summary>
            private EiImage parent;

            /// <summary>
            /// mem80 holds either the 8-bit grey memory or the first color plane, so one lock fills
            /// it for only one image kind. mem81 and mem82 are set only for planar color, and
            /// mem160 only for 16-bit grey.
            /// </summary>
            private ICogImage8PixelMemory mem80;
            private ICogImage8PixelMemory mem81;
            private ICogImage8PixelMemory mem82;
            private ICogImage16PixelMemory mem160;

            internal ImageLock( EiImage parent )
            { 
                this.parent = parent;
            }

            public int Step
            {
                get
                {
                    // ??= fetches read-mode memory on first use and reuses it afterwards, so Step
                    // and PixelData on one lock share the same memory.
                    if ( parent._image is ICogImage8GreyData )
                        return ( mem80 ??= (parent._image as ICogImage8GreyData).Get8GreyPixelMemory( CogImageDataModeConstants.Read, 0, 0, parent.Width, parent.Height ) ).Stride;
                    if ( parent._image is ICogImage16GreyData )
                    {
                        mem160 ??= (parent._image as ICogImage16GreyData).Get16GreyPixelMemory( CogImageDataModeConstants.Read, 0, 0, parent.Width, parent.Height );
                        // The 16-bit stride is scaled by 2 to give bytes per row.
                        return mem160.Stride * 2;
                    }
                    throw new NotSupportedException( string.Format( "unsupported image type {0}", parent._image.GetType() ) );
                }
            }

            public int[] Steps
            {
                get
                {
                    // Grey images return a one-element array through Step, so they share its
                    // cached memory.
                    if ( parent._image is ICogImage8GreyData || parent._image is ICogImage16GreyData )
                        return new int[] { Step };
                    if ( parent._image is ICogImage24PlanarColorData )
                    {
                        // All three planes are fetched together the first time, and a non-null
                        // mem80 marks them as fetched.
                        if ( mem80 == null )
                            (parent._image as ICogImage24PlanarColorData).Get24PlanarColorPixelMemory( CogImageDataModeConstants.Read, 0, 0, parent.Width, parent.Height,
                                out mem80, out mem81, out mem82 );
                        return new int[] { mem80.Stride, mem81.Stride, mem82.Stride };
                    }
                    throw new NotSupportedException( string.Format( "unsupported image type {0}", parent._image.GetType() ) );
                }
            }

            public IntPtr[] PixelDatas
            {
                get
                {
                    // Grey images go through PixelData. Color planes are fetched here in ReadWrite
                    // mode, but if Steps ran first on this lock, its read-mode memory is reused
                    // instead.
                    if ( parent._image is ICogImage8GreyData || parent._image is ICogImage16GreyData )
                        return new IntPtr[] { PixelData };
                    if ( mem80 == null )
                        (parent._image as ICogImage24PlanarColorData).Get24PlanarColorPixelMemory( CogImageDataModeConstants.ReadWrite, 0, 0, parent.Width, parent.Height,
                           out mem80, out mem81, out mem82 );
                    // The pointers are returned with the third fetched plane first and the first
                    // fetched plane last.
                    return new IntPtr[] { mem82.Scan0, mem81.Scan0, mem80.Scan0 };
                }
            }

            public IntPtr PixelData
            {
                get
                {
                    if ( parent._image is ICogImage8GreyData )
                        return ( mem80 ??= (parent._image as ICogImage8GreyData).Get8GreyPixelMemory( CogImageDataModeConstants.Read, 0, 0, parent.Width, parent.Height ) ).Scan0;
                    if ( parent._image is ICogImage16GreyData )
                    {
                        mem160 ??= (parent._image as ICogImage16GreyData).Get16GreyPixelMemory( CogImageDataModeConstants.Read, 0, 0, parent.Width, parent.Height );
                        return mem160.Scan0;
                    }
                    // Planar color has no single pixel pointer; its planes are reached through
                    // PixelDatas.
                    throw new NotSupportedException( "PixelData Property not supported with multi channels images" );
                }
            }

            /// <summary>
            /// Releases whatever the getters fetched; fields that were never requested stay null
            /// and are skipped.
            /// </summary>
            public void Dispose()
            {
                if ( mem80 != null ) mem80.Dispose();
                if ( mem81 != null ) mem81.Dispose();
                if ( mem82 != null ) mem82.Dispose();
                if ( mem160 != null ) mem160.Dispose();
            }
        }
    }
}
