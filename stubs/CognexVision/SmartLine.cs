// Stand-in for Cognex.Vision.SmartLine (the SmartLine tool behind VisionPro's CogSmartLineTool),
// written from the product's callers in 002 (EiSmartLineTool, EiSmartLineToolResult,
// SmartLineToolResult and the SmartLine settings). The line finding is plain: the tool takes the
// bounding box of the bright pixels (at or above half scale) inside its region and reports the sides
// whose normal lies within 45 degrees of the expected line normal. A side covered by bright pixels
// along at least 90% of its length is a straight edge and is classified by its name (Left, Right,
// Top, Bottom); any other side is an unmatched segment.
using System;
using System.Collections.Generic;
using Cognex.Vision.Implementation;

namespace Cognex.Vision.SmartLine
{
    [Flags]
    public enum SmartLineLastRunRecordConstants { SmartLineSegmentResult = 1, StoreMatchedLineSegments = 2, All = 3 }

    [Flags]
    public enum SmartLineCurrentRecordConstants
    {
        InputImage = 1, SpecifiedLineNormal = 2, SortedSpecifiedLineNormal = 4,
        MakeThisRecordAvailableToOperatorInformation = 8, MakeThisRecordAvailableForSearchRegionModification = 16
    }

    [Serializable]
    public class LineMaxOperator
    {
        /// <summary>
        /// The direction across the lines looked for; 0 finds vertical lines.
        /// </summary>
        public CoordinateSpaceAngle ExpectedLineNormal { get; } = new CoordinateSpaceAngle();
    }

    /// <summary>
    /// A segment found by SmartLineTool.Execute; Class is null for an unmatched one.
    /// </summary>
    public class SmartLineSegment
    {
        public double StartX, StartY, EndX, EndY;
        public string Class;
    }

    [Serializable]
    public class SmartLineTool
    {
        private readonly CompositeShape expectedLineNormalGraphic = new CompositeShape();

        /// <summary>
        /// Where the tool looks; null is the whole image.
        /// </summary>
        public Shape Region { get; set; }
        public LineMaxOperator LineMaxOperator { get; } = new LineMaxOperator();
        public SmartLineLastRunRecordConstants LastRunRecordEnable { get; set; } = SmartLineLastRunRecordConstants.All;
        /// <summary>
        /// Kept as set; the current record always holds what CreateCurrentRecord describes.
        /// </summary>
        public SmartLineCurrentRecordConstants CurrentRecordEnable { get; set; }

        /// <summary>
        /// Holds "InputImage" and under it "ExpectedLineNormal", the graphic of the expected line
        /// normal (a CompositeShape the caller may fit to a new box).
        /// </summary>
        public Record CreateCurrentRecord()
        {
            var record = new Record("Current", this);
            var input = new Record("InputImage", null);
            input.SubRecords.Add(new Record("ExpectedLineNormal", expectedLineNormalGraphic));
            record.SubRecords.Add(input);
            return record;
        }

        public List<SmartLineSegment> Execute(IImage image)
        {
            var grey = Pixels.Grey(((CogIImage)image).Image);
            var (x0, y0, x1, y1) = Pixels.Bounds(grey, Region);
            int minX = int.MaxValue, minY = int.MaxValue, maxX = -1, maxY = -1;
            for (int y = y0; y < y1; y++)
                for (int x = x0; x < x1; x++)
                    if (grey[y, x] >= 0.5f)
                    {
                        minX = Math.Min(minX, x); maxX = Math.Max(maxX, x);
                        minY = Math.Min(minY, y); maxY = Math.Max(maxY, y);
                    }
            var found = new List<SmartLineSegment>();
            if (maxX < 0)
                return found;
            double along = Math.Abs(Math.Cos(LineMaxOperator.ExpectedLineNormal.Angle));
            var sides = new List<(string name, int fx, int fy, int tx, int ty)>();
            if (along >= Math.Sqrt(0.5))
            {
                sides.Add(("Left", minX, minY, minX, maxY));
                sides.Add(("Right", maxX, minY, maxX, maxY));
            }
            if (along <= Math.Sqrt(0.5))
            {
                sides.Add(("Top", minX, minY, maxX, minY));
                sides.Add(("Bottom", minX, maxY, maxX, maxY));
            }
            foreach (var (name, fx, fy, tx, ty) in sides)
            {
                int length = Math.Max(tx - fx, ty - fy) + 1, covered = 0;
                for (int i = 0; i < length; i++)
                    if (grey[fy + (ty > fy ? i : 0), fx + (tx > fx ? i : 0)] >= 0.5f)
                        covered++;
                found.Add(new SmartLineSegment { StartX = fx, StartY = fy, EndX = tx, EndY = ty, Class = covered >= 0.9 * length ? name : null });
            }
            return found;
        }
    }
}
