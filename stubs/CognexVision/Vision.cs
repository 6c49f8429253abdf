// Stand-in for the core of Cognex.Vision (images, shapes, records, change events), written from the
// product's callers in RalveLix (ClassifyToolSetting, SegmentToolResult, SmartLineToolResult,
// EiSmartLineToolResult and the SmartLine settings), which reach it through the tools'
// VisionInteropTool and through CogCoreConverters.
using System;
using System.Collections.Generic;
using Cognex.Vision.Implementation;
using Cognex.VisionPro;

namespace Cognex.Vision
{
    /// <summary>
    /// An image handed to a Vision tool; made from a VisionPro image by CogCoreConverters.MakeIImage.
    /// </summary>
    public interface IImage
    {
        int Width { get; }
        int Height { get; }
    }

    internal class CogIImage : IImage
    {
        public CogIImage(ICogImage image) { Image = image; }
        public ICogImage Image { get; }
        public int Width => Image.Width;
        public int Height => Image.Height;
    }

    public enum CopyShapeConstants { All, GeometryOnly }

    /// <summary>
    /// A shape in pixel coordinates.
    /// </summary>
    [Serializable]
    public abstract class Shape
    {
        public abstract Rectangle EnclosingRectangle(CopyShapeConstants copy);
    }

    [Serializable]
    public class Rectangle : Shape
    {
        public Rectangle(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public override Rectangle EnclosingRectangle(CopyShapeConstants copy) => new Rectangle(X, Y, Width, Height);
    }

    /// <summary>
    /// A rectangle of sides SideXLength and SideYLength centred on (CenterX, CenterY), its X side
    /// turned by Rotation and its Y side by Rotation + Skew (radians).
    /// </summary>
    [Serializable]
    public class RectangleAffine : Shape
    {
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        public double SideXLength { get; set; }
        public double SideYLength { get; set; }
        public double Rotation { get; set; }
        public double Skew { get; set; }

        public override Rectangle EnclosingRectangle(CopyShapeConstants copy)
        {
            double ux = SideXLength / 2 * Math.Cos(Rotation), uy = SideXLength / 2 * Math.Sin(Rotation);
            double vx = SideYLength / 2 * -Math.Sin(Rotation + Skew), vy = SideYLength / 2 * Math.Cos(Rotation + Skew);
            double w = Math.Abs(ux) + Math.Abs(vx), h = Math.Abs(uy) + Math.Abs(vy);
            return new Rectangle(CenterX - w, CenterY - h, 2 * w, 2 * h);
        }
    }

    [Serializable]
    public class LineSegment : Shape
    {
        public double StartX { get; set; }
        public double StartY { get; set; }
        public double EndX { get; set; }
        public double EndY { get; set; }

        public override Rectangle EnclosingRectangle(CopyShapeConstants copy) =>
            new Rectangle(Math.Min(StartX, EndX), Math.Min(StartY, EndY), Math.Abs(EndX - StartX), Math.Abs(EndY - StartY));
    }

    /// <summary>
    /// A graphic made of several shapes; only its bounding box is kept.
    /// </summary>
    [Serializable]
    public class CompositeShape : Shape
    {
        private Rectangle box = new Rectangle(0, 0, 100, 100);
        public override Rectangle EnclosingRectangle(CopyShapeConstants copy) => box.EnclosingRectangle(copy);
        public void FitToBoundingBox(Rectangle boundingBox) => box = boundingBox.EnclosingRectangle(CopyShapeConstants.All);
    }

    public enum CoordinateSpaceAngleNormalizationModeConstants { None, ClosedHalf, Closed360, NormalizeNone, NormalizeNegative, NormalizeNonnegative }

    [Serializable]
    public class CoordinateSpaceAngle
    {
        public double Angle { get; set; }
        public string SelectedSpaceName { get; set; } = ".";
        public CoordinateSpaceAngleNormalizationModeConstants NormalizationMode { get; set; }
    }

    public class ChangedEventArgs : EventArgs
    {
        public ChangedEventArgs(long stateFlags) { StateFlags = stateFlags; }
        /// <summary>
        /// What changed, as the raising object's Sf flags.
        /// </summary>
        public long StateFlags { get; }
    }

    /// <summary>
    /// Holds back the Changed events of a pattern until disposed, then raises one with the flags
    /// held, if any.
    /// </summary>
    public class ChangedEventSuspender : IDisposable
    {
        private ChangedEventSource source;

        public ChangedEventSuspender(ChangedEventSource source)
        {
            this.source = source;
            if (source != null)
                source.Suspended++;
        }

        public void Dispose()
        {
            if (source != null && --source.Suspended == 0 && source.Held != 0)
                source.OnChanged(0);
            source = null;
        }
    }
}

namespace Cognex.Vision.Implementation
{
    /// <summary>
    /// A record of what a Vision tool holds or found: a key, its content and sub-records.
    /// </summary>
    public class Record
    {
        public Record(string key, object content) { Key = key; Content = content; }
        public string Key { get; }
        public object Content { get; }
        public KeyedCollectionOfRecordPtr SubRecords { get; } = new KeyedCollectionOfRecordPtr();
    }

    public class KeyedCollectionOfRecordPtr : System.Collections.ObjectModel.KeyedCollection<string, Record>
    {
        protected override string GetKeyForItem(Record item) => item.Key;
    }

    /// <summary>
    /// Something that raises Changed, unless a ChangedEventSuspender holds it.
    /// </summary>
    [Serializable]
    public abstract class ChangedEventSource
    {
        [field: NonSerialized]
        public event EventHandler<ChangedEventArgs> Changed;

        [NonSerialized] internal int Suspended;
        [NonSerialized] internal long Held;

        protected internal void OnChanged(long stateFlags)
        {
            Held |= stateFlags;
            if (Suspended > 0)
                return;
            var flags = Held;
            Held = 0;
            Changed?.Invoke(this, new ChangedEventArgs(flags));
        }
    }
}
