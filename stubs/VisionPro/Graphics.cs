// Stand-in for Cognex VisionPro, written from the product's callers: graphics, shapes with real geometry (corners,
// mapping through transforms, enclosing rectangles) and graphic collections. Shapes raise Changed when a property
// really changes; a display draws nothing here.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using Cognex.VisionPro.Implementation;

namespace Cognex.VisionPro
{
    public enum CogGraphicLineStyleConstants { Solid, Dash, Dot }
    public enum CogGraphicDOFConstants { None = 0, All = -1 }
    [Flags] public enum CogEllipseDOFConstants { None = 0, CenterX = 1, CenterY = 2, Circle = 4, Divergence = 8, All = -1 }
    public enum CogEllipseDirectionAdornmentConstants { None, Line, Arc }
    public enum CogRectangleAffineDirectionAdornmentConstants { None, Arrow, SolidArrow, Line, Arc }
    public enum CogCircularAnnulusSectionDirectionAdornmentConstants { None, Line, Arc }
    public enum CogCircularArcAdornmentConstants { None, Circle }
    public enum CogLineSegmentAdornmentConstants { None, SolidArrow }
    public enum CogGraphicLabelAlignmentConstants { TopLeft, Center, BottomLeft }
    public enum CogMaskGraphicTransparencyConstants { None, Full }
    [Flags] public enum CogRegionEditAllowedShapeConstants { Line = 1, Rectangle = 2, RectangleAffine = 4, Circle = 8, Ellipse = 16, Polygon = 32, All = -1 }

    public interface ICogGraphic : ICogChangedEvent
    {
        CogColorConstants Color { get; set; }
        string SelectedSpaceName { get; set; }
        CogGraphicLineStyleConstants LineStyle { get; set; }
        int LineWidthInScreenPixels { get; set; }
    }

    public interface ICogGraphicInteractive : ICogGraphic
    {
        bool Interactive { get; set; }
        bool Selected { get; set; }
        CogGraphicDOFConstants GraphicDOFEnableBase { get; set; }
    }

    public interface ICogShape : ICogGraphicInteractive { }

    /// <summary>A shape that encloses an area (a line segment counts, as a search region for line tools).</summary>
    public interface ICogRegion : ICogShape { }

    [Serializable] public class CogGraphicCollection : Collection<ICogGraphic> { }
    [Serializable] public class CogGraphicInteractiveCollection : Collection<ICogGraphicInteractive> { }

    [Serializable]
    public class CogRectangle : CogGraphicBase, ICogRegion
    {
        public double X { get => x; set => Set(ref x, value); }
        public double Y { get => y; set => Set(ref y, value); }
        public double Width { get => w; set => Set(ref w, value); }
        public double Height { get => h; set => Set(ref h, value); }
        private double x, y, w, h;

        /// <summary>
        /// The what argument is ignored here and in every other Copy: each copy is a full deep
        /// copy, whereas VisionPro copies only the parts the flags select.
        /// </summary>
        public CogRectangle Copy(CogCopyShapeConstants what) => CopyAs<CogRectangle>();

        /// <summary>The rectangle mapped through a transform, as a CogRectangleAffine.</summary>
        public ICogShape Map(ICogTransform2D transform, CogCopyShapeConstants what)
        {
            var r = new CogRectangleAffine { Color = Color, SelectedSpaceName = SelectedSpaceName };
            r.SetOriginCornerXCornerY(X, Y, X + Width, Y, X, Y + Height);
            return r.Map(transform, what);
        }
    }

    /// <summary>A rectangle turned by Rotation whose y side leans by Skew, given by its center and side lengths.</summary>
    [Serializable]
    public class CogRectangleAffine : CogGraphicBase, ICogRegion
    {
        public double CenterX { get => cx; set => Set(ref cx, value); }
        public double CenterY { get => cy; set => Set(ref cy, value); }
        public double SideXLength { get => lx; set => Set(ref lx, value); }
        public double SideYLength { get => ly; set => Set(ref ly, value); }
        public double Rotation { get => rotation; set => Set(ref rotation, value); }
        public double Skew { get => skew; set => Set(ref skew, value); }
        public CogRectangleAffineDirectionAdornmentConstants XDirectionAdornment { get; set; }
        public CogRectangleAffineDirectionAdornmentConstants YDirectionAdornment { get; set; }
        private double cx, cy, lx, ly, rotation, skew;

        private double Ux => Math.Cos(rotation) * lx;
        private double Uy => Math.Sin(rotation) * lx;
        private double Vx => -Math.Sin(rotation + skew) * ly;
        private double Vy => Math.Cos(rotation + skew) * ly;
        public double CornerOriginX => cx - (Ux + Vx) / 2;
        public double CornerOriginY => cy - (Uy + Vy) / 2;
        public double CornerXX => CornerOriginX + Ux;
        public double CornerXY => CornerOriginY + Uy;
        public double CornerYX => CornerOriginX + Vx;
        public double CornerYY => CornerOriginY + Vy;

        public void SetOriginCornerXCornerY(double originX, double originY, double cornerXX, double cornerXY, double cornerYX, double cornerYY)
        {
            double ux = cornerXX - originX, uy = cornerXY - originY, vx = cornerYX - originX, vy = cornerYY - originY;
            SuspendChangedEvent();
            CenterX = originX + (ux + vx) / 2; CenterY = originY + (uy + vy) / 2;
            SideXLength = Math.Sqrt(ux * ux + uy * uy); SideYLength = Math.Sqrt(vx * vx + vy * vy);
            Rotation = Math.Atan2(uy, ux);
            Skew = Math.IEEERemainder(Math.Atan2(-vx, vy) - Rotation, 2 * Math.PI);
            ResumeAndRaiseChangedEvent();
        }

        public CogRectangleAffine Copy(CogCopyShapeConstants what) => CopyAs<CogRectangleAffine>();

        /// <summary>A copy whose corners are this rectangle's corners mapped through the transform.</summary>
        public ICogShape Map(ICogTransform2D transform, CogCopyShapeConstants what) => MapLinear(transform.LinearTransform(cx, cy), what);

        public CogRectangleAffine MapLinear(CogTransform2DLinear transform, CogCopyShapeConstants what)
        {
            transform.MapPoint(CornerOriginX, CornerOriginY, out double ox, out double oy);
            transform.MapPoint(CornerXX, CornerXY, out double xx, out double xy);
            transform.MapPoint(CornerYX, CornerYY, out double yx, out double yy);
            var r = Copy(what);
            r.SetOriginCornerXCornerY(ox, oy, xx, xy, yx, yy);
            return r;
        }

        public CogRectangle EnclosingRectangle(CogCopyShapeConstants what)
        {
            double[] xs = { CornerOriginX, CornerXX, CornerYX, CornerXX + CornerYX - CornerOriginX };
            double[] ys = { CornerOriginY, CornerXY, CornerYY, CornerXY + CornerYY - CornerOriginY };
            return new CogRectangle
            {
                X = xs.Min(), Y = ys.Min(), Width = xs.Max() - xs.Min(), Height = ys.Max() - ys.Min(), SelectedSpaceName = SelectedSpaceName
            };
        }
    }

    [Serializable]
    public class CogCircle : CogGraphicBase, ICogRegion
    {
        public double CenterX { get => cx; set => Set(ref cx, value); }
        public double CenterY { get => cy; set => Set(ref cy, value); }
        public double Radius { get => r; set => Set(ref r, value); }
        private double cx, cy, r;
    }

    /// <summary>Changing RadiusX raises flag 1 &lt;&lt; 35, RadiusY flag 1 &lt;&lt; 36.</summary>
    [Serializable]
    public class CogEllipse : CogGraphicBase, ICogRegion
    {
        public const long SfRadiusX = 1L << 35, SfRadiusY = 1L << 36;
        public double CenterX { get => cx; set => Set(ref cx, value); }
        public double CenterY { get => cy; set => Set(ref cy, value); }
        public double RadiusX { get => rx; set => Set(ref rx, value, SfRadiusX); }
        public double RadiusY { get => ry; set => Set(ref ry, value, SfRadiusY); }
        public double Rotation { get => rotation; set => Set(ref rotation, value); }
        public CogEllipseDOFConstants GraphicDOFEnable { get; set; } = CogEllipseDOFConstants.All;
        public CogEllipseDirectionAdornmentConstants XDirectionAdornment { get; set; }
        public CogEllipseDirectionAdornmentConstants YDirectionAdornment { get; set; }
        private double cx, cy, rx, ry, rotation;

        public CogEllipse Copy(CogCopyShapeConstants what) => CopyAs<CogEllipse>();
    }

    /// <summary>The arc of a circle from AngleStart over AngleSpan (radians).</summary>
    [Serializable]
    public class CogCircularArc : CogGraphicBase, ICogShape
    {
        public double CenterX { get => cx; set => Set(ref cx, value); }
        public double CenterY { get => cy; set => Set(ref cy, value); }
        public double Radius { get => r; set => Set(ref r, value); }
        public double AngleStart { get => start; set => Set(ref start, value); }
        public double AngleSpan { get => span; set => Set(ref span, value); }
        public CogCircularArcAdornmentConstants EndPointAdornment { get; set; }
        private double cx, cy, r, start, span;

        public CogCircularArc Copy(CogCopyShapeConstants what) => CopyAs<CogCircularArc>();
    }

    /// <summary>Part of a ring between Radius and Radius * RadialScale, from AngleStart over AngleSpan.</summary>
    [Serializable]
    public class CogCircularAnnulusSection : CogGraphicBase, ICogRegion
    {
        public double CenterX { get => cx; set => Set(ref cx, value); }
        public double CenterY { get => cy; set => Set(ref cy, value); }
        public double Radius { get => r; set => Set(ref r, value); }
        public double RadialScale { get => scale; set => Set(ref scale, value); }
        public double AngleStart { get => start; set => Set(ref start, value); }
        public double AngleSpan { get => span; set => Set(ref span, value); }
        public CogCircularAnnulusSectionDirectionAdornmentConstants RadialDirectionAdornment { get; set; }
        public CogCircularAnnulusSectionDirectionAdornmentConstants ArcDirectionAdornment { get; set; }
        private double cx, cy, r, scale = 1, start, span;

        public CogCircularAnnulusSection Copy(CogCopyShapeConstants what) => CopyAs<CogCircularAnnulusSection>();
    }

    [Serializable]
    public class CogLineSegment : CogGraphicBase, ICogRegion
    {
        public double StartX { get => sx; set => Set(ref sx, value); }
        public double StartY { get => sy; set => Set(ref sy, value); }
        public double EndX { get => ex; set => Set(ref ex, value); }
        public double EndY { get => ey; set => Set(ref ey, value); }
        public double MidpointX => (sx + ex) / 2;
        public double MidpointY => (sy + ey) / 2;
        /// <summary>Direction from start to end.</summary>
        public double Rotation => Math.Atan2(ey - sy, ex - sx);
        public CogLineSegmentAdornmentConstants EndPointAdornment { get; set; }
        private double sx, sy, ex, ey;

        public CogLineSegment Copy(CogCopyShapeConstants what) => CopyAs<CogLineSegment>();
    }

    [Serializable]
    public class CogPolygon : CogGraphicBase, ICogRegion
    {
        private readonly List<double[]> vertices = new List<double[]>();
        public int NumVertices => vertices.Count;
        public void GetVertex(int index, out double x, out double y) { x = vertices[index][0]; y = vertices[index][1]; }

        /// <summary>Inserts the vertex before index; -1 appends it.</summary>
        public void AddVertex(double x, double y, int index)
        {
            vertices.Insert(index < 0 ? vertices.Count : index, new[] { x, y });
            OnChanged(1);
        }
    }

    /// <summary>Shapes drawn as one and fitted as one into a bounding box.</summary>
    [Serializable]
    public class CogCompositeShape : CogGraphicBase, ICogShape
    {
        private CogRectangle bounds = new CogRectangle { Width = 1, Height = 1 };
        /// <summary>
        /// Only stores a copy of the box, which EnclosingRectangle then returns; no shapes are
        /// moved or scaled, unlike VisionPro, which fits the composite's child shapes into the box.
        /// </summary>
        public void FitToBoundingBox(CogRectangle box) { bounds = box.Copy(CogCopyShapeConstants.All); OnChanged(1); }
        public CogRectangle EnclosingRectangle(CogCopyShapeConstants what) => bounds.Copy(what);
    }

    [Serializable]
    public class CogGraphicLabel : CogGraphicBase
    {
        /// <summary>
        /// The label's own properties are plain auto-properties that raise no Changed event,
        /// whereas VisionPro labels raise Changed when they are set.
        /// </summary>
        public double X { get; set; }
        public double Y { get; set; }
        public string Text { get; set; } = string.Empty;
        public Font Font { get; set; }
        public CogGraphicLabelAlignmentConstants Alignment { get; set; } = CogGraphicLabelAlignmentConstants.Center;
        public double Rotation { get; set; }
        /// <summary>Distance of the text from its point.</summary>
        public double Offset { get; set; }
        public CogColorConstants BackgroundColor { get; set; } = CogColorConstants.None;
        public void SetXYText(double x, double y, string text) { X = x; Y = y; Text = text; }
    }

    [Serializable]
    public class CogPointMarker : CogGraphicBase
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    [Serializable]
    public class CogCoordinateAxes : CogGraphicBase
    {
        public double OriginX { get; set; }
        public double OriginY { get; set; }
        public double Rotation { get; set; }
        public CogGraphicLabel XAxisLabel { get; } = new CogGraphicLabel { Text = "X" };
    }

    /// <summary>An 8-bit image drawn with a colour and a transparency per grey value, placed at OffsetX, OffsetY.</summary>
    [Serializable]
    public class CogMaskGraphic : CogGraphicBase
    {
        private readonly CogColorConstants[] colors = Enumerable.Repeat(CogColorConstants.Red, 256).ToArray();
        private readonly CogMaskGraphicTransparencyConstants[] transparencies = new CogMaskGraphicTransparencyConstants[256];
        public CogImage8Grey Image { get; set; }
        public int OffsetX { get; set; }
        public int OffsetY { get; set; }
        public CogColorConstants GetColorMap(byte value) => colors[value];
        public void SetColorMap(byte value, CogColorConstants color) => colors[value] = color;
        public CogMaskGraphicTransparencyConstants GetTransparencyMap(byte value) => transparencies[value];
        public void SetTransparencyMap(byte value, CogMaskGraphicTransparencyConstants transparency) => transparencies[value] = transparency;
    }
}

namespace Cognex.VisionPro.Implementation
{
    /// <summary>What every graphic has: colour, space, line style and the interactive switches.</summary>
    [Serializable]
    public abstract class CogGraphicBase : CogChangedEventBase, ICogGraphicInteractive
    {
        private CogColorConstants color = CogColorConstants.Green;
        private string space = ".";
        private CogGraphicLineStyleConstants lineStyle;
        private int lineWidth = 1;
        private bool interactive, selected;
        private CogGraphicDOFConstants dof = CogGraphicDOFConstants.All;

        public CogColorConstants Color { get => color; set => Set(ref color, value); }
        public string SelectedSpaceName { get => space; set => Set(ref space, value); }
        public CogGraphicLineStyleConstants LineStyle { get => lineStyle; set => Set(ref lineStyle, value); }
        public int LineWidthInScreenPixels { get => lineWidth; set => Set(ref lineWidth, value); }
        public bool Interactive { get => interactive; set => Set(ref interactive, value); }
        public bool Selected { get => selected; set => Set(ref selected, value); }
        public CogGraphicDOFConstants GraphicDOFEnableBase { get => dof; set => Set(ref dof, value); }

        /// <summary>A deep copy without the Changed subscribers.</summary>
        protected T CopyAs<T>() => (T)CogSerializer.DeepCopyObject(this);
    }
}
