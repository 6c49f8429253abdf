// Stand-in for VisionPro's Vision interop (CogCoreConverters) and its tools over Cognex.Vision:
// Cognex.VisionPro.ViDiEL (CogClassifyTool, CogSegmentTool) and Cognex.VisionPro.SmartLine
// (CogSmartLineTool), written from the product's callers in 001 and 002 (the Classify, Segment,
// SmartLine and EiSmartLine tool results and settings, TrevistaJobConfiguration). Each tool holds its
// Cognex.Vision tool as VisionInteropTool and runs it on InputImage.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Cognex.Vision;
using Cognex.Vision.SmartLine;
using Cognex.Vision.ViDiEL;
using Cognex.VisionPro.Implementation;

namespace Cognex.VisionPro
{
    /// <summary>
    /// Converts shapes and images between VisionPro and Cognex.Vision (coordinates as they are).
    /// </summary>
    public static class CogCoreConverters
    {
        public static Vision.IImage MakeIImage(ICogImage image) => image == null ? null : new CogIImage(image);

        public static Rectangle MakeRectangle(CogRectangle r) =>
            r == null ? null : new Rectangle(r.X, r.Y, r.Width, r.Height);

        public static CogRectangle MakeCogRectangle(Rectangle r) =>
            r == null ? null : new CogRectangle { X = r.X, Y = r.Y, Width = r.Width, Height = r.Height };

        public static RectangleAffine MakeRectangleAffine(CogRectangleAffine r) => r == null ? null : new RectangleAffine
        {
            CenterX = r.CenterX, CenterY = r.CenterY, SideXLength = r.SideXLength, SideYLength = r.SideYLength, Rotation = r.Rotation, Skew = r.Skew
        };

        public static CogRectangleAffine MakeCogRectangleAffine(RectangleAffine r) => r == null ? null : new CogRectangleAffine
        {
            CenterX = r.CenterX, CenterY = r.CenterY, SideXLength = r.SideXLength, SideYLength = r.SideYLength, Rotation = r.Rotation, Skew = r.Skew
        };

        /// <summary>
        /// Rectangles, affine rectangles and line segments convert; other regions throw
        /// NotSupportedException.
        /// </summary>
        public static Shape MakeRegion(ICogRegion region) => region switch
        {
            null => null,
            CogRectangle r => MakeRectangle(r),
            CogRectangleAffine r => MakeRectangleAffine(r),
            CogLineSegment l => new LineSegment { StartX = l.StartX, StartY = l.StartY, EndX = l.EndX, EndY = l.EndY },
            _ => throw new NotSupportedException($"region {region.GetType()} cannot be converted")
        };

        public static ICogRegion MakeCogRegion(Shape shape) => shape switch
        {
            null => null,
            Rectangle r => MakeCogRectangle(r),
            RectangleAffine r => MakeCogRectangleAffine(r),
            LineSegment l => new CogLineSegment { StartX = l.StartX, StartY = l.StartY, EndX = l.EndX, EndY = l.EndY },
            _ => throw new NotSupportedException($"shape {shape.GetType()} cannot be converted")
        };
    }

    internal static class Records
    {
        /// <summary>
        /// Adds a result record under parent and returns it.
        /// </summary>
        public static ICogRecord Add(ICogRecord parent, string key, object content)
        {
            var record = new CogRecord(key, content?.GetType() ?? typeof(object), CogRecordUsageConstants.Result, false, content, key);
            parent.SubRecords.Add(record);
            return record;
        }
    }
}

namespace Cognex.VisionPro.ViDiEL
{
    /// <summary>
    /// Runs its Classify tool on InputImage: Accept once the image is classified (pass or fail is
    /// the caller's accept list), Error when there is no image or the pattern is not trained.
    /// </summary>
    [Serializable]
    public class CogClassifyTool : CogImageToolBase
    {
        public CogClassifyTool() { }
        public CogClassifyTool(CogClassifyTool other)
        {
            Name = other.Name;
            InputImage = other.InputImage;
            VisionInteropTool = (ClassifyTool)CogSerializer.DeepCopyObject(other.VisionInteropTool);
        }
        protected CogClassifyTool(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public ClassifyTool VisionInteropTool { get; private set; } = new ClassifyTool();

        protected override object Clone() => new CogClassifyTool(this);

        protected override CogToolResultConstants InternalRun(ref string message)
        {
            if (base.InternalRun(ref message) != CogToolResultConstants.Accept)
                return CogToolResultConstants.Error;
            VisionInteropTool.Execute(CogCoreConverters.MakeIImage(InputImage));
            return CogToolResultConstants.Accept;
        }

        /// <summary>
        /// With the Result record flag and a result: "InputImage" holding the image, and under it
        /// "Result", a label with the best class and its score.
        /// </summary>
        protected override void InternalCreateLastRunRecord(ICogRecord newRecord, int lastRunRecordEnable, int lastRunRecordDiagEnable)
        {
            var best = VisionInteropTool.Result?.ClassResults.FirstOrDefault();
            if (best == null || !VisionInteropTool.LastRunRecordEnable.HasFlag(ClassifyLastRunRecordConstants.Result))
                return;
            var label = new CogGraphicLabel();
            label.SetXYText(0, 0, $"{best.Class} ({best.Score:0.00})");
            Records.Add(Records.Add(newRecord, "InputImage", InputImage), "Result", label);
        }
    }

    /// <summary>
    /// Runs its Segment tool on InputImage: Accept when nothing is segmented, Reject when some
    /// pixels are, Error without an image.
    /// </summary>
    [Serializable]
    public class CogSegmentTool : CogImageToolBase
    {
        public CogSegmentTool() { }
        public CogSegmentTool(CogSegmentTool other)
        {
            Name = other.Name;
            InputImage = other.InputImage;
            VisionInteropTool = (SegmentTool)CogSerializer.DeepCopyObject(other.VisionInteropTool);
        }
        protected CogSegmentTool(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public SegmentTool VisionInteropTool { get; set; } = new SegmentTool();

        /// <summary>
        /// The results of the last run (one entry, holding the heatmap).
        /// </summary>
        public List<SegmentResult> Results => VisionInteropTool.Results;

        protected override object Clone() => new CogSegmentTool(this);

        protected override CogToolResultConstants InternalRun(ref string message)
        {
            if (base.InternalRun(ref message) != CogToolResultConstants.Accept)
                return CogToolResultConstants.Error;
            VisionInteropTool.Execute(CogCoreConverters.MakeIImage(InputImage));
            return Results[0].Area == 0 ? CogToolResultConstants.Accept : CogToolResultConstants.Reject;
        }

        /// <summary>
        /// After a run: "Heatmap_Foreground" (the heatmap) with the Heatmap or InputImageWithHeatmap
        /// flag, and "InputImageWithHeatmap_Foreground" (the image, and under it a red mask of the
        /// heatmap) with the InputImageWithHeatmap flag.
        /// </summary>
        protected override void InternalCreateLastRunRecord(ICogRecord newRecord, int lastRunRecordEnable, int lastRunRecordDiagEnable)
        {
            var heatmap = Results.FirstOrDefault()?.Heatmap;
            var flags = VisionInteropTool.LastRunRecordEnable;
            if (heatmap == null || flags == 0)
                return;
            Records.Add(newRecord, "Heatmap_Foreground", heatmap);
            if (flags.HasFlag(SegmentLastRunRecordConstants.InputImageWithHeatmap))
                Records.Add(Records.Add(newRecord, "InputImageWithHeatmap_Foreground", InputImage), "Mask", new CogMaskGraphic { Image = heatmap, Color = CogColorConstants.Red });
        }
    }
}

namespace Cognex.VisionPro.SmartLine
{
    public class CogSmartLineSegmentResult
    {
        public string Class { get; set; }
    }

    public class CogSmartLineMaxResult
    {
        private readonly SmartLineSegment segment;
        public CogSmartLineMaxResult(SmartLineSegment segment) { this.segment = segment; }

        /// <summary>
        /// A new segment (in the input image's space) on each call.
        /// </summary>
        public CogLineSegment GetLineSegment() => new CogLineSegment { StartX = segment.StartX, StartY = segment.StartY, EndX = segment.EndX, EndY = segment.EndY };
    }

    /// <summary>
    /// One line found: its segment, and SegmentResult with its class, or null when unmatched.
    /// </summary>
    public class CogSmartLineResult
    {
        public CogSmartLineSegmentResult SegmentResult { get; set; }
        public CogSmartLineMaxResult SmartLineMaxResult { get; set; }
    }

    /// <summary>
    /// Runs its SmartLine tool on InputImage: Accept once the image is searched (found or not),
    /// Error without an image.
    /// </summary>
    [Serializable]
    public class CogSmartLineTool : CogImageToolBase
    {
        [NonSerialized] private List<CogSmartLineResult> results = new List<CogSmartLineResult>();

        public CogSmartLineTool() { }
        public CogSmartLineTool(CogSmartLineTool other)
        {
            Name = other.Name;
            InputImage = other.InputImage;
            VisionInteropTool = (SmartLineTool)CogSerializer.DeepCopyObject(other.VisionInteropTool);
        }
        protected CogSmartLineTool(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public SmartLineTool VisionInteropTool { get; private set; } = new SmartLineTool();

        public List<CogSmartLineResult> Results => results ??= new List<CogSmartLineResult>();

        protected override object Clone() => new CogSmartLineTool(this);

        protected override CogToolResultConstants InternalRun(ref string message)
        {
            Results.Clear();
            if (base.InternalRun(ref message) != CogToolResultConstants.Accept)
                return CogToolResultConstants.Error;
            Results.AddRange(VisionInteropTool.Execute(CogCoreConverters.MakeIImage(InputImage)).Select(s => new CogSmartLineResult
            {
                SegmentResult = s.Class == null ? null : new CogSmartLineSegmentResult { Class = s.Class },
                SmartLineMaxResult = new CogSmartLineMaxResult(s)
            }));
            return CogToolResultConstants.Accept;
        }
    }
}
