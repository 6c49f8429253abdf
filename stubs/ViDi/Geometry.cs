// Stand-in for the ViDi2 runtime's geometry values (Point, Size, Matrix, Interval), written from the
// product's callers in RalveLix (ViDiViDiBlue, TemplateViDi, ViDi2Extensions).
namespace ViDi2
{
    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct Size
    {
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
        public bool IsEmpty => Width == 0 && Height == 0;
    }

    public struct Interval
    {
        public Interval(double lower, double upper) { Lower = lower; Upper = upper; }
        public double Lower { get; set; }
        public double Upper { get; set; }
    }

    /// <summary>
    /// An affine pose: x' = M11 x + M12 y + OffsetX, y' = M21 x + M22 y + OffsetY.
    /// The default value is the identity.
    /// </summary>
    public class Matrix
    {
        public double M11 { get; set; } = 1;
        public double M12 { get; set; }
        public double M21 { get; set; }
        public double M22 { get; set; } = 1;
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }

        public Point Transform(Point p) => new Point(M11 * p.X + M12 * p.Y + OffsetX, M21 * p.X + M22 * p.Y + OffsetY);

        /// <summary>
        /// a * b applies a first, then b.
        /// </summary>
        public static Matrix operator *(Matrix a, Matrix b) => new Matrix
        {
            M11 = b.M11 * a.M11 + b.M12 * a.M21,
            M12 = b.M11 * a.M12 + b.M12 * a.M22,
            M21 = b.M21 * a.M11 + b.M22 * a.M21,
            M22 = b.M21 * a.M12 + b.M22 * a.M22,
            OffsetX = b.M11 * a.OffsetX + b.M12 * a.OffsetY + b.OffsetX,
            OffsetY = b.M21 * a.OffsetX + b.M22 * a.OffsetY + b.OffsetY
        };
    }
}
