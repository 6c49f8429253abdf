using Cognex.VisionPro;
using Cognex.VisionPro.ToolBlock;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace RalveLix
{
    /// <summary>
    /// Which graphics a result display shows: those of a passing or failing result, or those of an image view.
    /// The templates name passing and failing in three ways.
    /// </summary>
    public enum GraphicType
    {
        Accept,
        Reject,
        ImageView,
        Pass = Accept,
        Right = Accept,
        Fail = Reject,
        Wrong = Reject
    }

    /// <summary>
    /// One run of a job: the images it ran on, whether it passed (until something fails it), the result of each
    /// tool and tool block, the tools' records and the graphics to show over the images. What the server reads of
    /// it (camera, job, time, pass and image files) is its base, Server.JobResult in RalveLix.Core.
    /// </summary>
    public class JobResult : Server.JobResult
    {
        public JobResult()
        {
            Passed = true;
        }

        public List<ICogImage> Images { get; } = new List<ICogImage>();
        public string PartSerialNumber { get; set; }
        public DateTime AcquisitionTime => TimeStamp;
        public int ImageCount => Images.Count;
        public List<ToolResult> ToolResults { get; } = new List<ToolResult>();
        public Dictionary<CogToolBlock, CogToolResultConstants> ToolBlockResults { get; } = new Dictionary<CogToolBlock, CogToolResultConstants>();
        public List<ICogRecord> Records { get; } = new List<ICogRecord>();
        public List<GraphicCollection> GraphicCollections { get; } = new List<GraphicCollection>();

        /// <summary>
        /// Writes image to file in format (a Jpeg at quality 0..100; tiffCompression is not used).
        /// </summary>
        public static void SaveImageFile(ICogImage image, string file, SaveImageFormat format, int tiffCompression, int quality)
        {
            using (var bitmap = image.ToBitmap())
            {
                var codec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == (format == SaveImageFormat.Jpeg ? ImageFormat.Jpeg : format == SaveImageFormat.Tiff ? ImageFormat.Tiff : ImageFormat.Bmp).Guid);
                var parameters = new EncoderParameters(1) { Param = { [0] = new EncoderParameter(Encoder.Quality, (long)quality) } };
                bitmap.Save(file, codec, parameters);
            }
        }

        public void AddStaticGraphic(ICogGraphic graphic, string name, GraphicType type, bool interactive = false, object tool = null) =>
            AddStaticGraphic(new[] { graphic }, name, type, interactive, tool);

        public void AddStaticGraphic(IEnumerable<ICogGraphic> graphics, string name, GraphicType type, bool interactive = false, object tool = null) =>
            GraphicCollections.Add(new GraphicCollection { Name = name, Type = type, Interactive = interactive, Tool = tool, Graphics = new List<ICogGraphic>(graphics) });

        /// <summary>
        /// Saves the result where the server's workers read it, DataStorageDir\Camera\Images\Job\yyyy-MM-dd\HH\:
        /// each image as it was acquired (ACQ, bmp) and with the result's graphics (AFF, jpg), and the result XML
        /// naming them. Returns the XML file.
        /// </summary>
        public string Save()
        {
            string folder = Path.Combine(GlobalConstants.Common.DataStorageDir, CameraName, "Images", JobName, TimeStamp.ToString("yyyy-MM-dd"), TimeStamp.ToString("HH"));
            Directory.CreateDirectory(folder);
            string name = $"{TimeStamp:HHmmss_fff}_{(Passed ? "PASS" : "FAIL")}";
            var saved = new Server.JobResult { CameraName = CameraName, JobName = JobName, TimeStamp = TimeStamp, Passed = Passed };
            for (int i = 0; i < Images.Count; i++)
            {
                using (var acquired = Images[i].ToBitmap())
                using (var affected = ResultGraphics.Draw(this, Images[i]))
                {
                    acquired.Save(Path.Combine(folder, $"{name}_{i}_ACQ.bmp"), ImageFormat.Bmp);
                    affected.Save(Path.Combine(folder, $"{name}_{i}_AFF.jpg"), ImageFormat.Jpeg);
                }
                saved.ImageFiles.Add(new ResultImageFile { Type = FileType.ACQ, FileName = $"{name}_{i}_ACQ.bmp" });
                saved.ImageFiles.Add(new ResultImageFile { Type = FileType.AFF, FileName = $"{name}_{i}_AFF.jpg" });
            }
            string xml = Path.Combine(folder, name + ".xml");
            using (var stream = File.Create(xml))
            {
                new XmlSerializer(typeof(Server.JobResult)).Serialize(stream, saved);
            }
            return xml;
        }
    }

    /// <summary>
    /// Draws a result over its image: its rectangles, circles, ellipses, arcs, annulus sections, line segments and
    /// labels (in the image's pixel space), and the verdict in the lower corner; without a result, the image alone.
    /// </summary>
    public static class ResultGraphics
    {
        public static Bitmap Draw(JobResult result, ICogImage image)
        {
            var bitmap = new Bitmap(image.Width, image.Height, PixelFormat.Format24bppRgb);
            using (var g = Graphics.FromImage(bitmap))
            using (var source = image.ToBitmap())
            {
                g.DrawImage(source, 0, 0, image.Width, image.Height);
                foreach (var graphic in result?.GraphicCollections.SelectMany(c => c.Graphics) ?? Enumerable.Empty<ICogGraphic>())
                {
                    Draw(g, image, graphic);
                }
                if (result != null) g.DrawString(result.Passed ? "PASS" : "FAIL", new Font(FontFamily.GenericSansSerif, 16, FontStyle.Bold),
                    result.Passed ? Brushes.LimeGreen : Brushes.Red, 4, image.Height - 30);
            }
            return bitmap;
        }

        public static void Draw(Graphics g, ICogImage image, ICogGraphic graphic)
        {
            var toPixels = image.GetTransform("#", graphic.SelectedSpaceName == "." ? image.SelectedSpaceName : graphic.SelectedSpaceName);
            PointF Map(double x, double y)
            {
                toPixels.MapPoint(x, y, out double px, out double py);
                return new PointF((float)px, (float)py);
            }
            // An arc of the ellipse of radii rx and ry turned by rotation, from start over span, as 64 lines.
            PointF[] Arc(double cx, double cy, double rx, double ry, double rotation, double start, double span) =>
                Enumerable.Range(0, 65).Select(i => start + span * i / 64).Select(t => Map(
                    cx + rx * Math.Cos(t) * Math.Cos(rotation) - ry * Math.Sin(t) * Math.Sin(rotation),
                    cy + rx * Math.Cos(t) * Math.Sin(rotation) + ry * Math.Sin(t) * Math.Cos(rotation))).ToArray();
            var pen = new Pen(Color.FromArgb(255, Color.FromArgb((int)graphic.Color)), graphic.LineWidthInScreenPixels);
            switch (graphic)
            {
                case CogRectangle r:
                    g.DrawPolygon(pen, new[] { Map(r.X, r.Y), Map(r.X + r.Width, r.Y), Map(r.X + r.Width, r.Y + r.Height), Map(r.X, r.Y + r.Height) });
                    break;
                case CogRectangleAffine a:
                    g.DrawPolygon(pen, new[] { Map(a.CornerOriginX, a.CornerOriginY), Map(a.CornerXX, a.CornerXY), Map(a.CornerXX + a.CornerYX - a.CornerOriginX, a.CornerXY + a.CornerYY - a.CornerOriginY), Map(a.CornerYX, a.CornerYY) });
                    break;
                case CogCircle c:
                    PointF center = Map(c.CenterX, c.CenterY), edge = Map(c.CenterX + c.Radius, c.CenterY);
                    float radius = (float)Math.Sqrt(Math.Pow(edge.X - center.X, 2) + Math.Pow(edge.Y - center.Y, 2));
                    g.DrawEllipse(pen, center.X - radius, center.Y - radius, 2 * radius, 2 * radius);
                    break;
                case CogEllipse e:
                    g.DrawPolygon(pen, Arc(e.CenterX, e.CenterY, e.RadiusX, e.RadiusY, e.Rotation, 0, 2 * Math.PI));
                    break;
                case CogCircularArc a:
                    g.DrawLines(pen, Arc(a.CenterX, a.CenterY, a.Radius, a.Radius, 0, a.AngleStart, a.AngleSpan));
                    break;
                case CogCircularAnnulusSection a:
                    double inner = a.Radius * a.RadialScale;
                    g.DrawPolygon(pen, Arc(a.CenterX, a.CenterY, a.Radius, a.Radius, 0, a.AngleStart, a.AngleSpan)
                        .Concat(Arc(a.CenterX, a.CenterY, inner, inner, 0, a.AngleStart, a.AngleSpan).Reverse()).ToArray());
                    break;
                case CogLineSegment l:
                    g.DrawLine(pen, Map(l.StartX, l.StartY), Map(l.EndX, l.EndY));
                    break;
                case CogGraphicLabel t:
                    g.DrawString(t.Text, t.Font ?? GlobalConstants.DefaultGraphicFont, pen.Brush, Map(t.X, t.Y));
                    break;
            }
        }
    }

    /// <summary>
    /// Graphics of a job result under one name (e.g. "SearchRegion"), of the tool that drew them.
    /// </summary>
    public class GraphicCollection
    {
        public string Name { get; set; }
        public GraphicType Type { get; set; }
        public bool Interactive { get; set; }
        public object Tool { get; set; }
        public List<ICogGraphic> Graphics { get; set; }
    }
}
