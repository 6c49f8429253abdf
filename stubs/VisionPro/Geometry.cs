// Stand-in for Cognex VisionPro, written from the product's callers: 2D transforms, an image's tree of
// coordinate spaces, coordinate-space angles and a circle fit, all doing real geometry.
using System;
using System.Collections.Generic;

namespace Cognex.VisionPro
{
    public interface ICogTransform2D
    {
        bool Linear { get; }
        void MapPoint(double x, double y, out double mappedX, out double mappedY);
        /// <summary>The linear transform that best matches this one near (x, y).</summary>
        CogTransform2DLinear LinearTransform(double x, double y);
        ICogTransform2D InvertBase();
    }

    /// <summary>
    /// x' = A x + B y + TranslationX, y' = C x + D y + TranslationY. The matrix reads as an x axis of length
    /// ScalingX at angle Rotation and a y axis of length ScalingY at angle Rotation + Skew, with
    /// Scaling = sqrt(ScalingX ScalingY) and Aspect = ScalingY / ScalingX. Each setter keeps the other values.
    /// </summary>
    [Serializable]
    public class CogTransform2DLinear : ICogTransform2D
    {
        private double a = 1, b, c, d = 1;

        public double TranslationX { get; set; }
        public double TranslationY { get; set; }
        public double Rotation { get => Math.Atan2(c, a); set => SetParts(Scaling, Aspect, value, Skew); }
        public double Skew { get => Normalize(Math.Atan2(-b, d) - Rotation); set => SetParts(Scaling, Aspect, Rotation, value); }
        public double Scaling { get => Math.Sqrt(Hypot(a, c) * Hypot(b, d)); set => SetParts(value, Aspect, Rotation, Skew); }
        public double Aspect { get => Hypot(b, d) / Hypot(a, c); set => SetParts(Scaling, value, Rotation, Skew); }
        public bool Linear => true;

        public void SetMatrixElementsTranslation(double a, double b, double c, double d, double translationX, double translationY)
        {
            this.a = a; this.b = b; this.c = c; this.d = d;
            TranslationX = translationX; TranslationY = translationY;
        }

        public void MapPoint(double x, double y, out double mappedX, out double mappedY)
        {
            mappedX = a * x + b * y + TranslationX;
            mappedY = c * x + d * y + TranslationY;
        }

        /// <summary>this after other: the result maps p to this(other(p)).</summary>
        public CogTransform2DLinear Compose(CogTransform2DLinear other)
        {
            var t = new CogTransform2DLinear();
            MapPoint(other.TranslationX, other.TranslationY, out double tx, out double ty);
            t.SetMatrixElementsTranslation(a * other.a + b * other.c, a * other.b + b * other.d,
                c * other.a + d * other.c, c * other.b + d * other.d, tx, ty);
            return t;
        }

        public CogTransform2DLinear Invert()
        {
            double det = a * d - b * c;
            if (det == 0) throw new InvalidOperationException("The transform is singular.");
            var t = new CogTransform2DLinear();
            t.SetMatrixElementsTranslation(d / det, -b / det, -c / det, a / det,
                (b * TranslationY - d * TranslationX) / det, (c * TranslationX - a * TranslationY) / det);
            return t;
        }

        public ICogTransform2D InvertBase() => Invert();
        public CogTransform2DLinear LinearTransform(double x, double y) => Compose(new CogTransform2DLinear());

        private void SetParts(double scaling, double aspect, double rotation, double skew)
        {
            double sx = scaling / Math.Sqrt(aspect), sy = scaling * Math.Sqrt(aspect);
            a = sx * Math.Cos(rotation); c = sx * Math.Sin(rotation);
            b = -sy * Math.Sin(rotation + skew); d = sy * Math.Cos(rotation + skew);
        }

        private static double Hypot(double x, double y) => Math.Sqrt(x * x + y * y);
        private static double Normalize(double angle) => Math.IEEERemainder(angle, 2 * Math.PI);
    }

    /// <summary>
    /// The named coordinate spaces of an image. "@" (also "#") is the root: the image's pixel space. Every other
    /// space hangs below a parent with the transform that maps its coordinates into the parent's.
    /// </summary>
    [Serializable]
    public class CogCoordinateSpaceTree
    {
        private readonly Dictionary<string, KeyValuePair<string, CogTransform2DLinear>> spaces =
            new Dictionary<string, KeyValuePair<string, CogTransform2DLinear>>();

        public void AddSpace(string parentName, string name, CogTransform2DLinear toParent)
        {
            ToRoot(parentName);
            spaces[name] = new KeyValuePair<string, CogTransform2DLinear>(parentName, toParent);
        }

        /// <summary>The transform that maps coordinates of space "from" into space "to".</summary>
        public ICogTransform2D GetTransform(string to, string from) => ToRoot(to).Invert().Compose(ToRoot(from));

        private CogTransform2DLinear ToRoot(string name)
        {
            if (name == "@" || name == "#" || name == "." || name == "") return new CogTransform2DLinear();
            if (!spaces.TryGetValue(name, out var space)) throw new ArgumentException("No coordinate space named " + name);
            return ToRoot(space.Key).Compose(space.Value);
        }
    }

    [Serializable]
    public class CogCoordinateSpaceAngle
    {
        public double Angle { get; set; }
        public string SelectedSpaceName { get; set; } = ".";
        public CogCoordinateSpaceAngleNormalizationModeConstants NormalizationMode { get; set; }
    }

    /// <summary>Least-squares circle through the added points.</summary>
    public class CogFitCircle
    {
        private readonly List<double[]> points = new List<double[]>();

        public void AddPoint(double x, double y) => points.Add(new[] { x, y });

        /// <summary>Solves x^2 + y^2 + D x + E y + F = 0 for D, E, F in the least-squares sense.</summary>
        public CogFitCircleResult Execute(string selectedSpaceName)
        {
            var m = new double[3, 4];
            foreach (var p in points)
            {
                double[] row = { p[0], p[1], 1, -(p[0] * p[0] + p[1] * p[1]) };
                for (int i = 0; i < 3; i++)
                    for (int j = 0; j < 4; j++) m[i, j] += row[i] * row[j];
            }
            double det = Det(m, 0, 1, 2);
            double dx = Det(m, 3, 1, 2) / det, ey = Det(m, 0, 3, 2) / det, f = Det(m, 0, 1, 3) / det;
            double cx = -dx / 2, cy = -ey / 2;
            return new CogFitCircleResult(new CogCircle
            {
                CenterX = cx, CenterY = cy, Radius = Math.Sqrt(cx * cx + cy * cy - f), SelectedSpaceName = selectedSpaceName
            });
        }

        private static double Det(double[,] m, int c0, int c1, int c2) =>
            m[0, c0] * (m[1, c1] * m[2, c2] - m[1, c2] * m[2, c1]) - m[0, c1] * (m[1, c0] * m[2, c2] - m[1, c2] * m[2, c0])
            + m[0, c2] * (m[1, c0] * m[2, c1] - m[1, c1] * m[2, c0]);
    }

    public class CogFitCircleResult
    {
        private readonly CogCircle circle;
        public CogFitCircleResult(CogCircle circle) { this.circle = circle; }
        public CogCircle GetCircle() => circle;
    }
}
